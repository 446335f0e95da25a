/*
 * Describes a device to connect to. Setting Address also parses it into EquipmentIPAddress, using
 * the same rule and invalid marker as ConnectionInfo.
 */
using System.Net;
using Lorrator.Library.Hardware;
using Lorrator.Library.Interfaces.Devices;

namespace Lorrator.Library.DataEntities.Messages.MODBus
{
    public class MODBusConnectRequest : IDeviceInfo
    {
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
                    EquipmentIPAddress = ConnectionInfo.InvalidIPAddress;
                }
            }
        }

        /// <summary>
        /// Set only through Address, so it is null until Address is first assigned.
        /// </summary>
        public IPAddress EquipmentIPAddress { get; private set; }
        public uint DeviceID { get; set;}
        public DeviceProtocol.ProtocolType Protocol { get; set; }
        public DeviceProtocol.DeviceType DeviceType { get; set; }
        public bool AutoDetected { get; set; }
        public uint? SubstituteID { get; set; }
        public bool StartInFirstReadState { get; set; }
        public string HardwareAddress { get; set; }
    }
}
