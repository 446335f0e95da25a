/*
 * Creates a status listener as a new StatusListenerProxy bound to the given message context switch
 * on each call.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.Interfaces.Messages.Status;
using Lorrator.Library.Proxies.Status;

namespace Lorrator.Library.Factories
{
    public class StatusFactory
    {
        public static IStatusListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new StatusListenerProxy(messageContextSwitch);
        }
    }
}
