using System;
using System.Net;
using System.Net.Sockets;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connectionless;
using Lorrator.BusProcessors;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Discovery;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Discovery.Protocols;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;

namespace Lorrator.NetworkDiscoveryProcessor.MessageBusIF
{
    /// <summary>
    /// The network discovery responder's place on the bus.
    /// </summary>
    public class NetworkDiscoveryMessageBusSolder : BusPackage
    {
        public NetworkDiscoveryMessageBusSolder(NetworkDiscoveryConfiguration configuration)
            : base(new NetworkDiscoveryRouter(configuration))
        {
        }
    }

    /// <summary>
    /// Listens on the discovery port and answers each request with this server's name, status port,
    /// address and database settings. Requests arrive on socket threads and are routed back to this
    /// processor, so they are answered on its thread; anything else received is ignored.
    /// </summary>
    internal class NetworkDiscoveryRouter : BusPackageRouter, ISocketIF
    {
        private readonly NetworkDiscoveryConfiguration configuration;
        private UdpServer udpServer;

        internal NetworkDiscoveryRouter(NetworkDiscoveryConfiguration configuration)
            : base("Network Discovery")
        {
            this.configuration = configuration;
        }

        internal override void ThreadStart()
        {
            udpServer = new UdpServer("Network Discovery Server");
            udpServer.DataProtocolHandler = new NetworkDiscoveryProtocolHandler();
            udpServer.CallerIF = this;
            try
            {
                udpServer.Open(configuration.Port);
                EventListener.ProcessInfo(new EventInfoMessage { Text = string.Format("Network discovery listening on port {0}", configuration.Port) });
            }
            catch (Exception e)
            {
                EventListener.ProcessError(new EventErrorMessage { Text = string.Format("Network discovery failed to listen on port {0}: {1}", configuration.Port, e.Message) });
            }
        }

        internal override void ThreadStop()
        {
            udpServer.Close();
        }

        internal void Visit(NetworkDiscoveryRequestMessage request)
        {
            NetworkDiscoveryResponseMessage response = new NetworkDiscoveryResponseMessage
            {
                StatusPort = configuration.StatusPort,
                ServerAddress = LocalAddressTowards(request.RemoteEndPoint),
                DatabaseServer = configuration.DatabaseServer,
                Database = configuration.Database
            };
            udpServer.Send(new NetworkDiscoveryMessage
            {
                Content = NetworkDiscoveryProtocolHandler.ResponsePacket(response),
                Destination = request.RemoteEndPoint.Address,
                Port = request.AlternativeResponsePort ?? (ushort)request.RemoteEndPoint.Port
            });
        }

        /// <summary>
        /// The address of this host on the route to the requester, which the client parses to
        /// reach the status port; connecting a UDP socket sends nothing.
        /// </summary>
        private static string LocalAddressTowards(IPEndPoint requester)
        {
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Connect(requester);
                return ((IPEndPoint)probe.LocalEndPoint).Address.ToString();
            }
        }

        public void ConnectComplete(BaseSocket socket)
        {
            socket.ChangeState(BaseSocket.ConnectionState.Connected);
        }

        public void DataReceived(BaseSocket socket, object receivedData, int receivedDataLength)
        {
            if (receivedData is NetworkDiscoveryRequestMessage)
            {
                MessageSwitch.RouteMessage(new GenericMessage { Destination = new NetworkDiscoveryAddress(), Payload = receivedData });
            }
        }

        /// <summary>
        /// An empty datagram ends the socket's receiving as a close would; receiving starts again.
        /// </summary>
        public void RemoteEndPointClosed(BaseSocket socket)
        {
            socket.StartProcessing();
        }

        public void ReceiveFailed(BaseSocket socket, string reason)
        {
            EventListener.ProcessError(new EventErrorMessage { Text = "Network discovery receive failed: " + reason });
            socket.StartProcessing();
        }

        /// <summary>
        /// A failed send would stop every later answer until the transmit error is reset.
        /// </summary>
        public void SendFailed(BaseSocket socket, string reason)
        {
            EventListener.ProcessError(new EventErrorMessage { Text = "Network discovery send failed: " + reason });
            udpServer.DataProtocolHandler.ResetTransmitError();
        }

        public void AddressResolutionFailed(BaseSocket socket, string reason)
        {
        }

        public void ConnectFailed(BaseSocket socket, string reason)
        {
        }
    }
}
