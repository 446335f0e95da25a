/*
 * Runs the MQTT connection on its own message thread: bus messages and broker messages each go
 * through a queue drained on that thread, and a 500 ms timer reconnects whenever no client is
 * connected. The class implements the controller's listener interfaces and registers itself on the
 * shared controller at thread start, so controller calls publish, subscribe and route commands and
 * status through this object. The constructor fills in configuration defaults that the
 * controller's formatting relies on. Queued bus messages wait until Start has set up the thread.
 */
#region Included Namespaces

using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Exceptions;

using ALRITRA.Library.Threading;

using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.DataEntities.Messages.Events;

using Lorrator.Library.Factories;
using Lorrator.Library.MQTT;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

using Lorrator.MQTTProcessor.Control;

using Lorrator.MODTCPLibrary.DataEntites.Configuration;
#endregion

namespace Lorrator.MQTTProcessor.MessageBusIF
{
    #region MQTTThread

    class MQTTThread : IPublisherListener, ISubscriberListener, ICommandListener, IStatusListener
    {
        #region Constructor

        /// <summary>
        /// Writes defaults back into the shared configuration object, so the controller sees them
        /// as well: a fixed root, publish topic and content formats, and a 60-second keep-alive
        /// when none is set.
        /// </summary>
        public MQTTThread(MODTCPLibrary.DataEntites.Configuration.MQTTConfiguration configuration)
        {
            this.configuration = configuration;

            MQTTConnectionInformation info = configuration.ConnectionInformation;
            if (info.Root == null)
                info.Root = "TelteBex/CMP/";

            if (configuration.Publish == null)
                configuration.Publish = new TopicContent();

            // Default topic is root followed by the identifier formatted with six digits.
            if (String.IsNullOrEmpty(configuration.Publish.TopicFormat))
                configuration.Publish.TopicFormat = "{0}{1:D6}";

            // Default payload uses the argument order set in ProcessDatabaseNewResults: test
            // number, timestamp, result, then labelled reference, humidity, temperature and the
            // four alarm letters.
            if (String.IsNullOrEmpty(configuration.Publish.ContentFormat))
                configuration.Publish.ContentFormat = "{1},{2:yyyy-MM-ddTHH:mm:ssZ},{4},RF:{3},RH:{5},TP:{6},CA:{7},WA:{8},TA:{9},BA:{10}";

            if (configuration.ConnectionInformation.KeepAlivePeriod == 0)
                configuration.ConnectionInformation.KeepAlivePeriod = 60;

            router = new MQTTMessageRouter();
        }

        #endregion

        #region Exposed Methods

        /// <summary>
        /// Binds each queue's data-available event and a 500 ms timer to a callback on the named
        /// message thread, told apart by the ID constants below.
        /// </summary>
        internal void Start(IMessageContextSwitch messageContextSwitch)
        {
            messageSwitch = messageContextSwitch;

            thread = new MessageThread("MQTT Interface");
            thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);

            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);
            thread.AddEventCallback(receivedMessageQueue.DataAvailableEvent, ReceivedQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessReceived), 100);
            thread.AddTimer(500, TimerID, new MessageThread.MessageThreadDelegate(ThreadProcessTimer), 100);

            thread.Start();
        }

        internal void Stop()
        {
            thread.Stop();
        }

        /// <summary>
        /// Called from the bus side; the item waits in actionQueue until ThreadProcessMessage
        /// drains it.
        /// </summary>
        public void Enqueue(GenericMessage item)
        {
            actionQueue.Enqueue(item);
        }

        private const int ThreadQueueID = 0;
        private const int TimerID = 1;
        private const int ReceivedQueueID = 2;

        #endregion

        #region IPublisherListener

        /// <summary>
        /// While no client is connected the message is dropped and nothing is kept for later.
        /// </summary>
        void IPublisherListener.Publish(string topic, string content)
        {
            if (client != null && client.IsConnected)
                client.Publish(topic, Encoding.UTF8.GetBytes(content));
        }

        #endregion

        #region ISubscriberListener

        void ISubscriberListener.Subscribe(string topic)
        {
            // Subscribes with the configured QoS cast to a byte.
            if (client != null && client.IsConnected)
                client.Subscribe(new string[]{topic}, new byte[] { (byte)configuration.ConnectionInformation.QoS });
        }

        #endregion

        #region ICommandListener

        /// <summary>
        /// Wraps the command in a bus message addressed to the MODTCP side.
        /// </summary>
        void ICommandListener.ProcessCommmand(Object command)
        {
            messageSwitch.RouteMessage(
                new GenericMessage(){Destination = new MODTCPLibrary.DataEntites.Messages.BusAddresses.MODTCPAddress(),
                                     Payload = command});
        }

        #endregion  

        #region IStatusListener

        /// <summary>
        /// Turns the flag into a service status message and routes it to the status address.
        /// </summary>
        public void Connected(bool connected)
        {
            var status = new StatusLibrary.DataEntities.MessageServiceStatus()
                { State = connected ? StatusLibrary.DataEntities.MessageServiceStatus.MessageConnectionState.Connected : StatusLibrary.DataEntities.MessageServiceStatus.MessageConnectionState.Disconnected };

            messageSwitch.RouteMessage(
                new GenericMessage() { Destination = new StatusAddress(),
                                        Payload = status });
        }

        #endregion

        #region ThreadEvents

            #region ThreadStart

        /// <summary>
        /// Runs on the message thread at start: creates the event listener from the bus switch,
        /// registers this object as the controller's listeners, logs broker host and port, then
        /// initialises the controller.
        /// </summary>
        private void ThreadStart()
        {
            eventListener = EventFactory.Listener(messageSwitch);
            MQTTController.Instance.PublisherListener = this;
            MQTTController.Instance.SubscriberListener = this;
            MQTTController.Instance.CommandListener = this;
            MQTTController.Instance.StatusListener = this;
            MQTTController.Instance.EventListener = eventListener;

            var info = configuration.ConnectionInformation;
            if (info != null)
            {
                eventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("MQTT Broker Host: {0}", info.Broker) });
                if (info.Port != 0)
                    eventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("MQTT Broker Port: {0}", info.Port) });
            }

            MQTTController.Instance.Initialise(configuration);
        }

        #endregion

            #region ThreadStop

        /// <summary>
        /// Sends the controller's stop message first, while the client may still be connected and
        /// able to publish, then disconnects any pending and active client, ignoring disconnect
        /// errors.
        /// </summary>
        private void ThreadStop()
        {
            MQTTController.Instance.Stop();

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

        #endregion

            #region ThreadProcessMessage

        /// <summary>
        /// Drains the whole queue per event until Dequeue returns null; dynamic dispatch picks the
        /// router overload for the payload's runtime type, and an exception on one message is
        /// traced while the loop goes on.
        /// </summary>
        private void ThreadProcessMessage(int id)
        {
            GenericMessage msg = actionQueue.Dequeue();
            while (msg != null)
            {
                try
                {
                    router.Visit((dynamic)msg.Payload);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("MQTT Processor error routing message : " + ex.Message);
                }

                msg = actionQueue.Dequeue();
            }
        }

        #endregion

            #region ThreadProcessReceived

        /// <summary>
        /// Broker messages are queued by ReceivedMessage from the client's event and handled here,
        /// so command parsing and controller calls stay on this thread.
        /// </summary>
        private void ThreadProcessReceived(int id)
        {
            MqttMsgPublishEventArgs msg = receivedMessageQueue.Dequeue();
            while (msg != null)
            {
                MQTTController.Instance.ProcessReceivedMessage(msg);

                msg = receivedMessageQueue.Dequeue();
            }
        }

        #endregion

            #region ThreadProcessTimer

        /// <summary>
        /// Reconnect cycle on each tick: a client that lost its connection is disconnected and
        /// discarded, then, with no client, a new MqttClient is built if none is pending and a
        /// connect is attempted.
        /// </summary>
        private void ThreadProcessTimer(int id)
        {
            if (client != null && !client.IsConnected)
            {
                try
                {
                    client.Disconnect();
                }
                catch
                {
                }

                client = null;
            }

            if (client == null)
            {
                var info = configuration.ConnectionInformation;

                try
                {
                    if (nonConnectedClient == null && info != null)
                    {
                        // Port 0 means the single-argument constructor, with the library's default
                        // port and no TLS settings.
                        if (info.Port == 0)
                        {
                            nonConnectedClient = new MqttClient(configuration.ConnectionInformation.Broker);
                        }
                        else
                        {
                            X509Certificate CACertificate = null;
                            if (!string.IsNullOrEmpty(info.CACertificateFile))
                                CACertificate = new X509Certificate(info.CACertificateFile);

                            X509Certificate clientCertificate = null;
                            if (!string.IsNullOrEmpty(info.ClientCertificateFile))
                                clientCertificate = new X509Certificate(info.ClientCertificateFile);

                            // With a port but no certificate files and no Secure, TLS is off.
                            if (CACertificate == null && clientCertificate == null && !info.Secure)
                            {
                                nonConnectedClient = new MqttClient(info.Broker, (int)info.Port, false, null, null, MqttSslProtocols.None);
                            }
                            else
                            {
                                // The TLS protocol is resolved once from the configured protocol
                                // and cached in use, so any warning from that lookup is reported
                                // only on the first attempt.
                                if (!use.HasValue)
                                {
                                    string warningMessage;
                                    use = MQTTParameters.SSL(info.Protocol, out warningMessage);

                                    if (warningMessage != null)
                                        eventListener?.ProcessError(new EventErrorMessage() { Text = warningMessage });
                                }

                                nonConnectedClient = new MqttClient(info.Broker, (int)info.Port, info.Secure, CACertificate, clientCertificate, use.Value);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A new error text is reported at once and the same text again only after 10
                    // seconds; the window restarts whenever a line is reported. Example: the same
                    // failure every 500 ms gives one debug line about every 10 seconds.
                    bool reportError = false;
                    if (ex.Message != previousMQTTErrorMessage)
                    {
                        previousMQTTErrorMessage = ex.Message;
                        reportError = true;
                    }
                    else if (mqttTimePeriod.HasElapsed)
                        reportError = true;

                    if (reportError)
                    {
                        mqttTimePeriod.InitialiseFromSeconds(10);
                        eventListener?.ProcessDebug(new EventDebugMessage() { Text = string.Format("MQTT error: {0}", ex.Message) });
                    }

                    // The connect step below still runs and, with no pending client, reports
                    // disconnection again, which the controller's transition checks turn into a
                    // no-op.
                    MQTTController.Instance.Disconnected();
                }

                // A fresh random client id for each attempt.
                string clientId = Guid.NewGuid().ToString();

                try
                {
                    string content;
                    // LWT returns a null topic when no will is configured; the will content
                    // carries the times of this attempt.
                    string topic = MQTTController.Instance.LWT(out content);

                    // An empty user name or password is passed to Connect as null.
                    var user = string.IsNullOrEmpty(info.User) ? null : info.User;
                    var password = string.IsNullOrEmpty(info.Password) ? null : info.Password;

                    if (nonConnectedClient != null)
                    {
                        // Will retain and will flag are set only with an LWT topic; will QoS from
                        // the configuration, LWT topic and content, clean session true, then
                        // keep-alive seconds. A null info throws here and is handled as a disconnect.
                        nonConnectedClient.Connect(clientId, user, password, topic != null, (byte)info.QoS, topic != null, topic, content, true, info.KeepAlivePeriod);
                        // Only a connected client is promoted; otherwise the pending client is
                        // kept and retried on the next tick.
                        if (nonConnectedClient.IsConnected)
                        {
                            client = nonConnectedClient;
                            // The handler is attached before the controller subscribes, so
                            // publications arriving right after the subscription are already
                            // queued.
                            client.MqttMsgPublishReceived += ReceivedMessage;
                            nonConnectedClient = null;
                            MQTTController.Instance.Connected();
                        }
                        else
                        {
                            MQTTController.Instance.Disconnected();
                        }
                    }
                    else
                    {
                        MQTTController.Instance.Disconnected();
                    }
                }
                catch (MqttConnectionException)
                {
                    // An unreachable or refusing broker ends here; the pending client stays for
                    // the next tick.
                    MQTTController.Instance.Disconnected();
                }
                catch
                {
                    MQTTController.Instance.Disconnected();
                }
            }
        }

        #endregion

        private void ReceivedMessage(object sender, MqttMsgPublishEventArgs e)
        {
            receivedMessageQueue.Enqueue(e);
        }

        #endregion

        #region Fields

        private MQTTConfiguration configuration;

        /// <summary>
        /// actionQueue holds bus messages from Enqueue; receivedMessageQueue holds broker
        /// publications from the client event.
        /// </summary>
        private ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();
        private ThreadQueue<MqttMsgPublishEventArgs> receivedMessageQueue = new ThreadQueue<MqttMsgPublishEventArgs>();

        private MQTTMessageRouter router;

        private IMessageContextSwitch messageSwitch;

        private MessageThread thread;

        /// <summary>
        /// client is set only after a successful connect; nonConnectedClient keeps a built client
        /// between attempts so it is not rebuilt each tick.
        /// </summary>
        private MqttClient client;
        private MqttClient nonConnectedClient;

        private IEventListener eventListener;

        /// <summary>
        /// Window that limits how often an unchanged error text is reported.
        /// </summary>
        private ALRITRA.Library.Threading.TimePeriod mqttTimePeriod = new ALRITRA.Library.Threading.TimePeriod();

        /// <summary>
        /// Cached TLS protocol, null until the first secure attempt resolves it.
        /// </summary>
        private MqttSslProtocols? use = null;

        /// <summary>
        /// Last reported error text, compared against each new failure.
        /// </summary>
        private string previousMQTTErrorMessage = null;
        #endregion
    }

    #endregion
}
