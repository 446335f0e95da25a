/*
 * Holds one settings object for each component that StartProcessors can place on the bus.
 * Configuration.Create fills it, and StartProcessors reads it to choose and configure components.
 * Several sections, such as upload, upload discovery and MQTT import, may stay null, and
 * StartProcessors then leaves the matching component off the bus.
 */
using System;

using Lorrator.MODTCPLibrary.DataEntites.Configuration;

namespace Lorrator.MODTCPInterfaceServiceLibrary
{
    /// <summary>
    /// For .NET runtime serialization of this object to succeed, every section type it references
    /// must be serializable as well.
    /// </summary>
    [Serializable]
    public class MODTCPServiceConfiguration
    {
        /// <summary>
        /// StartProcessors uses this section without a null check, so it must always be set.
        /// </summary>
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.MODTCPConfiguration MODTCPConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.DataServiceConfiguration DataServiceConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.UploadDiscoveryConfiguration UploadDiscoveryConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.NetworkDiscoveryConfiguration NetworkDiscoveryConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.StatusConfiguration StatusConfiguration { get; set; }
        /// <summary>
        /// Null when no upload port was given or the upload folder could not be created.
        /// </summary>
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.UploadConfiguration UploadConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.LPServiceConfiguration LPServiceConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.HardwareDiscoveryConfiguration HardwareDiscoveryConfiguration { get; set; }

        public Lorrator.MODTCPLibrary.DataEntites.Configuration.DatabaseConfiguration DatabaseConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.LiveUpdateConfiguration LiveUpdateConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.MQTTConfiguration MQTTConfiguration { get; set; }
        public Lorrator.MODTCPLibrary.DataEntites.Configuration.MQTTImportConfiguration MQTTImportConfiguration { get; set; }
        public WebConfiguration WebConfiguration { get; set; }

    }
}
