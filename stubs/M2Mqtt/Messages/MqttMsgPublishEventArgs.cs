// Stand-in for the M2Mqtt MQTT client library (uPLibrary.Networking.M2Mqtt).
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// A PUBLISH message received from the broker.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }

        public byte[] Message { get; private set; }
    }
}
