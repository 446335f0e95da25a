/*
 * Presents the MODTCP listener interface but does no protocol work itself. Each of its four
 * methods wraps its argument in a GenericMessage addressed to a shared MODTCPAddress and hands it
 * to the context switch, so requests, connect requests, database availability and address changes
 * all go to one destination.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.MODTCPLibrary.Proxies
{
    class MODTCPListenerProxy : IMODTCPListener
    {
        private readonly IMessageContextSwitch messageSwitch;
        /// <summary>
        /// Created with the proxy; every message it sends shares this address instance.
        /// </summary>
        private readonly Address destination = new MODTCPAddress();

        public MODTCPListenerProxy(IMessageContextSwitch messageSwitch)
        {
            this.messageSwitch = messageSwitch;
        }

        public void ProcessRequest(MODBusRequest request)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = request });
        }

        public void ProcessConnectRequest(MODBusConnectRequest request)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = request });
        }

        public void ProcessDatabaseAvailable(MODBusDatabaseAvailable message)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = message });
        }


        /// <summary>
        /// The payload is passed on as given; a null argument is not checked here.
        /// </summary>
        public void ProcessAddressChange(MODBusAddressChangeRequest message)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = message });
        }
    }
}
