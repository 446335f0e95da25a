/*
 * Runs the MQTT import interface on a dedicated MessageThread. Bus messages and MQTT publish
 * events arrive from other callers and are queued, then drained by callbacks registered on that
 * thread: bus payloads go through the router, and received publishes go to the
 * MQTTImportController singleton. A 100 ms timer counts down to a connection check every fifth
 * tick, building and connecting a client when none is connected. The timer also calls the
 * controller's ProcessTimer on every tick. The class serves as the controller's subscriber and
 * connect listener, and Start must run before Stop because Start creates the thread.
 */
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Factories;
using Lorrator.Library.Interfaces.Bus;
using IxbeRio.Control;
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using ALRITRA.Library.Threading;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace IxbeRio.MessageBusIF
{
    internal class MQTTImportThread : ISubscriberListener, IConnectListener, IClientSubscriberListener
    {
        /// <summary>
        /// These IDs register the queues and timer with the MessageThread and come back as the id
        /// argument; none of the callbacks here reads it.
        /// </summary>
        const Int32 ThreadQueueID = 0;
        const Int32 TimerID = 1;
        const Int32 ReceivedQueueID = 2;

        const Int32 TimerPeriodInMilliseconds = 100;
        /// <summary>
        /// With 100 ms ticks, a check runs every fifth tick, about every 500 ms. The counter starts
        /// at 0, so the first tick already checks.
        /// </summary>
        const Int32 TimerPeriodsBeforeConnectionCheck = 5;

        MQTTImportMessageRouter router;
        IMessageContextSwitch messageSwitch;

        MessageThread thread;

        Lorrator.MODTCPLibrary.DataEntites.Configuration.MQTTImportConfiguration configuration;

        /// <summary>
        /// The live, connected client; it is cleared when a check finds it has dropped.
        /// </summary>
        MqttClient client;
        /// <summary>
        /// A client that has been built but is not yet connected. It is kept across failed Connect
        /// attempts, so later checks retry on the same object, and it moves into client only after
        /// a successful connect.
        /// </summary>
        MqttClient nonConnectedClient;

        Lorrator.MODTCPLibrary.Interfaces.Messages.IEventListener eventListener;

        /// <summary>
        /// The SSL protocol, resolved once from connectionInfo.Protocol on the first TLS build and
        /// reused afterwards. Any description it returns is reported only that first time.
        /// </summary>
        MqttSslProtocols? use;


        /// <summary>
        /// This field and mqttTimePeriod throttle repeated client-construction errors in the catch
        /// below.
        /// </summary>
        String previousMQTTErrorMessage;
        Int32 currentConnectionCheckCount;

        TimePeriod mqttTimePeriod = new TimePeriod();

        internal MQTTImportThread(Lorrator.MODTCPLibrary.DataEntites.Configuration.MQTTImportConfiguration configuration)
        {
            this.configuration = configuration;

            // A keep-alive of 0 is replaced by 60 on the shared configuration object. That value
            // is later passed to Connect.
            if (this.configuration.ConnectionInformation.KeepAlivePeriod == 0)
            {
                this.configuration.ConnectionInformation.KeepAlivePeriod = 60;
            }

            router = new MQTTImportMessageRouter();
        }

        internal void Start(IMessageContextSwitch messageContextSwitch)
        {
            messageSwitch = messageContextSwitch;

            thread = new MessageThread("MQTT Import Interface");
            thread.StartDelegate = ThreadStart;
            thread.StopDelegate = ThreadStop;
            // The trailing 100 is passed through to MessageThread unchanged; the callbacks drain
            // every queued item whenever they are invoked.
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, ThreadProcessMessage, TimerPeriodInMilliseconds);
            thread.AddEventCallback(receivedMessageQueue.DataAvailableEvent, ReceivedQueueID, ThreadProcessReceived, TimerPeriodInMilliseconds);
            thread.AddTimer(TimerPeriodInMilliseconds, TimerID, ThreadProcessTimer, TimerPeriodInMilliseconds);

            thread.Start();
        }

        internal void Stop()
        {
            thread.Stop();
        }

        /// <summary>
        /// The queues are created as field initialisers, so Enqueue and ReceivedMessage can add
        /// items before Start; those items wait until the thread drains them.
        /// </summary>
        ThreadQueue<Lorrator.Library.DataEntities.Messages.Bus.GenericMessage> actionQueue = new ThreadQueue<Lorrator.Library.DataEntities.Messages.Bus.GenericMessage>();
        ThreadQueue<MqttMsgPublishEventArgs> receivedMessageQueue = new ThreadQueue<MqttMsgPublishEventArgs>();

        public void Enqueue(Lorrator.Library.DataEntities.Messages.Bus.GenericMessage item)
        {
            actionQueue.Enqueue(item);
        }

        private void ThreadStart()
        {
            // The listeners are built from messageSwitch and handed to the controller before
            // Initialise, so it has them available while initialising.
            eventListener = EventFactory.Listener(messageSwitch);
            MQTTImportController.Instance.SubscriberListener = this;
            MQTTImportController.Instance.EventListener = eventListener;
            MQTTImportController.Instance.ConnectListener = this;
            MQTTImportController.Instance.DatabaseListener = Lorrator.MODTCPLibrary.Factories.DatabaseFactory.Listener(messageSwitch);
            MQTTImportController.Instance.StatusListener = Lorrator.Library.Factories.StatusFactory.Listener(messageSwitch);

            Lorrator.Library.MQTT.MQTTConnectionInformation connectionInfo = configuration.ConnectionInformation;

            if (connectionInfo != null)
            {
                eventListener.ProcessDebug(new EventDebugMessage()
                {
                    Text = String.Format("MQTT Import Broker Host: {0}", connectionInfo.Broker)
                });
                // Port 0 selects the broker-only MqttClient constructor in ThreadProcessTimer, so
                // no port is logged for it.
                if (connectionInfo.Port != 0)
                {
                    eventListener.ProcessDebug(new EventDebugMessage()
                    {
                        Text = String.Format("MQTT Import Broker Port: {0}", connectionInfo.Port)
                    });
                }
            }
            MQTTImportController.Instance.Initialise(configuration, TimerPeriodInMilliseconds);
        }

        private void ThreadStop()
        {
            // The controller stops first, then each client is disconnected. Exceptions from
            // Disconnect are swallowed so that one failing client does not prevent the other from
            // being handled.
            MQTTImportController.Instance.Stop();

            if (nonConnectedClient != null)
            {
                try
                {
                    nonConnectedClient.Disconnect();
                    nonConnectedClient = null;
                }
                catch
                {
                }
            }
            if (client != null)
            {
                try
                {
                    client.Disconnect();
                    client = null;
                }
                catch
                {
                }
            }
        }

        private void ThreadProcessMessage(Int32 id)
        {
            var message = actionQueue.Dequeue();
            // Dequeue returning null ends the loop, so one wake-up processes every message queued
            // so far.
            while (message != null)
            {
                try
                {
                    // Using dynamic makes overload resolution happen at runtime: a TestMessage
                    // payload picks Visit(TestMessage), and anything else picks Visit(Object).
                    // Each message has its own try, so a routing exception is traced and draining
                    // continues.
                    dynamic payload = message.Payload;

                    router.Visit(payload);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("MQTT Import Processor error routing message : " + ex.Message);
                }

                message = actionQueue.Dequeue();
            }
        }

        private void ThreadProcessReceived(Int32 id)
        {
            var receivedMessage = receivedMessageQueue.Dequeue();
            while (receivedMessage != null)
            {
                // Received publishes are handed to the controller one at a time, in the order the
                // receive event queued them.
                MQTTImportController.Instance.ProcessReceivedMessage(receivedMessage);

                receivedMessage = receivedMessageQueue.Dequeue();
            }
        }

        private void ThreadProcessTimer(Int32 id)
        {
            // Countdown trace: after a reset to 5, the next ticks give 4, 3, 2, 1 and 0, and the
            // check runs on that fifth tick.
            currentConnectionCheckCount--;
            if (currentConnectionCheckCount <= 0)
            {
                currentConnectionCheckCount = TimerPeriodsBeforeConnectionCheck;

                if (client != null)
                {
                    // A dropped client is reported to the controller, disconnected with errors
                    // ignored, and cleared. This lets the block below rebuild or reconnect in the
                    // same tick.
                    if (!client.IsConnected)
                    {
                        try
                        {
                            MQTTImportController.Instance.Disconnected();
                            client.Disconnect();
                        }
                        catch (Exception)
                        {
                        }
                        client = null;
                    }
                }
                if (client == null)
                {
                    var connectionInfo = configuration.ConnectionInformation;

                    try
                    {
                        // A new client is built only when none is pending. If building throws,
                        // nonConnectedClient stays null and the connect step below reports
                        // Disconnected.
                        if ((nonConnectedClient == null)
                        && (connectionInfo != null))
                        {
                            // With port 0, the broker-only constructor uses the library's default
                            // port and no TLS.
                            if (connectionInfo.Port == 0)
                            {
                                nonConnectedClient = new MqttClient(configuration.ConnectionInformation.Broker);
                            }
                            else
                            {
                                X509Certificate CACertificate = null;
                                // Certificates load from their file paths each time a client is
                                // built. An unreadable file throws, and the catch below reports
                                // the error.
                                if (!String.IsNullOrEmpty(connectionInfo.CACertificateFile))
                                {
                                    CACertificate = new X509Certificate(connectionInfo.CACertificateFile);
                                }
                                X509Certificate clientCertificate = null;
                                if (!String.IsNullOrEmpty(connectionInfo.ClientCertificateFile))
                                {
                                    clientCertificate = new X509Certificate(connectionInfo.ClientCertificateFile);
                                }
                                // No certificate files and no Secure means a plain connection with
                                // no TLS on the given port.
                                if ((CACertificate == null)
                                && (clientCertificate == null)
                                && !connectionInfo.Secure)
                                {
                                    nonConnectedClient = new MqttClient(connectionInfo.Broker, (int)connectionInfo.Port, false, null, null, MqttSslProtocols.None);
                                }
                                else
                                {
                                    // If either certificate or Secure is set, the TLS constructor
                                    // is used, and connectionInfo.Secure is passed through
                                    // unchanged.
                                    if (!use.HasValue)
                                    {
                                        String description;
                                        use = Lorrator.Library.MQTT.MQTTParameters.SSL(connectionInfo.Protocol, out description);
                                        if (description != null)
                                        {
                                            eventListener?.ProcessError(new EventErrorMessage() { Text = description });
                                        }
                                    }
                                    nonConnectedClient = new MqttClient(connectionInfo.Broker, (int)connectionInfo.Port, connectionInfo.Secure, CACertificate, clientCertificate, use.Value);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // For example, error X is reported at once and opens a 10 s window.
                        // Repeats of X every 500 ms stay silent until the window elapses, then one
                        // report restarts the window. A different error Y is reported immediately.
                        // The first error always differs from the initial null.
                        Boolean generateMessage = false;
                        if (ex.Message != previousMQTTErrorMessage)
                        {
                            previousMQTTErrorMessage = ex.Message;
                            generateMessage = true;
                        }
                        else if (mqttTimePeriod.HasElapsed)
                        {
                            generateMessage = true;
                        }
                        if (generateMessage)
                        {
                            mqttTimePeriod.InitialiseFromSeconds(10);
                            eventListener?.ProcessDebug(new EventDebugMessage() { Text = String.Format("MQTT Import error: {0}", ex.Message) });
                        }
                        MQTTImportController.Instance.Disconnected();
                    }
                    String clientID;
                    Boolean cleanSession;
                    // An empty ClientID gets a fresh GUID on every attempt and forces a clean
                    // session, since a new ID has no stored session to resume.
                    if (String.IsNullOrEmpty(configuration.ClientID))
                    {
                        clientID = Guid.NewGuid().ToString();
                        cleanSession = true;
                    }
                    else
                    {
                        clientID = configuration.ClientID;
                        cleanSession = configuration.CleanSession;
                    }
                    try
                    {
                        String LWTTopic;

                        MQTTImportController.Instance.LWT(out LWTTopic);

                        // Empty credentials become null, so Connect is called without a user name
                        // or password.
                        String user = String.IsNullOrEmpty(connectionInfo.User) ? null : connectionInfo.User;
                        String password = String.IsNullOrEmpty(connectionInfo.Password) ? null : connectionInfo.Password;

                        if (nonConnectedClient != null)
                        {
                            // On success, the pending client is promoted and the publish handler
                            // is attached once for that client object. The controller is then told
                            // Connected. On failure, the same pending object stays for the next
                            // check.
                            nonConnectedClient.Connect(clientID, user, password, cleanSession, connectionInfo.KeepAlivePeriod);

                            if (nonConnectedClient.IsConnected)
                            {
                                client = nonConnectedClient;
                                client.MqttMsgPublishReceived += new MqttClient.MqttMsgPublishEventHandler(ReceivedMessage);
                                nonConnectedClient = null;

                                MQTTImportController.Instance.Connected();
                            }
                            else
                            {
                                MQTTImportController.Instance.Disconnected();
                            }
                        }
                        else
                        {
                            MQTTImportController.Instance.Disconnected();
                        }
                    }
                    catch (MqttConnectionException)
                    {
                        MQTTImportController.Instance.Disconnected();
                    }
                    catch
                    {
                        MQTTImportController.Instance.Disconnected();
                    }

                }
            }
            // This runs on every 100 ms tick, whether or not a connection check ran or succeeded.
            MQTTImportController.Instance.ProcessTimer();
        }

        /// <summary>
        /// A subscription is sent only when a client exists and is connected; otherwise the request
        /// is dropped. It sends a single topic with a matching single-entry QoS array taken from
        /// the configuration.
        /// </summary>
        void IClientSubscriberListener.Subscribe(string topic)
        {
            if (client != null)
            {
                if (client.IsConnected)
                {
                    client.Subscribe(new String[] { topic },
                       new byte[] { (byte)configuration.ConnectionInformation.QoS });
                }
            }
        }

        /// <summary>
        /// The body is the same as IClientSubscriberListener.Subscribe. The controller reaches it
        /// through SubscriberListener.
        /// </summary>
        void ISubscriberListener.Subscribe(string topic)
        {
            if (client != null)
            {
                if (client.IsConnected)
                {
                    client.Subscribe(new String[] { topic },
                       new byte[] { (byte)configuration.ConnectionInformation.QoS });
                }
            }
        }

        /// <summary>
        /// This runs on the MQTT client's receive path and only enqueues, so controller processing
        /// happens on the worker thread through ThreadProcessReceived.
        /// </summary>
        private void ReceivedMessage(Object sender, MqttMsgPublishEventArgs e)
        {
            receivedMessageQueue.Enqueue(e);
        }

        /// <summary>
        /// The connection state is mapped to a MessageClientStatus and routed to a StatusAddress.
        /// messageSwitch is set in Start, so calls before Start have no switch to route through.
        /// </summary>
        public void Connected(Boolean connected)
        {
            Lorrator.StatusLibrary.DataEntities.MessageClientStatus clientStatus;
            clientStatus = new Lorrator.StatusLibrary.DataEntities.MessageClientStatus(); ;

            clientStatus.State = connected ? Lorrator.StatusLibrary.DataEntities.MessageClientStatus.MessageConnectionState.Connected
                                           : Lorrator.StatusLibrary.DataEntities.MessageClientStatus.MessageConnectionState.Disconnected;

            messageSwitch.RouteMessage(new Lorrator.Library.DataEntities.Messages.Bus.GenericMessage() { Destination = new Lorrator.Library.DataEntities.Messages.BusAddresses.StatusAddress(), Payload = clientStatus });
        }
    }
}
