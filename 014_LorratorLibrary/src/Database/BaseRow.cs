/*
 * Abstract base for database row classes; subclasses override these methods to return INSERT,
 * DELETE and UPDATE statement text built through the given database interface.
 */
namespace Lorrator.Library.Database
{
    using ALRITRA.Library.Database;

    public abstract class BaseRow
    {
        protected BaseRow()
        {
        }

        // A row that never builds a statement leaves it unimplemented.
        public virtual string AddRowSQL(IDatabaseInterface db) { throw new System.NotSupportedException(); }
        public virtual string DeleteRowSQL(IDatabaseInterface db) { throw new System.NotSupportedException(); }
        public virtual string UpdateRowSQL(IDatabaseInterface db) { throw new System.NotSupportedException(); }
    }
}
