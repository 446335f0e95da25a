/*
 * Handles one accepted client socket of the status service. The status thread builds one per new
 * connection and feeds it received data. Closing is reported to the status controller by remote
 * endpoint. Received objects are dispatched by runtime type to a Process overload. The only
 * overload takes object and fails the connection, naming the type.
 */
using System.Net;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Sockets.Connection;
using ALRITRA.Library.Threading;
using ALRITRA.Library.Threading.Sockets;

using Lorrator.MODTCPLibrary.Network;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusProcessor.Control;
using System.Diagnostics;

using ALRITRA.Library.Helpers;

namespace Lorrator.StatusProcessor.MessageBusIF
{
    class ServerClientConnection : BaseServerClientConnection
    {
        #region Properties

        #endregion

        #region Constructor
        public ServerClientConnection(ServerSocket socket, ThreadQueue<SocketMessage> serverQueue, DataProtocolHandler dataProtocolHandler)
            : base(socket, serverQueue, dataProtocolHandler)
        {
        }
        #endregion

        #region Base Server Client Connection
        protected override void NewClient()
        {
        }
        protected override void ConnectionClosed(EndPoint remoteEndPoint)
        {
            StatusController.Instance.ConnectionClosed(remoteEndPoint);
        }
        protected override void ProcessData(object receivedData)
        {
            // The dynamic cast defers overload choice to run time, so the payload's actual class
            // selects the Process method.
            this.Process((dynamic)receivedData);
        }
        #endregion

        #region Token Visits
        internal void Process(object obj)
        {
            FailConnection("Unknown message", obj.GetType().ToString());
        }

        #endregion
    }
}
