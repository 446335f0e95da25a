/*
 * Implements IMessagePackage by handing each GenericMessage's payload to an EventMessageRouter
 * built around the given listener. Start and Stop do nothing.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using System;
using System.Diagnostics;

namespace Lorrator.Service.MessageBusIF
{
    internal class EventMessageSolder : IMessagePackage
    {
        private delegate void MODTCPMessageDelegate(GenericMessage message);

        EventMessageRouter router;

        internal EventMessageSolder(IEventListener listener)
        {
            router = new EventMessageRouter(listener);
        }

        public void ProcessMessage(GenericMessage message)
        {
            // Runtime binding errors and exceptions from the listener are caught and only traced,
            // so one failing message does not stop later ones from being processed.
            try
            {
                // This finds the overloaded visit() that best fits the run time type of 'payload'
                ((dynamic)router).Visit((dynamic)message.Payload);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("EventMessageSolder error visiting message : " + ex.Message);
            }
        }

        public void Start(IMessageContextSwitch messageSwitch)
        {
           
        }

        public void Stop()
        {
           
        }

        public int StopPriority
        {
            get
            {
                return int.MaxValue;
            }
        }
    }

}
