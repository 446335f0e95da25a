/*
 * Lets the controller hand discovery packets to a transport for sending.
 */
namespace Lorrator.HardwareDiscoveryProcessor.MessageBusIF
{
    internal interface ICommsTalker
    {
        void Send(HardwareDiscoveryMessage hardwareDiscoveryMessage);
    }
}
