/*
 * Converts between DateTime and unsigned whole seconds since the Unix epoch, and tells whether a
 * timestamp is recent enough to count as valid.
 */
using System;

namespace Lorrator.Library.Helpers
{
    public class TimestampHelper
    {
        // 2010-01-01 01:01:01 UTC
        public static readonly uint BatteryFailureValue = 1262307661u;
        // 2011-01-01 00:00:00 UTC
        private static readonly uint InvalidTimeStamp = 1293840000u;
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


        public static DateTime Convert(uint timeStamp)
        {
            // Multiplying as long avoids uint overflow; for example, 86400 gives one day after the
            // epoch.
            return TimestampHelper.Epoch1970 + new TimeSpan(timeStamp*(long)10000000);
        }

        public static DateTime Epoch
        {
            get { return Epoch1970; }
        }

        public static uint Convert(DateTime dateTime)
        {
            // Converts to UTC first. The division drops fractions of a second, and times before
            // the epoch wrap around in the unchecked uint cast.
            return (uint) ((dateTime.ToUniversalTime() - Epoch1970).Ticks / 10000000);
        }

        public static bool IsValidTimestamp(uint timestamp)
        {
            // The comparison is strict, so InvalidTimeStamp itself is invalid, and so is the
            // smaller BatteryFailureValue.
            return timestamp > InvalidTimeStamp;
        }
    }
}
