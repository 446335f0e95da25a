/*
 * Forwards register responses and connection events to the LP endpoint. Each method wraps its
 * argument as the payload of a GenericMessage addressed to one shared LPAddress and routes it
 * through the context switch. The three methods differ only in the payload type they pass.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.DataEntites.Messages.LP;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.MODTCPLibrary.Proxies
{
    class LPListenerProxy : ILPListener
    {
        private readonly IMessageContextSwitch messageSwitch;
        /// <summary>
        /// One address instance per proxy, reused for every message it routes.
        /// </summary>
        private readonly Address destination = new LPAddress();

        public LPListenerProxy(IMessageContextSwitch messageSwitch)
        {
            this.messageSwitch = messageSwitch;
        }

        public void ProcessRegisters(MODBusResponse message)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = message });
        }

        /// <summary>
        /// The connected and disconnected message classes carry no data, so the payload type alone
        /// marks the event.
        /// </summary>
        public void ProcessConnected(MODTCPConnectedMessage message)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = message });
        }

        public void ProcessDisconnected(MODTCPDisconnectedMessage message)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = message });
        }
    }
}
