/*
 * Carries a new address paired with a device's hardware address, for the MODBus side.
 */
namespace Lorrator.Library.DataEntities.Messages.MODBus
{
    public class MODBusAddressChangeRequest
    {
        public string Address { get; set; }
        public string HardwareAddress { get; set; }
    }
}
