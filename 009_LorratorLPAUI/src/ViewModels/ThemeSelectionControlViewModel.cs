/*
 * A view model for choosing a theme. The constructor fills AvailableThemes with the localised text
 * of each theme, in the order ThemeSelectionControlViewModel_Language lists them. It then selects
 * the stored index from UserRegistrySettings.Theme. SelectedTheme is an index into that list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorrator.LPAUI.ViewModels
{
    public class ThemeSelectionControlViewModel : INotifyPropertyChanged
    {
        private int selectedTheme;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> AvailableThemes
        {
            get;
            private set;
        }

        public string ThemeText
        {
            get
            {
                return ThemeSelectionControlViewModel_Language.ThemeText.Text;
            }
        }

        public int SelectedTheme
        {
            get
            {
                return selectedTheme;
            }
            set
            {
                if (selectedTheme != value)
                {
                    selectedTheme = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public ThemeSelectionControlViewModel()
        {
            this.AvailableThemes = new ObservableCollection<string>();
            foreach (var t in ThemeSelectionControlViewModel_Language.AvailableThemes())
            {
                // Stores the text as it is at construction, so a later language change does not
                // update these names.
                this.AvailableThemes.Add(t.Text);
            }
            // Set after the list is filled. A stored value of 0 raises no notification because the
            // field already holds 0. The value is not range-checked.
            this.SelectedTheme = UserRegistrySettings.Theme;
        }

        #region "Implementation"

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
