/*
 * A view model for choosing a language from a list of names. SetLanguages fills the list, selects
 * the first entry, and enables the chooser only when there is more than one language to pick from.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorrator.LPAUI.ViewModels
{
    public class LanguageSelectionControlViewModel : INotifyPropertyChanged
    {
        private bool availableLanguagesEnabled;
        private int selectedLanguage;

        public LanguageSelectionControlViewModel()
        {
            this.AvailableLanguages = new ObservableCollection<string>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> AvailableLanguages
        {
            get;
            private set;
        }

        /// <summary>
        /// Appends to whatever the list already holds, so calling this twice adds the names again.
        /// A null list makes the foreach throw.
        /// </summary>
        public void SetLanguages(List<string> languages)
        {
            foreach (string l in languages)
            {
                if (!string.IsNullOrEmpty(l))
                {
                    this.AvailableLanguages.Add(l);
                }
            }
            // With no usable names, "English" becomes the only choice, so the list is never left
            // empty.
            if (this.AvailableLanguages.Count == 0)
            {
                this.AvailableLanguages.Add("English");
            }
            // The index starts at 0, so this raises no notification unless a different language
            // was selected before.
            SelectedLanguage = 0;
            // A single language, including the fallback, leaves the chooser disabled.
            this.AvailableLanguagesEnabled = this.AvailableLanguages.Count > 1;
        }

        public int SelectedLanguage
        {
            get
            {
                return selectedLanguage;
            }
            set
            {
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool AvailableLanguagesEnabled
        {
            get
            {
                return availableLanguagesEnabled;
            }
            set
            {
                if (availableLanguagesEnabled != value)
                {
                    availableLanguagesEnabled = value;
                    this.NotifyPropertyChanged();
                }
            }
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
