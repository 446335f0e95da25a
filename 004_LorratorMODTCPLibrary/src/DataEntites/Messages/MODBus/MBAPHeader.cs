/*
 * Plain holder for four MBAP header fields: three 16-bit values and an 8-bit unit identifier, with
 * no validation.
 */
using Lorrator.MODTCPLibrary.Network;

namespace Lorrator.MODTCPLibrary.DataEntites.Messages.MODBus
{
    public class MBAPHeader
    {
        public ushort TransactionIdentifier { get; set; }
        public ushort ProtocolIdentifier { get; set; }
        public ushort Length { get; set; }
        public byte UnitIdentifier { get; set; }
    }
}
