/*
 * Runs the MODBus hardware interface on one message thread that services a timer and three queues:
 * an action queue of bus messages, and a socket queue and a serial queue of status and data events
 * from TCP and RTU serial connections. Bus payloads are routed by runtime type through
 * MODTCPMessageRouter to the MODTCPController singleton, which calls back into this class through
 * ICommsListener and IMODCommand to connect, send, disconnect and close. Connections are kept in a
 * dictionary keyed by ConnectionInfo, and each one reports back on the queue chosen by its
 * protocol. Start must run before any connection is made, because it creates those two queues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.Factories;
using Lorrator.Library.Hardware;
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.Serial;
using Lorrator.Library.Threading.Serial;
using Lorrator.MODTCP.MODTCPProcessor.Control;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Factories;
using Lorrator.MODTCPLibrary.MODTCP;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
    internal class MODTCPThread : ICommsListener, IMODCommand
    {
        #region fields

        /// <summary>
        /// Callback identifiers given to the message thread for each registered wait handle and the
        /// timer; ProcessTimer receives one of these as its id but ignores it.
        /// </summary>
        private const int ThreadQueueID = 0;
        private const int TimerID = 1;
        private const int SocketQueueID = 2;
        private const int SerialQueueID = 3;

        /// <summary>
        /// Used three ways: as the wait timeout of each event callback, as the timer interval, and
        /// as the period handed to the controller on each timer tick, so changing it alters all
        /// three together.
        /// </summary>
        private const int TimeoutPeriod = 100;

        private IMessageContextSwitch messageContextSwitch;

        MODTCPConfiguration configuration;
        MODTCPMessageRouter router;

        MessageThread thread;
        /// <summary>
        /// Created with the object rather than in Start, so Enqueue accepts messages at any time;
        /// the socket and serial queues exist only once Start has run.
        /// </summary>
        ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();
        ThreadQueue<SocketMessage> socketQueue;
        ThreadQueue<SerialMessage> serialQueue;
        /// <summary>
        /// Reset to five seconds whenever a serial stream reports the Disconnected state.
        /// </summary>
        TimePeriod connectionTimeout = new TimePeriod();

        /// <summary>
        /// Searched by the MODBusRequest overload of Send and closed in ThreadStop; null entries
        /// are skipped in both places.
        /// </summary>
        List<TcpClientSocket> clientSocketList = new List<TcpClientSocket>();
        /// <summary>
        /// Every connection made through IMODCommand.Connect, keyed by the ConnectionInfo it was
        /// created with; this class never removes entries, so a disconnected connection stays
        /// available for reuse.
        /// </summary>
        Dictionary<ConnectionInfo, FullConnectionInfo> allConnections = new Dictionary<ConnectionInfo, FullConnectionInfo>();

        List<RTUSerialComms> serialDevices = new List<RTUSerialComms>();
        #endregion

        #region constructor

        internal MODTCPThread(MODTCPConfiguration configuration)
        {
            this.configuration = configuration;
            this.router = new MODTCPMessageRouter();
        }

        #endregion

        #region events

        #region thread events

        /// <summary>
        /// Must be called before anything that needs the socket or serial queue: it wires the
        /// action queue, timer, socket queue and serial queue into a new MessageThread and then
        /// starts it, so the callbacks below are dispatched by that thread.
        /// </summary>
        internal void Start(IMessageContextSwitch messageContextSwitch)
        {
            this.messageContextSwitch = messageContextSwitch;

            // Create the thread, and supply the start and stop delegates.
            this.thread = new MessageThread("MOD TCP hardware Interface");
            this.thread.StartDelegate = ThreadStart;
            this.thread.StopDelegate = ThreadStop;

            // Add a callback for the WaitHandle for the thread queue
            this.thread.AddEventCallback(this.actionQueue.DataAvailableEvent, ThreadQueueID, this.ThreadProcessMessage, TimeoutPeriod);
            // Add a timers
            this.thread.AddTimer(TimeoutPeriod, TimerID, ProcessTimer, TimeoutPeriod);

            // Add a callback for the socket queue 
            this.socketQueue = new ThreadQueue<SocketMessage>("MOD TCP hardware Interface");
            // TCP status and data events arrive here because IMODCommand.Connect hands this queue
            // to every FullConnectionInfo whose protocol is not RTUOverSerial.
            this.thread.AddEventCallback(this.socketQueue.DataAvailableEvent, SocketQueueID, ThreadSocketMessage, TimeoutPeriod);

            // Add a callback for the serial port queue 
            this.serialQueue = new ThreadQueue<SerialMessage>("MOD RTU hardware Interface");
            // Serial status and data events arrive here; IMODCommand.Connect passes this queue
            // only when the protocol is RTUOverSerial.
            this.thread.AddEventCallback(this.serialQueue.DataAvailableEvent, SerialQueueID, ThreadSerialMessage, TimeoutPeriod);

            this.thread.Start();
        }

        internal void Stop()
        {
            // Stopping the thread runs ThreadStop, registered above as its stop delegate.
            this.thread.Stop();
        }

        /// <summary>
        /// Runs as the thread's start delegate. The listeners are registered before any connect
        /// request is queued and before the controller is initialised, so they are in place when
        /// the controller handles the queued requests and its Initialise call.
        /// </summary>
        private void ThreadStart()
        {
            // Setup the control interfaces - not doing this at the constructor stage as this is where we know we are up and running
            MODTCPController.Instance.EventListener = EventFactory.Listener(this.messageContextSwitch);
            MODTCPController.Instance.CommandListener = this;
            MODTCPController.Instance.CommsListener = this;
            MODTCPController.Instance.LPListener = LPFactory.Listener(this.messageContextSwitch);
            MODTCPController.Instance.StatusListener = StatusFactory.Listener(this.messageContextSwitch);

            // TCP/IP network devices
            if (configuration.DeviceList != null && configuration.DeviceList.Count > 0)
            {
                // Each configured TCP device becomes a MODBusConnectRequest on the action queue;
                // it is not connected here but routed later through ThreadProcessMessage to
                // ProcessConnectRequest.
                foreach (NetworkDeviceInfo device in configuration.DeviceList)
                {
                    // Configured devices go through the same connect request path as the serial
                    // ports below.
                    var request = new MODBusConnectRequest
                    {
                        Address = device.Connection.Address,
                        DeviceID = device.Connection.DeviceID,
                        Protocol = device.Connection.Protocol,
                        DeviceType = device.Connection.DeviceType,
                        HardwareAddress = device.Connection.HardwareAddress
                    };
                    Enqueue(new GenericMessage { Destination = null, Payload = request });
                }
            }
            // Default serial port devices
            if (this.configuration.SerialPortDevicesConfiguration != null &&
                this.configuration.SerialPortDevicesConfiguration.SerialDevices != null &&
                this.configuration.SerialPortDevicesConfiguration.SerialDevices.Count > 0)
            {
                foreach (SerialDevice device in this.configuration.SerialPortDevicesConfiguration.SerialDevices)
                {
                    // Serial ports are queued the same way, with the port name as Address and the
                    // RTU-over-serial protocol, which is the protocol IMODCommand.Connect checks
                    // to pick the serial queue.
                    var type = new MODBusConnectRequest
                    {
                        Address = device.Port,
                        AutoDetected = false,
                        DeviceID = 204u,
                        Protocol = DeviceProtocol.ProtocolType.RTUOverSerial,
                        DeviceType = DeviceProtocol.DeviceType.Serial
                    };
                    Enqueue(new GenericMessage { Destination = null, Payload = type });
                }
            }

            // Gives the controller one timer tick straight away instead of waiting a full
            // TimeoutPeriod for the first timer event.
            ProcessTimer(ThreadQueueID);

            // Create and share the database interface object
            MODTCPController.Instance.DatabaseListener = DatabaseFactory.Listener(messageContextSwitch);

            // Initialise the controller
            MODTCPController.Instance.Initialise(configuration);
        }

        /// <summary>
        /// Runs as the thread's stop delegate. Each close has its own empty catch, so one failing
        /// socket or port does not stop the rest from closing, and the controller is stopped last.
        /// </summary>
        private void ThreadStop()
        {
            foreach (TcpClientSocket socket in clientSocketList)
            {
                if (socket != null)
                {
                    try
                    {
                        if (socket.State == BaseSocket.ConnectionState.Connected)
                        {
                            // UserData is cleared before closing, so any status message this close
                            // produces finds no FullConnectionInfo and is skipped by
                            // ThreadSocketMessage.
                            socket.UserData = null;
                            socket.Close();
                        }
                    }
                    catch
                    {
                    }
                }
            }

            foreach (RTUSerialComms serialDevice in serialDevices)
            {
                try
                {
                    // ShuttingDown is set on every serial device, even one that is not connected,
                    // before Close is considered.
                    serialDevice.ShuttingDown = true;
                    if (serialDevice.State == SerialComms.ConnectionState.Connected)
                        serialDevice.Close();
                }
                catch
                {
                }
            }

            MODTCPController.Instance.Stop();
        }

        #endregion

        #region timer event

        /// <summary>
        /// The id argument is ignored; the controller gets the current UTC time and TimeoutPeriod
        /// on every call, whether from the timer or from ThreadStart.
        /// </summary>
        private void ProcessTimer(Int32 id)
        {
            MODTCPController.Instance.ProcessTimer(DateTime.UtcNow, TimeoutPeriod);
        }

        #endregion

        #region socket events

        /// <summary>
        /// Drains the socket queue until Dequeue returns null, so one wake-up handles every message
        /// queued so far; messages that are neither status nor data messages are dequeued and
        /// dropped.
        /// </summary>
        private void ThreadSocketMessage(Int32 id)
        {
            SocketMessage message = this.socketQueue.Dequeue();
            while (message != null)
            {
                if (message is StatusSocketMessage)
                {
                    StatusSocketMessage statusMessage = message as StatusSocketMessage;
                    // The socket's state is refreshed from the message before any handling.
                    statusMessage.UpdateSocketState();

                    TcpClientSocket socket = statusMessage.Socket as TcpClientSocket;
                    FullConnectionInfo fullConnection = socket.UserData as FullConnectionInfo;
                    NetworkDeviceInfo connection = fullConnection != null ? fullConnection.DeviceInfo : null;
                    
                    String userMessage = null;
                    DateTime disconnectionTime = DateTime.UtcNow;
                    // Sockets without a FullConnectionInfo, such as those ThreadStop cleared, are
                    // skipped; the next message must be dequeued here because continue bypasses
                    // the dequeue at the bottom of the loop, which would otherwise spin on the
                    // same message.
                    if (fullConnection == null || connection == null)
                    {
                        message = this.socketQueue.Dequeue();
                        continue;
                    }

                    switch (statusMessage.Type)
                    {
                        case StatusSocketMessage.SocketStatusType.ConnectComplete:
                            userMessage = String.Format("Connected to {0}/{1} ({2})", connection.Connection.Address, connection.Connection.DeviceID, connection.Connection.Protocol);
                            MODTCPController.Instance.ProcessConnected(connection.UserData, true, userMessage);
                            break;
                        // Only a warning: the socket is neither closed nor reported as closed.
                        case StatusSocketMessage.SocketStatusType.AddressResolutionFailed:
                            // There is not point in doing anything here as we are not attempting to connect immediately
                            userMessage = "Address resolution failed : " + statusMessage.Reason;
                            MODTCPController.Instance.ProcessConnectionWarning(userMessage);
                            break;
                        // ConnectFailed, SendFailed and RemoteEndPointClosed all close the socket
                        // and report the closure with the disconnection time and the connection's
                        // user data; ReceiveFailed does the same after first reporting a
                        // connection failure.
                        case StatusSocketMessage.SocketStatusType.ConnectFailed:
                            socket.Close();
                            MODTCPController.Instance.ProcessConnectionClosed(disconnectionTime, connection.UserData, statusMessage.Reason);
                            break;
                        case StatusSocketMessage.SocketStatusType.ReceiveFailed:
                            userMessage = "Receive failed : " + statusMessage.Reason;
                            MODTCPController.Instance.ProcessConnectionFailure(userMessage);
                            socket.Close();
                            MODTCPController.Instance.ProcessConnectionClosed(disconnectionTime, connection.UserData, statusMessage.Reason);
                            break;
                        case StatusSocketMessage.SocketStatusType.SendFailed:
                            userMessage = "Send failed : " + statusMessage.Reason;
                            socket.Close();
                            MODTCPController.Instance.ProcessConnectionClosed(disconnectionTime, connection.UserData, statusMessage.Reason);
                            break;
                        case StatusSocketMessage.SocketStatusType.RemoteEndPointClosed:
                            userMessage = "Remote end point closed";
                            socket.Close();
                            MODTCPController.Instance.ProcessConnectionClosed(disconnectionTime, connection.UserData, statusMessage.Reason);
                            break;
                    }
                }
                else if (message is DataReceivedSocketMessage)
                {
                    // Received data goes to the controller with the UserData of the connection's
                    // NetworkDeviceInfo, the same value the status handlers pass.
                    DataReceivedSocketMessage dataMessage = message as DataReceivedSocketMessage;
                    TcpClientSocket socket = dataMessage.Socket as TcpClientSocket;
                    FullConnectionInfo fullConnection = socket.UserData as FullConnectionInfo;
                    NetworkDeviceInfo connection = fullConnection.DeviceInfo;
                    MODTCPController.Instance.ProcessReceived(connection.UserData, dataMessage.ReceivedData);
                }

                message = this.socketQueue.Dequeue();
            }
        }

        /// <summary>
        /// Serial counterpart of ThreadSocketMessage, draining the serial queue until empty; unlike
        /// the socket handler, each status message also updates the controller's overall connection
        /// state after the per-type handling.
        /// </summary>
        private void ThreadSerialMessage(Int32 id)
        {
            SerialMessage message = this.serialQueue.Dequeue();
            while (message != null)
            {
                if (message is StatusSerialMessage)
                {
                    StatusSerialMessage statusMessage = message as StatusSerialMessage;
                    statusMessage.UpdateState();

                    RTUSerialComms serialStream = statusMessage.Stream as RTUSerialComms;
                    FullConnectionInfo fullConnection = serialStream.UserData as FullConnectionInfo;
                    NetworkDeviceInfo connection = fullConnection.DeviceInfo;
                    
                    String userMessage = null;
                    DateTime disconnectionTime = DateTime.UtcNow;
                    switch (statusMessage.Type)
                    {
                        case StatusSerialMessage.SerialStatusType.ConnectComplete:
                            userMessage = String.Format("Connected to serial port {0}", serialStream.ComPort);
                            MODTCPController.Instance.ProcessConnected(connection.UserData, true, userMessage);
                            break;
                        case StatusSerialMessage.SerialStatusType.ReadFailed:
                            userMessage = "Receive failed : " + statusMessage.Reason;
                            MODTCPController.Instance.ProcessConnectionFailure(userMessage);
                            serialStream.Close();
                            MODTCPController.Instance.ProcessConnectionClosed(disconnectionTime, connection.UserData, statusMessage.Reason);
                            break;
                        case StatusSerialMessage.SerialStatusType.WriteFailed:
                            userMessage = "Send failed : " + statusMessage.Reason;
                            serialStream.Close();
                            MODTCPController.Instance.ProcessConnectionClosed(disconnectionTime, connection.UserData, statusMessage.Reason);
                            break;
                        // A failed serial connect is closed and reported as closed without a
                        // separate failure message.
                        case StatusSerialMessage.SerialStatusType.ConnectFailed:
                            serialStream.Close();
                            MODTCPController.Instance.ProcessConnectionClosed(disconnectionTime, connection.UserData, statusMessage.Reason);
                            break;
                    }

                    // Update connection status
                    var state = statusMessage.Stream.State;
                    // The stream state after handling decides the overall state: Connected calls
                    // Connected, Disconnected calls Disconnected and resets connectionTimeout to
                    // five seconds, and every other state also counts as disconnected.
                    switch (state)
                    {
                        case SerialComms.ConnectionState.Disconnected:
                            this.connectionTimeout.InitialiseFromSeconds(5);
                            MODTCPController.Instance.Disconnected();
                            break;
                        case SerialComms.ConnectionState.Connected:
                            MODTCPController.Instance.Connected();
                            break;
                        default:
                            MODTCPController.Instance.Disconnected();
                            break;
                    }
                }
                else if (message is DataReadSerialMessage)
                {
                    DataReadSerialMessage dataMessage = message as DataReadSerialMessage;
                    RTUSerialComms serialStream = dataMessage.Stream as RTUSerialComms;
                    FullConnectionInfo fullConnection = serialStream.UserData as FullConnectionInfo;
                    NetworkDeviceInfo connection = fullConnection.DeviceInfo;
                    MODTCPController.Instance.ProcessReceived(connection.UserData, dataMessage.ReceivedData);
                }

                message = this.serialQueue.Dequeue();
            }
        }

        #endregion

        #region thread events

        /// <summary>
        /// Drains the action queue; each payload is typed dynamic so the router's Visit overload is
        /// picked from its runtime type, and types without their own overload fall to
        /// Visit(Object).
        /// </summary>
        private void ThreadProcessMessage(Int32 id)
        {
            GenericMessage message;

            message = this.actionQueue.Dequeue();
            while (message != null)
            {
                try
                {
                    dynamic dData = message.Payload;
                    this.router.Visit(dData);
                }
                catch (Exception ex)
                {
                    // Caught per message, so a payload whose routing throws is traced and the loop
                    // moves on to the next one instead of leaving the rest queued.
                    Trace.WriteLine("Hardware Thread error routing message : " + ex.Message);
                }

                message = this.actionQueue.Dequeue();
            }
        }

        #endregion

        #endregion

        #region public implementation

        #region ICommsListener impmlementation

        /// <summary>
        /// Messages delivered here carry no connection, so the controller receives null as the user
        /// data.
        /// </summary>
        public void Receive(MODTCPMessage message)
        {
            MODTCPController.Instance.ProcessReceived(null, message);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Sends to the first connected socket whose UserData is a NetworkDeviceInfo with a
        /// matching Address; if none matches, to the first serial device whose ComPort equals that
        /// Address. If neither matches, the request is dropped without any report.
        /// </summary>
        public void Send(MODBusRequest message)
        {
            bool ok = false;
            if (this.clientSocketList != null)
            {
                foreach (TcpClientSocket socket in this.clientSocketList)
                {
                    if (socket != null)
                    {
                        NetworkDeviceInfo connection = socket.UserData as NetworkDeviceInfo;
                        if (connection != null &&
                            connection.Connection.Address == message.Address &&
                            socket.State == BaseSocket.ConnectionState.Connected)
                        {
                            socket.Send(message);
                            ok = true;
                            break;
                        }
                    }
                }
            }

            // Device on comms port?
            if (!ok)
            {
                foreach (RTUSerialComms comms in serialDevices)
                {
                    if (comms.ComPort == message.Address)
                    {
                        comms.Send(message);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only makes sure the socket list exists; no connection is opened here.
        /// </summary>
        public void Connect(MODBusConnectRequest message)
        {
            // Build list of clients
            if (this.clientSocketList == null)
                this.clientSocketList = new List<TcpClientSocket>();
        }

        /// <summary>
        /// Can be called before Start, since the action queue is created with the object; messages
        /// wait until the thread services the queue.
        /// </summary>
        public void Enqueue(GenericMessage item)
        {
            this.actionQueue.Enqueue(item);
        }

        #endregion

        #region IMODCommand method implementation
        
        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="connectionInfo">Connection details for either TCP or Serial port connection</param>
        /// <param name="userData">Data to use in callbacks</param>
        /// <returns>true if connect call is made</returns>
        bool IMODCommand.Connect(ConnectionInfo connectionInfo, Object userData)
        {
            // Returns true only when Connect was called on a new connection or on an existing one
            // marked Disconnected; a known connection that is not disconnected is left alone and
            // false is returned, as it is when anything throws.
            bool connected = false;
            try
            {
                // Need to see if one of these already exists
                var existing = HardwareExists(connectionInfo);

                FullConnectionInfo fullConnection = null;
                if (existing.Key != null)
                {
                    if (existing.Value.Disconnected)
                        fullConnection = existing.Value;
                }
                else
                {
                    // Create new connection
                    if (connectionInfo.Protocol == DeviceProtocol.ProtocolType.RTUOverSerial)
                    {
                        // The queue passed in decides where the connection's events come back: the
                        // serial queue for RTU over serial, handled by ThreadSerialMessage,
                        // otherwise the socket queue, handled by ThreadSocketMessage.
                        fullConnection = new FullConnectionInfo(connectionInfo, userData, serialQueue);
                    }
                    else
                    {
                        fullConnection = new FullConnectionInfo(connectionInfo, userData, socketQueue);
                    }

                    // Added before Connect is called, so the entry stays even if Connect throws; a
                    // later Connect with the same details finds it and retries only if it is
                    // marked Disconnected.
                    allConnections.Add(connectionInfo, fullConnection);
                }

                if (fullConnection != null)
                {
                    // The outcome of this call arrives later as a status message on the queue
                    // chosen above, so a true result means only that the call was made.
                    fullConnection.Connect();
                    connected = true;
                }
            }
            catch
            {
            }

            return connected;
        }

        /// <summary>
        /// Linear scan comparing each stored key with DeviceHelper.Compare. When nothing matches,
        /// the default pair is returned, whose Key is null, and every caller tests Key for that. A
        /// Changed result counts as a match but first overwrites the stored key's Address with the
        /// new one, so a device that moved address keeps its existing FullConnectionInfo.
        /// </summary>
        private KeyValuePair<ConnectionInfo, FullConnectionInfo> HardwareExists(ConnectionInfo connectionInfo)
        {
            KeyValuePair<ConnectionInfo, FullConnectionInfo> target = new KeyValuePair<ConnectionInfo, FullConnectionInfo>();
            foreach (var kvp in allConnections)
            {
                DeviceHelper.CompareResult result = DeviceHelper.Compare(kvp.Key, connectionInfo);
                if (result == DeviceHelper.CompareResult.Same)
                {
                    target = kvp;
                    break;
                }
                else if (result == DeviceHelper.CompareResult.Changed)
                {
                    // Update the address of the original one
                    kvp.Key.Address = connectionInfo.Address;
                    target = kvp;
                    break;
                }
            }
            
            return target;
        }

        /// <summary>
        /// Send
        /// </summary>
        /// <param name="connectionInfo">Connection details for either TCP or Serial port connection</param>
        /// <param name="data">Data to send</param>
        /// <returns>true if sending</returns>
        bool IMODCommand.Send(ConnectionInfo connectionInfo, MODBusRequest data)
        {
            bool sent = false;
            try
            {
                // Returns false when no matching connection exists or the send throws; otherwise
                // it returns the connection's own Send result.
                var existing = HardwareExists(connectionInfo);
                if (existing.Key != null)
                    sent = existing.Value.Send(data);
            }
            catch
            {
            }

            return sent;
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="connectionInfo">Connection details for either TCP or Serial port connection</param>
        /// <returns>true if disconnecting</returns>
        bool IMODCommand.Disconnect(ConnectionInfo connectionInfo)
        {
            bool success = false;
            try
            {
                // Returns false when no matching connection exists or the call throws; otherwise
                // it returns the connection's own Disconnect result.
                var existing = HardwareExists(connectionInfo);
                if (existing.Key != null)
                    success = existing.Value.Disconnect();
                    
            }
            catch
            {
            }

            return success;
        }
        
        /// <summary>
        /// Close
        /// </summary>
        /// <param name="connectionInfo">Connection details for either TCP or Serial port connection</param>
        /// <returns>true if closed</returns>
        bool IMODCommand.Close(ConnectionInfo connectionInfo)
        {
            bool success = false;
            try
            {
                var existing = HardwareExists(connectionInfo);
                if (existing.Key != null)
                {
                    // Close gives no result of its own, so success means only that it returned
                    // without throwing for a known connection.
                    existing.Value.Close();
                    success = true;
                }
            }
            catch
            {
            }

            return success;
        }
        
        #endregion

        #endregion
    }
}
