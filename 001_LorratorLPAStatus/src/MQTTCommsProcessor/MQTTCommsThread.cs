/*
 * Runs an MQTT client on its own message thread and feeds everything it learns to the
 * MQTTCommsController singleton. A 250 ms timer connects to the broker, notices a dropped
 * connection and connects again, and reports the outcome to the controller. Messages published by
 * the broker are only queued by the client's event handler. They are drained on the message
 * thread, as are queued action objects, so the controller's handlers run on that thread. Start
 * must be called first. ThreadStart creates the controller before any timer or queue callback uses
 * Instance, and the controller can ask for topic subscriptions through IClientSubscriberListener.
 */
using System;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;
using ALRITRA.Library.Threading;
using Lorrator.Library;
using Lorrator.Library.MQTT;
using Lorrator.Library.ViewModel;
using Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces;
using Lorrator.LPAStatus.MQTTCommsProcessor.Controller;
using Lorrator.LPAStatus.ViewModel;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;

namespace Lorrator.LPAStatus.MQTTCommsProcessor
{
    /// <summary>
    /// Settings handed to MQTTCommsThread and, in ThreadStart, to
    /// MQTTCommsController.CreateInstance.
    /// </summary>
    public class MQTTStatusClientConfiguration
    {
        public Lorrator.Library.MQTT.MQTTConnectionInformation ConnectionInformation { get; set; }

        /// <summary>
        /// Null or empty means a new random GUID is used on each connect attempt.
        /// </summary>
        public string ClientID { get; set; }

        /// <summary>
        /// Only honoured when ClientID is set; a generated client ID always connects with a clean
        /// session.
        /// </summary>
        public bool CleanSession { get; set; }

        public int PathIndex { get; set; }

        public int DeviceOffset { get; set; }

        public int DeviceLength { get; set; }
    }

    public class MQTTCommsThread : IClientSubscriberListener
    {
        /// <summary>
        /// The three IDs tell the callbacks registered in Start apart and are passed back to them
        /// as the id argument.
        /// </summary>
        private const int ThreadQueueID = 0;

        private const int TimerID = 1;

        private const int ReceivedQueueID = 2;

        private ThreadQueue<object> actionQueue = new ThreadQueue<object>();

        private ThreadQueue<MqttMsgPublishEventArgs> receivedMessageQueue = new ThreadQueue<MqttMsgPublishEventArgs>();

        private MessageThread thread;

        private MQTTStatusClientConfiguration configuration;

        /// <summary>
        /// Set only once a connect has succeeded; the timer clears it again when the broker
        /// connection is lost.
        /// </summary>
        private MqttClient client = null;

        /// <summary>
        /// A client that has been built but not yet connected. It is kept across timer ticks, so a
        /// failed connect is retried with the same object.
        /// </summary>
        private MqttClient nonConnectedClient = null;

        /// <summary>
        /// The TLS protocol worked out by SSL on its first call; later calls return this cached
        /// value whatever string they pass.
        /// </summary>
        private MqttSslProtocols? use = null;

        /// <summary>
        /// Defaults are written into the caller's configuration object itself, so every later
        /// reader of ConnectionInformation sees them.
        /// </summary>
        public MQTTCommsThread(MQTTStatusClientConfiguration configuration)
        {
            this.configuration = configuration;

            if (configuration.ConnectionInformation.KeepAlivePeriod == 0)
            {
                configuration.ConnectionInformation.KeepAlivePeriod = 60;
            }

            if (configuration.ConnectionInformation.Root == null)
            {
                configuration.ConnectionInformation.Root = "TelteBex/CMP/";
            }
        }

        /// <summary>
        /// The queue callbacks and the timer must be registered before thread.Start, which then
        /// runs ThreadStart on the new thread.
        /// </summary>
        internal void Start()
        {
            this.thread = new MessageThread("MQTT Interface");
            this.thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            this.thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);
            this.thread.AddEventCallback(this.actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), 100);
            this.thread.AddEventCallback(this.receivedMessageQueue.DataAvailableEvent, ReceivedQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessReceived), 100);
            this.thread.AddTimer(250, TimerID, new MessageThread.MessageThreadDelegate(ThreadTimer), 100);

            this.thread.Start();
        }

        internal void Stop()
        {
            // Calling Stop again, or before Start, does nothing because thread is null.
            thread?.Stop();
            thread = null;
        }

        /// <summary>
        /// Creates the controller before it is used and wires up its listeners. The view model is
        /// set as connection listener only when the locator is a StatusViewModelLocator and the
        /// view model implements IConnectionListener. Initialise runs last, after the listeners are
        /// in place.
        /// </summary>
        private void ThreadStart()
        {
            MQTTCommsController.CreateInstance(configuration);
            MQTTCommsController.Instance.ClientSubscriberListener = this;

            object reference = Lorrator.Library.ViewModel.ViewModelLocator.Instance;

            if (reference is StatusViewModelLocator)
            {
                object viewModel = ((StatusViewModelLocator)reference).StatusViewModel;

                if (viewModel is IConnectionListener)
                {
                    MQTTCommsController.Instance.ConnectionListener = viewModel as IConnectionListener;
                }
            }

            MQTTCommsController.Instance.Initialise();
        }

        /// <summary>
        /// Disconnect errors are swallowed. If Disconnect throws, the field keeps its reference.
        /// </summary>
        private void ThreadStop()
        {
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

        /// <summary>
        /// The loop ends when Dequeue returns null, so a single signal handles every message queued
        /// so far.
        /// </summary>
        private void ThreadProcessReceived(int id)
        {
            MqttMsgPublishEventArgs eventMessageArgs = receivedMessageQueue.Dequeue();

            while (eventMessageArgs != null)
            {
                MQTTCommsController.Instance.ProcessReceivedMessage(eventMessageArgs);
                eventMessageArgs = receivedMessageQueue.Dequeue();
            }
        }

        /// <summary>
        /// Runs every 250 ms. A lost connection is torn down first, and while there is no connected
        /// client a connect is attempted on every tick.
        /// </summary>
        private void ThreadTimer(int id)
        {
            if (client != null)
            {
                // A client whose connection dropped is disconnected, ignoring errors, and
                // forgotten so that the block below builds or reuses one to connect again.
                if (!client.IsConnected)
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
            }

            if (client == null)
            {
                MQTTConnectionInformation information = configuration.ConnectionInformation;

                try
                {
                    // A client left over from a failed attempt is reused rather than rebuilt.
                    if (nonConnectedClient == null && information != null)
                    {
                        // Port 0 means the library's default port without TLS. Any other port uses
                        // TLS when Secure is set in the configuration.
                        if (information.Port == 0)
                        {
                            nonConnectedClient = new MqttClient(configuration.ConnectionInformation.Broker);
                        }
                        else
                        {
                            System.Security.Cryptography.X509Certificates.X509Certificate caCert = null;
                            System.Security.Cryptography.X509Certificates.X509Certificate clientCert = null;

                            // A certificate is loaded only when its file name is given. Load
                            // errors fall to the catch below, and no client is built on that tick.
                            if (!String.IsNullOrEmpty(information.CACertificateFile))
                            {
                                caCert = new System.Security.Cryptography.X509Certificates.X509Certificate(information.CACertificateFile);
                            }

                            if (!String.IsNullOrEmpty(information.ClientCertificateFile))
                            {
                                clientCert = new System.Security.Cryptography.X509Certificates.X509Certificate(information.ClientCertificateFile);
                            }

                            // No certificates and Secure unset means plain TCP on the configured
                            // port.
                            if (caCert == null && clientCert == null && !information.Secure)
                            {
                                nonConnectedClient = new MqttClient(information.Broker, (int)information.Port, false, null, null, MqttSslProtocols.None);
                            }
                            else
                            {
                                MqttSslProtocols protocol = SSL(information.Protocol);

                                nonConnectedClient = new MqttClient(information.Broker, (int)information.Port, information.Secure, caCert, clientCert, protocol);
                            }
                        }
                    }
                }
                catch(Exception exc)
                {
                    // Build failures are only traced. With no client, or with no connection
                    // information, the Connect step below then throws, and the general catch
                    // reports Disconnected.
                    System.Diagnostics.Trace.WriteLine(String.Format("MQTT error: {0}", exc.Message));
                }

                string clientID;
                bool cleanSession;

                // Example: with ClientID empty, each attempt uses a fresh GUID and cleanSession
                // true. With ClientID set, both values come from configuration.
                if (String.IsNullOrEmpty(configuration.ClientID))
                {
                    clientID = System.Guid.NewGuid().ToString();
                    cleanSession = true;
                }
                else
                {
                    clientID = configuration.ClientID;
                    cleanSession = configuration.CleanSession;
                }

                try
                {
                    string user = String.IsNullOrEmpty(information.User) ? null : information.User;
                    string password = String.IsNullOrEmpty(information.Password) ? null : information.Password;

                    // Connects with a will (flag true, retain true, QoS from the configuration) on
                    // the fixed state topic, so the broker publishes that retained message if this
                    // client goes away without a clean disconnect.
                    nonConnectedClient.Connect(clientID, user, password, true, (byte)information.QoS, true, "TelteBex/CMPStatus/State", "2", cleanSession, information.KeepAlivePeriod);

                    if (nonConnectedClient.IsConnected)
                    {
                        // The publish handler is attached only when a client is promoted, so each
                        // connected client gets it once.
                        client = nonConnectedClient;
                        client.MqttMsgPublishReceived += ReceivedMessage;

                        // Cleared so the next loss of connection builds or reuses a separate
                        // unconnected client rather than this one.
                        nonConnectedClient = null;
                        MQTTCommsController.Instance.Connected();
                    }
                    else
                    {
                        MQTTCommsController.Instance.Disconnected();
                    }
                }
                catch (MqttConnectionException)
                {
                    MQTTCommsController.Instance.Disconnected();
                }
                catch (Exception exc)
                {
                    MQTTCommsController.Instance.Disconnected();
                    System.Diagnostics.Trace.WriteLine("MQTT exception: " + exc.Message);
                }
            }

            // Called on every tick, whether or not a connect was attempted.
            MQTTCommsController.Instance.ProcessTimer();
        }

        /// <summary>
        /// Only queues the message, so the controller processes it on the message thread through
        /// ThreadProcessReceived.
        /// </summary>
        private void ReceivedMessage(object sender, MqttMsgPublishEventArgs e)
        {
            receivedMessageQueue.Enqueue(e);
        }

        private void ThreadProcessMessage(int id)
        {
            object eventMessage = actionQueue.Dequeue();

            while (eventMessage != null)
            {
                MQTTCommsController.Instance.ProcessReceived(eventMessage);
                eventMessage = actionQueue.Dequeue();
            }
        }

        /// <summary>
        /// Maps the configured protocol name to an M2Mqtt value. Example: "TLS1.1" gives TLSv1_1,
        /// while null, empty or an unknown name such as "TLS1.3" gives TLSv1_2. The result is
        /// cached in use on the first call.
        /// </summary>
        private MqttSslProtocols SSL(string protocol)
        {
            if (use == null)
            {
                use = MqttSslProtocols.TLSv1_2;

                if (!String.IsNullOrEmpty(protocol))
                {
                    string type = protocol;

                    switch (type)
                    {
                        case "None":
                            use = MqttSslProtocols.None;
                            break;
                        case "SSLv3":
                            use = MqttSslProtocols.SSLv3;
                            break;
                        case "TLS1.0":
                            use = MqttSslProtocols.TLSv1_0;
                            break;
                        case "TLS1.1":
                            use = MqttSslProtocols.TLSv1_1;
                            break;
                        case "TLS1.2":
                            use = MqttSslProtocols.TLSv1_2;
                            break;
                    }
                }
            }

            return (MqttSslProtocols)use;
        }

        /// <summary>
        /// Does nothing while there is no connected client; otherwise subscribes to the single
        /// topic at the configured QoS.
        /// </summary>
        void IClientSubscriberListener.Subscribe(string topic)
        {
            if (client != null)
            {
                if (client.IsConnected)
                {
                    client.Subscribe(new string[] { topic }, new byte[] { (byte)configuration.ConnectionInformation.QoS });
                }
            }
        }
    }
}
