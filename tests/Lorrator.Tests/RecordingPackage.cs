using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;

namespace Lorrator.Tests
{
    /// <summary>
    /// Stands on the bus at an address and keeps every payload routed to it.
    /// </summary>
    internal class RecordingPackage : IMessagePackage
    {
        private readonly List<object> received = new List<object>();

        public void ProcessMessage(GenericMessage message) { lock (received) received.Add(message.Payload); }

        public void Start(IMessageContextSwitch messageContextSwitch) { }

        public void Stop() { }

        public int StopPriority { get { return 0; } }

        public T[] All<T>() { lock (received) return received.OfType<T>().ToArray(); }

        /// <summary>
        /// Waits until the payloads of type T satisfy the condition.
        /// </summary>
        public bool WaitFor<T>(Func<T[], bool> done, int milliseconds = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done(All<T>()) && DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
            }
            return done(All<T>());
        }
    }
}
