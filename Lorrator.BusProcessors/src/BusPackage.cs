/*
 * Queues bus messages from any caller and processes them on one MessageThread per processor. Start
 * hands the router its message switch and event listener, then creates the thread; each time the
 * queue's data event is signalled, the callback drains the queue. Each payload is dispatched by
 * its runtime type to the router's best-matching Visit overload. Stop ends the thread if one is
 * running.
 */
using System;
using System.Diagnostics;
using ALRITRA.Library.Threading;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.Factories;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.BusProcessors
{
    /// <summary>
    /// The solder and thread of a processor that the service registers on the bus: messages are
    /// queued by ProcessMessage and handed, on the processor's own MessageThread, to the Visit
    /// overload of its router that fits the payload.
    /// </summary>
    public abstract class BusPackage : IMessagePackage
    {
        /// <summary>
        /// The id given with the event callback; ThreadProcessMessage ignores it.
        /// </summary>
        private const int ThreadQueueID = 0;

        private readonly ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();
        private readonly BusPackageRouter router;
        private MessageThread thread;

        protected BusPackage(BusPackageRouter router)
        {
            this.router = router;
        }

        public void ProcessMessage(GenericMessage message)
        {
            actionQueue.Enqueue(message);
        }

        public void Start(IMessageContextSwitch messageContextSwitch)
        {
            // The switch and the listener are set before the thread starts, so ThreadStart and
            // every Visit overload can use them.
            router.MessageSwitch = messageContextSwitch;
            router.EventListener = EventFactory.Listener(messageContextSwitch);
            thread = new MessageThread(router.Name);
            thread.StartDelegate = router.ThreadStart;
            thread.StopDelegate = router.ThreadStop;
            // Each signal of the queue's data event runs ThreadProcessMessage on this processor's
            // thread.
            thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, ThreadProcessMessage);
            thread.Start();
        }

        public void Stop()
        {
            if (thread != null)
            {
                thread.Stop();
                // Cleared so that a second Stop does nothing.
                thread = null;
            }
        }

        public int StopPriority
        {
            get { return 0; }
        }

        private void ThreadProcessMessage(int id)
        {
            // Dequeue returning null ends the loop, so every message queued by the time of the
            // signal is handled in one callback.
            GenericMessage item = actionQueue.Dequeue();
            while (item != null)
            {
                // Dynamic dispatch picks the Visit overload that matches the payload's runtime
                // type, including overloads declared on a derived router, and falls back to
                // Visit(object). An exception from one message is traced, and the loop goes on to
                // the next message.
                try
                {
                    ((dynamic)router).Visit((dynamic)item.Payload);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(router.Name + " error routing message : " + e.Message);
                }
                item = actionQueue.Dequeue();
            }
        }
    }

    /// <summary>
    /// Handles a processor's messages on its thread; every processor answers the test message.
    /// </summary>
    public class BusPackageRouter
    {
        internal BusPackageRouter(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }

        internal IMessageContextSwitch MessageSwitch { get; set; }

        internal IEventListener EventListener { get; set; }

        internal virtual void ThreadStart()
        {
        }

        internal virtual void ThreadStop()
        {
        }

        internal void Visit(object payload)
        {
            // Payloads that no overload matches end here and are only traced.
            Trace.WriteLine(Name + " Message Router unknown payload : " + payload.GetType().ToString());
        }

        internal void Visit(TestMessage payload)
        {
            // EventListener is set by BusPackage.Start, so this overload relies on Start having
            // run.
            EventListener.ProcessDebug(new EventDebugMessage { Text = string.Format("{0} processor received test message: {1}", Name, payload.Message) });
        }
    }
}
