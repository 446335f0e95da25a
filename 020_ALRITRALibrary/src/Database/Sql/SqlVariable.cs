/*
 * Builds T-SQL DECLARE and SET statements for DatabaseVariable names from a table of the .NET
 * types that have a SQL variable type. Both methods look the type up in typeToSqlVariable and
 * throw ArgumentException for any other type. They then pass the name and a VerbatimString through
 * SqlFormat.Format, so the name becomes @name and the type or expression is inserted unquoted.
 */
using System;
using System.Collections.Generic;
using System.Data.Spatial;

namespace ALRITRA.Library.Database.Sql
{
    // Table of SQL variables, their type names, and ways to set them
    // Only instance of SqlVariable is a collection of static methods
    class SqlVariable
    {
        static Dictionary<Type, string> typeToSqlVariable = new Dictionary<Type, string>()
        {
            {typeof(DbGeometry), "geometry"},
            {typeof(long),       "bigint"},
            {typeof(string),     "nvarchar(max)"}
        };

        internal static string Declare(DatabaseVariable variableName, Type type)
        {
            string sqlTypeName;
            if (!typeToSqlVariable.TryGetValue(type, out sqlTypeName))
            {
                throw new ArgumentException("Type " + type.ToString() + " not supported by AccessVariable.Declare");
            }
            return SqlFormat.Format("DECLARE {0} {1}", variableName, new VerbatimString(sqlTypeName));
        }


        internal static string Set(DatabaseVariable variableName, Type variableType, object value)
        {
            // see if we know how to declare this variable
            string sqlTypeName;
            if (!typeToSqlVariable.TryGetValue(variableType, out sqlTypeName))
            {
                throw new ArgumentException("Type " + variableType.ToString() + " not supported by SqlVariable.Set");
            }

            // special cases first:
            string sqlString = null;
            if (sqlTypeName == "geometry")
            {
                string dbGeometryString = null;
                if (value is DbGeometry)
                {
                    dbGeometryString = ((DbGeometry)value).AsText();
                }
                else if (value is string)
                {
                    dbGeometryString = (string)value;
                }

                if (dbGeometryString != null)
                {
                    sqlString = String.Format("geometry::STGeomFromText('{0}', {1})", dbGeometryString.Replace("'", "''"), SqlDatabase.SRID);
                }
            }

            if (sqlString == null)
            {
                throw new ArgumentException("Type " + variableType.ToString() + " not supported by SqlVariable.Set for " + value.GetType().ToString());
            }

            return SqlFormat.Format("SET {0} = {1}", variableName, new VerbatimString(sqlString));
        }
    }
}
