/*
 * Static factory that returns a new subscriber listener proxy bound to the given context switch,
 * since the proxy class is internal.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MODTCPLibrary.Proxies;

namespace Lorrator.MODTCPLibrary.Factories
{
    public class DatabaseSubscriberFactory
    {
        public static IDatabaseSubscriberListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new DatabaseSubscriberListenerProxy(messageContextSwitch);
        }
    }
}
