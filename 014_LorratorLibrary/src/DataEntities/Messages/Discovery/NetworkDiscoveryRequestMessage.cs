/*
 * Represents a received discovery request: the sender's endpoint and, when the datagram carried
 * one, a port to reply to.
 */
using System;
using System.Net;

namespace Lorrator.Library.DataEntities.Messages.Discovery
{
    [Serializable]
    public class NetworkDiscoveryRequestMessage
    {
        public const string PacketStart = "Are you there LPA Server?";
        public const ushort DefaultDiscoveryListenerPort = 50005;
        
        public IPEndPoint RemoteEndPoint { get; set; }
        public ushort ? AlternativeResponsePort { get; set; }
    }
}
