/*
 * Maps one row of [Log_Table] to an object and builds or runs the SQL that inserts, reads and
 * deletes such rows. The instance ReadRow fetches one row by LogID, and Read and DataReader build
 * rows from a result set; all three fill fields through the static ReadRow, which expects the
 * columns in ColumnIndex order from a given start index. AddRowSQL only returns insert text for
 * the caller to run, while DeleteAll runs its statement at once.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALRITRA.Library.Database;

namespace Lorrator.Library.Database
{
    public class LogRow : BaseRow
    {
        public LogRow()
            : base()
        {
        }

        public LogRow(Guid iD)
            : this()
        {
            // Sets only the key; every other column stays at its default until a read fills it.
            this.LogID = iD;
        }


        // Column Constants
        public const int ColumnCount = 13;

        // Column Properties
        public Guid LogID { get; set; }
        public Guid MachineID { get; set; }
        public int? TestNumber { get; set; }
        public int? Type { get; set; }
        public DateTime? TestDateTime { get; set; }
        public Guid TestReferenceID { get; set; }
        public int? Volume { get; set; }
        public double? RH { get; set; }
        public double? Temperature { get; set; }
        public Guid? CustomerID { get; set; }

        /// <summary>
        /// The holder is created up front, so TestPoint can read and write through it without a
        /// null check.
        /// </summary>
        private NString testpoint = new NString();
        public string TestPoint
        {
            get { return this.testpoint.TextString; }
            set { this.testpoint.TextString = value; }
        }

        // Column Listing
        private static string tableName = "[Log_Table]";
        /// <summary>
        /// This order must match ColumnIndex, the offsets in the static ReadRow and the values in
        /// AddRowSQL; the [DateTime] column backs TestDateTime.
        /// </summary>
        private static string allColumns = "[Log_Table].[LogID], [Log_Table].[MachineID], [Log_Table].[TestNumber], [Log_Table].[Type], [Log_Table].[DateTime], [Log_Table].[TestReferenceID], [Log_Table].[Volume], [Log_Table].[RH], [Log_Table].[Temperature], [Log_Table].[CustomerID], [Log_Table].[TestPoint]";
        private static string allColumnsWithoutTableName = "[LogID], [MachineID], [TestNumber], [Type], [DateTime], [TestReferenceID], [Volume], [RH], [Temperature], [CustomerID], [TestPoint]";
        /// <summary>
        /// Positions of the columns in allColumns, e.g. RH is 7; FullColumnName also uses the
        /// member names as column names.
        /// </summary>
        public enum ColumnIndex
        {
            LogID,
            MachineID,
            TestNumber,
            Type,
            DateTime,
            TestReferenceID,
            Volume,
            RH,
            Temperature,
            CustomerID,
            TestPoint
        }
        /// <summary>
        /// Values of the [Type] column: the standard the log's counts are coded in (0 as
        /// ParticleInfo.Format.ISO4406_1999).
        /// </summary>
        public enum LogType
        {
            ISO4406 = 0
        }
        public static string AllColumns
        {
            get { return LogRow.allColumns; }
        }

        public static string TableName
        {
            get { return LogRow.tableName; }
        }

        public static string PrimaryKey
        {
            get { return "[LogID]"; }
        }

        //********************************************
        // AddRow
        //  Add this LogRow to the database
        //
        public override string AddRowSQL(IDatabaseInterface db)
        {
            // Placeholders 0 and 1 take VerbatimString so the table and column lists go in as
            // written, while 2 to 12 are the eleven values in column order for the database
            // interface to format.
            string commandText = db.FormatDateTime2("INSERT INTO {0} ({1}) VALUES ({2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12});\n",
                new VerbatimString(tableName), new VerbatimString(allColumnsWithoutTableName), this.LogID, this.MachineID, this.TestNumber, this.Type,
                this.TestDateTime, this.TestReferenceID, this.Volume, this.RH, this.Temperature, this.CustomerID, this.TestPoint);
            return commandText;
        }

        //********************************************
        // ReadRow
        //  Read a LogRow from the database
        //
        public bool ReadRow(IDatabaseInterface db)
        {
            // Guid.Empty counts as an unset key, so reading without a key throws instead of
            // querying.
            if (LogID == Guid.Empty)
                throw new Exception("ReadRow in LogRow has uninitialised primary key.");

            bool retValue = false;

            // LogID is left out of the select list because it is already known, so the call below
            // passes startIndex -1 and MachineID, read at 1 + -1, comes from column 0.
            string commandText = db.Format("SELECT [MachineID],[TestNumber],[Type],[DateTime],[TestReferenceID],[Volume],[RH],[Temperature],[CustomerID],[TestPoint] FROM {0} WHERE [LogID]={1}",
                new VerbatimString(tableName),
                this.LogID);
            // Returns false both when the reader is null and when no row has this key; on success
            // every field except LogID is overwritten.
            IDataReader reader = db.ExecuteReader(commandText);
            if (reader != null)
            {
                if (reader.Read())
                {
                    ReadRow(this, reader, -1);
                    retValue = true;
                }
                reader.Dispose();
            }

            return retValue;
        }

        //********************************************
        // ReadRow
        //  Read a row from the database and return the Row
        //  Used in all Read queries
        //
        static void ReadRow(LogRow logRow, IDataReader reader, int startIndex)
        {
            // Column k of ColumnIndex is read at k + startIndex, e.g. with startIndex 5 TestPoint
            // comes from column 15; MachineID and TestReferenceID have no DBNull check, so those
            // columns must hold a value.
            logRow.MachineID = reader.GetGuid(1 + startIndex);
            if (reader.IsDBNull(2 + startIndex)) logRow.TestNumber = null;
            else logRow.TestNumber = reader.GetInt32(2 + startIndex);
            if (reader.IsDBNull(3 + startIndex)) logRow.Type = null;
            else logRow.Type = reader.GetInt32(3 + startIndex);
            if (reader.IsDBNull(4 + startIndex)) logRow.TestDateTime = null;
            else logRow.TestDateTime = reader.GetDateTime(4 + startIndex);
            
            logRow.TestReferenceID = reader.GetGuid(5 + startIndex);

            if (reader.IsDBNull(6 + startIndex)) logRow.Volume = null;
            else logRow.Volume = reader.GetInt32(6 + startIndex);
            if (reader.IsDBNull(7 + startIndex)) logRow.RH = null;
            else logRow.RH = reader.GetDouble(7 + startIndex);
            if (reader.IsDBNull(8 + startIndex)) logRow.Temperature = null;
            else logRow.Temperature = reader.GetDouble(8 + startIndex);
            if (reader.IsDBNull(9 + startIndex)) logRow.CustomerID = null;
            else logRow.CustomerID = reader.GetGuid(9 + startIndex);
            if (reader.IsDBNull(10 + startIndex)) logRow.TestPoint = null;
            else logRow.TestPoint = reader.GetString(10 + startIndex);
        }

        /// <summary>
        /// Expects LogID at startIndex with the other log columns after it, so the log columns can
        /// follow other columns in a joined query.
        /// </summary>
        public static LogRow DataReader(IDataReader reader, int startIndex)
        {
            LogRow logRow = new LogRow(reader.GetGuid(startIndex));
            ReadRow(logRow, reader, startIndex);
            return logRow;
        }

        //********************************************
        // Read
        //  Read a filtered and ordered list of LogRows from the database
        //
        public static List<LogRow> Read(IDatabaseInterface db, string orderBy, string where = null)
        {
            List<LogRow> logRows = null;

            StringBuilder commandText = new StringBuilder();
            commandText.Append(db.Format("SELECT " + allColumnsWithoutTableName + " FROM " + tableName));

            if (!string.IsNullOrEmpty(where))
                commandText.AppendFormat(" WHERE {0}", where);

            if (!string.IsNullOrEmpty(orderBy))
                commandText.AppendFormat(" ORDER BY {0}", orderBy);

            string sql = commandText.ToString();

            IDataReader reader = db.ExecuteReader(sql);

            // A null reader yields null rather than an empty list, while a query with no rows
            // yields an empty list.
            if (reader != null)
            {
                logRows = new List<LogRow>();
                while (reader.Read())
                {
                    LogRow logRow = new LogRow(reader.GetGuid(0));
                    ReadRow(logRow, reader, 0);
                    logRows.Add(logRow);
                }
                reader.Dispose();
            }

            return logRows;
        }

        /// <summary>
        /// Runs caller-supplied SQL whose first two columns must be a date-time and a test number;
        /// each row fills only TestDateTime and TestNumber, leaving LogID and every other field at
        /// its default.
        /// </summary>
        public static List<LogRow> ReadThirdPartyCache(IDatabaseInterface db, string commandText)
        {
            List<LogRow> logRows = null;

            // An error goes to the caller, so a batch is never checked against a partial list.
            IDataReader reader = db.ExecuteReader(commandText);

            if (reader != null)
            {
                logRows = new List<LogRow>();
                try
                {
                    while (reader.Read())
                    {
                        LogRow logRow = new LogRow();

                        if (reader.IsDBNull(0)) logRow.TestDateTime = null;
                        else logRow.TestDateTime = reader.GetDateTime(0);
                        if (reader.IsDBNull(1)) logRow.TestNumber = null;
                        else logRow.TestNumber = reader.GetInt32(1);

                        logRows.Add(logRow);
                    }
                }
                finally
                {
                    // The reader is disposed even when a read or cast throws partway through.
                    reader.Dispose();
                }
            }

            return logRows;
        }

        public static string DeleteAllSQL()
        {
            // Removes every row of the table, as there is no WHERE clause.
            string commandText = string.Format("DELETE FROM {0};", tableName);
            return commandText;
        }

        public static void DeleteAll(IDatabaseInterface db)
        {
            string commandText = DeleteAllSQL();
            db.ExecuteCommand(commandText);
        }

        public static string FullColumnName(ColumnIndex column)
        {
            // e.g. ColumnIndex.Volume gives [Log_Table].[Volume].
            return String.Format("{0}.[{1}]", tableName, column.ToString());
        }
    }
}
