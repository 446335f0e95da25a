using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using ALRITRA.Library.Threading;
using ALRITRA.Library.ProtocolHandlers;

namespace ALRITRA.Library.Sockets.Connectionless
{
	/// <summary>
	/// UDP counterpart of BaseTcpSocket with the same single-in-flight send queue; receives go
	/// through UdpClient via the wrapper.
	/// </summary>
	public abstract class BaseUdpSocket : BaseSocket
	{
		private SocketState<BaseUdpSocket> socketState;

		private ManualResetEvent canSendEvent = new ManualResetEvent(true);

		private AsyncCallback sendCallback;

		private AsyncCallback receiveCallback;

		private volatile bool clearSendQueueOnShutdown;

		private UdpSocketWrapper socketWrapper = new UdpSocketWrapper();

		public GeneratedBufferDataProtocolHandler DataProtocolHandler { get; set; }

		public Socket Socket
		{
			get
			{
				return ActualSocket;
			}
			set
			{
				ActualSocket = value;
			}
		}

		internal UdpClient Client
		{
			set
			{
				socketWrapper.Client = value;
			}
		}

		protected SocketState<BaseUdpSocket> SocketState
		{
			get
			{
				return socketState;
			}
		}

		protected internal abstract IDataCallbackIF DataCallback { get; }

		protected BaseUdpSocket(ILostQueueItems lostQueueItems = null)
			: base(lostQueueItems)
		{
			socketState = new SocketState<BaseUdpSocket>();
			socketState.Socket = this;
			socketState.ShuttingDown = false;

			sendCallback = SendCallback_Static;
			receiveCallback = ReceiveCallback_Static;
		}

		public void Close()
		{
			Close(false, 0);
		}

		public void Close(bool clearSendQueue, int timeout)
		{
			clearSendQueueOnShutdown = clearSendQueue;
			socketState.ShuttingDown = true;

			// Returns at once if the last send finished, otherwise waits up to timeout for the
			// queue to empty, before the sockets are closed under it.
			canSendEvent.WaitOne(timeout);

			// The UdpClient is closed first; it may own the same socket as ActualSocket.
			if (socketWrapper.Client != null)
			{
				socketWrapper.Client.Close();
				socketWrapper.Client = null;
			}

			if (ActualSocket != null)
			{
				if (ActualSocket.Connected)
				{
					ActualSocket.Shutdown(SocketShutdown.Both);
				}

				ActualSocket.Close();
				ActualSocket = null;
			}

			// Anything still queued after the wait is discarded.
			SendQueue.Clear();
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
						// SendMutex makes the enqueue and the SendInProgress check one step, in
						// step with SendCallback.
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

						// Reported after the mutex is released so a handler calling Send again
						// does not run under the lock.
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

		private static void SendCallback_Static(IAsyncResult ar)
		{
			SocketState<BaseUdpSocket> state = ar.AsyncState as SocketState<BaseUdpSocket>;
			// Sends addressed to an end point carry a ConnectionLessInfo as state, with the socket
			// state inside it.
			if (state == null)
			{
				state = (ar.AsyncState as ConnectionLessInfo).SocketState as SocketState<BaseUdpSocket>;
			}
			if (!state.ShuttingDown)
			{
				state.Socket.SendCallback(ar);
			}
			else
			{
				// While shutting down, completions are acted on only when Close asked for the
				// queue to be flushed.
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

				if (!DataProtocolHandler.SendInProgress)
				{
					object packet = SendQueue.Dequeue();
					// A null dequeue marks an empty queue and signals Close that sending is
					// finished.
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
				// Released only if this thread took the mutex; releasing an unowned Mutex throws.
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
			SocketState<BaseUdpSocket> state = ar.AsyncState as SocketState<BaseUdpSocket>;
			if (!state.ShuttingDown)
			{
				state.Socket.ReceiveCallback(ar);
			}
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			try
			{
				// Only UdpReceivedPacket carries the datagram; any other result is treated as the
				// endpoint being closed.
				if (ar is UdpReceivedPacket)
				{
					UdpReceivedPacket info = (UdpReceivedPacket)ar;
					// A missing or empty buffer is reported as a close and no new receive is
					// started.
					if (info.Info.Buffer == null || info.Info.Buffer.Length == 0)
					{
						if (DataCallback != null)
						{
							DataCallback.RemoteEndPointClosed(this);
						}
					}
					else
					{
						// The handler needs the datagram info before ReceiveComplete, which only
						// receives its length.
						DataProtocolHandler.UseInfo(info.Info);

						// Call the protocol handler to complete the receive portion.
						if (DataProtocolHandler.ReceiveComplete(info.Info.Buffer.Length, socketWrapper, receiveCallback, socketState))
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
				else
				{
					if (DataCallback != null)
					{
						DataCallback.RemoteEndPointClosed(this);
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

		public delegate void BaseSocketDataDelegate(BaseUdpSocket socket, object data, int receivedDataLength);

		public delegate void BaseSocketDelegate(BaseUdpSocket socket);

		public delegate void BaseSocketReasonDelegate(BaseUdpSocket socket, string reason);
	}
}
