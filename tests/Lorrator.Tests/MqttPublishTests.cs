/*
 * Exercises the MQTT publishing processor against a loopback broker in both directions. A
 * DatabaseNewResults routed to the MQTT address must appear as one text line under the test's
 * topic root. A message published to a command topic must arrive as a TestInterval at the MODTCP
 * address. A third test puts a TCP listener where the broker would be, to check that a secure
 * connection opens with TLS. Each test instance gets a new topic root, bus and event collector.
 * StartProcessor waits for the connection event before the test goes on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.MessageBus;
using Lorrator.Library.MQTT;
using Lorrator.LPACommandLibrary;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Lorrator.MQTTProcessor.MessageBusIF;
using Lorrator.StatusLibrary;
using uPLibrary.Networking.M2Mqtt;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// The MQTT processor (006) against the broker on 127.0.0.1:1883, with no LWT configured.
    /// </summary>
    public class MqttPublishTests
    {
        private readonly string root = "lorrator-test/" + Guid.NewGuid().ToString("N") + "/";
        private readonly MessageContextSwitch bus = new MessageContextSwitch(new MessageBusRouter());
        private readonly EventCollector events = new EventCollector();

        private void StartProcessor()
        {
            var info = new MQTTConnectionInformation { Broker = "127.0.0.1", Port = 1883, Root = root };
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(MQTTAddress.Identifier, new MQTTMessageBusSolder(new MQTTConfiguration { ConnectionInformation = info }));
            bus.Start();
            Assert.True(events.WaitFor("MQTT connection established"), "connected");
        }

        /// <summary>
        /// The subscriber callback adds to the list from a thread of the MQTT client, so reads take
        /// the same lock as the writer.
        /// </summary>
        private static bool Has(List<string> received, string text)
        {
            lock (received) return received.Contains(text);
        }

        [Fact]
        public void NewResultIsPublishedInTheDefaultFormat()
        {
            var received = new List<string>();
            var client = new MqttClient("127.0.0.1");
            client.MqttMsgPublishReceived += (s, e) => { lock (received) received.Add(e.Topic + " " + Encoding.UTF8.GetString(e.Message)); };
            // The client connects with a clean session and a 60-second keep-alive. It subscribes
            // to the root plus # at QoS 0 before the processor starts, so nothing the processor
            // publishes under the root is missed.
            client.Connect(Guid.NewGuid().ToString(), null, null, true, 60);
            client.Subscribe(new[] { root + "#" }, new byte[] { 0 });
            StartProcessor();
            try
            {
                var log = new LogInfoUpload
                {
                    Identifier = 17,
                    Reference = "REF",
                    TimeStamp = TimestampHelper.Convert(new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc)),
                    LogInfo = new LogInfo { TestNumber = 42, Count = new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, RHValue = 45.5, TemperatureValue = 21.25 },
                    AlarmList = new List<HardwareAlarm>
                    {
                        new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerCount, HardwareAlarm.AlarmType.Normal),
                        new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerWater, HardwareAlarm.AlarmType.Warning),
                        new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerTemperature, HardwareAlarm.AlarmType.Error)
                    }
                };
                bus.RouteMessage(new GenericMessage { Destination = new MQTTAddress(), Payload = new DatabaseNewResults { Results = new List<LogInfoUpload> { log } } });

                // Worked example of the default format. The topic is the root plus Identifier 17
                // padded to six digits. The payload holds the test number, the UTC timestamp with
                // Z, the eight counts, and the RF, RH and TP fields. The alarm codes follow, where
                // Normal gives N, Warning gives L and Error gives H. BA, for which no alarm was
                // given, shows ?.
                string expected = root + "000017 42,2024-05-01T12:00:00Z,1,2,3,4,5,6,7,8,RF:REF,RH:45.5,TP:21.25,CA:N,WA:L,TA:H,BA:?";
                // Polls up to 100 times at 50 ms, about five seconds, for the line to arrive.
                for (int i = 0; i < 100 && !Has(received, expected); i++)
                {
                    Thread.Sleep(50);
                }
                Assert.True(Has(received, expected), expected);
            }
            finally
            {
                bus.Stop();
                client.Disconnect();
            }
        }

        [Fact]
        public void SecureConnectionWithoutCertificateFilesStartsWithTls()
        {
            // A listener in the broker's place reads the first byte the processor sends.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var info = new MQTTConnectionInformation { Broker = "127.0.0.1", Port = (uint)((IPEndPoint)listener.LocalEndpoint).Port, Root = root, Secure = true };
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(MQTTAddress.Identifier, new MQTTMessageBusSolder(new MQTTConfiguration { ConnectionInformation = info }));
            bus.Start();
            try
            {
                // 0x16 opens a TLS handshake; 0x10 would be an MQTT CONNECT in clear text.
                Assert.Equal(0x16, TestPorts.FirstByteSent(listener));
            }
            finally
            {
                listener.Stop();
                bus.Stop();
            }
        }

        [Fact]
        public void CommandTopicReachesTheMODTCPAddress()
        {
            var modtcp = new RecordingPackage();
            // The recorder is added before StartProcessor, so the bus already has the MODTCP
            // address when the command arrives.
            bus.Add(MODTCPAddress.Identifier, modtcp);
            StartProcessor();
            try
            {
                var client = new MqttClient("127.0.0.1");
                client.Connect(Guid.NewGuid().ToString(), null, null, true, 60);
                // The topic is the root, then serial 17, then the command name. The test expects
                // the payload text 600 to become a TestInterval carrying that serial and interval.
                client.Publish(root + "17/TestInterval", Encoding.UTF8.GetBytes("600"));
                client.Disconnect();

                Assert.True(modtcp.WaitFor<object>(p => p.Length > 0));
                TestInterval command = Assert.IsType<TestInterval>(Assert.Single(modtcp.All<object>()));
                Assert.Equal(17, command.MachineSerialNumber);
                Assert.Equal(600u, command.Interval);
            }
            finally
            {
                bus.Stop();
            }
        }
    }
}
