/*
 * Keeps a rolling in-memory log of recent events, each stored as time, kind label and text, in one
 * shared controller. Info and error events are always logged, but debug events are logged only
 * when the configuration passed to Initialise allows them. Initialise must therefore run before
 * any debug event arrives. Test messages go only to the optional listener.
 */
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using System;
using System.Collections.Generic;

namespace Lorrator.WebProcessor.Control
{
    class WebController
    {
        /// <summary>
        /// Created on first access through Instance and reused afterwards.
        /// </summary>
        private static WebController instance = null;

        private WebConfiguration configuration = null;

        private List<Tuple<DateTime, string, string>> history = new List<Tuple<DateTime, string, string>>();

        /// <summary>
        /// Returns the live list itself, so callers see later additions and removals.
        /// </summary>
        internal List<Tuple<DateTime, string, string>> History
        {
            get { return history; }
        }

        internal IEventListener EventListener { get; set; }

        public static WebController Instance
        {
            get { if (instance == null) { instance = new WebController(); } return instance; }
        }

        public void Initialise(WebConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Test messages are answered with a debug event and leave the history unchanged.
        /// </summary>
        internal void ProcessTestMessage(TestMessage message)
        {
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage { Text = string.Format("Web processor received test message: {0}", message.Message) });
            }
        }

        internal void ProcessEventInfoMessage(EventInfoMessage payload)
        {
            AddItem(payload.Time, "Info", payload.Text);
        }

        internal void ProcessEventDebugMessage(EventDebugMessage payload)
        {
            // Reads the stored configuration, which is still null until Initialise has been
            // called.
            if (configuration.IncludeDebug)
            {
                AddItem(payload.Time, "Debug", payload.Text);
            }
        }

        internal void ProcessEventErrorMessage(EventErrorMessage payload)
        {
            AddItem(payload.Time, "Error", payload.Text);
        }

        private void AddItem(DateTime dateTime, string type, string text)
        {
            // Caps the log at 100 entries: the 101st event first drops the oldest entry at index
            // 0, keeping the size at 100.
            if (history.Count >= 100)
            {
                history.RemoveAt(0);
            }

            history.Add(new Tuple<DateTime, string, string>(dateTime, type, text));
        }
    }
}
