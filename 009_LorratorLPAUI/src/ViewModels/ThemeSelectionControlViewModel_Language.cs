/*
 * Declares the localisable theme captions. AvailableThemes returns a new list each call, with Dark
 * first and Light second. AssociatedThemes holds a name for each theme at the same positions, so
 * index 0 pairs "Dark" with "BaseDark" and index 1 pairs "Light" with "BaseLight".
 */
using System.Collections.Generic;
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAUI.ViewModels
{
    [MLClass]
    public class ThemeSelectionControlViewModel_Language
    {

        internal static readonly MLString ThemeText = new MLString("Theme");

        internal static readonly MLString DarkText = new MLString("Dark");
        internal static readonly MLString LightText = new MLString("Light");

        internal static List<MLString> AvailableThemes()
        {
            return new List<MLString>() { DarkText, LightText };
        }

        public static string[] AssociatedThemes = new[] { "BaseDark", "BaseLight" };
    }
}
