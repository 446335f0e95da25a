/*
 * Builds the service discovery thread that listens on port 50006, transmits on 50005 and uses the
 * client's network interfaces; DataModelLocator creates it only when no MQTT configuration could
 * be loaded.
 */
using Lorrator.LPAServiceDiscoveryLibrary;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller;

namespace Lorrator.LPAStatus.DataModel
{
    public class ServiceDiscoveryDataModel
	{
        public ServiceDiscoveryThread ServiceDiscoveryThread { get; }

        internal ServiceDiscoveryDataModel()
		{
            ServiceDiscoveryConfiguration configuration = new ServiceDiscoveryConfiguration()
            {
                ListenPort = 50006,
                TransmitPort = 50005,
                NICs = ClientNICsHelper.ClientNICs()
            };

            ServiceDiscoveryThread = new ServiceDiscoveryThread(configuration);
        }
	}
}
