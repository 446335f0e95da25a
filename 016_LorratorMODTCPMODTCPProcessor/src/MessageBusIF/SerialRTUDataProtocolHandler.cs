/*
 * Frames MODBUS RTU traffic over a serial port, reading without a break and queueing each parsed
 * reply. Write builds the frame the same way as the socket RTU handler and records it as
 * outstanding for 1000 ms. The outstanding write is dropped by ProcessTimer once that time passes,
 * or by a completed reply. Reads go block by block through the RTUPDU, passing the port as a
 * waiting interface when it offers one. Whenever a frame ends, the next header read starts
 * straight away. ReceivedData hands out queued replies oldest first, under the lock shared with
 * the read path.
 */
using System;
using System.Collections.Generic;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.ReadWriteProtocolHandlers;
using ALRITRA.Library.Threading;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class SerialRTUDataProtocolHandler : ReadWriteProtocolHandler
	{
		private volatile int totalLengthReceived;
		private int receivedDataLength;
		private byte[] receiveBuffer;
		private byte[] outstandingWrite;
		private TimePeriod transmitTimeout = new TimePeriod();

		/// <summary>
		/// Returns null when nothing is queued.
		/// </summary>
		public override object ReceivedData()
		{
			object retVal;
			lock(receivedMutex)
			{
				if (receivedDataList.Count == 0)
				{
					retVal = null;
				}
				else
				{
					retVal = receivedDataList[0];
					receivedDataList.RemoveAt(0);
				}
			}
			return retVal;
		}

		public override int ReceivedDataLength
		{
			get { return receivedDataLength; }
		}

		public SerialRTUDataProtocolHandler()
		{
		}

		private RTUPDU rtuPDU = new RTUPDU();

		/// <summary>
		/// Always returns null; its only effect is to expire the outstanding write.
		/// </summary>
		public override byte[] ProcessTimer()
		{
			if (outstandingWrite != null)
			{
				if(transmitTimeout.HasElapsed)
				{
					outstandingWrite = null;
				}
			}
			return null;
		}

		public override void Write(object obj, IProtocolHandlerWrite port, AsyncCallback callback, object state)
		{
			rtuPDU.DownloadRequest = false;

			byte[] buffer;
			if (obj is byte[])
			{
				buffer = obj as byte[];
				rtuPDU.TransactionID = ushort.MaxValue;
			}
			else
			{
				buffer = MODPDU.Create(obj, Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol.ProtocolType.RTU);
				if (obj is MODBusRequest)
				{
					MODBusRequest request = (MODBusRequest)obj;
					rtuPDU.TransactionID = request.TransactionID;
					// A read of 512 Registers marks a download, so RTUPDU treats a zero byte count
					// as 1024 bytes.
					if (request.Read && request.Type == Library.Hardware.HardwareLayout.Function.Registers && request.Quantity == 512)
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
				try
				{
					port.BeginWrite(buffer, 0, buffer.Length, callback, state);
					// Recorded only after BeginWrite returns; if BeginWrite throws, WriteError is
					// set and the exception rethrown.
					outstandingWrite = buffer;
					transmitTimeout.InitialiseFromMilliseconds(1000);
				}
				catch
				{
					WriteError = true;
					throw;
				}
			}
		}

		public override void WriteComplete(IProtocolHandlerWrite port, AsyncCallback callback, object state)
		{
			WriteInProgress = false;
		}

		public override void StartRead(IProtocolHandlerRead port, AsyncCallback callback, object state)
		{
			// With no port, nothing is read.
			if (port != null)
			{
				blockLengthToRead = rtuPDU.NextBlockSize();
				currentLengthRead = 0;
				totalLengthReceived = 0;
				if (receiveBuffer == null || receiveBuffer.Length < blockLengthToRead)
				{
					receiveBuffer = new byte[blockLengthToRead];
				}
				port.BeginRead(receiveBuffer, 0, blockLengthToRead, callback, state);
			}
		}

		private volatile int blockLengthToRead;
		private volatile int currentLengthRead;
		private List<object> receivedDataList = new List<object>();
		private object receivedMutex = new object();

		public override bool ReadComplete(int bytesRead, IProtocolHandlerRead port, AsyncCallback callback, object state)
		{
			bool retVal = false;
			if (port != null)
			{
				totalLengthReceived += bytesRead;
				currentLengthRead += bytesRead;
				if (blockLengthToRead == currentLengthRead)
				{
					// The port is passed only when it implements IProtocolWaiting. Otherwise null
					// is passed, and an unknown function code is reported malformed at once.
					object rtuResponseObject = rtuPDU.ProcessData(receiveBuffer, blockLengthToRead, port as IProtocolWaiting);
					if (rtuResponseObject != null)
					{
						lock (receivedMutex)
						{
							receivedDataList.Add(rtuResponseObject);
						}
						// True means this block finished a reply or malformed frame and queued it.
						retVal = true;
					}

					blockLengthToRead = rtuPDU.NextBlockSize();
					currentLengthRead = 0;
					// Zero ends the frame. The second NextBlockSize call, now at Header, returns 3
					// and clears the frame buffer, so reading goes on with the next reply.
					if (blockLengthToRead == 0)
					{
						receivedDataLength = totalLengthReceived;
						blockLengthToRead = rtuPDU.NextBlockSize();
						outstandingWrite = null;
					}
					if (receiveBuffer == null || receiveBuffer.Length < blockLengthToRead)
					{
						receiveBuffer = new byte[blockLengthToRead];
					}
					// A zero size starts no further read.
					if(blockLengthToRead > 0)
					{
						port.BeginRead(receiveBuffer, 0, blockLengthToRead, callback, state);
					}
				}
				else
				{
					// A short read resumes at the offset already filled, asking only for the
					// missing bytes.
					port.BeginRead(receiveBuffer, currentLengthRead, blockLengthToRead - currentLengthRead, callback, state);
				}
			}
			return retVal;
		}
	}
}
