/*
 * Holds the schema version an update starts from, plus optional lists of line prefixes and
 * replacement text; the one-argument constructor leaves both lists null, and lists passed in are
 * stored as given, not copied.
 */
using System.Collections.Generic;

namespace Lorrator.Library.Database.Update
{
    class RunScriptInformation
    {
        public List<string> LineStartWith { set; get; }
        public List<string> ReplaceWith { set; get; }
        public int StartingVersion { get; private set; }

        public RunScriptInformation(int currentVersion)
            : this(currentVersion, null, null)
        {}

        public RunScriptInformation(int currentVersion, List<string> lineStartWith, List<string> replaceWith)
        {
            this.StartingVersion = currentVersion;
            this.LineStartWith = lineStartWith;
            this.ReplaceWith = replaceWith;
        }
    }
}
