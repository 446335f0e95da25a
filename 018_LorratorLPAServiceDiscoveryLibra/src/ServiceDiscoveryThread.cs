/*
 * Hosts service discovery on its own message thread. Start registers a periodic timer and two
 * queue callbacks: one for queued actions, and one for socket events from a UdpServer listening on
 * ListenPort. ThreadStart then connects the shared controller to this object and to the host's
 * listeners, tries to open the socket and initialises the controller. Socket status changes,
 * received data, timer ticks and queued actions all become controller calls, and the controller
 * sends its requests back through ICommsTalker.Send.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connectionless;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor
{
    public class ServiceDiscoveryThread : ICommsTalker, IEventListener, IDiscoveryTalker
    {
        /// <summary>
        /// Carries LostConnectionToServiceMessage from any caller to ThreadProcessMessage; its
        /// DataAvailableEvent triggers the registered callback.
        /// </summary>
        private ThreadQueue<object> actionQueue = new ThreadQueue<object>();

        /// <summary>
        /// Controls when the socket may be reopened: TryConnecting opens only once it has elapsed.
        /// It is set to 10 seconds after a failed open and 5 seconds after the socket goes
        /// disconnected.
        /// </summary>
        TimePeriod connectionTimeout = new TimePeriod();

        private ServiceDiscoveryConfiguration configuration;

        public IDiscoveryStartingListener DiscoveryStartingListener { get; set; }

        /// <summary>
        /// Ids passed to MessageThread for the action queue, timer and socket queue callbacks; no
        /// handler here branches on them.
        /// </summary>
        private const int ThreadQueueID = 0;
        private const int TimerID = 1;
        private const int SocketQueueID = 2;

        /// <summary>
        /// Used both as the timer period given to AddTimer and as the amount the controller adds
        /// per tick, so its counter matches the tick period.
        /// </summary>
        private const int Timeout = 1000;

        MessageThread thread;
        UdpServer udpServer;

        /// <summary>
        /// Created in Start, filled by the ClientSocketAdapter attached to udpServer, and drained
        /// by ThreadSocketMessage.
        /// </summary>
        ThreadQueue<SocketMessage> socketQueue;

        public ServiceDiscoveryThread(ServiceDiscoveryConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// All callbacks are registered before thread.Start. The socket queue is created here,
        /// before ThreadStart builds the UdpServer that posts into it.
        /// </summary>
        public void Start()
        {
            this.thread = new MessageThread("Service Discovery Interface");

            this.thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            this.thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);

            this.thread.AddTimer(Timeout, TimerID, new MessageThread.MessageThreadDelegate(ProcessTimer), 100);

            this.thread.AddEventCallback(this.actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);

            this.socketQueue = new ThreadQueue<SocketMessage>("Device hardware Interface");
            this.thread.AddEventCallback(this.socketQueue.DataAvailableEvent, SocketQueueID, new MessageThread.MessageThreadDelegate(ThreadSocketMessage), 100);

            this.thread.Start();
        }

        public void Stop()
        {
            this.thread.Stop();
        }

        /// <summary>
        /// Sets the collaborators before Initialise so that its interface messages reach
        /// EventListener, and asks DiscoveryStarting for the status talker and, through out, the
        /// connection listener. If no DiscoveryStartingListener is set, responses are never passed
        /// on and broadcastDetect is never cleared, so requests repeat on every tick.
        /// </summary>
        private void ThreadStart()
        {
            ServiceDiscoveryController.CreateInstance();
            ServiceDiscoveryController.Instance.EventListener = this;
            ServiceDiscoveryController.Instance.CommsTalker = this;
            if (this.DiscoveryStartingListener != null)
            {
                IConnectionListener connectionListener;
                ServiceDiscoveryController.Instance.StatusTalker = this.DiscoveryStartingListener.DiscoveryStarting(out connectionListener);
                ServiceDiscoveryController.Instance.ConnectionListener = connectionListener;
            }

            this.udpServer = new UdpServer("Service Discovery Server");
            this.udpServer.DataProtocolHandler = new Library.Discovery.Protocols.NetworkDiscoveryProtocolHandler();
            this.udpServer.CallerIF = new ALRITRA.Library.Threading.Sockets.ClientSocketAdapter(this.socketQueue);

            TryConnecting();

            ServiceDiscoveryController.Instance.Initialise(this.configuration);
        }

        /// <summary>
        /// Closes the socket only if it is Connected, then drops the reference so that
        /// TryConnecting does nothing afterwards.
        /// </summary>
        private void ThreadStop()
        {
            if (this.udpServer != null)
            {
                try
                {
                    if (this.udpServer.State == BaseSocket.ConnectionState.Connected)
                    {
                        this.udpServer.Close();
                    }
                }
                catch
                {
                }

                this.udpServer = null;
            }

            ServiceDiscoveryController.Instance.Stop();
        }

        /// <summary>
        /// Each tick first retries opening the socket, then lets the controller count the tick
        /// toward its resend limit.
        /// </summary>
        private void ProcessTimer(int id)
        {
            TryConnecting();
            ServiceDiscoveryController.Instance.ProcessTimer(id, Timeout);
        }

        /// <summary>
        /// Opens the listen port only when a server exists, it is Disconnected and the wait has
        /// elapsed; an exception on open sets a 10 second wait before the next try.
        /// </summary>
        private void TryConnecting()
        {
            if (this.connectionTimeout != null && this.udpServer != null && this.udpServer.State == BaseSocket.ConnectionState.Disconnected && this.connectionTimeout.HasElapsed)
            {

                try
                {
                    this.udpServer.Open(this.configuration.ListenPort);
                }
                catch (Exception)
                {
                    this.connectionTimeout.InitialiseFromSeconds(10);
                }
            }
        }

        /// <summary>
        /// Drains pending socket messages until Dequeue returns null. For a status message, its
        /// type picks the event text and whether the server is closed, and then the socket's state
        /// is reported: Disconnected also starts a 5 second reopen wait, Connected triggers a
        /// request round, and any other state counts as disconnected. Received data goes to
        /// ProcessReceived.
        /// </summary>
        private void ThreadSocketMessage(int id)
        {
            SocketMessage message = this.socketQueue.Dequeue();

            while (message != null)
            {
                if (message is ALRITRA.Library.Threading.Sockets.StatusSocketMessage)
                {
                    ALRITRA.Library.Threading.Sockets.StatusSocketMessage statusMessage = message as ALRITRA.Library.Threading.Sockets.StatusSocketMessage;
                    try
                    {
                        statusMessage.UpdateSocketState();
                    }
                    catch (Exception)
                    {
                    }

                    string text = null;
                    switch (statusMessage.Type)
                    {
                        case ALRITRA.Library.Threading.Sockets.StatusSocketMessage.SocketStatusType.ConnectComplete:
                            text = "Connected";

                            ServiceDiscoveryController.Instance.ProcessConnectionInfo(text);

                            break;

                        case ALRITRA.Library.Threading.Sockets.StatusSocketMessage.SocketStatusType.AddressResolutionFailed:
                            text = "Address resolution failed : " + statusMessage.Reason;

                            ServiceDiscoveryController.Instance.ProcessConnectionWarning(text);

                            break;

                        case ALRITRA.Library.Threading.Sockets.StatusSocketMessage.SocketStatusType.ConnectFailed:
                            text = "Connect failed : " + statusMessage.Reason;

                            ServiceDiscoveryController.Instance.ProcessConnectionWarning(text);

                            break;

                        // Receive and send failures and a closed remote end close the server and
                        // report it closed, while ConnectFailed and AddressResolutionFailed only
                        // raise a warning.
                        case ALRITRA.Library.Threading.Sockets.StatusSocketMessage.SocketStatusType.ReceiveFailed:
                            text = "Receive failed : " + statusMessage.Reason;

                            ServiceDiscoveryController.Instance.ProcessConnectionFailure(text);

                            this.udpServer.Close();
                            ServiceDiscoveryController.Instance.ProcessConnectionClosed();

                            break;

                        case ALRITRA.Library.Threading.Sockets.StatusSocketMessage.SocketStatusType.SendFailed:
                            text = "Send failed : " + statusMessage.Reason;

                            ServiceDiscoveryController.Instance.ProcessConnectionFailure(text);

                            this.udpServer.Close();
                            ServiceDiscoveryController.Instance.ProcessConnectionClosed();

                            break;

                        case ALRITRA.Library.Threading.Sockets.StatusSocketMessage.SocketStatusType.RemoteEndPointClosed:
                            text = "Remote end point closed";

                            ServiceDiscoveryController.Instance.ProcessConnectionInfo(text);

                            this.udpServer.Close();
                            ServiceDiscoveryController.Instance.ProcessConnectionClosed();

                            break;

                        default:
                            break;
                    }

                    // The state is read after any Close above, from the socket that the status
                    // refers to.
                    BaseSocket.ConnectionState state = statusMessage.Socket.State;
                    switch (state)
                    {
                        case BaseSocket.ConnectionState.Disconnected:
                            {
                                this.connectionTimeout.InitialiseFromSeconds(5);
                                ServiceDiscoveryController.Instance.Disconnected();
                                break;
                            }
                        case BaseSocket.ConnectionState.Connected:
                            {
                                ServiceDiscoveryController.Instance.Connected();
                                break;
                            }
                        default:
                            {
                                ServiceDiscoveryController.Instance.Disconnected();
                                break;
                            }
                    }
                }
                else if (message is ALRITRA.Library.Threading.Sockets.DataReceivedSocketMessage)
                {
                    ALRITRA.Library.Threading.Sockets.DataReceivedSocketMessage receivedMessage = message as ALRITRA.Library.Threading.Sockets.DataReceivedSocketMessage;

                    ServiceDiscoveryController.Instance.ProcessReceived(receivedMessage.ReceivedData);
                }

                message = this.socketQueue.Dequeue();
            }
        }

        /// <summary>
        /// Hands each queued action to the controller in arrival order until the queue is empty.
        /// </summary>
        private void ThreadProcessMessage(int id)
        {
            object message = this.actionQueue.Dequeue();

            while (message != null)
            {
                ServiceDiscoveryController.Instance.ProcessAction(message);

                message = this.actionQueue.Dequeue();
            }
        }

        /// <summary>
        /// Each request gets its own broadcast-enabled UdpClient, passed as the async state and
        /// closed in SendCompleteCallback. The packet is built from ListenPort, while TransmitPort
        /// is only the destination port. Destination is read before this returns, so the caller may
        /// reuse the message. If setup or BeginSend throws, the client is closed at once.
        /// </summary>
        void ICommsTalker.Send(ServiceDiscoveryRequestMessage message)
        {
            UdpClient client = null;
            try
            {
                client = new UdpClient();
                client.EnableBroadcast = true;

                byte[] payload = Library.Discovery.Protocols.NetworkDiscoveryProtocolHandler.RequestPacket(this.configuration.ListenPort);

                IPEndPoint ep = new IPEndPoint(message.Destination, message.Port);

                client.BeginSend(payload, payload.Length, ep, SendCompleteCallback, client);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                if (client != null)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Recovers the client from AsyncState and closes it once the send has completed.
        /// </summary>
        private void SendCompleteCallback(IAsyncResult ar)
        {
            UdpClient client = (UdpClient)ar.AsyncState;

            client.Close();
        }

        void IEventListener.ProcessDebug(Library.DataEntities.Messages.Events.EventDebugMessage message)
        {
        }

        void IEventListener.ProcessInfo(Library.DataEntities.Messages.Events.EventInfoMessage message)
        {
        }

        void IEventListener.ProcessError(Library.DataEntities.Messages.Events.EventErrorMessage message)
        {
        }

        /// <summary>
        /// Queues the marker instead of calling the controller, so the controller sees it only
        /// through ThreadProcessMessage, in order with other queued actions.
        /// </summary>
        void IDiscoveryTalker.LostCommsToService()
        {
            this.actionQueue.Enqueue(new LostConnectionToServiceMessage());
        }
    }
}
