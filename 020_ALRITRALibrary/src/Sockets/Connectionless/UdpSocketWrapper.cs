using System;
using System.Net;
using System.Net.Sockets;

using ALRITRA.Library.ProtocolHandlers;

namespace ALRITRA.Library.Sockets.Connectionless
{
    /// <summary>
    /// Lets a protocol handler send and receive datagrams through the current UdpClient. A receive
    /// completes with a UdpReceivedPacket holding the datagram; a send whose state is a
    /// ConnectionLessInfo goes to its end point.
    /// </summary>
    public class UdpSocketWrapper : IProtocolHandlerSend, IProtocolHandlerReceive
    {
        public UdpClient Client { get; set; }

        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, AsyncCallback callback, object state)
        {
            ConnectionLessInfo info = state as ConnectionLessInfo;
            if (info != null && info.EndPoint != null)
            {
                return Client.Client.BeginSendTo(buffer, offset, size, SocketFlags.None, info.EndPoint, callback, state);
            }
            return Client.Client.BeginSend(buffer, offset, size, SocketFlags.None, callback, state);
        }

        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, AsyncCallback callback, object state)
        {
            UdpClient client = Client;
            return client.BeginReceive(ar =>
            {
                UdpReceiveInfo info = new UdpReceiveInfo();
                try
                {
                    IPEndPoint remote = null;
                    info.Buffer = client.EndReceive(ar, ref remote);
                    info.RemoteEndPoint = remote;
                }
                catch (Exception)
                {
                    // A closed or failed client completes with no datagram.
                }
                callback(new UdpReceivedPacket(info, state, ar));
            }, null);
        }
    }
}
