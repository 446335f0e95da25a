/*
 * Holds the localisable "Browse" caption for the device status view.
 */
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAUI.ViewModels
{
    [MLClass]
    public class DeviceStatusControlViewModel_Language
    {
        internal static readonly MLString BrowseText = new MLString("Browse");
    }
}
