/*
 * Opens outgoing TCP connections asynchronously. A host-name Connect starts a DNS lookup, and
 * ResolveCallback picks an address and calls the endpoint overloads. Those create the socket,
 * optionally set keep-alive, bind the local end and begin connecting, after which ConnectCallback
 * ends the connect and reports to CallerIF. The base SocketState is the async state at every step,
 * and its ShuttingDown flag, set by Close, causes late callbacks to be ignored. Every Connect
 * overload that does its own check throws while Socket is non-null, so a second connect needs a
 * Close first.
 */
using System;
using System.Net;
using System.Net.Sockets;

using ALRITRA.Library.Lang;

namespace ALRITRA.Library.Sockets.Connection
{
	public class TcpClientSocket : BaseTcpSocket
	{
		private const string AlreadyConnected = "Already Connected";

		private const string NoCorrectResolvedAddress = "No Correct Resolved Address";

		/// <summary>
		/// Its address family decides which resolved address ResolveCallback uses; when it is null,
		/// the first resolved address is taken.
		/// </summary>
		private IPEndPoint localEndPoint;

		private IPEndPoint remoteEndPoint;

		/// <summary>
		/// Kept from Connect until ResolveCallback, because the DNS lookup returns only addresses.
		/// </summary>
		private int port;

		private AsyncCallback resolveCallback;

		private AsyncCallback connectCallback;

		public KeepAliveInfo KeepAlive { get; set; }

		public ISocketIF CallerIF { get; set; }

		protected internal override IDataCallbackIF DataCallback
		{
			get
			{
				return CallerIF;
			}
		}

		protected override Socket ActualSocket { get; set; }

		public TcpClientSocket(string description)
			: this()
		{
			ConnectionDescription = description;
		}

		public TcpClientSocket()
			: base(null)
		{
			resolveCallback = ResolveCallback_Static;
			connectCallback = ConnectCallback_Static;
		}

		public void Connect(string hostOrIPAddress, int port)
		{
			if (Socket != null)
			{
				throw new LangException(AlreadyConnected);
			}

			this.port = port;
			// This is cleared so that the callbacks of this attempt run even after an earlier
			// Close set it.
			SocketState.ShuttingDown = false;

			Dns.BeginGetHostAddresses(hostOrIPAddress, resolveCallback, SocketState);
		}

		public void ConnectV4(string hostNameOrIPAddress, int port)
		{
			Connect(new IPEndPoint(IPAddress.Any, 0), hostNameOrIPAddress, port);
		}

		public void ConnectV6(string hostNameOrIPAddress, int port)
		{
			Connect(new IPEndPoint(IPAddress.IPv6Any, 0), hostNameOrIPAddress, port);
		}

		public void Connect(string localIPAddress, string hostNameOrIPAddress, int port)
		{
			Connect(new IPEndPoint(IPAddress.Parse(localIPAddress), 0), hostNameOrIPAddress, port);
		}

		public void Connect(IPEndPoint localEndPoint, string hostNameOrIPAddress, int port)
		{
			if (Socket != null)
			{
				throw new Exception(AlreadyConnected);
			}

			this.localEndPoint = localEndPoint;
			this.port = port;
			SocketState.ShuttingDown = false;
			State = ConnectionState.Resolving;

			Dns.BeginGetHostAddresses(hostNameOrIPAddress, resolveCallback, SocketState);
		}

		public void Connect(IPEndPoint remoteEndPoint)
		{
			// A wildcard local end of the same family is used, and port 0 lets the system pick the
			// local port.
			if (remoteEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
			{
				Connect(new IPEndPoint(IPAddress.IPv6Any, 0), remoteEndPoint);
			}
			else
			{
				Connect(new IPEndPoint(IPAddress.Any, 0), remoteEndPoint);
			}
		}

		public void Connect(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
		{
			if (Socket != null)
			{
				throw new Exception(AlreadyConnected);
			}

			// Create a new Socket.
			if (localEndPoint.AddressFamily == AddressFamily.InterNetwork)
			{
				Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			}
			else
			{
				Socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
			}

			if (KeepAlive != null)
			{
				// Have to use IOControl to configure keep-alive.
				int size = 4;

				// The buffer holds three four-byte values in machine byte order: the on/off flag
				// at byte 0, IntervalInMilliseconds at byte 4 and RetryInMilliseconds at byte 8.
				byte[] inOptionValues = new byte[size * 3];

				bool onOff = true;

				uint keepAliveTimeInMilliseconds = KeepAlive.IntervalInMilliseconds;

				uint keepAliveTimeBetweenInMilliseconds = KeepAlive.RetryInMilliseconds;

				BitConverter.GetBytes((uint) (onOff ? 1 : 0)).CopyTo(inOptionValues, 0);

				BitConverter.GetBytes(keepAliveTimeInMilliseconds).CopyTo(inOptionValues, size);

				BitConverter.GetBytes(keepAliveTimeBetweenInMilliseconds).CopyTo(inOptionValues, size * 2);

				// This is applied to the fresh socket before Bind and before the connect starts.
				Socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
			}

			this.localEndPoint = localEndPoint;
			this.remoteEndPoint = remoteEndPoint;

			// Bind to the local EndPoint.
			Socket.Bind(localEndPoint);

			// we are now attempting to connect.
			State = ConnectionState.Connecting;

			// Connect to the Remote EndPoint.
			Socket.BeginConnect(remoteEndPoint, connectCallback, SocketState);
		}

		private static void ResolveCallback_Static(IAsyncResult ar)
		{
			// The state is the base SocketState passed by Connect, so a Close during the lookup
			// drops this callback.
			SocketState<BaseTcpSocket> state = ar.AsyncState as SocketState<BaseTcpSocket>;
			if (!state.ShuttingDown)
			{
				(state.Socket as TcpClientSocket).ResolveCallback(ar);
			}
		}

		private void ResolveCallback(IAsyncResult ar)
		{
			try
			{
				// Resolve the client host name to a set of address.
				IPAddress[] hosts = Dns.EndGetHostAddresses(ar);
				IPAddress address = null;

				if (localEndPoint == null)
				{
					// no proper address set pick the first.
					// Resolve may return IPv4 and IPv6 addresses also
					// since there is no way to bind to both, take it from 
					// the order of the addresses was supplied in.
					if (hosts.Length > 0)
					{
						address = hosts[0];

						Connect(new IPEndPoint(address, port));
					}
				}
				else
				{
					// Match the result of the resolution to the version
					// we must connect 
					for (int index = 0; index < hosts.Length && address == null; index++)
					{
						if (hosts[index].AddressFamily == localEndPoint.AddressFamily)
						{
							// get the proper address.
							address = hosts[index];
						}
					}

					if (address != null)
					{
						// if we have the proper address family then connect
						Connect(localEndPoint, new IPEndPoint(address, port));
					}
				}

				// This covers both an empty lookup result and no address of the wanted family; the
				// throw is caught below and reported like a DNS failure.
				if (address == null)
				{
					throw new LangException(NoCorrectResolvedAddress);
				}
			}
			catch (Exception e)
			{
				if (CallerIF != null)
				{
					CallerIF.AddressResolutionFailed(this, e.Message);
				}
				State = ConnectionState.Disconnected;
			}
		}

		private static void ConnectCallback_Static(IAsyncResult ar)
		{
			SocketState<BaseTcpSocket> state = ar.AsyncState as SocketState<BaseTcpSocket>;
			if (!state.ShuttingDown)
			{
				(state.Socket as TcpClientSocket).ConnectCallback(ar);
			}
		}

		private void ConnectCallback(IAsyncResult ar)
		{
			try
			{
				if (Socket != null)
				{
					// EndConnect throws if the connection was refused or failed, which sends
					// control to the catch.
					Socket.EndConnect(ar);

					if (CallerIF != null)
					{
						CallerIF.ConnectComplete(this);
					}
				}
			}
			catch (Exception e)
			{
				if (CallerIF != null)
				{
					Disconnect();
					CallerIF.ConnectFailed(this, e.Message);
				}
			}
		}

		public delegate void ClientSocketDelegate(TcpClientSocket socket);

		public delegate void ClientSocketReasonDelegate(TcpClientSocket socket, string reason);
	}
}
