using System;
using System.Net;
using ALRITRA.Library.Sockets.Connectionless;

namespace ALRITRA.Library.ProtocolHandlers
{
    /// <summary>
    /// Sends byte arrays as datagrams (to the end point of a ConnectionLessInfo state when one is
    /// given) and receives each datagram as a byte array with the end point it came from.
    /// </summary>
    public class UdpProtocolHandler : GeneratedBufferDataProtocolHandler
    {
        public IPEndPoint RemoteEndPoint { get; private set; }

        public override void UseInfo(UdpReceiveInfo info)
        {
            RemoteEndPoint = info.RemoteEndPoint;
            base.UseInfo(info);
        }

        public override void Send(object obj, IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
        {
            BeginSendBuffer(obj as byte[], socket, callback, socketState);
        }
    }
}
