using Lorrator.StatusLibrary.DataEntities;
namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    public interface IStatusUpdateListener
    {
        /// <summary>
        /// Delivers a whole StatusCollection at a time.
        /// </summary>
        void ProcessNewResults(StatusCollection statusCollection);

        /// <summary>
        /// Updates the static status collection with a new address
        /// 
        /// Client is responsible for cleaning up any outsanding RPC client services, because for async
        /// or static objects (like this would be...) we don't have context
        /// 
        /// Implemented in the driver, who reads it in the config file and has access to
        /// ConnectoionSettings
        /// </summary>
        /// <param name="request"></param>
        void ProcessAddressChangeRequest(StatusAddressChangeRequest request);
    }
}
