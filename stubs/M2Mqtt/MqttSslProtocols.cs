// Stand-in for the M2Mqtt MQTT client library (uPLibrary.Networking.M2Mqtt).
namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// TLS/SSL protocol used when the client is created with secure set.
    /// </summary>
    public enum MqttSslProtocols
    {
        None,
        SSLv3,
        TLSv1_0,
        TLSv1_1,
        TLSv1_2
    }
}
