/*
 * Holds the event listener, database interface and status listener for a connection as settable
 * properties; any property left unset stays null.
 */
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.Library.Interfaces.Messages.Status;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class ConnectionParams
    {
        public IEventListener EventListener { get; set; }               // For debug interface
        public IDatabaseInterface DatabaseInterface { get; set; }       // For database interface
        public IStatusListener StatusListener { get; set; }             // For status
    }
}
