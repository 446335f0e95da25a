/*
 * Sends each bus payload to the matching listener callback according to its runtime type. The
 * caller selects the overload through dynamic binding, so the most specific Visit overload wins.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using System.Diagnostics;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.Library.DataEntities.Messages.Events;

namespace Lorrator.MODTCPInterface.MessageBusIF {
  class EventMessageRouter {
    IEventListener listener;

    public EventMessageRouter(IEventListener listener) {
      this.listener = listener;
    }
    /// <summary>
    /// Fallback for any payload type that has no specific overload. It only traces the type name,
    /// so such payloads reach no listener.
    /// </summary>
    internal void Visit(object payload) {
      Trace.WriteLine("EventMessageRouter : unknown payload : " + payload.GetType().ToString());
    }

    internal void Visit(EventDebugMessage payload) {
      listener.ProcessDebug(payload);
    }

    internal void Visit(EventInfoMessage payload) {
      listener.ProcessInfo(payload);
    }

    internal void Visit(EventErrorMessage payload) {
      listener.ProcessError(payload);
    }


  }
}
