/*
 * Turns the three bus event kinds (debug, info, error) into one console-ready record with a
 * timestamp, text and severity tag. This lets the console loop queue and print them the same way.
 */
using System;
using Lorrator.Library.DataEntities.Messages.Events;

namespace Lorrator.MODTCPInterface {
    class CmdInfoMessage {
        public enum TypeOfMessage {
            Debug,
            Info,
            Error,
        }

        public DateTime Time { get; private set; }
        public string Text { get; private set; }
        public TypeOfMessage Type { get; private set; }

        internal CmdInfoMessage(EventDebugMessage message) {
            Time = message.Time;
            Text = message.Text;
            Type = TypeOfMessage.Debug;
        }
        internal CmdInfoMessage(EventInfoMessage message) {
            Time = message.Time;
            Text = message.Text;
            Type = TypeOfMessage.Info;
        }
        internal CmdInfoMessage(EventErrorMessage message) {
            Time = message.Time;
            // For errors with an exception, the exception's message is added after a colon, e.g.
            // text "Send failed" and exception message "timeout" give "Send failed: timeout".
            // Without an exception, the text is kept unchanged.
            if (message.Exception == null) {
                Text = message.Text;
            } else {
                Text = string.Format("{0}: {1}", message.Text, message.Exception.Message);
            }
            Type = TypeOfMessage.Error;
        }
    }
}
