/*
 * Declares the operations a database back end offers: opening connections and running non-queries,
 * either on a new connection or on a caller's connection and transaction. It also covers inserting
 * with a generated key, reading rows, building literal, variable and stored-procedure text, and
 * describing schemas and column types. CommandTimeOutPeriod and ConnectionParams carry the shared
 * settings each call reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace ALRITRA.Library.Database
{
    public interface IDatabaseInterface
    {
        ConnectionParams ConnectionParams
        {
            get;
        }

        void ExecuteCommand(string commandText);
        void ExecuteCommand(string commandText, params object[] args);
        void ExecuteTransaction(string commandText);
        void ExecuteCommand(DbConnection connection, string commandText);
        void ExecuteCommand(DbConnection connection, string commandText, DbTransaction transaction);

        Object InsertAutoIncrementRow(string commandText);

        /// <summary>
        /// The overload without a connection opens its own; in AccessDatabase, closing the returned
        /// reader also closes that connection.
        /// </summary>
        System.Data.IDataReader ExecuteReader(string commandText);
        System.Data.DataTable GetDataTable(string tableOrViewName, System.Data.Common.DbConnection openConnection=null);
        System.Data.IDataReader ExecuteReader(System.Data.Common.DbConnection connection, string commandText);

        string Format(string format, params object[] args);
        string FormatDateTimeMSec(string format, params object[] args);
        string FormatDateTime2(string format, params object[] args);
        string DeclareVariable(DatabaseVariable variableName, Type type);

        string SetVariable(DatabaseVariable variableName, Type variableType, object value);

        bool ViewExists(string viewName);
        void ExecuteStoredProcedure(string table, string postfix, List<Guid> identifiers);
        string ExecuteStoredProcedure(string table, string postfix, List<KeyValuePair<string, object>> keyValues);

        string UpdatePath
        {
            get;
        }

        string GetColumnType(object o);
        DbConnection Open();


        int CommandTimeOutPeriod
        {
            get;
            set;
        }
    }
}
