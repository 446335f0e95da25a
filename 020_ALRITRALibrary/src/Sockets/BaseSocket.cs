using System.Net.Sockets;
using System.Threading;
using ALRITRA.Library.Threading;

namespace ALRITRA.Library.Sockets
{
    /// <summary>
    /// Abstract base class for sockets.
    /// </summary>
    public abstract class BaseSocket
    {
        /// <summary>
        /// The ConnectionState defines the state a socket can be in
        /// </summary> 
        public enum ConnectionState
        {
            /// <summary>
            /// The socket is in a disconnected state (either has never been connected or has gracefully closed)
            /// </summary> 
            Disconnected,

            /// <summary>
            /// The socket is in the process of disconnect, (shutting down)
            /// </summary> 
            Disconnecting,

            /// <summary>
            /// The socket is attempting to connect to a remote end point
            /// </summary> 
            Connecting,

            /// <summary>
            /// The socket is connected 
            /// </summary> 
            Connected,

            /// <summary>
            /// The socket is resolving it's address request
            /// </summary> 
            Resolving
        }

        protected abstract Socket ActualSocket { get; set; }

        /// <summary>
        /// Used to clear down the transmit processing so no old messages are left on the queues.
        /// </summary>
        protected abstract void ResetTransmit();

        /// <summary>
        /// Turn on the processing of messages, this should be called before the client socket attempts to connect and encrypted communications are started
        /// </summary>
        public abstract void StartProcessing();

        /// <summary>
        /// The queue of messages that are waiting to be sent by the socket.
        /// </summary>		
        protected ThreadQueue<object> SendQueue { get; private set; }
        /// <summary>
        /// User data allowing context or user specific information to be stored/attached with the socket
        /// </summary>
        public object UserData { get; set; }
        /// <summary>
        /// The state that the socket is in
        /// </summary>
        public ConnectionState State { get; protected set; }
        /// <summary>
        /// A string that descirbes the connection
        /// </summary>
        protected string ConnectionDescription { get; set; }
        /// <summary>
        /// Generic mutex to used by inherited classes.
        /// </summary>
        protected Mutex SendMutex = new Mutex();

        /// <summary>
        /// Abstract class for socket communications
        /// </summary> 
        protected BaseSocket(ILostQueueItems lostQueueItems=null)
        {
            this.State = ConnectionState.Disconnected;
            if (lostQueueItems != null)
            {
                // With a loss handler, the send queue uses its MaxQueueItems limit. Otherwise it
                // is unbounded.
                this.SendQueue = new ThreadQueue<object>(string.Empty, lostQueueItems);
            }
            else
            {
                this.SendQueue = new ThreadQueue<object>();
            }
        }

        /// <summary>
        /// Disconnect the socket gracefully
        /// </summary> 
        public void Disconnect()
        {
            if (ActualSocket != null)
            {
                // The socket is closed and dropped here, so any later Disconnect does nothing but
                // set the state again.
                ActualSocket.Close();
                ActualSocket = null;
            }
            this.State = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Change the state of the socket to that specified 
        /// </summary> 
        /// <param name="newConnectionState">New state of this socket</param>
        public void ChangeState(ConnectionState newConnectionState)
        {
            switch (newConnectionState)
            {
                case ConnectionState.Disconnecting:
                    Disconnect();
                    // Disconnecting is never kept as a state. Disconnect has already finished by
                    // this point.
                    newConnectionState = ConnectionState.Disconnected;
                    break;

                case ConnectionState.Connected:
                    // Items left from an earlier connection are cleared before processing starts,
                    // so stale messages are not sent on the new connection.
                    ResetTransmit();
                    StartProcessing();      // This kicks off any transmission queues so that anything transmitted while connecting will be sent.
                    break;
            }
            State = newConnectionState;
        }
    }
}
