using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using ALRITRA.Library.Threading;
using ALRITRA.Library.ProtocolHandlers;

namespace ALRITRA.Library.Sockets.Connection
{
	/// <summary>
	/// Base for TCP connections: outgoing data goes through SendQueue under SendMutex, and only one
	/// protocol-handler send is in flight at a time.
	/// </summary>
	public abstract class BaseTcpSocket : BaseSocket
	{
		private SocketWrapper socketWrapper = new SocketWrapper();

		private SocketState<BaseTcpSocket> socketState;

		/// <summary>
		/// Starts set, as nothing is pending; Send resets it before a send begins and SendCallback
		/// sets it once the queue runs dry, so Close can wait for pending data to drain.
		/// </summary>
		private ManualResetEvent canSendEvent = new ManualResetEvent(true);

		private AsyncCallback sendCallback;

		private AsyncCallback receiveCallback;

		/// <summary>
		/// Read from the completion thread in SendCallback_Static, hence volatile.
		/// </summary>
		private volatile bool clearSendQueueOnShutdown;

		public DataProtocolHandler DataProtocolHandler { get; set; }

		public bool NoDelay
		{
			get
			{
				return ActualSocket != null && ActualSocket.NoDelay;
			}
			set
			{
				if (ActualSocket != null)
				{
					ActualSocket.NoDelay = value;
				}
			}
		}

		public Socket Socket
		{
			get
			{
				return ActualSocket;
			}
			set
			{
				// The wrapper holds its own reference, so both must be updated together or the
				// protocol handler would send on the old socket.
				ActualSocket = value;
				socketWrapper.ActualSocket = ActualSocket;
			}
		}

		protected SocketState<BaseTcpSocket> SocketState
		{
			get
			{
				return socketState;
			}
		}

		protected internal abstract IDataCallbackIF DataCallback { get; }

		protected BaseTcpSocket(ILostQueueItems lostQueueItems = null)
			: base(lostQueueItems)
		{
			socketState = new SocketState<BaseTcpSocket>();
			socketState.Socket = this;
			socketState.ShuttingDown = false;

			// Delegates are created once and reused, so each BeginSend or BeginReceive does not
			// allocate a new one.
			sendCallback = SendCallback_Static;
			receiveCallback = ReceiveCallback_Static;
		}

		public void Close()
		{
			Close(false, 0);
		}

		/// <summary>
		/// The timeout is the most the caller waits for queued data to finish sending; with 0, as
		/// in Close(), the socket is closed at once.
		/// </summary>
		public void Close(bool clearSendQueue, int timeout)
		{
			clearSendQueueOnShutdown = clearSendQueue;
			// Set before closing so completion callbacks raised by the close are ignored instead
			// of acting on a null socket.
			socketState.ShuttingDown = true;

			if (ActualSocket != null)
			{
				// Returns at once unless a send is still pending.
				canSendEvent.WaitOne(timeout);

				if (ActualSocket.Connected)
				{
					ActualSocket.Shutdown(SocketShutdown.Both);
				}

				ActualSocket.Close();
				ActualSocket = null;

				SendQueue.Clear();
			}
		}

		public override void StartProcessing()
		{
			try
			{
				if (!socketState.ShuttingDown)
				{
					if (DataProtocolHandler != null)
					{
						DataProtocolHandler.StartReceive(socketWrapper, receiveCallback, socketState);
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error in StartProcessing : " + e.Message);
			}
		}

		public void Send(object data)
		{
			// If we are shutting down, or can't send anymore.
			// just ignore it.
			if (!socketState.ShuttingDown)
			{
				if (DataProtocolHandler != null)
				{
					if (!DataProtocolHandler.TransmitError)
					{
						// SendMutex guards both SendQueue and the SendInProgress check, so the
						// queue and the completion path cannot both start a send.
						SendMutex.WaitOne();

						// Add the packet to the send Queue.
						SendQueue.Enqueue(data);

						Exception sendException = null;

						// If we are not already sending then start sending the message block.
						if (!DataProtocolHandler.SendInProgress)
						{
							canSendEvent.Reset();

							// Attempt to send data.
							// Note that there should be data but just in case don't crash.
							try
							{
								object packet = SendQueue.Dequeue();
								DataProtocolHandler.Send(packet, socketWrapper, sendCallback, socketState);
							}
							catch (Exception e)
							{
								sendException = e;
							}
						}

						SendMutex.ReleaseMutex();

						// SendFailed is raised after the mutex is released, so a callback that
						// calls Send again does not run while the lock is held.
						if ((sendException != null) && (DataCallback != null))
						{
							DataCallback.SendFailed(this, sendException.Message);
						}
					}
				}
			}
		}

		protected override void ResetTransmit()
		{
			// The queue is cleared under the mutex first, so a concurrent SendCallback cannot
			// dequeue a packet that is being discarded.
			SendMutex.WaitOne();

			// Clear all packets on the SendQueue because we will 
			// never be able to send them now, without disconnecting and
			// reconnecting.
			SendQueue.Clear();

			SendMutex.ReleaseMutex();

			// Reset the protocol handler to again continue sending
			// blocks.  
			if (DataProtocolHandler != null)
			{
				DataProtocolHandler.ResetTransmitError();
			}
		}

		/// <summary>
		/// While shutting down, completions are processed only when the caller asked for the queue
		/// to be flushed; otherwise they are dropped.
		/// </summary>
		private static void SendCallback_Static(IAsyncResult ar)
		{
			SocketState<BaseTcpSocket> state = ar.AsyncState as SocketState<BaseTcpSocket>;
			if (!state.ShuttingDown)
			{
				state.Socket.SendCallback(ar);
			}
			else
			{
				if (state.Socket.clearSendQueueOnShutdown)
				{
					state.Socket.SendCallback(ar);
				}
			}
		}

		private void SendCallback(IAsyncResult ar)
		{
			bool mutexLocked = false;
			try
			{
				ActualSocket.EndSend(ar);

				SendMutex.WaitOne();
				mutexLocked = true;

				// Call the protocol handler to complete the send portion.
				DataProtocolHandler.SendComplete(socketWrapper, sendCallback, socketState);

				// SendInProgress still true means the handler has more of the current packet to
				// send and has already issued the next BeginSend.
				if (!DataProtocolHandler.SendInProgress)
				{
					object packet = SendQueue.Dequeue();
					// A null packet is taken as an empty queue, which releases anyone waiting in
					// Close.
					if (packet != null)
					{
						DataProtocolHandler.Send(packet, socketWrapper, sendCallback, socketState);
					}
					else
					{
						canSendEvent.Set();
					}
				}

				// Leave Mutex it is safe.
				mutexLocked = false;
				SendMutex.ReleaseMutex();
			}
			catch (Exception e)
			{
				// The mutex is released only if this thread took it, because releasing an unowned
				// Mutex throws.
				if (mutexLocked)
				{
					SendMutex.ReleaseMutex();
				}

				if (DataCallback != null)
				{
					DataCallback.SendFailed(this, e.Message);
				}
			}
		}

		private static void ReceiveCallback_Static(IAsyncResult ar)
		{
			SocketState<BaseTcpSocket> state = ar.AsyncState as SocketState<BaseTcpSocket>;
			if (!state.ShuttingDown)
			{
				state.Socket.ReceiveCallback(ar);
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			try
			{
				int bytesReceived = ActualSocket.EndReceive(ar);
				// A zero-byte receive on TCP means the peer closed its side, so no further receive
				// is started.
				if (bytesReceived == 0)
				{
					if (DataCallback != null)
					{
						DataCallback.RemoteEndPointClosed(this);
					}
				}
				else
				{
					// Call the protocol handler to complete the receive portion.
					if (DataProtocolHandler.ReceiveComplete(bytesReceived, socketWrapper, receiveCallback, socketState))
					{
						// If protocol handler called back above then complete process.
						if (DataCallback != null)
						{
							DataCallback.DataReceived(this, DataProtocolHandler.ReceivedData, DataProtocolHandler.ReceivedDataLength);
						}

						// Start Receive of next packet.
						DataProtocolHandler.StartReceive(socketWrapper, receiveCallback, socketState);
					}
				}
			}
			catch (Exception e)
			{
				if (DataCallback != null)
				{
					DataCallback.ReceiveFailed(this, e.Message);
				}
			}
		}

		public delegate void BaseSocketDataDelegate(BaseTcpSocket socket, object data, int receivedDataLength);

		public delegate void BaseSocketDelegate(BaseTcpSocket socket);

		public delegate void BaseSocketReasonDelegate(BaseTcpSocket socket, string reason);
	}
}
