/*
 * Static factory that returns a new LP listener proxy bound to the given context switch; the proxy
 * class is internal.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MODTCPLibrary.Proxies;

namespace Lorrator.MODTCPLibrary.Factories
{
    public class LPFactory
    {
        public static ILPListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new LPListenerProxy(messageContextSwitch);
        }
    }
}
