/*
 * Reads the stored version number through the injected database interface. Read returns null when
 * the reader is null or the query returns no rows.
 */
using System.Data;

namespace Lorrator.Library.Database.Configuration
{
    class VersionNumber
    {
        ALRITRA.Library.Database.IDatabaseInterface databaseInterface;

        public VersionNumber(ALRITRA.Library.Database.IDatabaseInterface databaseInterface)
        {
            this.databaseInterface = databaseInterface;
        }
     
        public int? Read()
        {
            int? result = null;
            IDataReader dr = databaseInterface.ExecuteReader(@"SELECT [VersionNumber] FROM [dbo].[Version_Table]");
            if (dr != null)
            {
                // Only the first row is used; any further rows are ignored.
                if (dr.Read())
                {
                    result = dr.GetInt32(0);
                }
                dr.Close();
                dr.Dispose();
            }
            return result;
        }
    }
}
