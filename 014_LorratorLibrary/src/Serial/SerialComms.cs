/*
 * Runs one serial port connection: Connect opens the port, and ChangeState(Connected) clears the
 * send queue and starts reading through the ReadWriteProtocolHandler. Send queues objects and
 * starts a write only when none is in progress; each completed write runs WriteCallback, which
 * lets the handler finish and then writes the next queued item, setting canSendEvent once the
 * queue is empty. Completed reads go to the handler, and each finished message is passed to
 * DataRead. Connect, write and read failures are reported through CallerIF, and the static
 * callbacks use the shared SerialState to find this instance and to skip work after Close.
 */
namespace Lorrator.Library.Serial
{
	using System;
	using System.Diagnostics;
	using System.IO.Ports;
	using System.Linq;
	using System.Runtime.Remoting.Messaging;
	using System.Threading;
	using ReadWriteProtocolHandlers;
	using ALRITRA.Library.Threading;
	
	public class SerialComms
	{
		private const string AlreadyConnected = "Already Connected";

		public delegate void SerialCommsDelegate(SerialComms serialComms);
		public delegate void SerialCommsReasonDelegate(SerialComms serialComms, string reason);

		public enum ConnectionState
		{
			Disconnected,
			Disconnecting,
			Connected,
			DoesNotExist,
		}

		/// <summary>
		/// One wrapper lasts as long as this object; Connect rebinds its Port each time.
		/// </summary>
		private readonly SerialWrapper streamWrapper = new SerialWrapper();
		private SerialState<SerialComms> streamState;
		private readonly ThreadQueue<Object> writeQueue;

		private AsyncCallback writeCallback;
		/// <summary>
		/// Guards writeQueue and the in-progress check shared by Send, WriteCallback and
		/// ResetTransmit.
		/// </summary>
		private readonly Mutex sendMutex = new Mutex();
		private AsyncCallback readCallback;
		private readonly object readAsyncLock = new object();
		private volatile bool clearSendQueueOnShutdown;
		/// <summary>
		/// Reset when Send starts a write and set when WriteCallback finds the queue empty; Close
		/// waits on it so that queued data can drain.
		/// </summary>
		private readonly ManualResetEvent canSendEvent = new ManualResetEvent(false);

		private SerialPort serialPort;

		private readonly TimePeriod connectionTimeout = new TimePeriod();
		public TimePeriod ConnectionTimeout
		{
			get { return connectionTimeout; }
		}
		public StopBits? StopBits { get; set; }
		/// <summary>
		/// Distinct from StreamState.ShuttingDown, which Close sets; only Disconnect reads this
		/// flag, and Disconnect closes and drops the port only while it is true.
		/// </summary>
		public bool ShuttingDown { private get; set; }
		public ISerialIF CallerIF { get; set; }
		public ConnectionState CurrentState { get; private set; }
		public string ComPort { get; private set; }

		public int Baudrate { get; set; } = 115200;
		public Parity Parity { get; set; } = Parity.Even;
		public int DataBits { get; set; } = 8;

		public SerialComms(string comPort, ILostQueueItems lostQueueItems = null)
		{
			ComPort = comPort;

			if (lostQueueItems != null)
			{
				writeQueue = new ThreadQueue<object>(string.Empty, lostQueueItems);
			}
			else
			{
				writeQueue = new ThreadQueue<object>();
			}

			streamState = new SerialState<SerialComms>
			{
				Stream = this,
				ShuttingDown = false
			};

			writeCallback = WriteCallback_Static;
			readCallback = ReadCallback_Static;
		}

		public ReadWriteProtocolHandler ProtocolHandler { get; set; }

		protected internal ISerialDataCallbackIF DataCallback
		{
			get { return CallerIF; }
		}

		public ConnectionState State
		{
			get { return CurrentState; }
		}

		protected SerialState<SerialComms> StreamState
		{
			get { return streamState; }
		}

		public void Connect()
		{
			StreamState.ShuttingDown = false;
			Exception ex = null;

			if (serialPort == null)
			{
				try
				{
					// A bit odd, actually opening SerialPort object doesn't fail even if the COM port doesn't exist!
					// See: https://connect.microsoft.com/VisualStudio/feedback/details/326014/serialport-can-be-opened-even-when-the-port-doesn-t-exist
					bool portExists = SerialPort.GetPortNames().Contains(ComPort);
					if (!portExists)
					{
						ex = new Exception($"Serial port {ComPort} does not exist");
					}
					else if (!StopBits.HasValue)
					{
						serialPort = new SerialPort(ComPort, Baudrate, Parity, DataBits);
					}
					else
					{
						serialPort = new SerialPort(ComPort, Baudrate, Parity, DataBits, StopBits.Value);
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine("Error creating comport: " + e.Message);
					ex = e;
				}

				if (serialPort != null)
				{
					try
					{
						serialPort.Open();
						int readTimeout = serialPort.ReadTimeout;

						streamWrapper.Port = serialPort;
						serialPort.DiscardInBuffer();
					}
					catch (Exception e)
					{
						Trace.WriteLine("Error opening com port: " + e.Message);
						ex = e;
						// A port that did not open is not kept, so the next Connect opens a new one.
						serialPort.Dispose();
						serialPort = null;
					}
				}
			}
			else
			{
				// An existing port is reused without being reopened: only the wrapper is rebound
				// and pending input is discarded.
				try
				{
					streamWrapper.Port = serialPort;
					serialPort.DiscardInBuffer();
				}
				catch (Exception e)
				{
					Trace.WriteLine("Error opening com port: " + e.Message);
					ex = e;
				}
			}

			// On failure, Disconnect sets Disconnected before ConnectFailed is raised; on success,
			// reading does not start here but when ConnectComplete leads to
			// ChangeState(Connected), for example through StatusSerialMessage.UpdateState.
			if (ex != null)
			{
				Disconnect();
				if (CallerIF != null) { CallerIF.ConnectFailed(this, ex.Message); }
			}
			else
			{
				CurrentState = ConnectionState.Connected;
				if (CallerIF != null) { CallerIF.ConnectComplete(this); }
			}
		}

		public void Close()
		{
			Close(false, 0);
		}

		public void Close(bool clearSendQueue, int timeout)
		{
			clearSendQueueOnShutdown = clearSendQueue;

			streamState.ShuttingDown = true;

			if (serialPort != null)
			{
				// Waits up to timeout milliseconds for canSendEvent; Close() passes 0, so it does
				// not wait for queued writes.
				canSendEvent.WaitOne(timeout);
				if (serialPort.IsOpen) { serialPort.Close(); }
				serialPort.Dispose();

				writeQueue.Clear();

				serialPort = null;
			}
		}

		public void StartProcessing()
		{
			try
			{
				if (!streamState.ShuttingDown && ProtocolHandler != null)
				{
					ProtocolHandler.StartRead(streamWrapper, readCallback, streamState);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Error in StartProcessing : " + e.Message);
			}
		}

		public void Send(object data)
		{
			if (!streamState.ShuttingDown
				&& ProtocolHandler != null
				&& !ProtocolHandler.WriteError)
			{
				sendMutex.WaitOne(); // This may be unnecessary - we may only be sending one thread at a time - but lets not take the chance
				writeQueue.Enqueue(data);

				Exception exception = null;
				// Enqueue followed by Dequeue keeps FIFO order: with no write in progress, the
				// oldest queued item is written, and WriteCallback sends the rest one by one.
				if (!ProtocolHandler.WriteInProgress)
				{
					canSendEvent.Reset();

					try
					{
						object next = writeQueue.Dequeue();
						ProtocolHandler.Write(next, streamWrapper, writeCallback, streamState);
					}
					catch (Exception e)
					{
						exception = e;
					}
				}
				sendMutex.ReleaseMutex();

				if (exception != null && DataCallback != null)
				{
					DataCallback.WriteFailed(this, exception.Message);
				}
			}
		}

		public void ProcessTimer()
		{
			if (ProtocolHandler != null)
			{
				// The handler decides whether the timer produces bytes; these are written straight
				// through the handler, not through writeQueue.
				byte[] response = ProtocolHandler.ProcessTimer();
				if (response != null)
				{
					try
					{
						ProtocolHandler.Write(response, streamWrapper, writeCallback, streamState);
					}
					catch (Exception e)
					{
						if (DataCallback != null)
						{
							DataCallback.WriteFailed(this, e.Message);
						}
					}
				}
			}
		}

		public void Disconnect()
		{
			if (ShuttingDown)
			{
				if (serialPort != null)
				{
					if (serialPort.IsOpen) { serialPort.Close(); }
					serialPort = null;
				}
			}

			CurrentState = ConnectionState.Disconnected;
		}

		public void ChangeState(ConnectionState newConnectionState)
		{
			switch (newConnectionState)
			{
				case ConnectionState.Disconnecting:
					Disconnect();
					// Disconnecting is a passing request: after Disconnect, the recorded state is
					// Disconnected.
					newConnectionState = ConnectionState.Disconnected;
					break;
				case ConnectionState.Connected:
					// Clearing the queue and the handler's error flags lets Send accept data again
					// after a failed write.
					ResetTransmit();
					StartProcessing();
					break;
			}

			CurrentState = newConnectionState;
		}

		protected void ResetTransmit()
		{
			sendMutex.WaitOne();
			writeQueue.Clear();
			sendMutex.ReleaseMutex();
			if (ProtocolHandler != null)
			{
				ProtocolHandler.ResetWriteError();
			}
		}

		private static void WriteCallback_Static(IAsyncResult ar)
		{
			SerialState<SerialComms> state = ar.AsyncState as SerialState<SerialComms>;

			// After Close, write completions are processed only if Close was asked to clear the
			// send queue; for example, Close(true, 2000) lets queued items keep writing until the
			// queue empties or 2000 ms pass, while Close(false, 0) stops the chain.
			if (!state.ShuttingDown)
			{
				state.Stream.WriteCallback(ar);
			}
			else
			{
				if (state.Stream.clearSendQueueOnShutdown)
				{
					state.Stream.WriteCallback(ar);
				}
			}
		}

		private void WriteCallback(IAsyncResult ar)
		{
			bool sendMutexLocked = false;
			try
			{
				// EndWrite runs before the mutex is taken; any exception it throws goes to
				// WriteFailed.
				streamWrapper.EndWrite(ar);

				sendMutex.WaitOne();
				// The flag tells the catch whether this thread owns the mutex, since releasing a
				// Mutex the thread does not own throws.
				sendMutexLocked = true;

				// If the handler leaves WriteInProgress true, no queued item is started here.
				ProtocolHandler.WriteComplete(streamWrapper, writeCallback, streamState);

				if (!ProtocolHandler.WriteInProgress)
				{
					// A null result is treated as an empty queue: the chain ends and canSendEvent
					// is set for Close.
					object next = writeQueue.Dequeue();
					if (next != null)
					{
						ProtocolHandler.Write(next, streamWrapper, writeCallback, streamState);
					}
					else
					{
						canSendEvent.Set();
					}

				}
				sendMutexLocked = false;
				sendMutex.ReleaseMutex();
			}
			catch (Exception e)
			{
				if (sendMutexLocked) { sendMutex.ReleaseMutex(); }

				if (DataCallback != null)
				{
					DataCallback.WriteFailed(this, e.Message);
				}
			}
		}

		private static void ReadCallback_Static(IAsyncResult ar)
		{
			SerialState<SerialComms> state = ar.AsyncState as SerialState<SerialComms>;

			if (!state.ShuttingDown)
			{
				state.Stream.ReadCallback(ar);
			}
		}

		private void ReadCallback(IAsyncResult ar)
		{
			// The lock keeps read completions from overlapping, so the handler sees them one at a
			// time.
			lock (readAsyncLock)
			{
				try
				{
					int bytesRead = streamWrapper.EndRead(ar);

					// When ReadComplete returns true, the handler's ReceivedData and
					// ReceivedDataLength go to DataRead; the handler also receives readCallback
					// and streamState, since StartProcessing is the only place here that begins
					// reading.
					if (ProtocolHandler.ReadComplete(bytesRead, streamWrapper, readCallback, streamState))
					{
						if (DataCallback != null)
						{
							DataCallback.DataRead(this, ProtocolHandler.ReceivedData(), ProtocolHandler.ReceivedDataLength);
						}
					}
				}
				catch (Exception e)
				{
					if (DataCallback != null)
					{
						DataCallback.ReadFailed(this, e.Message);
					}
				}
			}
		}
	}

	/// <summary>
	/// Async state passed with every read and write, which lets the static callbacks reach the
	/// owning SerialComms and see whether Close has run.
	/// </summary>
	public class SerialState<T>
	{
		public T Stream { get; set; }
		public bool ShuttingDown { get; set; }
	}

	/// <summary>
	/// Reads and writes run as asynchronous calls of the stream's blocking Read and Write, so a
	/// pending read never holds up a write (Mono's serial stream has no overlapped I/O, and the
	/// base Stream lets only one BeginRead/BeginWrite run at a time).
	/// </summary>
	internal class SerialWrapper : IProtocolHandlerWrite, IProtocolHandlerRead, IProtocolWaiting
	{
		internal SerialPort Port { get; set; }
	
		public IAsyncResult BeginWrite(byte[] buffer, int offset, int size, AsyncCallback callback, object state)
		{
			// BeginInvoke runs the blocking BaseStream.Write on a thread-pool thread and calls
			// callback when it returns.
			Action<byte[], int, int> write = Port.BaseStream.Write;
			return write.BeginInvoke(buffer, offset, size, callback, state);
		}

		/// <summary>
		/// Recovers the delegate from the AsyncResult to call EndInvoke, which rethrows any
		/// exception from the write.
		/// </summary>
		public void EndWrite(IAsyncResult ar)
		{
			((Action<byte[], int, int>)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
		}

		public IAsyncResult BeginRead(byte[] buffer, int offset, int size, AsyncCallback callback, object state)
		{
			Func<byte[], int, int, int> read = Port.BaseStream.Read;
			return read.BeginInvoke(buffer, offset, size, callback, state);
		}

		public int EndRead(IAsyncResult ar)
		{
			return ((Func<byte[], int, int, int>)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
		}

		public int? Waiting()
		{
			return Port.BytesToRead;
		}
	}
}
