namespace Lorrator.Library.Database
{
    using ALRITRA.Library.Database;

    /// <summary>
    /// Each row builds its own SQL text through the given database interface instead of running it.
    /// </summary>
    public abstract class BaseRow
    {
        protected BaseRow()
        {
        }

        public abstract string AddRowSQL(IDatabaseInterface db);
        public abstract string DeleteRowSQL(IDatabaseInterface db);
        public abstract string UpdateRowSQL(IDatabaseInterface db);
    }
}
