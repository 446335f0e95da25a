/*
 * Declares a listener that takes inbound MODTCP messages and outgoing MODBus send and connect
 * requests.
 */
#region using

using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.MODTCPLibrary.MODTCP;

#endregion

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
    internal interface ICommsListener
    {
        void Receive(MODTCPMessage message);

        void Send(MODBusRequest message);

        void Connect(MODBusConnectRequest message);
    }
}
