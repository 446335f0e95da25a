/*
 * Parses switches that take their value from the following argument: -mlp sets the language-file
 * output path and -mli sets the ISO language code.
 */
using System;

namespace Lorrator.LPAStatus
{
  class CommandLine
  {
    public static string MultiLingualGenerationPath { get; private set; }
    public static string MultiLingualGenerationISOLanguage { get; private set; }

    public static void Process(string[] args)
    {
      // switchChar holds a switch still waiting for its value. The next non-null argument is taken
      // as that value even if it starts with a dash, so {"-mlp", "C:\out"} sets the path to
      // C:\out\ with the backslash added.
      string switchChar = null ;
      foreach ( string s in args )
      {
        if ( s == null )
          continue;

        switch (switchChar)
        {
          case "mlp" :
            MultiLingualGenerationPath = s;
            if ( !MultiLingualGenerationPath.EndsWith ( @"\" ) )
              MultiLingualGenerationPath += @"\";
            switchChar = null;
            continue;

          case "mli" :
            MultiLingualGenerationISOLanguage = s;
            switchChar = null;
            continue;
        }

        // Arguments that are not switches are skipped, and so is a bare dash.
        if ( s?.StartsWith ( "-" ) != true || s.Length <= 1 )
          continue;

        switch ( switchChar = s.Substring ( 1 ) )
        {
          case "mlp":
          case "mli" :
            continue;
        }

        // An unknown switch such as -x clears the pending switch, so the argument after it is
        // treated as a new token.
        switchChar = null ;
      }
    }
  }
}
