/*
 * Holds the per-type converters that AccessFormat uses to write SQL literals. Text is wrapped in
 * single quotes with embedded quotes doubled, and an N prefix marks NString text. Guid.Empty,
 * DateTime.MinValue and an NString with no text are all written as NULL. Every date converter
 * except DateTimeDDMMYYYY first turns Local or Unspecified times into UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;


namespace ALRITRA.Library.Database.Access
{
    /// <summary>
    /// Translations from objects to SQL literal strings.
    /// </summary>
    internal class Translate
    {
        public static string String(string input)
        {
            string result = input.Replace("'", "''");
            return "'" + result + "'";
        }

        internal static string NString(NString input)
        {
            if (input.TextString == null)
            {
                return "NULL";
            }
            string result = input.TextString.Replace("'", "''");
            return "N'" + result + "'";
        }

        internal static string Guid(System.Guid input)
        {
            if (input == System.Guid.Empty)
            {
                return "NULL";
            }
            // The default Guid text form, hex groups joined by hyphens, goes inside single quotes.
            return "'" + input.ToString() + "'";
        }

        internal static string DateTimeYYYYMMDD(System.DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return "NULL";
            }
            DateTime convert;

            // ToUniversalTime treats an Unspecified time as local, so such values shift by the
            // machine's UTC offset, while Utc values pass through unchanged. The # delimiters form
            // a Jet date literal.
            if (input.Kind == DateTimeKind.Local || input.Kind == DateTimeKind.Unspecified)
            {
                convert = input.ToUniversalTime();
            }
            else
            {
                convert = input;
            }
            return string.Format(CultureInfo.InvariantCulture, "#{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}#", (convert.Year), (convert.Month), (convert.Day), (convert.Hour), (convert.Minute), (convert.Second));
        }

        internal static string DateTimeYYYYMMDDMSec(System.DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return "NULL";
            }
            DateTime convert;

            if (input.Kind == DateTimeKind.Local || input.Kind == DateTimeKind.Unspecified)
            {
                convert = input.ToUniversalTime();
            }
            else
            {
                convert = input;
            }
            return string.Format(CultureInfo.InvariantCulture, "'{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}.{6:D3}'", (convert.Year), (convert.Month), (convert.Day), (convert.Hour), (convert.Minute), (convert.Second), (convert.Millisecond));
        }

        /// <summary>
        /// Orders day, month and year by reordering the placeholders. Unlike the other date
        /// converters, it keeps the time exactly as given, with no UTC conversion.
        /// </summary>
        internal static string DateTimeDDMMYYYY(System.DateTime input)
        {
            if (input == DateTime.MinValue)
            {
                return "NULL";
            }
            DateTime convert = input;
            return string.Format(CultureInfo.InvariantCulture, "'{2:D2}-{1:D2}-{0:D4} {3:D2}:{4:D2}:{5:D2}'", convert.Year, convert.Month, (convert.Day), (convert.Hour), (convert.Minute), (convert.Second));
        }


	    internal static string DateTime2(System.DateTime input)
	    {
		    if (input == DateTime.MinValue)
		    {
			    return "NULL";
		    }
		    DateTime convert;

		    if (input.Kind == DateTimeKind.Local || input.Kind == DateTimeKind.Unspecified)
		    {
			    convert = input.ToUniversalTime();
		    }
		    else
		    {
			    convert = input;
		    }
            DateTime convertSeconds = new DateTime(convert.Year, convert.Month, convert.Day, convert.Hour, convert.Minute, convert.Second);
            // The ticks left after truncating to the whole second are 100-nanosecond units, so
            // multiplying by 100 gives nanoseconds for the nine-digit fraction. For example, a
            // remainder of 1234567 ticks is written as .123456700, and the largest possible
            // remainder still fits nine digits.
            long ticks = (convert.Ticks - convertSeconds.Ticks)*100L;
            return string.Format(CultureInfo.InvariantCulture, "'{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}.{6:D9}'", convert.Year, convert.Month, convert.Day, convert.Hour, convert.Minute, convert.Second, ticks);
	    }

        internal static string Boolean(bool input)
        {
            return input ? "1" : "0";
        }

        internal static string Char(char input)
        {
            return "'" + input.ToString().Replace("'", "''") + "'";
        }

        /// <summary>
        /// Writes a hex binary literal with two upper-case digits per byte: {0x0A, 0xFF} gives
        /// 0x0AFF, and an empty array gives 0x.
        /// </summary>
        internal static string ByteArray(byte[] input)
        {
            StringBuilder builder = new StringBuilder("0x");
            for (int row = 0; row < input.Length; ++row)
            {
                builder.AppendFormat("{0:X2}", input[row]);
            }
            return builder.ToString();
        }

        internal static string DbGeometry(System.Data.Spatial.DbGeometry input)
        {
            return string.Format("'{0}'", input.AsText());
        }

        internal static string DbGeography(System.Data.Spatial.DbGeography input)
        {
            return string.Format("'{0}'", input.AsText());
        }

        /// <summary>
        /// Returned unchanged and unquoted, so the caller's text goes into the SQL exactly as
        /// written.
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
        /// Writes a parenthesized, comma-separated list such as (1, 2, 3); an empty list gives ().
        /// </summary>
        internal static string ListOfShorts(List<Int16> input)
        {
            StringBuilder output = new StringBuilder("(");
            for (int index = 0; index < input.Count; ++index)
            {
                if (index != 0)
                {
                    output.Append(", ");
                }
                output.Append(input[index].ToString());
            }
            output.Append(")");
            return output.ToString();
        }
    }
}
