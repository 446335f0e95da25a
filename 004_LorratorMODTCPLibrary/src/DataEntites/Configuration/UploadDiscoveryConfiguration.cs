using System;
using System.Xml.Serialization;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class UploadDiscoveryConfiguration
    {
        /// <summary>Port used to send UploadService discover packets.</summary>
        public ushort Port { get; set; }
    }

}
