namespace Lorrator.Library.ReadWriteProtocolHandlers
{
	using System;

	/// <summary>
	/// Lets a read/write protocol handler write to a stream without holding the stream.
	/// </summary>
	public interface IProtocolHandlerWrite
	{
		IAsyncResult BeginWrite(byte[] buffer, int offset, int size, AsyncCallback callback, object state);
	}

	/// <summary>
	/// Lets a read/write protocol handler read from a stream without holding the stream.
	/// </summary>
	public interface IProtocolHandlerRead
	{
		IAsyncResult BeginRead(byte[] buffer, int offset, int size, AsyncCallback callback, object state);
	}

	/// <summary>
	/// How many received bytes wait to be read, where the stream can tell.
	/// </summary>
	public interface IProtocolWaiting
	{
		int? Waiting();
	}
}
