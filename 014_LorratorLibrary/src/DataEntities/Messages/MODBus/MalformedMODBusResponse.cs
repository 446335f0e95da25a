/*
 * Keeps raw bytes that could not be decoded, along with whether a read was requested.
 */
namespace Lorrator.Library.DataEntities.Messages.MODBus
{
    public class MalformedMODBusResponse
    {
        public byte[] Received { get; set; }
        public bool ReadRequest { get; set; }
    }
}
