/*
 * Callback through which results are broadcast to every connected client.
 */
namespace Lorrator.LiveUpdateProcessor.Control
{
    interface ISendListener
    {
        void SendToAllClients(object payload);
    }
}
