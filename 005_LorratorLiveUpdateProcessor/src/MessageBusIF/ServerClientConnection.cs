/*
 * Per-client connection for the live update server. The base class receives the socket,
 * serverQueue and protocol handler, and this class reports closes to the controller and handles
 * received data.
 */
using Lorrator.MODTCPLibrary;
using Lorrator.MODTCPLibrary.Network;
using Lorrator.LiveUpdateProcessor.Control;

using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

using System.Net;

namespace Lorrator.LiveUpdateProcessor.MessageBusIF
{
    class ServerClientConnection : BaseServerClientConnection
    {
        public ServerClientConnection(ServerSocket socket, ThreadQueue<SocketMessage> serverQueue, DataProtocolHandler dataProtocolHandler)
            : base( socket, serverQueue, dataProtocolHandler)
        {
        }

        protected override void NewClient()
        {
        }

        protected override void ConnectionClosed(EndPoint remoteEndPoint)
        {
            LiveUpdateController.Instance.ConnectionClosed(remoteEndPoint);
        }

        /// <summary>
        /// Forwards each received object to Process; because the parameter is dynamic, overload
        /// selection happens at runtime.
        /// </summary>
        protected override void ProcessData(dynamic receivedData)
        {
            Process(receivedData);
        }

        /// <summary>
        /// With only this overload, every received object fails the connection, with its type name
        /// given as the detail.
        /// </summary>
        internal void Process(dynamic obj)
        {
            FailConnection("Unknown message", obj.GetType().ToString());
        }
    }
}
