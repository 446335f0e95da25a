using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class HardwareDiscoveryConfiguration
    {
        /// <summary>
        /// Separate transmit and receive ports are used for discovery; NICs limits which adapters
        /// take part.
        /// </summary>
        public int TransmitPort { get; set; }
        public int ReceivePort { get; set; }
        /// <summary>Names of the NICs to be used for discovery.</summary>
        public List<string> NICs { get; set; }
    }

}
