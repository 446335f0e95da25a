/*
 * Forwards new database results to the live update endpoint by wrapping them in a GenericMessage
 * addressed to a LiveUpdateAddress and routing that message through the context switch.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.MODTCPLibrary.Proxies
{
    class LiveUpdateListenerProxy : ILiveUpdateListener
    {
        private readonly IMessageContextSwitch messageSwitch;
        /// <summary>
        /// A single address instance is created with the proxy and reused by every routed message.
        /// </summary>
        private readonly Address destination = new LiveUpdateAddress();

        public LiveUpdateListenerProxy(IMessageContextSwitch messageSwitch)
        {
            this.messageSwitch = messageSwitch;
        }

        public void ProcessNewResults(DatabaseNewResults newResults)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = newResults });
        }
    }
}
