using System.Collections.Generic;
using System.Text;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.Hardware;
using Lorrator.Library.Helpers;
using Lorrator.StatusLibrary;

namespace Lorrator.UploadLibrary
{
    /// <summary>
    /// Parses one downloaded log record into a LogInfoUpload.
    ///
    /// A download block is a list of 16-bit words (register values, high byte first on the wire).
    /// It holds records of recordSize words each (the response's DownloadStructureSize: the size
    /// the device sends in bytes, halved), newest record first. A record holds the values of one
    /// test in the same order and encoding as HardwareLayout's live register map (register offset
    /// in brackets); 32-bit values are two words, high word first:
    ///   word  0-1   TestNumber, 32-bit                                      [TestNumber 8-9]
    ///   word  2-9   Reference, 8 words of 2 characters, high byte first;
    ///               a 0 byte ends the text                                  [TestReference 10-17]
    ///   word 10     TestTime, test duration in seconds                      [TestDuration 18]
    ///   word 11     TestMode, HardwareLayout.TestMode flags
    ///   word 12     State, HardwareLayout.Status value                      [StatusRegister 30]
    ///   word 13     HardwareLayout.StatusFlags; the alarm bits give the
    ///               alarm list (AlarmHigh* = Error, else AlarmLow* = Warning,
    ///               else Normal)                                            [StatusFlags 31]
    ///   word 14     LEDLevel                                                [LEDLevel 32]
    ///   word 15     Temperature x 100, signed 16-bit (2345 = 23.45),
    ///               0x8000 = no reading                                     [Temperaturex100 33]
    ///   word 16     RH x 100, signed 16-bit, 0x8000 = no reading           [RHx100 34]
    ///   word 17     Flow                                                    [FlowIndication 37]
    ///   word 18-33  Count[0..7], eight 32-bit counts                        [ParticleCounts 40-55]
    ///   word 34-35  TimeStamp, seconds since 1970-01-01 UTC, 32-bit         [TestDateTime 97-98]
    /// RecordWords (36) is the least record size; words past 35 in a larger record are skipped.
    /// A record whose words are all 0xFFFF (erased log) or all 0 is empty. The battery alarm comes
    /// from TimeStamp: 0 gives InvalidTimeStamp, a valid stamp Normal, any other Warning.
    /// </summary>
    public static class LogInfoUploadHelper
    {
        public const int RecordWords = 36;

        /// <summary>
        /// Returns null, leaving start as it is, when no whole record of at least RecordWords words
        /// is left at start. Otherwise start moves on by recordSize, and an empty record gives a
        /// LogInfoUpload whose LogInfo is null. Identifier is left 0 for the caller to set.
        /// </summary>
        public static LogInfoUpload Convert(ushort[] data, ref int start, int recordSize)
        {
            if (data == null || recordSize < RecordWords || start < 0 || start + recordSize > data.Length)
            {
                return null;
            }

            int p = start;
            start += recordSize;

            bool allErased = true;
            bool allZero = true;
            for (int i = p; i < p + RecordWords; i++)
            {
                allErased &= data[i] == 0xFFFF;
                allZero &= data[i] == 0;
            }
            if (allErased || allZero)
            {
                return new LogInfoUpload();
            }

            var reference = new StringBuilder();
            for (int i = p + 2; i < p + 10; i++)
            {
                char high = (char)(data[i] >> 8);
                char low = (char)(data[i] & 0xFF);
                if (high == 0) break;
                reference.Append(high);
                if (low == 0) break;
                reference.Append(low);
            }

            var counts = new int[8];
            for (int c = 0; c < counts.Length; c++)
            {
                counts[c] = Word32(data, p + 18 + (c * 2));
            }

            var flags = (HardwareLayout.StatusFlags)data[p + 13];
            uint timeStamp = (uint)Word32(data, p + 34);

            return new LogInfoUpload
            {
                Reference = reference.ToString(),
                TimeStamp = timeStamp,
                LogInfo = new LogInfo
                {
                    TestNumber = Word32(data, p),
                    TestTime = data[p + 10],
                    TestMode = data[p + 11],
                    State = data[p + 12],
                    LEDLevel = data[p + 14],
                    TemperatureValue = Scaled(data[p + 15]),
                    RHValue = Scaled(data[p + 16]),
                    Flow = data[p + 17],
                    Count = counts
                },
                AlarmList = new List<HardwareAlarm>
                {
                    Alarm(HardwareAlarm.HardwareType.DataLoggerCount, flags, HardwareLayout.StatusFlags.AlarmHighCount, HardwareLayout.StatusFlags.AlarmLowCount),
                    Alarm(HardwareAlarm.HardwareType.DataLoggerWater, flags, HardwareLayout.StatusFlags.AlarmHighWater, HardwareLayout.StatusFlags.AlarmLowWater),
                    Alarm(HardwareAlarm.HardwareType.DataLoggerTemperature, flags, HardwareLayout.StatusFlags.AlarmHighTemperature, HardwareLayout.StatusFlags.AlarmLowTemperature),
                    new HardwareAlarm(HardwareAlarm.HardwareType.Battery,
                        timeStamp == 0 ? HardwareAlarm.AlarmType.InvalidTimeStamp :
                        TimestampHelper.IsValidTimestamp(timeStamp) ? HardwareAlarm.AlarmType.Normal : HardwareAlarm.AlarmType.Warning)
                }
            };
        }

        private static int Word32(ushort[] data, int index)
        {
            return (data[index] << 16) | data[index + 1];
        }

        private static double? Scaled(ushort word)
        {
            return word == 0x8000 ? (double?)null : (short)word / 100.0;
        }

        private static HardwareAlarm Alarm(HardwareAlarm.HardwareType hardware, HardwareLayout.StatusFlags flags,
            HardwareLayout.StatusFlags error, HardwareLayout.StatusFlags warning)
        {
            var alarm = (flags & error) == error ? HardwareAlarm.AlarmType.Error :
                        (flags & warning) == warning ? HardwareAlarm.AlarmType.Warning : HardwareAlarm.AlarmType.Normal;
            return new HardwareAlarm(hardware, alarm);
        }
    }
}
