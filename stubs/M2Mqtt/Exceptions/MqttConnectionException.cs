// Stand-in for the M2Mqtt MQTT client library (uPLibrary.Networking.M2Mqtt).
using System;

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    /// <summary>
    /// Thrown by Connect when the broker cannot be reached or the handshake fails.
    /// </summary>
    public class MqttConnectionException : Exception
    {
        public MqttConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
