/*
 * Turns MQTT broker events and messages under a configured topic root into device and connection
 * updates for the status screen. On connect it clears the device list, reports the broker as the
 * discovered service and subscribes to everything under the root. Each received message is routed
 * by its topic after the root: 'State' drives a small server-state machine, and any other topic is
 * parsed as a test result in JSON or CSV. Parsed results become a device record and a status
 * collection passed, in that order, to the shared ServiceStatusDataModel, which must exist before
 * messages arrive.
 */
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAStatus.DataModel;
using Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces;
using Lorrator.Library.MQTT;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Versioning;
using System.Text;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Lorrator.LPAStatus.MQTTCommsProcessor.Controller
{
	// Singleton controller class
	class MQTTCommsController
	{
		internal static MQTTCommsController Instance;

        private bool connected = false;

        /// <summary>
        /// Null until the first connect or disconnect, so that first event always reaches the
        /// listener; afterwards only a change of value is reported.
        /// </summary>
        private bool? connectionStatus = null;

		private MQTTStatusClientConfiguration configuration;

        /// <summary>
        /// Tracks the last state sent through ChangeState; ProcessStateMessage reads it to decide
        /// when ServerOK is allowed.
        /// </summary>
        private ServerConnectionState currentState = ServerConnectionState.DisconnectFromMQTT;

		internal IClientSubscriberListener ClientSubscriberListener { get; set; }

        public IConnectionListener ConnectionListener;

        public MQTTCommsController(MQTTStatusClientConfiguration configuration)
		{
			this.configuration = configuration;
			// Root must be non-null here; its length is later cut from every topic.
			rootLength = configuration.ConnectionInformation.Root.Length;
		}

		internal void Initialise()
		{
		}

		internal void Connected()
		{
			// Without a ConnectionListener the list is not cleared and no state is reported,
			// though the subscription below still happens.
			if (ConnectionListener != null)
			{
				if (connectionStatus != true)
				{
					connectionStatus = true;
					DataModelLocator.ServiceStatusDataModel.Clear();
					ChangeState(ServerConnectionState.ConnectedToMQTT);
					ConnectionListener.DiscoveredServiceName(configuration.ConnectionInformation.Broker);
				}
			}

			// Subscribes on every Connected call, not just the first, so a reconnect renews the
			// subscription.
			if (ClientSubscriberListener != null)
			{
				// Appends the MQTT multi-level wildcard to Root as it stands, so Root needs its
				// own trailing separator for the filter to cover every topic below it.
				string subscribePath = string.Format("{0}#", configuration.ConnectionInformation.Root);
				ClientSubscriberListener.Subscribe(subscribePath);
			}

			connected = true;
		}

        private void ChangeState(ServerConnectionState state)
        {
			currentState = state;
			ConnectionListener?.ConnectedToService(state);
		}

        internal void Disconnected()
		{
			if (ConnectionListener != null)
			{
				// Reported only when the value changes, matching Connected, so repeated disconnect
				// events do not repeat the state change.
				if (connectionStatus != false)
				{
					connectionStatus = false;
					ChangeState(ServerConnectionState.DisconnectFromMQTT);
				}
			}

			if (connected)
			{
				connected = false;
			}
		}

		internal void ProcessTimer()
		{
		}


		internal void ProcessReceived(object payload)
		{
		}

		/// <summary>
		/// Replaced by the constructor, which runs after this initializer.
		/// </summary>
		int rootLength = int.MaxValue;

		internal void ProcessReceivedMessage(MqttMsgPublishEventArgs message)
		{
			try
			{
				// Strips the root prefix: with Root 'plant/', topic 'plant/State' gives 'State'
				// and 'plant/D7' gives 'D7'. A topic shorter than Root throws and is traced below.
				string topic = message.Topic.Substring(rootLength);

				switch (topic)
				{
					case "State":
						ProcessStateMessage(message.Message);
						break;
					default:
						// The full topic is passed as well because JSON results use it as the
						// device address, while CSV results use the trimmed one.
						ProcessNewResultMessage(message.Topic, topic, message.Message);
						break;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("MQTT receive error:" + e.Message);
			}
		}

		/// <summary>
		/// A single byte '0' or '1' sets ServerOff or Starting; any other single byte moves to
		/// ServerOK only from Starting. Longer payloads report ServerOK without changing
		/// currentState.
		/// </summary>
		private void ProcessStateMessage(byte[] message)
		{
			// With no listener, state messages change nothing, not even currentState.
			if (ConnectionListener!=null)
			{
				if (message.Length==1)
				{
					switch((char)message[0])
					{
						case '0':
							ChangeState(ServerConnectionState.ServerOff);
							break;
						case '1':
							ChangeState(ServerConnectionState.Starting);
							break;
						default:
							if (currentState== ServerConnectionState.Starting)
							{
								ChangeState(ServerConnectionState.ServerOK);
							}

							break;
					}
				}
				else
				{
					// An empty payload also lands here and reports ServerOK.
					ConnectionListener.ConnectedToService(ServerConnectionState.ServerOK);
				}
			}

		}

		/// <summary>
		/// Any letter other than N, H or L maps to None.
		/// </summary>
		private HardwareAlarm.AlarmType LetterToAlarmType(char letter)
		{
			switch(letter)
			{
				case 'N':
					return HardwareAlarm.AlarmType.Normal;
				case 'H':
					return HardwareAlarm.AlarmType.Error;
				case 'L':
					return HardwareAlarm.AlarmType.Warning;
				default:
					return HardwareAlarm.AlarmType.None;
			}
		}

		/// <summary>
		/// Any result message forces the state to Starting, so a following single-byte State
		/// message other than '0' or '1' can move it on to ServerOK.
		/// </summary>
		private void ProcessNewResultMessage(string fullPath, string topic, byte[] message)
		{
			if (currentState != ServerConnectionState.Starting)
			{
				ChangeState(ServerConnectionState.Starting);
			}
			string receivedMessage = Encoding.UTF8.GetString(message);

			// Only the first character picks the format; an empty payload throws here and is
			// caught by ProcessReceivedMessage.
			if (receivedMessage[0]=='{')
			{
				CreateFromJSON(fullPath, receivedMessage);
			}
			else
			{
				CreateFromCSV(topic, receivedMessage);
			}
		}

		/// <summary>
		/// Expects at least ten comma fields: test number, test time, eight counts, then optional
		/// key:value pairs. For example, fields 12, a time, counts 1 to 8, TP:21.5 and CA:H give
		/// temperature 21.5 and contamination alarm Error. Any parse failure throws to
		/// ProcessReceivedMessage.
		/// </summary>
		private void CreateFromCSV(string topic, string resultLine)
		{
			StatusCollection status = new StatusCollection()
			{
				Address = topic,
				Identifier = topic,
				Results = new List<StatusResult>()
			};

			string[] words = resultLine.Split(',');

			StatusResult statusResult = new StatusResult()
			{
				TestNumber = int.Parse(words[0]),
				TestDateTime = DateTime.Parse(words[1]),
				Count = new int[]
				{
					int.Parse(words[2]),
					int.Parse(words[3]),
					int.Parse(words[4]),
					int.Parse(words[5]),
					int.Parse(words[6]),
					int.Parse(words[7]),
					int.Parse(words[8]),
					int.Parse(words[9]),
				},
			};

			FullDeviceInfo fullDeviceInfo = new FullDeviceInfo()
			{
				Address = topic,
				ID = topic,
				LastResultTime = DateTime.Parse(words[1]),
				PercentageComplete = 100,
				Counts = statusResult.Count,

			};
			// Stays int.MaxValue unless a TI field sets it.
			status.TestInterval = int.MaxValue;

			for (int i = 10; i < words.Length; i++)
			{
				string[] splitWords = words[i].Split(':');
				string lastWord = splitWords.Length > 1 ? splitWords[1] : null;
				// Fields without exactly one colon, and unknown keys, are skipped; an empty value
				// for a numeric or alarm key throws.
				if (splitWords.Length==2)
				{
					switch (splitWords[0])
					{
						case "RF":
							statusResult.GroupByAssociatedInformation = lastWord;
							break;
						case "RH":
							statusResult.RH = double.Parse(lastWord);
							fullDeviceInfo.RH = statusResult.RH.Value;
							break;
						case "TP":
							statusResult.Temperature = double.Parse(lastWord);
							fullDeviceInfo.Temperature = statusResult.Temperature.Value;
							break;
						case "CA":
							fullDeviceInfo.ContaminationAlarm= LetterToAlarmType(lastWord[0]);
							break;
						case "TA":
							fullDeviceInfo.TemperatureAlarm = LetterToAlarmType(lastWord[0]);
							break;
						case "WA":
							fullDeviceInfo.WatertAlarm = LetterToAlarmType(lastWord[0]);
							break;
						case "BA":
							// Only 'N' means no battery failure; any other letter sets it.
							fullDeviceInfo.BatteryFailure = (lastWord[0]=='N')?false:true;
							break;
						case "TI":
							status.TestInterval= int.Parse(lastWord);
							break;
						default:
							break;
					}
				}
			}
			status.Results.Add(statusResult);

			DeviceInformation deviceInfo = new DeviceInformation()
			{
				FullInfo = fullDeviceInfo,
				PreviousResults = new List<StatusResult>(),
			};

			// The device is registered before its results so the second call finds it: here
			// Address and ID are both the topic, so it is stored by ID.
			DataModelLocator.ServiceStatusDataModel.Update(deviceInfo);
			DataModelLocator.ServiceStatusDataModel.Update(status, topic);
		}

		/// <summary>
		/// Any deserialisation or parse failure is traced and discards the message.
		/// </summary>
		private void CreateFromJSON(string topic, string resultLine)
		{
			byte[] s = Encoding.UTF8.GetBytes(resultLine);
			try
			{
				// Deserialize the data and read it from the instance.
				MQTTJSON MQTTJSON;
				StatusResult statusResult = null;
				using (MemoryStream ms = new MemoryStream(s))
				{

					MQTTJSON =
						new DataContractJsonSerializer(typeof(MQTTJSON)).ReadObject(ms) as MQTTJSON;
					ms.Close();
					DateTime testTime = DateTime.Parse(MQTTJSON.TestDateTime);
					if (MQTTJSON != null)
					{
						statusResult = new StatusResult()
						{
							TestNumber = MQTTJSON.TestNumber,
							TestDateTime = testTime,
							Count = new int[]
							{
							MQTTJSON.count4,
							MQTTJSON.count6,
							MQTTJSON.count14,
							MQTTJSON.count21,
							MQTTJSON.count25,
							MQTTJSON.count38,
							MQTTJSON.count50,
							MQTTJSON.count70,
							},
							RH = MQTTJSON.RH,
							Temperature = MQTTJSON.Temperature,
							GroupByAssociatedInformation = MQTTJSON.TestReference,
						};
						// Keeps the parsed clock fields but marks them UTC without conversion and
						// drops fractions of a second, so 10:15:30.250 becomes 10:15:30.
						statusResult.TestDateTime = new DateTime(testTime.Year, testTime.Month, testTime.Day,
							testTime.Hour, testTime.Minute, testTime.Second, DateTimeKind.Utc);
					}
				}

				if (statusResult != null)
				{
					// The serial number becomes the device ID while the full topic is its address,
					// so a new device is stored under the serial number.
					string ID = MQTTJSON.SerialNumber.ToString();
					StatusCollection status = new StatusCollection
					{
						HardwareAddress = null,
						Address = topic,
						Identifier = ID,
						Results = new List<StatusResult>()
					};


					FullDeviceInfo fullDeviceInfo = new FullDeviceInfo()
					{
						Address = topic,
						ID = ID,
						LastResultTime = statusResult.TestDateTime,
						PercentageComplete = 100,
						Counts = statusResult.Count
					};
					if (statusResult.RH.HasValue)
					{
						fullDeviceInfo.RH = statusResult.RH.Value;
					}
					if (statusResult.Temperature.HasValue)
					{
						fullDeviceInfo.Temperature = statusResult.Temperature.Value;
					}

					status.Results.Add(statusResult);

					DeviceInformation deviceInfo = new DeviceInformation()
					{
						FullInfo = fullDeviceInfo,
						PreviousResults = new List<StatusResult>()
					};

					// Registered before the results for the same reason as in CreateFromCSV.
					DataModelLocator.ServiceStatusDataModel.Update(deviceInfo);
					DataModelLocator.ServiceStatusDataModel.Update(status, ID);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("MQTT receive error:" + e.Message);
			}
		}

		/// <summary>
		/// Only the first call builds the controller; a later configuration is ignored.
		/// </summary>
		public static void CreateInstance(MQTTStatusClientConfiguration configuration)
		{
			if (Instance == null)
			{
				Instance = new MQTTCommsController(configuration);
			}
		}
	}
}
