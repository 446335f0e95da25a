/*
 * Wraps one accepted ServerSocket as a client connection that starts Idle and becomes Failed once
 * closed. The constructor links the socket to this object, to the protocol handler and to an
 * adapter over the server queue, then starts receiving. Incoming data and socket status reports
 * arrive through ProcessReceivedData and ProcessStatus, while subclasses override NewClient,
 * ProcessData and ConnectionClosed to add behaviour. A receive exception or a failing status
 * closes the socket and marks the connection failed, after which further received data is ignored.
 */
using System;
using System.Net;
using System.Diagnostics;

using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;
using ALRITRA.Library.ProtocolHandlers;

namespace Lorrator.MODTCPLibrary.Network
{
    public class BaseServerClientConnection
    {
        private const string receiveFailed = "Received failed";
        protected const string InvalidReceived = "Invalid received";
        protected const string UnknownMessage = "Unknown message";
        private const string sendFailed = "Send failed";
        private const string remoteEndpointClosed = "Remote end point closed";

        protected enum ClientConnectionState
        {
            Idle,
            Running,
            Failed
        }

        private ServerSocket socket;

        public Guid Identifier { get; private set; }
        public EndPoint Remote { get; private set; }

        protected ClientConnectionState CurrentSocketState { get; private set; }
        
        /// <summary>
        /// Order matters: NewClient runs before Identifier, Remote and the socket field are set,
        /// and before any derived constructor body, so overrides see an empty Guid and a null
        /// Remote; StartProcessing comes last so receiving begins only after the handler and
        /// adapter are attached.
        /// </summary>
        public BaseServerClientConnection(ServerSocket socket, ThreadQueue<SocketMessage> serverQueue, DataProtocolHandler dataProtocolHandler)
        {
            CurrentSocketState = ClientConnectionState.Idle;

            NewClient();

            Identifier = Guid.NewGuid();
            Remote = socket.Socket.RemoteEndPoint;

            this.socket = socket;

            // Set the user data in the ServerSocket
            socket.UserData = this;

            socket.DataProtocolHandler = dataProtocolHandler;

            // To act as an adapter between the ServerSocket and the ServerQueue
            socket.CallerIF = new ServerSocketAdapter(serverQueue);

            // Start the receive process
            socket.StartProcessing();
        }

        protected virtual void NewClient()
        {
            // Do nothing by default
        }

        private void FailConnection(string reason)
        {
            Trace.WriteLine("Connection failed : " + reason);
                        
            Close();
        }

        /// <summary>
        /// Joins the two strings, e.g. ("Send failed", "timeout") becomes "Send failed. timeout.",
        /// traced as "Connection failed : Send failed. timeout.".
        /// </summary>
        protected void FailConnection(string reason, string failure)
        {
            FailConnection(String.Format("{0}. {1}.", reason, failure));
        }

        /// <summary>
        /// Notifies subclasses before the socket is closed, then sets Failed; there is no guard, so
        /// a repeated call repeats both the notification and the socket close.
        /// </summary>
        public void Close()
        {
            ConnectionClosed(Remote);

            socket.Close();

            CurrentSocketState = ClientConnectionState.Failed;
        }

        protected virtual void ConnectionClosed(EndPoint remoteEndPoint) { }

        /// <summary>
        /// Exceptions thrown by ProcessData are caught here and turned into a connection failure
        /// instead of propagating to the caller.
        /// </summary>
        public void ProcessReceivedData(Object receivedData)
        {
            // Ignore data if connection has failed
            if (!HasFailed)
            {
                try
                {
                    ProcessData(receivedData);
                }
                catch (Exception e)
                {
                    FailConnection(receiveFailed, e.Message);
                }
            }
        }

        protected virtual void ProcessData(object receivedData) { }

        /// <summary>
        /// Status types other than these three are ignored; a closed remote end is traced without a
        /// detail string.
        /// </summary>
        public void ProcessStatus(StatusSocketMessage.SocketStatusType status, string reason)
        {
            switch (status)
            {
                case StatusSocketMessage.SocketStatusType.SendFailed:
                    FailConnection(sendFailed, reason);
                    break;

                case StatusSocketMessage.SocketStatusType.ReceiveFailed:
                    FailConnection(receiveFailed, reason);
                    break;

                case StatusSocketMessage.SocketStatusType.RemoteEndPointClosed:
                    FailConnection(remoteEndpointClosed);
                    break;

            }
        }

        public bool HasFailed
        {
            get
            {
                return CurrentSocketState == ClientConnectionState.Failed;
            }
        }

        /// <summary>
        /// Null payloads are skipped; the failed state is not checked before sending.
        /// </summary>
        public virtual void Send(Object payload)
        {
            if (payload != null)
            {
                socket.Send(payload);
            }
        }
    }
}
