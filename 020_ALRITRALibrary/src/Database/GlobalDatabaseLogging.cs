using System;
using System.Globalization;

namespace ALRITRA.Library.Database
{
    /// <summary>
    /// Logging options that every database instance starts with and always keeps.
    /// </summary>
    public static class GlobalDatabaseLogging
    {
        /// <summary>
        /// Each option is one bit; the highest is last (LogAll relies on it).
        /// </summary>
        [Flags]
        public enum DatabaseLoggingOptions
        {
            None = 0,
            Open = 1,
            Command = 2,
            InsertAutoIncrement = 4,
            Reader = 8,
            GetDataTable = 16,
            ViewExists = 32,
            StoredProcedure = 64
        }

        public static DatabaseLoggingOptions Options { get; set; }

        /// <summary>
        /// Formats a log line; without arguments the format is returned as it is.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
