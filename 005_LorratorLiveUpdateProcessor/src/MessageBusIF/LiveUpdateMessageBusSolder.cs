/*
 * Plugs the live update processor into the message bus. Bus messages are handed to a
 * LiveUpdateThread queue, and start and stop are delegated to that thread, so the bus caller never
 * runs routing or socket work itself.
 */
using System;


using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;



namespace Lorrator.LiveUpdateProcessor.MessageBusIF
{
    public class LiveUpdateMessageBusSolder : IMessagePackage
    {
        private LiveUpdateThread thread;
        public LiveUpdateMessageBusSolder(LiveUpdateConfiguration configuration)
        {
            thread = new LiveUpdateThread(configuration);
        }

        #region IMessagePackage Members

        public int StopPriority
        {
            get { return Int32.MaxValue; }
        }

        /// <summary>
        /// Only enqueues; the message is routed later on the worker thread.
        /// </summary>
        public void ProcessMessage(GenericMessage message)
        {
            thread.Enqueue(message);
        }

        public void Start(IMessageContextSwitch messageContextSwitch)
        {
            thread.Start(messageContextSwitch);
        }

        /// <summary>
        /// Requires Start to have run, since the worker thread is only created there.
        /// </summary>
        public void Stop()
        {
            thread.Stop();
        }

        #endregion
    }
}
