namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    using Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol;

    /// <summary>
    /// Maps each DeviceType to a short display label for logs and screens.
    /// </summary>
    internal class DeviceTypeHelper
    {
        /// <summary>
        /// returns a string from a device type
        /// </summary>
        internal static string TypeToString(DeviceType deviceType)
        {
            string result;
            switch (deviceType)
            {
                case DeviceType.WIFI:
                    result = "WIFI";
                    break;

                // The two LAN protocols get distinct labels so they stay distinguishable when
                // shown.
                case DeviceType.LAN_MODBUS:
                    result = "LAN MODBus";
                    break;

                case DeviceType.LAN_RTU:
                    result = "LAN RTU";
                    break;

                case DeviceType.SERIAL:
                    result = "Serial";
                    break;

                case DeviceType.SIMULATED:
                    result = "Simulated";
                    break;

                // Any other value, including an undefined integer cast to DeviceType, falls
                // through to "Unknown" rather than throwing, so callers always get a non-null
                // label.
                default:
                    result = "Unknown";
                    break;
            }
            return result;
        }
    }
}
