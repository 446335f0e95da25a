/*
 * Single callback that receives new database results for live updates.
 */
using Lorrator.Library.DataEntities.Messages.Database;

namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    public interface ILiveUpdateListener
    {
        void ProcessNewResults(DatabaseNewResults newResults);
    }
}
