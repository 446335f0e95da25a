/*
 * Reads and writes string, bool and int values under HKEY_CURRENT_USER\SOFTWARE\ followed by
 * ApplicationRegistry.Application. Each method does nothing, or returns null, false or 0, while
 * Application is null or empty, when the key is missing or when the stored value has another type.
 * Bools are stored as the integers 1 and 0.
 */
namespace Lorrator.Library.Registry
{
	using Microsoft.Win32;

	public class CurrentUserRegistry
	{
		private static readonly string keyText;

		static CurrentUserRegistry()
		{
			// Runs once before the class is first used, so Application must be set before then;
			// for example, Application set to "Tool" gives SOFTWARE\Lorrator\Tool, and later
			// changes to Application are not seen.
			keyText = string.Format(@"SOFTWARE\{0}", ApplicationRegistry.Application);
		}

		public static string GetString(string setting)
		{
			string result = null;
			if (!string.IsNullOrEmpty(ApplicationRegistry.Application))
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(keyText);
				if (key != null)
				{
					result = key.GetValue(setting) as string;
					key.Close();
				}
			}

			return result;
		}

		public static void SetString(string setting, string value)
		{
			if (!string.IsNullOrEmpty(ApplicationRegistry.Application))
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(keyText);
				if (key != null)
				{
					key.SetValue(setting, value);
				}
			}
		}

		public static bool GetBool(string setting)
		{
			bool result = false;

			if (!string.IsNullOrEmpty(ApplicationRegistry.Application))
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(keyText);
				if (key != null)
				{
					object findValue = key.GetValue(setting);
					key.Close();

					if (findValue is int)
					{
						// Any non-zero integer reads as true, so a stored 5 gives true.
						result = ((int)findValue) != 0;
					}
				}
			}

			return result;
		}


		public static void SetBool(string setting, bool value)
		{
			if (!string.IsNullOrEmpty(ApplicationRegistry.Application))
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(keyText);
				if (key != null)
				{
					int intValue = value ? 1 : 0;

					key.SetValue(setting, intValue);
				}
			}
		}

		public static int GetInt(string setting)
		{
			int result = 0;

			if (!string.IsNullOrEmpty(ApplicationRegistry.Application))
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(keyText);
				if (key != null)
				{
					object findValue = key.GetValue(setting);
					key.Close();

					if (findValue is int)
					{
						result = (int)findValue;
					}
				}
			}

			return result;
		}

		public static void SetInt(string setting, int value)
		{
			if (!string.IsNullOrEmpty(ApplicationRegistry.Application))
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(keyText);
				if (key != null)
				{
					key.SetValue(setting, value);
				}
			}
		}
	}
}
