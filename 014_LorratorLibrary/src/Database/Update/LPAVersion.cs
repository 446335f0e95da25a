/*
 * Brings a database's schema up to the newest version by running the embedded update script, and
 * reports the version reached. LatestVersionNumber reads the version from the script once per
 * process and caches it. UpdateVersion reads the stored version, runs the whole script through
 * RunScript when the database is older, then reads the version again. RunScript sends the script
 * to the database in batches split on "GO" lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ALRITRA.Library.Database;
using Lorrator.Library.Database.Configuration;

namespace Lorrator.Library.Database.Update
{
	class LPAVersion
	{
		internal const string EmbeddedUpdateScriptNamespace = "Lorrator.Library.Database.UpdateScript." ;
		internal const string EmbeddedUpdateScript = "UpdateScript.sql" ;
		
		/// <summary>
		/// int.MinValue means not yet computed; a failed parse yields -1, which is cached like any
		/// other result.
		/// </summary>
		private static int latestScriptVersion = int.MinValue;

		private IDatabaseInterface databaseInterface;

		public LPAVersion(IDatabaseInterface databaseInterface)
		{
			this.databaseInterface = databaseInterface;
		}

		/// <summary>
		/// Return the latest database version supported by database maintenance. 
		/// </summary>
		public static int LatestVersionNumber()
		{
			if (latestScriptVersion == int.MinValue)
			{
				string scriptResourceName = EmbeddedUpdateScriptNamespace + EmbeddedUpdateScript;

				// find the update script and calculate the latest version number
				using (Stream scriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(scriptResourceName))
				{
					latestScriptVersion = LPAUpdateScript.LatestVersionNumber(scriptStream);
				}
			}

			return latestScriptVersion;
		}

		/// <summary>
		/// Update the current database to the current version (if appropriate).
		/// </summary>
		public int UpdateVersion()
		{
			// find current version
			int currentVersion;

            VersionNumber versn = new VersionNumber(databaseInterface);
            int? version = versn.Read();
            // A database with no stored version counts as 0 and so gets the full script.
            if (version == null)
                currentVersion = 0;
            else
                currentVersion = version.Value;

			// find latest version supported by database maintenance
			int supportedVersion = LatestVersionNumber();

			// any changes? YES -> update database
			if (currentVersion < supportedVersion)
			{
                new RunScriptInformation(currentVersion);

				string scriptResourceName = EmbeddedUpdateScriptNamespace + EmbeddedUpdateScript;

				// The same whole script runs from any older version, and the version is then read
				// back rather than assumed, so the result can still be below the latest.
				RunDatabaseUpdateScript(scriptResourceName);

                version = versn.Read();
                if (version == null)
                    throw new NullReferenceException();

                currentVersion = version.Value;
			}

			// When the stored version is equal to or above the latest, nothing runs and the stored
			// value is returned unchanged.
			return currentVersion;
		}

		private void RunDatabaseUpdateScript(string fullName)
		{
			using (Stream scriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullName))
			{
				using (TextReader scriptReader = new StreamReader(scriptStream))
				{
					RunScript(scriptReader);
				}
			}
		}

		public void RunScript(TextReader reader)
		{
			StringBuilder command = new StringBuilder();

			bool flowControl = true;
			// The command timeout is set to 0 for the whole script and restored in finally, even
			// if a batch throws.
			int previousTimeOutPeriod = databaseInterface.CommandTimeOutPeriod;
			databaseInterface.CommandTimeOutPeriod = 0;

			try
			{
				while (flowControl)
				{
					// Lines are trimmed, so an indented " GO " still ends a batch; blank lines
					// stay in the batch as empty lines.
					string line = reader.ReadLine();
					if (line != null)
						line = line.Trim();

					// A null line means end of input and flushes the last batch before the loop
					// stops.
					if (line == null || string.Compare(line, "GO", true) == 0)
					{
						string script = command.ToString().Trim();
						command.Remove(0, command.Length);

						if (!string.IsNullOrEmpty(script))
						{
							databaseInterface.ExecuteCommand(script);
						}
					}
					else
					{
						command.Append(line);
						command.Append(Environment.NewLine);
					}

					if (line == null)
						flowControl = false;
				}
			}
			finally
			{
				databaseInterface.CommandTimeOutPeriod = previousTimeOutPeriod;
			}
		}
	}
}
