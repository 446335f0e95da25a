/*
 * Static factory that returns a new listener proxy bound to the given context switch, since the
 * proxy class is internal.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MODTCPLibrary.Proxies;

namespace Lorrator.MODTCPLibrary.Factories
{
    public class DatabaseFactory
    {
        public static IDatabaseListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new DatabaseListenerProxy(messageContextSwitch);
        }
    }
}
