/*
 * Serializable MQTT publishing settings: broker connection details, a publisher type and its
 * information string, and four topic and content format pairs.
 */
using System;
using System.Xml.Serialization;

using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.MQTT;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    [Serializable]
    public class MQTTConfiguration
    {
        public MQTTConnectionInformation ConnectionInformation { get; set; }

        public string PublisherType { get; set; }

        public string PublisherInformation { get; set; }

        /// <summary>
        /// Each TopicContent pairs a topic format with a content format, and any one left unset is
        /// null.
        /// </summary>
        public TopicContent Publish { get; set; }
        public TopicContent LWT { get; set; }
        public TopicContent Connect { get; set; }
        public TopicContent Stop { get; set; }
    }

}
