/*
 * Keeps a copy of one device's 123-register table and turns it into decoded test readings and
 * queued register writes. Reads enter through UpdateRegisters. Normal then loads the status
 * registers into CurrentInfo and decodes settings, serial, test number, reference, date and alarms
 * according to that status. It reads counts and environment values only while a result is ready to
 * process. Decoded values live in a private DeviceModel and are exposed through read-only
 * DeviceInfo properties. Writes go the other way: AddWriteAction queues payloads,
 * ProcessWriteActions binds them into the table and sets NeedToWrite, ChangedRegisters returns the
 * span to send, and ResetWrite clears the flag.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using Lorrator.Library.Hardware;
using Lorrator.MODTCP;
using Lorrator.StatusLibrary;
using System.Diagnostics;
using Lorrator.Library.Helpers;
using Lorrator.LPACommandLibrary;
using Lorrator.MODTCP.MODTCPProcessor.Control.WriteMessages;
using ALRITRA.Library.Threading;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
	/// <summary>
	/// Holds one device's register table and decoded state. DeviceID keeps only the low byte of the
	/// address given, while LogicalSerialNumber can report a substitute ID in place of the hardware
	/// serial.
	/// </summary>
	internal class DeviceInfo
	{
		/// <summary>
		/// Size of the register table. Every offset used below, including the fixed offsets 2, 97
		/// and 98, must be below it, and UpdateRegisters ignores any block that would run past it.
		/// </summary>
		private const int numberOfRegisters = 123;
		public uint? LatestDownloadedTimeStamp {get; private set;}
		public int? LatestDownloadedTestNumber {get; private set;}
		public byte DeviceID {get; private set;}
		public int? CurrentTestNumber
		{
			get
			{
				return this.currentTestNumber;
			}
			private set
			{
				// A new value moves the old one into LastTestNumber; when LastTestNumber is null
				// it is taken as one below the new value. Example: null to 10 gives Last 9, then
				// 11 gives Last 10. Setting the same value changes nothing. Coming back from null
				// leaves LastTestNumber null until the next change.
				if ( this.currentTestNumber != value)
				{
					if (this.LastTestNumber == null)
					{
						this.LastTestNumber = value == null ? null : value - 1;
					}
					else
					{
						this.LastTestNumber = this.currentTestNumber;
					}
					
					this.currentTestNumber = value;
				}
			}
		}
		public int? LastTestNumber {get; private set;}
		private int? currentTestNumber;
		/// <summary>
		/// Decoded counts, one per count slot. Null until a result is processed with a value in the
		/// first count register, and set back to null when that register has none.
		/// </summary>
		public int[] CurrentCounts {get; private set;}
		/// <summary>
		/// Indexed by RegisterOffset values. ChangedRegisters treats any entry whose Reference and
		/// Local differ as pending output.
		/// </summary>
		private Register[] HWRegisters;
		/// <summary>
		/// Set when a write bind reports a change and kept true until ResetWrite; ChangedRegisters
		/// returns nothing while it is false.
		/// </summary>
		public bool NeedToWrite { get; private set; }
		public DownloadCache PreviousCache { get; set; }
		public DownloadCache CurrentDownloadCache { get; set; }
		/// <summary>
		/// True when register 2 reads 3016 or more; UpdateTestTimeStamp reads the timestamp only
		/// when this is true.
		/// </summary>
		public bool ValidSoftware { get; private set; }

		public DateTime? LastResultDateTimeProcessed { get; set; }

		/// <summary>
		/// Starting state before the first Normal. CheckTestStatus overwrites Status, StatusFlags
		/// and PercentageCompletex10 on each cycle, and ResultAvailable starting at None lets the
		/// first readable result move to CanProcess.
		/// </summary>
		public StatusResult CurrentInfo { get; set; } = new StatusResult
		{
			Status = Library.Hardware.HardwareLayout.Status.Testing,
			PercentageCompletex10 = 1000,
			ResultAvailable = StatusResult.NewResultState.None,
			StatusFlags = Library.Hardware.HardwareLayout.StatusFlags.ResultValid,
		};

		/// <summary>
		/// Store of decoded values; the pass-through properties below only read it, and only the
		/// update methods in this class write it.
		/// </summary>
		private DeviceModel deviceModel = new DeviceModel();

		public int LEDLevel
		{
			get
			{
				return deviceModel.LEDLevel;
			}
		}

		public int FlowIndication
		{
			get
			{
				return deviceModel.FlowIndication;
			}
		}

		public int Temperaturex100
		{
			get
			{
				return deviceModel.Temperaturex100;
			}
		}

		public int TestCompletionx10
		{
			get
			{
				return deviceModel.TestCompletionx10;
			}
		}

		public HardwareAlarm.AlarmType CountAlarm
		{
			get
			{
				return deviceModel.CountAlarm;
			}
		}

		public HardwareAlarm.AlarmType WaterAlarm
		{
			get
			{
				return deviceModel.WaterAlarm;
			}
		}

		public HardwareAlarm.AlarmType TemperatureAlarm
		{
			get
			{
				return deviceModel.TemperatureAlarm;
			}
		}

		public HardwareAlarm.AlarmType BatteryAlarm
		{
			get
			{
				return deviceModel.BatteryAlarm;
			}
		}

		public TimePeriod TestUpdate { get; set; } = null;

		public int RHx100
		{
			get
			{
				return deviceModel.RHx100;
			}
		}

		public uint? HardwareSerialNumber
		{
			get
			{
				return deviceModel.SerialNumber;
			}
		}

		public string TestReference
		{
			get
			{
				return deviceModel.TestReference;
			}
		}

		public uint? TestTimeStamp
		{
			get
			{
				return deviceModel.TestTimeStamp;
			}
		}

		public int TestDuration
		{
			get
			{
				return deviceModel.TestDuration;
			}
		}

		public int TestInterval
		{
			get
			{
				return deviceModel.TestInterval;
			}
		}

		private uint? substituteID;
		/// <summary>
		/// A substitute ID given to the constructor takes precedence over the hardware serial, even
		/// when the hardware serial is known.
		/// </summary>
		public uint? LogicalSerialNumber
		{
			get
			{
				return this.substituteID ?? deviceModel.SerialNumber;
			}
		}

		/// <summary>
		/// Last non-zero device date read. TestDateTime is filled only on the cycle in which this
		/// changes.
		/// </summary>
		public uint TestDateTimeStamp { get; private set; }
		public DateTime? TestDateTime { get; private set; }
		/// <summary>
		/// First-in, first-out queue of write payloads drained by ProcessWriteActions; entries of
		/// any type are accepted.
		/// </summary>
		private List<object> writeActionList = new List<object>();

		/// <summary>
		/// Only the low byte of actualID is kept, so 300 becomes 44. Registers exist before
		/// anything can read them, and progress starts out as not seen.
		/// </summary>
		public DeviceInfo(UInt32 actualID, uint? substituteID)
		{
			DeviceID = (byte)actualID;
			this.substituteID = substituteID;
			CreateRegisters();
			ResetProgress();
			NeedToWrite = false;

			PreviousCache = new DownloadCache();
			CurrentDownloadCache = new DownloadCache();
		}

		/// <summary>
		/// Replaces the whole table with fresh registers, so a call after construction drops every
		/// read value and every pending write value.
		/// </summary>
		public void CreateRegisters()
		{
			HWRegisters = new Register[numberOfRegisters];
			for(int x =0; x < numberOfRegisters; x++)
			{
				HWRegisters[x] = new Register();
			}
			
		}

		public void ResetProgress()
		{
			// ushort.MaxValue marks no progress seen; Normal sets it again whenever the device is
			// not testing.
			this.lastProgress = ushort.MaxValue;
		}

		/// <summary>
		/// The first call always records its values. Later calls record only a strictly newer
		/// timestamp, so an equal or older download leaves all three values alone. Each record also
		/// goes through the CurrentTestNumber setter, which shifts LastTestNumber.
		/// </summary>
		public void UpdateLatestDownloadedTimeStampAndTestNumber(uint timestamp,
																	int testNumber)
		{
			if ( LatestDownloadedTimeStamp == null)
			{
				LatestDownloadedTimeStamp = timestamp;
				LatestDownloadedTestNumber = testNumber;
				CurrentTestNumber = testNumber;

				return;
			}

			if (timestamp > LatestDownloadedTimeStamp.Value)
			{
				LatestDownloadedTimeStamp = timestamp;
				LatestDownloadedTestNumber = testNumber;
				CurrentTestNumber = testNumber;
			}
		}

		/// <summary>
		/// Builds one int per count slot from register pairs, high word first, from the Local
		/// values with no null check. Example: 0x0001 and 0x0002 give 65538. A high word of 0x8000
		/// or more gives a negative int.
		/// </summary>
		public int[] Result()
		{
			int[] results = new int[Library.Hardware.HardwareLayout.CountCount];
			int rpos = (int)Library.Hardware.HardwareLayout.RegisterOffset.ParticleCounts;
			for (int pos = 0; pos < Library.Hardware.HardwareLayout.CountCount; pos++)
			{
				results[pos] = (HWRegisters[rpos].Local << 16) | (HWRegisters[rpos + 1].Local & 0xffff);
				rpos += 2;
			}
		
			return results;
		}

		/// <summary>
		/// Copies a block read from the device into the table, with values[0] going to register
		/// start. Example: start 100 and count 30 end at 129, past the 123-register table, so
		/// nothing is applied. A count of 0 applies nothing, and values beyond count are ignored.
		/// </summary>
		public void UpdateRegisters(ushort start, ushort count, ushort[] values)
		{
			if ( values != null
				&& values.Length > 0)
			{
				var regEnd = (int) start + count - 1;
				var readEnd = (int)count - 1;
				// The block is applied only when its last register is in the register table and
				// count - 1 is below the length of the values array; otherwise the whole read is
				// ignored.
				if ( regEnd < HWRegisters.Length
					&& readEnd < values.Length)
				{  
					for(int x = start; x < start + count; x++)
					{
						try
						{
							HWRegisters[x].UpdateFromDevice(values[x - start]);
						}

						catch(Exception e)
						{
							throw e;
						}
					}
				}
			}
		}

		ushort lastProgress;
		
		/// <summary>
		/// One processing cycle, run after the registers have been refreshed from a read.
		/// CheckTestStatus must come first because UpdateFromDeviceRead switches on the Status it
		/// sets. Test-complete values are read only while ResultAvailable is CanProcess.
		/// </summary>
		public void Normal()
		{
			
			CheckTestStatus();
			UpdateFromDeviceRead();

			if ( CurrentInfo.ResultAvailable == StatusResult.NewResultState.CanProcess)
			{
				UpdateFromDeviceReadTestComplete();
				Result();
			}

			// While testing, the reported completion is copied into the model so TestCompletionx10
			// follows progress; otherwise progress goes back to not seen.
			if ( CurrentInfo.Testing)
			{
				var progress = CurrentInfo.PercentageCompletex10;
				lastProgress = progress;

				deviceModel.TestCompletionx10 = progress;
			}
			else
			{
				lastProgress = ushort.MaxValue;
			}
		}

		/// <summary>
		/// Loads status, flags and completion from the Local values straight into CurrentInfo, then
		/// moves ResultAvailable on.
		/// </summary>
		private void CheckTestStatus()
		{
			CurrentInfo.Status = (Library.Hardware.HardwareLayout.Status)HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.StatusRegister].Local;
			CurrentInfo.StatusFlags = (Library.Hardware.HardwareLayout.StatusFlags)HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.StatusFlags].Local;
			CurrentInfo.PercentageCompletex10 = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestCompletionx10].Local;
			if( CurrentInfo.CanReadResult)
			{
				// A result moves None to CanProcess while the device reports it readable;
				// Processed returns to None only after the device stops reporting it, so a result
				// is not picked up twice. A result not taken while it was reported (a state that
				// does not take results saw it; it is in the log) is dropped then too, so it is not
				// taken later from the registers of the next test.
				if ( CurrentInfo.ResultAvailable == StatusResult.NewResultState.None)
				{
					CurrentInfo.ResultAvailable = StatusResult.NewResultState.CanProcess;
				}
			}
			else
			{
				 if (CurrentInfo.ResultAvailable != StatusResult.NewResultState.None)
				{
					CurrentInfo.ResultAvailable = StatusResult.NewResultState.None;
				}
			}
		}

		private void UpdateFromDeviceRead()
		{
			// Software validity is refreshed first because the timestamp read in the Waiting and
			// Testing case depends on it.
			UpdateValidSoftwareFromDevice();

			// Ready reads only the settings and serial; Waiting and Testing also read test number,
			// reference, date, flags and timestamp. Other states read nothing beyond the software
			// version.
			switch( CurrentInfo.Status)
			{
				case Library.Hardware.HardwareLayout.Status.Ready:
				{
					// Duration is read before the interval because an interval shorter than the
					// duration is stored as 0.
					UpdateIntFromDevice16(Library.Hardware.HardwareLayout.RegisterOffset.TestDuration,x => deviceModel.TestDuration = x);
					UpdateTestIntervalFromDevice(deviceModel.TestDuration);
					UpdateSerialNumberFromDevice();
					break;
				}

				case Library.Hardware.HardwareLayout.Status.Waiting:
				case Library.Hardware.HardwareLayout.Status.Testing:
				{
					UpdateIntFromDevice16(Library.Hardware.HardwareLayout.RegisterOffset.TestDuration,
						x => deviceModel.TestDuration = x);
					UpdateTestIntervalFromDevice(deviceModel.TestDuration);
					UpdateSerialNumberFromDevice();
					UpdateTestNumberFromDevice();
					UpdateTestReferenceFromDevice();
					UpdateTestDateTimeFromDevice();
					UpdateStatusFromDevice();
					UpdateTestTimeStamp();
					break;
				}
			}
		}

		/// <summary>
		/// Reports the count, water and temperature alarms from the last status decode.
		/// BatteryAlarm is not in this list and is read through its own property.
		/// </summary>
		public List<HardwareAlarm> GenerateAlarmList()
		{
			return new List<HardwareAlarm>
			{
				new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerCount, deviceModel.CountAlarm),
				new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerWater, deviceModel.WaterAlarm),
				new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerTemperature, deviceModel.TemperatureAlarm)
			};
		}

		/// <summary>
		/// A sensor register with no value comes through as int.MinValue, and a missing first count
		/// register makes CurrentCounts null.
		/// </summary>
		private void UpdateFromDeviceReadTestComplete()
		{
			UpdateCountsFromDevice();
			UpdateIntFromDevice16(Library.Hardware.HardwareLayout.RegisterOffset.Temperaturex100,x => deviceModel.Temperaturex100 = x);
			UpdateIntFromDevice16(Library.Hardware.HardwareLayout.RegisterOffset.RHx100,x => deviceModel.RHx100 = x);
			UpdateIntFromDeviceU16(Library.Hardware.HardwareLayout.RegisterOffset.FlowIndication,x => deviceModel.FlowIndication = x);
			UpdateIntFromDeviceU16(Library.Hardware.HardwareLayout.RegisterOffset.LEDLevel,x => deviceModel.LEDLevel = x);
			UpdateIntFromDeviceU16(Library.Hardware.HardwareLayout.RegisterOffset.TestCompletionx10, x => deviceModel.TestCompletionx10 = x);
		}

		/// <summary>
		/// Reads one register as signed: the value is cast to short, so 0xFFF6 gives -10. A missing
		/// value passes defaultValue or, without one, int.MinValue.
		/// </summary>
		private void UpdateIntFromDevice16(Library.Hardware.HardwareLayout.RegisterOffset offset, Action<int> setter, int? defaultValue = null)
		{
			var newValue = HWRegisters[(int)offset].ReadRegister();
			if ( newValue != null)
			{
				setter((short)newValue.Value);
			}
			else
			{
				if ( defaultValue == null)
				{
					setter(int.MinValue);
				}
				else
				{
					setter(defaultValue.Value);
				}
			}
		}

		/// <summary>
		/// Like UpdateIntFromDevice16, but with no sign cast, so 0xFFF6 gives 65526.
		/// </summary>
		private void UpdateIntFromDeviceU16(Library.Hardware.HardwareLayout.RegisterOffset offset, Action<int> setter, int? defaultValue = null)
		{
			var newValue = HWRegisters[(int)offset].ReadRegister();
			if ( newValue != null)
			{
				setter(newValue.Value);
			}
			else
			{
				if ( defaultValue == null)
				{
					setter(int.MinValue);
				}
				else
				{
					setter(defaultValue.Value);
				}
			}
		}

		/// <summary>
		/// Unsigned single-register read whose fallback for a missing value is 0 rather than
		/// int.MinValue.
		/// </summary>
		private void UpdateUIntFromDevice16(Library.Hardware.HardwareLayout.RegisterOffset offset, Action<uint> setter, uint? defaultValue = null)
		{
			var newValue = HWRegisters[(int)offset].ReadRegister();
			if ( newValue != null)
			{
				setter(newValue.Value);
			}
			else
			{
				if ( defaultValue == null)
				{
					setter(0);
				}
				else
				{
					setter(defaultValue.Value);
				}
			}
		}

		/// <summary>
		/// Combines a register pair high word first. Only the first register is checked for a value
		/// before the second is read.
		/// </summary>
		private void UpdateIntFromDevice32(Library.Hardware.HardwareLayout.RegisterOffset offset, Action<uint> setter, uint? defaultValue = null)
		{
			var regPos = (int)offset;
			var reg0Value = HWRegisters[regPos].ReadRegister();
			if ( reg0Value != null)
			{
				setter((uint)(reg0Value.Value << 16 | HWRegisters[regPos + 1].ReadRegister().Value));
			}
			else
			{
				if ( defaultValue == null)
				{
					setter(0);
				}
				else
				{
					setter(defaultValue.Value);
				}
			}
		}

		private void UpdateValidSoftwareFromDevice()
		{
			var version  = HWRegisters[2].ReadRegister();
			// A version register with no value makes the lifted comparison false, so ValidSoftware
			// becomes false.
			ValidSoftware = (version >= 3016) ? true : false;
		}

		/// <summary>
		/// Reads the timestamp pair at offsets 97 and 98 and derives BatteryAlarm from it: 0 gives
		/// InvalidTimeStamp, a value TimestampHelper accepts gives Normal, and anything else gives
		/// Warning. Without valid software or a value in register 97, the timestamp is null and
		/// BatteryAlarm keeps its last state.
		/// </summary>
		private void UpdateTestTimeStamp()
		{
			if ( !ValidSoftware)
			{
				deviceModel.TestTimeStamp = null;
				return;
			}

			var testTime = HWRegisters[97].ReadRegister();

			if ( testTime == null)
			{
				deviceModel.TestTimeStamp = null;
				return;
			}

			var timestamp = (uint)((testTime.Value << 16) | HWRegisters[98].ReadRegister().Value);
			deviceModel.TestTimeStamp = timestamp;

			if ( timestamp == 0)
			{
				deviceModel.BatteryAlarm = HardwareAlarm.AlarmType.InvalidTimeStamp;
			}
			else
			{
				if (TimestampHelper.IsValidTimestamp(timestamp))
				{
					deviceModel.BatteryAlarm = HardwareAlarm.AlarmType.Normal;
				}
				else
				{
					deviceModel.BatteryAlarm = HardwareAlarm.AlarmType.Warning;
				}
			}
		}

		/// <summary>
		/// Reads the duration unsigned and leaves the model untouched when the register has no
		/// value, unlike the signed read used in UpdateFromDeviceRead.
		/// </summary>
		private void UpdateTestDurationFromDevice()
		{
			var testDuration = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestDuration].ReadRegister();

			if ( testDuration != null)
			{
				var duration = testDuration.Value;
				deviceModel.TestDuration = (int)duration;
			}
		}

		private void UpdateSerialNumberFromDevice()
		{
			deviceModel.SerialNumber = SerialNumberFromDevice();
		}

		/// <summary>
		/// High word first; 0x0012 and 0x3456 give 1193046. Null when the first serial register has
		/// no value.
		/// </summary>
		private uint? SerialNumberFromDevice()
		{
			uint? serial = null;
			var start = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.SerialNumber].ReadRegister();
			if ( start != null)
			{
				serial = (uint)((start.Value << 16) | (HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.SerialNumber + 1].ReadRegister().Value));
			}
			
			return serial;
		}

		/// <summary>
		/// Example: with a duration of 60, an interval of 30 is stored as 0, while an interval of
		/// 3600 is kept.
		/// </summary>
		private void UpdateTestIntervalFromDevice(int testDuration)
		{
			var interval = TestIntervalFromDevice();
			if ( interval < testDuration)
			{
				interval = 0;
			}
			deviceModel.TestInterval = interval;
		}

		/// <summary>
		/// High word first into an int; 0 when the first interval register has no value.
		/// </summary>
		private int TestIntervalFromDevice()
		{
			int interval;
			var start = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestInterval].ReadRegister();
			if ( start != null)
			{
				interval = (start.Value << 16) | (HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestInterval + 1].ReadRegister().Value);
			}
			else
			{
				interval = 0;
			}
			return interval;
		}

		/// <summary>
		/// A null reference keeps the previous TestReference. The exception is that
		/// TestReferenceFromDevice has already cleared it to empty when the first reference
		/// register has no value.
		/// </summary>
		private void UpdateTestReferenceFromDevice()
		{
			var testRef = TestReferenceFromDevice();
			if (testRef != null)
			{
				deviceModel.TestReference = testRef;
			}
		}

		/// <summary>
		/// Decodes two characters per register, high byte first, stopping at the first zero byte or
		/// after TestReferenceWords registers. Example: 0x4142 then 0x4300 gives ABC. With no value
		/// in the first register, it empties the model's reference and returns null.
		/// </summary>
		public string TestReferenceFromDevice()
		{
			string testRef = null;
			
			var test = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestReference].ReadRegister();

			if ( test == null)
			{
				deviceModel.TestReference = string.Empty;
			}
			else
			{
				var regPos = (int)Library.Hardware.HardwareLayout.RegisterOffset.TestReference;

				var stringBuilder = new StringBuilder();
				do
				{
					var reg = HWRegisters[regPos].ReadRegister();
					char letter;
					letter = (char)(reg.Value >> 8);
					if ( letter == 0) break;
					stringBuilder.Append(letter);
					letter = (char)(reg.Value & 0xff);
					if ( letter == 0) break;
					stringBuilder.Append(letter);
					regPos++;
				}while( regPos < (int)Library.Hardware.HardwareLayout.RegisterOffset.TestReference + Library.Hardware.HardwareLayout.TestReferenceWords);
				
				testRef = stringBuilder.ToString();
			}

			return testRef;
		}

		/// <summary>
		/// TestDateTime is set only on the cycle in which a non-zero stamp changes and is null
		/// otherwise, so callers see each date once. A zero stamp leaves TestDateTimeStamp as it
		/// was; a missing value resets it to 0, so the next non-zero stamp counts as new.
		/// </summary>
		private void UpdateTestDateTimeFromDevice()
		{
			var start = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.CurrentDateTime].ReadRegister();
			if (start == null)
			{
				TestDateTimeStamp = 0;
				TestDateTime = null;
			}
			else
			{
				var stamp = (uint)((start.Value << 16) | (HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.CurrentDateTime + 1].ReadRegister().Value));
				if (stamp != 0)
				{
					if (stamp != TestDateTimeStamp)
					{
						TestDateTimeStamp = stamp;
						TestDateTime = TimestampHelper.Convert(TestDateTimeStamp);
					}
					else
					{
						TestDateTime = null;
					}
				}
				else
				{
					TestDateTime = null;
				}
			}
		}

		/// <summary>
		/// Goes through the CurrentTestNumber setter, so a change also moves LastTestNumber; a
		/// missing value sets it to null.
		/// </summary>
		private void UpdateTestNumberFromDevice()
		{
			var start = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestNumber].ReadRegister();
			if ( start == null)
			{
				CurrentTestNumber = null;
			}
			else
			{
				CurrentTestNumber = (start.Value << 16) | (HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestNumber + 1].
						ReadRegister().Value);
			}
		}

		/// <summary>
		/// The array is allocated once and refilled in place on later results. A missing first
		/// count register sets it to null, so the next result allocates a new one.
		/// </summary>
		private void UpdateCountsFromDevice()
		{
			var hasData = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.ParticleCounts].ReadRegister();
			if ( hasData == null)
			{
				CurrentCounts = null;
			}
			else
			{
				if ( CurrentCounts == null)
				{
					CurrentCounts = new int[Library.Hardware.HardwareLayout.CountCount];
				}
				int pos = 0;
				for(int rpos = (int)Library.Hardware.HardwareLayout.RegisterOffset.ParticleCounts; rpos < ((int)Library.Hardware.HardwareLayout.RegisterOffset.ParticleCounts + (Library.Hardware.HardwareLayout.CountCount * 2)); rpos += 2)
				{
					CurrentCounts[pos++] = (HWRegisters[rpos].ReadRegister().Value << 16) | (HWRegisters[rpos + 1].ReadRegister().Value ); 
				}
			}
		}

		/// <summary>
		/// A missing flags register clears the three result flags but leaves the alarm levels as
		/// they were.
		/// </summary>
		private void UpdateStatusFromDevice()
		{
			var deviceStatus = HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.StatusFlags].ReadRegister();
			if ( deviceStatus == null)
			{
				deviceModel.ResultVaild = false;
				deviceModel.ResultNew = false;
				deviceModel.ResultLog = false;
			}
			else
			{
				var statusFlags = (Library.Hardware.HardwareLayout.StatusFlags)deviceStatus.Value;
				// A flag counts as set only when all of its bits are present in the register
				// value.
				deviceModel.ResultVaild = ((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.ResultValid) == (int)Library.Hardware.HardwareLayout.StatusFlags.ResultValid;
				deviceModel.ResultNew = ((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.ResultNew) == (int)Library.Hardware.HardwareLayout.StatusFlags.ResultNew;
				deviceModel.ResultLog = ((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.ResultLog) == (int)Library.Hardware.HardwareLayout.StatusFlags.ResultLog;

				// count alarm error
				if (((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmHighCount) == (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmHighCount)
				{
					// The high flag is tested before the low one, so a register with both bits set
					// reports Error; the water and temperature groups follow the same order.
					deviceModel.CountAlarm = HardwareAlarm.AlarmType.Error;
				}
				// count warning
				else if (((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmLowCount) == (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmLowCount)
				{
					deviceModel.CountAlarm = HardwareAlarm.AlarmType.Warning;
				}
				else
				{
					deviceModel.CountAlarm = HardwareAlarm.AlarmType.Normal;
				}

				// water status
				if (((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmHighWater) == (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmHighWater)
				{
					deviceModel.WaterAlarm = HardwareAlarm.AlarmType.Error;
				}
				else if (((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmLowWater) == (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmLowWater)
				{
					deviceModel.WaterAlarm = HardwareAlarm.AlarmType.Warning;
				}
				else
				{
					deviceModel.WaterAlarm = HardwareAlarm.AlarmType.Normal;
				}

				// temperature status
				if (((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmHighTemperature) == (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmHighTemperature)
				{
					deviceModel.TemperatureAlarm = HardwareAlarm.AlarmType.Error;
				}
				else if (((int)statusFlags & (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmLowTemperature) == (int)Library.Hardware.HardwareLayout.StatusFlags.AlarmLowTemperature)
				{
					deviceModel.TemperatureAlarm = HardwareAlarm.AlarmType.Warning;
				}
				else
				{
					deviceModel.TemperatureAlarm = HardwareAlarm.AlarmType.Normal;
				}
			}
		}

		/// <summary>
		/// Returns the Local values from the first changed register to the last changed register at
		/// or below LastWriteRegister, including any unchanged registers in between. Example:
		/// changes at 10 and 13 give start 10 and length 4. Returns null with start and length 0
		/// when NeedToWrite is false or no register differs. It does not clear NeedToWrite.
		/// </summary>
		public ushort[] ChangedRegisters(out int startRegister, out int length)
		{
			ushort[] buffer= null;
			startRegister = 0;
			length = 0;
			if(NeedToWrite)
			{
				int regPos = 0;
				while( regPos < HWRegisters.Length
						&& (HWRegisters[regPos].Reference == HWRegisters[regPos].Local))
				{
					regPos++;
				}
				if ( regPos != HWRegisters.Length)
				{
					// When the first changed register lies above LastWriteRegister, the loop below
					// does not run and that single register is returned with length 1.
					int regStartPos = regPos;
					int regEndPos = regPos;
					// The scan for the last changed register stops at LastWriteRegister, so a
					// change above that offset is never sent even if it was the first one found.
					while( regPos <= (int)Library.Hardware.HardwareLayout.RegisterOffset.LastWriteRegister)
					{
						if ( HWRegisters[regPos].Reference != HWRegisters[regPos].Local)
						{
							regEndPos = regPos;
						}

						regPos++;
					}
					int count = (regEndPos - regStartPos) + 1;
					buffer = new ushort[count];
					startRegister = regStartPos;
					length = (ushort)count;
					int pos = 0;

					while( count > 0)
					{
						buffer[pos] = HWRegisters[regStartPos++].Local;
						count--;
						pos++;
					}
				}
			}

			return buffer;
		}

		internal void AddWriteAction(object action)
		{
			
				this.writeActionList.Add(action);
			
		}

		/// <summary>
		/// Takes the oldest entry. A queued null also comes back as null, so ProcessWriteActions
		/// stops there and later entries wait for the next call.
		/// </summary>
		private object RemoveWriteAction()
		{
			object action = null;

			if ( this.writeActionList.Count() > 0)
			{
				action = this.writeActionList[0];
				this.writeActionList.RemoveAt(0);
			}

			return action;
		}

		public void ProcessWriteActions()
		{
			object nextPayload;
			while((nextPayload = RemoveWriteAction()) != null)
			{
				// The dynamic cast picks the ProcessWrite overload by the payload's runtime type.
				// A type without its own overload falls to the object version, which only traces
				// the type name.
				ProcessWrite((dynamic)nextPayload);
			}
		}

		private void ProcessWrite(object payload)
		{
			Trace.WriteLine("Unprocessed write action " + (payload.GetType()).ToString());
		}

		private void ProcessWrite(TestFormat payload)
		{
			ushort val = (ushort) payload.Format;
			// Each bind ORs its result into NeedToWrite, so the flag stays set once any bind in
			// the batch reports a change.
			NeedToWrite |= HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.Format].BindUShort(val);
		}

		private void ProcessWrite(TestDuration payload)
		{
			ushort val = payload.DurationInSeconds;
			NeedToWrite |= HWRegisters[(int)Library.Hardware.HardwareLayout.RegisterOffset.TestDuration].BindUShort(val);
		}

		private void ProcessWrite(TestInterval payload)
		{
			uint val = payload.Interval;
			// The interval is split over two registers by BindUInt.
			BindUInt((int)Library.Hardware.HardwareLayout.RegisterOffset.TestInterval, val);
		}
		
		private void ProcessWrite(UpdateTime payload)
		{
			DateTime requiredTime;

			// A null RequiredTime writes the current UTC time; the converted stamp goes to the
			// CurrentDateTime pair.
			if ( payload.RequiredTime == null)
			{
				requiredTime = DateTime.UtcNow;
			}
			else
			{
				requiredTime = payload.RequiredTime.Value;
			}

			var val = TimestampHelper.Convert(requiredTime);
			BindUInt((int)Library.Hardware.HardwareLayout.RegisterOffset.CurrentDateTime, val);
		}

		/// <summary>
		/// Puts the high half at index and the low half at index + 1. Example: 69136 (0x10E10)
		/// writes 1 and 3600.
		/// </summary>
		private void BindUInt(int index, uint val)
		{
			NeedToWrite |= HWRegisters[index].BindUShort( (ushort)(val >> 16));
			NeedToWrite |= HWRegisters[index + 1].BindUShort((ushort)(val & 65535));
		}

		/// <summary>
		/// Clears only the flag that ChangedRegisters checks; the registers' Local and Reference
		/// values stay as they are.
		/// </summary>
		public void ResetWrite()
		{
			NeedToWrite = false;
		}
	}

	/// <summary>
	/// Store of decoded values. Temperature, RH, flow, LED, completion and duration can hold
	/// int.MinValue when their register had no value at the last read.
	/// </summary>
	internal class DeviceModel
	{
		public int TestDuration {get;set;}
		public UInt32? SerialNumber {get; set;}
		public string TestReference { get; set;}
		public bool ResultVaild { get;set;}
		public bool ResultNew { get;set;}
		public bool ResultLog { get;set;}
		public uint? TestTimeStamp {get;set;}
		public int Temperaturex100 { get;set;}
		public int RHx100 { get;set;}
		public int LEDLevel { get;set;}
		public int FlowIndication { get;set;}
		public int TestCompletionx10 { get;set;}
		public HardwareAlarm.AlarmType CountAlarm { get;set;}
		public HardwareAlarm.AlarmType WaterAlarm { get;set;}
		public HardwareAlarm.AlarmType TemperatureAlarm { get;set;}
		public HardwareAlarm.AlarmType BatteryAlarm { get;set;}
		public int TestInterval{ get; set; }
	}

}
