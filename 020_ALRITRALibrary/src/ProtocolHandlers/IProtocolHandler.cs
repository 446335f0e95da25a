/*
 * Declares asynchronous Begin-style sending and receiving over a region of a byte buffer. It also
 * declares endpoint and packet-length settings for UDP, and a write-only buffer hand-off.
 */
using System;
using System.Net;
using ALRITRA.Library.Sockets;

namespace ALRITRA.Library.ProtocolHandlers
{
    #region IProtocolHandlerReceive

    /// <summary>
    /// Interface used to read a protocol formatted byte stream.
    /// </summary>
    public interface IProtocolHandlerReceive
    {
        /// <summary>
        /// Follows the IAsyncResult pattern: size bytes starting at offset are involved, and the
        /// callback gets back an IAsyncResult that carries state.
        /// </summary>
        IAsyncResult BeginReceive(byte[] buffer, int offset, int size, AsyncCallback callback, object state);
    }

    #endregion

    #region IProtocolHandlerSend

    /// <summary>
    /// Interface used to write a protocol formatted byte stream.
    /// </summary>
    public interface IProtocolHandlerSend
    {
        IAsyncResult BeginSend(byte[] buffer, int offset, int size, AsyncCallback callback, object state);
    }
    #endregion
    #region IProtocolHandlerUdp
#pragma warning disable 169
    interface IUdpProtocolInfo
    {
        IPEndPoint SendEndPoint
        {
            get;
            set;
        }
        IPEndPoint ReceiveEndPoint
        {
            get;
            set;
        }
        int PacketLength
        {
            get;
            set;
        }
    }
#pragma warning restore 169
    #endregion
    #region IUseGenerateBuffer
    public interface IUseGenerateBuffer
    {
        /// <summary>
        /// Write-only, so implementers receive a buffer but expose nothing back through this
        /// interface.
        /// </summary>
        byte[] GeneratedBuffer { set; }
    }
    #endregion
}
