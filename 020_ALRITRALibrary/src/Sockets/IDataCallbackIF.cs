using System;
using System.Linq;
using System.Net.Sockets;

namespace ALRITRA.Library.Sockets
{
    #region Callback interface from socket to provide data

    /// <summary>
    /// Used to callback a client with received data asynchronously.
    /// </summary>
    public interface IDataCallbackIF
    {
        /// <summary>
        /// Data is available for the client to send
        /// </summary>
        /// <param name="socket">The socket the data came from.</param>
        /// <param name="receivedData">The object containing the data.</param>
        /// <param name="receivedDataLength">The length of the real data in the object.</param>
        void DataReceived(BaseSocket socket, System.Object receivedData, int receivedDataLength);
        /// <summary>
        /// Receive operation failed.
        /// </summary>
        void ReceiveFailed(BaseSocket socket, string reason);
        /// <summary>
        /// The remote end point connection has been closed.
        /// </summary>
        void RemoteEndPointClosed(BaseSocket socket);
        /// <summary>
        /// Send operation failed.
        /// </summary>
        /// <param name="reason">The reason for the failure.</param>
        void SendFailed(BaseSocket socket, string reason);
    }

#endregion

#region Callback interface from socket for events

    /// <summary>
    /// For events that happen in the socket for each client.
    /// </summary>
    public interface ISocketIF : IDataCallbackIF
    {
        /// <summary>
        /// Failed to resovle the specific host address.
        /// </summary>
        /// <param name="reason">The reason for the resolution failure.</param>
        void AddressResolutionFailed(BaseSocket socket, string reason);
        /// <summary>
        /// Connection failed.
        /// </summary>
        /// <param name="reason">The reason for the connection failure.</param>
        void ConnectFailed(BaseSocket socket, string reason);
        /// <summary>
        /// The connection is complete.
        /// </summary>
        void ConnectComplete(BaseSocket socket);
    }

    #endregion
}
