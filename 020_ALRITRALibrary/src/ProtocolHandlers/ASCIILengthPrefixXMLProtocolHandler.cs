/*
 * Frames objects for a stream. The header is the body's byte count as zero-padded ASCII digits,
 * and the body is the object's XML in UTF-8. On receipt the base handler gathers the bytes, and
 * this class turns the finished body back into text.
 */
using System;
using System.Globalization;
using System.Text;
using ALRITRA.Library.Helpers;

namespace ALRITRA.Library.ProtocolHandlers
{
    /// <summary>
    /// Frames an object as its body's length in a fixed number of ASCII decimal digits, then the
    /// body (the object as XML in UTF-8). ReceivedData is the received body text.
    /// </summary>
    public class ASCIILengthPrefixXMLProtocolHandler : HeaderProtocolHandler
    {
        private readonly int digits;
        private object receivedText;

        public ASCIILengthPrefixXMLProtocolHandler(int digits)
        {
            this.digits = digits;
        }

        public override object ReceivedData
        {
            get { return receivedText; }
            protected set { receivedText = value; }
        }

        protected override int HeaderLength
        {
            get { return digits; }
        }

        protected override byte[] CreateHeader(int dataLength, object obj)
        {
            // With 6 digits, a 123-byte body gives the header "000123".
            return Encoding.ASCII.GetBytes(dataLength.ToString("D" + digits, CultureInfo.InvariantCulture));
        }

        protected override byte[] CreateBody(object obj)
        {
            // The header counts these bytes, not characters, so a non-ASCII character such as é
            // adds two.
            return Encoding.UTF8.GetBytes(XmlHelper.ToString(obj));
        }

        protected override int ProcessHeader()
        {
            // NumberStyles.None accepts digits only, so a sign, a space or any other byte makes
            // int.Parse throw FormatException.
            return int.Parse(Encoding.ASCII.GetString(HeaderBytes), NumberStyles.None, CultureInfo.InvariantCulture);
        }

        public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            bool complete = base.ReceiveComplete(bytesReceived, socket, callback, socketState);
            if (complete)
            {
                // Only a complete frame turns the body bytes into the string that ReceivedData
                // returns.
                receivedText = Encoding.UTF8.GetString((byte[])base.ReceivedData);
            }
            return complete;
        }
    }
}
