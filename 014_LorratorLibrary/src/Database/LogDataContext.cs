/*
 * LINQ to SQL data context for the Lorrator database that exposes the Log table as Logs; the
 * constructors only choose the connection and the mapping source.
 */
namespace Lorrator.Library.Database
{
    using System.Data;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq.Expressions;
    using Lorrator.Library.Properties;

    [Database(Name = "Lorrator")]
    public class LogDataContext : DataContext
    {
        /// <summary>
        /// One attribute-based mapping source shared by every instance built without an explicit
        /// one.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Takes its connection string from the application settings.
        /// </summary>
        public LogDataContext()
            : base(Properties.Settings.Default.LorratorConnectionString, mappingSource)
        {
        }

        public LogDataContext(string connection)
            : base(connection, mappingSource)
        {
        }

        public LogDataContext(IDbConnection connection)
            : base(connection, mappingSource)
        {
        }

        public LogDataContext(string connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        public LogDataContext(IDbConnection connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// GetTable returns the Log table; queries on it run over this context's connection.
        /// </summary>
        public Table<Log> Logs
        {
            get
            {
                return this.GetTable<Log>();
            }
        }
    }
}
