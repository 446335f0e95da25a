/*
 * Routes message-bus payloads to the status controller by their runtime type. The status thread
 * calls Visit through dynamic, so the chosen overload is the one whose parameter matches the
 * payload's actual class. A payload with no matching overload falls to the object version, which
 * only traces its type name. Each typed overload forwards to one controller method on the status
 * thread, and any exception goes back to that caller's loop.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;


namespace Lorrator.StatusProcessor.MessageBusIF
{
    class StatusMessageRouter
    {
        /// <summary>
        /// Fallback for any payload with no closer overload; it only writes a trace line and
        /// returns.
        /// </summary>
        internal void Visit(object payload)
        {
            System.Diagnostics.Trace.WriteLine("Status Message Router unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(Lorrator.StatusLibrary.DataEntities.DeviceAddress payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessDeviceAddress(payload);
        }

        internal void Visit(Lorrator.StatusLibrary.DataEntities.DeviceStatus payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessDeviceStatus(payload);
        }
        internal void Visit(Lorrator.StatusLibrary.DataEntities.DeviceState payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessDeviceState(payload);
        }
        internal void Visit(Lorrator.StatusLibrary.DataEntities.DeviceTesting payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessDeviceTesting(payload);
        }
        /// <summary>
        /// A status collection arriving from the bus is handed to the controller's database-results
        /// handler.
        /// </summary>
        internal void Visit(Lorrator.StatusLibrary.DataEntities.StatusCollection payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessDatabaseNewResults(payload);
        }
        internal void Visit(Lorrator.StatusLibrary.DataEntities.MessageServiceStatus payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessMessageServiceStatus(payload);
        }
        internal void Visit(Lorrator.StatusLibrary.DataEntities.MessageClientStatus payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessMessageClientStatus(payload);
        }
        internal void Visit(Lorrator.StatusLibrary.DataEntities.StatusAddressChangeRequest payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessAddressChangeRequest(payload);
        }
        /// <summary>
        /// Test messages come from the shared bus library rather than the status data entities, but
        /// they are dispatched the same way.
        /// </summary>
        internal void Visit(Lorrator.Library.DataEntities.Messages.Test.TestMessage payload)
        {
            Lorrator.StatusProcessor.Control.StatusController.Instance.ProcessTestMessage(payload);
        }
    }
}
