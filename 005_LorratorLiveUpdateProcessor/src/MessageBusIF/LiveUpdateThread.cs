/*
 * Runs the live update service on one message thread that waits on three queues and a timer. Bus
 * messages from actionQueue are routed to the controller, listener events from listenerQueue
 * create client connections, and server events from serverQueue deliver received data and status
 * changes to those connections. New database results reach SendToAllClients through the router and
 * controller during ThreadProcessMessage and are sent to every connection in clientConnections.
 * Start must be called before Stop, and the controller is wired up inside ThreadStart so that
 * listener start-up can already report through it.
 */
using System;
using System.Collections.Generic;

using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

using Lorrator.LiveUpdateProcessor.Control;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Factories;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Network;
using System.Diagnostics;


namespace Lorrator.LiveUpdateProcessor.MessageBusIF
{
    class LiveUpdateThread : ISendListener
    {
        /// <summary>
        /// Passed with each queue's callback registration; the handlers receive the id but do not
        /// inspect it.
        /// </summary>
        private const int ThreadQueueID   = 0;
        private const int ListenerQueueID = 1;
        private const int ServerQueueID   = 2;

        private const int TimerID = 1;

        private LiveUpdateConfiguration configuration;
        private ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();

        private LiveUpdateMessageRouter router;
        private IMessageContextSwitch messageSwitch;

        private MessageThread thread;

        private ThreadQueue<SocketMessage> listenerQueue = new ThreadQueue<SocketMessage>();
        private ListenerSocket listener;

        private ThreadQueue<SocketMessage> serverQueue = new ThreadQueue<SocketMessage>();
        /// <summary>
        /// Connections accepted by the listener; the timer removes them once they report HasFailed.
        /// </summary>
        private List<ServerClientConnection> clientConnections = new List<ServerClientConnection>();

        public LiveUpdateThread(LiveUpdateConfiguration configuration)
        {
            this.configuration = configuration;
            router = new LiveUpdateMessageRouter();
        }

        internal void Start(IMessageContextSwitch messageContextSwitch)
        {
            this.messageSwitch = messageContextSwitch;

            thread = new MessageThread("LiveUpdate Interface");
            thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);
            // Each queue's DataAvailableEvent wakes the thread, which calls the matching handler;
            // every handler drains its whole queue, not just one item.
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);
            thread.AddEventCallback(listenerQueue.DataAvailableEvent, ListenerQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessSocketListenerMessage), 100);
            thread.AddEventCallback(serverQueue.DataAvailableEvent, ServerQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessSocketServerMessage), 100);
            // Fires on a 5000 interval to prune failed connections.
            thread.AddTimer(5000, TimerID, new MessageThread.MessageThreadDelegate(ThreadProcessTimer), 100);
            thread.Start();
        }

        internal void Stop()
        {
            thread.Stop();
        }

        /// <summary>
        /// Order matters: the controller needs its listeners and configuration before
        /// StartListener, whose success or failure message reads configuration.Port.
        /// </summary>
        private void ThreadStart()
        {
            LiveUpdateController.Instance.EventListener = EventFactory.Listener(messageSwitch);
            LiveUpdateController.Instance.SendListener = this;
            LiveUpdateController.Instance.Initialise(configuration);
         
            StartListener();
        }

        /// <summary>
        /// Stops accepting new clients before closing the existing ones.
        /// </summary>
        private void ThreadStop()
        {
            LiveUpdateController.Instance.Stop();

            StopListening();
            CloseAllConnections();
        }

        #region Messaging Interface

        /// <summary>
        /// Only adds to the queue; routing happens later when the worker drains it.
        /// </summary>
        public void Enqueue(GenericMessage item)
        {
            actionQueue.Enqueue(item);
        }

        /// <summary>
        /// Drains actionQueue until Dequeue returns null, catching errors per message so one
        /// failing payload does not stop the rest of the batch.
        /// </summary>
        private void ThreadProcessMessage(int id)
        {
            GenericMessage message = actionQueue.Dequeue();
            while (message != null)
            {
                try
                {
                    // The dynamic cast makes the router pick its Visit overload from the payload's
                    // runtime type.
                    router.Visit((dynamic)message.Payload);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("LiveUpdate Processor error routing message : " + ex.Message);
                }

                message = actionQueue.Dequeue();
            }
        }
        #endregion

        #region Server

        private void ThreadProcessSocketListenerMessage(int id)
        {
            SocketMessage message = listenerQueue.Dequeue();
            while (message != null)
            {
                ProcessListenerMessage(message);

                // Get the next message from the queue (null if empty)
                message = listenerQueue.Dequeue();
            }
        }

        /// <summary>
        /// A new server socket is wrapped in a ServerClientConnection that is given serverQueue, so
        /// its data and status later arrive at ThreadProcessSocketServerMessage on this thread.
        /// </summary>
        private void ProcessListenerMessage(SocketMessage message)
        {
            if (message is NewServerSocketMessage)
            {
                ServerSocket serverSocket = (message as NewServerSocketMessage).ServerSocket;

                ServerClientConnection connection = new ServerClientConnection(serverSocket, serverQueue, new ASCIILengthPrefixXMLProtocolHandler(5));
                clientConnections.Add(connection);

                LiveUpdateController.Instance.ConnectionFrom(serverSocket.Socket.RemoteEndPoint);
            }
            else if (message is AcceptFailedMessage)
            {
                LiveUpdateController.Instance.AcceptFailed(message as AcceptFailedMessage);
            }
            else
            {
                Trace.WriteLine("GenericSocketController has received unknown listener message : " + message.GetType().ToString());
            }
        }

        private void ThreadProcessSocketServerMessage(int id)
        {
            SocketMessage message = serverQueue.Dequeue();
            while (message != null)
            {
                ProcessServerMessage(message);

                // Get the next message from the queue (null if empty)
                message = serverQueue.Dequeue();
            }
        }

        /// <summary>
        /// For both data and status messages, the owning ServerClientConnection is taken from the
        /// socket's UserData.
        /// </summary>
        public void ProcessServerMessage(SocketMessage message)
        {
            if (message is DataReceivedSocketMessage)
            {
                DataReceivedSocketMessage received = message as DataReceivedSocketMessage;
                (received.Socket.UserData as ServerClientConnection).ProcessReceivedData(received.ReceivedData);
            }
            else if (message is StatusSocketMessage)
            {
                StatusSocketMessage status = message as StatusSocketMessage;

                ServerClientConnection connection = status.Socket.UserData as ServerClientConnection;

                connection.ProcessStatus(status.Type, status.Reason);

                // A disconnection is reported only for a remote close, and only after the
                // connection has processed the status.
                if (status.Type == StatusSocketMessage.SocketStatusType.RemoteEndPointClosed)
                {
                    LiveUpdateController.Instance.DisconnectedFrom(connection.Remote);
                }
            }
            else
            {
                Trace.WriteLine("Unknown server message : " + message.GetType().ToString());
            }
        }

        /// <summary>
        /// Removes failed connections in place; index advances only when nothing is removed,
        /// because RemoveAt shifts later items down. Example: with [A failed, B failed, C], A is
        /// removed at index 0, then B (now at index 0) is removed, and C is kept, ending with index
        /// 1.
        /// </summary>
        private void ThreadProcessTimer(int id)
        {
            int index = 0;

            // Remove any failed connections
            while (index < clientConnections.Count)
            {
                if (clientConnections[index].HasFailed)
                {
                    clientConnections.RemoveAt(index);
                }
                else
                {
                    index++;
                }
            }
        }
        #endregion

        #region Listener Methods

        /// <summary>
        /// Does nothing while a listener exists and ListeningV4 is true; otherwise a new
        /// ListenerSocket replaces any old one.
        /// </summary>
        private void StartListener()
        {
            if (listener == null || !listener.ListeningV4)
            {
                int port = configuration.Port;

                try
                {
                    listener = new ListenerSocket()
                    {
                        Port     = port,
                        Backlog  = 5
                    };

                    // The adapter is given listenerQueue, where NewServerSocketMessage and
                    // AcceptFailedMessage are read by ThreadProcessSocketListenerMessage.
                    listener.CallerIF = new ListenerSocketAdapter(listenerQueue);

                    listener.StartListeningV4();

                    LiveUpdateController.Instance.StartListener();
                }
                catch (Exception ex)
                {
                    // Any failure during creation or start is reported with the port, and
                    // listening is stopped on whatever listener was assigned.
                    LiveUpdateController.Instance.StartListener(ex);
                    StopListening();
                }
            }
        }

        /// <summary>
        /// Unlike ThreadStop, acts only while ListeningV4 is true.
        /// </summary>
        private void StopListener()
        {
            if (listener != null && listener.ListeningV4)
            {
                StopListening();
                CloseAllConnections();
            }
        }
        #endregion

        #region General Methods

        private void StopListening()
        {
            if (listener != null)
            {
                listener.StopListeningV4();
            }
        }

        private void CloseAllConnections()
        {
            foreach (ServerClientConnection connection in clientConnections)
            {
                connection.Close();
            }
        }

        #endregion

        #region ISendListener Members

        /// <summary>
        /// Explicit implementation, so the controller reaches it only through its ISendListener
        /// reference; with no clients nothing is sent.
        /// </summary>
        void ISendListener.SendToAllClients(object payload)
        {
            foreach (ServerClientConnection connection in clientConnections)
            {
                connection.Send(payload);
            }
        }

        #endregion
    }
}
