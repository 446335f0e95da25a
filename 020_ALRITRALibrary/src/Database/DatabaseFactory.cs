/*
 * Picks the database class from the name's DatabaseType. Access gets only ServerName, the file,
 * plus timeout and pooling; anything else, including an unset type, which is SqlServer, gets the
 * whole name.
 */
using ALRITRA.Library.Database.Access;
using ALRITRA.Library.Database.Sql;

namespace ALRITRA.Library.Database
{
    /// <summary>
    /// Makes the database implementation for a server and database name.
    /// </summary>
    public static class DatabaseFactory
    {
        public static IDatabaseInterface Produce(ServerDatabaseName name, uint? connectTimeout, bool pooling)
        {
            if (name.DatabaseType == ServerDatabaseName.DatabaseSupplier.Access)
            {
                return new AccessDatabase(name.ServerName, connectTimeout, pooling);
            }
            return new SqlDatabase(name, connectTimeout, pooling);
        }
    }
}
