/*
 * Turns the raw particle counts in a CountInfo into display text in one of several result formats.
 * Format switches on the requested ResultFormat and reads entries of item.Values by position. The
 * ISO formats map each count to a class through ISO() against the ISOLevel thresholds, and store
 * the codes in the item's ISO4, ISO6 and ISO14 when those are unset, so a later call reuses them.
 * The other formats pass each value through NASString as a class code. Any exception thrown inside
 * the switch, such as an index past the end of Values, turns the result into "???".
 */
using Lorrator.LPAUI.Models.DatabaseEntities;
using System;

namespace Lorrator.LPAUI.Helpers
{
    /// <summary>
    /// Class to help with conversion of status results.
    /// </summary>
    public class ResultHelper
    {
        /// <summary>
        /// The numeric values are explicit and do not follow declaration order. Format treats
        /// ISO4406_1999 and any value not listed here the same way, producing the three-part ISO
        /// string.
        /// </summary>
        public enum ResultFormat
        {
            ISO4406_1999 = 0,
            NAS1638 = 1,
            AS4059ETable2 = 2,
            AS4059ETable1 = 3,
            ISO11218 = 4,
            AS4059FTable2 = 5,
            AS4059FTable1 = 6,
            ISO4 = 7,
            ISO6 = 8,
            ISO14 = 9
        }

        /// <summary>
        /// Formats the given count info in the given result format.
        /// </summary>
        /// <param name="format">Output format of the resultant string</param>
        /// <param name="item">The count info to format.</param>
        /// <returns>The formatted result</returns>
        public static string Format(ResultFormat format, CountInfo item)
        {
            // Values is read before the try block, so a null item throws out of Format instead of
            // giving "???".
            UInt32[] val = item.Values;
            string countString = string.Empty;
            try
            {
                switch (format)
                {
                    case ResultFormat.NAS1638:
                        // The NAS-style formats read val[0] and then val[2] through val[6] (or
                        // val[7] for the table-2 variants), and print each one through NASString.
                        countString = string.Format("NAS {0}   ({1}-{2}-{3}-{4}-{5})", NASString((int)val[0]), NASString((int)val[2]), NASString((int)val[3]), NASString((int)val[4]), NASString((int)val[5]), NASString((int)val[6]));
                        break;
                    case ResultFormat.AS4059ETable1:
                        countString = string.Format("AS4059E Class {0} ({1}-{2}-{3}-{4}-{5})", NASString((int)val[0]), NASString((int)val[2]), NASString((int)val[3]), NASString((int)val[4]), NASString((int)val[5]), NASString((int)val[6]));
                        break;
                    case ResultFormat.AS4059ETable2:
                        countString = string.Format("AS4059 Class {0}A-F - {1}A/{2}B/{3}C/{4}D/{5}E/{6}F", NASString((int)val[0]), NASString((int)val[2]), NASString((int)val[3]), NASString((int)val[4]), NASString((int)val[5]), NASString((int)val[6]), NASString((int)val[7]));
                        break;
                    case ResultFormat.ISO4:
                        // This fills ISO4 only when it is still null, so a code already set on the
                        // item wins over one computed from the counts.
                        if (!item.ISO4.HasValue)
                        {
                            item.ISO4 = ISO(val[0]);
                        }
                        countString = item.ISO4.ToString();
                        break;
                    case ResultFormat.ISO6:
                        if (!item.ISO6.HasValue)
                        {
                            item.ISO6 = ISO(val[1]);
                        }
                        countString = item.ISO6.ToString();
                        break;
                    case ResultFormat.ISO14:
                        if (!item.ISO14.HasValue)
                        {
                            item.ISO14 = ISO(val[2]);
                        }
                        countString = item.ISO14.ToString();
                        break;
                    case ResultFormat.ISO11218:
                        countString = string.Format("ISO({0}) - ISO({1}-{2}-{3}-{4}-{5})", NASString((int)val[0]), NASString((int)val[2]), NASString((int)val[3]), NASString((int)val[4]), NASString((int)val[5]), NASString((int)val[6]));
                        break;
                    case ResultFormat.AS4059FTable1:
                        countString = string.Format("AS4059 Class {0} [{1}/{2}/{3}/{4}/{5}]", NASString((int)val[0]), NASString((int)val[2]), NASString((int)val[3]), NASString((int)val[4]), NASString((int)val[5]), NASString((int)val[6]));
                        break;
                    case ResultFormat.AS4059FTable2:
                        countString = string.Format("AS4059 cpc Class {0} - [{1}/{2}/{3}/{4}/{5}/{6}]", NASString((int)val[0]), NASString((int)val[2]), NASString((int)val[3]), NASString((int)val[4]), NASString((int)val[5]), NASString((int)val[6]), NASString((int)val[7]));
                        break;
                    // The three codes are cached on the item one by one, so a partly filled item
                    // keeps the codes it has and computes only the missing ones.
                    case ResultFormat.ISO4406_1999:
                    default:
                        if (!item.ISO4.HasValue)
                        {
                            item.ISO4 = ISO(val[0]);
                        }
                        if (!item.ISO6.HasValue)
                        {
                            item.ISO6 = ISO(val[1]);
                        }
                        if (!item.ISO14.HasValue)
                        {
                            item.ISO14 = ISO(val[2]);
                        }
                        countString = FormatISO4406_1999(item.ISO4.Value, item.ISO6.Value, item.ISO14.Value);
                        break;
                }
            }
            catch
            {
                // This catch-all also covers a Values array that is too short for the indexes the
                // chosen format reads.
                countString = "???";
            }
            return countString;
        }

        /// <summary>
        /// Computes the three ISO codes from the first three counts without caching them anywhere.
        /// </summary>
        public static int[] ISO4406_1999(UInt32[] values)
        {
            return new int[] { ISO(values[0]), ISO(values[1]), ISO(values[2]) };
        }

        public static string FormatISO4406_1999(UInt32[] values)
        {
            int[] iso = ISO4406_1999(values);
            return FormatISO4406_1999(iso[0], iso[1], iso[2]);
        }

        /// <summary>
        /// Joins the three codes with slashes; for example, 18, 16 and 13 give "18/16/13".
        /// </summary>
        public static string FormatISO4406_1999(int iso4, int iso6, int iso14)
        {
            return string.Format("{0}/{1}/{2}", iso4, iso6, iso14);
        }

        /// <summary>
        /// These are the upper bounds of each class in ascending order. ISO() returns the position
        /// of the first bound that is not below the count.
        /// </summary>
        private static uint[] ISOLevel = new uint[] { 1, 2, 4, 8, 16, 32, 64, 130, 250, 500, 1000, 2000, 4000, 8000, 16000, 32000, 64000, 130000, 250000, 500000, 1000000, 2000000, 4000000, 8000000, 16000000 };
        
        /// <summary>
        /// Convert Count to ISO 4406:1999 Class
        /// </summary>
        /// <param name="count">The count for a particle size</param>
        /// <returns>The ISO 4406:1999 class for this count</returns>
        public static int ISO(uint count)
        {
            // Worked example: a count of 0 or 1 gives 0, a count of 3 stops at 4 and gives 2, and
            // a count of 131 passes 130 and stops at 250, giving 8. A count above the last bound
            // ends the loop with i equal to the array length, 25.
            int i = 0;
            for (; i < ISOLevel.Length; i++)
            {
                if (count <= ISOLevel[i])
                    break;
            }
            return i;
        }

        /// <summary>
        /// Convert an int to a string
        /// </summary>
        public static string NASString(int code)
        {
            // The mapping is: -1 gives "00", -2 or lower gives "000", anything above 12 gives
            // "15", and 0 to 12 give their plain decimal text, so 13 also prints "15".
            string v;
            if (code <= -2)
            {
                v = "000";
            }
            else if (code > 12)
            {
                v = "15";
            }
            else if (code == -1)
            {
                v = "00";
            }
            else
            {
                v = string.Format("{0}", code);
            }
            return v;
        }
    }
}
