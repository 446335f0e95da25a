/*
 * Reassembles one MODBUS RTU reply from blocks read in turn, as a state machine used by both the
 * socket and serial RTU handlers. The caller alternates NextBlockSize, which says how many bytes
 * to read next, with ProcessData. ProcessData appends each block to the frame and sets the next
 * size from the function code and byte count. Once the CRC block arrives, the whole frame goes to
 * MODPDU for parsing; unknown function codes produce a MalformedMODBusResponse instead. The sender
 * sets TransactionID and DownloadRequest before the reply is read.
 */
using System;
using System.Collections.Generic;
using Lorrator.Library.DataEntities.Messages.MODBus;
using static Lorrator.Library.Hardware.HardwareLayout;
using Lorrator.Library.ReadWriteProtocolHandlers;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class RTUPDU
	{
		private enum ReadState
		{
			Header,
			Block2,
			CRC,
			LastBlock,
			CompletedRead,
			Error,
			ErrorComplete,
		}

		public bool DownloadRequest { get; set; }
		public UInt16 TransactionID { get; set; }
		public int AmountRequired { get; set; }

		/// <summary>
		/// Starts at Header, the enum's default value.
		/// </summary>
		private ReadState readState;
		/// <summary>
		/// Bytes of the current frame; NextBlockSize replaces it with a new list at each Header.
		/// </summary>
		private List<byte> fullPacket = new List<byte>();
		// Set from the function code in the header and kept for the CRC stage.
		private bool readRequest;

		internal object ProcessData(byte[] receiveBuffer, int blockLength, IProtocolWaiting waitingInterface)
		{
			object retVal;

			// Only blockLength bytes are taken, since the buffer can be larger than the block.
			for (int copy = 0; copy < blockLength; copy++)
			{
				fullPacket.Add(receiveBuffer[copy]);
			}

			retVal = null;

			switch (readState)
			{
				case ReadState.Header: 
					{
						// Taken as a read unless the function code is a write; exception replies
						// keep it true.
						readRequest = true;
						// Function code
						if ((receiveBuffer[1] & 0x80) != 0)
						{
							// Just the exception code, which came with the header
							readState = ReadState.CRC;
							// Plus CRC
							AmountRequired = 2;
						}
						else
						{
							// The header holds the unit ID, the function code and one more byte.
							// Codes with a byte count read that many bytes next, fixed-length
							// replies read three more, and the two CRC bytes come last. For
							// example, a function 6 reply is 3 + 3 + 2 = 8 bytes.
							switch (receiveBuffer[1])
							{
								case 0x1:
								case 0x2:
								case 0x3:
								case 0x17:
									// Byte count
									AmountRequired = receiveBuffer[2];
									readState = ReadState.LastBlock;
									break;
								case 0x4:
									// Byte count
									AmountRequired = receiveBuffer[2];
									if (DownloadRequest && AmountRequired == 0)
									{
										// Special case where the device will use zeroed byte count to indicate a 1024 bytes of data
										AmountRequired = 1024;
									}
									readState = ReadState.LastBlock;
									break;
								case 0x6:
								case 0xB:
									// 2 bytes of address and write data
									AmountRequired = 3;
									readState = ReadState.LastBlock;
									break;
								case 0x5:
								case 0xF:
								case 0x10:
									readRequest = false;
									// 2 bytes of address and quantity
									AmountRequired = 3;
									readState = ReadState.LastBlock;
									break;
								case 0x7:
									// The one byte of output data came with the header; just the CRC
									AmountRequired = 2;
									readState = ReadState.CRC;
									break;
								case 0xC:
									AmountRequired = receiveBuffer[2];
									readState = ReadState.LastBlock;
									break;
								default:
									// The rest of an unknown reply cannot be sized. Whatever the
									// waiting interface reports as available is read before the
									// frame is reported malformed. With no interface or nothing
									// waiting, it is reported malformed at once.
									AmountRequired = 0;
									if (waitingInterface != null)
									{
										int? available = waitingInterface.Waiting();
										if (available.HasValue)
										{
											AmountRequired = available.Value;
										}
									}
									if (AmountRequired == 0)
									{
										readState = ReadState.ErrorComplete;
										retVal = new MalformedMODBusResponse
											{
												Received = fullPacket.ToArray(),
												ReadRequest = readRequest
											};
									}
									else
									{
										readState = ReadState.Error;
									}
									break;
							}
						}
					}
					break;
				case ReadState.LastBlock: 
					{
						// The data block is done; only the CRC remains.
						AmountRequired = 2;
						readState = ReadState.CRC;
					}
					break;
				case ReadState.CRC: 
					{
						// Parsing from index 0 makes MODPDU's CRC check cover the whole frame.
						retVal = MODPDU.Create(fullPacket.ToArray(), 0, Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol.ProtocolType.RTU, DownloadRequest);
						if (retVal is MODBusResponse)
						{
							MODBusResponse response = (MODBusResponse)retVal;
							if (!readRequest)
							{
								// Ignore any returned data
								response.Read = false;
							}
							else if (response.Values != null && response.Values.Count == 0)
							{
								// Ignore nonsense request
								response.Read = false;
							}
							// The reply carries the ID recorded when the request was sent, or
							// ushort.MaxValue for raw frames.
							response.TransactionID = TransactionID;
						}
						// CompletedRead makes the next NextBlockSize return 0, which ends the
						// frame for the handler.
						AmountRequired = 0;
						readState = ReadState.CompletedRead;
					}
					break;
				case ReadState.CompletedRead: 
					{
						readState = ReadState.Header;
					}
					break;
				case ReadState.Error:
					{
						// Any extra bytes read in the Error state are kept in Received along with
						// the header.
						readState = ReadState.ErrorComplete;
						retVal = new MalformedMODBusResponse
							{
								Received = fullPacket.ToArray(),
								ReadRequest = readRequest
							};
					}
					break;
			}
			return retVal;
		}

		/// <summary>
		/// Returns 0 once after a frame or an error ends and moves back to Header, so the following
		/// call returns 3 and starts a new frame.
		/// </summary>
		internal int NextBlockSize()
		{
			int retVal = 0;

			switch (readState)
			{
				case ReadState.Header: 
					{
						retVal = 3;
						fullPacket = new List<byte>();
					}
					break;
				case ReadState.Block2:
				case ReadState.CRC:
				case ReadState.LastBlock: 
					{
						retVal = AmountRequired;
					}
					break;
				case ReadState.CompletedRead: 
					{
						readState = ReadState.Header;
					}
					break;
				case ReadState.Error: 
					{
						retVal = AmountRequired;
					}
					break;
				case ReadState.ErrorComplete:
					{
						readState = ReadState.Header;
						break;
					}
			}
			return retVal;
		}
	}
}
