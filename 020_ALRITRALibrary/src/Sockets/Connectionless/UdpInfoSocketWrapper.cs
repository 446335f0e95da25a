/*
 * Adds send and receive endpoints and a packet length to the UDP socket wrapper for protocol
 * handlers.
 */
using System.Net;
using System.Net.Sockets;

using ALRITRA.Library.ProtocolHandlers;

namespace ALRITRA.Library.Sockets.Connectionless
{
	public class UdpInfoSocketWrapper : UdpSocketWrapper, IUdpProtocolInfo
	{
		public IPEndPoint SendEndPoint { get; set; }
		
		public IPEndPoint ReceiveEndPoint { get; set; }
		
		public int PacketLength { get; set; }
	}
}
