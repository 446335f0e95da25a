/*
 * Exception raised when a database's schema version does not match what this library supports,
 * carrying a VersionInfo code that only the constructor sets.
 */
using System;

namespace Lorrator.Library.Database
{
    public class LPADatabaseVersionException : Exception
    {
        public VersionInfo Info { get; private set; }

        public enum VersionInfo
        {
            Unknown,
            UpToDate,
            Updatable,
            NotUpdatable
        };

        public LPADatabaseVersionException(VersionInfo versionInfo)
        {
            this.Info = versionInfo;
        }
    }
}
