/*
 * Declares the per-device connection contract: connect, report a connect outcome with an optional
 * reason, disconnect, send MODBus requests and accept timestamped received data.
 */
using Lorrator.Library.DataEntities.Messages.MODBus;
using System;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    interface IControlInterface
    {
        void Connect();
        void Connect(DateTime now, bool success, string /*optional*/ reason);
        void Disconnect(DateTime now);
        void Send(MODBusRequest data);
        void Received(DateTime now, Object data);

        String Device { get; }
    }
}
