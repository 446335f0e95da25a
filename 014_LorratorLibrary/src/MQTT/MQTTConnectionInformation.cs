using System;

namespace Lorrator.Library.MQTT
{
    /// <summary>
    /// How to reach an MQTT broker, read from the MQTT configuration files. User and Password are
    /// encrypted (Encrypted set) once the file named by EncryptFilename has been written back.
    /// </summary>
    [Serializable]
    public class MQTTConnectionInformation
    {
        public string Broker { get; set; }

        /// <summary>
        /// 0 uses the client's default port.
        /// </summary>
        public uint Port { get; set; }

        public string Root { get; set; }

        public ushort KeepAlivePeriod { get; set; }

        public byte QoS { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public bool Secure { get; set; }

        /// <summary>
        /// The TLS protocol name, see MQTTParameters.SSL.
        /// </summary>
        public string Protocol { get; set; }

        public string CACertificateFile { get; set; }

        public string ClientCertificateFile { get; set; }

        public bool Encrypted { get; set; }

        public string EncryptFilename { get; set; }
    }
}
