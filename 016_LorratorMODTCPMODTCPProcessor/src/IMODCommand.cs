/*
 * Declares the outgoing connection operations, each keyed by ConnectionInfo and returning a
 * success flag; Connect also takes user data.
 */
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Hardware;

namespace Lorrator.MODTCP.MODTCPProcessor
{
    interface IMODCommand
    {
        bool Connect(ConnectionInfo connectionInfo, object UserData);
        bool Send(ConnectionInfo connectionInfo, MODBusRequest data);
        bool Disconnect(ConnectionInfo connectionInfo);
        bool Close(ConnectionInfo connectionInfo);
    }
}
