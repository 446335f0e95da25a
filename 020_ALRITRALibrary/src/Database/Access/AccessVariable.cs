/*
 * Builds DECLARE and SET text for SQL variables of the three types held in typeToSqlVariable, and
 * throws ArgumentException for any other type. The type name or value expression is passed as a
 * VerbatimString, so AccessFormat inserts it unquoted; for example, a long variable v gives
 * DECLARE @v bigint.
 */
using System;
using System.Collections.Generic;
using System.Data.Spatial;

namespace ALRITRA.Library.Database.Access
{
    internal class AccessVariable
    {
        private static Dictionary<Type, string> typeToSqlVariable = new Dictionary<Type, string>
        {
            {typeof(DbGeometry), "geometry"},
            {typeof(long), "bigint"},
            {typeof(string), "nvarchar(max)"},
        };

        internal static string Declare(DatabaseVariable variableName, Type type)
        {
            string varType;
            if (!typeToSqlVariable.TryGetValue(type, out varType))
            {
                throw new ArgumentException("Type " + type.ToString() + " not supported by SqlVariable.Declare");
            }
            return AccessFormat.Format("DECLARE {0} {1}", variableName, new VerbatimString(varType));
        }

        internal static string Set(DatabaseVariable variableName, Type variableType, object value)
        {
            string varType;
            if(!typeToSqlVariable.TryGetValue(variableType, out varType))
            {
                throw new ArgumentException("Type " + variableType.ToString() + " not supported by SqlVariable.Set");
            }
            string replaceWith = null;
            // Only the geometry mapping produces a value expression. A DbGeometry is written as
            // its WKT, and a string is taken as WKT directly, giving text such as SET @v =
            // geometry::STGeomFromText('POINT (1 2)', 0). Every other case reaches the exception
            // below.
            if (varType == "geometry")
            {
                string geoString = null;
                if (value is DbGeometry)
                {
                    geoString = ((DbGeometry) value).AsText();
                }
                else if (value is string)
                {
                    geoString = (string) value;
                }
                if (geoString != null)
                {
                    // Single quotes in the WKT are doubled so the text stays inside its literal.
                    replaceWith = string.Format("geometry::STGeomFromText('{0}', {1})", geoString.Replace("'", "''"), AccessDatabase.SRID);
                }
            }
            if (replaceWith == null)
            {
                throw new ArgumentException("Type " + variableType.ToString() + " not supported by SqlVariable.Set for " + value.GetType().ToString());
            }
            return AccessFormat.Format("SET {0} = {1}", variableName, new VerbatimString(replaceWith));
        }
    }
}
