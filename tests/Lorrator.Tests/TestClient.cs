using System;
using System.Net;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

namespace Lorrator.Tests
{
    /// <summary>
    /// A TcpClientSocket on loopback with the given framing, read the way the status window reads
    /// its socket queue.
    /// </summary>
    internal class TestClient : IDisposable
    {
        private readonly ThreadQueue<SocketMessage> queue = new ThreadQueue<SocketMessage>();
        private readonly TcpClientSocket socket = new TcpClientSocket();

        public TestClient(int port, DataProtocolHandler handler)
        {
            socket.CallerIF = new ClientSocketAdapter(queue);
            socket.DataProtocolHandler = handler;
            socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
        }

        /// <summary>
        /// The next received object, or null when none arrives in time.
        /// </summary>
        public object Next(int milliseconds = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                SocketMessage message = queue.Dequeue();
                if (message is StatusSocketMessage)
                {
                    // Connect completion starts the receive, as in the status window.
                    (message as StatusSocketMessage).UpdateSocketState();
                }
                else if (message is DataReceivedSocketMessage)
                {
                    return (message as DataReceivedSocketMessage).ReceivedData;
                }
                else
                {
                    queue.DataAvailableEvent.WaitOne(50);
                }
            }
            return null;
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
