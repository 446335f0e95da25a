/*
 * Turns a discovery response into the endpoint of the responding server's status port.
 */
using System.Net;

namespace Lorrator.Library.Discovery.Protocols
{
    public class NetworkDiscoveryResponseHelper
    {
        public static IPEndPoint Server(NetworkDiscoveryResponseMessage payload)
        {
            // IPAddress.Parse throws if ServerAddress is null or not an IP literal.
            return new IPEndPoint(IPAddress.Parse(payload.ServerAddress), payload.StatusPort);
        }
    }
}
