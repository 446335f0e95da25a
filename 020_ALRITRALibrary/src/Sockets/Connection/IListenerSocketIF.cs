using System.Net.Sockets;
using ALRITRA.Library.Sockets;
using ALRITRA.Library.ProtocolHandlers;

namespace ALRITRA.Library.Sockets.Connection
{
    /// <summary>
    /// The callback interface for new client connections.
    /// </summary>
    public interface IListenerSocketIF
    {
        /// <summary>
        /// An accept has failed on the ListenerSocket.
        /// </summary>
        void AcceptFailed(string reason);
        
        /// <summary>
        /// A new connection has been accepted by the ListenerSocket with a new
        /// ServerSocket.
        /// </summary>
        /// <param name="serverSocket">The new socket.</param>
        void NewServerSocket(ServerSocket serverSocket);
    }
}
