/*
 * Plugs into the message bus as a package that only hands each message's payload to an
 * EventMessageRouter wrapping the given listener. Start and Stop do nothing, so the router is
 * ready as soon as the constructor returns.
 */
using System;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;
using System.Diagnostics;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.MODTCPInterface.MessageBusIF {
  class EventMessageSolder : IMessagePackage {

    delegate void MODTCPMessageDelegate(GenericMessage message);

    EventMessageRouter router;

    internal EventMessageSolder(IEventListener listener) {
      router =  new EventMessageRouter(listener);
    }

    #region IMessagePackage Members

    public void ProcessMessage(GenericMessage message) {
      try {
        // The dynamic cast moves overload choice to run time, so the payload's actual type selects
        // the Visit overload. Any exception from binding or from the listener is traced and
        // swallowed, so it never reaches the bus.
        router.Visit((dynamic)message.Payload);
      } catch (Exception ex) {
        Trace.WriteLine("EventMessageSolder error visiting message : " + ex.Message);
      }
    }

    public void Start(IMessageContextSwitch messageSwitch) {
      
    }

    public void Stop() {
    }

    public int StopPriority {
      get { return int.MaxValue; }
    }
    #endregion
  }
}
