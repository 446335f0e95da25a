/*
 * Contract for a bus message processor, whose Start receives the context switch used for routing.
 */
using Lorrator.Library.DataEntities.Messages.Bus;

namespace Lorrator.Library.Interfaces.Bus
{
    public interface IMessagePackage
    {
        void ProcessMessage(GenericMessage message);
        void Start(IMessageContextSwitch messageContextSwitch);
        void Stop();

        int StopPriority { get; }
    }
}
