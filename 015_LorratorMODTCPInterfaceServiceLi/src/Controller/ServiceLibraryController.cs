/*
 * Forwards info and error event text from the service's message thread to the configured event
 * log. If no log is set, the text goes to the console, or to a temp text file. One shared instance
 * is made by CreateInstance, and Initialise must follow before any Process method runs, because
 * every output path reads serviceConfiguration. Info text is dropped when there is no log and the
 * service is not a console. Error text falls back to OutputLine either way.
 */
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.Events;
using System;
using System.Diagnostics;

namespace Lorrator.MODTCPInterfaceServiceLibrary.Controller
{
    class ServiceLibraryController
    {
        /// <summary>
        /// Each CreateInstance call replaces this with a fresh object that has no configuration
        /// until Initialise is called on it.
        /// </summary>
        private static ServiceLibraryController instance;
        private ServiceConfiguration serviceConfiguration;

        public static void CreateInstance()
        {
            instance = new ServiceLibraryController();
        }

        public void Initialise(ServiceConfiguration serviceConfiguration)
        {
            this.serviceConfiguration = serviceConfiguration;
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Calls to this method are removed from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void DumpDebug(EventDebugMessage payload)
        {
            if (this.serviceConfiguration.RunningAsConsole)
            {
                OutputLine("DEBUG: ", payload.Text);
            }
        }

        public void ProcessDebug(EventDebugMessage payload)
        {
        }

        public void ProcessInfo(EventInfoMessage payload)
        {
            // With no log and no console, this branch writes nothing at all.
            if (this.serviceConfiguration.Log != null)
            {
                this.serviceConfiguration.Log.WriteEntry(payload.Text, System.Diagnostics.EventLogEntryType.Information);
            }
            else if (this.serviceConfiguration.RunningAsConsole)
            {
                OutputLine("Information : ", payload.Text);
            }
        }

        public void ProcessError(EventErrorMessage payload)
        {
            // Unlike ProcessInfo, this falls back to OutputLine even when not running as a
            // console, so the text can reach the temp file.
            if (this.serviceConfiguration.Log != null)
            {
                this.serviceConfiguration.Log.WriteEntry(payload.Text, System.Diagnostics.EventLogEntryType.Error);
            }
            else
            {
                OutputLine("Error: ", payload.Text);
            }
        }

        private void OutputLine(string prefix, string text)
        {
            if (this.serviceConfiguration.RunningAsConsole)
            {
                // A null or empty prefix prints the text alone.
                if (!string.IsNullOrEmpty(prefix))
                {
                    Console.WriteLine(prefix + text);
                }
                else
                {
                    Console.WriteLine(text);
                }
            }
            else
            {
                // Any IO exception is caught and discarded, so a failed write never reaches the
                // message thread.
                try
                {
                    // The file is never created here; lines are appended only when it already
                    // exists.
                    if (System.IO.File.Exists("c:\\Temp\\CMPService.txt"))
                    {
                        if (!string.IsNullOrEmpty(prefix))
                        {
                            // Each line starts with the current UTC time, e.g. "<time>: Error:
                            // disk full".
                            System.IO.File.AppendAllText("c:\\Temp\\CMPService.txt", string.Format("{0}: {1}{2}\r\n", DateTime.UtcNow, prefix, text));
                        }
                        else
                        {
                            System.IO.File.AppendAllText("c:\\Temp\\CMPService.txt", string.Format("{0}: {1}\r\n", DateTime.UtcNow, text));
                        }
                    }
                }
                catch { }
            }
        }

        #region Properties

        /// <summary>
        /// Null until CreateInstance has run on the service thread.
        /// </summary>
        internal static ServiceLibraryController Instance { get { return ServiceLibraryController.instance; } }

        #endregion Properties
    }
}
