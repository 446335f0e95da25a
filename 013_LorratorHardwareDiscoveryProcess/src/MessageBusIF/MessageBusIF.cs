/*
 * Runs UDP hardware discovery as a package on a message bus and reports what it finds to the
 * HardwareDiscoveryController singleton. HardwareDiscoveryMessageBusSolder forwards bus messages
 * and start/stop calls to a HardwareDiscoveryThread. That thread runs one MessageThread with three
 * callbacks: a queue of bus messages dispatched through HardwareDiscoveryMessageRouter, a 20 ms
 * timer that reopens the UDP server and ticks the controller, and a queue of socket status and
 * data messages from the UDP server. HardwareDiscoveryProtocolHandler turns 30-byte discovery
 * replies into lists of MODBusConnectRequest and addresses outgoing HardwareDiscoveryMessage
 * datagrams. The controller singleton is created in ThreadStart, so calls that reach it depend on
 * the thread having started.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.Factories;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Factories;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connectionless;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;
using Lorrator.HardwareDiscoveryProcessor.Controller;
using static Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol;

namespace Lorrator.HardwareDiscoveryProcessor.MessageBusIF
{
    [Serializable]
    class HardwareDiscoveryMessage
    {
        /// <summary>
        /// Raw bytes sent as the datagram body.
        /// </summary>
        public byte[] Content { get; set; }
        public ushort Port { get; set; }
        /// <summary>
        /// Destination address; null selects the limited broadcast address.
        /// </summary>
        public IPAddress Broadcast { get; set; }
    }

    /// <summary>
    /// Bus-facing package with no logic of its own: each call is passed to the single
    /// HardwareDiscoveryThread it builds from the configuration.
    /// </summary>
    public class HardwareDiscoveryMessageBusSolder : IMessagePackage
    {
        HardwareDiscoveryThread thread;

        public HardwareDiscoveryMessageBusSolder(HardwareDiscoveryConfiguration configuration)
        {
            // Only constructs the thread; no message thread or socket exists until Start.
            thread = new HardwareDiscoveryThread(configuration);
        }

        public void ProcessMessage(GenericMessage message)
        {
            // Queued rather than handled here, so the message is processed on the discovery thread
            // and not on the caller's.
            thread.Enqueue(message);
        }

        public void Start(IMessageContextSwitch messageContextSwitch)
        {
            // The thread keeps the context switch to build the controller's event and MODTCP
            // listeners.
            thread.Start(messageContextSwitch);
        }

        public void Stop()
        {
            thread.Stop();
        }

        public int StopPriority
        {
            // Return the message bus priority
            get { return 0; }
        }
    }

    /// <summary>
    /// Target of dynamic dispatch from ThreadProcessMessage: the payload's runtime type picks the
    /// overload, so TestMessage payloads go to the controller and everything else falls to the
    /// object overload.
    /// </summary>
    class HardwareDiscoveryMessageRouter
    {
        internal void Visit(object payload)
        {
            // Unknown payloads are only traced, not rethrown or returned to the sender.
            Trace.WriteLine("Hardware Discovery Message Router unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(TestMessage payload)
        {
            // Relies on the controller singleton, which ThreadStart creates before any queued
            // message is routed.
            HardwareDiscoveryController.Instance.ProcessTestMessage(payload);
        }
    }

    class HardwareDiscoveryProtocolHandler : UdpProtocolHandler
    {
        /// <summary>
        /// Compared against the first four bytes of a reply, read big-endian.
        /// </summary>
        const uint DiscoveryMagic = 0xF7;

        /// <summary>
        /// DeviceID given to every single-device reply; the "PS" branch numbers its devices
        /// instead.
        /// </summary>
        const uint DefaultDeviceID = 204;

        /// <summary>
        /// Default destination for discovery messages that carry no Broadcast address.
        /// </summary>
        IPAddress broadcast = IPAddress.Parse("255.255.255.255");

        public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, Object socketState)
        {
            // The base handler fills ReceivedData; this override replaces it only for a recognised
            // discovery reply and otherwise returns the raw data untouched.
            bool rc = base.ReceiveComplete(bytesReceived, socket, callback, socketState);

            if (rc && ReceivedData is byte[])
            {
                var receivedData = ReceivedData as byte[];

                // Only 30-byte datagrams are parsed; any other length leaves the raw bytes in
                // ReceivedData.
                if (receivedData.Length == 30)
                {
                    // Big-endian assembly, so a match needs bytes 0-3 to be 00 00 00 F7; F7 00 00
                    // 00 gives 0xF7000000 and the datagram stays unparsed.
                    uint magic = (uint)((receivedData[0] << 24) | (receivedData[1] << 16) | (receivedData[2] << 8) | receivedData[3]);

                    if (magic == DiscoveryMagic)
                    {
                        var sb = new StringBuilder();
                        // Bytes 8 and 9 form a two-character type code, each byte taken as one
                        // char.
                        sb.Append((char)receivedData[8]);
                        sb.Append((char)receivedData[9]);

                        string deviceType = sb.ToString();

                        // A list because one reply can stand for several devices.
                        var hardwareDevicesFound = new List<MODBusConnectRequest>();

                        // Bytes 24-29 as colon-separated uppercase hex, e.g. 00 1A 2B 3C 4D 5E
                        // gives "00:1A:2B:3C:4D:5E".
                        string macAddress = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", receivedData[24], receivedData[25], receivedData[26], receivedData[27], receivedData[28], receivedData[29]);

                        // The reply's sender becomes the device address; every branch except "PS"
                        // reports this one request.
                        MODBusConnectRequest hardwareDevice = new MODBusConnectRequest()
                        {
                            HardwareAddress = macAddress,
                            Address = RemoteEndPoint.Address.ToString(),
                            DeviceID = DefaultDeviceID,
                            AutoDetected = true,
                            DeviceType = DeviceType.LAN_RTU
                        };

                        switch (deviceType)
                        {
                            case "YM":
                                hardwareDevice.Protocol = ProtocolType.RTU;
                                hardwareDevice.DeviceType = DeviceType.LAN_RTU;
                                hardwareDevicesFound.Add(hardwareDevice);
                                break;
                            // PS
                            case "PS":
                                // Count from bytes 10-11, big-endian; e.g. 00 03 gives three
                                // requests with DeviceIDs 1, 2, 3 and hardware addresses ending
                                // :01, :02, :03. A count of 0 adds nothing, so an empty list
                                // replaces ReceivedData, and this branch never uses the MAC from
                                // bytes 24-29.
                                ushort powerSupplyCount = (ushort)((receivedData[10] << 8) | receivedData[11]);

                                byte deviceId = 0x01;
                                // Post-decrement makes the body run exactly powerSupplyCount
                                // times.
                                while (powerSupplyCount-- > 0)
                                {
                                    hardwareDevice = new MODBusConnectRequest()
                                    {
                                        HardwareAddress = string.Format("00:00:00:00:00:{0:X2}", deviceId),
                                        Address = RemoteEndPoint.Address.ToString(),
                                        Protocol = ProtocolType.RTU,
                                        DeviceID = deviceId++,
                                        AutoDetected = true,
                                        DeviceType = DeviceType.LAN_RTU
                                    };
                                    hardwareDevicesFound.Add(hardwareDevice);
                                }

                                break;
                            // PW
                            case "PW":
                                hardwareDevice.Protocol = ProtocolType.RTU;
                                hardwareDevice.DeviceType = DeviceType.LAN_RTU;
                                hardwareDevicesFound.Add(hardwareDevice);
                                break;
                            // Any unrecognised type code is still reported, as a LAN_RTU
                            // device over RTU.
                            default:
                                hardwareDevice.Protocol = ProtocolType.RTU;
                                hardwareDevice.DeviceType = DeviceType.LAN_RTU;
                                hardwareDevicesFound.Add(hardwareDevice);
                                break;
                        }

                        // Recognised replies reach ReceivedData as a List<MODBusConnectRequest>
                        // instead of a byte array.
                        ReceivedData = hardwareDevicesFound;
                    }
                }
            }
            // The base result is returned as is, whether or not the reply was parsed.
            return rc;
        }

        public override void Send(Object obj, IProtocolHandlerSend socket, AsyncCallback callback, Object socketState)
        {
            // Only HardwareDiscoveryMessage gets a per-datagram destination; any other object goes
            // to the base with the caller's state unchanged.
            if (obj is HardwareDiscoveryMessage)
            {
                var hardwareDiscoveryMessage = (HardwareDiscoveryMessage)obj;

                IPAddress sendAddress;
                if (hardwareDiscoveryMessage.Broadcast == null)
                {
                    sendAddress = broadcast;
                }
                else
                {
                    sendAddress = hardwareDiscoveryMessage.Broadcast;
                }

                // The caller's socketState is wrapped inside ConnectionLessInfo next to the
                // endpoint.
                ConnectionLessInfo connectionLessInfo = new ConnectionLessInfo { EndPoint = new IPEndPoint(sendAddress, hardwareDiscoveryMessage.Port), SocketState = socketState };

                // Only Content goes on the wire; Port and Broadcast serve only to choose the
                // endpoint.
                base.Send(hardwareDiscoveryMessage.Content, socket, callback, connectionLessInfo);
            }
            else
            {
                base.Send(obj, socket, callback, socketState);
            }
        }

    }

    /// <summary>
    /// Owns the discovery message thread and UDP server, and implements ICommsTalker so the
    /// controller can send datagrams through it.
    /// </summary>
    class HardwareDiscoveryThread : ICommsTalker
    {
        /// <summary>
        /// Ids given to the registered callbacks; the callbacks receive them in their id parameter
        /// but never read it.
        /// </summary>
        const int ThreadQueueID = 0;
        const int ListenerQueueID = 1;
        const int SocketQueueID = 2;

        const int TimerID = 1;

        /// <summary>
        /// Port that TryConnecting opens the UDP server on.
        /// </summary>
        const int DiscoveryPort = 28672;

        const int CallbackPriority = 100;

        // Ticks the discovery
        const int TimerIntervalInMilliseconds = 20;

        HardwareDiscoveryConfiguration configuration;
        IMessageContextSwitch messageContextSwitch;
        HardwareDiscoveryMessageRouter router;

        MessageThread thread;

        /// <summary>
        /// Gate for reopening the server: armed to 5 s when the socket reports Disconnected and to
        /// 10 s after a failed open.
        /// </summary>
        TimePeriod connectionTimeout = new TimePeriod();

        UdpServer udpServer;

        /// <summary>
        /// Created in Start and filled by the ClientSocketAdapter with socket status and data
        /// messages.
        /// </summary>
        ThreadQueue<SocketMessage> socketQueue;

        /// <summary>
        /// Built at construction, so Enqueue can be called before Start.
        /// </summary>
        ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();

        internal HardwareDiscoveryThread(HardwareDiscoveryConfiguration configuration)
        {
            this.configuration = configuration;
            this.router = new HardwareDiscoveryMessageRouter();
        }

        internal void Start(IMessageContextSwitch messageContextSwitch)
        {
            this.messageContextSwitch = messageContextSwitch;

            thread = new MessageThread("H/W Discovery");
            thread.StartDelegate = ThreadStart;
            thread.StopDelegate = ThreadStop;

            // All callbacks and the timer are registered before thread.Start is called.
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, ThreadProcessMessage, CallbackPriority);
            thread.AddTimer(TimerIntervalInMilliseconds, TimerID, ThreadProcessTimer, CallbackPriority);

            // Must exist before ThreadStart runs, because ThreadStart hands it to the
            // ClientSocketAdapter.
            socketQueue = new ThreadQueue<SocketMessage>("MOD TCP hardware Interface");
            thread.AddEventCallback(socketQueue.DataAvailableEvent, SocketQueueID, ThreadSocketMessage, CallbackPriority);

            thread.Start();
        }

        internal void Stop()
        {
            // Stop before Start does nothing.
            if (thread != null)
            {
                thread.Stop();
            }
        }

        void ThreadStart()
        {
            // The controller singleton is created on the discovery thread and given its listeners
            // and this CommsTalker before Initialise is called.
            HardwareDiscoveryController.CreateInstance();
            HardwareDiscoveryController.Instance.EventListener = EventFactory.Listener(messageContextSwitch);
            HardwareDiscoveryController.Instance.CommsTalker = this;
            HardwareDiscoveryController.Instance.MODTCPListener = MODTCPFactory.Listener(messageContextSwitch);
            // The server is only built here; TryConnecting opens it.
            udpServer = new UdpServer("Hardware Server");
            udpServer.DataProtocolHandler = new HardwareDiscoveryProtocolHandler();
            udpServer.CallerIF = new ClientSocketAdapter(socketQueue);

            // First open attempt; on failure TryConnecting arms a 10 s retry, which the timer then
            // keeps trying.
            TryConnecting();

            // Initialise runs after the first open attempt, whether or not that attempt succeeded.
            HardwareDiscoveryController.Instance.Initialise(configuration);
        }

        void ThreadStop()
        {
            if (udpServer != null)
            {
                // The server is closed only if connected, and errors from closing are swallowed so
                // the controller's Stop still runs.
                try
                {
                    if (udpServer.State == BaseSocket.ConnectionState.Connected)
                    {
                        udpServer.Close();
                    }
                }
                catch { }
            }

            // Runs even when no server was built.
            HardwareDiscoveryController.Instance.Stop();
        }

        void ThreadProcessMessage(int id)
        {
            // Take a message from the queue
            GenericMessage message = actionQueue.Dequeue();

            // While there are messages
            while (message != null)
            {
                // Wrap this next bit in a try-catch
                // as we don't know what might be on the queue...
                try
                {
                    // Push the message throught the router
                    dynamic payload = message.Payload;
                    // The dynamic argument selects the router overload at runtime; an exception is
                    // traced and the loop goes on with the next message.
                    router.Visit(payload);
                }
                catch (Exception error)
                {
                    Trace.WriteLine("UploadThread error routing message : " + error.Message);
                }

                // Take the next message (which might be null)
                message = actionQueue.Dequeue();
            }
        }

        void ThreadSocketMessage(int id)
        {
            // Possibly process more than one message each time...
            SocketMessage socketMessage = socketQueue.Dequeue();
            // Drains every queued socket message on each signal, not just one.
            while (socketMessage != null)
            {
                // If it is a status message then update our tcp connection status
                if (socketMessage is StatusSocketMessage)
                {
                    var statusSocketMessage = socketMessage as StatusSocketMessage;
                    // Exceptions from UpdateSocketState are swallowed so the status is still
                    // reported.
                    try
                    {
                        // Update the socket state when in this thread so we are
                        // sure what is going on...
                        statusSocketMessage.UpdateSocketState();
                    }
                    catch (Exception)
                    {
                    }

                    string infoMessage = null;
                    // Receive failure, send failure and remote close shut the server and tell the
                    // controller it closed; address or connect failures only raise a warning and
                    // leave the server as it is.
                    switch (statusSocketMessage.Type)
                    {
                        case StatusSocketMessage.SocketStatusType.ConnectComplete:
                            infoMessage = "Connected";
                            HardwareDiscoveryController.Instance.ProcessConnectionInfo(infoMessage);
                            break;
                        case StatusSocketMessage.SocketStatusType.AddressResolutionFailed:
                            infoMessage = "Address resolution failed : " + statusSocketMessage.Reason;
                            HardwareDiscoveryController.Instance.ProcessConnectionWarning(infoMessage);
                            break;
                        case StatusSocketMessage.SocketStatusType.ConnectFailed:
                            infoMessage = "Connect failed : " + statusSocketMessage.Reason;
                            HardwareDiscoveryController.Instance.ProcessConnectionWarning(infoMessage);
                            break;
                        case StatusSocketMessage.SocketStatusType.ReceiveFailed:
                            infoMessage = "Receive failed : " + statusSocketMessage.Reason;
                            HardwareDiscoveryController.Instance.ProcessConnectionFailure(infoMessage);
                            udpServer.Close();
                            HardwareDiscoveryController.Instance.ProcessConnectionClosed();
                            break;
                        case StatusSocketMessage.SocketStatusType.SendFailed:
                            infoMessage = "Send failed : " + statusSocketMessage.Reason;
                            HardwareDiscoveryController.Instance.ProcessConnectionFailure(infoMessage);
                            udpServer.Close();
                            HardwareDiscoveryController.Instance.ProcessConnectionClosed();
                            break;
                        case StatusSocketMessage.SocketStatusType.RemoteEndPointClosed:
                            infoMessage = "Remote end point closed";
                            HardwareDiscoveryController.Instance.ProcessConnectionInfo(infoMessage);
                            udpServer.Close();
                            HardwareDiscoveryController.Instance.ProcessConnectionClosed();
                            break;
                    }

                    // The socket state after the status decides what the controller hears; e.g.
                    // after ReceiveFailed closes the server, a Disconnected state arms 5 s, after
                    // which the timer's TryConnecting reopens it.
                    switch (statusSocketMessage.Socket.State)
                    {
                        case BaseSocket.ConnectionState.Disconnected:
                            connectionTimeout.InitialiseFromSeconds(5);
                            HardwareDiscoveryController.Instance.Disconnected();
                            break;
                        case BaseSocket.ConnectionState.Connected:
                            HardwareDiscoveryController.Instance.Connected();
                            break;
                        // Any other state is reported as disconnected but does not rearm the retry
                        // gate.
                        default:
                            HardwareDiscoveryController.Instance.Disconnected();
                            break;
                    }
                }

                // Else if it is a data received message then process
                // the received data
                else if (socketMessage is DataReceivedSocketMessage)
                {
                    DataReceivedSocketMessage dataReceivedSocketMessage = socketMessage as DataReceivedSocketMessage;
                    // Passed on as is: a List<MODBusConnectRequest> for parsed replies, otherwise
                    // what the base handler produced.
                    HardwareDiscoveryController.Instance.ProcessReceived(dataReceivedSocketMessage.ReceivedData);
                }

                // Get the next while there are messages
                socketMessage = socketQueue.Dequeue();
            }
        }

        void ThreadProcessTimer(int id)
        {
            // Reopens the server once its retry time is up after a failure closed it.
            TryConnecting();

            // The controller is ticked only while the server is connected, and always with the
            // nominal 20 ms rather than measured time.
            if (udpServer != null && udpServer.State == BaseSocket.ConnectionState.Connected)
            {
                HardwareDiscoveryController.Instance.ProcessTimer(TimerIntervalInMilliseconds);
            }
        }

        void TryConnecting()
        {
            // Does nothing until ThreadStart has built the server.
            if (connectionTimeout != null && udpServer != null)
            {
                // Opens only from the Disconnected state, once the retry period has elapsed.
                if (udpServer.State == BaseSocket.ConnectionState.Disconnected && connectionTimeout.HasElapsed)
                {
                    try
                    {
                        // Broadcast is enabled only after a successful open, so that datagrams to
                        // broadcast addresses can be sent.
                        udpServer.Open(DiscoveryPort);
                        // The discovery packets go to broadcast addresses.
                        udpServer.Socket.EnableBroadcast = true;
                    }
                    catch (Exception)
                    {
                        // A failed open waits 10 s before the next attempt.
                        connectionTimeout.InitialiseFromSeconds(10);
                    }
                }
            }
        }

        void ICommsTalker.Send(HardwareDiscoveryMessage hardwareDiscoveryMessage)
        {
            try
            {
                // Does nothing before ThreadStart builds the server, and any exception thrown by
                // the send is swallowed.
                udpServer?.Send(hardwareDiscoveryMessage);
            }
            catch
            {
            }
        }

        void SendCompleteCallback(IAsyncResult ar)
        {
            ((System.Net.Sockets.UdpClient)ar.AsyncState).Close();
        }

        public void Enqueue(GenericMessage item)
        {
            // Only queues the message; ThreadProcessMessage handles it when the queue's
            // DataAvailableEvent fires.
            actionQueue.Enqueue(item);
        }
    }
}
