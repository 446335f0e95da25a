using System;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class UploadConfiguration
    {
        /// <summary>
        /// Port reserved for connected to UploadService, which accepts
        /// files from drivers or external sources
        /// </summary>
        public ushort Port { get; set; }

        /// <summary>
        /// Path where files upload to UploadService will be stored
        /// </summary>
        public string Path { get; set; }
    }

}
