/*
 * Read-only description of a device: its address, equipment IP address, hardware address, numeric
 * device ID and protocol type from DeviceProtocol.
 */
using static Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol;
using System.Net;

namespace Lorrator.Library.Interfaces.Devices
{
    public interface IDeviceInfo
    {
        string Address
        {
            get;
        }

        IPAddress EquipmentIPAddress
        {
            get;
        }

        string HardwareAddress
        {
            get;
        }

        uint DeviceID
        {
            get;
        }

        ProtocolType Protocol
        {
            get;
        }
    }
}
