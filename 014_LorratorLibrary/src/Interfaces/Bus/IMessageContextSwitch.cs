/*
 * Contract for an object that routes generic bus messages onward.
 */
using Lorrator.Library.DataEntities.Messages.Bus;

namespace Lorrator.Library.Interfaces.Bus
{
    public interface IMessageContextSwitch
    {
       void RouteMessage(GenericMessage message);
    }
}
