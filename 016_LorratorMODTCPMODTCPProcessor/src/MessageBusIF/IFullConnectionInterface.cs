/*
 * Describes one device connection: its network info, a settable UserData object, a Disconnected
 * flag, and calls to connect, send, disconnect, shut down and close.
 */
#region using

using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.MODBus;

#endregion

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
    internal interface IFullConnectionInterface
    {
        NetworkDeviceInfo DeviceInfo { get; }
        object             UserData { get; set; }

        bool Disconnected { get; }

        bool Send(MODBusRequest data);
        void Connect();
        bool Disconnect();

        void ShutDown();
        void Close();
    }
}
