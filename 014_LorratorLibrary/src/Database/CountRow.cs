/*
 * Maps one row of the count table to properties and builds its SQL: the instance methods produce
 * INSERT, UPDATE and DELETE text through the database interface, while ReadRow, DataReader and
 * Read fill rows from an IDataReader. All reads share one private ReadRow that locates columns by
 * ColumnIndex plus an offset, so the column order in each SELECT must match the enum. CountID is
 * the primary key; delete, update and single-row read refuse an empty one, and insert creates it.
 */
namespace Lorrator.Library.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ALRITRA.Library.Database;

    public class CountRow : BaseRow
    {
        /// <summary>
        /// Defines the columns in the database for this row.
        /// </summary>
        public enum ColumnIndex
        {
            /// <summary>
            /// Primary Key
            /// </summary>
            ID,

            /// <summary>
            /// Foreign Key to main log table
            /// </summary>
            ForeignID,

            Type,

            Index,

            Value,
        }

        /// <summary>
        /// Stored as a byte: AddRowSQL and UpdateRowSQL cast it with (byte) and ReadRow reads it
        /// back with GetByte.
        /// </summary>
        public enum CountRowType
        {
            Total = 0,
            Stage1,
            Stage2,
            Stage3,
        }

        private static string tableName = "[Count_Table]";

        /// <summary>
        /// Table-qualified form returned by AllColumns; Read selects the unqualified form below.
        /// </summary>
        private static string allColumns = "[Count_Table].[CountID], [Count_Table].[LogID], [Count_Table].[CountType], [Count_Table].[CountIndex], [Count_Table].[CountValue]";

        private static string allColumnsWithoutTableName = "[CountID], [LogID], [CountType], [CountIndex], [CountValue]";

        /// <summary>
        /// Accepts only word characters, brackets, dots, whitespace and commas, e.g. "[CountIndex]
        /// DESC, [CountValue]"; a quote, semicolon or parenthesis fails the match.
        /// </summary>
        private static readonly Regex orderByPattern = new Regex(@"^[\w\[\]\.\s,]+$");

        public const int ColumnCount = 6;

        public Guid CountID { get; set; }

        public Guid LogID { get; set; }

        public CountRowType CountType { get; set; }

        public int CountIndex { get; set; }

        public int CountValue { get; set; }

        public CountRow()
        {
        }

        public CountRow(Guid iD)
        {
            CountID = iD;
        }

        /// <summary>
        /// An empty CountID is replaced by a new Guid here, so after the call the object holds the
        /// key that was inserted.
        /// </summary>
        public override string AddRowSQL(IDatabaseInterface db)
        {
            // If ID has not been initialised, then create new GUID
            if (CountID == Guid.Empty)
            {
                CountID = Guid.NewGuid();
            }

            // The table and column names are wrapped in VerbatimString while the five row values
            // are passed as their own types, in the same order as the column list.
            return db.FormatDateTime2(
                "INSERT INTO {0} ({1}) VALUES ({2}, {3}, {4}, {5}, {6});\n",
                new VerbatimString(tableName),
                new VerbatimString(allColumnsWithoutTableName),
                CountID,        //ID
                LogID,
                (byte)CountType,
                CountIndex,
                CountValue);
        }

        public override string DeleteRowSQL(IDatabaseInterface db)
        {
            if (CountID == Guid.Empty)
            {
                // Id is used as a primary key in the database, so cannot be empty!
                throw new Exception("DeleteRowSQL in CountRow primary key has not been initialised.");
            }

            return db.Format(
                "DELETE FROM {0} WHERE [CountID]={1};",
                new VerbatimString(tableName),
                CountID);
        }

        public override string UpdateRowSQL(IDatabaseInterface db)
        {
            if (CountID == Guid.Empty)
            {
                // Id is used as a primary key in the database, so cannot be empty!
                throw new Exception("UpdateRowSQL in CountRow has uninitialised primary key.");
            }

            return db.Format(
                "UPDATE {0} SET [LogID] = {1} ,[CountType] = {2} ,[CountIndex] = {3} ,[CountValue] = {4} WHERE [CountID] = {5};\n",
                new VerbatimString(tableName),
                LogID,
                (byte)CountType,
                CountIndex,
                CountValue,
                CountID);
        }

        public string AllColumns
        {
            get { return allColumns; }
        }

        /// <summary>
        /// Read one row from the database, CountID must be intialised for this method to work.
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public bool ReadRow(IDatabaseInterface db)
        {
            if (CountID == Guid.Empty)
            {
                throw new Exception("ReadRow in CountRow has uninitialised primary key.");
            }

            // This SELECT omits CountID, so LogID comes back at ordinal 0 rather than at
            // ColumnIndex.ForeignID (1).
            string s = db.Format(
                "SELECT [LogID],[CountType],[CountIndex],[CountValue] FROM {0} WHERE [CountID]={1}",
                new VerbatimString(tableName),
                this.CountID);

            // Stays false when the reader is null or no row matches, and the properties are then
            // left unchanged.
            bool success = false;
            IDataReader reader = db.ExecuteReader(s);
            if (reader != null)
            {
                if (reader.Read())
                {
                    // Offset -1 corrects that shift: Type maps to 2 + (-1) = ordinal 1
                    // (CountType), Value to 4 + (-1) = ordinal 3.
                    ReadRow(this, reader, -1);
                    success = true;
                }

                reader.Dispose();
            }

            return success;
        }

        /// <summary>
        /// Fills every field except CountID; startIndex is added to each ColumnIndex ordinal so one
        /// method serves results with or without the key column.
        /// </summary>
        private static void ReadRow(CountRow countRow, IDataReader reader, int startIndex)
        {
            countRow.LogID = reader.GetGuid((int)ColumnIndex.ForeignID + startIndex);
            countRow.CountType = (CountRowType)reader.GetByte((int)ColumnIndex.Type + startIndex);
            countRow.CountIndex = reader.GetInt32((int)ColumnIndex.Index + startIndex);
            countRow.CountValue = reader.GetInt32((int)ColumnIndex.Value + startIndex);
        }

        /// <summary>
        /// startIndex is the ordinal of CountID in a wider result row; e.g. with startIndex 5 the
        /// key is read at 5, LogID at 6 and CountValue at 9.
        /// </summary>
        public static CountRow DataReader(IDataReader reader, int startIndex)
        {
            CountRow typeData = new CountRow(reader.GetGuid((int)ColumnIndex.ID + startIndex));
            ReadRow(typeData, reader, startIndex);
            return typeData;
        }

        public static List<CountRow> Read(IDatabaseInterface db, string orderBy)
        {
            // Returns null when ExecuteReader gives no reader, and an empty list when the query
            // returns no rows.
            List<CountRow> typeDataList = null;

            string s = db.Format("SELECT " + allColumnsWithoutTableName + " FROM " + tableName);
            if (!string.IsNullOrEmpty(orderBy))
            {
                // The clause is appended as raw text, so it is checked against orderByPattern
                // first and any other character raises an ArgumentException.
                if (!orderByPattern.IsMatch(orderBy))
                {
                    throw new ArgumentException("Invalid ORDER BY clause.", "orderBy");
                }

                s += " ORDER BY " + orderBy;
            }

            IDataReader reader = db.ExecuteReader(s);
            if (reader != null)
            {
                typeDataList = new List<CountRow>();
                while (reader.Read())
                {
                    // The selected column list starts with CountID, so the key is ordinal 0 and
                    // the offset is 0.
                    CountRow typeData = new CountRow(reader.GetGuid((int)ColumnIndex.ID));
                    ReadRow(typeData, reader, 0);
                    typeDataList.Add(typeData);
                }

                reader.Dispose();
            }

            return typeDataList;
        }

        public static string DeleteAllSQL()
        {
            // No row values are involved, so plain String.Format is used instead of the database
            // interface.
            return String.Format("DELETE FROM {0};", tableName);
        }

        public static void DeleteAll(IDatabaseInterface db)
        {
            // Removes every row of the table, since the statement has no WHERE clause.
            db.ExecuteCommand(DeleteAllSQL());
        }

        /// <summary>
        /// Used to create SQL Query outputs with a correct full name.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static string FullColumnName(ColumnIndex column)
        {
            return String.Format("[{0}].[{1}]", tableName, column.ToString());
        }
    }
}
