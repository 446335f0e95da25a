/*
 * Internal messages: a request's broadcast destination and port, and an empty marker queued when
 * service contact is lost.
 */
using System.Net;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages
{
    internal class ServiceDiscoveryRequestMessage
    {
        public IPAddress Destination { get; set; }
        public ushort Port { get; set; }
    }

    internal class LostConnectionToServiceMessage
    {
    }
}
