/*
 * Dispatches bus payloads by runtime type to the shared MQTT controller. MQTTThread calls Visit
 * through dynamic, so the most specific overload is chosen at run time, and unlisted types fall to
 * the object overload, which only writes a trace line.
 */
#region Included Namespaces


using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.DataEntities.Messages.Database;

#endregion

namespace Lorrator.MQTTProcessor.MessageBusIF
{
    #region MQTTMessageRouter

    class MQTTMessageRouter
    {
        #region Message Processors

        internal void Visit(object payload)
        {
            System.Diagnostics.Trace.WriteLine("MQTT Message Router unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(TestMessage payload)
        {
            Control.MQTTController.Instance.ProcessTestMessage(payload);
        }

        internal void Visit(DatabaseNewResults payload)
        {
            Control.MQTTController.Instance.ProcessDatabaseNewResults(payload);
        }

        #endregion
    }

#endregion
}
