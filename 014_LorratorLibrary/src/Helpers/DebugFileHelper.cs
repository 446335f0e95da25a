/*
 * Appends timestamped lines to a fixed debug file while enabled; a lock keeps writers within the
 * process from interleaving.
 */
using System;
using System.IO;

namespace Lorrator.Library.Helpers
{
    public class DebugFileHelper
    {
        private static object mutex = new Object();
            
        /// <summary>
        /// Write-only from outside and false by default, so nothing is written until it is set.
        /// </summary>
        public static bool Enable { private get; set; }
            
        public static void Write(string text)
        {
            if(Enable)
            {
                lock(mutex)
                {
                    try
                    {
                        // Local time, unlike the UTC stamps of the event messages.
                        DateTime now = DateTime.Now;
                        string output = string.Format("{0}: {1}\r\n", now, text);
                        File.AppendAllText(@"c:\temp\DebugFile.txt", output);
                    }
                    catch
                    {
                        // ignore errors
                    }
                }
            }

        }
    }
}
