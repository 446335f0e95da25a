/*
 * Callbacks an LP listener implements: one for MODBus register responses, and one each for MODTCP
 * connect and disconnect messages.
 */
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.MODTCPLibrary.DataEntites.Messages.LP;
namespace Lorrator.MODTCPLibrary.Interfaces.Messages
{
    public interface ILPListener
    {
        void ProcessRegisters(MODBusResponse message);
        void ProcessConnected(MODTCPConnectedMessage message);
        void ProcessDisconnected(MODTCPDisconnectedMessage message);
    }
}
