/*
 * Turns .NET values into SQL literal text and substitutes them into composite format strings using
 * the invariant culture. The three public methods share TranslateObject for every value and differ
 * only in how a DateTime is written. Format gives a #-delimited literal to the second,
 * FormatDateTimeMSec a quoted form with milliseconds, and FormatDateTime2 a quoted form with nine
 * fractional digits. Because the converted arguments are already strings, format specifiers inside
 * placeholders act on that text, not on the original value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data.OleDb;



namespace ALRITRA.Library.Database.Access
{
    /// <summary>
    /// Formats objects into SQL literal text.
    /// </summary>
    public class AccessFormat
    {
        /// <summary>
        /// Format the text string.
        /// </summary>
        /// <param name="format">Uses the standard .NET composite format syntax.</param>
        /// <param name="args">The objects that are to be formatted.</param>
        /// <returns>The text string with the objects formatted.</returns>
        public static string Format(string format, params object[] args)
        {
            // Every argument is replaced by its literal text first. For example, "WHERE Name = {0}
            // AND Id = {1}" with "O'Brien" and 7 gives WHERE Name = 'O''Brien' AND Id = 7.
            object[] converted = new object[args.Length];
            for (int index = 0; index < args.Length; ++index)
            {
                converted[index] = TranslateObject(args[index]);
            }
            return string.Format(CultureInfo.InvariantCulture, format, converted);
        }

        public static string FormatDateTimeMSec(string format, params object[] args)
        {
            object[] converted = new object[args.Length];
            for (int index = 0; index < args.Length; ++index)
            {
                if (args[index] is DateTime)
                {
                    converted[index] = Translate.DateTimeYYYYMMDDMSec((DateTime)args[index]);
                }
                else
                {
                    converted[index] = TranslateObject(args[index]);
                }
            }
            return string.Format(CultureInfo.InvariantCulture, format, converted);
        }

	    /// <summary>
	    /// Format the text string using SQL Server datetime2 for dates and format always in UCT.
	    /// </summary>
	    /// <param name="format">Uses the standard .NET composite format syntax.</param>
	    /// <param name="args">The objects that are to be formatted.</param>
	    /// <returns>The text string with the objects formatted.</returns>
	    public static string FormatDateTime2(string format, params object[] args)
	    {
		    object[] converted = new object[args.Length];
		    for (int index = 0; index < args.Length; ++index)
		    {
			    if (args[index] is DateTime)
			    {
				    converted[index] = Translate.DateTime2((DateTime) args[index]);
			    }
			    else
			    {
				    converted[index] = TranslateObject(args[index]);
			    }
		    }
		    return string.Format(CultureInfo.InvariantCulture, format, converted);
	    }

        /// <summary>
        /// Turns the wildcards * and ? into LIKE's % and _; for example, "ab*c?" becomes "ab%c_".
        /// Any % or _ already present is left unchanged.
        /// </summary>
        internal static string FormatLike(string likeString)
        {
            return likeString.Replace('*', '%').Replace('?', '_');
        }

        /// <summary>
        /// Null is tested first, and every later branch matches on runtime type. Anything unlisted
        /// falls back to invariant Convert.ToString, so ints and longs become plain digits.
        /// </summary>
        internal static string TranslateObject(object input)
        {
            string result = string.Empty;
            if (input == null)
            {
                result = "NULL";
            }
            else if (input is string)
            {
                result = Translate.String((string)input);
            }
            else if (input is NString)
            {
                result = Translate.NString((NString)input);
            }
            else if (input is Guid)
            {
                result = Translate.Guid((Guid)input);
            }
            else if (input is DateTime)
            {
                result = Translate.DateTimeYYYYMMDD((DateTime)input);
            }
            else if (input is Boolean)
            {
                result = Translate.Boolean((bool)input);
            }
            else if (input is Char)
            {
                result = Translate.Char((char)input);
            }
            else if ( input is double )
            {
                // Round-trip digits in the invariant culture, so no decimal comma appears. NaN is
                // written as NULL.
                result = ((double)input).ToString("R", CultureInfo.InvariantCulture);
                if (result == "NaN")
                {
                    result = "NULL";
                }
            }
            else if (input is Enum)
            {
                // Unboxing to int requires the enum's underlying type to be int. The number is
                // written, not the name.
                result = ((int)input).ToString();
            }
            else if (input is byte[])
            {
                result = Translate.ByteArray((byte[])input);
            }
            else if (input is List<Int16>)
            {
                result = Translate.ListOfShorts((List<Int16>)input);
            }
            else if (input is System.Data.Spatial.DbGeometry)
            {
                result = Translate.DbGeometry((System.Data.Spatial.DbGeometry)input);
            }
            else if (input is System.Data.Spatial.DbGeography)
            {
                result = Translate.DbGeography((System.Data.Spatial.DbGeography)input);
            }
            else if (input is VerbatimString)
            {
                result = Translate.VerbatimString((VerbatimString)input);
            }
            else if (input is DatabaseVariable)
            {
                result = Translate.DatabaseVariable((DatabaseVariable) input);
            }
            else
            {
                result = Convert.ToString(input, CultureInfo.InvariantCulture);
            }
            return result;
        }
    }
}
