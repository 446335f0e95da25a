/*
 * Connects the web interface to the message bus. Each message handed in is queued on a WebThread
 * built from the given configuration, and Start and Stop pass straight through to that thread.
 */
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.Interfaces.Bus;

namespace Lorrator.WebProcessor.MessageBusIF
{
    public class WebMessageBusSolder : IMessagePackage
    {
        private WebThread thread;

        public WebMessageBusSolder(WebConfiguration configuration)
        {
            thread = new WebThread(configuration);
        }
        public void ProcessMessage(GenericMessage message)
        {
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

        public int StopPriority => 0;
    }
}
