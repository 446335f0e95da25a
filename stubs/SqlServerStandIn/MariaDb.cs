// Stand-in for Microsoft SQL Server: the MariaDB side, one MariaDB database per SQL Server database.
using MySqlConnector;

namespace SqlServerStandIn
{
    internal static class MariaDb
    {
        public static string ConnectionString;

        /// <summary>
        /// CHAR(36) columns read back as Guid (uniqueidentifier); @variables pass through to MariaDB.
        /// </summary>
        public static MySqlConnection Open(string database)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(ConnectionString)
            {
                Database = database,
                AllowUserVariables = true,
                GuidFormat = MySqlGuidFormat.Char36,
                SslMode = MySqlSslMode.None,
                Pooling = false,
                CharacterSet = "utf8mb4",
            };
            MySqlConnection connection = new MySqlConnection(builder.ConnectionString);
            connection.Open();
            using (MySqlCommand command = new MySqlCommand("SET SESSION sql_mode = 'MSSQL,STRICT_ALL_TABLES'", connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        public static void EnsureDatabase(string database)
        {
            using (MySqlConnection connection = Open(null))
            using (MySqlCommand command = new MySqlCommand("CREATE DATABASE IF NOT EXISTS `" + database + "`", connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// SQL Server error number and severity for a MariaDB error.
        /// </summary>
        public static void MapError(MySqlException ex, out int number, out int severity)
        {
            severity = 16;
            switch (ex.Number)
            {
                case 1146: number = 208; break;     // invalid object name
                case 1054: number = 207; break;     // invalid column name
                case 1064: number = 102; severity = 15; break;  // incorrect syntax
                case 1062: number = 2627; severity = 14; break; // duplicate key
                case 1048: number = 515; break;     // cannot insert NULL
                case 1050: number = 2714; break;    // object already exists
                case 1007: number = 1801; break;    // database already exists
                case 1049: number = 911; break;     // database does not exist
                case 1406: number = 8152; break;    // string would be truncated
                case 1366:
                case 1292: number = 245; break;     // conversion failed
                default: number = 50000; break;
            }
        }
    }
}
