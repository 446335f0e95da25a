/*
 * Derives the newest schema version from the update script's text and classifies a database's
 * stored version against it. LatestVersionNumber scans the script backwards for the last line
 * starting "IF @CurrentVersion =" and returns the number on it plus one. CheckVersion compares the
 * stored version with that result and with EarliestVersionNumber.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ALRITRA.Library.Database;
using Lorrator.Library.Database.Configuration;

namespace Lorrator.Library.Database.Update
{
	class LPAUpdateScript
	{
		public enum VersionInfo { UpToDate, Updatable, NotUpdatable };

		public const int EarliestVersionNumber = 16;

		public static int LatestVersionNumber(Stream scriptStream)
		{
			int scriptVersionNumber = int.MinValue;

			try
			{
				// look at the last few entries to find version number
				int length = (int)scriptStream.Length;
				// The stream is read in 1000-byte chunks from the end back; line keeps its bytes
				// across chunks, so a line split between two chunks is still joined.
				byte[] bytes = new byte[1000];
				StringBuilder line = new StringBuilder();
				string result = null;

				using (BinaryReader reader = new BinaryReader(scriptStream))
				{
					while (result == null && length > 0)
					{
						int readLength;
						if (length > bytes.Length) readLength = 1000;
						else readLength = length;

						length -= readLength;

						scriptStream.Seek(length, SeekOrigin.Begin);

						int actualReadLength = reader.Read(bytes, 0, readLength);

						if (actualReadLength <= 0) break;

						// Bytes arrive last-first, so each line is built reversed and turned round
						// when a CR (13) ends it; LF (10) is skipped and each byte becomes one
						// character.
						for (int count = actualReadLength - 1; count >= 0; count--)
						{
							byte single = bytes[count];

							if (single == 13)
							{
								if (line.Length != 0)
								{
									string text = line.ToString();
									char[] chars = text.ToCharArray();
									System.Array.Reverse(chars);
									text = new string(chars);

									if (text.StartsWith("IF @CurrentVersion ="))
									{
										result = text;
										break;
									}

									line = new StringBuilder();
								}
							}
							else if (single != 10)
							{
								line.Append((char)single);
							}
						}
					}
				}
				// prefix is "IF @CurrentVersion ="
				int number;
				// Substring(20) drops the 20-character prefix, e.g. "IF @CurrentVersion = 41"
				// gives 41, and the method returns 42.
				if (result != null && int.TryParse(result.Substring(20).Trim(), out number))
				{
					scriptVersionNumber = number;
				}
			}
			catch { }

			// No matching line, an unparsable number or any exception, such as a null stream,
			// gives -1.
			if (scriptVersionNumber == int.MinValue)
			{
				scriptVersionNumber = -1;
			}
			else
			{
				scriptVersionNumber = scriptVersionNumber + 1;
			}

			return scriptVersionNumber;
		}

		// checks that current database version can be updated to currently use version
		public static VersionInfo CheckVersion(IDatabaseInterface databaseInterface, out int currentVersion)
		{
			VersionInfo retInfo = VersionInfo.NotUpdatable;
			currentVersion = int.MinValue;

			VersionNumber versn = new VersionNumber(databaseInterface);
			int? dbVersion = versn.Read();

			if (dbVersion != null)
			{
				int lastVersion = LPAVersion.LatestVersionNumber();

				// e.g. with a latest of 42: stored 16 to 41 is Updatable and 42 is UpToDate, while
				// 15, 43 or no stored value is NotUpdatable with currentVersion left at
				// int.MinValue.
				if (dbVersion >= EarliestVersionNumber && dbVersion <= lastVersion)
				{
					retInfo = VersionInfo.Updatable;

					if (dbVersion == lastVersion)
					{
						retInfo = VersionInfo.UpToDate;
					}
					currentVersion = dbVersion.Value;
				}
			}

			return retInfo;
		}
	}
}
