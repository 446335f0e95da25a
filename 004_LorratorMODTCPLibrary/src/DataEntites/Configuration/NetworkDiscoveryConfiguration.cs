using System;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class NetworkDiscoveryConfiguration
    {
        /// <summary>Port used by the NetworkDiscover service for UDP broadcast.</summary>
        public ushort Port { get; set; }
        /// <summary>Port used to get the ALLStatus from the various drivers.</summary>
        public ushort StatusPort { get; set; }

        /// <summary>
        /// Database settings are kept here as well, separate from AppSettings.DatabaseServer.
        /// </summary>
        public string DatabaseServer { get; set; }
        public string Database { get; set; }
    }

}
