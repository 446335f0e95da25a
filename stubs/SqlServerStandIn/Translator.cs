// Stand-in for Microsoft SQL Server: turns the T-SQL the project sends into MariaDB SQL.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Rewrites only what MariaDB (sql_mode MSSQL, which takes [brackets] and N'..') does not
    /// accept. String literals, [identifiers] and "identifiers" are never rewritten.
    /// </summary>
    internal static class Translator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>
        /// Literal and identifier placeholders look like \u0001n\u0002.
        /// </summary>
        private static readonly Regex Placeholder = new Regex("\u0001(\\d+)\u0002");

        // dbo.X / [dbo].[X]: MariaDB has no schemas inside a database.
        private static readonly Regex DboPrefix = new Regex(@"\bdbo\s*\.\s*", Options);
        // select name from sysdatabases
        private static readonly Regex SysDatabases = new Regex(@"\b(?:(?:master|sys)\s*\.\s*)?sysdatabases\b", Options);
        // INFORMATION_SCHEMA ... TABLE_SCHEMA = N'dbo'
        private static readonly Regex TableSchemaDbo = new Regex("\\bTABLE_SCHEMA\\s*=\\s*N?\u0001(\\d+)\u0002", Options);
        // N'..' is made a plain literal so it keeps the utf8mb4 connection character set.
        private static readonly Regex NationalPrefix = new Regex("\\bN(?=\u0001)", Options);
        private static readonly Regex DateTime2 = new Regex(@"(?<!@)\bdatetime2\b(\s*\(\s*\d+\s*\))?", Options);
        private static readonly Regex Float = new Regex(@"(?<!@)\bfloat\b(\s*\(\s*\d+\s*\))?", Options);
        private static readonly Regex UniqueIdentifier = new Regex(@"(?<!@)\buniqueidentifier\b", Options);
        private static readonly Regex TinyInt = new Regex(@"(?<!@)\btinyint\b", Options);
        private static readonly Regex Bit = new Regex(@"(?<!@)\bbit\b", Options);
        private static readonly Regex NVarChar = new Regex(@"(?<!@)\bnvarchar\b", Options);
        // SELECT @v = expr FROM ...  ->  SELECT expr INTO @v FROM ...
        private static readonly Regex SelectAssign = new Regex(@"\bSELECT\s+(@\w+)\s*=\s*(.*?)\s+FROM\b", Options | RegexOptions.Singleline);
        private static readonly Regex Declare = new Regex(@"^\s*DECLARE\s+(@\w+)\s+[^;\r\n]*;?\s*$", Options);
        private static readonly Regex If = new Regex(@"^\s*IF\s+(.*?)\s*(\bBEGIN)?\s*$", Options);
        private static readonly Regex Procedural = new Regex(@"^\s*(IF|DECLARE)\b", Options | RegexOptions.Multiline);
        private static readonly Regex Use = new Regex(@"^\s*USE\s+(\[(?:[^\]]|\]\])+\]|\w+)\s*;?\s*$", Options);

        /// <summary>
        /// Returns the database name when the batch is only "USE name", otherwise null.
        /// </summary>
        public static string UseDatabase(string batch)
        {
            Match match = Use.Match(batch);
            if (!match.Success)
                return null;
            string name = match.Groups[1].Value;
            if (name.StartsWith("["))
                name = name.Substring(1, name.Length - 2).Replace("]]", "]");
            return name;
        }

        public static string Translate(string tsql)
        {
            List<string> opaque = new List<string>();
            string code = Protect(tsql, opaque);

            code = DboPrefix.Replace(code, "");
            code = SysDatabases.Replace(code, "(SELECT SCHEMA_NAME AS name FROM information_schema.SCHEMATA) AS sysdatabases");
            code = TableSchemaDbo.Replace(code, m =>
                opaque[int.Parse(m.Groups[1].Value)].ToLowerInvariant() == "'dbo'" ? "TABLE_SCHEMA = DATABASE()" : m.Value);
            code = NationalPrefix.Replace(code, "");
            code = DateTime2.Replace(code, "DATETIME(6)");
            code = Float.Replace(code, "DOUBLE");
            code = UniqueIdentifier.Replace(code, "CHAR(36)");
            code = TinyInt.Replace(code, "TINYINT UNSIGNED");
            code = Bit.Replace(code, "TINYINT(1)");
            code = NVarChar.Replace(code, "VARCHAR");

            if (Procedural.IsMatch(code))
            {
                code = SelectAssign.Replace(code, "SELECT $2 INTO $1 FROM");
                code = ToCompoundStatement(code);
            }

            return Placeholder.Replace(code, m => opaque[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// A batch with DECLARE / IF ... BEGIN ... END becomes one MariaDB "BEGIN NOT ATOMIC ... END"
        /// block; statements inside must end with ';' and IF is followed by BEGIN (same or next line).
        /// DECLARE @v type becomes a session variable set to NULL, as T-SQL starts it.
        /// </summary>
        private static string ToCompoundStatement(string code)
        {
            StringBuilder result = new StringBuilder("BEGIN NOT ATOMIC\n");
            Stack<bool> blocks = new Stack<bool>();  // true = IF block
            bool ifPending = false;

            foreach (string rawLine in code.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                string trimmed = line.Trim().TrimEnd(';').Trim();
                Match match;

                if ((match = Declare.Match(line)).Success)
                {
                    result.Append("SET ").Append(match.Groups[1].Value).Append(" = NULL;\n");
                }
                else if ((match = If.Match(line)).Success)
                {
                    result.Append("IF ").Append(match.Groups[1].Value).Append(" THEN\n");
                    ifPending = !match.Groups[2].Success;
                    if (!ifPending)
                        blocks.Push(true);
                }
                else if (string.Compare(trimmed, "BEGIN", true) == 0)
                {
                    if (!ifPending)
                        result.Append("BEGIN\n");
                    blocks.Push(ifPending);
                    ifPending = false;
                }
                else if (string.Compare(trimmed, "END", true) == 0 && blocks.Count > 0)
                {
                    result.Append(blocks.Pop() ? "END IF;\n" : "END;\n");
                }
                else
                {
                    result.Append(line).Append('\n');
                }
            }

            result.Append("END");
            return result.ToString();
        }

        /// <summary>
        /// Replaces 'strings', [identifiers] and "identifiers" by placeholders and drops comments.
        /// [x] becomes `x`, since MariaDB's bracket quoting stops at the first ] inside a name.
        /// [dbo] stays as code so that the dbo. rule sees it.
        /// </summary>
        private static string Protect(string text, List<string> opaque)
        {
            StringBuilder code = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    int end = i + 1;
                    while (end < text.Length)
                    {
                        if (text[end] == close)
                        {
                            if (end + 1 < text.Length && text[end + 1] == close)
                            {
                                end += 2;
                                continue;
                            }
                            break;
                        }
                        end++;
                    }
                    string segment = text.Substring(i, System.Math.Min(end + 1, text.Length) - i);
                    if (c == '[')
                    {
                        string name = segment.Substring(1, segment.Length - 2).Replace("]]", "]");
                        if (string.Compare(name, "dbo", true) == 0)
                        {
                            code.Append("dbo");
                            i = end + 1;
                            continue;
                        }
                        segment = "`" + name.Replace("`", "``") + "`";
                    }
                    code.Append('\u0001').Append(opaque.Count).Append('\u0002');
                    opaque.Add(segment);
                    i = end + 1;
                }
                else if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
                {
                    while (i < text.Length && text[i] != '\n')
                        i++;
                }
                else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    int end = text.IndexOf("*/", i + 2);
                    i = end < 0 ? text.Length : end + 2;
                    code.Append(' ');
                }
                else
                {
                    code.Append(c);
                    i++;
                }
            }
            return code.ToString();
        }
    }
}
