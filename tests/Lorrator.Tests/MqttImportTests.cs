/*
 * Exercises the MQTT import processor against a broker on the loopback interface. Results
 * published as JSON under a topic root become DatabaseNewResults, which are routed to a
 * RecordingPackage at the database address, while events land in an EventCollector. Payloads are
 * sent by running a command-line publisher in a child process. xUnit makes a new instance for each
 * test, so the Guid in root gives every test its own topic tree, along with a new bus, recorder
 * and collector. One test puts a plain TCP listener in the broker's place to see how a secure
 * connection opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxbeRio.MessageBusIF;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.MessageBus;
using Lorrator.Library.MQTT;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Lorrator.StatusLibrary.DataEntities;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// The MQTT import processor (017) against the broker on 127.0.0.1:1883.
    /// </summary>
    public class MqttImportTests
    {
        /// <summary>
        /// One result for serial 4711. The count4 to count70 fields are expected in Count in that
        /// order, giving 1 to 8, and TestInterval goes onto the batch. TestDateTime has no offset
        /// here.
        /// </summary>
        private const string Json = "{\"SerialNumber\":4711,\"TestDateTime\":\"2024-05-01T12:00:00\",\"TestNumber\":5,\"TestReference\":\"REF\",\"RH\":40.5,\"Temperature\":22.25,"
            + "\"count4\":1,\"count6\":2,\"count14\":3,\"count21\":4,\"count25\":5,\"count38\":6,\"count50\":7,\"count70\":8,\"TestInterval\":600,\"TestDuration\":120}";

        private readonly string root = "lorrator-test/" + Guid.NewGuid().ToString("N") + "/";
        private readonly MessageContextSwitch bus = new MessageContextSwitch(new MessageBusRouter());
        private readonly EventCollector events = new EventCollector();
        private readonly RecordingPackage database = new RecordingPackage();

        private void StartProcessor()
        {
            // Packages are registered before Start. Waiting for the connection event means no test
            // publishes before the processor has connected to the broker.
            var info = new MQTTConnectionInformation { Broker = "127.0.0.1", Port = 1883, Root = root };
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(DatabaseAddress.Identifier, database);
            bus.Add(MQTTImportAddress.Identifier, new MQTTImportMessageBusSolder(new MQTTImportConfiguration { ConnectionInformation = info }));
            bus.Start();
            Assert.True(events.WaitFor("MQTT Import connection established"), "connected");
        }

        /// <summary>
        /// Publishes with mosquitto_pub under the test's root; a null payload clears the retained
        /// message.
        /// </summary>
        private void Publish(string payload, bool retain = false)
        {
            // The topic is the root plus the serial 4711. -s sends standard input as the message.
            // -n sends a null message, and with -r that clears the retained one. WaitForExit makes
            // each publish finish before the next step.
            string arguments = "-h 127.0.0.1 -t " + root + "4711" + (payload == null ? " -n" : " -s") + (retain ? " -r" : "");
            using (var process = Process.Start(new ProcessStartInfo("mosquitto_pub", arguments) { UseShellExecute = false, RedirectStandardInput = true }))
            {
                process.StandardInput.Write(payload ?? "");
                process.StandardInput.Close();
                process.WaitForExit();
            }
        }

        [Fact]
        public void JsonResultIsRoutedToTheDatabaseAndAMalformedOneReported()
        {
            StartProcessor();
            try
            {
                // The malformed payload goes out first. The test expects it to raise an event and
                // add no batch, so the single batch asserted below can only come from the valid
                // JSON.
                Publish("not json");
                Publish(Json);
                database.WaitFor<DatabaseNewResults>(r => r.Length >= 1);

                Assert.True(events.WaitFor("MQTT Import could not read"), "malformed payload reported");
                var batch = Assert.Single(database.All<DatabaseNewResults>());
                Assert.True(batch.AllResults);
                Assert.Equal(4711u, batch.SerialNumber);
                Assert.Equal(DeviceID.ConnectionType.MQTT, batch.Connection);
                Assert.Equal(600, batch.TestInterval);
                var result = Assert.Single(batch.Results);
                Assert.Equal("REF", result.Reference);
                // With no offset in TestDateTime, midday is expected back as midday UTC.
                Assert.Equal(TimestampHelper.Convert(new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc)), result.TimeStamp);
                Assert.Equal(5, result.LogInfo.TestNumber);
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, result.LogInfo.Count);
                Assert.Equal(40.5, result.LogInfo.RHValue);
                Assert.Equal(22.25, result.LogInfo.TemperatureValue);
            }
            finally
            {
                bus.Stop();
            }
        }

        /// <summary>
        /// The host runs in UTC, so the test runs under another zone and restores it after.
        /// </summary>
        [Fact]
        public void OffsetTestTimeIsStoredAsUtcAwayFromUtc()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            // ClearCachedData makes TimeZoneInfo.Local be read again, so the zone change takes
            // effect in this process. It is called again after TZ is restored.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
            try
            {
                StartProcessor();
                // Worked example: 12:00 at +02:00 must be stored as 10:00 UTC, whatever the local
                // zone is.
                Publish(Json.Replace("2024-05-01T12:00:00", "2024-05-01T12:00:00+02:00"));
                Assert.True(database.WaitFor<DatabaseNewResults>(r => r.Length >= 1));
                var result = Assert.Single(database.All<DatabaseNewResults>()[0].Results);
                Assert.Equal(TimestampHelper.Convert(new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc)), result.TimeStamp);
            }
            finally
            {
                bus.Stop();
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void SecureImportWithoutCertificateFilesStartsWithTls()
        {
            // A listener in the broker's place reads the first byte the processor sends.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            // Secure is set while no certificate files are given.
            var info = new MQTTConnectionInformation { Broker = "127.0.0.1", Port = (uint)((IPEndPoint)listener.LocalEndpoint).Port, Root = root, Secure = true };
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(MQTTImportAddress.Identifier, new MQTTImportMessageBusSolder(new MQTTImportConfiguration { ConnectionInformation = info }));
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
        public void RetainedResultIsRoutedOnce()
        {
            // The retained message is on the broker before the processor subscribes, so the
            // processor receives it as a retained copy when it subscribes.
            Publish(Json, true);
            try
            {
                StartProcessor();
                database.WaitFor<DatabaseNewResults>(r => r.Length >= 1);
                // The extra second gives any repeated delivery of the same retained message time
                // to show up as a second batch before the count is checked.
                Thread.Sleep(1000);
                Assert.Single(database.All<DatabaseNewResults>());
            }
            finally
            {
                bus.Stop();
                // Publishing a retained null message after Stop removes the retained result from
                // the broker.
                Publish(null, true);
            }
        }
    }
}
