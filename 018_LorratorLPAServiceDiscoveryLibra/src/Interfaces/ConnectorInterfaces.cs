/*
 * Defines how the host joins discovery. When discovery starts, an IDiscoveryStartingListener
 * returns the IStatusTalker, and through its out parameter the IConnectionListener. The controller
 * then gives these the server name and the full first reply.
 */
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages;
using Lorrator.Library.Discovery.Protocols;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    public interface IDiscoveryStartingListener
    {
        IStatusTalker DiscoveryStarting(out IConnectionListener connectionListener);
    }

    public enum ServerConnectionState
    {
        DisconnectFromMQTT,
        ConnectedToMQTT,
        ServerOK,
        ServerOff,
        ServerFault,
        // The status window's link to the status server, and MQTT publisher starting.
        Connected,
        Inactive,
        Discovered,
        Starting
    }

    public interface IConnectionListener
    {
        void DiscoveredServiceName(string server);

        void ConnectedToService(ServerConnectionState state);

        void ConnectedToMessageService(bool connected);
    }

    public interface IStatusTalker
    {
        void DiscoveredServer(NetworkDiscoveryResponseMessage response);
    }
}
