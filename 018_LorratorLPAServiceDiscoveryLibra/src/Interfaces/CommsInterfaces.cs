/*
 * Contracts for sending a discovery request and for outside code reporting lost contact with the
 * service.
 */
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces
{
    interface ICommsTalker
    {
        void Send(ServiceDiscoveryRequestMessage message);
    }

    public interface IDiscoveryTalker
    {
        void LostCommsToService();
    }
}
