using System.ServiceProcess;

namespace Lorrator.CMPService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new CMPService() 
            };
            // Blocks until the services stop; meant to be launched by the Service Control Manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
