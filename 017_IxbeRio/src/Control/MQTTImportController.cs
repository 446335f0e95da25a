/*
 * Turns MQTT test-result messages into database results and device status updates, and reports
 * estimated test progress between messages. One shared instance is set up with Initialise and then
 * driven from outside. Connected and Disconnected track the broker link and subscribe to
 * everything under the configured root. ProcessReceivedMessage decodes each JSON payload into a
 * one-entry result batch for DatabaseListener and a status for StatusListener, and ProcessTimer
 * advances each device's progress on every tick. The per-device progress map is shared by message
 * handling and the timer, and is emptied on every connect and disconnect.
 */
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Messages;
using Lorrator.Library.MQTT;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Text;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.IO;
using Lorrator.StatusLibrary;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.StatusLibrary.DataEntities;

namespace IxbeRio.Control
{
    class MQTTImportController
    {
        /// <summary>
        /// Progress state keyed by the payload's serial number. An entry is added on a device's
        /// first message after a connect, and every later message resets it to 0%.
        /// </summary>
        Dictionary<int, TestInformation> deviceTestInfo = new Dictionary<int, TestInformation>();
        /// <summary>
        /// Length of the subscribed root without the trailing '#' wildcard, or int.MaxValue when no
        /// subscription was made.
        /// </summary>
        private int subscribePrefixLength = int.MaxValue;

        internal ISubscriberListener SubscriberListener { get; set; }
        internal IClientSubscriberListener ClientSubscriberListener { get; set; }
        public IDatabaseListener DatabaseListener { get; set; }
        public IEventListener EventListener { get; set; }
        public IConnectListener ConnectListener { get; set; }
        public Lorrator.Library.Interfaces.Messages.Status.IStatusListener StatusListener { get; set; }

        private static MQTTImportController instance;
        private MQTTImportConfiguration configuration;
        private bool connected;
        /// <summary>
        /// Null until the first connect or disconnect, so the first of either always reaches
        /// ConnectListener. After that, only changes are passed on.
        /// </summary>
        private bool? connectionStatus;
        /// <summary>
        /// Time between ProcessTimer calls, used to turn a test duration into a per-tick
        /// percentage. A value of 0 turns progress off.
        /// </summary>
        private int timerPeriodInMilliseconds;


        public static MQTTImportController Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                if (instance == null)
                {
                    instance = new MQTTImportController();
                }

                return instance;
            }
        }

        /// <summary>
        /// Must run before Connected, which reads configuration.ConnectionInformation. Until it
        /// runs, the timer period is 0 and every device's progress rate is 0.
        /// </summary>
        public void Initialise(MQTTImportConfiguration configuration, int timerPeriodInMilliseconds)
        {
            this.configuration = configuration;
            this.timerPeriodInMilliseconds = timerPeriodInMilliseconds;
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Gives no last-will topic or content: both the return value and the out value are null.
        /// </summary>
        internal string LWT(out string content)
        {
            content = null;
            return null;
        }

        internal void ProcessTestMessage(Lorrator.Library.DataEntities.Messages.Test.TestMessage message)
        {
            if (EventListener != null)
            {
                Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage testMessage = new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage();
                testMessage.Text = string.Format("MQTT Import processor received test message: {0}", message.Message);
                EventListener.ProcessDebug(testMessage);
            }
        }

        internal void Connected()
        {
            // Emptying the map means a device shows progress again only after it reports on the
            // new connection.
            deviceTestInfo = new Dictionary<int, TestInformation>();
            if(ConnectListener != null)
            {
                if(connectionStatus != true)
                {
                    connectionStatus = true;
                    ConnectListener.Connected(true);
                }
            }
            if (ClientSubscriberListener != null)
            {
                // For a root "abc/" the filter is "abc/#" and the prefix length is 4.
                string postfix = string.Format("{0}#", configuration.ConnectionInformation.Root);
                subscribePrefixLength = postfix.Length - 1;
                ClientSubscriberListener.Subscribe(postfix);
            }

            // This discards the value set by the client path, so the prefix length ends as
            // int.MaxValue unless SubscriberListener is set.
            subscribePrefixLength = int.MaxValue;
            if (SubscriberListener != null)
            {
                string postfix = string.Format("{0}#", configuration.ConnectionInformation.Root);
                if (EventListener != null)
                {
                    Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage testMessage = new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage();
                    testMessage.Text = string.Format("MQTT Import subscribed to {0}", postfix);
                    EventListener.ProcessDebug(testMessage);
                }
                subscribePrefixLength = postfix.Length - 1;
                SubscriberListener.Subscribe(postfix);
            }

            if (EventListener != null)
            {
                Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage testMessage = new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage();
                testMessage.Text = "MQTT Import connection established";
                EventListener.ProcessDebug(testMessage);
            }
            // Marks a live connection so that Disconnected logs its event once per connection, not
            // on every call.
            connected = true;
        }

        internal void Disconnected()
        {
            deviceTestInfo = new Dictionary<int, TestInformation>();
            if (ConnectListener != null)
            {
                if(connectionStatus != false)
                {
                    connectionStatus = false;
                    ConnectListener.Connected(false);
                }
            }
            if (connected)
            {
                if (EventListener != null)
                {
                    Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage testMessage = new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage();
                    testMessage.Text = "MQTT Import connection disconnected";
                    EventListener.ProcessDebug(testMessage);
                }
                connected = false;
            }            
        }

        internal void ProcessReceivedMessage(MqttMsgPublishEventArgs message)
        {
            // Without a DatabaseListener the message is ignored completely, including the status
            // and progress updates.
            if (DatabaseListener != null)
            {
                // Any failure in parsing, conversion or a listener call drops this message and
                // is reported as an error event. Nothing is stored and no status is raised.
                try
                {
                    MQTTJSON json;
                    DateTime utcTestTime;
                    using (MemoryStream ms = new MemoryStream(message.Message))
                    {
                        // If ReadObject yields null, for example for a JSON null payload, the
                        // json.TestDateTime read below throws and the catch block handles it.
                        json = new DataContractJsonSerializer(typeof(MQTTJSON)).ReadObject(ms) as MQTTJSON;
                        ms.Close();

                        // With no format provider, the text is parsed using the current culture.
                        DateTime testTime = System.DateTime.Parse(json.TestDateTime, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                        // A time with a UTC or offset marker is converted to UTC, one without is
                        // taken as UTC, and the sub-second part is dropped.
                        utcTestTime = new DateTime(testTime.Year, testTime.Month, testTime.Day, testTime.Hour, testTime.Minute, testTime.Second, DateTimeKind.Utc);
                    }

                    // The same converted timestamp serves as both the result's TimeStamp and its
                    // TestTime.
                    uint testTimestamp = TimestampHelper.Convert(utcTestTime);

                    // All four alarms are fixed at None because the payload carries no alarm data.
                    // Their order must match the HardwareType values that CreateStatus uses as
                    // list indices.
                    LogInfoUpload upload = new LogInfoUpload
                    {
                        AlarmList = new List<HardwareAlarm>
                        {
                            new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerCount, HardwareAlarm.AlarmType.None),
                            new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerWater, HardwareAlarm.AlarmType.None),
                            new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerTemperature, HardwareAlarm.AlarmType.None),
                            new HardwareAlarm(HardwareAlarm.HardwareType.Battery, HardwareAlarm.AlarmType.None)
                        },
                        Identifier = (uint)json.SerialNumber,

                        LogInfo = new LogInfo
                        {
                            RHValue = json.RH,
                            TemperatureValue = json.Temperature,
                            Count = new int[] { json.count4, json.count6, json.count14, json.count21, json.count25, json.count38, json.count50, json.count70 },
                            TestNumber = json.TestNumber,
                            TestTime = (int)testTimestamp
                        },
                        Reference = json.TestReference,
                        TimeStamp = testTimestamp
                    };

                    List<LogInfoUpload> uploadList = new List<LogInfoUpload>
                    {
                        upload
                    };

                    uint deviceSerialNumber = (uint)json.SerialNumber;
                    int testInterval;
                    // A negative interval or int.MaxValue both become int.MaxValue. For example,
                    // -1 becomes 2147483647, while 3600 is passed through unchanged.
                    if ((json.TestInterval < 0)
                        || (json.TestInterval == Int32.MaxValue)) {
                        testInterval = Int32.MaxValue;
                    }
                    else
                    {
                        testInterval = json.TestInterval;
                    }

                    // Each message produces a batch with exactly one result, addressed by the
                    // device serial number as text.
                    DatabaseNewResults newResult = new DatabaseNewResults
                    {
                        AllResults = true,
                        SerialNumber = deviceSerialNumber,
                        Connection = DeviceID.ConnectionType.MQTT,
                        TestInterval = testInterval,
                        Address = deviceSerialNumber.ToString(),
                        Results = uploadList
                    };

                    DatabaseListener.ProcessNewResults(newResult);

                    TestInformation newInfo;
                    // A device seen for the first time gets a new entry. A known device has its
                    // duration and interval overwritten with the latest values.
                    if (!deviceTestInfo.TryGetValue(json.SerialNumber, out newInfo))
                    {
                        newInfo = new TestInformation()
                        {
                            Duration = json.TestDuration,
                            Interval = json.TestInterval
                        };
                        deviceTestInfo[json.SerialNumber] = newInfo;
                    }
                    else
                    {
                        newInfo.Duration = json.TestDuration;
                        newInfo.Interval = json.TestInterval;
                    }
                    // A zero duration or zero timer period would make the division below
                    // meaningless, so progress stays flat at 0.
                    if((json.TestDuration == 0)
                        || (timerPeriodInMilliseconds == 0))
                    {
                        newInfo.PercentagePerSecond = 0;
                    }
                    else
                    {
                        // Gives the percentage added per timer tick if TestDuration counts
                        // seconds. For example, a duration of 60 and a period of 500 ms give
                        // (100/60)/2 ≈ 0.833 per tick, which reaches 100 after 120 ticks, or 60
                        // seconds.
                        newInfo.PercentagePerSecond = (100.0 / json.TestDuration) / (1000.0 / timerPeriodInMilliseconds);
                    }
                    // A new result restarts the progress estimate for the next test from zero.
                    newInfo.CurrentPercentage = 0;

                    if (StatusListener != null)
                    {
                        // The status update goes out before the testing update, both marked as
                        // MQTT connections.
                        StatusListener.Device(CreateStatus(upload, utcTestTime, json.TestDuration));
                        string newAddress = json.SerialNumber.ToString();
                        DeviceTesting testingStatus = new DeviceTesting
                        {
                            Address = newAddress,
                            Identifier = newAddress,
                            Connection = DeviceID.ConnectionType.MQTT
                        };
                        // This uses the raw payload interval, not the normalised one. So -1 gives
                        // 100 and only 0 gives 0.
                        if (newInfo.Interval != 0)
                        {
                            testingStatus.PercentageComplete = 100;
                        }
                        else
                        {
                            testingStatus.PercentageComplete = 0;
                        }
                        StatusListener.Device(testingStatus);
                    }

                }
                catch (Exception ex)
                {
                    // The topic goes into the error text so the failing source can be identified.
                    // Nothing is raised if EventListener is null.
                    EventListener?.ProcessError(new Lorrator.Library.DataEntities.Messages.Events.EventErrorMessage() { Text = string.Format("MQTT Import could not read the message on {0}: {1}", message.Topic, ex.Message) });
                }
            }
        }


        #region Create Status
        /// <summary>
        /// Builds a device status from a single upload. Alarms are read by casting each
        /// HardwareType to a list index. With the list built in ProcessReceivedMessage every alarm
        /// is None, so BatteryFailure is false. A null temperature or RH is reported as -327.68.
        /// </summary>
        private DeviceStatus CreateStatus(LogInfoUpload result, DateTime testTime, int testDuration)
        {
            string address;
            uint identifier = result.Identifier;
            address = identifier.ToString();

            DeviceStatus status = new DeviceStatus
            {
                Address = address,
                Identifier = address,
                Connection = DeviceID.ConnectionType.MQTT,

                Counts = result.LogInfo.Count,
                LastResultTime = testTime,
                CountAlarm = result.AlarmList[(int)HardwareAlarm.HardwareType.DataLoggerCount].Alarm,
                WaterAlarm = result.AlarmList[(int)HardwareAlarm.HardwareType.DataLoggerWater].Alarm,
                TemperatureAlarm = result.AlarmList[(int)HardwareAlarm.HardwareType.DataLoggerTemperature].Alarm,
                Temperature = result.LogInfo.TemperatureValue ?? -327.68,
                RH = result.LogInfo.RHValue ?? -327.68,
                BatteryFailure = (result.AlarmList[(int)HardwareAlarm.HardwareType.Battery].Alarm != HardwareAlarm.AlarmType.None) ? true : false,
                CreateNewDevice = true,
                TestDuration = testDuration
            };

            return status;
        }
        #endregion

        /// <summary>
        /// Runs once per timer period. For each device seen since the last connect, it adds that
        /// device's per-tick percentage and reports the result.
        /// </summary>
        internal void ProcessTimer()
        {
            if (StatusListener != null)
            {                
                foreach (KeyValuePair<int, TestInformation> pair in deviceTestInfo)
                {
                    TestInformation info = pair.Value;
                    // The value is capped at 100, so late ticks keep reporting 100 until the next
                    // message resets it to 0.
                    info.CurrentPercentage += info.PercentagePerSecond;
                    if (info.CurrentPercentage > 100)
                    {
                        info.CurrentPercentage = 100;
                    }

                    string address = pair.Key.ToString();
                    // The percentage is truncated toward zero. For example, 4.165 is reported as
                    // 4.
                    DeviceTesting testStatus = new DeviceTesting
                    {
                        Address = address,
                        Identifier = address,
                        PercentageComplete = (int)info.CurrentPercentage
                    };
                    StatusListener.Device(testStatus);
                }
            }
        }
    }
}
