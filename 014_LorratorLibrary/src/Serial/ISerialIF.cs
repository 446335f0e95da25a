namespace Lorrator.Library.Serial
{
	/// <summary>
	/// Called back by SerialComms with received data and read or write failures.
	/// </summary>
	public interface ISerialDataCallbackIF
	{
		void DataRead(SerialComms serial, object receivedData, int receivedDataLength);
		void ReadFailed(SerialComms serial, string reason);
		void WriteFailed(SerialComms serial, string reason);
	}

	/// <summary>
	/// Called back by SerialComms when opening the port fails or completes, and with its data.
	/// </summary>
	public interface ISerialIF : ISerialDataCallbackIF
	{
		void ConnectFailed(SerialComms serial, string reason);
		void ConnectComplete(SerialComms serial);
	}
}
