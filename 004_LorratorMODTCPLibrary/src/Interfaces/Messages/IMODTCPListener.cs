using Lorrator.Library.DataEntities.Messages.MODBus;

namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    public interface IMODTCPListener
    {
        /// <summary>
        /// Requests, connects and database availability arrive on separate callbacks.
        /// </summary>
        void ProcessRequest(MODBusRequest request);
        void ProcessConnectRequest(MODBusConnectRequest request);
        void ProcessDatabaseAvailable(MODBusDatabaseAvailable message);
        /// <summary>
        /// Callback when a component gets an address change request for any of its id's
        /// </summary>
        /// <remarks>
        /// The component needs to cleanup any static state context if the address is changed though the Address Settings
        /// screen
        /// -- ie, like device addresses cached in statics
        /// </remarks>
        /// <param name="request"></param>
        void ProcessAddressChange(MODBusAddressChangeRequest request);
    }
}
