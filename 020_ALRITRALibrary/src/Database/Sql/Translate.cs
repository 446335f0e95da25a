/*
 * Renders single .NET values as SQL Server literal text for SqlFormat. Strings, chars and NStrings
 * are quoted with embedded single quotes doubled, and several types map an empty or minimum value
 * to NULL. The ISO-style DateTime writers convert Local and Unspecified values to UTC before
 * writing them at whole-second, millisecond or 100-nanosecond precision. The other helpers write
 * hex binary literals, WKT text for spatial values, parenthesised lists, variable names and
 * verbatim text.
 */
using System;
using System.Collections.Generic;
using System.Data.Spatial;
using System.Linq;
using System.Text;
using System.Globalization;

namespace ALRITRA.Library.Database.Sql
{
    internal class Translate
    {
        /// <summary>
        /// e.g. it's becomes 'it''s'.
        /// </summary>
        public static string String(string input)
        {
            return ("'" + input.Replace("'", "''") + "'");
        }

        /// <summary>
        /// The N prefix makes the literal Unicode; a null TextString gives NULL.
        /// </summary>
        internal static string NString(NString input)
        {
            if (input.TextString == null)
            {
                return "NULL";
            }
            return ("N'" + input.TextString.Replace("'", "''") + "'");
        }

        /// <summary>
        /// Guid.Empty is written as NULL; any other value is written as a quoted hyphenated string.
        /// </summary>
        internal static string Guid(Guid input)
        {
            if (input == System.Guid.Empty)
            {
                return "NULL";
            }
            return ("'" + input.ToString() + "'");
        }

        /// <summary>
        /// DateTime.MinValue is written as NULL. Local and Unspecified kinds are converted with
        /// ToUniversalTime, which treats Unspecified as local time. Fractions of a second are
        /// dropped.
        /// </summary>
        internal static string DateTimeYYYYMMDD(DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return "NULL";
            }

            DateTime universalTime;
            if (input.Kind == DateTimeKind.Local || input.Kind == DateTimeKind.Unspecified)
            {   // convert to UTC
                universalTime = input.ToUniversalTime();
            }
            else
            {
                universalTime = input;
            }

            return string.Format(CultureInfo.InvariantCulture, "'{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}'",
                    universalTime.Year,
                    universalTime.Month,
                    universalTime.Day,
                    universalTime.Hour,
                    universalTime.Minute,
                    universalTime.Second);
        }

        /// <summary>
        /// Same conversion as DateTimeYYYYMMDD, with three digits of milliseconds appended, e.g.
        /// .045.
        /// </summary>
        internal static string DateTimeYYYYMMDDMSec(DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return "NULL";
            }

            DateTime universalTime;
            if (input.Kind == DateTimeKind.Local || input.Kind == DateTimeKind.Unspecified)
            {   // convert to UTC
                universalTime = input.ToUniversalTime();
            }
            else
            {
                universalTime = input;
            }

            return string.Format(CultureInfo.InvariantCulture, "'{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}.{6:D3}'",
                    universalTime.Year,
                    universalTime.Month,
                    universalTime.Day,
                    universalTime.Hour,
                    universalTime.Minute,
                    universalTime.Second,
                    universalTime.Millisecond);
        }
        /// <summary>
        /// Writes day-month-year with a space before the time and no T. Unlike the other writers,
        /// it uses the value as given, without conversion to UTC.
        /// </summary>
        internal static string DateTimeDDMMYYYY(DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return "NULL";
            }

            DateTime universalTime = input;

            return string.Format(CultureInfo.InvariantCulture, "'{2:D2}-{1:D2}-{0:D4} {3:D2}:{4:D2}:{5:D2}'",
                    universalTime.Year,
                    universalTime.Month,
                    universalTime.Day,
                    universalTime.Hour,
                    universalTime.Minute,
                    universalTime.Second);
        }

        // format in ISO 8601        
        internal static string DateTime2(DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return "NULL";
            }

            DateTime universalTime;
            if (input.Kind == DateTimeKind.Local || input.Kind == DateTimeKind.Unspecified)
            {   // convert to UTC
                universalTime = input.ToUniversalTime();
            }
            else
            {
                universalTime = input;
            }

            // Truncating to whole seconds leaves the remainder in ticks (100 ns), the seven
            // fractional digits datetime2 takes: 1234567 ticks is written as .1234567.
            DateTime fullSeconds = new DateTime(universalTime.Year, universalTime.Month, universalTime.Day,
                universalTime.Hour, universalTime.Minute, universalTime.Second);
            long ticks = universalTime.Ticks - fullSeconds.Ticks;

            return string.Format(CultureInfo.InvariantCulture, "'{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}.{6:D7}'",
                    universalTime.Year,
                    universalTime.Month,
                    universalTime.Day,
                    universalTime.Hour,
                    universalTime.Minute,
                    universalTime.Second,
                    ticks);
        }

        internal static string Boolean(Boolean input)
        {
            if (input)
                return "1";
            return "0";
        }

        internal static string Char(char input)
        {
            return "'" + input.ToString().Replace("'", "''") + "'";
        }

        /// <summary>
        /// Writes a binary literal with two upper-case hex digits per byte: bytes 0x01 and 0xAB
        /// give 0x01AB, and an empty array gives 0x.
        /// </summary>
        internal static string ByteArray(byte[] input)
        {
            StringBuilder result = new StringBuilder("0x");

            for (int i = 0; i < input.Length; ++i)
            {
                result.AppendFormat("{0:X2}", input[i]);
            }

            return result.ToString();
        }

        /// <summary>
        /// The WKT from AsText is quoted as is; it carries no SRID.
        /// </summary>
        internal static string DbGeometry(DbGeometry input)
        {
            return string.Format("'{0}'", input.AsText());
        }

        internal static string DbGeography(DbGeography input)
        {
            return string.Format("'{0}'", input.AsText());
        }

        /// <summary>
        /// Inserted unchanged and unquoted, for text that is already SQL, such as the type names
        /// and expressions SqlVariable passes.
        /// </summary>
        internal static string VerbatimString(VerbatimString input)
        {
            return input.TextString;
        }

        internal static string DatabaseVariable(DatabaseVariable input)
        {
            return "@" + input.VariableName;
        }

        /// <summary>
        /// e.g. 1, 2, 3 gives (1, 2, 3), and an empty list gives ().
        /// </summary>
        internal static string ListOfShorts(List<short> input)
        {
            StringBuilder result = new StringBuilder("(");
            for (int i=0; i<input.Count; ++i)
            {
                if (i != 0)
                {
                    result.Append(", ");
                }
                result.Append(input[i].ToString());
            }
            result.Append(")");
            return result.ToString();
        }
    }
}
