/*
 * Formats a device's identity as text and decides whether two devices are the same, the same
 * hardware at a new address, or different.
 */
using Lorrator.Library.Interfaces.Devices;

namespace Lorrator.Library.Helpers
{
    public class DeviceHelper
    {
        public static string ToString(IDeviceInfo deviceInfo)
        {
            return string.Format ("{0}/{1}:{2}", deviceInfo.Address, deviceInfo.DeviceID, deviceInfo.Protocol);
        }

        public enum CompareResult
        {
            Same,
            Changed,
            Different
        }

        /// <summary>
        /// A matching, non-empty hardware address with a different Address gives Changed even when
        /// DeviceID or Protocol also differ. Otherwise Same requires DeviceID, Protocol and Address
        /// all equal. For example, equal hardware addresses with Address "A" versus "B" give
        /// Changed, while the same pair with both hardware addresses empty gives Different.
        /// </summary>
        public static CompareResult Compare (IDeviceInfo deviceInfo1, IDeviceInfo deviceInfo2)
        {
            // change of IP
            CompareResult? compareResult = null;
            if(!string.IsNullOrEmpty(deviceInfo1.HardwareAddress) &&  
                !string.IsNullOrEmpty(deviceInfo2.HardwareAddress) &&
                deviceInfo1.HardwareAddress == deviceInfo2.HardwareAddress &&
                deviceInfo1.Address != deviceInfo2.Address)
            {
                compareResult = CompareResult.Changed;
            }
            if(compareResult == null)
            {
                compareResult = (deviceInfo1.DeviceID == deviceInfo2.DeviceID && deviceInfo1.Protocol == deviceInfo2.Protocol && deviceInfo1.Address == deviceInfo2.Address) ? CompareResult.Same : CompareResult.Different;
            }
            return compareResult.Value;
        }
    }

}
