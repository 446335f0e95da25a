/*
 * Dispatches bus payloads by runtime type. MQTTImportThread calls Visit with a dynamic payload, so
 * a TestMessage reaches the controller and any other type is traced as unknown.
 */
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Test;
using IxbeRio.Control;
using System;
using System.Diagnostics;

namespace IxbeRio.MessageBusIF
{
    class MQTTImportMessageRouter
    {
        internal void Visit(Object payload)
        {
            Trace.WriteLine("MQTT Import Message Router unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(TestMessage payload)
        {
            MQTTImportController.Instance.ProcessTestMessage(payload);
        }
    }
}
