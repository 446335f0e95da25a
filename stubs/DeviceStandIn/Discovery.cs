// Stand-in for a particle-counting device: the answer of its network module to UDP discovery.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Listens on the discovery port for the query (4 bytes ending in F6) and answers the sender
    /// with 30 bytes: 00 00 00 F7, the type code "YM" at 8-9 and the MAC address at 24-29. Only
    /// senders on loopback are answered.
    /// </summary>
    internal class Discovery
    {
        private readonly UdpClient udp;

        public Discovery(int port, byte[] mac)
        {
            udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint sender = null;
                        byte[] query = udp.Receive(ref sender);
                        if (query.Length == 4 && query[3] == 0xF6 && IPAddress.IsLoopback(sender.Address))
                        {
                            byte[] answer = new byte[30];
                            answer[3] = 0xF7;
                            answer[8] = (byte)'Y';
                            answer[9] = (byte)'M';
                            mac.CopyTo(answer, 24);
                            udp.Send(answer, answer.Length, sender);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stopped.
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            udp.Close();
        }
    }
}
