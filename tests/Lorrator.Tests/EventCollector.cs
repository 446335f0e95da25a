/*
 * Records the text of event messages routed to it so tests can read or wait for them from their
 * own thread. ProcessMessage runs on the bus side, Texts and WaitFor on the test side, and both go
 * through a lock on the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Interfaces.Bus;

namespace Lorrator.Tests
{
    /// <summary>
    /// Stands on the bus at the event address and keeps the text of every event.
    /// </summary>
    internal class EventCollector : IMessagePackage
    {
        private readonly List<string> texts = new List<string>();

        public void ProcessMessage(GenericMessage message)
        {
            // Takes Text from whichever of the three event types the payload is; any other payload
            // adds null, which WaitFor skips and the tests' own filters check for.
            string text = (message.Payload as EventDebugMessage)?.Text ?? (message.Payload as EventInfoMessage)?.Text ?? (message.Payload as EventErrorMessage)?.Text;
            lock (texts)
            {
                texts.Add(text);
            }
        }

        public void Start(IMessageContextSwitch messageContextSwitch) { }

        public void Stop() { }

        public int StopPriority { get { return 0; } }

        public string[] Texts
        {
            // Returns a copy made under the lock so callers can enumerate it while new events keep
            // arriving.
            get { lock (texts) { return texts.ToArray(); } }
        }

        /// <summary>
        /// Waits until an event whose text contains the given part arrives.
        /// </summary>
        public bool WaitFor(string part, int milliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // Takes a fresh copy every 50 ms until the deadline and returns false rather than
            // throwing on timeout; the default wait is 10 s.
            while (DateTime.UtcNow < end)
            {
                if (Texts.Any(t => t != null && t.Contains(part)))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }
    }
}
