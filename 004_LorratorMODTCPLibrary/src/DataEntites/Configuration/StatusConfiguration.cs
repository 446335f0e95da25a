using System;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    /// <summary>
    /// Port can be overridden with App.Config setting at the driver service
    /// </summary>
    public class StatusConfiguration
    {
        /// <summary>
        /// Not marked Serializable, unlike most sibling configuration classes.
        /// </summary>
        public UInt16 Port { get; set; }
    }

}
