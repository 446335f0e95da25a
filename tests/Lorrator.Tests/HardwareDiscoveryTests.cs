/*
 * Runs the hardware discovery package on a fresh bus with a recorder at the MODTCP address and
 * checks which UDP replies lead to a connection request or a "discovered device" event. Discover
 * clears the controller's static Instance property by reflection, names only the "lo" NIC, starts
 * the bus and stops it in finally after the check. One test answers with a StandIn; the others
 * send hand-built replies to port 28672 once discovery reports its UDP connection, using Reply to
 * vary the length, the magic byte and the last MAC byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DeviceStandIn;
using Lorrator.HardwareDiscoveryProcessor.MessageBusIF;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.MessageBus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// Hardware discovery (013) on a bus as 015 joins it, on the NIC `lo` (UDP 28672, broadcasts to
    /// 127.255.255.255). The controller is one per process, so each test starts it afresh.
    /// </summary>
    public class HardwareDiscoveryTests
    {
        private static void Discover(Action<EventCollector, RecordingPackage> check)
        {
            // Clearing Instance makes the solder built below create a new controller instead of
            // reusing one from an earlier test.
            typeof(HardwareDiscoveryMessageBusSolder).Assembly.GetType("Lorrator.HardwareDiscoveryProcessor.Controller.HardwareDiscoveryController")
                .GetProperty("Instance").SetValue(null, null);
            var events = new EventCollector();
            // The recorder sits at the MODTCP address so the connection requests discovery sends
            // there can be read back.
            var modtcp = new RecordingPackage();
            var bus = new MessageContextSwitch(new MessageBusRouter(), "HardwareDiscoveryTests");
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(MODTCPAddress.Identifier, modtcp);
            bus.Add(HardwareDiscoveryAddress.Identifier, new HardwareDiscoveryMessageBusSolder(new HardwareDiscoveryConfiguration { NICs = new List<string> { "lo" } }));
            bus.Start();
            try
            {
                check(events, modtcp);
            }
            finally
            {
                bus.Stop();
            }
        }

        [Fact]
        public void DiscoveryFindsTheStandInAndAsksForItsConnection()
        {
            // The Mac set here is what the connection request is matched by below.
            var standIn = new StandIn { ModbusPort = 0, RtuPort = 0, Mac = "02:00:00:00:CC:07" };
            standIn.Start();
            try
            {
                Discover((events, modtcp) =>
                {
                    Assert.True(modtcp.WaitFor<MODBusConnectRequest>(r => r.Any(c => c.HardwareAddress == "02:00:00:00:CC:07")), string.Join("\n", events.Texts));
                    // Single also fails if more than one request came for this MAC.
                    MODBusConnectRequest request = modtcp.All<MODBusConnectRequest>().Single(c => c.HardwareAddress == "02:00:00:00:CC:07");
                    // The request must carry the StandIn's loopback address, unit 204 and the RTU
                    // protocol.
                    Assert.Equal("127.0.0.1", request.Address);
                    Assert.Equal(204u, request.DeviceID);
                    Assert.Equal(DeviceProtocol.ProtocolType.RTU, request.Protocol);
                });
            }
            finally
            {
                standIn.Stop();
            }
        }

        /// <summary>
        /// Replies of 29 bytes, or whose first four bytes are not 00 00 00 F7, are not devices.
        /// </summary>
        [Fact]
        public void RepliesOfWrongLengthOrMagicAreIgnored()
        {
            Discover((events, modtcp) =>
            {
                // Replies are sent only after this event so they do not go out before discovery
                // reports its UDP connection.
                Assert.True(events.WaitFor("Connection for UDP discovery: Connected"));
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // Only the third reply, 30 bytes with byte 2 zero, is well formed: the first
                    // is one byte short and the second has byte 2 set. Waiting for A3, sent last,
                    // gives the earlier two time to be handled before checking that no event names
                    // A1 or A2.
                    foreach (byte[] reply in new[] { Reply(29, 0, 0xA1), Reply(30, 1, 0xA2), Reply(30, 0, 0xA3) })
                    {
                        udp.Send(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, 28672));
                    }
                }
                Assert.True(events.WaitFor("discovered device : 02:00:00:00:00:A3/127.0.0.1/204"));
                Assert.DoesNotContain(events.Texts, t => t != null && (t.Contains("00:A1") || t.Contains("00:A2")));
            });
        }

        /// <summary>
        /// A device listed in NetworkDevices.xml with its hardware address and device ID is known:
        /// its reply is not reported as a new device.
        /// </summary>
        [Fact]
        public void ListedDeviceIsNotDiscoveredAgain()
        {
            // NetworkDevices.xml is written next to the discovery assembly and deleted in finally
            // so later tests see no listed devices.
            string file = Path.Combine(Path.GetDirectoryName(typeof(HardwareDiscoveryMessageBusSolder).Assembly.Location), "NetworkDevices.xml");
            File.WriteAllText(file, "<IPAddresses><IPAddressList><IPAddressInfo><Hardware><Address>127.0.0.1</Address><HardwareAddress>02:00:00:00:00:B1</HardwareAddress>"
                + "<DeviceID>204</DeviceID><Protocol>RTU</Protocol></Hardware></IPAddressInfo></IPAddressList></IPAddresses>");
            try
            {
                Discover((events, modtcp) =>
                {
                    Assert.True(events.WaitFor("Connection for UDP discovery: Connected"));
                    using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    {
                        // B1's MAC is the listed one and B2's is not; the event for B2, sent
                        // second, shows both replies were handled before checking that no event
                        // names B1.
                        foreach (byte[] reply in new[] { Reply(30, 0, 0xB1), Reply(30, 0, 0xB2) })
                        {
                            udp.Send(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, 28672));
                        }
                    }
                    Assert.True(events.WaitFor("discovered device : 02:00:00:00:00:B2/127.0.0.1/204"));
                    // The trailing slash matches a MAC ending in B1 followed by the address, as in
                    // the discovered-device text.
                    Assert.DoesNotContain(events.Texts, t => t != null && t.Contains("00:B1/"));
                });
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A reply of the given length, 00 00 00 F7 with byte 2 set to wrongMagic, type "YM" and
        /// MAC 02:00:00:00:00:last.
        /// </summary>
        private static byte[] Reply(int length, byte wrongMagic, byte last)
        {
            // Bytes not set stay zero, so bytes 0 and 1 are 00, byte 2 is wrongMagic and byte 3 is
            // F7. The MAC's first byte 02 is at 24 and its last at length - 1, so in a 30-byte
            // reply the MAC fills bytes 24 to 29; a 29-byte reply puts last at byte 28.
            var reply = new byte[length];
            reply[2] = wrongMagic;
            reply[3] = 0xF7;
            reply[8] = (byte)'Y';
            reply[9] = (byte)'M';
            reply[24] = 0x02;
            reply[length - 1] = last;
            return reply;
        }
    }
}
