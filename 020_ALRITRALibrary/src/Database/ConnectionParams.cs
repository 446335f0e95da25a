using System.Data.SqlClient;

namespace ALRITRA.Library.Database
{
    /// <summary>
    /// Builds the connection string for a server and database (SQL Server, Windows integrated
    /// security) or for a database file (Jet OLE DB).
    /// </summary>
    public class ConnectionParams
    {
        public enum ProviderType
        {
            SqlServer,
            JetOLEDB40
        }

        /// <param name="server">The server, or the database file for Jet.</param>
        /// <param name="database">The database on the server, or null.</param>
        public ConnectionParams(string server, string database)
        {
            Server = server;
            Database = database;
        }

        public string Server { get; private set; }

        public string Database { get; private set; }

        public bool Pooling { get; set; }

        public uint? ConnectTimeout { get; set; }

        public int MinimumPoolSize { get; set; }

        public ProviderType Provider { get; set; }

        public string ConnectionString()
        {
            if (Provider == ProviderType.JetOLEDB40)
            {
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Server + ";";
            }

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = Server;
            if (Database != null)
            {
                builder.InitialCatalog = Database;
            }
            builder.IntegratedSecurity = true;
            builder.Pooling = Pooling;
            if (Pooling)
            {
                builder.MinPoolSize = MinimumPoolSize;
            }
            if (ConnectTimeout.HasValue)
            {
                builder.ConnectTimeout = (int)ConnectTimeout.Value;
            }
            return builder.ConnectionString;
        }
    }
}
