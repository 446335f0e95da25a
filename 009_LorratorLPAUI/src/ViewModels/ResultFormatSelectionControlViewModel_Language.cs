/*
 * Holds the localisable "Result Format" caption for the result format chooser.
 */
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAUI.ViewModels
{
    [MLClass]
    public class ResultFormatSelectionControlViewModel_Language
    {
        internal static readonly MLString ResultFormatText = new MLString("Result Format");
    }
}
