/*
 * Empty class passed as a routed payload; its type is the message.
 */
namespace Lorrator.MODTCPLibrary.DataEntites.Messages.LP
{
    public class MODTCPDisconnectedMessage
    {
    }
}
