/*
 * Exercises the status window's comms threads and shared data model without its view, creating the
 * model through DataModelLocator and reading the device dictionary it keeps privately. The MQTT
 * tests write a configuration file beside the assembly for CreateInstance to read and delete it
 * right afterwards. With that file in place, they feed CSV and JSON results through an MQTT broker
 * expected on the loopback address. They also check that a secure link opens with a TLS handshake,
 * and that the window falls back to discovery when credentials cannot be written. The status-link
 * tests start local status servers and hand them to the comms thread as discovery results. They
 * cover reconnecting to a new server and an old link's close that is read only after the switch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using ALRITRA.Library.Helpers;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.Library.MQTT;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAStatus.DataModel;
using Lorrator.LPAStatus.MQTTCommsProcessor;
using Lorrator.LPAStatus.StatusCommsProcessor;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Lorrator.Library.MessageBus;
using Lorrator.StatusLibrary;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusProcessor.MessageBusIF;
using uPLibrary.Networking.M2Mqtt;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// The status window's (001) comms and data model, without its WPF view: the devices it
    /// would show are those its data model holds.
    /// </summary>
    public class StatusWindowTests
    {
        /// <summary>
        /// Waits until the data model holds the device with this ID (or address) and the
        /// condition holds for it; null if it never does.
        /// </summary>
        private static DeviceInformation WaitForDevice(string key, Func<DeviceInformation, bool> condition = null, Action each = null)
        {
            // The private allDevices field is read from whatever model DataModelLocator holds at
            // each poll, so a model created by a later CreateInstance is seen.
            FieldInfo field = typeof(ServiceStatusDataModel).GetField("allDevices", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < 100; i++)
            {
                // The action runs before each sleep, at most 100 times over about 10 s, letting
                // callers resend input until the device appears.
                each?.Invoke();
                Thread.Sleep(100);
                try
                {
                    // The comms thread fills this dictionary concurrently. An
                    // InvalidOperationException during the read is swallowed below, and the poll
                    // is simply retried.
                    var devices = (Dictionary<string, DeviceInformation>)field.GetValue(DataModelLocator.ServiceStatusDataModel);
                    if (devices.TryGetValue(key, out DeviceInformation device) && (condition == null || condition(device)))
                    {
                        return device;
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            return null;
        }

        [Fact]
        public void MqttCsvAndJsonResultsBecomeDevices()
        {
            // A unique topic root keeps runs sharing one broker from seeing each other's messages.
            string root = "lorrator-test/" + Guid.NewGuid().ToString("N") + "/";
            string configuration = Path.Combine(Path.GetDirectoryName(typeof(DataModelLocator).Assembly.Location), "MQTTStatusClientConfiguration.xml");
            XmlHelper.Write(configuration, new MQTTStatusClientConfiguration { ConnectionInformation = new MQTTConnectionInformation { Broker = "127.0.0.1", Port = 1883, Root = root } });
            try
            {
                // CreateInstance reads the configuration file just written. The file is deleted in
                // finally, even if creation throws, so it does not linger for other tests.
                DataModelLocator.CreateInstance();
            }
            finally
            {
                File.Delete(configuration);
            }
            MQTTCommsThread thread = DataModelLocator.MQTTStatusDataModel.MQTTCommsThread;
            var publisher = new MqttClient("127.0.0.1");
            // Random client ID, clean session, 60 s keep-alive.
            publisher.Connect(Guid.NewGuid().ToString(), null, null, true, 60);
            thread.Start();
            try
            {
                // Published until the window has subscribed: CSV as 006 publishes it by default.
                byte[] csv = Encoding.ASCII.GetBytes("42,2024-05-01T12:00:00Z,1,2,3,4,5,6,7,8,RF:REF,RH:45.5,TP:21.25,CA:N,WA:L,TA:H,BA:?");
                // Messages published before the window subscribes are lost, hence the resend on
                // every poll. The device is expected under the topic's last level rather than
                // under the number that opens the payload.
                DeviceInformation device = WaitForDevice("000017", each: () => publisher.Publish(root + "000017", csv));
                Assert.NotNull(device);
                // The asserted values are the ones this CSV line carries: eight counts, the RH and
                // temperature readings, and three alarm levels.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, device.FullInfo.Counts);
                Assert.Equal(45.5, device.FullInfo.RH);
                Assert.Equal(21.25, device.FullInfo.Temperature);
                Assert.Equal(HardwareAlarm.AlarmType.Normal, device.FullInfo.ContaminationAlarm);
                Assert.Equal(HardwareAlarm.AlarmType.Warning, device.FullInfo.WatertAlarm);
                Assert.Equal(HardwareAlarm.AlarmType.Error, device.FullInfo.TemperatureAlarm);

                // JSON as an importing device publishes it: the serial number names the device.
                byte[] json = Encoding.ASCII.GetBytes("{\"SerialNumber\":23,\"TestDateTime\":\"2024-05-01T12:00:00Z\",\"TestNumber\":5,\"RH\":40.5,\"count4\":9,\"count6\":8,\"count14\":7,\"count21\":6,\"count25\":5,\"count38\":4,\"count50\":3,\"count70\":2}");
                // Published on the root's lpa topic: the serial number supplies the key, and the
                // device's address becomes the full topic.
                device = WaitForDevice("23", each: () => publisher.Publish(root + "lpa", json));
                Assert.NotNull(device);
                Assert.Equal(root + "lpa", device.FullInfo.Address);
                // The counts follow the eight countN fields in the order of their numeric
                // suffixes, from 4 up to 70.
                Assert.Equal(new[] { 9, 8, 7, 6, 5, 4, 3, 2 }, device.FullInfo.Counts);
                Assert.Equal(40.5, device.FullInfo.RH);
            }
            finally
            {
                publisher.Disconnect();
                thread.Stop();
            }
        }

        [Fact]
        public void SecureMqttLinkWithoutCertificateFilesStartsWithTls()
        {
            // A listener in the broker's place reads the first byte the window sends.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS pick a free port. The thread is pointed at that port with Secure
            // set and no certificate files configured.
            var thread = new MQTTCommsThread(new MQTTStatusClientConfiguration { ConnectionInformation = new MQTTConnectionInformation { Broker = "127.0.0.1", Port = (uint)((IPEndPoint)listener.LocalEndpoint).Port, Secure = true } });
            thread.Start();
            try
            {
                // 0x16 opens a TLS handshake; 0x10 would be an MQTT CONNECT in clear text.
                Assert.Equal(0x16, TestPorts.FirstByteSent(listener));
            }
            finally
            {
                listener.Stop();
                thread.Stop();
            }
        }

        [Fact]
        public void FailedWriteOfEncryptedCredentialsLeavesTheBrokerUnused()
        {
            string folder = Path.GetDirectoryName(typeof(DataModelLocator).Assembly.Location);
            string configuration = Path.Combine(folder, "MQTTStatusClientConfiguration.xml");
            // The file to write the encrypted credentials to is in a folder that does not exist.
            XmlHelper.Write(configuration, new MQTTStatusClientConfiguration { ConnectionInformation = new MQTTConnectionInformation { Broker = "127.0.0.1", Port = 1883, User = "user", Password = "secret", EncryptFilename = Path.Combine(folder, "missing", "MQTTStatusClientConfiguration.xml") } });
            try
            {
                // CreateInstance has to complete despite the failed write; an exception here fails
                // the test before the check below.
                DataModelLocator.CreateInstance();
            }
            finally
            {
                File.Delete(configuration);
            }
            // As with a file that cannot be read, the window finds the server by discovery.
            Assert.NotNull(DataModelLocator.ServiceStatusDataModel.StatusCommsThread);
        }

        private static MessageContextSwitch StartStatusServer(int port)
        {
            var events = new EventCollector();
            var bus = new MessageContextSwitch(new MessageBusRouter());
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(StatusAddress.Identifier, new StatusMessageBusSolder(new StatusConfiguration { Port = (ushort)port }));
            bus.Start();
            // Waits for the server's event naming this port before the caller routes any device to
            // it.
            Assert.True(events.WaitFor("Status configuration port " + port));
            return bus;
        }

        [Fact]
        public void StatusServerDevicesReachTheDataModelAgainAfterReconnecting()
        {
            // A GUID-based ID keeps this device apart from any other device the shared data model
            // may already hold.
            string id = "status-window-" + Guid.NewGuid().ToString("N");
            int port = TestPorts.Free();
            MessageContextSwitch server = StartStatusServer(port);
            // Routed before the window connects, so the server already holds the device and has to
            // send it when the window joins.
            server.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceAddress { Identifier = id, Address = "127.0.0.1", HardwareAddress = "00:11:22:33:44:55", TestDuration = 60 } });

            DataModelLocator.CreateInstance();
            StatusCommsThread thread = DataModelLocator.ServiceStatusDataModel.StatusCommsThread;
            thread.Start();
            try
            {
                // Discovery (018) hands the server it found to the status link.
                ((IStatusTalker)thread).DiscoveredServer(new NetworkDiscoveryResponseMessage { Server = "test", ServerAddress = "127.0.0.1", StatusPort = (ushort)port });
                // Here the lookup is by ID, and the address check shows that the server's address
                // was carried along with the device.
                DeviceInformation first = WaitForDevice(id);
                Assert.NotNull(first);
                Assert.Equal("127.0.0.1", first.FullInfo.Address);

                // The server stops and comes back on a new port; the view empties its list on
                // connecting, so the data model must take the re-sent device as new.
                server.Stop();
                // As in the window, discovery answers again only after the link was lost.
                FieldInfo client = typeof(StatusCommsThread).GetField("statusClient", BindingFlags.Instance | BindingFlags.NonPublic);
                // Polls up to 100 times at 50 ms, about 5 s, until the status client's socket is
                // null, which is taken as the window having noticed the lost link.
                for (int i = 0; i < 100 && ((ALRITRA.Library.Sockets.Connection.TcpClientSocket)client.GetValue(thread)).Socket != null; i++)
                {
                    Thread.Sleep(50);
                }
                port = TestPorts.Free();
                server = StartStatusServer(port);
                ((IStatusTalker)thread).DiscoveredServer(new NetworkDiscoveryResponseMessage { Server = "test", ServerAddress = "127.0.0.1", StatusPort = (ushort)port });
                // Reference inequality: the data model must hold a new DeviceInformation object,
                // not the one from the first connection.
                Assert.NotNull(WaitForDevice(id, d => d != first));
            }
            finally
            {
                thread.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void CloseOfTheOldLinkQueuedBehindANewServerKeepsTheNewLink()
        {
            string id = "status-window-" + Guid.NewGuid().ToString("N");
            int port = TestPorts.Free();
            MessageContextSwitch server = StartStatusServer(port);
            server.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceAddress { Identifier = id, Address = "127.0.0.1", HardwareAddress = "00:11:22:33:44:55", TestDuration = 60 } });

            DataModelLocator.CreateInstance();
            StatusCommsThread thread = DataModelLocator.ServiceStatusDataModel.StatusCommsThread;
            thread.Start();
            MessageContextSwitch next = null;
            try
            {
                ((IStatusTalker)thread).DiscoveredServer(new NetworkDiscoveryResponseMessage { Server = "test", ServerAddress = "127.0.0.1", StatusPort = (ushort)port });
                DeviceInformation first = WaitForDevice(id);
                Assert.NotNull(first);

                int nextPort = TestPorts.Free();
                next = StartStatusServer(nextPort);
                // Both servers hold the same device, so only a new DeviceInformation object can
                // show that the new link delivered data.
                next.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceAddress { Identifier = id, Address = "127.0.0.1", HardwareAddress = "00:11:22:33:44:55", TestDuration = 60 } });

                // While the status thread is busy, the old link closes and discovery hands over
                // the new server, so the thread connects before it reads the old link's close.
                var messageThread = (MessageThread)typeof(StatusCommsThread).GetField("thread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(thread);
                var socketQueue = (ThreadQueue<SocketMessage>)typeof(StatusCommsThread).GetField("socketQueue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(thread);
                messageThread.Invoke(new Action(() =>
                {
                    server.Stop();
                    // Waits up to 5 s for the old link's close to land in the socket queue. It
                    // stays unread there because this lambda occupies the status thread.
                    for (int i = 0; i < 100 && socketQueue.Count == 0; i++)
                    {
                        Thread.Sleep(50);
                    }
                    ((IStatusTalker)thread).DiscoveredServer(new NetworkDiscoveryResponseMessage { Server = "test", ServerAddress = "127.0.0.1", StatusPort = (ushort)nextPort });
                }));
                // A fresh device object arrives only if the late close did not tear down the link
                // to the new server.
                Assert.NotNull(WaitForDevice(id, d => d != first));
            }
            finally
            {
                // The old server was already stopped inside the lambda. next stays null if
                // starting the second server failed before it was assigned, hence the
                // null-conditional stop.
                thread.Stop();
                server.Stop();
                next?.Stop();
            }
        }
    }
}
