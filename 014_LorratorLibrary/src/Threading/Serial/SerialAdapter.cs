/*
 * Turns each serial callback from SerialComms into a SerialMessage placed on a shared ThreadQueue,
 * so connection events and received data are handled by whichever thread drains that queue. That
 * thread can call StatusSerialMessage.UpdateState to feed a status back into
 * SerialComms.ChangeState: a read or write failure disconnects, ConnectComplete resets the send
 * queue and starts reading, and ConnectFailed records Disconnected.
 */
namespace Lorrator.Library.Threading.Serial
{
	using System;
	using Lorrator.Library.Serial;
	using ALRITRA.Library.Threading;

	public class SerialAdapter : ISerialIF, ISerialDataCallbackIF
	{
		protected ThreadQueue<SerialMessage> NotificationQueue { get; private set; }
		public SerialAdapter(ThreadQueue<SerialMessage> notificationQueue)
		{
			NotificationQueue = notificationQueue;
		}

		public void DataRead(SerialComms stream, object receivedData, int receivedDataLength)
		{
			// The handler's received object and its length are queued as given.
			NotificationQueue.Enqueue(new DataReadSerialMessage(stream, receivedData, receivedDataLength));
		}

		public void ReadFailed(SerialComms stream, string reason)
		{
			NotificationQueue.Enqueue(new StatusSerialMessage(stream, StatusSerialMessage.SerialStatusType.ReadFailed, reason));
		}

		public void WriteFailed(SerialComms stream, string reason)
		{
			NotificationQueue.Enqueue(new StatusSerialMessage(stream, StatusSerialMessage.SerialStatusType.WriteFailed, reason));
		}

		public void ConnectFailed(SerialComms stream, string reason)
		{
			NotificationQueue.Enqueue(new StatusSerialMessage(stream, StatusSerialMessage.SerialStatusType.ConnectFailed, reason));
		}

		public void ConnectComplete(SerialComms stream)
		{
			NotificationQueue.Enqueue(new StatusSerialMessage(stream, StatusSerialMessage.SerialStatusType.ConnectComplete));
		}
	}

	public class SerialMessage
	{
	}
	public class DataReadSerialMessage : SerialMessage
	{
		public object ReceivedData { get; private set; }
		public SerialComms Stream { get; private set; }

		public int ReceivedDataLength { get; private set; }
		public DataReadSerialMessage(SerialComms stream, object receivedData, int receivedDataLength)
		{
			Stream = stream;
			ReceivedData = receivedData;
			ReceivedDataLength = receivedDataLength;
		}
	}

	public class StatusSerialMessage : SerialMessage
	{
		public SerialComms Stream { get; private set; }
		public SerialStatusType Type { get; private set; }
		public string Reason { get; private set; }

		/// <summary>
		/// A status without a reason gets an empty string, not null.
		/// </summary>
		public StatusSerialMessage(SerialComms stream, SerialStatusType type) : this(stream, type, string.Empty)
		{			
		}

		public StatusSerialMessage(SerialComms stream, SerialStatusType type, string reason)
		{
			Stream = stream;
			Type = type;
			Reason = reason;
		}

		public void UpdateState()
		{
			// A message without a stream changes nothing.
			if(Stream != null)
			{
				// Disconnected is the default, which is the state ConnectFailed ends up with.
				SerialComms.ConnectionState stateResult = SerialComms.ConnectionState.Disconnected;

				switch(Type)
				{
				case SerialStatusType.WriteFailed:
				case SerialStatusType.ReadFailed:
					// Disconnecting makes ChangeState call Disconnect and then store Disconnected.
					stateResult = SerialComms.ConnectionState.Disconnecting;
					break;
				case SerialStatusType.ConnectComplete:
					stateResult = SerialComms.ConnectionState.Connected;
					break;
				}

				Stream.ChangeState(stateResult);
			}
		}

		public enum SerialStatusType
		{
			WriteFailed,
			ReadFailed,
			ConnectFailed,
			ConnectComplete,
		}
	}
}
