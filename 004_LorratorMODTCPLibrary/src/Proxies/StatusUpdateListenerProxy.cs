/*
 * Forwards status collections and status address change requests to the status endpoint. Each one
 * is wrapped in a GenericMessage addressed to a StatusAddress and routed through the context
 * switch.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.MODTCPLibrary.Proxies
{
    class StatusUpdateListenerProxy : IStatusUpdateListener
    {
        private readonly IMessageContextSwitch messageSwitch;
        /// <summary>
        /// One StatusAddress instance is created per proxy and reused for both kinds of message.
        /// </summary>
        private readonly Address destination = new StatusAddress();

        public StatusUpdateListenerProxy(IMessageContextSwitch messageSwitch)
        {
            this.messageSwitch = messageSwitch;
        }

        public void ProcessNewResults(StatusCollection statusCollection)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = statusCollection });
        }

        public void ProcessAddressChangeRequest(StatusAddressChangeRequest message)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = message });
        }
    }
}
