using uPLibrary.Networking.M2Mqtt.Messages;

namespace Lorrator.LPAStatus.MQTTCommsProcessor.Interfaces
{
    /// <summary>
    /// Lets the MQTT controller ask the comms thread to subscribe without holding the client
    /// itself.
    /// </summary>
    interface IClientSubscriberListener
    {
        void Subscribe(string topic);
    }
}
