/*
 * Scans command-line tokens once and records the results in static flags that callers read
 * afterwards: -pause sets PauseOnExit, and -help or -? prints the help text to the console and
 * sets HelpDisplayed.
 */
namespace Lorrator.Library.CommandLine
{
	using System.Collections.Generic;

	public class CommandLineParameters
	{
		public static bool PauseOnExit { get; private set; }
		public static bool HelpDisplayed { get; set; }
		
		public static void Parse(string hardwareInterfaceOption, string[] parameters)
		{
			// Any exception ends the scan silently and keeps the flags already set.
			try
			{
				string option = null;
				foreach(string s in parameters)
				{
					if (option == null)
					{
						if (!s.StartsWith("-")) { continue; }
						option = s.Substring(1);
						if (option == null) { continue; }
						// An option other than pause, help or ? stays in option, so the next token
						// is consumed as its value; for example "-port COM3 -pause" skips COM3 and
						// still sets PauseOnExit.
						switch(option)
						{
						case "pause":
							PauseOnExit = true;
							option = null;
							break;
						case "help":
						case "?":
							GenerateHelp();
							option = null;
							break;
						}
					}
					else
					{
						option = null;
					}
				}
			}
			catch
			{
			}
		}

		private static void GenerateHelp()
		{
			List<string> helpLines = new List<string>();
			helpLines.Add("-start");
			helpLines.Add("-pause                   Pause on exit");
			helpLines.Add("-help or -?              Generate this help");

			// Help returns null here, so only the three fixed lines are printed.
			List<string> derivedHelpLines = Help();

			if (derivedHelpLines != null)
			{
				helpLines.AddRange(derivedHelpLines);
			}

			ProcessHelpLines(helpLines);

			HelpDisplayed = true;
		}

		private static List<string> Help()
		{
			return null;
		}

		private static void ProcessHelpLines(List<string> lines)
		{
			foreach (string line in lines)
			{
				System.Console.WriteLine(line);
			}
		}
	}
}
