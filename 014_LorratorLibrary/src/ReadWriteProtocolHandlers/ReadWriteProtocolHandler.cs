/*
 * Base for protocol handlers that frame data written to and read from a stream through callbacks;
 * SerialComms drives it, calling Write and then WriteComplete from its write callback, and
 * StartRead and then ReadComplete for each completed read.
 */
namespace Lorrator.Library.ReadWriteProtocolHandlers
{
	using System;

	public abstract class ReadWriteProtocolHandler
	{
		/// <summary>
		/// Volatile because SerialComms reads WriteInProgress on the sending thread in Send and on
		/// the callback thread after each write.
		/// </summary>
		private volatile bool writeInProgress;
		private bool writeError;

		// Client side responsibility to get the received data from the handler
		public abstract Object ReceivedData();
		public abstract int ReceivedDataLength { get; }

		public abstract byte[] ProcessTimer();

		public bool WriteInProgress { get { return writeInProgress; } protected set { writeInProgress = value; } }
		public bool WriteError { get { return writeError; } protected set { writeError = value; } }

		public virtual void ResetWriteError()
		{
			WriteError = false;
			WriteInProgress = false;
		}

		public abstract void Write(object data, IProtocolHandlerWrite stream, AsyncCallback callback, object state);
		public abstract void WriteComplete(IProtocolHandlerWrite stream, AsyncCallback callback, object state);
		public abstract void StartRead(IProtocolHandlerRead stream, AsyncCallback callback, object state);
		public abstract bool ReadComplete(int bytesRead, IProtocolHandlerRead stream, AsyncCallback callback, object state);
	}
}
