/*
 * MQTT import settings: connection details, client ID, clean-session flag and three integer
 * positions; unlike its sibling classes it lacks Serializable.
 */
using Lorrator.Library.MQTT;

namespace Lorrator.MODTCPLibrary.DataEntites.Configuration
{
    public class MQTTImportConfiguration
    {
        public MQTTConnectionInformation ConnectionInformation { get; set; }
        public string ClientID { get; set; }
        public bool CleanSession { get; set; }
        public int PathIndex { get; set; }
        public int DeviceOffset { get; set; }
        public int DeviceLength { get; set; }
    }
}
