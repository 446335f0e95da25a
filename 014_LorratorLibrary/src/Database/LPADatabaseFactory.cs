/*
 * Opens a database by server and name, or creates it and builds its schema from an embedded SQL
 * script. OpenOrCreateDatabase looks the name up in the server's master catalogue. An existing
 * database is brought up to date through LPAVersion and must then match the latest script version.
 * A missing one is created and filled by running the embedded update script in batches split on
 * "go" lines.
 */
using System;
using System.Linq;
using System.Text;
using ALRITRA.Library.Database;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.IO;
using Lorrator.Library.Database.Update;

namespace Lorrator.Library.Database
{
	public static class LPADatabaseFactory
	{
		public static IDatabaseInterface OpenDatabase(ServerDatabaseName name, uint connectTimeout, bool pooling)
		{
			return DatabaseFactory.Produce(name, connectTimeout, pooling);
		}

		public static IDatabaseInterface OpenOrCreateDatabase(ServerDatabaseName name, uint connectTimeout, bool pooling, out bool? created)
		{
			IDatabaseInterface db = null;
			created = null;

			// The master connection has pooling off whatever the caller asked, and serves only the
			// existence check and CREATE DATABASE.
			IDatabaseInterface master = DatabaseFactory.Produce(new ServerDatabaseName(name.ServerName, "master"), connectTimeout, false);

			using (IDataReader reader = master.ExecuteReader(master.Format("select name from sysdatabases where name={0}", name.DatabaseName)))
			{
				if (reader.Read())
				{
					// database already exists
					db = OpenDatabase(name, connectTimeout, pooling);

					// check version
					LPAVersion versionControl = new LPAVersion(db);
					int currentVersion = versionControl.UpdateVersion();
					int latestVersion = LPAVersion.LatestVersionNumber();

					// UpdateVersion has already run the script if the stored version was older, so
					// any remaining difference, such as 40 against a latest of 42 or a version
					// newer than the latest, throws NotUpdatable.
					if (currentVersion != latestVersion)
					{
						throw new LPADatabaseVersionException(LPADatabaseVersionException.VersionInfo.NotUpdatable);
					}
					created = false;
				}
				else
				{
					// Closing brackets are doubled so the name stays one bracketed identifier,
					// e.g. "a]b" becomes [a]]b]; a null name becomes [].
					master.ExecuteCommand("CREATE DATABASE [" + (name.DatabaseName ?? string.Empty).Replace("]", "]]") + "]");

					db = DatabaseFactory.Produce(name, connectTimeout, pooling);
					created = true;

					RunCreateScript(db);
				}
			}

			return db;
		}

		/// <summary>
		/// Runs the whole update script on the new database, then UpdateVersion reads the version
		/// back and runs the script again only if it is still below the latest.
		/// </summary>
		private static int RunCreateScript(IDatabaseInterface database)
		{
			RunScript(database, LPAVersion.EmbeddedUpdateScript);

			LPAVersion versionControl = new LPAVersion(database);
			int version = versionControl.UpdateVersion();

			return version;
		}

		private static void RunScript(IDatabaseInterface database, string scriptname)
		{
			StringBuilder sb = new StringBuilder();

			Assembly currentAssembly = typeof(LPADatabaseFactory).Assembly;

			using (Stream scriptStream = currentAssembly.GetManifestResourceStream("Lorrator.Library.Database.UpdateScript." + scriptname))
			{
				using (TextReader scriptReader = new StreamReader(scriptStream))
				{
					string line = scriptReader.ReadLine();
					while (line != null)
					{
						// A batch ends only on a line that is exactly "go" in any case, with no
						// surrounding spaces; blank lines are dropped, and text after the last
						// "go" runs as a final batch.
						if (string.Compare(line, "go", true) == 0)
						{
							string command = sb.ToString();

							if (!string.IsNullOrEmpty(command))
							{
								database.ExecuteCommand(command);
							}

							sb = new StringBuilder();
						}
						else if(!string.IsNullOrEmpty(line))
						{
							sb.AppendLine(line);
						}

						line = scriptReader.ReadLine();
					}
				}
			}

			string finalCommand = sb.ToString();

			if (!string.IsNullOrEmpty(finalCommand))
			{
				database.ExecuteCommand(finalCommand);
			}
		}
	}
}
