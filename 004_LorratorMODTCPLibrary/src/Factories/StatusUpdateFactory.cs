/*
 * Static factory that returns a new status update listener proxy bound to the given context
 * switch, since the proxy is internal.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MODTCPLibrary.Proxies;

namespace Lorrator.MODTCPLibrary.Factories
{
    public class StatusUpdateFactory
    {
        public static IStatusUpdateListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new StatusUpdateListenerProxy(messageContextSwitch);
        }
    }
}
