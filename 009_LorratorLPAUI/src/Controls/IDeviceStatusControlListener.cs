namespace Lorrator.LPAUI.Controls
{
    /// <summary>
    /// Told the width a device status control's info container has taken, so every device's
    /// columns can be given the same minimum width.
    /// </summary>
    public interface IDeviceStatusControlListener
    {
        void OnSizeChanged(string controlName, double actualWidth);
    }
}
