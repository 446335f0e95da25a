/*
 * Accepts incoming TCP connections on separate IPv4 and IPv6 listening sockets, each started and
 * stopped on its own. Each start call creates a fresh SocketState and begins an asynchronous
 * accept. The accept callback wraps the new connection in a ServerSocket, hands it to CallerIF and
 * then begins the next accept, so while listening there is one pending accept per family. Stopping
 * marks that state as shutting down before closing the socket, so the callback that the close
 * triggers is dropped.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ALRITRA.Library.Lang;
using ALRITRA.Library.ProtocolHandlers;
using ALRITRA.Library.Threading;

namespace ALRITRA.Library.Sockets.Connection
{
	public class ListenerSocket
	{
		private const string AlreadyListening = "Already Listening";

		private Socket socketV6;

		private Socket socketV4;

		/// <summary>
		/// One state per family is passed to each BeginAccept, and a new one is made on every
		/// start, so a late callback from a stopped socket sees its own ShuttingDown flag and
		/// cannot touch a restarted one.
		/// </summary>
		private SocketState<ListenerSocket> socketV6State;

		private SocketState<ListenerSocket> socketV4State;

		private AsyncCallback acceptV6Callback;

		private AsyncCallback acceptV4Callback;

		/// <summary>
		/// Shared by both families; a value of 0 lets the system pick the port, and Port is not
		/// updated with that choice.
		/// </summary>
		public int Port { get; set; }

		public int Backlog { get; set; }

		public IListenerSocketIF CallerIF { get; set; }

		public IPAddress IPAddressV6 { get; set; }

		public IPAddress IPAddressV4 { get; set; }

		public ILostQueueItems LostQueueItems { get; set; }
		
		public ListenerSocket()
		{
			// By default both families listen on all local interfaces.
			IPAddressV6 = IPAddress.IPv6Any;
			IPAddressV4 = IPAddress.Any;

			acceptV6Callback = AcceptV6Callback_Static;
			acceptV4Callback = AcceptV4Callback_Static;
		}

		public void StartListeningV6()
		{
			if (socketV6 != null)
			{
				throw new LangException(AlreadyListening);
			}

			// If creating, binding or listening fails, the socket is closed and ListeningV6 stays
			// false; the exception does not reach the caller.
			try
			{
				socketV6State = new SocketState<ListenerSocket>();
				socketV6State.Socket = this;
				socketV6State.ShuttingDown = false;

				socketV6 = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
				socketV6.Bind(new IPEndPoint(IPAddressV6, Port));
				socketV6.Listen(Backlog);

				socketV6.BeginAccept(acceptV6Callback, socketV6State);
			}
			catch
			{
				if (socketV6 != null)
				{
					socketV6.Close();
				}
				socketV6 = null;
			}
		}

		public void StartListeningV4()
		{
			if (socketV4 != null)
			{
				throw new LangException(AlreadyListening);
			}

			socketV4State = new SocketState<ListenerSocket>();
			socketV4State.Socket = this;
			socketV4State.ShuttingDown = false;

			socketV4 = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// Only a bind failure is handled here: the socket is closed and socketV4 is reset, so
			// ListeningV4 reads false, and the exception is rethrown.
			try
			{
				socketV4.Bind(new IPEndPoint(IPAddressV4, Port));
			}
			catch (SocketException)
			{
				socketV4.Close();
				socketV4 = null;
				throw;
			}
			socketV4.Listen(Backlog);

			socketV4.BeginAccept(acceptV4Callback, socketV4State);
		}

		public void StopListeningV6()
		{
			if (socketV6 != null)
			{
				// The flag is set before Close because closing completes the pending accept, and
				// the static callback must see the flag to skip it.
				socketV6State.ShuttingDown = true;
				socketV6.Close();
				socketV6 = null;
			}
		}

		public void StopListeningV4()
		{
			if (socketV4 != null)
			{
				socketV4State.ShuttingDown = true;
				socketV4.Close();
				socketV4 = null;
			}
		}

		private static void AcceptV4Callback_Static(IAsyncResult ar)
		{
			SocketState<ListenerSocket> state = ar.AsyncState as SocketState<ListenerSocket>;
			if (!state.ShuttingDown)
			{
				state.Socket.AcceptV4Callback(ar);
			}
		}

		private void AcceptV4Callback(IAsyncResult ar)
		{
			try
			{
				if (socketV4 != null)
				{
					// ProcessAccept reports its own errors, so the accept is started again even
					// after a failed connection; only a failure of BeginAccept itself ends the
					// loop, and that is just traced.
					ProcessAccept(socketV4, ar);

					// Restart the accept.
					socketV4.BeginAccept(acceptV4Callback, socketV4State);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("V4 connection exception: " + e.Message);
			}
		}

		private static void AcceptV6Callback_Static(IAsyncResult ar)
		{
			SocketState<ListenerSocket> state = ar.AsyncState as SocketState<ListenerSocket>;
			if (!state.ShuttingDown)
			{
				state.Socket.AcceptV6Callback(ar);
			}

		}

		private void AcceptV6Callback(IAsyncResult ar)
		{
			try
			{
				if (socketV6 != null)
				{
					ProcessAccept(socketV6, ar);

					// Restart the accept.
					socketV6.BeginAccept(acceptV6Callback, socketV6State);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("V6 connection exception: " + e.Message);
			}
		}

		private void ProcessAccept(Socket socket, IAsyncResult ar)
		{
			try
			{
				if (socket != null)
				{
					// EndAccept returns the connected socket, and the ServerSocket shares this
					// listener's LostQueueItems; receiving is not started here but left to
					// StartProcessing.
					ServerSocket serverSocket = new ServerSocket(this, socket.EndAccept(ar), LostQueueItems);

					if (CallerIF != null)
					{
						CallerIF.NewServerSocket(serverSocket);
					}
				}
			}
			catch (Exception e)
			{
				if (CallerIF != null)
				{
					CallerIF.AcceptFailed(e.Message);
				}
			}
		}

		public bool ListeningV4
		{
			get
			{
				// Null both before any start and after a stop or a failed start.
				return (socketV4 != null);
			}
		}

		public bool ListeningV6
		{
			get
			{
				return (socketV6 != null);
			}
		}

		public delegate void ListenerSocketReasonDelegate(string reason);

		public delegate void ServerSocketDelegate(ServerSocket socket);
	}
}
