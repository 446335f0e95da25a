/*
 * Callbacks for event messages at three levels, debug, info and error, each with its own message
 * type.
 */
using Lorrator.Library.DataEntities.Messages.Events;
namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    public interface IEventListener
    {
        void ProcessDebug(EventDebugMessage message);
        void ProcessInfo(EventInfoMessage message);
        void ProcessError(EventErrorMessage message);
    }
}
