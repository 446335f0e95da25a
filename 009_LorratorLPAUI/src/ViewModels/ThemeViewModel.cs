namespace Lorrator.LPAUI.ViewModels
{
    public class ThemeViewModel
    {
        /// <summary>
        /// The stored theme is an index into ThemeSelectionControlViewModel_Language's lists (0
        /// Dark, 1 Light); Default is no stored index, so the stored theme is always applied.
        /// </summary>
        public enum ThemeType
        {
            Default = -1
        }
    }
}
