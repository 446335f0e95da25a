using Lorrator.Library.DataEntities.Messages.Database;

namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    /// <summary>
    /// Receives database messages; implementations must clear any static address state themselves.
    /// </summary>
    public interface IDatabaseListener
    {
        /// <summary>
        /// Called for each new result set.
        /// </summary>
        void ProcessNewResults(DatabaseNewResults newResults);
        /// <summary>
        /// Callback when a driver gets an address change request for one of its id's
        /// </summary>
        /// <remarks>
        /// We are expecting that the address has been persisted and we just need to clean up
        /// any static state
        /// -- ie, like device addresses DMC default device addresses stored statically
        /// </remarks>
        /// <param name="request"></param>
        void ProcessAddressChangeRequest(DatabaseAddressChangeRequest request);
    }
}
