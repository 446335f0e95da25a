/*
 * Static factory that returns a new MODTCP listener proxy bound to the given context switch; the
 * proxy is internal.
 */
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MODTCPLibrary.Proxies;

namespace Lorrator.MODTCPLibrary.Factories
{
    public class MODTCPFactory
    {
        public static IMODTCPListener Listener(IMessageContextSwitch messageContextSwitch)
        {
            return new MODTCPListenerProxy(messageContextSwitch);
        }
    }
}
