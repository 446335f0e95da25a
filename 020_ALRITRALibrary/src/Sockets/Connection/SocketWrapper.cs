/*
 * Adapts a Socket to the protocol handlers' send and receive interfaces, forwarding each begin
 * call with no flags. ActualSocket must be set first, as BaseTcpSocket's Socket setter does.
 */
using System;
using System.Net.Sockets;

using ALRITRA.Library.ProtocolHandlers;

namespace ALRITRA.Library.Sockets.Connection
{
	class SocketWrapper : IProtocolHandlerSend, IProtocolHandlerReceive
	{
		internal Socket ActualSocket { get; set; }

		public IAsyncResult BeginSend(byte[] buffer, int offset, int size, AsyncCallback callback, Object state)
		{
			return ActualSocket.BeginSend(buffer, offset, size, SocketFlags.None, callback, state);
		}

		public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, AsyncCallback callback, object state)
		{
			return ActualSocket.BeginReceive(buffer, offset, size, SocketFlags.None, callback, state);
		}
	}
}
