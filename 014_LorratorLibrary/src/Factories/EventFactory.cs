/*
 * Creates an event listener as a new EventListenerProxy bound to the given message context switch
 * on each call.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.Proxies.Event;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.Library.Factories
{
    public class EventFactory
    {
        public static IEventListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new EventListenerProxy(messageContextSwitch);
        }
    }
}
