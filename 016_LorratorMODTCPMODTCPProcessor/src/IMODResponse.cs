/*
 * Declares callbacks for connect, send, receive and disconnect outcomes; the first three carry a
 * user-data object.
 */
namespace Lorrator.MODTCP.MODTCPProcessor
{
    interface IMODResponse
    {
        void Connected(bool success, object userData);
        void Sent(bool success, object userData);
        void Received(object received, object userData);
        void Disconnected(bool success);
    }
}
