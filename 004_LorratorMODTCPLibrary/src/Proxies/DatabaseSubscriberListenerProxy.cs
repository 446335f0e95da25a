/*
 * Forwards database results to a destination chosen by the caller. Each call builds a
 * GenericMessage from the given address and payload and routes it through the context switch. The
 * address is passed on as given, with no null check.
 */
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.MODTCPLibrary.Proxies
{
    class DatabaseSubscriberListenerProxy : IDatabaseSubscriberListener
    {
        private readonly IMessageContextSwitch messageSwitch;

        public DatabaseSubscriberListenerProxy(IMessageContextSwitch messageSwitch)
        {
            this.messageSwitch = messageSwitch;
        }

        public void ProcessNewResults(Address destination, DatabaseNewResults newResults)
        {
            messageSwitch.RouteMessage(new GenericMessage { Destination = destination, Payload = newResults });
        }
    }
}
