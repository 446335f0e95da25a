/*
 * Frames each outgoing object as header bytes followed by body bytes in one buffer, and reads an
 * incoming frame in two stages: a fixed-length header into HeaderBytes, then a body whose length
 * ProcessHeader reports. StartReceive resets the receive state and must come before the
 * ReceiveComplete calls of each frame. ReceiveComplete keeps asking the socket for the rest of the
 * current stage until it is full, and returns true only once the body is complete.
 */
using System;

namespace ALRITRA.Library.ProtocolHandlers
{
    /// <summary>
    /// A stream protocol of a fixed-length header that tells the body's length, then the body.
    /// ReceivedData is the body's bytes.
    /// </summary>
    public abstract class HeaderProtocolHandler : DataProtocolHandler
    {
        /// <summary>
        /// Receive state shared by StartReceive and ReceiveComplete: wanted is the byte count of
        /// the current stage, done is how many of those bytes have arrived, and readingHeader tells
        /// which stage is being filled.
        /// </summary>
        private byte[] bodyBytes;
        private int wanted;
        private int done;
        private bool readingHeader;

        public byte[] HeaderBytes { get; private set; }

        protected abstract int HeaderLength { get; }

        /// <summary>
        /// The header for a body of the given length; a handler may return the whole frame here
        /// and no body from CreateBody.
        /// </summary>
        protected abstract byte[] CreateHeader(int dataLength, object obj);

        protected abstract byte[] CreateBody(object obj);

        /// <returns>The length of the body that follows the header in HeaderBytes.</returns>
        protected abstract int ProcessHeader();

        public override void Send(object obj, IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
        {
            byte[] body = CreateBody(obj);
            // The body is built first so the header can carry its length; a null body counts as
            // zero bytes.
            byte[] header = CreateHeader(body == null ? 0 : body.Length, obj);
            int headerLength = header == null ? 0 : header.Length;
            int bodyLength = body == null ? 0 : body.Length;
            // Example: a 6-byte header and a 20-byte body give a 26-byte frame with the body
            // copied in at offset 6; if both are null or empty, BeginSendBuffer sends nothing and
            // SendInProgress is left unchanged.
            byte[] frame = new byte[headerLength + bodyLength];
            if (header != null)
            {
                Array.Copy(header, frame, headerLength);
            }
            if (body != null)
            {
                Array.Copy(body, 0, frame, headerLength, bodyLength);
            }
            BeginSendBuffer(frame, socket, callback, socketState);
        }

        public override void SendComplete(IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
        {
            SendInProgress = false;
        }

        public override void StartReceive(IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            HeaderBytes = new byte[HeaderLength];
            readingHeader = true;
            wanted = HeaderLength;
            done = 0;
            socket.BeginReceive(HeaderBytes, 0, wanted, callback, socketState);
        }

        public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            done += bytesReceived;
            // On a short read, the rest is asked for into the same buffer; for example, wanting 8
            // header bytes and getting 3 requests 5 more at offset 3.
            if (done < wanted)
            {
                socket.BeginReceive(readingHeader ? HeaderBytes : bodyBytes, done, wanted - done, callback, socketState);
                return false;
            }

            if (readingHeader)
            {
                readingHeader = false;
                // HeaderBytes is full at this point, so ProcessHeader can read the body length
                // from it.
                wanted = ProcessHeader();
                done = 0;
                bodyBytes = new byte[wanted];
                // A zero-length body finishes the frame at once, with an empty array as
                // ReceivedData.
                if (wanted > 0)
                {
                    socket.BeginReceive(bodyBytes, 0, wanted, callback, socketState);
                    return false;
                }
            }

            SetReceived(bodyBytes, bodyBytes.Length);
            return true;
        }
    }
}
