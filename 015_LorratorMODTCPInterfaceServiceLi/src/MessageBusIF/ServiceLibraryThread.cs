/*
 * Runs the service library on its own MessageThread. Enqueue adds bus messages to a ThreadQueue
 * whose DataAvailableEvent wakes ThreadProcessMessage. That method drains the queue and hands each
 * payload to the router. The start delegate creates and initialises the shared controller, so
 * routing can only reach the controller after Start. Stop needs the MessageThread made in Start,
 * so Start must be called first.
 */
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPInterfaceServiceLibrary.Controller;
using System;
using System.Diagnostics;
using ALRITRA.Library.Threading;

namespace Lorrator.MODTCPInterfaceServiceLibrary.MessageBusIF
{
    class ServiceLibraryThread
    {
        /// <summary>
        /// Id registered with the queue callback and passed back to ThreadProcessMessage, which
        /// does not read it.
        /// </summary>
        private const Int32 ThreadQueueIdentifier = 0;
        private IMessageContextSwitch messagePackage;
        private ServiceLibraryMessageRouter router;
        private ThreadQueue<GenericMessage> actionQueue = new ThreadQueue<GenericMessage>();
        private MessageThread thread;
        private ServiceConfiguration serviceConfiguration;

        internal ServiceLibraryThread(ServiceConfiguration serviceConfiguration)
        {
            this.serviceConfiguration = serviceConfiguration;
            this.router = new ServiceLibraryMessageRouter();
        }

        internal void Start(IMessageContextSwitch messagePackage)
        {
            this.messagePackage = messagePackage;

            this.thread = new MessageThread("MOD TCP service");
            // Both delegates run on the new thread, so the controller is created and stopped
            // there.
            this.thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
            this.thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);
            this.thread.AddEventCallback(this.actionQueue.DataAvailableEvent, ThreadQueueIdentifier, new MessageThread.MessageThreadDelegate(this.ThreadProcessMessage), 100);
            this.thread.Start();
        }

        internal void Stop()
        {
            this.thread.Stop();
        }

        private void ThreadStart()
        {
            ServiceLibraryController.CreateInstance();
            ServiceLibraryController.Instance.Initialise(this.serviceConfiguration);
        }

        private void ThreadStop()
        {
            ServiceLibraryController.Instance.Stop();
        }

        private void ThreadProcessMessage(Int32 id)
        {
            // Dequeue returning null ends the loop, so a single wake-up handles every message
            // queued so far.
            GenericMessage genericMessage = this.actionQueue.Dequeue();
            while (genericMessage != null)
            {
                try
                {
                    // The dynamic cast makes overload resolution happen at run time in the router.
                    this.router.Visit((dynamic)genericMessage.Payload);
                }
                catch (Exception ex)
                {
                    // A failure on one message is traced and the loop moves on to the next
                    // message.
                    Trace.WriteLine("ServiceLibraryThread error routing message : " + ex.Message);
                }

                genericMessage = this.actionQueue.Dequeue();
            }
        }

        internal void Enqueue(GenericMessage item)
        {
            this.actionQueue.Enqueue(item);
        }
    }
}
