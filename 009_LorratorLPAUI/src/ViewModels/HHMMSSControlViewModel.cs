/*
 * A view model for picking a time of day from three lists of zero-padded strings: 00–23 for hours,
 * and 00–59 for minutes and for seconds. The selected hour, minute and second are held as
 * integers. DeltaFromMidnight turns them into a TimeSpan, and Midnight and JustBeforeMidnight set
 * all three at once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorrator.LPAUI.ViewModels
{
    public class HHMMSSControlViewModel : INotifyPropertyChanged
    {
        private int hour;
        private int minute;
        private int second;

        /// <summary>
        /// The collections already exist here because property initialisers run before the
        /// constructor body, so it only fills them.
        /// </summary>
        public HHMMSSControlViewModel()
        {
            for (int i = 0; i < 24; i++)
            {
                // "D2" pads to two digits, so 5 is listed as "05".
                this.Hour.Add(i.ToString("D2"));
            }
            for (int i = 0; i < 60; i++)
            {
                this.Minute.Add(i.ToString("D2"));
            }
            for (int i = 0; i < 60; i++)
            {
                this.Second.Add(i.ToString("D2"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> Hour
        {
            get;
            private set;
        } = new ObservableCollection<string>();

        public ObservableCollection<string> Minute
        {
            get;
            private set;
        } = new ObservableCollection<string>();

        public ObservableCollection<string> Second
        {
            get;
            private set;
        } = new ObservableCollection<string>();

        /// <summary>
        /// Not range-checked, so any integer is stored, including values with no matching list
        /// entry.
        /// </summary>
        public int SelectedHour
        {
            get
            {
                return hour;
            }
            set
            {
                if (hour != value)
                {
                    hour = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public int SelectedMinute
        {
            get
            {
                return minute;
            }
            set
            {
                if (minute != value)
                {
                    minute = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public int SelectedSecond
        {
            get
            {
                return second;
            }
            set
            {
                if (second != value)
                {
                    second = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Each setter notifies only if its value changes, so parts already at zero raise nothing.
        /// </summary>
        public void Midnight()
        {
            this.SelectedHour = 0;
            this.SelectedMinute = 0;
            this.SelectedSecond = 0;
        }

        /// <summary>
        /// Sets 23:59:59, the last whole second of the day.
        /// </summary>
        public void JustBeforeMidnight()
        {
            this.SelectedHour = 23;
            this.SelectedMinute = 59;
            this.SelectedSecond = 59;
        }

        /// <summary>
        /// For example, hour 1, minute 30 and second 5 give 01:30:05, which is 5405 seconds.
        /// Out-of-range parts carry over, so 24 hours gives one day.
        /// </summary>
        public TimeSpan DeltaFromMidnight
        {
            get
            {
                return new TimeSpan(this.SelectedHour, this.SelectedMinute, this.SelectedSecond);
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
