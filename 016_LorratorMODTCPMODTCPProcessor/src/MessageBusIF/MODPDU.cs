/*
 * Converts between MODBUS request and response objects and their byte frames. A request becomes a
 * PDU led by the unit ID, bare for the MODBus protocol or followed by a two-byte CRC, low byte
 * first, for any other protocol. A response is read either as an RTU frame or as a frame behind
 * the eight header bytes used for MODBus. Its function code is mapped back to a read or write of a
 * data type, and for reads the register values are collected. For RTU the CRC is checked over the
 * whole array. The RTU protocol handlers call the request builder when sending, and RTUPDU calls
 * the response parser once a frame is fully read.
 */
using System;
using System.Collections.Generic;
using static Lorrator.Library.Hardware.HardwareLayout;
using Lorrator.Library.DataEntities.Messages.MODBus;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class MODPDU
	{
		/// <summary>
		/// Returns null for anything but a MODBusRequest, for a read of a type with no function
		/// code, and for a write the switch below does not build.
		/// </summary>
		internal static byte[] Create(object obj, DeviceProtocol.ProtocolType protocolType)
		{
			byte[] retVal = null;

			if (obj is MODBusRequest)
			{
				MODBusRequest request = (MODBusRequest)obj;

				byte? function = null;
				if (request.Read)
				{
					// Only these four read types map to a function code; any other type leaves
					// function empty and null is returned.
					switch (request.Type)
					{
						case Function.Coils:
							function = (byte)(1);
							break;
						case Function.DiscreteInputs:
							function = (byte)(2);
							break;
						case Function.HoldingRegisters:
							function = (byte)(3);
							break;
						case Function.Registers:
							function = (byte)(4);
							break;
					}
					
					if (function.HasValue)
					{
						if (protocolType == DeviceProtocol.ProtocolType.MODBus)
						{
							// Example: UnitID 1 reading 2 HoldingRegisters from 0x0010 gives 01 03
							// 00 10 00 02 for MODBus, and the same six bytes plus two CRC bytes
							// for RTU.
							retVal = new byte[6];
						}
						else
						{
							retVal = new byte[8];
						}
						retVal[0] = request.UnitID;
						retVal[1] = function.Value;
						retVal[2] = (byte)(request.Start >> 8);
						retVal[3] = (byte)(request.Start & 0xFF);
						retVal[4] = (byte)(request.Quantity >> 8);
						retVal[5] = (byte)(request.Quantity & 0xFF);
						
						if (protocolType != DeviceProtocol.ProtocolType.MODBus)
						{
							// The CRC covers the first six bytes and is stored low byte first.
							ushort crcValue = RTUCRC.Calculate(retVal, 0, retVal.Length - 2);
							retVal[6] = (byte)(crcValue & 0xFF);
							retVal[7] = (byte)(crcValue >> 8);
						}
					}
				}
				else
				{
					byte[] bodyBuffer = null;

					// Only Coils and Registers writes are built; any other write type leaves
					// bodyBuffer null, so null is returned.
					switch (request.Type)
					{
						case Function.Coils:
							// One coil value uses function 5 with a 5-byte body (function, address
							// word, value word); more values use function 15 with the coils packed
							// eight to a byte.
							if (request.Values != null && request.Values.Count == 1)
							{
								bodyBuffer = new byte[5];
								bodyBuffer[0] = (byte)(5);
								FillInBuffer(bodyBuffer, 1, request.Start, request.Values[0]);
							}
							else
							{
								// Function, start word, count word and byte count take six bytes,
								// then the packed coils. For example, 10 coils need (10+7)/8 = 2
								// bytes, giving an 8-byte body.
								bodyBuffer = new byte[6 + ((request.Values.Count + 7) / 8)];
								bodyBuffer[0] = (byte)(15);
								FillInBuffer(bodyBuffer, 1, request.Start, request.Values, true);
							}
							break;
						case Function.Registers:
							if (request.Values != null)
							{
								// Function 16 with two bytes per value: 3 values give 6 + 6 = 12
								// bytes. With no values list, nothing is built.
								bodyBuffer = new byte[6 + (request.Values.Count * 2)];
								bodyBuffer[0] = (byte)(16);
								FillInBuffer(bodyBuffer, 1, request.Start, request.Values);
							}
							break;
					}

					if (bodyBuffer != null)
					{
						if (protocolType != DeviceProtocol.ProtocolType.MODBus)
						{
							// The unit ID goes in front of the body and, for RTU, two CRC bytes
							// after it, computed over every byte before them.
							retVal = new byte[1 + bodyBuffer.Length + 2];
						}
						else
						{
							retVal = new byte[1 + bodyBuffer.Length];
						}

						retVal[0] = request.UnitID;

						Array.Copy(bodyBuffer, 0, retVal, 1, bodyBuffer.Length);

						if (protocolType != DeviceProtocol.ProtocolType.MODBus)
						{
							ushort crcValue = RTUCRC.Calculate(retVal, 0, retVal.Length - 2);
							retVal[retVal.Length - 2] = (byte)(crcValue & 0xFF);
							retVal[retVal.Length - 1] = (byte)(crcValue >> 8);
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Writes the start address and one value as big-endian words from index; used for the
		/// single-coil write.
		/// </summary>
		private static void FillInBuffer(byte[] bodyBuffer, int index, ushort start, ushort value)
		{
			bodyBuffer[index++] = (byte)(start >> 8);
			bodyBuffer[index++] = (byte)(start & 0xFF);
			bodyBuffer[index++] = (byte)(value >> 8);
			bodyBuffer[index++] = (byte)(value & 0xFF);
		}

		/// <summary>
		/// Writes the start and the value count as big-endian words, then a byte count and the
		/// data. The data is two bytes per register value, or packed coil bits when bytes is true.
		/// </summary>
		private static void FillInBuffer(byte[] bodyBuffer, int index, ushort start, List<ushort> values, bool bytes = false)
		{
			bodyBuffer[index++] = (byte)(start >> 8);
			bodyBuffer[index++] = (byte)(start & 0xFF);
			bodyBuffer[index++] = (byte)(values.Count >> 8);
			bodyBuffer[index++] = (byte)(values.Count & 0xFF);
			if (!bytes)
			{
				bodyBuffer[index++] = (byte)(2 * values.Count);
				foreach (ushort value in values)
				{
					bodyBuffer[index++] = (byte)(value >> 8);
					bodyBuffer[index++] = (byte)(value & 0xFF);
				}
			}
			else
			{
				// Eight coils a byte, the first coil in the lowest bit
				bodyBuffer[index++] = (byte)((values.Count + 7) / 8);
				for (int coil = 0; coil < values.Count; coil++)
				{
					// Only nonzero values set a bit; the new buffer starts zeroed, so zero values
					// need no write. Coil 9, for example, lands in byte 1, bit 1.
					if (values[coil] != 0)
						bodyBuffer[index + (coil / 8)] |= (byte)(1 << (coil % 8));
				}
			}
		}


		/// <summary>
		/// Parses a response whose frame begins at startIndex; downloading selects the download
		/// read layout. An out-of-range start or a protocol other than RTU or MODBus gives a
		/// response flagged CRCError, with type Unknown and nothing else filled.
		/// </summary>
		public static MODBusResponse Create(byte[] byteArray, int startIndex, DeviceProtocol.ProtocolType protocolType, bool downloading = false)
		{
			MODBusResponse response = new MODBusResponse();

			byte? function;
			switch (protocolType)
			{
				case DeviceProtocol.ProtocolType.RTU:
					{
						// RTU needs the unit ID and function code at startIndex and startIndex+1.
						if (startIndex >= 0 && startIndex + 1 < byteArray.Length)
						{
							response.UnitID = byteArray[startIndex++];
							function = byteArray[startIndex++];
						}
						else
						{
							function = null;
							response.CRCError = true;
							response.Type = Function.Unknown;
						}
						break;
					}
				case DeviceProtocol.ProtocolType.MODBus:
					{
						// Needs eight header bytes: the transaction ID comes from the first two
						// and the function code from index 7. The unit ID is not read here.
						if (startIndex >= 0 && startIndex + 7 < byteArray.Length)
						{
							response.TransactionID = (ushort)((byteArray[startIndex] << 8) | (byteArray[startIndex + 1]));
							function = byteArray[startIndex + 7];
							// Skip over the MODTCP header part of the message
							startIndex += 8;
						}
						else
						{
							function = null;
							response.CRCError = true;
							response.Type = Function.Unknown;
						}
						break;
					}
				default: 
					{
						function = null;
						response.CRCError = true;
						response.Type = Function.Unknown;
						break;
					}
			}
			
			if (function.HasValue)
			{
				// Codes 1 to 4 are reads. Codes 5 and 15 are coil writes, 6 a HoldingRegisters
				// write and 16 a Registers write.
				switch (function)
				{
					case (byte)(1):
						response.Read = true;
						response.Type = Function.Coils;
						break;
					case (byte)(2):
						response.Read = true;
						response.Type = Function.DiscreteInputs;
						break;
					case (byte)(3):
						response.Read = true;
						response.Type = Function.HoldingRegisters;
						break;
					case (byte)(4):
						response.Read = true;
						response.Type = Function.Registers;
						break;
					case (byte)(5):
						response.Read = false;
						response.Type = Function.Coils;
						break;
					case (byte)(15):
						response.Read = false;
						response.Type = Function.Coils;
						break;
					case (byte)(6):
						response.Read = false;
						response.Type = Function.HoldingRegisters;
						break;
					case (byte)(16):
						response.Read = false;
						response.Type = Function.Registers;
						break;
					default:
						// A code with the high bit set is an exception reply, and the byte after
						// it is the error code. Any other unknown code sets Error to 0 and leaves
						// the type unset.
						if ((function.Value & 0x80) == 0x80 && startIndex < byteArray.Length)
						{
							response.Error = byteArray[startIndex];
						}
						else
						{
							response.Error = 0;
						}
						break;
				}

				if (response.Read)
				{
					int dataCount;
					// Download layout: byte count, then a size word, then values up to the frame
					// end. RTU example: startIndex 2 and a 1031-byte array give (1031-2-3-2)/2 =
					// 512 values.
					if (downloading)
					{
						// After the byte count and the size word; RTU ends with two CRC bytes.
						dataCount = (byteArray.Length - startIndex - 3 - (protocolType == DeviceProtocol.ProtocolType.MODBus ? 0 : 2)) / 2;
						// Skips the byte count, then reads the size word, which is halved into
						// DownloadStructureSize.
						++startIndex;
						if (startIndex + 1 < byteArray.Length)
						{
							response.DownloadStructureSize = ((byteArray[startIndex++] << 8) | (byteArray[startIndex++])) / 2;
						}
						else
						{
							// With no room for the size word, no values are read.
							dataCount = 0;
						}
					}
					else
					{
						// Number of bytes divided by 2
						dataCount = startIndex < byteArray.Length ? byteArray[startIndex++] >> 1 : 0;
					}
					response.Values = new List<ushort>();
					int idx = startIndex;
					// Stops early if the array runs out, so a short frame yields fewer values
					// rather than an exception.
					while (dataCount-- > 0 && idx + 1 < byteArray.Length)
					{
						response.Values.Add((ushort)((byteArray[idx++] << 8) | byteArray[idx++]));
					}
				}

				if (protocolType != DeviceProtocol.ProtocolType.MODBus)
				{
					// The check runs from index 0 over the whole array, so the array must hold
					// exactly one RTU frame.
					response.CRCError = !RTUCRC.Check(byteArray, 0, byteArray.Length);
				}
				else
				{
					response.CRCError = false;
				}
			}

			return response;
		}
	}
}
