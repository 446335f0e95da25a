/*
 * A view model for choosing a result format. The constructor fills AvailableResultFormats with the
 * labels from LPParticles.ParticleInfo.Labels() in the order given. SelectedResultFormat is an
 * index into that list, and ResultFormatText gives the localised caption.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAUI.ViewModels
{
    public class ResultFormatSelectionControlViewModel : INotifyPropertyChanged
    {
        private int selectedResultFormat;

        public ResultFormatSelectionControlViewModel()
        {
            this.AvailableResultFormats = new ObservableCollection<string>();
            foreach (string l in LPParticles.ParticleInfo.Labels())
            {
                this.AvailableResultFormats.Add(l);
            }
            // The field already starts at 0, so this assignment raises no PropertyChanged.
            this.SelectedResultFormat = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> AvailableResultFormats
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds a list index; the setter does not check it against the list's length.
        /// </summary>
        public int SelectedResultFormat
        {
            get
            {
                return selectedResultFormat;
            }
            set
            {
                if (selectedResultFormat != value)
                {
                    selectedResultFormat = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string ResultFormatText
        {
            get
            {
                // Read on every get, so it returns the MLString's current text.
                return ResultFormatSelectionControlViewModel_Language.ResultFormatText.Text;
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
