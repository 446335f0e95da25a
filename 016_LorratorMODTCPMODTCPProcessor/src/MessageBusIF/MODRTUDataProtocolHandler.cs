/*
 * Frames MODBUS RTU traffic over a socket connection. Send turns a request into an RTU frame with
 * MODPDU, or sends a raw byte array unchanged. It also records in the RTUPDU the transaction ID
 * and whether the request is a download. The reply is then read block by block, each block's size
 * coming from RTUPDU.NextBlockSize and each full block going to RTUPDU.ProcessData. When the next
 * size is zero, the frame is done and the last parsed object is the received data.
 */
using System;
using ALRITRA.Library.ProtocolHandlers;
using Lorrator.Library.DataEntities.Messages.MODBus;
using static Lorrator.Library.Hardware.HardwareLayout;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class MODRTUDataProtocolHandler : DataProtocolHandler
	{
		/// <summary>
		/// Bytes of the current frame across all its blocks, published as ReceivedDataLength once
		/// the frame ends.
		/// </summary>
		private volatile int totalLengthReceived;
		public override object ReceivedData { get; protected set; }
		private int receivedDataLength;
		public override int ReceivedDataLength
		{
			get { return receivedDataLength; }
		}

		public MODRTUDataProtocolHandler()
		{
		}

		private RTUPDU rtuPDU = new RTUPDU();

		public override void Send(object obj, IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
		{
			rtuPDU.DownloadRequest = false;

			byte[] buffer;
			if (obj is byte[])
			{
				buffer = obj as byte[];
				// A raw frame carries no transaction ID, so ushort.MaxValue is given to its reply.
				rtuPDU.TransactionID = ushort.MaxValue;
			}
			else
			{
				buffer = MODPDU.Create(obj, DeviceProtocol.ProtocolType.RTU);
				if (obj is MODBusRequest)
				{
					MODBusRequest request = obj as MODBusRequest;
					rtuPDU.TransactionID = request.TransactionID;
					// A read of 512 Registers is the download request, which lets RTUPDU take a
					// zero byte count as 1024 bytes.
					if (request.Read && request.Type == Function.Registers && request.Quantity == 512)
					{
						rtuPDU.DownloadRequest = true;
					}
				}
				else
				{
					rtuPDU.TransactionID = ushort.MaxValue;
				}
			}
			if (buffer != null)
			{
				SendInProgress = true;
				try
				{
					socket.BeginSend(buffer, 0, buffer.Length, callback, socketState);
				}
				catch
				{
					TransmitError = true;
					throw;
				}
			}
		}

		public override void SendComplete(IProtocolHandlerSend socket, AsyncCallback callback, object socketState)
		{
			SendInProgress = false;
		}

		private volatile int blockLengthToRead;
		private volatile int currentLengthRead;

		public override void StartReceive(IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
		{
			// At a frame start this is the 3 header bytes; the buffer only grows, so later blocks
			// reuse it.
			blockLengthToRead = rtuPDU.NextBlockSize();
			currentLengthRead = 0;
			totalLengthReceived = 0;
			if (receiveBuffer == null || receiveBuffer.Length < blockLengthToRead)
			{
				receiveBuffer = new byte[blockLengthToRead];
			}
			socket.BeginReceive(receiveBuffer, 0, blockLengthToRead, callback, socketState);
		}

		private byte[] receiveBuffer;

		public override bool ReceiveComplete(int bytesReceived, IProtocolHandlerReceive socket, AsyncCallback callback, object socketState)
		{
			bool retVal = false;
			totalLengthReceived += bytesReceived;
			currentLengthRead += bytesReceived;
			// A block counts as complete only when its full size has arrived; short reads carry on
			// at the offset already filled.
			if (blockLengthToRead == currentLengthRead)
			{
				// Intermediate blocks yield null; the CRC block yields the parsed response, and an
				// unknown function code yields a MalformedMODBusResponse.
				ReceivedData = rtuPDU.ProcessData(receiveBuffer, blockLengthToRead, null);

				blockLengthToRead = rtuPDU.NextBlockSize();
				currentLengthRead = 0;
				// After the CRC block NextBlockSize returns 0 and resets to the header state.
				// Example for a 2-register read: 3 header bytes, 4 data bytes and 2 CRC bytes,
				// total 9.
				if (blockLengthToRead == 0)
				{
					retVal = true;
					receivedDataLength = totalLengthReceived;
				}
				else
				{
					if (receiveBuffer == null || receiveBuffer.Length < blockLengthToRead)
					{
						receiveBuffer = new byte[blockLengthToRead];
					}
					socket.BeginReceive(receiveBuffer, 0, blockLengthToRead, callback, socketState);
				}
			}
			else
			{
				int nextLengthToRead = blockLengthToRead - currentLengthRead;
				socket.BeginReceive(receiveBuffer, currentLengthRead, nextLengthToRead, callback, socketState);
			}

			return retVal;
		}
	}
}
