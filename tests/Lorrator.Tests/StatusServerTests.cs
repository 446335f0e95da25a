/*
 * Runs the status server on a private message bus and talks to it over loopback through
 * TestClient, framed by the status protocol handler. Each test routes payloads addressed to the
 * status server into the bus, then reads what the server pushes to connected clients, skipping
 * unrelated objects. The tests check that device state and results reach a connected client and
 * that a client connecting later gets the stored state. They also check that a disconnect reported
 * by address alone is matched to its device, and that a closed client is removed from the server's
 * private connection list, which is read by reflection. Each test picks a port free at that moment
 * and stops the bus in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.MessageBus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.MessageBus;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusLibrary.Protocols;
using Lorrator.StatusProcessor.MessageBusIF;
using Xunit;

namespace Lorrator.Tests
{
    public class StatusServerTests
    {
        /// <summary>
        /// The next received object of type T that matches, skipping others; null when none comes.
        /// </summary>
        private static T Next<T>(TestClient client, Func<T, bool> match) where T : class
        {
            // Each client.Next call waits up to its default 5 s, so a missing object fails only
            // after a 5 s gap with nothing received. Skipped objects are consumed and cannot be
            // read again by a later call.
            for (object received = client.Next(); received != null; received = client.Next())
            {
                if (received is T && match((T)received))
                {
                    return (T)received;
                }
            }
            return null;
        }

        private static MessageContextSwitch Start(int port, StatusMessageBusSolder solder)
        {
            var events = new EventCollector();
            var bus = new MessageContextSwitch(new MessageBusRouter());
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(StatusAddress.Identifier, solder);
            bus.Start();
            // Waits for the server's listening event naming this port, so no client connects
            // before the port is open.
            Assert.True(events.WaitFor("Status listening on port " + port));
            return bus;
        }

        [Fact]
        public void ClientReceivesDeviceStatusAndResults()
        {
            int port = TestPorts.Free();
            // The port doubles as the device ID, tying the identifier to this run's port.
            string id = port.ToString();
            var bus = Start(port, new StatusMessageBusSolder(new StatusConfiguration { Port = (ushort)port }));
            try
            {
                using (var client = new TestClient(port, new StatusProtocolHandler()))
                {
                    // The server sends a client status message to a new connection. Receiving it
                    // shows the connection is registered before any device is routed.
                    Assert.NotNull(Next<MessageClientStatus>(client, s => true));

                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceStatus { Identifier = id, Address = "127.0.0.1", CreateNewDevice = true, Counts = new[] { 4, 5, 6 } } });
                    // CreateNewDevice makes the server publish a DeviceInformation for the new ID.
                    Assert.NotNull(Next<DeviceInformation>(client, d => d.FullInfo.ID == id));

                    var results = new List<StatusResult> { new StatusResult { TestNumber = 1, Count = new[] { 1, 2 } }, new StatusResult { TestNumber = 2, Count = new[] { 3, 4 } } };
                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new StatusCollection { Identifier = id, Address = "127.0.0.1", Results = results } });
                    // Both results come back to the client inside one collection.
                    Assert.Equal(2, Next<StatusCollection>(client, c => c.Identifier == id).Results.Count);
                }

                // A second connection, opened after the first closed, must still receive the
                // device with its counts and both results. The server therefore keeps them beyond
                // the client that first saw them.
                using (var later = new TestClient(port, new StatusProtocolHandler()))
                {
                    DeviceInformation device = Next<DeviceInformation>(later, d => d.FullInfo.ID == id);
                    Assert.Equal(new[] { 4, 5, 6 }, device.FullInfo.Counts);
                    Assert.Equal(2, device.PreviousResults.Count);
                }
            }
            finally
            {
                bus.Stop();
            }
        }

        [Fact]
        public void DeviceStatusAndResultsMidTestKeepTheProgress()
        {
            int port = TestPorts.Free();
            string id = port.ToString();
            var bus = Start(port, new StatusMessageBusSolder(new StatusConfiguration { Port = (ushort)port }));
            try
            {
                using (var client = new TestClient(port, new StatusProtocolHandler()))
                {
                    Assert.NotNull(Next<MessageClientStatus>(client, s => true));
                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceStatus { Identifier = id, Address = id, CreateNewDevice = true } });
                    // Progress sent while the device is testing shows up as 50 in the published
                    // device.
                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceTesting { Identifier = id, Address = id, PercentageComplete = 50 } });
                    Assert.NotNull(Next<DeviceInformation>(client, d => d.FullInfo.ID == id && d.FullInfo.PercentageComplete == 50));

                    // A status without CreateNewDevice and a result set follow the progress.
                    // Waiting for the collection's echo places the later connection after the
                    // server has handled both.
                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceStatus { Identifier = id, Address = id, Counts = new[] { 1 } } });
                    var results = new List<StatusResult> { new StatusResult { TestNumber = 1, Count = new[] { 1 } } };
                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new StatusCollection { Identifier = id, Address = id, Results = results } });
                    Assert.NotNull(Next<StatusCollection>(client, c => c.Identifier == id));
                }

                using (var later = new TestClient(port, new StatusProtocolHandler()))
                {
                    // The later client still sees 50, so neither the status update nor the results
                    // reset the progress.
                    Assert.Equal(50, Next<DeviceInformation>(later, d => d.FullInfo.ID == id).FullInfo.PercentageComplete);
                }
            }
            finally
            {
                bus.Stop();
            }
        }

        [Fact]
        public void DisconnectedStateWithoutIdentifierSetsTheDisconnectTime()
        {
            int port = TestPorts.Free();
            string id = port.ToString();
            var bus = Start(port, new StatusMessageBusSolder(new StatusConfiguration { Port = (ushort)port }));
            try
            {
                using (var client = new TestClient(port, new StatusProtocolHandler()))
                {
                    Assert.NotNull(Next<MessageClientStatus>(client, s => true));
                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceStatus { Identifier = id, Address = id, CreateNewDevice = true } });
                    Assert.NotNull(Next<DeviceInformation>(client, d => d.FullInfo.ID == id));

                    // The MODBUS processor reports connection states by address, without the identifier.
                    bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = new DeviceState { Address = id, State = DeviceState.ConnectionState.Disconnected } });
                    // The disconnect carries only the address, equal to the ID here, so the server
                    // has to find the device by address. The device it then publishes must have a
                    // disconnect time set.
                    Assert.NotNull(Next<DeviceInformation>(client, d => d.FullInfo.ID == id && d.FullInfo.State == DeviceState.ConnectionState.Disconnected).DisconnectedTime);
                }
            }
            finally
            {
                bus.Stop();
            }
        }

        [Fact]
        public void ClosedClientIsDroppedFromTheConnectionList()
        {
            int port = TestPorts.Free();
            var solder = new StatusMessageBusSolder(new StatusConfiguration { Port = (ushort)port });
            var bus = Start(port, solder);
            try
            {
                using (var client = new TestClient(port, new StatusProtocolHandler()))
                {
                    Assert.NotNull(Next<MessageClientStatus>(client, s => true));
                }

                // The connection list lives on the solder's private thread object, reached by
                // reflection through fields named thread and clientConnections. Renaming either
                // field breaks this test.
                object thread = typeof(StatusMessageBusSolder).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(solder);
                var connections = (IList)thread.GetType().GetField("clientConnections", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(thread);
                // Removal may lag the client's close, so the list is polled up to 30 times at 100
                // ms, about 3 s.
                for (int wait = 0; wait < 30 && connections.Count > 0; wait++)
                {
                    Thread.Sleep(100);
                }
                Assert.Empty(connections);
            }
            finally
            {
                bus.Stop();
            }
        }
    }
}
