/*
 * Connects the service library to the message bus as an IMessagePackage. Incoming messages are
 * only queued on a ServiceLibraryThread, and Start and Stop pass straight through to that thread.
 * The thread object is built in the constructor, so messages can be queued before Start. They are
 * handled only once Start has launched the worker.
 */
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;

namespace Lorrator.MODTCPInterfaceServiceLibrary.MessageBusIF
{
    class ServiceLibraryMessageSolder : IMessagePackage
    {
        private ServiceLibraryThread thread;

        internal ServiceLibraryMessageSolder(ServiceConfiguration serviceConfiguration)
        {
            this.thread = new ServiceLibraryThread(serviceConfiguration);
        }

        private delegate void GenericMessageDelegate(GenericMessage message);

        #region IMessagePackage Members

        /// <summary>
        /// Returns as soon as the message is queued. Routing happens later on the worker thread,
        /// not on the caller's thread.
        /// </summary>
        public void ProcessMessage(GenericMessage message)
        {
            this.thread.Enqueue(message);
        }

        #endregion IMessagePackage Members

        #region IJanusPackage Members

        public void Start(IMessageContextSwitch messagePackage)
        {
            this.thread.Start(messagePackage);
        }

        public void Stop()
        {
            this.thread.Stop();
        }

        public int StopPriority
        {
            get
            {
                return 0;
            }
        }

        #endregion IJanusPackage Members
    }
}
