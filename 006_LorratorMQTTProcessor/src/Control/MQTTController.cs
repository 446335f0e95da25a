/*
 * Central MQTT logic, driven from the MQTT thread. It builds topics and payloads from configured
 * format strings and publishes connect, stop and per-result messages through a publisher callback.
 * Once connected it subscribes to everything under the configured root. Incoming messages shaped
 * as root, then device, then '/', then command become hardware commands handed to a command
 * callback. The listeners must be set and Initialise called before connection events arrive,
 * because the formatting methods read the stored configuration and machine name. Connection state
 * is tracked twice: a nullable flag reports status only on transitions, and a plain flag ties the
 * disconnect debug line to a real connection.
 */
#region Included Namespaces

using System;
using System.Collections.Generic;
using System.Text;

using Lorrator.Library.MQTT;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.StatusLibrary;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.Helpers;
using static Lorrator.StatusLibrary.HardwareAlarm;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MQTTProcessor.MessageBusIF;

#endregion

namespace Lorrator.MQTTProcessor.Control
{
    #region MQTTController

    /// <summary>
    /// One shared instance, reached through Instance by both the MQTT thread and the message
    /// router.
    /// </summary>
    class MQTTController
    {
        #region Constructor

        public MQTTController()
        {
        }

        #endregion

        #region Exposed Methods

        static MQTTController instance;
        /// <summary>
        /// Created on first access and then reused, so listeners and configuration set on it
        /// persist between calls.
        /// </summary>
        public static MQTTController Instance
        {
            get
            {
                if (instance == null)
                    instance = new MQTTController();

                return instance;
            }
        }

        /// <summary>
        /// Set from outside before connecting; the methods below check the listener they use for
        /// null and skip that step when it is unset.
        /// </summary>
        internal IPublisherListener PublisherListener { get; set; }
        internal ISubscriberListener SubscriberListener { get; set; }
        internal ICommandListener CommandListener { get; set; }
        public IEventListener EventListener { get; set; }
        public IStatusListener StatusListener { get; set; }

        /// <summary>
        /// Must run before Stop, LWT, Connected or ProcessDatabaseNewResults, which all read the
        /// stored configuration; the machine name is kept as a format argument for topics.
        /// </summary>
        public void Initialise(MODTCPLibrary.DataEntites.Configuration.MQTTConfiguration configuration)
        {
            this.configuration = configuration;
            computer = Environment.MachineName;
        }

        public void Stop()
        {
            if (PublisherListener != null)
            {
                // Topic arguments are {0} root and {1} machine name; content arguments are {0} UTC
                // time and {1} local time. A null ContentFormat or a bad format throws and is
                // swallowed, so no stop message is sent.
                if (configuration.Stop != null && configuration.Stop.TopicFormat != null)
                {
                    try
                    {
                        string topic = string.Format(configuration.Stop.TopicFormat, configuration.ConnectionInformation.Root, computer);
                        string content = string.Format(configuration.Stop.ContentFormat, DateTime.UtcNow, DateTime.Now);
                        PublisherListener.Publish(topic, content);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last-will topic and sets content to its payload, using the same root,
        /// machine and time arguments as the stop message; both are null when either format is
        /// missing or formatting throws, which MQTTThread reads as no will.
        /// </summary>
        internal string LWT(out string content)
        {
            string topic = null;
            string payload = null;

            if (configuration.LWT != null && configuration.LWT.TopicFormat != null && configuration.LWT.ContentFormat != null)
            {
                try
                {
                    string t = string.Format(configuration.LWT.TopicFormat, configuration.ConnectionInformation.Root, computer);
                    string c = string.Format(configuration.LWT.ContentFormat, DateTime.UtcNow, DateTime.Now);

                    topic = t;
                    payload = c;
                }
                catch
                {
                }
            }

            content = payload;
            return topic;
        }

        internal void Connected()
        {
            // connectionStatus starts null, so the first call reports true; later calls report
            // only when the state actually changes.
            if (StatusListener != null && connectionStatus != true)
            {
                connectionStatus = true;
                StatusListener.Connected(true);
            }

            if (PublisherListener != null)
            {
                if (configuration.Connect != null && configuration.Connect.TopicFormat!= null)
                {
                    try
                    {
                        string topic = string.Format(configuration.Connect.TopicFormat, configuration.ConnectionInformation.Root, computer);
                        string content = string.Format(configuration.Connect.ContentFormat, DateTime.UtcNow, DateTime.Now);
                        PublisherListener.Publish(topic, content);
                    }
                    catch
                    {
                    }
                }
            }

            // Reset before subscribing so that, with no subscriber, no received topic can pass the
            // length check in ProcessReceivedMessage.
            subscribePrefixLength = int.MaxValue;

            if (SubscriberListener != null)
            {
                string prefix = string.Format("{0}#", configuration.ConnectionInformation.Root);

                EventListener?.ProcessDebug(new EventDebugMessage() { Text = string.Format("MQTT subscribed to {0}", prefix) });

                // Length of the root without the trailing '#', used to cut received topics down to
                // what follows the root; root 'a/b/' gives prefix 'a/b/#' of length 5 and a stored
                // length of 4.
                subscribePrefixLength = prefix.Length - 1;
                SubscriberListener.Subscribe(prefix);
            }

            if (EventListener != null)
                EventListener.ProcessDebug(new EventDebugMessage() { Text = "MQTT connection established" });

            // Marks a real connection so Disconnected logs its debug line once per lost connection
            // rather than on every failed retry.
            connected = true;
        }

        internal void Disconnected()
        {
            // Reports false only on a change, so repeated failed reconnects from the timer send
            // one status message.
            if (StatusListener != null && connectionStatus != false)
            {
                connectionStatus = false;
                StatusListener.Connected(false);
            }

            if (connected)
            {
                if (EventListener != null)
                    EventListener.ProcessDebug(new EventDebugMessage() { Text = "MQTT connection disconnected" });

                connected = false;
            }
        }

        internal void ProcessTestMessage(Library.DataEntities.Messages.Test.TestMessage message)
        {
            if (EventListener != null)
                EventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("MQTT processor received test message: {0}", message.Message) });
        }

        /// <summary>
        /// Gives each alarm severity a single letter for the result payload's alarm slots; unknown
        /// severities become '?'.
        /// </summary>
        private char ConvertAlarmType(AlarmType alarmType)
        {
            char f;
            switch (alarmType)
            {
                case AlarmType.Error:
                    f = 'H';
                    break;

                case AlarmType.Warning:
                    f = 'L';
                    break;

                case AlarmType.Normal:
                    f = 'N';
                    break;

                default:
                    f = '?';
                    break;
            }

            return f;
        }

        /// <summary>
        /// Builds four slots in the order count, water, temperature, battery; slots without a
        /// matching alarm stay '?', other hardware types are ignored, and a later alarm for the
        /// same hardware overwrites an earlier one. Example: a list holding only a Battery Warning
        /// yields '?','?','?','L'.
        /// </summary>
        private char[] AlarmValues(List<HardwareAlarm> alarmList)
        {
            var alarms = new char[] {'?', '?', '?', '?'};
            if (alarmList != null)
            {
                foreach (var alarm in alarmList)
                {
                    int? offset = null;
                    switch (alarm.Hardware)
                    {
                        case HardwareAlarm.HardwareType.DataLoggerCount:
                            offset = 0;
                            break;

                        case HardwareAlarm.HardwareType.DataLoggerWater:
                            offset = 1;
                            break;

                        case HardwareAlarm.HardwareType.DataLoggerTemperature:
                            offset = 2;
                            break;

                        case HardwareAlarm.HardwareType.Battery:
                            offset = 3;
                            break;
                    }
        
                    if (offset != null)
                        alarms[offset.Value] = ConvertAlarmType(alarm.Alarm);

                }
            }

            return alarms;
        }

        /// <summary>
        /// Publishes one message per uploaded log, skipping batches flagged AllResults or empty;
        /// each log is formatted on its own, and a failure on one is swallowed so the rest still go
        /// out.
        /// </summary>
        internal void ProcessDatabaseNewResults(DatabaseNewResults message)
        {
            if (PublisherListener != null && !message.AllResults && message.Results != null && message.Results.Count > 0)
            {
                foreach (LogInfoUpload log in message.Results)
                {
                    try
                    {
                        DateTime timestamp = TimestampHelper.Convert(log.TimeStamp);

                        // The helper is passed whole as format argument {4}, so its text in the
                        // payload is whatever its string conversion yields.
                        ResultConverterHelper result = new ResultConverterHelper(log.LogInfo.Count, configuration.PublisherType, configuration.PublisherInformation);

                        // Topic arguments: {0} root, {1} identifier, {2} reference, {3} machine
                        // name; MQTTThread's default topic format uses only root and identifier.
                        string topic = string.Format(configuration.Publish.TopicFormat, configuration.ConnectionInformation.Root, log.Identifier, log.Reference, computer);

                        var alarms = AlarmValues(log.AlarmList);
                        // Missing readings become NaN for arguments {5} and {6}, while the raw
                        // nullable values also go in as {11} and {12}, which string.Format prints
                        // as empty when null.
                        double relativeHumidity = log.LogInfo.RHValue.HasValue ? log.LogInfo.RHValue.Value : double.NaN;
                        double temperature = log.LogInfo.TemperatureValue.HasValue ? log.LogInfo.TemperatureValue.Value : double.NaN;
                        // Argument order is fixed and shared by every configured format: {0}
                        // identifier, {1} test number, {2} timestamp, {3} reference, {4} result,
                        // {5} humidity, {6} temperature, {7} to {10} the count, water, temperature
                        // and battery alarm letters.
                        string content = string.Format(configuration.Publish.ContentFormat, log.Identifier, log.LogInfo.TestNumber, timestamp, log.Reference, result, relativeHumidity, temperature,
                                                            alarms[0], alarms[1], alarms[2], alarms[3], log.LogInfo.RHValue, log.LogInfo.TemperatureValue);

                        PublisherListener.Publish(topic, content);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Number of leading characters of a received topic that belong to the subscribed root;
        /// int.MaxValue until a subscription is made, so nothing is accepted before then.
        /// </summary>
        private int subscribePrefixLength = int.MaxValue;

        internal void ProcessReceivedMessage(uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs message)
        {
            try
            {
                if (CommandListener != null)
                {
                    // Example: with root 'a/b/' (stored length 4), topic 'a/b/12/TestInterval'
                    // leaves '12/TestInterval', which splits into device 12 and command
                    // TestInterval; topics with more or fewer levels are ignored.
                    if (message.Topic.Length > subscribePrefixLength)
                    {
                        string partialTopic = message.Topic.Substring(subscribePrefixLength);
                        string[] toks = partialTopic.Split('/');
                        if (toks.Length == 2)
                        {
                            // A non-numeric or out-of-range device, or any payload parse failure
                            // in the command builders, throws into the catch below and the message
                            // is dropped.
                            UInt16 device = UInt16.Parse(toks[0]);
                            string content = Encoding.UTF8.GetString(message.Message);

                            switch (toks[1])
                            {
                                case "TestFormat":
                                    ProcessTestFormat(device, content);
                                    break;

                                case "TestInterval":
                                    ProcessTestInterval(device, content);
                                    break;

                                case "TestDuration":
                                    ProcessTestDuration(device, content);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The payload is the numeric format value; the first and last values from Enum.GetValues
        /// bound the accepted range, and numbers outside it produce no command.
        /// </summary>
        private void ProcessTestFormat(UInt16 device, string par)
        {
            int active = int.Parse(par);

            var cmdArray = Enum.GetValues(typeof(LPACommandLibrary.TestFormat.FormatType));
            if (active >= (int)cmdArray.GetValue(0) && active <= (int)cmdArray.GetValue(cmdArray.Length - 1))
            {
                // The command's hardware identifier part carries the device number parsed from the
                // topic.
                LPACommandLibrary.TestFormat cmd = new LPACommandLibrary.TestFormat();
                ((LPACommandLibrary.HardwareIdentifier)cmd).MachineSerialNumber = device;
                cmd.Format = (LPACommandLibrary.TestFormat.FormatType)active;
                CommandListener.ProcessCommmand(cmd);
            }
        }

        /// <summary>
        /// Interval is parsed as UInt32, so negative or non-numeric text throws back to
        /// ProcessReceivedMessage and nothing is sent.
        /// </summary>
        private void ProcessTestInterval(UInt16 device, string par)
        {
            LPACommandLibrary.TestInterval cmd = new LPACommandLibrary.TestInterval();
            ((LPACommandLibrary.HardwareIdentifier)cmd).MachineSerialNumber = device;
            cmd.Interval = UInt32.Parse(par);
            CommandListener.ProcessCommmand(cmd);
        }

        /// <summary>
        /// Duration is parsed as UInt16, so values above 65535 seconds fail to parse and send
        /// nothing.
        /// </summary>
        private void ProcessTestDuration(UInt16 device, string par)
        {
            LPACommandLibrary.TestDuration cmd = new LPACommandLibrary.TestDuration();
            ((LPACommandLibrary.HardwareIdentifier)cmd).MachineSerialNumber = device;
            cmd.DurationInSeconds = UInt16.Parse(par);
            CommandListener.ProcessCommmand(cmd);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null until Initialise stores it.
        /// </summary>
        MODTCPLibrary.DataEntites.Configuration.MQTTConfiguration configuration;

        private bool connected;

        private string computer;

        /// <summary>
        /// Null means nothing reported yet, so the first transition in either direction is
        /// reported.
        /// </summary>
        private bool? connectionStatus = null;

        #endregion
    }

    #endregion

    #region IPublisherListener

    /// <summary>
    /// MQTTThread's implementation drops the call while no client is connected.
    /// </summary>
    interface IPublisherListener
    {
        void Publish(string topic, string content);
    }

    #endregion

    #region ISubscriberListener

    interface ISubscriberListener
    {
        void Subscribe(string topic);
    }

    #endregion

    #region ICommandListener

    /// <summary>
    /// Receives hardware command objects built from incoming topics; MQTTThread routes them onto
    /// the message bus.
    /// </summary>
    interface ICommandListener
    {
        void ProcessCommmand(Object command); 
    }

    #endregion

    #region IStatusListener

    /// <summary>
    /// Called only when the connection state changes, as filtered by connectionStatus.
    /// </summary>
    interface IStatusListener
    {
        void Connected(bool connected);
    }

    #endregion
}
