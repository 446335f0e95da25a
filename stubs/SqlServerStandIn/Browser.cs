// Stand-in for Microsoft SQL Server: the SQL Server Browser (SSRP) answer on UDP 1434.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers CLNT_UCAST_INST (0x04 + instance name) for the one instance with its TCP port.
    /// </summary>
    internal static class Browser
    {
        public static void Start(string instance, int port)
        {
            // Bound to loopback only, while the real SQL Server Browser listens on UDP 1434 on
            // every interface.
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = udp.Receive(ref remote);
                    // Only CLNT_UCAST_INST is answered; the real Browser also answers broadcast,
                    // enumerate-all and DAC requests.
                    if (request.Length < 2 || request[0] != 0x04)
                        continue;

                    string asked = Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0');
                    if (!string.Equals(asked, instance, StringComparison.OrdinalIgnoreCase))
                        continue;

                    string text = string.Format("ServerName;{0};InstanceName;{1};IsClustered;No;Version;15.0.2000.5;tcp;{2};;",
                        Environment.MachineName, instance.ToUpperInvariant(), port);
                    byte[] data = Encoding.ASCII.GetBytes(text);
                    byte[] response = new byte[3 + data.Length];
                    response[0] = 0x05;
                    response[1] = (byte)data.Length;
                    response[2] = (byte)(data.Length >> 8);
                    Array.Copy(data, 0, response, 3, data.Length);
                    udp.Send(response, response.Length, remote);
                }
            }) { IsBackground = true };
            thread.Start();
        }
    }
}
