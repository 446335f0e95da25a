/*
 * Runs the live-update processor on a bus on a free port and connects a TCP client that uses a
 * length-prefixed XML protocol handler. It checks that a DatabaseNewResults batch routed to the
 * live-update address reaches the client as XML that reads back with the same serial and counts.
 * Event texts gate each step: the listening event comes before the client connects, and the
 * connection event comes before the batch is routed.
 */
using System.Collections.Generic;
using ALRITRA.Library.Helpers;
using ALRITRA.Library.ProtocolHandlers;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.MessageBus;
using Lorrator.LiveUpdateProcessor.MessageBusIF;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Xunit;

namespace Lorrator.Tests
{
    public class LiveUpdateTests
    {
        [Fact]
        public void ConnectedClientReceivesNewResults()
        {
            int port = TestPorts.Free();
            var events = new EventCollector();
            var bus = new MessageContextSwitch(new MessageBusRouter());
            bus.Add(EvtAddress.Identifier, events);
            bus.Add(LiveUpdateAddress.Identifier, new LiveUpdateMessageBusSolder(new LiveUpdateConfiguration { Port = (ushort)port }));
            bus.Start();
            try
            {
                Assert.True(events.WaitFor("LiveUpdate listening on port " + port));
                using (var client = new TestClient(port, new ASCIILengthPrefixXMLProtocolHandler(5)))
                {
                    Assert.True(events.WaitFor("LiveUpdate connection from"));

                    // The batch holds a single result, so the deserialized copy can be checked
                    // with Assert.Single.
                    var batch = new DatabaseNewResults { SerialNumber = 42, Results = new List<LogInfoUpload> { new LogInfoUpload { TimeStamp = 1000, LogInfo = new LogInfo { TestNumber = 7, Count = new[] { 1, 2, 3 } } } } };
                    bus.RouteMessage(new GenericMessage { Destination = new LiveUpdateAddress(), Payload = batch });

                    var received = (DatabaseNewResults)XmlHelper.FromString((string)client.Next(), typeof(DatabaseNewResults));
                    Assert.Equal(42u, received.SerialNumber);
                    Assert.Equal(new[] { 1, 2, 3 }, Assert.Single(received.Results).LogInfo.Count);
                }
            }
            finally
            {
                // The bus is stopped in finally, so the processor stops even when an assertion or
                // the read from the client fails.
                bus.Stop();
            }
        }
    }
}
