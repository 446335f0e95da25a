using System;
using System.Net;
using System.Net.Sockets;
using ALRITRA.Library.Lang;

namespace ALRITRA.Library.Sockets.Connectionless
{
	/// <summary>
	/// UDP endpoint bound to a local port on all IPv4 interfaces; it counts as connected as soon as
	/// it is opened.
	/// </summary>
	public class UdpServer : BaseUdpSocket
	{
		private const string AlreadyConnected = "Already Connected";

		private const string NoCorrectResolvedAddress = "No Correct Resolved Address";

		private UdpClient udp;

		public int Port { get; private set; }

		public ISocketIF CallerIF { get; set; }

		protected internal override IDataCallbackIF DataCallback
		{
			get
			{
				return CallerIF;
			}
		}

		/// <summary>
		/// The socket always comes from the UdpClient; the setter cannot replace it, and only a
		/// null (the socket was closed) drops the UdpClient so that Open can open it again.
		/// </summary>
		protected override Socket ActualSocket
		{
			get
			{
				return udp != null ? udp.Client : null;
			}
			set
			{
				if (value == null) udp = null;
			}
		}

		public UdpServer(string description)
			: this()
		{
			ConnectionDescription = description;
		}

		public UdpServer()
			: base(null)
		{
	
		}
		
		public override void StartProcessing()
		{
			// The wrapper must hold the UdpClient before the base class starts its first receive.
			Client = udp;

			base.StartProcessing();
		}

		public void Open(int port)
		{
			// Port is set even when Open then throws because the server is already open.
			Port = port;

			// A closed UdpClient has no Client and does not count as open.
			if (udp != null && udp.Client != null)
			{
				throw new Exception(AlreadyConnected);
			}

			SocketState.ShuttingDown = false;

			// Create a new Socket.
			var endPoint = new IPEndPoint(IPAddress.Any, port);

			udp = new UdpClient(endPoint);

			// This assignment has no effect, since ActualSocket already comes from udp.
			Socket = udp.Client;

			// we are now connected.
			State = ConnectionState.Connected;

			if (CallerIF != null)
			{
				CallerIF.ConnectComplete(this);
			}
		}

		public delegate void UdpSocketDelegate(UdpServer socket);

		public delegate void UdpSocketReasonDelegate(UdpServer socket, string reason);
	}
}
