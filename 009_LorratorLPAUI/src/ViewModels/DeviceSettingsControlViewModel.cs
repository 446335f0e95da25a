/*
 * Holds the state of four device setting switches and their localised captions. The caption
 * properties read from DeviceSettingsControlViewModel_Language on every get, so they show whatever
 * text the MLString currently holds. Each boolean setter stores the value and raises
 * PropertyChanged only when the value actually changes. HideWhenMinimized also raises
 * HideWhenMinimizedEvent after notifying, passing the new value to any subscriber.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorrator.LPAUI.ViewModels
{
    public class DeviceSettingsControlViewModel : INotifyPropertyChanged
    {
        private bool descriptionRequired;
        private bool reasonRequired;
        private bool extendedRequired;
        private bool hideWhenMinimized;
        /// <summary>
        /// Raised only from the HideWhenMinimized setter, and only on a real change, so setting the
        /// value it already has calls no subscribers.
        /// </summary>
        public event HideWhenMinimizedDelegate HideWhenMinimizedEvent;
        public delegate void HideWhenMinimizedDelegate(bool hide);

        public event PropertyChangedEventHandler PropertyChanged;

        public string DescriptionText
        {
            get
            {
                return DeviceSettingsControlViewModel_Language.DescriptionText.Text;
            }
        }

        public string ReasonText
        {
            get
            {
                return DeviceSettingsControlViewModel_Language.ReasonText.Text;
            }
        }

        public string ExtendedText
        {
            get
            {
                return DeviceSettingsControlViewModel_Language.ExtendedText.Text;
            }
        }

        public string HideMinimizedText
        {
            get
            {
                return DeviceSettingsControlViewModel_Language.HideMinimizedText.Text;
            }
        }

        public bool DescriptionRequired
        {
            get
            {
                return descriptionRequired;
            }
            set
            {
                if (descriptionRequired != value)
                {
                    descriptionRequired = value;
                    // CallerMemberName supplies the property name, so this raises PropertyChanged
                    // for "DescriptionRequired".
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool ReasonRequired
        {
            get
            {
                return reasonRequired;
            }
            set
            {
                if (reasonRequired != value)
                {
                    reasonRequired = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool ExtendedRequired
        {
            get
            {
                return extendedRequired;
            }
            set
            {
                if (extendedRequired != value)
                {
                    extendedRequired = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool HideWhenMinimized
        {
            get { return hideWhenMinimized; }
            set
            {
                if (hideWhenMinimized != value)
                {
                    hideWhenMinimized = value;
                    // Bindings are notified before the event's handlers run, so those handlers see
                    // the new value already stored.
                    NotifyPropertyChanged("HideWhenMinimized");
                    HideWhenMinimizedEvent?.Invoke(value);
                }
            }
        }

        #region "Implementation"

        /// <summary>
        /// Copies of PropertyChanged are not taken. A handler removed between the null check and
        /// the call can still be invoked, or the call can fail if the handler list becomes empty in
        /// that gap.
        /// </summary>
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
