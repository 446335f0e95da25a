/*
 * Runs SQL text against SQL Server through System.Data.SqlClient and implements IDatabaseInterface
 * and IDatabaseLogging for it. Each operation either opens its own connection from
 * ConnectionParams via Open and disposes it, or works on a connection the caller passes in.
 * Readers are opened with CommandBehavior.CloseConnection, so disposing the reader closes its
 * connection. Values enter the SQL as literal text built by SqlFormat and Translate, not as
 * command parameters, and stored-procedure calls and variable statements are assembled as strings
 * here or in SqlVariable. CommandTimeOutPeriod is applied by the non-query and insert paths, and
 * the loggingOptions flags gate the lines that LogFormat writes to the trace listeners.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using System.Collections.Generic;

namespace ALRITRA.Library.Database.Sql
{
    internal class SqlDatabase : IDatabaseInterface, IDatabaseLogging
    {
        internal const int SRID = 0;  // 0 is unspecified; only works with STDistance and STEquals, not others

        private ServerDatabaseName name;
        private uint? connectTimeout;

        public bool Pooling { get; set; }

        public ConnectionParams ConnectionParams { get; private set; }

        /// <summary>
        /// Seconds copied to SqlCommand.CommandTimeout by ExecuteCommand, ExecuteTransaction and
        /// ExecuteAutoIncrementInsert. A negative value, the default -1, leaves the command's own
        /// default timeout in place, and in ADO.NET 0 means no limit. The reader, view and schema
        /// paths do not read it.
        /// </summary>
        public int CommandTimeOutPeriod
        {
            get
            {
                return commandTimeOutPeriod;
            }

            set
            {
                commandTimeOutPeriod = value;
            }
        }

        private int commandTimeOutPeriod = -1;

        /// <summary>
        /// Passed by the IDatabaseInterface reader methods; ADO.NET treats a CommandTimeout of 0 as
        /// waiting without limit.
        /// </summary>
        protected const int DefaultCommandTimeout = 0;

        // By default all logging goes to the trace listeners
        private void LogFormat(string format, params object[] args)
        {
            // The time stamp is UTC and the thread name is left-aligned in a 20-character field,
            // so an unnamed thread leaves 20 blanks; the caller's text is then formatted by
            // GlobalDatabaseLogging.Format and appended.
            DateTime timeStamp = DateTime.UtcNow;

            StringBuilder outputString = new StringBuilder();
            string threadName = Thread.CurrentThread.Name;
            outputString.AppendFormat("### Database ### {0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}:{0:ss}. {1,-20}. ",
                timeStamp, threadName);
            string s = GlobalDatabaseLogging.Format(format, args);
            outputString.Append(s);
            Trace.WriteLine(outputString.ToString());
        }

        // Database class supports the IDatabaseLogging interface so you can instance logging on a single Instance
        // Default is to use the logging options from the global logging context       
        private GlobalDatabaseLogging.DatabaseLoggingOptions loggingOptions = GlobalDatabaseLogging.Options;

        /// <summary>
        /// loggingOptions is taken from GlobalDatabaseLogging.Options when the instance is created.
        /// Afterwards it changes only through LogAll or Log.
        /// </summary>
        public SqlDatabase(ServerDatabaseName name, uint? connectTimeout, bool pooling)
        {
            this.name = name;
            this.connectTimeout = connectTimeout;
            this.Pooling = pooling;

            // create the connection parameters for this server and database
            ConnectionParams = new ConnectionParams(name.ServerName, name.DatabaseName);

            // set up the connection options
            ConnectionParams.Pooling = pooling;
            ConnectionParams.ConnectTimeout = connectTimeout;
            ConnectionParams.MinimumPoolSize = 1;
        }

        /// <summary>
        /// Opens a new SqlConnection on the given string and hands ownership to the caller, who
        /// must dispose it. If Open throws, the connection is closed before the exception is
        /// rethrown.
        /// </summary>
        public DbConnection Open(string newConnectionString)
        {
            // Each logging check requires every bit of the named flag to be set in loggingOptions;
            // the same test gates every other log line in this class.
            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Open) == GlobalDatabaseLogging.DatabaseLoggingOptions.Open)
            {
                LogFormat("Opening using {0}", newConnectionString);
            }

            SqlConnection connection = new SqlConnection();
            connection.ConnectionString = newConnectionString;
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Close();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// The connection string is rebuilt from ConnectionParams on each call.
        /// </summary>
        public DbConnection Open()
        {
            string useConnectionString = ConnectionParams.ConnectionString();
            return Open(useConnectionString);
        }

        /// <summary>
        /// The connection is opened for this one command and disposed afterwards, even when the
        /// command throws.
        /// </summary>
        public void ExecuteCommand(string commandText)
        {
            using (SqlConnection connection = Open() as SqlConnection)
            {
                ExecuteCommand(connection, commandText);
            }
        }

        /// <summary>
        /// Runs the whole text as one command inside one transaction on a fresh connection. It
        /// commits only after ExecuteNonQuery returns, and an exception rolls the transaction back
        /// before it is rethrown, so no statement of a failed batch is kept.
        /// </summary>
        public void ExecuteTransaction(string commandText)
        {
            using (SqlConnection connection = Open() as SqlConnection)
            {
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Command) == GlobalDatabaseLogging.DatabaseLoggingOptions.Command)
                    {
                        LogFormat("Transaction {0}", commandText);
                    }

                    using (SqlCommand command = new SqlCommand(commandText, connection, transaction))
                    {

                        if (commandTimeOutPeriod >= 0)
                            command.CommandTimeout = commandTimeOutPeriod;
                        try
                        {
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                        catch
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// args are turned into SQL literals by SqlFormat.Format first, e.g. ("DELETE FROM T WHERE
        /// Id = {0}", 7) runs DELETE FROM T WHERE Id = 7.
        /// </summary>
        public void ExecuteCommand(string commandText, params object[] args)
        {
            using (SqlConnection connection = Open() as SqlConnection)
            {
                ExecuteCommand(connection, Format(commandText, args));
            }
        }

        /// <summary>
        /// Uses the caller's open connection and leaves it open; only the command is disposed.
        /// </summary>
        public void ExecuteCommand(SqlConnection connection, string commandText)
        {
            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Command) == GlobalDatabaseLogging.DatabaseLoggingOptions.Command)
            {
                LogFormat("Execute {0}", commandText);
            }

            using (SqlCommand command = new SqlCommand(commandText, connection))
            {
                if (commandTimeOutPeriod >= 0)
                    command.CommandTimeout = commandTimeOutPeriod;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Enlists the command in the caller's transaction. Nothing is committed or closed here;
        /// the caller ends the transaction and owns the connection.
        /// </summary>
        public void ExecuteCommand(DbConnection connection, string commandText, DbTransaction transaction)
        {
            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Command) == GlobalDatabaseLogging.DatabaseLoggingOptions.Command)
            {
                LogFormat("Execute Transaction {0}", commandText);
            }

            using (SqlCommand command = new SqlCommand(commandText, connection as SqlConnection, transaction as SqlTransaction))
            {
                if (commandTimeOutPeriod >= 0)
                    command.CommandTimeout = commandTimeOutPeriod;

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the insert and then reads back the identity on one fresh connection, logging both
        /// the text and the result when the InsertAutoIncrement flag is set.
        /// </summary>
        public object ExecuteAutoIncrementInsert(string commandText)
        {
            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement) == GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement)
            {
                LogFormat("Auto Increment Insert {0}", commandText);
            }

            object result = null;
            using (SqlConnection connection = Open() as SqlConnection)
            {
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    if (commandTimeOutPeriod >= 0)
                        command.CommandTimeout = commandTimeOutPeriod;

                    command.ExecuteNonQuery();
                    // The same SqlCommand runs both steps on the same connection, so they share a
                    // session and @@IDENTITY gives the last identity value that session produced.
                    // If none was produced, the result is DBNull.Value. The timeout set above
                    // applies to both steps.
                    command.CommandText = "SELECT @@IDENTITY";
                    result = command.ExecuteScalar();
                }
            }

            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement) == GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement)
            {
                LogFormat("Auto Increment Identity {0}", result);
            }

            return result;
        }

        /// <summary>
        /// Returns a reader that owns the connection: CommandBehavior.CloseConnection closes it
        /// when the reader is disposed. This also holds for a connection passed in as
        /// openConnection, so that connection is closed once the reader is done. With
        /// sequentialAccess, the columns of each row must be read in order.
        /// </summary>
        protected IDataReader ExecuteReader(string commandText, bool sequentialAccess, int commandTimeout, SqlConnection openConnection=null)
        {
            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Reader) == GlobalDatabaseLogging.DatabaseLoggingOptions.Reader)
            {
                LogFormat("Reader {0}", commandText);
            }

            IDataReader reader = null;
            SqlConnection connection;

            if (openConnection == null)
            {   // open a connection just for this command
                connection = Open() as SqlConnection;
            }
            else
            {   // re-use the connection (e.g. for a low-level command transaction)
                connection = openConnection;
            }

            SqlCommand command = new SqlCommand(commandText, connection);
            // The timeout comes from the argument, not from CommandTimeOutPeriod.
            command.CommandTimeout = commandTimeout;

            try
            {
                if (sequentialAccess)
                {   // Every field on left to right, per record
                    reader = new DataReader(command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection));
                }
                else
                {   // Any access on any field on records in any order
                    reader = new DataReader(command.ExecuteReader(CommandBehavior.CloseConnection));
                }
            }
            catch (SqlException)
            {
                // On a SqlException no reader exists to close the connection, so it is closed here
                // before rethrowing.
                connection.Close();
                throw;
            }

            // Disposing the command does not close the reader it produced, so the reader is
            // returned still open.
            command.Dispose();
            return reader;
        }

        /// <summary>
        /// Returns the schema table of a view: one row per column, with key information from
        /// CommandBehavior.KeyInfo. It returns null when ViewExists reports no such view. Because
        /// ViewExists queries only sys.views, a plain table name also gives null. ViewExists opens
        /// a separate connection of its own for the check.
        /// </summary>
        public DataTable GetDataTable(string tableOrViewName, DbConnection openConnection = null)
        {
            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.GetDataTable) == GlobalDatabaseLogging.DatabaseLoggingOptions.GetDataTable)
            {
                LogFormat("Get Data Table {0}", tableOrViewName);
            }

            DataTable dataTable = null;
            SqlConnection connection;

            if (openConnection == null)
            {   // open a connection just for this command
                connection = Open() as SqlConnection;
            }
            else
            {   // re-use the connection (e.g. for a low-level command transaction)
                connection = openConnection as SqlConnection;
            }

            // Don't use this method to get the data table for something that isn't there
            if ((this as IDatabaseInterface).ViewExists(tableOrViewName))
            {
                // This query doesn't return any rows
                using (SqlCommand query = new SqlCommand(String.Format("SELECT TOP 0 * FROM {0}", QuoteIdentifier(tableOrViewName)), connection))
                {
                    // SELECT TOP 0 returns metadata and no rows. The reader closes the connection
                    // on dispose, including one the caller passed in.
                    using (IDataReader reader = new DataReader(query.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection)))
                    {
                        if (reader != null)
                        {
                            dataTable = reader.GetSchemaTable();
                        }
                    }
                }
            }
            else if (openConnection == null)
            {   // the connection opened above is not handed to a reader, so close it here
                connection.Close();
            }

            return dataTable;
        }

        #region Formatting Interface

        public static string Format(string format, params object[] args)
        {
            return SqlFormat.Format(format, args);
        }

        /// <summary>
        /// Wraps the whole name as one bracketed identifier and doubles each closing bracket: a]b
        /// becomes [a]]b], and dbo.T becomes [dbo.T], a single name containing a dot.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string ParameterName(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Parameter name must not be empty");
            }
            foreach (char c in key)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$'))
                {
                    throw new ArgumentException("Invalid parameter name " + key);
                }
            }
            return "@" + key;
        }

        public static string FormatDateTimeMSec(string format, params object[] args)
        {
            return SqlFormat.FormatDateTimeMSec(format, args);
        }


        public static string FormatDateTime2(string format, params object[] args)
        {
            return SqlFormat.FormatDateTime2(format, args);
        }

        #endregion

        #region Database-type-specific implementations of IDatabaseInterface

        string IDatabaseInterface.Format(string format, params object[] args)
        {
            return Format(format, args);
        }

        string IDatabaseInterface.FormatDateTimeMSec(string format, params object[] args)
        {
            return FormatDateTimeMSec(format, args);
        }

        string IDatabaseInterface.FormatDateTime2(string format, params object[] args)
        {
            return FormatDateTime2(format, args);
        }

        string IDatabaseInterface.DeclareVariable(DatabaseVariable variableName, Type type)
        {
            return SqlVariable.Declare(variableName, type);
        }

        string IDatabaseInterface.SetVariable(DatabaseVariable variableName, Type variableType, object value)
        {
            return SqlVariable.Set(variableName, variableType, value);
        }

        /// <summary>
        /// Looks the name up under the dbo schema in sys.views, with a 10-second timeout, on a
        /// connection of its own. A match also needs the returned name to equal viewName exactly
        /// and the type column to be "V ", the view code padded to the column's two characters.
        /// </summary>
        bool IDatabaseInterface.ViewExists(string viewName)
        {
            bool exists = false;

            // Single quotes are doubled so a name such as it's stays inside one N'...' literal;
            // null passes through as null.
            string escapedViewName = viewName == null ? null : viewName.Replace("'", "''");
            string query = string.Format("SELECT type, name FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[{0}]')", escapedViewName);

            using (SqlConnection connection = Open() as SqlConnection)
            {
                // The reader takes over the connection and closes it on dispose; the outer using
                // then disposes a connection that is already closed.
                using (IDataReader reader = ExecuteReader(query, true /*sequentialAccess*/, 10 /*commandTimeout in seconds*/, connection))
                {
                    if (reader != null && reader.Read())
                    {
                        string typeString = reader.GetString(0);
                        exists = (reader.GetString(1) == viewName) && typeString == "V ";
                    }
                }
            }

            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.ViewExists) == GlobalDatabaseLogging.DatabaseLoggingOptions.ViewExists)
            {
                LogFormat("ViewExists {0}", query);
            }

            return exists;
        }

        /// <summary>
        /// Builds and runs one batch. It declares a table variable of type GuidArray, inserts every
        /// identifier into its ID column, and passes that variable to
        /// [sp_&lt;table&gt;_&lt;postfix&gt;]. A null or empty list does nothing. For table T and
        /// postfix Del, the last line is EXEC [sp_T_Del] followed by the variable name.
        /// </summary>
        void IDatabaseInterface.ExecuteStoredProcedure(string table, string postfix, List<Guid> identifiers)
        {
             if (identifiers != null && identifiers.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                Guid deletionGuid = System.Guid.NewGuid();
                // The variable name comes from a fresh Guid with dashes replaced by underscores,
                // so it is a valid identifier and differs on every call.
                String deletionTable = "@Del" + deletionGuid.ToString().Replace('-', '_');

                // Define a memory resident table
                stringBuilder.AppendFormat("DECLARE {0} AS GuidArray", deletionTable);

                // Add the guids to this table
                Byte count = 0;
                char comma = ' ';
                foreach (Guid id in identifiers)
                {
                    // count is a byte, so in the default unchecked context it wraps to 0 after 256
                    // identifiers and a new INSERT ... VALUES statement begins. Ids 1 to 256 go
                    // into the first statement, and id 257 starts the second; each statement
                    // begins without a leading comma.
                    if (count++ == 0)
                    {
                        stringBuilder.AppendFormat("\nINSERT INTO {0}([ID]) VALUES", deletionTable);
                        comma = ' ';
                    }
                    stringBuilder.Append(comma);
                    comma = ',';
                    // Each Guid is quoted by Translate.Guid through Format; Guid.Empty is written
                    // as NULL.
                    stringBuilder.Append(Format("({0})", id));
                }
                stringBuilder.Append("\n");

                // Call sp_<table>_<postfix> <memtable>
                stringBuilder.AppendFormat("EXEC {0} {1}\n", QuoteIdentifier("sp_" + table + "_" + postfix), deletionTable);

                string runCommands = stringBuilder.ToString();

                if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure) == GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure)
                {
                    LogFormat("Stored Procedure {0}", runCommands);
                }

                // Runs on a fresh connection through ExecuteCommand, without a transaction.
                ExecuteCommand(runCommands);
            }         
        }

        string IDatabaseInterface.ExecuteStoredProcedure(string table, string postfix, List<KeyValuePair<string, object>> keyValues)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendFormat("EXECUTE {0}", QuoteIdentifier("sp_" + table + "_" + postfix));

            char comma = ' ';
            foreach (KeyValuePair<String, Object> keyValue in keyValues)
            {
                stringBuilder.Append(comma);

                stringBuilder.AppendFormat("{0} = ", ParameterName(keyValue.Key));
                stringBuilder.Append(FormatDateTime2("{0}", keyValue.Value));

                comma = ',';
            }

            string outputString = stringBuilder.ToString() + ";";

            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure) == GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure)
            {
                LogFormat("Stored Procedure Text {0}", outputString);
            }

            return outputString;
        }

        object IDatabaseInterface.InsertAutoIncrementRow(string commandText)
        {
            return ExecuteAutoIncrementInsert(commandText);
        }

        /// <summary>
        /// Uses sequential access and a timeout of 0, so the command waits without limit; the
        /// reader closes its own fresh connection.
        /// </summary>
        IDataReader IDatabaseInterface.ExecuteReader(string commandText)
        {
            return ExecuteReader(commandText, true, DefaultCommandTimeout);
        }

        /// <summary>
        /// A connection passed in here is closed when the returned reader is disposed.
        /// </summary>
        IDataReader IDatabaseInterface.ExecuteReader(DbConnection openConnection, string commandText)
        {
            return ExecuteReader(commandText, true, DefaultCommandTimeout, openConnection as SqlConnection);
        }

        string IDatabaseInterface.UpdatePath
        {
            get
            {
                return ("Sql");
            }
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for a connection from another provider.
        /// </summary>
        void IDatabaseInterface.ExecuteCommand(DbConnection connection, string commandText)
        {
            ExecuteCommand((SqlConnection)connection, commandText);
        }

        /// <summary>
        /// Maps a sample value to a SQL Server column type. Strings get nvarchar sized to their
        /// length, clamped to 1..4000, so an empty string gives nvarchar(1) and a 5000-character
        /// string gives nvarchar(4000). Enums map to int. Null, and any unlisted type such as float
        /// or decimal, give null.
        /// </summary>
        string IDatabaseInterface.GetColumnType(object o)
        {
            string type = string.Empty;

            if (o is char)
            {
                return "char";
            }
            else if (o is byte) 
            {
                return "tinyint";
            }
            else if (o is short)
            {
                return ("smallint");
            }
            else if (o is int)
            {
                return ("int");
            }
            else if (o is long)
            {
                return ("bigint");
            }
            else if (o is double)
            {
                return ("float");
            }
            else if (o is string)
            {
                int length = o.ToString().Length;
                if (length > 4000)
                {
                    length = 4000;
                }
                else if (length < 1)
                {
                    length = 1;
                }
               return (string.Format("nvarchar({0})", length));
            }
            else if (o is DateTime)
            {
                return ("datetime");
            }
            else if (o is Boolean)
            {
                return ("bit");
            }
            else if (o is Enum)
            {
                return ("int");
            }
            else if (o is Guid)
            {
                return ("uniqueidentifier");
            }
            else
            {
                type = null;
            }
            return type;
        }


        #endregion

        #region IDatabaseLogging Interface
        public void LogAll()
        {
            Array databaseLoggingOptionsValues = Enum.GetValues(typeof(GlobalDatabaseLogging.DatabaseLoggingOptions));
            // Enum.GetValues sorts the values by magnitude, so the last one is the highest flag.
            // Shifting it left and subtracting 1 sets that bit and every lower bit, e.g. a highest
            // flag of 64 gives 127.
            loggingOptions = (GlobalDatabaseLogging.DatabaseLoggingOptions)(((int)databaseLoggingOptionsValues.GetValue(databaseLoggingOptionsValues.Length - 1) << 1) - 1);

            // Add in any new bits that were added midstream
            loggingOptions |= GlobalDatabaseLogging.Options;
        }

        // Set new options and return the old one
        public GlobalDatabaseLogging.DatabaseLoggingOptions Log(GlobalDatabaseLogging.DatabaseLoggingOptions options)
        {
            GlobalDatabaseLogging.DatabaseLoggingOptions oldLoggingOptions = loggingOptions;
            // The global options are always ORed in, so an instance can add logging but cannot
            // turn off a flag that is set globally.
            loggingOptions = options | GlobalDatabaseLogging.Options;
            return oldLoggingOptions;
        }

        #endregion


    };
}
