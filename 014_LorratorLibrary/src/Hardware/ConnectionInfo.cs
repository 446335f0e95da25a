/*
 * Holds how to reach a device: address text and its parsed IP address, hardware address, device
 * ID, protocol, device type and read timeout. EquipmentIPAddress is set only by the Address
 * setter, so once an address is assigned it always follows the latest text.
 */
using System.Net;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Interfaces.Devices;

namespace Lorrator.Library.Hardware
{
    public class ConnectionInfo : IDeviceInfo
    {
        /// <summary>
        /// Marks an address that did not parse. MODBusConnectRequest uses the same instance.
        /// </summary>
        public static readonly IPAddress InvalidIPAddress = IPAddress.Parse("0.0.0.0");
        private string address;

        public string Address
        {
            get
            {
                return address;
            }

            set
            {
                address = value;
                IPAddress equipmentIPAddress;
                if(IPAddress.TryParse(value, out equipmentIPAddress))
                {
                    EquipmentIPAddress = equipmentIPAddress;
                }
                else
                {
                    EquipmentIPAddress = InvalidIPAddress;
                }
            }
        }

        public string HardwareAddress { get; set; }

        /// <summary>
        /// Follows Address, so not kept in XML (Mono's XmlSerializer also reflects properties
        /// with a private setter, and IPAddress cannot be serialised).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IPAddress EquipmentIPAddress { get; private set; }
        public uint DeviceID { get; set; }
        public DeviceProtocol.ProtocolType Protocol { get; set; }
        public DeviceProtocol.DeviceType DeviceType { get; set; }
        public int ReadTimeout { get; set; }
    }
}
