/*
 * Wraps one connection accepted by ListenerSocket. Setting Socket also hands it to the base's
 * wrapper for sends and receives, and data events go to CallerIF.
 */
using System.Net.Sockets;
using ALRITRA.Library.Threading;

namespace ALRITRA.Library.Sockets.Connection
{
	public class ServerSocket : BaseTcpSocket
	{
		private ListenerSocket listener;

		public IDataCallbackIF CallerIF { get; set; }

		protected internal override IDataCallbackIF DataCallback
		{
			get
			{
				return CallerIF;
			}
		}

		protected override Socket ActualSocket { get; set; }

		public ServerSocket(ListenerSocket listener, Socket socket, ILostQueueItems lostQueueItems = null)
			: base(lostQueueItems)
		{
			this.listener = listener;
			Socket = socket;
		}

	}
}
