
/*
 * Dispatch target for bus payloads: the caller passes the payload as dynamic, so the overload
 * matching its runtime type is chosen. Test messages and new results are forwarded to the
 * controller, and anything else is traced.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.Test;
using System.Diagnostics;
using Lorrator.LiveUpdateProcessor.Control;

namespace Lorrator.LiveUpdateProcessor.MessageBusIF
{
    class LiveUpdateMessageRouter
    {
        /// <summary>
        /// Fallback for any payload type without a more specific overload.
        /// </summary>
        internal void Visit(object payload)
        {
            Trace.WriteLine("LiveUpdate Message Router unknown payload : " + payload.GetType().ToString() );
        }

        internal void Visit(TestMessage payload)
        {
            LiveUpdateController.Instance.ProcessTestMessage(payload);
        }

        internal void Visit(DatabaseNewResults payload)
        {
            LiveUpdateController.Instance.ProcessNewResults(payload);
        }

    }
}
