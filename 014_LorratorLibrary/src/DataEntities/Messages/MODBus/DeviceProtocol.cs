/*
 * Names the device and protocol kinds and converts them to and from ports, connection types and
 * configuration text. Port and PortToProtocol map MODBus to TCP port 502 and every other protocol
 * to 10001, so a round trip turns Simulator or RTUOverSerial into RTU. FromString recognises five
 * exact spellings and returns Unknown for anything else.
 */
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.Library.DataEntities.Messages.MODBus
{
    public class DeviceProtocol
    {
        public enum DeviceType
        {
            Unknown,
            Serial,
            LAN_RTU,
            LAN_MODBus,
            Simulated,
            WIFI,
            // A device with its own web page (the status window offers to browse to it).
            LPAIR,
            // A device with a battery alarm.
            C30
        }

        public enum ProtocolType
        {
            RTU = 0,
            MODBus = 1,
            Simulator = 2,
            RTUOverSerial = 3
        }

        public static int Port(ProtocolType protocol)
        {
            if (protocol == ProtocolType.MODBus)
            {
                // 502 is the registered MODBus TCP port.
                return 502;
            }
            else
            {
                return 10001;
            }
        }

        public static ProtocolType PortToProtocol(int port)
        {
            if(port == 502)
            {
                return ProtocolType.MODBus;
            }
            else
            {
                return ProtocolType.RTU;
            }
        }

        /// <summary>
        /// Only RTUOverSerial counts as a serial connection; RTU, MODBus and Simulator all report
        /// Network.
        /// </summary>
        public static DeviceID.ConnectionType PrototcolToConnectionType(ProtocolType protocolType)
        {
            return protocolType == DeviceProtocol.ProtocolType.RTUOverSerial ? DeviceID.ConnectionType.Serial : DeviceID.ConnectionType.Network;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. LPAIR, C30, null and any other text give Unknown.
        /// The texts use underscores, so DeviceTypeHelper's display strings with spaces, such as
        /// "LAN RTU", do not parse back here.
        /// </summary>
        public static DeviceType FromString(string deviceText)
        {
            DeviceType deviceType;
            switch (deviceText)
            {
                case "Serial":
                    deviceType = DeviceType.Serial;
                    break;
                case "LAN_RTU":
                    deviceType = DeviceType.LAN_RTU;
                    break;
                case "LAN_MODBus":
                    deviceType = DeviceType.LAN_MODBus;
                    break;
                case "Simulated":
                    deviceType = DeviceType.Simulated;
                    break;
                case "WIFI":
                    deviceType = DeviceType.WIFI;
                    break;
                default:
                    deviceType = DeviceType.Unknown;
                    break;
            }
            return deviceType;
        }
    }
}
