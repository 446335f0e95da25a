/*
 * Implements the UDP discovery exchange between clients and a server host. A request is the ASCII
 * request text, a zero byte and a five-digit reply port; a reply is this file's PacketStart, a
 * zero byte and the XML of NetworkDiscoveryResponseMessage. RequestPacket and ResponsePacket build
 * these datagrams, and Send addresses them, broadcasting when no destination is given.
 * ReceiveComplete turns a received datagram back into a request, a response or an invalid-request
 * wrapper in ReceivedData, and a response is sent to the base handler's RemoteEndPoint.
 */
using System;
using System.Net;
using System.Text;
using ALRITRA.Library.Helpers;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets.Connectionless;
using PayloadStatus = Lorrator.Library.Discovery.Protocols.NetworkDiscoveryResponseMessage;

namespace Lorrator.Library.Discovery.Protocols
{
    [Serializable]
    public class NetworkDiscoveryResponseMessage
    {
        public const string PacketStart = "I'm an LPA Server Host";
        
        public String Server { get; set;}
        public ushort StatusPort { get; set;}
        public String ServerAddress { get; set; }
        public String DatabaseServer { get; set; }
        public String Database { get; set; }
    }

    public class NetworkDiscoveryMessage
    {
        public byte[] Content { get; set; } 
        public ushort Port { get; set; }
        public IPAddress Destination { get; set; }
    }
    
    public class NetworkDiscoveryProtocolHandler : UdpProtocolHandler
    {
        /// <summary>
        /// Filled on the first ResponsePacket call and then written into the Server field of every
        /// response.
        /// </summary>
        private static string computerName;
        /// <summary>
        /// PacketStart bytes plus one trailing zero byte that ends the text. It is built once and
        /// shared by all instances.
        /// </summary>
        private static byte[] packetStartBytes;
        /// <summary>
        /// Limited broadcast address, used when a NetworkDiscoveryMessage has no Destination.
        /// </summary>
        private IPAddress broadcast = IPAddress.Parse("255.255.255.255");

        /// <summary>
        /// Lets the base handler fill ReceivedData first, then replaces a byte array with a typed
        /// message. When the base returns false, ReceivedData is left as it is. The base result is
        /// returned unchanged.
        /// </summary>
        public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
        {
            bool receiveResult = base.ReceiveComplete(bytesReceived, socket, callback, socketState);
            if(receiveResult)
            {
                if(ReceivedData is byte[])
                {
                    byte[] packet = (byte[])ReceivedData;
                    try
                    {
                        // Convert just that part which could be a string (ignore trailing)
                        int index = 0;
                        // Reads up to the first zero byte. index ends just past that byte, or at
                        // the end if there is none, so for a reply it points at the first byte of
                        // the XML.
                        string message = GetStringFromUDP(packet, ref index);

                        // see if it was a request or a response
                        switch(message)
                        {
                            case DataEntities.Messages.Discovery.NetworkDiscoveryRequestMessage.PacketStart:
                                ReceivedData = new DataEntities.Messages.Discovery.NetworkDiscoveryRequestMessage{RemoteEndPoint = RemoteEndPoint};
                                ushort responsePort;
                                // A port is taken only from a datagram of exactly text, zero byte
                                // and five digits. For example, the 25-character request text
                                // makes 31 bytes with the digits at offsets 26 to 30, and "50010"
                                // gives 50010. Any other length, or digits above 65535, leave
                                // AlternativeResponsePort null.
                                if(packet.Length == message.Length + 1 + 5 && ushort.TryParse(Encoding.ASCII.GetString(packet, message.Length + 1, 5), out responsePort))
                                {
                                   ((DataEntities.Messages.Discovery.NetworkDiscoveryRequestMessage)ReceivedData).AlternativeResponsePort = responsePort;
                                }
                                break;
                            case PayloadStatus.PacketStart:
                                // Everything after the zero byte is the XML body; a datagram that
                                // is exactly the text with no zero byte yields an empty body.
                                int length = packet.Length - index;
                                byte[] tmpBuf = new byte[length];
                                Array.Copy(packet, index, tmpBuf, 0, length);
                                // ASCII decoding turns any byte above 127 into '?', the same
                                // replacement ResponsePacket applies when encoding.
                                string payData = Encoding.ASCII.GetString(tmpBuf);
                                ReceivedData = (NetworkDiscoveryResponseMessage)XmlHelper.FromString(payData, typeof(NetworkDiscoveryResponseMessage));
                                break;
                            default:
                                // not recognised
                                ReceivedData = new DataEntities.Messages.Discovery.NetworkDiscoveryInvalidRequestMessage { Received = ReceivedData };
                                break;
                        }
                    }
                    catch
                    {
                        // A response whose XML does not read is passed on as an invalid request.
                        ReceivedData = new DataEntities.Messages.Discovery.NetworkDiscoveryInvalidRequestMessage { Received = ReceivedData };
                    }
                }
                else
                {
                    // Anything the base produced that is not a byte array is wrapped as invalid
                    // too.
                    ReceivedData = new DataEntities.Messages.Discovery.NetworkDiscoveryInvalidRequestMessage { Received = ReceivedData };
                }
            }
            return receiveResult;
        }

        /// <summary>
        /// Maps each byte straight to the char with the same code, which agrees with the ASCII
        /// packet text for bytes below 128.
        /// </summary>
        private string GetStringFromUDP(byte [] buffer, ref int index)
        {
            StringBuilder sb = new StringBuilder();
            while(index < buffer.Length)
            {
                byte ch = buffer[index++];
                if(ch == 0)
                {
                    break;
                }
                sb.Append((char)ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Stamps the caller's message with this machine's name, so the object passed in is
        /// modified. It then lays out the prefix, the zero byte and the ASCII XML; the 22-character
        /// PacketStart gives a 23-byte prefix, so the XML starts at offset 23.
        /// </summary>
        public static byte[] ResponsePacket(NetworkDiscoveryResponseMessage message)
        {
            if (computerName == null)
            {
                computerName = System.Environment.MachineName;
            }

            message.Server = computerName;
            
            if (packetStartBytes == null)
            {
                // The extra byte is never copied into and stays zero, which is the terminator
                // GetStringFromUDP stops at.
                packetStartBytes = new byte[PayloadStatus.PacketStart.Length + 1];
                System.Array.Copy(Encoding.ASCII.GetBytes(PayloadStatus.PacketStart), packetStartBytes, PayloadStatus.PacketStart.Length);
            }

                // Non-ASCII characters in the XML, for example in the machine name, become '?'
                // when encoded.
                string payload = XmlHelper.ToString(message);
            byte[] payloadBytes = Encoding.ASCII.GetBytes(payload);

            byte[] response = new byte[packetStartBytes.Length + payloadBytes.Length];
            Array.Copy(packetStartBytes, response, packetStartBytes.Length);
            Array.Copy(payloadBytes, 0, response, packetStartBytes.Length, payloadBytes.Length);
            return response;
        }

        /// <summary>
        /// Builds the request text, a zero byte and the port padded to five digits. For example,
        /// port 8080 gives "08080" after the zero byte, 31 bytes in all, and ReceiveComplete reads
        /// that back as AlternativeResponsePort 8080.
        /// </summary>
        public static byte[] RequestPacket(ushort responsePort)
        {
            StringBuilder sb = new StringBuilder(DataEntities.Messages.Discovery.NetworkDiscoveryRequestMessage.PacketStart);
            sb.Append('\0');
            sb.AppendFormat("{0:00000}", responsePort);
            string message = sb.ToString();
            return Encoding.ASCII.GetBytes(message);
        }

        /// <summary>
        /// Dispatches on the object's type. Prebuilt discovery content goes to the chosen address
        /// and port, and a response object is serialised and sent to RemoteEndPoint. Anything else
        /// goes to the base handler with the caller's socketState unchanged.
        /// </summary>
        public override void Send(object obj, IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
        {
            if(obj is NetworkDiscoveryMessage)
            {
                NetworkDiscoveryMessage discoveryMessage = (NetworkDiscoveryMessage)obj;
                IPAddress destination;
                if (discoveryMessage.Destination == null)
                {
                    destination = broadcast;
                }
                else
                {
                    destination = discoveryMessage.Destination;
                }

                // Wraps the caller's socketState together with the target endpoint in a
                // ConnectionLessInfo for the base send.
                ConnectionLessInfo socketStateInfo = new ConnectionLessInfo { EndPoint = new IPEndPoint(destination, discoveryMessage.Port), SocketState = socketState };                
                base.Send(discoveryMessage.Content, socket, callback, socketStateInfo);
            }
            else if (obj is NetworkDiscoveryResponseMessage)
            {
                // A response with no destination goes back to where the last datagram came from.
                ConnectionLessInfo socketStateInfo = new ConnectionLessInfo { EndPoint = RemoteEndPoint, SocketState = socketState };
                base.Send(ResponsePacket(obj as NetworkDiscoveryResponseMessage), socket, callback, socketStateInfo);
            }
            else
            {
                base.Send(obj, socket, callback, socketState);
            }
        }
    }
}
