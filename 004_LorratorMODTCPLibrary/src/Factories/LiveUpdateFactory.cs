/*
 * Static factory that returns a new live update listener proxy bound to the given context switch;
 * the proxy is internal.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MODTCPLibrary.Proxies;

namespace Lorrator.MODTCPLibrary.Factories
{
    public class LiveUpdateFactory
    {
        public static ILiveUpdateListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new LiveUpdateListenerProxy(messageContextSwitch);
        }
    }
}
