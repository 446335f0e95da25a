/*
 * Runs the network discovery responder on a bus of its own and checks it from two sides. The
 * service discovery client must find it and report its settings back through this class. A raw UDP
 * socket must still get an answer after sending requests the responder cannot use. The test class
 * itself is the client's listener: DiscoveryStarting hands back this object as the status talker,
 * and DiscoveredServer stores the response and signals the event the test waits on.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.MessageBus;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Lorrator.NetworkDiscoveryProcessor.MessageBusIF;
using Xunit;

namespace Lorrator.Tests
{
    public class NetworkDiscoveryTests : IDiscoveryStartingListener, IStatusTalker
    {
        /// <summary>
        /// Set by the discovery callback. The test reads it only after found has been signalled.
        /// </summary>
        private NetworkDiscoveryResponseMessage discovered;
        private readonly ManualResetEvent found = new ManualResetEvent(false);

        IStatusTalker IDiscoveryStartingListener.DiscoveryStarting(out IConnectionListener connectionListener)
        {
            // No connection listener is wanted, because the test only looks at discovered servers.
            connectionListener = null;
            return this;
        }

        void IStatusTalker.DiscoveredServer(NetworkDiscoveryResponseMessage response)
        {
            discovered = response;
            found.Set();
        }

        /// <summary>
        /// Runs the responder on a bus of its own, as 015 registers it, while the test runs.
        /// </summary>
        private static void WithResponder(ushort port, Action use)
        {
            var events = new EventCollector();
            var bus = new MessageContextSwitch(new MessageBusRouter(), "DiscoveryTest");
            bus.Add(EvtAddress.Identifier, events);
            // StatusPort is set two above the discovery port, so the reply can be checked to carry
            // the configured value.
            bus.Add(NetworkDiscoveryAddress.Identifier, new NetworkDiscoveryMessageBusSolder(new NetworkDiscoveryConfiguration { Port = port, StatusPort = (ushort)(port + 2), DatabaseServer = @"127.0.0.1\SQLEXPRESS", Database = "LPA" }));
            bus.Start();
            try
            {
                // Waiting for the listening event means the responder is ready before the callback
                // sends anything.
                Assert.True(events.WaitFor("Network discovery listening on port " + port));
                use();
            }
            finally
            {
                bus.Stop();
            }
        }

        [Fact]
        public void DiscoveryClientFindsTheResponder()
        {
            ushort port = (ushort)TestPorts.Free();
            WithResponder(port, () =>
            {
                // The client listens on a second free port, sends to the responder's port and is
                // limited to the loopback interface lo.
                var client = new ServiceDiscoveryThread(new ServiceDiscoveryConfiguration { ListenPort = (ushort)TestPorts.Free(), TransmitPort = port, NICs = new List<string> { "lo" } });
                client.DiscoveryStartingListener = this;
                client.Start();
                try
                {
                    Assert.True(found.WaitOne(10000));
                }
                finally
                {
                    client.Stop();
                }
                // The reply is expected to name this machine and the loopback server address,
                // alongside the configured database server and database.
                Assert.Equal(Environment.MachineName, discovered.Server);
                Assert.Equal(port + 2, discovered.StatusPort);
                Assert.Equal("127.0.0.1", discovered.ServerAddress);
                Assert.Equal(@"127.0.0.1\SQLEXPRESS", discovered.DatabaseServer);
                Assert.Equal("LPA", discovered.Database);
            });
        }

        [Fact]
        public void ResponderStillAnswersAfterEmptyJunkAndUnsendableRequests()
        {
            ushort port = (ushort)TestPorts.Free();
            WithResponder(port, () =>
            {
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    var server = new IPEndPoint(IPAddress.Loopback, port);
                    // The timeout makes Receive throw after five seconds instead of blocking the
                    // test if no reply comes.
                    udp.Client.ReceiveTimeout = 5000;
                    udp.Send(new byte[0], 0, server);
                    udp.Send(Encoding.ASCII.GetBytes("hello\0"), 6, server);
                    // A request packet asking for a reply to port 0, which cannot be sent. The
                    // responder has to get past the failed send.
                    byte[] toPortZero = NetworkDiscoveryProtocolHandler.RequestPacket(0);
                    udp.Send(toPortZero, toPortZero.Length, server);
                    // The pause lets the responder work through the three bad datagrams before the
                    // valid request arrives.
                    Thread.Sleep(500);

                    byte[] request = Encoding.ASCII.GetBytes("Are you there LPA Server?\0");
                    udp.Send(request, request.Length, server);
                    IPEndPoint from = null;
                    string reply = Encoding.ASCII.GetString(udp.Receive(ref from));
                    Assert.StartsWith(NetworkDiscoveryResponseMessage.PacketStart + "\0", reply);
                }
            });
        }
    }
}
