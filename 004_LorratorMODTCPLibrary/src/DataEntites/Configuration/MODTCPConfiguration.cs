using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Lorrator.Library.DataEntities.Configuration;
namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class MODTCPConfiguration
    {
        public List<NetworkDeviceInfo> DeviceList { get; set; }

        /// <summary>
        /// Excluded from XML, so it must be set at runtime after loading.
        /// </summary>
        [XmlIgnore]
        public string Path { get; set; }

        /// <summary>Rtu read timeout</summary>
        public int RTUReadTimeout { get; set; }

        /// <summary>
        /// May be null when the XML omits the element.
        /// </summary>
        public SerialPortDevicesConfiguration SerialPortDevicesConfiguration { get; set; }

        /// <summary>Flag to indicate that we need to read from the console instead of using App.Config settings.</summary>
        public bool FromConsole { get; set; }
    }
}
