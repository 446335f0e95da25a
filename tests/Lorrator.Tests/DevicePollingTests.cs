/*
 * Drives the MODTCP message-bus package against a StandIn device over each link type and checks
 * what reaches two recording packages. Poll clears the controller's static instance field by
 * reflection, then puts an EventCollector, a RecordingPackage and a new MODTCPMessageBusSolder on
 * a fresh MessageContextSwitch. It starts the StandIn before the bus and routes
 * MODBusDatabaseAvailable to the MODTCP address before handing both recorders to the test's check
 * delegate. LoggedResultsArrive is the shared check for the four link tests; the remaining tests
 * pass their own checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DeviceStandIn;
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Hardware;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.MessageBus;
using Lorrator.MODTCP.MODTCPProcessor.MessageBusIF;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// Device polling (016) on a bus as 015 joins it, against the device stand-in (unit 204 on
    /// 127.0.0.1:502 and :10001, MODBUS TCP, RTU or simulator, or a socat pty pair). The controller is one per process, so each
    /// test starts it afresh as a new program would.
    /// </summary>
    public class DevicePollingTests
    {
        /// <summary>
        /// Only the connection is filled in, always on loopback; deviceID defaults to 204, and
        /// ReplyTimeoutReconnects passes 7 so that no reply comes back.
        /// </summary>
        private static NetworkDeviceInfo Device(DeviceProtocol.ProtocolType protocol, uint deviceID = 204)
        {
            return new NetworkDeviceInfo { Connection = new ConnectionInfo { Address = "127.0.0.1", Protocol = protocol, DeviceID = deviceID } };
        }

        /// <summary>
        /// Runs 016 with the configuration, started startAfter ms after the stand-in, until check
        /// returns, with the events at the event address and what 016 sends to the database address.
        /// </summary>
        private static void Poll(StandIn standIn, MODTCPConfiguration configuration, Action<EventCollector, RecordingPackage> check, int startAfter = 0)
        {
            // Sets the controller's private static field named instance to null so the
            // MODTCPMessageBusSolder built below gets a new controller instead of the one left by
            // an earlier test. This depends on the field's name and on tests running one at a
            // time, as the assembly attribute sets.
            typeof(MODTCPMessageBusSolder).Assembly.GetType("Lorrator.MODTCP.MODTCPProcessor.Control.MODTCPController")
                .GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var events = new EventCollector();
            var database = new RecordingPackage();
            // Each package is registered under its address identifier, so anything the MODTCP
            // package sends to the event or database address lands in the two recorders where the
            // check can read it back.
            var bus = new MessageContextSwitch(new MessageBusRouter(), "DevicePollingTests");
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(DatabaseAddress.Identifier, database);
            bus.Add(MODTCPAddress.Identifier, new MODTCPMessageBusSolder(configuration));
            // The StandIn starts before the bus so it is already answering when the controller
            // connects; startAfter holds the bus back further, which
            // AlreadyDownloadedResultsAreNotSentTwice uses to connect at a chosen point in the
            // device's test cycle.
            standIn.Start();
            Thread.Sleep(startAfter);
            bus.Start();
            try
            {
                // Routed before check runs, so every check starts waiting only after the MODTCP
                // package has been told the database is available.
                bus.RouteMessage(new GenericMessage { Destination = new MODTCPAddress(), Payload = new MODBusDatabaseAvailable() });
                check(events, database);
            }
            finally
            {
                // Runs even when check throws, so a failed assertion does not leave the bus or the
                // StandIn running into the next test.
                bus.Stop();
                standIn.Stop();
            }
        }

        /// <summary>
        /// The full download after connecting brings the stand-in's logged tests, newest first.
        /// </summary>
        private static void LoggedResultsArrive(StandIn standIn, MODTCPConfiguration configuration)
        {
            // The recorder's WaitFor result is asserted with the event texts joined as the failure
            // message, so a timeout shows what the controller reported. The first
            // DatabaseNewResults recorded must be the full download (AllResults) for serial 12345,
            // carrying test numbers 3, 2, 1 in that order.
            Poll(standIn, configuration, (events, database) =>
            {
                Assert.True(database.WaitFor<DatabaseNewResults>(r => r.Length > 0), string.Join("\n", events.Texts));
                DatabaseNewResults download = database.All<DatabaseNewResults>()[0];
                Assert.True(download.AllResults);
                Assert.Equal(12345u, download.SerialNumber);
                Assert.Equal(new[] { 3, 2, 1 }, download.Results.Select(r => r.LogInfo.TestNumber));
            });
        }

        [Fact]
        public void ModbusTcpLinkDeliversTheLoggedResults()
        {
            // RtuPort and DiscoveryPort are set to 0 while ModbusPort keeps its StandIn default,
            // matching the MODBus protocol entry in the device list.
            LoggedResultsArrive(new StandIn { RtuPort = 0, DiscoveryPort = 0 },
                new MODTCPConfiguration { DeviceList = new List<NetworkDeviceInfo> { Device(DeviceProtocol.ProtocolType.MODBus) } });
        }

        [Fact]
        public void RtuOverTcpLinkDeliversTheLoggedResults()
        {
            // The RTU and simulator links set RTUReadTimeout to 1000; ReplyTimeoutReconnects
            // lowers it to 300 so that unanswered reads end quickly.
            LoggedResultsArrive(new StandIn { ModbusPort = 0, DiscoveryPort = 0 },
                new MODTCPConfiguration { RTUReadTimeout = 1000, DeviceList = new List<NetworkDeviceInfo> { Device(DeviceProtocol.ProtocolType.RTU) } });
        }

        [Fact]
        public void SimulatorLinkDeliversTheLoggedResults()
        {
            // SimulatorPort is given explicitly as 10001 and the device entry uses the Simulator
            // protocol on the same loopback address.
            LoggedResultsArrive(new StandIn { ModbusPort = 0, RtuPort = 0, SimulatorPort = 10001, DiscoveryPort = 0 },
                new MODTCPConfiguration { RTUReadTimeout = 1000, DeviceList = new List<NetworkDeviceInfo> { Device(DeviceProtocol.ProtocolType.Simulator) } });
        }

        /// <summary>
        /// Needs stubs/DeviceStandIn/ptylines.c preloaded (LD_PRELOAD) for Mono's SerialPort to
        /// open a pty.
        /// </summary>
        [Fact]
        public void SerialLinkDeliversTheLoggedResults()
        {
            // socat joins two pseudo-terminals and links them to these paths; the controller opens
            // the first and the StandIn the second, so bytes written on one come out of the other.
            // Old links are deleted first so the wait loop below only sees links socat has made.
            string[] links = { "/dev/ttyS51011", "/dev/ttyS51012" };
            Array.ForEach(links, File.Delete);
            Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=/dev/ttyS51011 pty,raw,echo=0,link=/dev/ttyS51012") { UseShellExecute = false });
            try
            {
                // Checks up to 50 times at 50 ms, about 2.5 s, for both links to exist; the loop
                // ends without failing either way.
                for (int i = 0; i < 50 && !links.All(File.Exists); i++)
                {
                    Thread.Sleep(50);
                }
                // No DeviceList here: the controller finds the device through SerialDevices, which
                // names only the port.
                LoggedResultsArrive(new StandIn { ModbusPort = 0, RtuPort = 0, DiscoveryPort = 0, SerialPort = "/dev/ttyS51012" },
                    new MODTCPConfiguration
                    {
                        RTUReadTimeout = 1000,
                        SerialPortDevicesConfiguration = new SerialPortDevicesConfiguration { SerialDevices = new List<SerialDevice> { new SerialDevice { Port = "/dev/ttyS51011" } } }
                    });
            }
            finally
            {
                // WaitForExit makes sure socat has ended before the links it made are deleted.
                socat.Kill();
                socat.WaitForExit();
                Array.ForEach(links, File.Delete);
            }
        }

        [Fact]
        public void FirmwareBelow3016GoesToTheInvalidState()
        {
            var standIn = new StandIn { RtuPort = 0, DiscoveryPort = 0 };
            // 3015 is one below the 3016 that the test name gives as the lowest accepted firmware.
            standIn.Device.Firmware = 3015;
            Poll(standIn, new MODTCPConfiguration { DeviceList = new List<NetworkDeviceInfo> { Device(DeviceProtocol.ProtocolType.MODBus) } }, (events, database) =>
            {
                Assert.True(events.WaitFor("Invalid software version on device 127.0.0.1"));
                // After the invalid-version event, half a second more gives any download that
                // would follow time to be recorded before asserting that none arrived.
                Thread.Sleep(500);
                Assert.Empty(database.All<DatabaseNewResults>());
            });
        }

        /// <summary>
        /// Unit 7 gets no answer from the stand-in (unit 204), so each read times out.
        /// </summary>
        [Fact]
        public void ReplyTimeoutReconnects()
        {
            Poll(new StandIn { ModbusPort = 0, DiscoveryPort = 0 },
                new MODTCPConfiguration { RTUReadTimeout = 300, DeviceList = new List<NetworkDeviceInfo> { Device(DeviceProtocol.ProtocolType.RTU, 7) } },
                (events, database) =>
                {
                    // Stops as soon as two connections are seen or 5 s pass; with a 300 ms read
                    // timeout that leaves room for the first read to time out and a reconnect to
                    // follow. Asserting exactly two afterwards also fails if a third connection
                    // slipped in.
                    DateTime end = DateTime.UtcNow.AddSeconds(5);
                    while (events.Texts.Count(t => t == "Connected to 127.0.0.1/7 (RTU)") < 2 && DateTime.UtcNow < end)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.Equal(2, events.Texts.Count(t => t == "Connected to 127.0.0.1/7 (RTU)"));
                });
        }

        /// <summary>
        /// Connecting while the device still shows its last (logged) result, test 4 (1 s after
        /// power-up): that result comes with the download only, and test 5 comes once, with its
        /// own time stamp.
        /// </summary>
        [Fact]
        public void AlreadyDownloadedResultsAreNotSentTwice()
        {
            // Duration and Interval shorten the StandIn's test cycle so test 5 is reached within
            // the 8000 ms wait below; startAfter of 1300 makes the bus connect while test 4 is
            // still showing.
            var standIn = new StandIn { RtuPort = 0, DiscoveryPort = 0 };
            standIn.Device.Duration = 1;
            standIn.Device.Interval = 3;
            Poll(standIn, new MODTCPConfiguration { DeviceList = new List<NetworkDeviceInfo> { Device(DeviceProtocol.ProtocolType.MODBus) } }, (events, database) =>
            {
                // Re-reads the recorder on every call, so each of the calls below sees whatever
                // has arrived by then.
                Func<LogInfoUpload[]> results = () => database.All<DatabaseNewResults>().SelectMany(r => r.Results).ToArray();
                // Waits up to 8000 ms until any recorded batch holds test 5, then 1.5 s more so a
                // repeat of test 4 or 5 would have time to be recorded.
                Assert.True(database.WaitFor<DatabaseNewResults>(r => r.SelectMany(n => n.Results).Any(n => n.LogInfo.TestNumber == 5), 8000), string.Join("\n", events.Texts));
                Thread.Sleep(1500);
                // Test numbers and time stamps must each be unique across all batches: a result
                // sent both in the download and on its own would repeat both.
                Assert.Equal(results().Length, results().Select(r => r.LogInfo.TestNumber).Distinct().Count());
                Assert.Equal(results().Length, results().Select(r => r.TimeStamp).Distinct().Count());
            }, 1300);
        }
    }
}
