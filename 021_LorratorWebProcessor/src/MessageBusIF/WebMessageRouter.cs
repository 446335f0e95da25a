/*
 * Routes bus payloads to the web controller by overload. The caller passes each payload as
 * dynamic, so the runtime picks the Visit that matches its actual type. Event info, debug, error
 * and test messages each reach a matching WebController method.
 */
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.Test;
using System.Diagnostics;
using Lorrator.WebProcessor.Control;

namespace Lorrator.WebProcessor.MessageBusIF
{
    public class WebMessageRouter
    {
        /// <summary>
        /// Fallback for any payload type with no more specific overload: it only traces the type
        /// name and drops the message.
        /// </summary>
        internal void Visit(object payload)
        {
            Trace.WriteLine("Web Message Router unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(EventInfoMessage payload)
        {
            WebController.Instance.ProcessEventInfoMessage(payload);
        }

        internal void Visit(EventDebugMessage payload)
        {
            WebController.Instance.ProcessEventDebugMessage(payload);
        }
        internal void Visit(EventErrorMessage payload)
        {
            WebController.Instance.ProcessEventErrorMessage(payload);
        }

        internal void Visit(TestMessage payload)
        {
            WebController.Instance.ProcessTestMessage(payload);
        }
    }
}
