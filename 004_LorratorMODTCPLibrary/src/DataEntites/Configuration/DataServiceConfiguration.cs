using System;
using System.Xml.Serialization;

using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class DataServiceConfiguration
    {
        /// <summary>
        /// IP address of the equipment
        /// </summary>
        /// <remarks>
        /// This would typically not be in here, but the use of the environment app.config
        /// to override engineering address during device driver development can cause
        /// this make sense.
        /// </remarks>
        public string IPAddress { get; set; }
        /// <summary>
        /// The remark above means app.config may override IPAddress and Port during device driver
        /// development.
        /// </summary>
        public int Port { get; set; }
        public Guid EquipmentID { get; set; }
        public int DriverVersion { get; set; }
        /// <summary>
        /// Runtime-only fields marked XmlIgnore are not written to or read from the XML.
        /// </summary>
        [XmlIgnore]
        public bool DisplayResponse { get; set; }

        [XmlIgnore]
        public string FolderScan { get; set; }

    }

}
