using System;
using ALRITRA.Library.Sockets.Connectionless;

namespace ALRITRA.Library.ProtocolHandlers
{
    /// <summary>
    /// A handler for datagrams: the socket hands over each received datagram whole (UseInfo)
    /// before ReceiveComplete, so there is no receive buffer of its own.
    /// </summary>
    public abstract class GeneratedBufferDataProtocolHandler : DataProtocolHandler, IUseGenerateBuffer
    {
        public byte[] GeneratedBuffer { protected get; set; }

        public virtual void UseInfo(UdpReceiveInfo info)
        {
            GeneratedBuffer = info.Buffer;
        }

        public override void StartReceive(IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            socket.BeginReceive(null, 0, 0, callback, socketState);
        }

        public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            SetReceived(GeneratedBuffer, bytesReceived);
            return true;
        }

        public override void SendComplete(IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
        {
            SendInProgress = false;
        }
    }
}
