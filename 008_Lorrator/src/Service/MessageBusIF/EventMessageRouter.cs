/*
 * Dispatches event payloads to an IEventListener by type. EventMessageSolder calls Visit with a
 * dynamic argument, so the overload matching the payload's runtime type is the one that runs.
 */
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using System.Diagnostics;

namespace Lorrator.Service.MessageBusIF
{
    internal class EventMessageRouter
    {
        private IEventListener listener;

        public EventMessageRouter(IEventListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Fallback for any other payload type, which only traces the type name.
        /// </summary>
        internal void Visit(object payload)
        {
            Trace.WriteLine("EventMessageRouter : unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(EventDebugMessage payload)
        {
            listener.ProcessDebug(payload);
        }

        internal void Visit(EventInfoMessage payload)
        {
            listener.ProcessInfo(payload);
        }

        internal void Visit(EventErrorMessage payload)
        {
            listener.ProcessError(payload);
        }

    }
}
