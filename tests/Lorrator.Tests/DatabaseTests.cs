using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ALRITRA.Library.Database;
using Lorrator.Library.Database;
using Xunit;

namespace Lorrator.Tests
{
    /// <summary>
    /// Names databases on the SQL Server stand-in (127.0.0.1:1433, instance SQLEXPRESS).
    /// </summary>
    internal static class SqlStandIn
    {
        /// <summary>
        /// A database name not used before. Integrated security (gss-ntlmssp) reads NTLM_USER_FILE
        /// when a connection is made, so it is set here when the run did not set it.
        /// </summary>
        public static ServerDatabaseName NewName(string prefix)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NTLM_USER_FILE")))
            {
                Environment.SetEnvironmentVariable("NTLM_USER_FILE", "/tmp/SqlServerStandIn.ntlm_user");
            }
            return new ServerDatabaseName(@".\SQLExpress", prefix + Guid.NewGuid().ToString("N").Substring(0, 12)) { DatabaseType = ServerDatabaseName.DatabaseSupplier.SqlServer };
        }
    }

    public class DatabaseTests
    {
        [Fact]
        public void DatabaseToolCreatesTheDatabaseThenFindsItAtTheLatestVersion()
        {
            ServerDatabaseName name = SqlStandIn.NewName("LPATest");
            bool? created;

            Assert.NotNull(LPADatabaseFactory.OpenOrCreateDatabase(name, 5, true, out created));
            Assert.True(created);

            IDatabaseInterface db = LPADatabaseFactory.OpenOrCreateDatabase(name, 5, true, out created);
            Assert.False(created);
            using (IDataReader reader = db.ExecuteReader("SELECT [VersionNumber] FROM [dbo].[Version_Table]"))
            {
                Assert.True(reader.Read());
                Assert.Equal(LatestScriptVersion(), reader.GetInt32(0));
            }
        }

        /// <summary>
        /// The last "IF @CurrentVersion = N" line of the embedded update script, plus one.
        /// </summary>
        private static int LatestScriptVersion()
        {
            using (Stream stream = typeof(LPADatabaseFactory).Assembly.GetManifestResourceStream("Lorrator.Library.Database.UpdateScript.UpdateScript.sql"))
            using (StreamReader reader = new StreamReader(stream))
            {
                Match last = Regex.Matches(reader.ReadToEnd(), @"^IF @CurrentVersion = (\d+)", RegexOptions.Multiline).Cast<Match>().Last();
                return int.Parse(last.Groups[1].Value) + 1;
            }
        }
    }
}
