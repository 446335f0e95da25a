/*
 * Lets the MQTT controller ask the thread that owns the client to subscribe to topics.
 */
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces
{
    internal interface IClientSubscriberListener
    {
        void Subscribe(string topic);
    }
}
