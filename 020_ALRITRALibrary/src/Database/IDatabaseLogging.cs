/*
 * Lets a caller turn on every logging category or set a chosen mask.
 */
namespace ALRITRA.Library.Database
{
    public interface IDatabaseLogging
    {
        void LogAll();
        ALRITRA.Library.Database.GlobalDatabaseLogging.DatabaseLoggingOptions Log(ALRITRA.Library.Database.GlobalDatabaseLogging.DatabaseLoggingOptions options);
    }
}
