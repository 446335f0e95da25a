// Stand-in for the M2Mqtt MQTT client library (uPLibrary.Networking.M2Mqtt): a small MQTT 3.1.1
// client over TCP or TLS with only the members the project calls.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// MQTT 3.1.1 client. Incoming PUBLISH packets are raised on a background reader thread.
    /// </summary>
    public class MqttClient
    {
        /// <summary>
        /// Only MqttMsgPublishReceived is offered in this stub; the M2Mqtt client also raises
        /// MqttMsgPublished, MqttMsgSubscribed, MqttMsgUnsubscribed and ConnectionClosed.
        /// </summary>
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        /// <summary>
        /// Raised on the reader thread for every PUBLISH the broker sends.
        /// </summary>
        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        private const int DefaultPort = 1883;
        private const int ConnectTimeoutMs = 30000;

        private readonly string host;
        private readonly int port;
        private readonly bool secure;
        private readonly X509Certificate caCert;
        private readonly X509Certificate clientCert;
        private readonly MqttSslProtocols sslProtocol;

        private readonly object writeLock = new object();
        private TcpClient tcp;
        private Stream stream;
        private Timer keepAliveTimer;
        private int keepAliveMs;
        private int lastReceived;
        private int nextId;
        private volatile bool connected;

        /// <summary>
        /// Plain TCP to the default MQTT port 1883.
        /// </summary>
        public MqttClient(string brokerHostName)
            : this(brokerHostName, DefaultPort, false, null, null, MqttSslProtocols.None)
        {
        }

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            host = brokerHostName;
            port = brokerPort;
            this.secure = secure;
            this.caCert = caCert;
            this.clientCert = clientCert;
            this.sslProtocol = sslProtocol;
        }

        /// <summary>
        /// True from an accepted CONNECT until Disconnect or the link drops.
        /// </summary>
        public bool IsConnected
        {
            get { return connected; }
        }

        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            return Connect(clientId, username, password, false, 0, false, null, null, cleanSession, keepAlivePeriod);
        }

        /// <summary>
        /// Opens the link and sends CONNECT. Returns the CONNACK return code (0 = accepted; otherwise
        /// the link is closed and IsConnected stays false). Throws MqttConnectionException when the
        /// broker cannot be reached or does not answer. The will (topic, message, QoS, retain) is
        /// sent when willFlag is set, as given.
        /// </summary>
        public byte Connect(string clientId, string username, string password, bool willRetain, byte willQosLevel, bool willFlag, string willTopic, string willMessage, bool cleanSession, ushort keepAlivePeriod)
        {
            Close();
            try
            {
                tcp = new TcpClient();
                tcp.Connect(host, port);
                tcp.ReceiveTimeout = ConnectTimeoutMs;
                Stream s = tcp.GetStream();
                if (secure)
                {
                    var ssl = new SslStream(s, false, ValidateServer, null);
                    var certs = new X509CertificateCollection();
                    if (clientCert != null)
                        certs.Add(clientCert);
                    ssl.AuthenticateAsClient(host, certs, ToSslProtocols(sslProtocol), false);
                    s = ssl;
                }
                stream = s;

                bool will = willFlag;
                int flags = cleanSession ? 0x02 : 0;
                if (will)
                    flags |= 0x04 | ((willQosLevel & 3) << 3) | (willRetain ? 0x20 : 0);
                if (password != null)
                    flags |= 0x40;
                if (username != null)
                    flags |= 0x80;

                var body = new MemoryStream();
                WriteString(body, "MQTT");
                body.WriteByte(4);
                body.WriteByte((byte)flags);
                body.WriteByte((byte)(keepAlivePeriod >> 8));
                body.WriteByte((byte)keepAlivePeriod);
                WriteString(body, clientId);
                if (will)
                {
                    WriteString(body, willTopic);
                    WriteBytes(body, Encoding.UTF8.GetBytes(willMessage ?? ""));
                }
                if (username != null)
                    WriteString(body, username);
                if (password != null)
                    WriteString(body, password);
                Send(0x10, body.ToArray());

                int header;
                byte[] ack = ReadPacket(s, out header);
                if (ack == null || (header >> 4) != 2 || ack.Length < 2)
                    throw new MqttConnectionException("No CONNACK from the broker", null);
                if (ack[1] != 0)
                {
                    Close();
                    return ack[1];
                }

                tcp.ReceiveTimeout = 0;
                lastReceived = Environment.TickCount;
                keepAliveMs = keepAlivePeriod * 1000;
                connected = true;
                new Thread(() => ReadLoop(s)) { IsBackground = true, Name = "MqttClient reader" }.Start();
                if (keepAliveMs > 0)
                    keepAliveTimer = new Timer(KeepAlive, null, keepAliveMs / 2, keepAliveMs / 2);
                return 0;
            }
            catch (MqttConnectionException)
            {
                Close();
                throw;
            }
            catch (Exception ex)
            {
                Close();
                throw new MqttConnectionException("Exception connecting to the broker", ex);
            }
        }

        /// <summary>
        /// Sends DISCONNECT if connected, then closes the link. Safe on a client that never connected.
        /// </summary>
        public void Disconnect()
        {
            if (connected)
            {
                try
                {
                    Send(0xE0, new byte[0]);
                }
                catch (Exception)
                {
                }
            }
            Close();
        }

        /// <summary>
        /// Publishes at QoS 0 without retain. Returns the message id.
        /// </summary>
        public ushort Publish(string topic, byte[] message)
        {
            var body = new MemoryStream();
            WriteString(body, topic);
            body.Write(message, 0, message.Length);
            // The packet is written at once on the caller's thread; M2Mqtt's Publish instead
            // queues the message and sends it from its own thread.
            Send(0x30, body.ToArray());
            return NextId();
        }

        /// <summary>
        /// Sends SUBSCRIBE; the SUBACK is consumed by the reader thread. Returns the message id.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id = NextId();
            var body = new MemoryStream();
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte((byte)(qosLevels[i] & 3));
            }
            // ReadLoop reads the SUBACK and drops it, so no MqttMsgSubscribed event follows as it
            // does in M2Mqtt, and callers never learn the granted QoS.
            Send(0x82, body.ToArray());
            return id;
        }

        private void ReadLoop(Stream s)
        {
            try
            {
                int header;
                byte[] body;
                while ((body = ReadPacket(s, out header)) != null)
                {
                    lastReceived = Environment.TickCount;
                    switch (header >> 4)
                    {
                        case 3:
                            Received(header, body);
                            break;
                        case 6:
                            // PUBREL of an incoming QoS 2 message is answered with PUBCOMP.
                            Send(0x70, new byte[] { body[0], body[1] });
                            break;
                        // SUBACK and PINGRESP need no answer.
                    }
                }
            }
            catch (Exception)
            {
            }
            // A dropped link only clears IsConnected here, while M2Mqtt raises ConnectionClosed.
            if (stream == s)
                Close();
        }

        private void Received(int header, byte[] body)
        {
            int topicLength = (body[0] << 8) | body[1];
            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
            int pos = 2 + topicLength;
            int qos = (header >> 1) & 3;
            byte[] id = null;
            if (qos > 0)
            {
                id = new byte[] { body[pos], body[pos + 1] };
                pos += 2;
            }
            byte[] payload = new byte[body.Length - pos];
            Array.Copy(body, pos, payload, 0, payload.Length);

            // The handler runs on the reader thread, so no further packet is read until it
            // returns; M2Mqtt queues events for a separate dispatch thread. For QoS 2 the event
            // fires here on PUBLISH, whereas M2Mqtt raises it only once PUBREL arrives.
            MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, payload));

            if (qos == 1)
                Send(0x40, id);
            else if (qos == 2)
                Send(0x50, id);
        }

        /// <summary>
        /// Sends PINGREQ every half keep-alive period; the link counts as lost when nothing has
        /// arrived for a whole period.
        /// </summary>
        private void KeepAlive(object state)
        {
            if (!connected)
                return;
            if (Environment.TickCount - lastReceived > keepAliveMs)
            {
                Close();
                return;
            }
            try
            {
                Send(0xC0, new byte[0]);
            }
            catch (Exception)
            {
                Close();
            }
        }

        private void Send(int header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte((byte)header);
            int length = body.Length;
            do
            {
                int b = length % 128;
                length /= 128;
                packet.WriteByte((byte)(length > 0 ? b | 0x80 : b));
            } while (length > 0);
            packet.Write(body, 0, body.Length);

            lock (writeLock)
            {
                Stream s = stream;
                if (s == null)
                    throw new IOException("Not connected to the broker");
                s.Write(packet.GetBuffer(), 0, (int)packet.Length);
                s.Flush();
            }
        }

        /// <summary>
        /// Reads one packet; returns its body, or null at end of stream.
        /// </summary>
        private static byte[] ReadPacket(Stream s, out int header)
        {
            header = s.ReadByte();
            if (header < 0)
                return null;
            int length = 0;
            int multiplier = 1;
            int b;
            do
            {
                b = s.ReadByte();
                if (b < 0)
                    return null;
                length += (b & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((b & 0x80) != 0);

            byte[] body = new byte[length];
            int got = 0;
            while (got < length)
            {
                int n = s.Read(body, got, length - got);
                if (n <= 0)
                    return null;
                got += n;
            }
            return body;
        }

        private void Close()
        {
            connected = false;
            Interlocked.Exchange(ref keepAliveTimer, null)?.Dispose();
            Interlocked.Exchange(ref stream, null)?.Dispose();
            Interlocked.Exchange(ref tcp, null)?.Close();
        }

        private ushort NextId()
        {
            int id = Interlocked.Increment(ref nextId) & 0xFFFF;
            return id == 0 ? NextId() : (ushort)id;
        }

        /// <summary>
        /// Accepts a valid server certificate, or one whose chain ends at the given CA certificate.
        /// </summary>
        private bool ValidateServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;
            if (caCert == null || errors != SslPolicyErrors.RemoteCertificateChainErrors)
                return false;

            var ca = new X509Certificate2(caCert);
            var own = new X509Chain();
            own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            own.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            own.ChainPolicy.ExtraStore.Add(ca);
            if (!own.Build(new X509Certificate2(certificate)))
                return false;
            var root = own.ChainElements[own.ChainElements.Count - 1].Certificate;
            return root.Thumbprint == ca.Thumbprint;
        }

        private static SslProtocols ToSslProtocols(MqttSslProtocols protocol)
        {
            switch (protocol)
            {
                case MqttSslProtocols.SSLv3:
                    return SslProtocols.Ssl3;
                case MqttSslProtocols.TLSv1_0:
                    return SslProtocols.Tls;
                case MqttSslProtocols.TLSv1_1:
                    return SslProtocols.Tls11;
                case MqttSslProtocols.TLSv1_2:
                    return SslProtocols.Tls12;
                default:
                    return SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            }
        }

        private static void WriteString(Stream s, string value)
        {
            WriteBytes(s, Encoding.UTF8.GetBytes(value ?? ""));
        }

        private static void WriteBytes(Stream s, byte[] value)
        {
            s.WriteByte((byte)(value.Length >> 8));
            s.WriteByte((byte)value.Length);
            s.Write(value, 0, value.Length);
        }
    }
}
