/*
 * Runs SQL text against a Jet OLE DB 4.0 database through OleDb, opening a new connection for each
 * call unless the caller passes one in. Commands, transactions, auto-increment inserts, readers
 * and schema lookups all obtain connections through Open. Before writing a line to Trace through
 * LogFormat, each of them tests one bit of this instance's loggingOptions mask. Literal formatting
 * is handed to AccessFormat and variable text to AccessVariable. Of the two stored-procedure
 * helpers, one builds a batch and runs it, and the other only builds and returns the call text.
 * The IDatabaseLogging methods change which of the logging checks fire.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using ALRITRA.Library.Database;

namespace ALRITRA.Library.Database.Access
{
    internal class AccessDatabase : IDatabaseInterface, IDatabaseLogging
    {
        /// <summary>
        /// Spatial reference identifier that AccessVariable.Set passes to geometry::STGeomFromText.
        /// </summary>
        internal const int SRID = 0;

        private string databaseName;
        private UInt32? connectTimeout;

        /// <summary>
        /// Timeout given to readers opened through IDatabaseInterface.ExecuteReader; for an OleDb
        /// command a CommandTimeout of zero means wait without limit.
        /// </summary>
        protected const int DefaultCommandTimeout = 0;

        public bool Pooling { get; set; }

        public ConnectionParams ConnectionParams
        {
            get;
            private set;
        }

        /// <summary>
        /// A negative value, such as the initial -1, leaves the provider's default timeout on each
        /// command. A value of zero or more is copied onto the commands run by ExecuteCommand,
        /// ExecuteTransaction and ExecuteAutoIncrementInsert. Readers and GetDataTable do not use
        /// it.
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

        /// <summary>
        /// Prefixes the message with the UTC time to the second and the current thread name,
        /// left-aligned in 20 characters, then writes one line to Trace. An unnamed thread leaves
        /// that field blank.
        /// </summary>
        void LogFormat(string format, params object[] args)
        {
            DateTime t = DateTime.UtcNow;
            StringBuilder stringBuilder = new StringBuilder();
            string name = System.Threading.Thread.CurrentThread.Name;
            stringBuilder.AppendFormat("### Database ### {0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}:{0:ss}. {1,-20}. ", t, name);
            string s = GlobalDatabaseLogging.Format(format, args);
            stringBuilder.Append(s);
            Trace.WriteLine(stringBuilder.ToString());
        }

        /// <summary>
        /// Copied from the global options once, when the instance is created. Later changes to
        /// GlobalDatabaseLogging.Options reach this instance only through LogAll or Log.
        /// </summary>
        GlobalDatabaseLogging.DatabaseLoggingOptions loggingOptions = GlobalDatabaseLogging.Options;
        private int commandTimeOutPeriod = -1;

        /// <summary>
        /// Builds the ConnectionParams that the parameterless Open uses: the Jet OLEDB 4.0
        /// provider, the given pooling and connect timeout, and a minimum pool size of 1.
        /// </summary>
        public AccessDatabase(
            string databaseName,
            UInt32? connectTimeout,
            bool pooling)
        {
            this.databaseName = databaseName;
            this.connectTimeout = connectTimeout;
            Pooling = pooling;
            this.ConnectionParams = new ConnectionParams(databaseName, null);
            this.ConnectionParams.Pooling = pooling;
            this.ConnectionParams.ConnectTimeout = connectTimeout;
            this.ConnectionParams.MinimumPoolSize = 1;
            this.ConnectionParams.Provider = ConnectionParams.ProviderType.JetOLEDB40;
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it. If Open throws, the
        /// connection is closed before the exception is rethrown, so the caller never receives it.
        /// </summary>
        public DbConnection Open(string newConnectionString)
        {
            // Each logging check masks out a single flag, so it fires whenever that bit is set,
            // whatever other bits are set.
            if ((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Open) == GlobalDatabaseLogging.DatabaseLoggingOptions.Open)
            {
                LogFormat("Opening using {0}", newConnectionString);
            }
            OleDbConnection connection = new OleDbConnection();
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
        /// The connection string is rebuilt from ConnectionParams on every call, so changes to
        /// those settings affect later connections.
        /// </summary>
        public DbConnection Open()
        {
            string connectionString = this.ConnectionParams.ConnectionString();
            return Open(connectionString);
        }

        /// <summary>
        /// Opens and disposes a connection around a single non-query. The overload that takes a
        /// connection lets several statements share one connection.
        /// </summary>
        public void ExecuteCommand(string commandText)
        {
            using (OleDbConnection connection = this.Open() as OleDbConnection)
            {
                ExecuteCommand(connection, commandText);
            }
        }

        /// <summary>
        /// Runs the text as one non-query inside its own transaction on a new connection. Commit
        /// sits inside the try, so a failure during either execution or commit triggers Rollback,
        /// and the original exception is then rethrown.
        /// </summary>
        public void ExecuteTransaction(string commandText)
        {
            using (OleDbConnection connection = this.Open() as OleDbConnection)
            {
                using (OleDbTransaction transaction = connection.BeginTransaction())
                {
                    if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Command)== GlobalDatabaseLogging.DatabaseLoggingOptions.Command)
                    {
                        LogFormat("Transaction {0}", commandText);
                    }
                    using (OleDbCommand command = new OleDbCommand(commandText, connection, transaction))
                    {
                        if (commandTimeOutPeriod >= 0)
                        {
                            command.CommandTimeout = commandTimeOutPeriod;
                        }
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
        /// The arguments become SQL literals before execution. For example, "DELETE FROM T WHERE
        /// Name = {0}" with "O'Brien" runs DELETE FROM T WHERE Name = 'O''Brien'.
        /// </summary>
        public void ExecuteCommand(string commandText, params object[] args)
        {
            using (OleDbConnection connection = this.Open() as OleDbConnection)
            {
                ExecuteCommand(connection, Format(commandText, args));
            }
        }

        /// <summary>
        /// Runs on a connection the caller owns, which must already be open and is left open
        /// afterwards.
        /// </summary>
        public void ExecuteCommand(OleDbConnection connection, string commandText)
        {
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Command)== GlobalDatabaseLogging.DatabaseLoggingOptions.Command)
            {
                LogFormat("Execute {0}", commandText);
            }
            using (OleDbCommand command = new OleDbCommand(commandText, connection))
            {
                if (commandTimeOutPeriod >= 0)
                {
                    command.CommandTimeout = commandTimeOutPeriod;
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Both arguments are cast with as, so they are expected to be OleDb objects, and the
        /// transaction belongs with the given connection.
        /// </summary>
        public void ExecuteCommand(DbConnection connection, string commandText, DbTransaction transaction)
        {
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Command)== GlobalDatabaseLogging.DatabaseLoggingOptions.Command)
            {
                LogFormat("Execute Transaction {0}", commandText);
            }
            using (OleDbCommand command = new OleDbCommand(commandText, connection as OleDbConnection, transaction as OleDbTransaction))
            {
                if (commandTimeOutPeriod >= 0)
                {
                    command.CommandTimeout = commandTimeOutPeriod;
                }
                command.ExecuteNonQuery();
            }
        }

        public object ExecuteAutoIncrementInsert(string commandText)
        {
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement)== GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement)
            {
                LogFormat("Auto Increment Insert {0}", commandText);
            }
            object result = null;
            using (OleDbConnection connection = this.Open() as OleDbConnection)
            {
                using (OleDbCommand command = new OleDbCommand(commandText, connection))
                {
                    if (commandTimeOutPeriod >= 0)
                    {
                        command.CommandTimeout = commandTimeOutPeriod;
                    }
                    command.ExecuteNonQuery();
                    // Reusing the same command keeps the identity query on the insert's connection
                    // and with the same timeout.
                    command.CommandText = "SELECT @@IDENTITY";
                    result = command.ExecuteScalar();
                }
            }
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement)== GlobalDatabaseLogging.DatabaseLoggingOptions.InsertAutoIncrement)
            {
                LogFormat("Auto Increment Identity {0}", result);
            }
            return result;
        }

        /// <summary>
        /// Returns an open reader wrapped in DataReader. Because the command uses CloseConnection,
        /// closing the OleDb reader also closes the connection, including one passed in as
        /// openConnection. The caller must close the reader. On an OleDbException the connection is
        /// closed before the exception is rethrown.
        /// </summary>
        protected IDataReader ExecuteReader(string commandText, bool sequentialAccess, int commandTimeout, OleDbConnection openConnection=null)
        {
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.Reader)== GlobalDatabaseLogging.DatabaseLoggingOptions.Reader)
            {
                LogFormat("Reader {0}", commandText);
            }
            IDataReader dataReader = null;
            OleDbConnection connection;
            if (openConnection == null)
            {
                connection = this.Open() as OleDbConnection;
            }
            else
            {
                connection = openConnection;
            }
            OleDbCommand command = new OleDbCommand(commandText, connection);
            command.CommandTimeout = commandTimeout;
            try
            {
                // SequentialAccess makes columns readable only in order; both interface overloads
                // request it.
                if (sequentialAccess)
                {
                    dataReader = new DataReader(command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection));
                }
                else
                {
                    dataReader = new DataReader(command.ExecuteReader(CommandBehavior.CloseConnection));
                }
            }
            catch (OleDbException)
            {
                connection.Close();
                throw;
            }
            command.Dispose();
            return dataReader;
        }

        /// <summary>
        /// Returns the column schema of a view, one row per column with key information added by
        /// KeyInfo. Returns null when ViewExists rejects the name, so a plain table also gives
        /// null. ViewExists opens a separate connection of its own.
        /// </summary>
        public DataTable GetDataTable(string tableOrViewName, DbConnection openConnection=null)
        {
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.GetDataTable)== GlobalDatabaseLogging.DatabaseLoggingOptions.GetDataTable)
            {
                LogFormat("Get Data Table {0}", tableOrViewName);
            }
            DataTable result = null;
            OleDbConnection connection;
            if (openConnection == null)
            {
                connection = this.Open() as OleDbConnection;
            }
            else
            {
                connection = openConnection as OleDbConnection;
            }
            if ((this as IDatabaseInterface).ViewExists(tableOrViewName))
            {
                // TOP 0 returns no rows, only the column metadata needed for GetSchemaTable.
                using (OleDbCommand command = new OleDbCommand(string.Format("SELECT TOP 0 * FROM {0}", tableOrViewName), connection))
                {
                    // With CloseConnection, closing the OleDb reader closes this connection, even
                    // when the caller supplied it.
                    using (IDataReader readerWithSchema = new DataReader(command.ExecuteReader(CommandBehavior.KeyInfo| CommandBehavior.SequentialAccess | CommandBehavior.CloseConnection)))
                    {
                        if (readerWithSchema != null)
                        {
                            result = readerWithSchema.GetSchemaTable();
                        }
                    }
                }
            }
            else if (openConnection == null)
            {
                // The connection opened above is not handed to a reader, so it is closed here.
                connection.Close();
            }

            return result;
        }

        /// <summary>
        /// Static forms of the literal formatters, usable without an instance; the
        /// IDatabaseInterface members below forward to them.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return AccessFormat.Format(format, args);
        }

        public static string FormatDateTimeMSec(string format, params object[] args)
        {
            return AccessFormat.FormatDateTimeMSec(format, args);
        }

        public static string FormatDateTime2(string format, params object[] args)
        {
            return AccessFormat.FormatDateTime2(format, args);
        }

        #region Implementation of IDatabaseInterface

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

        /// <summary>
        /// Produces DECLARE text only; which types are allowed, and the error for any other type,
        /// come from AccessVariable.
        /// </summary>
        string IDatabaseInterface.DeclareVariable(DatabaseVariable variableName, Type type)
        {
            return AccessVariable.Declare(variableName, type);
        }

        string IDatabaseInterface.SetVariable(DatabaseVariable variableName, Type variableType, object value)
        {
            return AccessVariable.Set(variableName, variableType, value);

        }

        bool IDatabaseInterface.ViewExists(string viewName)
        {
            bool result = false;
            // Jet has no catalog views, so the provider's schema rowset of views is asked for the
            // name, which must match exactly.
            using (OleDbConnection connection = Open() as OleDbConnection)
            {
                // Opens a separate connection for the lookup on every call. Logging happens only
                // after the result is known.
                using (DataTable views = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Views, new object[] { null, null, viewName }))
                {
                    if (views != null && views.Rows.Count > 0)
                    {
                        // String == is ordinal and case-sensitive, so a provider row whose name
                        // differs only in case gives false.
                        result = (string)views.Rows[0]["TABLE_NAME"] == viewName;
                    }
                }
            }
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.ViewExists)== GlobalDatabaseLogging.DatabaseLoggingOptions.ViewExists)
            {
                LogFormat("ViewExists {0}", viewName);
            }
            return result;
        }

        /// <summary>
        /// Builds and runs one batch. It declares a GuidArray variable whose name is unique to the
        /// call, fills the variable with INSERT ... VALUES rows, then executes
        /// sp_&lt;table&gt;_&lt;postfix&gt; with it. A null or empty list does nothing.
        /// </summary>
        void IDatabaseInterface.ExecuteStoredProcedure(string table, string postfix, List<Guid> identifiers)
        {
            if (identifiers != null && identifiers.Count > 0)
            {
                StringBuilder stringBuilder = new StringBuilder();
                Guid guid = Guid.NewGuid();
                // Guid text contains dashes, which are replaced with underscores so that @Del plus
                // the Guid forms one identifier.
                string variable = "@Del" + guid.ToString().Replace('-', '_');
                stringBuilder.AppendFormat("DECLARE {0} AS GuidArray", variable);
                // b is a byte counter that wraps from 255 to 0, so a new INSERT statement starts
                // every 256 identifiers. For example, 300 identifiers give one INSERT of 256 rows
                // and one of 44.
                byte b = 0;
                char c = ' ';
                foreach (Guid current in identifiers)
                {
                    byte previous = b;
                    b = (byte)(previous + 1);
                    if (previous == 0)
                    {
                        stringBuilder.AppendFormat("\nINSERT INTO {0}([ID]) VALUES", variable);
                        // Resetting c means the first row after each VALUES has no leading comma.
                        c = ' ';
                    }
                    stringBuilder.Append(c);
                    c = ',';
                    // Each Guid goes through Format, so it is quoted, and Guid.Empty becomes NULL.
                    stringBuilder.Append(Format("({0})", current));
                }
                stringBuilder.Append("\n");
                stringBuilder.AppendFormat("EXEC sp_{0}_{1} {2}\n", table, postfix, variable);

                string s = stringBuilder.ToString();
                if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure)== GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure)
                {
                    LogFormat("Stored Procedure {0}", s);
                }
                ExecuteCommand(s);
            }
        }

        string IDatabaseInterface.ExecuteStoredProcedure(string table, string postfix, List<KeyValuePair<string, object>> keyValues)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat("EXECUTE sp_{0}_{1}", table, postfix);
            char c = ' ';
            foreach (KeyValuePair<string, object> current in keyValues)
            {
                stringBuilder.Append(c);
                stringBuilder.AppendFormat("@{0} = ", current.Key);
                stringBuilder.Append(FormatDateTime2("{0}", current.Value));
                c = ',';
            }
            string s = stringBuilder.ToString() + ";";
            if((loggingOptions & GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure)== GlobalDatabaseLogging.DatabaseLoggingOptions.StoredProcedure)
            {
                LogFormat("Stored Procedure Text {0}", s);
            }
            return s;
        }

        object IDatabaseInterface.InsertAutoIncrementRow(string commandText)
        {
            return ExecuteAutoIncrementInsert(commandText);
        }

        /// <summary>
        /// Both reader overloads request sequential access and use DefaultCommandTimeout.
        /// </summary>
        IDataReader IDatabaseInterface.ExecuteReader(string commandText)
        {
            return ExecuteReader(commandText, true, DefaultCommandTimeout);
        }

        IDataReader IDatabaseInterface.ExecuteReader(System.Data.Common.DbConnection openConnection, string commandText)
        {
            return ExecuteReader(commandText, true, DefaultCommandTimeout, openConnection as OleDbConnection);
        }

        string IDatabaseInterface.UpdatePath
        {
            get
            {
                return "Sql";
            }
        }

        void IDatabaseInterface.ExecuteCommand(DbConnection connection, string commandText)
        {
            // A direct cast, so a connection of any other type throws InvalidCastException here.
            ExecuteCommand((OleDbConnection)connection, commandText);
        }

        /// <summary>
        /// Maps a value's runtime type to a column type name, and gives null for a null value or
        /// any unlisted type. A string sizes the column from its own length, clamped to 1..4000:
        /// "abc" gives nvarchar(3), "" gives nvarchar(1), and a 5000-character string gives
        /// nvarchar(4000).
        /// </summary>
        string IDatabaseInterface.GetColumnType(object o)
        {
            string result = string.Empty;
            if (o is System.Byte)
            {
                result = "tinyint";
            }
            else if (o is System.Int16)
            {
                result = "smallint";
            }
            else if (o is System.Int32)
            {
                result = "int";
            }
            else if (o is System.Int64)
            {
                result = "bigint";
            }
            else if (o is System.Double)
            {
                result = "float";
            }
            else if (o is System.String)
            {
                int num = o.ToString().Length;
                if (num > 4000)
                {
                    num = 4000;
                }
                else if (num < 1)
                {
                    num = 1;
                }
                result = string.Format("nvarchar({0})", num);
            }
            else if (o is System.DateTime)
            {
                result = "datetime";
            }
            else if (o is System.Boolean)
            {
                result = "bit";
            }
            else if (o is System.Char)
            {
                result = "char";
            }
            else if (o is System.Enum)
            {
                // A boxed enum does not match the Int32 test above, so every enum reaches this
                // branch.
                result = "int";
            }
            else if (o is System.Guid)
            {
                result = "uniqueidentifier";
            }
            else
            {
                result = null;
            }
            return result;
        }

        #endregion


        #region Implementation of IDatabaseLogging

        public void LogAll()
        {
            // Enum.GetValues returns the values in ascending order, so the last one is the highest
            // flag. Shifting it left and subtracting one sets every bit up to and including it;
            // for example, 64 gives 127. The global options are then ORed in.
            Array values = Enum.GetValues(typeof (GlobalDatabaseLogging.DatabaseLoggingOptions));
            loggingOptions = (GlobalDatabaseLogging.DatabaseLoggingOptions) (((((int) values.GetValue(values.Length - 1)) << 1) - 1));
            loggingOptions |= GlobalDatabaseLogging.Options;
        }

        /// <returns>The previous logging options</returns>
        public GlobalDatabaseLogging.DatabaseLoggingOptions Log(GlobalDatabaseLogging.DatabaseLoggingOptions options)
        {
            // The global options are always ORed back in, so this method can add categories but
            // never switch the global ones off. Passing the returned value back restores the
            // earlier mask, as long as the global options have not changed.
            GlobalDatabaseLogging.DatabaseLoggingOptions result = loggingOptions;
            loggingOptions = options | GlobalDatabaseLogging.Options;
            return result;
        }

        #endregion
    }
}
