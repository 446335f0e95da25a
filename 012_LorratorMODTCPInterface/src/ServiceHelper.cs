/*
 * Reports whether a service named CMPService is installed and in the Running state. The console
 * entry point uses this to refuse to start alongside it.
 */
using System.Linq;
using System.ServiceProcess;

namespace Lorrator.MODTCPInterface {
    class ServiceHelper {
        private const string ServiceName = "CMPService";
        public static bool Running() {
            bool result = false;
            try {
                ServiceController serviceController = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == ServiceName);

                if (serviceController != null && serviceController.Status == ServiceControllerStatus.Running) {
                    result = true;
                }
            }
            catch {
            }
            return result;
        }
    }
}
