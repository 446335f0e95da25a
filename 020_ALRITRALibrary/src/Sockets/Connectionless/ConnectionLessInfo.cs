/*
 * Carries send state with an endpoint; BaseUdpSocket's send callback reads SocketState from it.
 */
using System.Net;
using System.Net.Sockets;

namespace ALRITRA.Library.Sockets.Connectionless
{
	public class ConnectionLessInfo
	{
		public object SocketState { get; set; }

		public IPEndPoint EndPoint { get; set; }
	}
}
