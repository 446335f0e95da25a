using System;

namespace ALRITRA.Library.ProtocolHandlers
{
    /// <summary>
    /// Frames objects into bytes for a socket and bytes back into objects. The socket calls Send
    /// and SendComplete for each outgoing object, StartReceive for each incoming one and
    /// ReceiveComplete for each completed read until it returns true.
    /// </summary>
    public abstract class DataProtocolHandler
    {
        // Kept in fields so the bases never go through an overridden ReceivedData setter.
        private object receivedData;
        private int receivedDataLength;

        public virtual object ReceivedData
        {
            get { return receivedData; }
            protected set { receivedData = value; }
        }

        public virtual int ReceivedDataLength
        {
            get { return receivedDataLength; }
        }

        /// <summary>
        /// Set when a send could not be started; no more sends are made until it is reset.
        /// </summary>
        public bool TransmitError { get; protected set; }

        public bool SendInProgress { get; protected set; }

        public void ResetTransmitError()
        {
            TransmitError = false;
            SendInProgress = false;
        }

        protected void SetReceived(object data, int length)
        {
            receivedData = data;
            receivedDataLength = length;
        }

        public abstract void Send(object obj, IProtocolHandlerSend socket, AsyncCallback callback, object socketState);

        public abstract void SendComplete(IProtocolHandlerSend socket, AsyncCallback callback, object socketState);

        public abstract void StartReceive(IProtocolHandlerReceive socket, AsyncCallback callback, object socketState);

        /// <returns>True once a whole object has been received into ReceivedData.</returns>
        public abstract bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState);

        /// <summary>
        /// Starts sending a whole buffer; a null or empty buffer sends nothing.
        /// </summary>
        protected void BeginSendBuffer(byte[] buffer, IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return;
            }
            SendInProgress = true;
            try
            {
                socket.BeginSend(buffer, 0, buffer.Length, callback, socketState);
            }
            catch
            {
                SendInProgress = false;
                TransmitError = true;
                throw;
            }
        }
    }
}
