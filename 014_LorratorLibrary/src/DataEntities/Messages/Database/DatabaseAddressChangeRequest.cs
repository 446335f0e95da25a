/*
 * Carries a new address paired with a device's hardware address.
 */
namespace Lorrator.Library.DataEntities.Messages.Database
{
    public class DatabaseAddressChangeRequest
    {
        public string Address { get; set; }
        public string HardwareAddress { get; set; }
    }
}
