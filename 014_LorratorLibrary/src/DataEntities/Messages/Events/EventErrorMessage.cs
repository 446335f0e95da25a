/*
 * An error text message. Assigning Text stamps Time with the current UTC time, and Fatal and
 * Exception carry optional detail.
 */
using System;

namespace Lorrator.Library.DataEntities.Messages.Events
{
    public class EventErrorMessage
    {
        private string text;

        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                text = value;
                Time = System.DateTime.UtcNow;
            }
        }

        public DateTime Time { get; private set; }

        public bool Fatal { get; set; }
        public Exception Exception { get; set; }
    }
}
