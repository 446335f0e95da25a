using System;
using System.Linq;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Threading;

namespace ALRITRA.Library.Threading.Sockets
{
    public class ListenerSocketAdapter : ALRITRA.Library.Sockets.Connection.IListenerSocketIF
    {
        private ThreadQueue<SocketMessage> notificationQueue;

        public ListenerSocketAdapter(ThreadQueue<SocketMessage> notificationQueue)
        {
            this.notificationQueue = notificationQueue;
        }
        
        public void AcceptFailed(string reason)
        {
            notificationQueue.Enqueue(new AcceptFailedMessage(reason));
        }

        public void NewServerSocket(Library.Sockets.Connection.ServerSocket serverSocket)
        {
            notificationQueue.Enqueue(new NewServerSocketMessage(serverSocket));
        }
    }

    public class AcceptFailedMessage:SocketMessage
    {
        public string Reason { get; private set; }
        public AcceptFailedMessage(string reason)
        {
            Reason = reason;
        }
    }

    public class NewServerSocketMessage: SocketMessage
    {
        private ALRITRA.Library.Sockets.Connection.ServerSocket serverSocket;

        public NewServerSocketMessage(ALRITRA.Library.Sockets.Connection.ServerSocket serverSocket)
        {
            this.serverSocket = serverSocket;
        }

        public ALRITRA.Library.Sockets.Connection.ServerSocket ServerSocket
        {
            get { return serverSocket; }
        }
    }

    /// <summary>
    /// Used when this system is acting as a client, all communications traces will have an IP address of the remote server.
    /// </summary>
    public class ClientSocketAdapter: SocketAdapter, ALRITRA.Library.Sockets.ISocketIF
    {
        /// <summary>
        /// Create a ClientSocketAdapter
        /// </summary>
        /// <param name="notificationQueue">The thread safe queue to use</param>
        public ClientSocketAdapter(ThreadQueue<SocketMessage> notificationQueue)
            : base(notificationQueue)
        {

        }

        /// <summary>
        /// Response from the socket
        /// </summary>
        /// <param name="socket">The socket used</param>
        /// <param name="reason">The reason as a string</param>
        public void AddressResolutionFailed(ALRITRA.Library.Sockets.BaseSocket socket, string reason)
        {
            this.NotificationQueue.Enqueue(new StatusSocketMessage(socket, StatusSocketMessage.SocketStatusType.AddressResolutionFailed, reason));
        }

        /// <summary>
        /// Response from the socket
        /// </summary>
        /// <param name="socket">The socket used</param>
        /// <param name="reason">The reason as a string</param>
        public void ConnectFailed(ALRITRA.Library.Sockets.BaseSocket socket, string reason)
        {
            this.NotificationQueue.Enqueue(new StatusSocketMessage(socket, StatusSocketMessage.SocketStatusType.ConnectFailed, reason));
        }

        /// <summary>
        /// Response from the socket
        /// </summary>
        /// <param name="socket">The socket used</param>
        public void ConnectComplete(ALRITRA.Library.Sockets.BaseSocket socket)
        {
            this.NotificationQueue.Enqueue(new StatusSocketMessage(socket, StatusSocketMessage.SocketStatusType.ConnectComplete));
        }

    }

    /// <summary>
    /// Used when this system is acting as the server
    /// </summary>
    public class ServerSocketAdapter : SocketAdapter
    {
        public ServerSocketAdapter(ThreadQueue<SocketMessage> notificationQueue)
            : base(notificationQueue)
        {
            
        }
    }

    public abstract class SocketAdapter : ALRITRA.Library.Sockets.IDataCallbackIF
    {
        /// <summary>
        /// The thread safe queue.
        /// </summary>
        protected ThreadQueue<SocketMessage> NotificationQueue { get; private set; }

        /// <summary>
        /// Create a SocketAdapter
        /// </summary>
        /// <param name="notificationQueue">The thread safe queue to use</param>
        protected SocketAdapter(ThreadQueue<SocketMessage> notificationQueue)
        {
            this.NotificationQueue = notificationQueue;
        }

        /// <summary>
        /// Response from the socket
        /// </summary>
        /// <param name="socket">The socket used</param>
        /// <param name="receivedData">The received data</param>
        /// <param name="receivedDataLength">The actual number of bytes received</param>
        public void DataReceived(ALRITRA.Library.Sockets.BaseSocket socket, object receivedData, int receivedDataLength)
        {
            NotificationQueue.Enqueue(new DataReceivedSocketMessage(socket, receivedData, receivedDataLength));
        }

        /// <summary>
        /// Response from the socket
        /// </summary>
        /// <param name="socket">The socket used</param>
        /// <param name="reason">The reason as a string</param>
        public void ReceiveFailed(ALRITRA.Library.Sockets.BaseSocket socket, string reason)
        {
            NotificationQueue.Enqueue(new StatusSocketMessage(socket, StatusSocketMessage.SocketStatusType.ReceiveFailed, reason));
        }

        /// <summary>
        /// Response from the socket
        /// </summary>
        /// <param name="socket">The socket used</param>
        public void RemoteEndPointClosed(ALRITRA.Library.Sockets.BaseSocket socket)
        {
            NotificationQueue.Enqueue(new StatusSocketMessage(socket, StatusSocketMessage.SocketStatusType.RemoteEndPointClosed));
        }

        /// <summary>
        /// Response from the socket
        /// </summary>
        /// <param name="socket">The socket used</param>
        /// <param name="reason">The reason as a string</param>
        public void SendFailed(ALRITRA.Library.Sockets.BaseSocket socket, string reason)
        {
            NotificationQueue.Enqueue(new StatusSocketMessage(socket, StatusSocketMessage.SocketStatusType.SendFailed, reason));
        }

    }

    public class StatusSocketMessage:SocketMessage
    {
        private ALRITRA.Library.Sockets.BaseSocket socket;
        private SocketStatusType type;
        private string reason;

        public enum SocketStatusType
        {
            SendFailed,
            ReceiveFailed,
            RemoteEndPointClosed,

            AddressResolutionFailed,
            ConnectFailed,
            ConnectComplete
        }

        public StatusSocketMessage(ALRITRA.Library.Sockets.BaseSocket socket, SocketStatusType type)
            : this(socket, type, string.Empty)
        {
        }

        /// <summary>
        /// Allow a diagnostic reason to be included when responding about a failed operation.
        /// </summary>
        public StatusSocketMessage(ALRITRA.Library.Sockets.BaseSocket socket, SocketStatusType type, string reason)
        {
            this.socket = socket;
            this.type = type;
            this.reason = reason;
        }
        public ALRITRA.Library.Sockets.BaseSocket Socket
        {
            get { return socket; }
        }

        public SocketStatusType Type
        {
            get { return type; }
        }

        public string Reason
        {
            get { return reason; }
        }

        /// <summary>
        /// Maps the status onto the socket state. Failure types and closure disconnect the socket.
        /// ConnectComplete starts processing. Any other type, such as AddressResolutionFailed or
        /// ConnectFailed, sets Disconnected.
        /// </summary>
        public void UpdateSocketState()
        {
            if (Socket != null)
            {
                BaseSocket  s = Socket;
                BaseSocket.ConnectionState newState = BaseSocket.ConnectionState.Disconnected;
                switch (Type)
                {
                    case SocketStatusType.SendFailed:
                    case SocketStatusType.ReceiveFailed:
                    case SocketStatusType.RemoteEndPointClosed:
                        newState = BaseSocket.ConnectionState.Disconnecting;
                        break;

                    case SocketStatusType.ConnectComplete:
                        newState = BaseSocket.ConnectionState.Connected;
                        break;
                }
                s.ChangeState(newState);
            }
        }
    }

    /// <summary>
    /// Used when a TCP/IP packet (or partial packet) is received by a socket.
    /// </summary>
    public class DataReceivedSocketMessage:SocketMessage
    {
        public object ReceivedData { get; private set; }
        public ALRITRA.Library.Sockets.BaseSocket Socket { get; private set; }
        public int ReceivedDataLength { get; private set; }

        /// <summary>
        /// Used when data has been received by a socket
        /// </summary>
        /// <param name="socket">The socket, this works in conjunction with a registration made on that socket.</param>
        /// <param name="receivedData">The data that has been received, normally an array of bytes.</param>
        /// <param name="receivedDataLength">The actual number of bytes received.</param>
        public DataReceivedSocketMessage(ALRITRA.Library.Sockets.BaseSocket socket, object receivedData, int receivedDataLength)
        {
            this.Socket = socket;
            this.ReceivedData = receivedData;
            this.ReceivedDataLength = receivedDataLength;
        }
    }


    /// <summary>
    /// generic socket message
    /// </summary>
    public class SocketMessage
    {
        public SocketMessage()
        {
        }
    }

}
