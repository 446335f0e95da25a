/*
 * Turns database listener calls into bus messages. Each call wraps its argument as the payload of
 * a new GenericMessage addressed to a DatabaseAddress and passes it to the context switch's
 * RouteMessage.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.MODTCPLibrary.Proxies
{
    class DatabaseListenerProxy : IDatabaseListener
    {
        private readonly IMessageContextSwitch messageSwitch;
        /// <summary>
        /// Created once per proxy and shared by every message it sends, so all of them carry the
        /// same destination instance.
        /// </summary>
        private readonly Address destination = new DatabaseAddress();

        public DatabaseListenerProxy(IMessageContextSwitch messageSwitch)
        {
            this.messageSwitch = messageSwitch;
        }

        public void ProcessNewResults(DatabaseNewResults newResults)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = newResults });
        }

        public void ProcessAddressChangeRequest(DatabaseAddressChangeRequest request)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = request });
        }
    }
}
