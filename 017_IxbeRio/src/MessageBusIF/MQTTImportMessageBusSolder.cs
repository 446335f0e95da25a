/*
 * Wraps an MQTTImportThread as a message-bus package. The constructor builds the thread from the
 * import configuration, and Start and Stop pass straight through. StopPriority always reports
 * Int32.MaxValue.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;
using System;

namespace IxbeRio.MessageBusIF
{
    public class MQTTImportMessageBusSolder : IMessagePackage
    {
        MQTTImportThread thread;

        public MQTTImportMessageBusSolder(Lorrator.MODTCPLibrary.DataEntites.Configuration.MQTTImportConfiguration configuration)
        {
            thread = new MQTTImportThread(configuration);
        }

        public int StopPriority
        {
            get
            {
                return Int32.MaxValue;
            }
        }

        public void ProcessMessage(GenericMessage message)
        {
            // Only queues the message and returns; the worker thread later drains the queue and
            // routes the payload.
            thread.Enqueue(message);         
        }

        public void Start(IMessageContextSwitch messageContextSwitch)
        {
            thread.Start(messageContextSwitch);
        }

        public void Stop()
        {
            thread.Stop();
        }
    }
}
