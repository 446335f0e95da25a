/*
 * Holds the bytes and sender of one datagram; a null or empty Buffer reads as a remote close.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ALRITRA.Library.Sockets.Connectionless
{
	public class UdpReceiveInfo
	{
		public IPEndPoint RemoteEndPoint { get; set; }
		
		public byte[] Buffer { get; set; }
	}
}
