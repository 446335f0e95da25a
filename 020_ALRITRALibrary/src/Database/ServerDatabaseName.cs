namespace ALRITRA.Library.Database
{
    /// <summary>
    /// Names a database on a server (or a database file); UserName and Password default to null,
    /// which connects with Windows integrated security.
    /// </summary>
    public class ServerDatabaseName
    {
        public enum DatabaseSupplier
        {
            SqlServer,
            Access
        }

        public ServerDatabaseName(string serverName, string databaseName)
        {
            ServerName = serverName;
            DatabaseName = databaseName;
        }

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public DatabaseSupplier DatabaseType { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
