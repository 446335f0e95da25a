using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// Finds a free TCP port on the loopback interface; reads what a client sends first.
    /// </summary>
    internal static class TestPorts
    {
        public static int Free()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Waits up to 10 s for a connection to the listener and returns the first byte sent on it.
        /// </summary>
        public static int FirstByteSent(TcpListener listener)
        {
            for (int i = 0; i < 200 && !listener.Pending(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(listener.Pending(), "connect");
            using (TcpClient connection = listener.AcceptTcpClient())
            {
                connection.ReceiveTimeout = 5000;
                return connection.GetStream().ReadByte();
            }
        }
    }
}
