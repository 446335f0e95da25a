/*
 * Dispatches bus payloads to the MODTCPController singleton, with one Visit overload per payload
 * type. MODTCPThread passes each payload as dynamic, so the overload is chosen from its runtime
 * type, and any type without its own overload reaches the Object version.
 */
using System;
using System.Diagnostics;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.LPACommandLibrary;
using Lorrator.MODTCP.MODTCPProcessor.Control;
namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
    internal class MODTCPMessageRouter
    {
        /// <summary>
        /// Fallback for payload types with no overload of their own: it only traces the type name
        /// and drops the payload.
        /// </summary>
        internal void Visit(Object payload)
        {
            Trace.WriteLine("MODTCP Message Router unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(TestMessage payload)
        {
            MODTCPController.Instance.ProcessTestMessage(payload);
        }

        internal void Visit(MODBusRequest payload)
        {
            MODTCPController.Instance.ProcessRequest(payload);
        }

        internal void Visit(MODBusConnectRequest payload)
        {
            // ProcessConnectRequest gets null as its second argument for every request routed from
            // the bus.
            MODTCPController.Instance.ProcessConnectRequest(payload, null);
        }

        internal void Visit(MODBusDatabaseAvailable payload)
        {
            MODTCPController.Instance.ProcessDatabaseAvailable(payload);
        }

        internal void Visit(MODBusAddressChangeRequest payload)
        {
            MODTCPController.Instance.ProcessAddressChangeRequest(payload);
        }

        internal void Visit(HardwareIdentifier payload)
        {
            MODTCPController.Instance.ProcessRequest(payload);
        }
    }
}
