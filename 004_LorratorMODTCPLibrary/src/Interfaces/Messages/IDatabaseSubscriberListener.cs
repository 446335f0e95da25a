/*
 * Callback for new database results that also receives the destination Address the results are
 * for.
 */
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Database;

namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    public interface IDatabaseSubscriberListener
    {
        void ProcessNewResults(Address destination, DatabaseNewResults newResults);
    }
}
