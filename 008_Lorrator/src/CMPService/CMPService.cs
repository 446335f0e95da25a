/*
 * Runs as a Windows service that starts a MODTCPInterfaceService with settings from
 * Startup.FromConfig, stops it when the service stops, and records start and stop times in a
 * dedicated event log. It is also the event listener for that service. The EventMessageSolder
 * passed in at start routes debug, info and error messages back to the Process methods here. Each
 * of those methods forwards the message with SendToWeb, and info and error messages also add a
 * timestamped line to a local text file.
 */
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.MODTCPInterfaceServiceLibrary;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.Service.MessageBusIF;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

namespace Lorrator.CMPService
{
    public class CMPService : ServiceBase, IEventListener
    {
        private System.ComponentModel.IContainer components = null;

        EventLog eventLog = new EventLog();

        private MODTCPInterfaceService service = new MODTCPInterfaceService();

        public CMPService()
        {
            InitializeComponent();

            // The source must be registered and tied to this log before the Source and Log
            // assignments below can write entries to it.
            if (!System.Diagnostics.EventLog.SourceExists("CMP Service"))
            {
                System.Diagnostics.EventLog.CreateEventSource("CMP Service", "CMP Service Log");
            }

            eventLog.Source = "CMP Service";
            eventLog.Log = "CMP Service Log";
        }

        protected override void OnStart(string[] args)
        {
            DateTime now = DateTime.Now;
            eventLog.WriteEntry(string.Format("Start at {0}", now.ToString()));

            var startParameters = Startup.FromConfig();
            // Wrapping this instance in an EventMessageSolder is what sends the interface
            // service's event messages back to ProcessDebug, ProcessInfo and ProcessError.
            service.Start(MODTCPInterfaceService.RunType.FromService, startParameters, new EventMessageSolder(this));
        }

        protected override void OnStop()
        {
            service.Stop();

            DateTime now = DateTime.Now;
            eventLog.WriteEntry(string.Format("Stop at {0}", now.ToString()));
        }

        public void ProcessDebug(EventDebugMessage message)
        {
            // Debug messages are only forwarded, never written to the text file.
            service?.SendToWeb(message);
        }

        public void ProcessError(EventErrorMessage message)
        {
            OutputLine("Error: ", message.Text);
            service?.SendToWeb(message);
        }

        public void ProcessInfo(EventInfoMessage message)
        {
            OutputLine("Information : ", message.Text);
            service?.SendToWeb(message);
        }

        [Conditional("DEBUG")]
        private void DumpDebug(EventDebugMessage payload)
        {
            OutputLine("DEBUG: ", payload.Text);
        }

        private void OutputLine(string prefix, string text)
        {
            try
            {
                const string file = @"c:\Temp\CMPService.txt";
                bool exists = File.Exists(file);

                // File logging is opt-in: nothing is written unless the file already exists, and
                // any I/O exception is swallowed so logging cannot disrupt message handling.
                if (!exists)
                    return;

                if (string.IsNullOrEmpty(prefix))
                    File.AppendAllText(file, string.Format("{0}: {1}\r\n", DateTime.UtcNow, text));
                else
                    File.AppendAllText(file, string.Format("{0}: {1}{2}\r\n", DateTime.UtcNow, prefix, text));
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "CMPService";
        }
    }
}
