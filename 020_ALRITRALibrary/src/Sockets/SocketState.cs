using System;
using System.Net.Sockets;

namespace ALRITRA.Library.Sockets
{
    /// <summary>
    /// Base object for a socket operation
    /// </summary>
    public class SocketState<T>
    {
        /// <summary>
        /// Close down the socket.
        /// </summary>
        public bool ShuttingDown { get; set; }
        /// <summary>
        /// Allows an app to store its own information as part of the socket state.
        /// </summary>
        public T Socket { get; set; }
    }

    /// <summary>
    /// Data structure defining the settings to be used when configuring a Keepalive.
    /// </summary>
    [Serializable]
    public class KeepAliveInfo
    {
        /// <summary>
        /// Time interval in milliseconds to wait between sending a keepalive packet.
        /// </summary>
        public uint IntervalInMilliseconds { get; set; }
        /// <summary>
        /// Time in milliseconds to wait for a reply before sending the next keepalive packet.
        /// </summary>
        public uint RetryInMilliseconds { get; set; }
    }

}
