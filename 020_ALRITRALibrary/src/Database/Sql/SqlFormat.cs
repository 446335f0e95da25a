/*
 * Turns .NET values into SQL Server literal text and substitutes them into composite format
 * strings. Each formatting method maps every argument through TranslateObject, which dispatches on
 * the runtime type to a Translate helper. It then calls String.Format with the invariant culture.
 * The variants differ only in how DateTime arguments are written: whole seconds, milliseconds, or
 * seven fractional digits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data.Spatial;

namespace ALRITRA.Library.Database.Sql
{
    // Only instance is a collection of static methods
    public class SqlFormat
    {
        /// <summary>
        /// e.g. Format("WHERE Id = {0} AND Name = {1}", 5, "it's") gives WHERE Id = 5 AND Name =
        /// 'it''s'; a null argument becomes NULL.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            object[] sqlParameters = new object[args.Length];
            for (int i = 0; i < args.Length; ++i)
            {
                sqlParameters[i] = TranslateObject(args[i]);
            }

            return String.Format(CultureInfo.InvariantCulture, format, sqlParameters);
        }


        /// <summary>
        /// DateTime arguments keep three digits of milliseconds after the seconds; every other
        /// argument goes through TranslateObject as in Format.
        /// </summary>
        public static string FormatDateTimeMSec(string format, params object[] args)
        {
            object[] sqlParameters = new object[args.Length];
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] is DateTime)
                {
                    sqlParameters[i] = Translate.DateTimeYYYYMMDDMSec((DateTime)args[i]);
                }
                else
                {
                    sqlParameters[i] = TranslateObject(args[i]);
                }
            }

            return String.Format(CultureInfo.InvariantCulture, format, sqlParameters);
        }

        /// <summary>
        /// Same as Format, except that DateTime arguments are written with seven fractional digits,
        /// matching datetime2 precision.
        /// </summary>
        public static string FormatDateTime2(string format, params object[] args)
        {
            object[] sqlParameters = new object[args.Length];
            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] is DateTime)
                {
                    sqlParameters[i] = Translate.DateTime2((DateTime)args[i]);
                }
                else
                {
                    sqlParameters[i] = TranslateObject(args[i]);
                }
            }

            return String.Format(CultureInfo.InvariantCulture, format, sqlParameters);
        }

        /// <summary>
        /// Maps the wildcards * and ? to SQL LIKE's % and _, so ab*c? becomes ab%c_; nothing is
        /// quoted or escaped.
        /// </summary>
        internal static string FormatLike(string likeString)
        {
            return likeString.Replace('*', '%').Replace('?', '_');
        }

        /// <summary>
        /// Returns the SQL text for one value by testing its runtime type in turn. Null gives NULL.
        /// Numbers other than double, such as int, long or decimal, reach the final fallback, e.g.
        /// 1.5m is written 1.5.
        /// </summary>
        internal static string TranslateObject(object input)
        {
            string output = string.Empty;
            if (input == null)
            {
                output = "NULL";
            }
            else if (input is string)
            {
                output = Translate.String((string)input);
            }
            else if (input is NString)
            {
                output = Translate.NString((NString)input);
            }
            else if (input is Guid)
            {
                output = Translate.Guid((Guid)input);
            }
            else if (input is DateTime)
            {
                output = Translate.DateTimeYYYYMMDD((DateTime)input);
            }
            else if (input is Boolean)
            {
                output = Translate.Boolean((Boolean)input);
            }
            else if (input is char)
            {
                output = Translate.Char((char)input);
            }
            else if (input is double)
            {
                // The R format keeps enough digits to round-trip the double in the invariant
                // culture; NaN is written as NULL.
                output = ((double)input).ToString("R", CultureInfo.InvariantCulture);
                if (output == "NaN")
                    output = "NULL";
            }
            else if (input is Enum)
            {
                // An enum is written as its integer value, e.g. a member equal to 3 becomes 3.
                output = ((int)input).ToString();
            }
            else if (input is byte[])
            {
                output = Translate.ByteArray((byte[])input);
            }
            else if (input is List<short>)
            {
                output = Translate.ListOfShorts((List<short>)input);
            }
            else if (input is DbGeometry)
            {
                output = Translate.DbGeometry((DbGeometry)input);
            }
            else if (input is DbGeography)
            {
                output = Translate.DbGeography((DbGeography)input);
            }
            else if (input is VerbatimString)
            {
                output = Translate.VerbatimString((VerbatimString)input);
            }
            else if (input is DatabaseVariable)
            {
                output = Translate.DatabaseVariable((DatabaseVariable)input);
            }
            else
            {   // Any object
                // The fallback puts the invariant-culture text in the SQL unquoted, so this suits
                // numbers and types that already render as SQL text.
                output = Convert.ToString(input, CultureInfo.InvariantCulture);
            }
            return output;
        }
    }
}
