/*
 * An information text message whose Time is set to the current UTC time each time Text is
 * assigned.
 */
using System;

namespace Lorrator.Library.DataEntities.Messages.Events
{
    public class EventInfoMessage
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
    }
}
