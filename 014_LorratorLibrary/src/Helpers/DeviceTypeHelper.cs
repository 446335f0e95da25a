/*
 * Maps device types to display text, and decides from that text whether a device's IP address can
 * be changed. The texts use spaces, such as "LAN RTU", so they differ from the names
 * DeviceProtocol.FromString parses.
 */
using Lorrator.Library.DataEntities.Messages.MODBus;

namespace Lorrator.Library.Helpers
{
    public class DeviceTypeHelper
    {
        public const string WIFIText = "WIFI";
        public const string LANMODBusText = "LAN MODBus";
        public const string LANRTUText = "LAN RTU";
        public const string SimulatedText = "Simulated";
        public const string SerialText = "Serial";
        public const string UnknownText = "Unknown";
        
        /// <summary>
        /// LPAIR, C30 and Unknown all show as "Unknown".
        /// </summary>
        public static string TypeToString(DeviceProtocol.DeviceType deviceType)
        {
            string deviceTypeText;

            switch (deviceType)
            {
                case DeviceProtocol.DeviceType.WIFI:
                    deviceTypeText = WIFIText;
                    break;
                case DeviceProtocol.DeviceType.LAN_MODBus:
                    deviceTypeText = LANMODBusText;
                    break;
                case DeviceProtocol.DeviceType.LAN_RTU:
                    deviceTypeText = LANRTUText;
                    break;
                case DeviceProtocol.DeviceType.Serial:
                    deviceTypeText = SerialText;
                    break;
                case DeviceProtocol.DeviceType.Simulated:
                    deviceTypeText = SimulatedText;
                    break;
                default:
                    deviceTypeText = UnknownText;
                    break;
            }
            return deviceTypeText;
        }

        /// <summary>
        /// Takes display text, not the enum. Only the three network types, spelled as TypeToString
        /// gives them, return true; "LAN_RTU" or "Serial" give false.
        /// </summary>
        public static bool CanChangeIPAddress(string deviceType)
        {
            return (deviceType == LANMODBusText || deviceType == LANRTUText || deviceType == WIFIText);
        }
    }
}
