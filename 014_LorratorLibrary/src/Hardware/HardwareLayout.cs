/*
 * Describes the instrument's register map: register offsets, commands written to register 0, and
 * the bit layouts of the test-mode and status words. Counts take CountCount pairs of registers
 * from ParticleCounts, so registers 40 to 55. The test reference fills TestReferenceWords
 * registers, 10 to 17, just before TestDuration at 18.
 */
using System;

namespace Lorrator.Library.Hardware
{
    public class HardwareLayout
    {
        public const ushort MinimumVersion = 0x0BC8;
        /// <summary>
        /// Counts from ParticleCounts on, two registers (high word first) each.
        /// </summary>
        public const int CountCount = 8;
        /// <summary>
        /// Registers of the test reference text (two characters each), TestReference up to
        /// TestDuration.
        /// </summary>
        public const int TestReferenceWords = 8;

        /// <summary>
        /// Register 0 reads as the hardware model; a Command value written to it is carried out.
        /// </summary>
        public static class HODBannerSensorRegister
        {
            public const ushort HardwareModelCommand = 0;
        }

        /// <summary>
        /// Values 0 to 3 number the four MODBus data areas. They are not the protocol's function
        /// codes, none of which is 0.
        /// </summary>
        public enum Function
        {
            Coils = 0,
            DiscreteInputs = 1,
            HoldingRegisters = 2,
            Registers = 3,
            Unknown = 4
        }

        /// <summary>
        /// Offsets are not contiguous, so the gap to the next entry bounds a field's size; for
        /// example, CurrentDateTime at 24 has two registers before AlarmMode at 26.
        /// </summary>
        public enum RegisterOffset
        {
            FirmwareVersion = 2,
            SerialNumber = 4,
            TestNumber = 8,
            TestReference = 10,
            TestDuration = 18,
            /// <summary>
            /// Result code format, a ParticleInfo.Format value.
            /// </summary>
            Format = 19,
            TestInterval = 22,
            CurrentDateTime = 24,
            AlarmMode = 26,
            /// <summary>
            /// Same value as AlarmMode (26), so Enum.ToString and Enum.Parse may report either name
            /// for 26.
            /// </summary>
            LastWriteRegister = AlarmMode,
            StatusRegister = 30,
            StatusFlags = 31,
            LEDLevel = 32,
            Temperaturex100 = 33,
            RHx100 = 34,
            TestCompletionx10 = 36,
            FlowIndication = 37,
            ParticleCounts = 40,
            TestDateTime = 97
        }

        public enum Command
        {
            StartTestCmd = 0x0001,
            StopTestCmd = 0x0009,
            EraseCmd = 0x000A,
            SeekEndCmd = 0x000B
        }

        /// <summary>
        /// Bit flags in a 16-bit word. Bits 9 to 13 and 15 have no name, and Activate is bit 14
        /// (0x4000). For example, CycleContinuous | StartTestAutomatically is 3.
        /// </summary>
        [Flags]
        public enum TestMode : ushort
        {
            CycleContinuous = 1 << 0,
            StartTestAutomatically = 1 << 1,
            ContinuousStopWhenClean = 1 << 2,
            ContinuousLogEveryTest = 1 << 3,
            ContinuousConfirmTarget = 1 << 4,
            Reserved1 = 1 << 5,
            Reserved2 = 1 << 6,
            Simulate = 1 << 7,
            LowFlowCleanDisable = 1 << 8,
            Activate = 1 << 14
        }

        /// <summary>
        /// Bits 0 to 4 describe the current result, bits 5 to 10 alarm conditions, and bits 11 to
        /// 14 remote and I/O state.
        /// </summary>
        [Flags]
        public enum StatusFlags
        {
            None = 0,
			ResultValid = 1 << 0,
			ResultNew = 1 << 1,
			ResultLog = 1 << 2,
			Testing = 1 << 3,
			Complete = 1 << 4,
			AlarmHighCount = 1 << 5,
			AlarmHighWater = 1 << 6,
			AlarmHighTemperature = 1 << 7,
			AlarmLowCount = 1 << 8,
			AlarmLowWater = 1 << 9,
			AlarmLowTemperature = 1 << 10,
			RemoteControl = 1 << 11,
			IOInput = 1 << 12,
			IOOutput1 = 1 << 13,
			IOOutput2 = 1 << 14,
			/// <summary>
			/// Equals 0x1F, so ANDing a status value with it keeps bits 0 to 4 and drops the alarm
			/// and I/O bits.
			/// </summary>
			ResultMask = ResultValid | ResultNew | ResultLog | Testing | Complete
        }

        /// <summary>
        /// Codes from 0x80 up are faults and 0 to 3 are operating states. Unknown and Blank are
        /// negative, so they sort below NotReady and every fault.
        /// </summary>
        public enum Status
        {
            Unknown = -2,
            Blank = -1,
            NotReady = 0,
            Ready = 1,
            Testing = 2,
            Waiting = 3,
            FaultOptical = 0x80,
            FaultFlowLow = 0x81,
            FaultFlowHigh = 0x82,
            FaultLogging = 0x83,
            FaultWaterSensor = 0x84
        }
    }
}
