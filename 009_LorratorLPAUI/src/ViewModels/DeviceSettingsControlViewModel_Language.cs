/*
 * Declares the localisable captions for the device settings view as MLString fields on an
 * MLClass-marked class. The view model reads each caption's Text when a caption property is
 * fetched.
 */
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAUI.ViewModels
{
    [MLClass]
    public class DeviceSettingsControlViewModel_Language
    {

        internal static readonly MLString SettingsText = new MLString("Settings");
        internal static readonly MLString ApplyText = new MLString("Apply");
        internal static readonly MLString DescriptionText = new MLString("Description");
        internal static readonly MLString ReasonText = new MLString("Reason");
        internal static readonly MLString ExtendedText = new MLString("Extended");
        internal static readonly MLString HideMinimizedText = new MLString("Hide when minimised");
    }
}
