/*
 * Connects the status service to the message bus and to its TCP clients. The public package wraps
 * one worker that owns a single message thread. Bus messages, listener events and per-client
 * socket events each arrive in their own queue, and the thread drains whichever queue signals,
 * along with a one-second timer. Starting the thread creates and initialises the status controller
 * singleton, registers the worker as its comms talker and then opens the listening port; stopping
 * reverses that. Outgoing device and result sends are deep-copied, and every send goes either to
 * all clients or to the one whose remote endpoint matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Net;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

using Lorrator.MODTCPLibrary.Network;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusLibrary.Protocols;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.StatusProcessor.Control;
using Lorrator.Library.Interfaces.Bus;

using ALRITRA.Library.Helpers;

using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.Library.DataEntities.Messages.Test;

using System.Diagnostics;

namespace Lorrator.StatusProcessor.MessageBusIF
{
    /// <summary>
    /// Bus-facing adapter whose calls all pass straight to the worker. ProcessMessage only queues,
    /// so routing never runs on the caller's thread.
    /// </summary>
    public class StatusMessageBusSolder : IMessagePackage
    {
        private StatusThread thread;

        public StatusMessageBusSolder(StatusConfiguration configuration)
        {
            thread = new StatusThread(configuration);
        }

        public int StopPriority
        {
            get
            {
                return 0;
            }
        }

        public void ProcessMessage(GenericMessage message)
        {
            thread.Enqueue(message);
        }

        public void Start(IMessageContextSwitch messageContextSwitch)
        {
            thread.Start(messageContextSwitch);
        }

        public void Stop()
        {
            thread.Stop();
        }
    }

    /// <summary>
    /// Worker that owns the status thread and its queues; it implements ICommsTalker so the
    /// controller can send to clients through the connection list held here.
    /// </summary>
    class StatusThread : ICommsTalker
    {
        private StatusConfiguration configuration;
        private StatusMessageRouter router;
        private IMessageContextSwitch messageContextSwitch;

        #region Constants
        /// <summary>
        /// Timer period, also passed to the controller on each tick as the elapsed time, so
        /// changing it changes both the tick rate and the reported step.
        /// </summary>
        const int TimerIntervalInMilliseconds = 1000;
        #endregion

        #region Threads and Thread Queues
        MessageThread thread;
        ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();
        #endregion

        #region Listener
        ListenerSocket listener;
        ThreadQueue<SocketMessage> listenerQueue = new ThreadQueue<SocketMessage>();
        #endregion

        #region Server
        /// <summary>
        /// Callback identifiers registered with the message thread; the handlers here ignore the id
        /// they receive, and TimerID shares the value 1 with ListenerQueueID.
        /// </summary>
        const int ThreadQueueID = 0;
        const int ListenerQueueID = 1;
        const int ServerQueueID = 2;
        const int TimerID = 1;

        /// <summary>
        /// Shared by the listener and send paths; failed connections are dropped on each timer tick.
        /// </summary>
        List<ServerClientConnection> clientConnections = new List<ServerClientConnection>();
        /// <summary>
        /// Every accepted connection posts its data and status messages into this one queue, and
        /// the sending connection is recovered from each message's socket.
        /// </summary>
        ThreadQueue<SocketMessage> serverQueue = new ThreadQueue<SocketMessage>();
        #endregion

        #region Construction
        internal StatusThread(StatusConfiguration configuration)
        {
            this.configuration = configuration;
            this.router = new StatusMessageRouter();
        }

        #endregion

        #region Public
        /// <summary>
        /// All four event sources are registered before thread.Start, so the thread watches every
        /// queue and the timer from its first run.
        /// </summary>
        internal void Start(IMessageContextSwitch messageContextSwitch)
        {
            this.messageContextSwitch = messageContextSwitch;
            thread = new MessageThread("Status");
            thread.StartDelegate = this.ThreadStart;
            thread.StopDelegate = this.ThreadStop;
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, ThreadProcessMessage, 100);
            thread.AddEventCallback(listenerQueue.DataAvailableEvent, ListenerQueueID, ThreadProcessSocketListenerMessage, 100);
            thread.AddEventCallback(serverQueue.DataAvailableEvent, ServerQueueID, ThreadProcessSocketServerMessage, 100);
            thread.AddTimer(TimerIntervalInMilliseconds, TimerID, this.ThreadProcessTimer, 100);
            thread.Start();
        }
        /// <summary>
        /// Does nothing if Start was never called, since the thread is only created there.
        /// </summary>
        internal void Stop()
        {
            if (thread != null)
            {
                thread.Stop();
            }
        }
        #endregion

        #region MessageThread
        /// <summary>
        /// Each tick advances the controller by the interval (1000 ms per tick), then drops
        /// connections marked failed so later sends skip them; they are not closed here.
        /// </summary>
        private void ThreadProcessTimer(int id)
        {
            StatusController.Instance.ProcessTimer(TimerIntervalInMilliseconds);
            clientConnections.RemoveAll(connection => connection.HasFailed);
        }
        /// <summary>
        /// Drains the bus queue until Dequeue returns null. A routing exception is traced and the
        /// loop moves to the next message, so one bad payload does not stall the queue.
        /// </summary>
        private void ThreadProcessMessage(int id)
        {
            GenericMessage message = actionQueue.Dequeue();
            while (message != null)
            {
                try
                {
                    // dynamic makes the router pick its Visit overload from the payload's runtime
                    // type; unmatched types reach the object overload.
                    this.router.Visit((dynamic)message.Payload);
                    
                }
                catch(Exception ex)
                {
                    Trace.WriteLine("Status error routing message : " + ex.Message);
                }
                message = actionQueue.Dequeue();
            } 
        }

        public void Enqueue(GenericMessage item)
        {
            this.actionQueue.Enqueue(item);
        }


        /// <summary>
        /// Runs on the status thread itself. The controller singleton gets its event listener and
        /// this talker before Initialise, and the listener opens last so no connection reaches the
        /// controller before it is ready.
        /// </summary>
        private void ThreadStart()
        {
            StatusController.CreateInstance();
            StatusController.Instance.EventListener = Lorrator.Library.Factories.EventFactory.Listener(messageContextSwitch);
            StatusController.Instance.CommsTalker = this;
            StatusController.Instance.Initialise(configuration);
            StartListener();
        }
        /// <summary>
        /// The controller stops first, then the listener, then each open connection is closed; the
        /// connection list itself is not cleared.
        /// </summary>
        private void ThreadStop()
        {
            StatusController.Instance.Stop();
            StopListening();
            CloseAllConnections();
        }
        #endregion

        #region Listener
        private void StartListener()
        {
            // A listener is only built when none exists or the current one is not listening on
            // IPv4, so a repeat call while listening does nothing.
            if ((listener == null) || (!listener.ListeningV4))
            {
                int port = configuration.Port;
                try
                {
                    listener = new ListenerSocket()
                    {
                        Port = port,
                        Backlog = 5
                    };
                    // The adapter turns listener events into messages on listenerQueue, which the
                    // thread drains in ThreadProcessSocketListenerMessage.
                    listener.CallerIF = new ListenerSocketAdapter(this.listenerQueue);
                    listener.StartListeningV4();
                    // The controller hears of success only after StartListeningV4 returns without
                    // throwing.
                    StatusController.Instance.StartListener();
                }
                catch (Exception ex)
                {
                    // A listener failure is reported to the controller; the thread keeps running
                    // (stopping it from here would join the thread from itself).
                    StatusController.Instance.StartListener(ex);
                    StopListening();
                }
            }
        }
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
        private void ThreadProcessSocketListenerMessage(int id)
        {
            SocketMessage message = listenerQueue.Dequeue();
            while (message != null)
            {
                this.ProcessListenerMessage(message);
                message = listenerQueue.Dequeue();
            }
        }
        /// <summary>
        /// A new server socket becomes a tracked connection that posts into serverQueue with a
        /// fresh protocol handler, and then the controller learns its remote endpoint.
        /// </summary>
        private void ProcessListenerMessage(SocketMessage message)
        {
            if (message is NewServerSocketMessage)
            {
                ServerClientConnection sc = new ServerClientConnection((message as NewServerSocketMessage).ServerSocket, this.serverQueue, new StatusProtocolHandler());
                this.clientConnections.Add(sc);
                StatusController.Instance.NewConnection(sc.Remote);
            }
            else if (message is AcceptFailedMessage)
            {
                StatusController.Instance.AcceptFailed(message as AcceptFailedMessage);
            }
            else
            {
                Trace.WriteLine("Status has received unknown listener message : " + message.GetType().ToString());
            }
        }
        #endregion

        #region Server
        private void ThreadProcessSocketServerMessage(int id)
        {
            SocketMessage message = serverQueue.Dequeue();
            while (message != null)
            {
                this.ProcessServerMessage(message);
                message = serverQueue.Dequeue();
            }
        }
        /// <summary>
        /// Routes a socket event to the connection stored as the socket's UserData: received data
        /// goes to its receive path and status events to its status handler.
        /// </summary>
        public void ProcessServerMessage(SocketMessage message)
        {
            if (message is DataReceivedSocketMessage)
            {
                DataReceivedSocketMessage dataReceivedMessage = message as DataReceivedSocketMessage;
                (dataReceivedMessage.Socket.UserData as ServerClientConnection).ProcessReceivedData(dataReceivedMessage.ReceivedData);
            }
            else if (message is StatusSocketMessage)
            {
                StatusSocketMessage statusMessage = message as StatusSocketMessage;
                (statusMessage.Socket.UserData as ServerClientConnection).ProcessStatus(statusMessage.Type, statusMessage.Reason);
            }
            else
            {
                Trace.WriteLine("Unknown server message : " + message.GetType().ToString());
            }
        }
        #endregion

        #region Implements ICommsTalker
        /// <summary>
        /// Each device is deep-copied once so the sent objects are detached from the caller's list.
        /// Every copy then goes to each target connection, so 3 devices and 2 clients give 6 Send
        /// calls.
        /// </summary>
        void ICommsTalker.Send(EndPoint connection, List<DeviceInformation> deviceList)
        {
            // A null or empty device list sends nothing.
            if ((deviceList != null) && (deviceList.Count > 0))
            {
                List<DeviceInformation> sendList=new List<DeviceInformation>();
                if (deviceList != null)
                {
                    foreach (DeviceInformation di in deviceList)
                    {
                        DeviceInformation cloned = (DeviceInformation)CloneHelper.DeepCopy(di);
                        sendList.Add(cloned);
                    }
                }
                List<ServerClientConnection> list;

                // A null endpoint broadcasts to every tracked connection, including any that
                // failed since the last timer tick.
                if(connection==null)
                {
                    list=clientConnections;
                }
                else
                {
                    list = new List<ServerClientConnection>();
                    // Only the first connection whose Remote matches under == is used; no match
                    // leaves the list empty and nothing is sent.
                    var selected = (from x in clientConnections where x.Remote == connection select x).FirstOrDefault();
                    if (selected != null)
                    {
                        list.Add(selected);
                    }
                }
                
                foreach(ServerClientConnection conn in list)
                {
                    foreach(DeviceInformation di in sendList)
                    {
                        conn.Send(di);
                    }
                }
            }
        }
        /// <summary>
        /// Targets connections the same way as the device overload, but the whole collection is
        /// deep-copied once and sent as one object; null or no results sends nothing.
        /// </summary>
        void ICommsTalker.Send(EndPoint connection, StatusCollection resultCollection)
        {
            if ((resultCollection != null) && (resultCollection.Results.Count > 0))
            {
                StatusCollection clonedResult = (StatusCollection)CloneHelper.DeepCopy(resultCollection);
                List<ServerClientConnection> list;

                if (connection == null)
                {
                    list = clientConnections;
                }
                else
                {
                    list = new List<ServerClientConnection>();
                    var selected = (from x in clientConnections where x.Remote == connection select x).FirstOrDefault();
                    if (selected != null)
                    {
                        list.Add(selected);
                    }
                }

                foreach (ServerClientConnection conn in list)
                {
                    conn.Send(clonedResult);
                }
            }
        }
        /// <summary>
        /// Service and client status objects go out through SendMessage without the deep copy used
        /// for devices and results.
        /// </summary>
        void ICommsTalker.Send(EndPoint connection, MessageServiceStatus status)
        {
            this.SendMessage(connection, status);
        }
        void ICommsTalker.Send(EndPoint connection, MessageClientStatus status)
        {
            this.SendMessage(connection, status);
        }
        #endregion

        /// <summary>
        /// Shared targeting for the status sends: a null endpoint means all connections, otherwise
        /// the first with a matching remote endpoint, and the message is passed on as is.
        /// </summary>
        private void SendMessage(EndPoint connection, Object message)
        {
            List<ServerClientConnection> list;

            if (connection == null)
            {
                list = clientConnections;
            }
            else
            {
                list = new List<ServerClientConnection>();
                var selected = (from x in clientConnections where x.Remote == connection select x).FirstOrDefault();
                if (selected != null)
                {
                    list.Add(selected);
                }
            }

            foreach (ServerClientConnection conn in list)
            {
                conn.Send(message);
            }
        }

    }
}
