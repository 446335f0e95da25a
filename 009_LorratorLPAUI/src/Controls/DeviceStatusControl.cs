namespace Lorrator.LPAUI.Controls
{
    /// <summary>
    /// One device's status panel.
    /// </summary>
    public class DeviceStatusControl
    {
        /// <summary>
        /// Shared by every panel: the listener told of container size changes.
        /// </summary>
        public static IDeviceStatusControlListener DeviceStatusControlListener { get; set; }
    }
}
