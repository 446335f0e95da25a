/*
 * Talks to the status service over TCP on its own message thread and passes all events to the
 * StatusCommsController singleton. A server found by discovery arrives through
 * IStatusTalker.DiscoveredServer and is queued as a ConnectToStatusService. On the thread the
 * controller hands it back to IStatusCommsTalker.Connect, which opens a new socket. The socket's
 * status and data messages come in through socketQueue. ThreadSocketMessage turns them into
 * controller calls and decides from the socket's state whether the service counts as connected.
 * Start must run before any discovery result or Connect, since it creates socketQueue, and
 * ThreadStart expects the discovery thread to exist already.
 */
using System;
using System.Net;
using ALRITRA.Library;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Threading.Sockets;
using ALRITRA.Library.Threading;
using Lorrator.LPAStatus.StatusCommsProcessor.Controller;
using Lorrator.LPAStatus.StatusCommsProcessor.Interfaces;
using Lorrator.LPAStatus.StatusCommsProcessor.Messages;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusLibrary.Protocols;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;

namespace Lorrator.LPAStatus.StatusCommsProcessor
{
    public class StatusCommsThread : IStatusTalker, IStatusCommsTalker
    {
        private const int ThreadQueueID = 0;

        private const int TimerID = 1;

        private const int SocketQueueID = 2;

        private ThreadQueue<object> actionQueue = new ThreadQueue<object>();

        private MessageThread thread;

        /// <summary>
        /// Created in Start. Each socket's adapter posts its status and received data here so they
        /// are handled on this thread.
        /// </summary>
        private ThreadQueue<SocketMessage> socketQueue;

        /// <summary>
        /// Replaced on every Connect. Only status messages from the current socket are acted on.
        /// </summary>
        private TcpClientSocket statusClient;

        internal void Start()
        {
            this.thread = new MessageThread("Status Interface");
            this.thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            this.thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);
            this.thread.AddEventCallback(this.actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);
            this.thread.AddTimer(250, TimerID, new MessageThread.MessageThreadDelegate(ThreadTimer), 100);
            //queue where network layer notifies its status ... reqd to deal with the many threads
            socketQueue = new ThreadQueue<SocketMessage>("Status Interface");
            this.thread.AddEventCallback(this.socketQueue.DataAvailableEvent, SocketQueueID, new MessageThread.MessageThreadDelegate(ThreadSocketMessage), 100);
            this.thread.Start();
        }

        /// <summary>
        /// Needs Start to have run, since thread is used without a null check.
        /// </summary>
        internal void Stop()
        {
            this.thread.Stop();
        }

        /// <summary>
        /// The controller gets this object as its comms talker, the discovery thread as its
        /// discovery talker, and the view model as listener only if the view model implements
        /// IConnectionListener.
        /// </summary>
        private void ThreadStart()
        {
            StatusCommsController.CreateInstance();
            StatusCommsController.Instance.CommsTalker = this;
            StatusCommsController.Instance.DiscoveryTalker = Lorrator.LPAStatus.DataModel.DataModelLocator.ServiceDiscoveryDataModel.ServiceDiscoveryThread; // This highlights the requirement of the Discovery Thread to be started first
            object reference = Lorrator.Library.ViewModel.ViewModelLocator.Instance;

            if (reference is Lorrator.LPAStatus.ViewModel.StatusViewModelLocator)
            {
                object viewModel = ((Lorrator.LPAStatus.ViewModel.StatusViewModelLocator)reference).StatusViewModel;

                if (viewModel is IConnectionListener)
                {
                    StatusCommsController.Instance.ConnectionListener = viewModel as IConnectionListener;
                }
            }

            StatusCommsController.Instance.Initialise();
        }

        /// <summary>
        /// Closes the socket, ignoring errors, before letting the controller stop.
        /// </summary>
        private void ThreadStop()
        {
            if (this.statusClient != null)
            {
                try
                {
                    this.statusClient.Close();
                }
                catch
                {
                }
            }

            StatusCommsController.Instance.Stop();
        }

        private void ThreadTimer(int id)
        {
            StatusCommsController.Instance.ProcessTimer();
        }

        /// <summary>
        /// Only queues the endpoint, so the connect itself happens on this thread.
        /// </summary>
        void IStatusTalker.DiscoveredServer(NetworkDiscoveryResponseMessage payload)
        {
            IPEndPoint ipe = NetworkDiscoveryResponseHelper.Server(payload);
            actionQueue.Enqueue(new ConnectToStatusService() { StatusService = ipe });
        }

        private void ThreadSocketMessage(int id)
        {
            SocketMessage socketMessage = socketQueue.Dequeue();

            while (socketMessage != null)
            {
                // A status message from an earlier client is dropped, so it cannot close the
                // current one.
                if (socketMessage is StatusSocketMessage && (socketMessage as StatusSocketMessage).Socket == statusClient)
                {
                    StatusSocketMessage statusMessage = socketMessage as StatusSocketMessage;
                    try
                    {
                        // Refreshes the socket state read after the switch; errors are ignored.
                        statusMessage.UpdateSocketState();
                    }
                    catch (Exception)
                    {
                    }

                    string reason = null;

                    // Each status type produces a controller call, and for the failure types also
                    // a close. The socket's state after the switch then decides the outcome.
                    // Example: AddressResolutionFailed only warns here, but unless the state is
                    // Connected, Disconnect below closes the socket and reports Disconnected.
                    switch (statusMessage.Type)
                    {

                        case StatusSocketMessage.SocketStatusType.ConnectComplete:
                            {
                                reason = "Connected";
                                StatusCommsController.Instance.ProcessConnectionInfo(reason);
                            }

                            break;

                        case StatusSocketMessage.SocketStatusType.AddressResolutionFailed:
                            {
                                reason = "Address resolution failed : " + statusMessage.Reason;
                                StatusCommsController.Instance.ProcessConnectionWarning(reason);
                            }

                            break;

                        case StatusSocketMessage.SocketStatusType.ConnectFailed:
                            {
                                reason = "Connect failed : " + statusMessage.Reason;
                                StatusCommsController.Instance.ProcessConnectionWarning(reason);
                                statusClient.Close();
                            }
                            break;
                        case StatusSocketMessage.SocketStatusType.ReceiveFailed:
                            {
                                reason = "Receive failed : " + statusMessage.Reason;
                                StatusCommsController.Instance.ProcessConnectionFailure(reason);
                                statusClient.Close();
                                StatusCommsController.Instance.ProcessConnectionClosed();
                            }
                            break;
                        case StatusSocketMessage.SocketStatusType.SendFailed:
                            {
                                reason = "Send failed : " + statusMessage.Reason;
                                StatusCommsController.Instance.ProcessConnectionFailure(reason);
                                statusClient.Close();
                                StatusCommsController.Instance.ProcessConnectionClosed();
                            }
                            break;
                        case StatusSocketMessage.SocketStatusType.RemoteEndPointClosed:
                            {
                                reason = "Remote end point closed";
                                StatusCommsController.Instance.ProcessConnectionInfo(reason);
                                statusClient.Close();
                                StatusCommsController.Instance.ProcessConnectionClosed();
                            }
                            break;
                    }

                    // Connected reports Connected to the controller. Disconnected and every other
                    // state close the socket and report Disconnected.
                    BaseSocket.ConnectionState state = statusMessage.Socket.State;
                    if (state == BaseSocket.ConnectionState.Disconnected)
                    {
                        Disconnect();
                    }
                    else if (state == BaseSocket.ConnectionState.Connected)
                    {
                        StatusCommsController.Instance.Connected();
                    }
                    else
                    {
                        Disconnect();
                    }
                }
                else if (socketMessage is DataReceivedSocketMessage)
                {
                    DataReceivedSocketMessage receivedSocketMessage = socketMessage as DataReceivedSocketMessage;
                    StatusCommsController.Instance.ProcessReceived(receivedSocketMessage.ReceivedData);
                }

                socketMessage = socketQueue.Dequeue();
            }
        }

        /// <summary>
        /// Drains the action queue, such as ConnectToStatusService requests, into the controller
        /// until Dequeue returns null.
        /// </summary>
        private void ThreadProcessMessage(int id)
        {
            object eventMessage = actionQueue.Dequeue();

            while (eventMessage != null)
            {
                StatusCommsController.Instance.ProcessReceived(eventMessage);
                eventMessage = actionQueue.Dequeue();
            }
        }

        private void Disconnect()
        {
            CloseStatusConnection();
            StatusCommsController.Instance.Disconnected();
        }

        /// <summary>
        /// Closes but keeps the reference, so late status messages from this socket still match
        /// statusClient until Connect replaces it.
        /// </summary>
        private void CloseStatusConnection()
        {
            if (statusClient != null)
            {
                try
                {
                    statusClient.Close();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Runs on the message thread through the controller. statusClient is assigned before
        /// Connect, so status messages from the new socket already pass the filter in
        /// ThreadSocketMessage.
        /// </summary>
        void IStatusCommsTalker.Connect(IPEndPoint endPoint)
        {
            CloseStatusConnection();
            statusClient = new TcpClientSocket();
            statusClient.CallerIF = new ClientSocketAdapter(this.socketQueue);
            statusClient.DataProtocolHandler = new StatusProtocolHandler();
            statusClient.UserData = this;
            statusClient.Connect(endPoint);
        }
    }


}
