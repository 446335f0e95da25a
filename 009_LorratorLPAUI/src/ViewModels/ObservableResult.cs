using Lorrator.LPParticles;
using Lorrator.StatusLibrary.DataEntities;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lorrator.LPAUI.ViewModels
{
    /// <summary>
    /// A POCO which wraps the linked Status Result
    /// </summary>
    public class ObservableResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Null means the text has not been built yet, or was cleared by Refresh.
        /// </summary>
        private string code;

        /// <summary>
        /// Gets or sets the result which backs this object.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public StatusResult Result
        {
            get;
            set;
        }

        /// <summary>
        /// Get the result text
        /// </summary>
        public string ResultText
        {
            // The text is built on the first read, using the result format in effect at that time.
            // Result must be set before then. Later reads return the cached string until Refresh
            // is called.
            get
            {
                if (code == null)
                {
                    int[] codes = CountsToCodes.Convert(UserRegistrySettings.ResultFormat, Result.Count);
                    code = CountHelper.Format(UserRegistrySettings.ResultFormat, codes);
                }
                return code;
            }
        }

        /// <summary>
        /// Call this after the result format changes. The next read of ResultText rebuilds it in
        /// the current format.
        /// </summary>
        internal void Refresh()
        {
            code = null;
            NotifyPropertyChanged(nameof(ResultText));
        }
                
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
