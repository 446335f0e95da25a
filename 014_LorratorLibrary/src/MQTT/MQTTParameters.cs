using System;
using uPLibrary.Networking.M2Mqtt;

namespace Lorrator.Library.MQTT
{
    /// <summary>
    /// Turns MQTTConnectionInformation settings into the client's values.
    /// </summary>
    public static class MQTTParameters
    {
        /// <summary>
        /// Maps the protocol text ("None", "SSLv3", "TLS1.0", "TLS1.1", "TLS1.2") to the client's
        /// protocol. A null or empty text gives TLSv1_2; an unknown text also gives TLSv1_2 and
        /// sets warning, which is otherwise null.
        /// </summary>
        public static MqttSslProtocols SSL(string protocol, out string warning)
        {
            MqttSslProtocols use = MqttSslProtocols.TLSv1_2;
            warning = null;

            if (!String.IsNullOrEmpty(protocol))
            {
                switch (protocol)
                {
                    case "None":
                        use = MqttSslProtocols.None;
                        break;
                    case "SSLv3":
                        use = MqttSslProtocols.SSLv3;
                        break;
                    case "TLS1.0":
                        use = MqttSslProtocols.TLSv1_0;
                        break;
                    case "TLS1.1":
                        use = MqttSslProtocols.TLSv1_1;
                        break;
                    case "TLS1.2":
                        use = MqttSslProtocols.TLSv1_2;
                        break;
                    default:
                        warning = String.Format("Unknown MQTT SSL protocol '{0}', using TLS1.2", protocol);
                        break;
                }
            }

            return use;
        }
    }
}
