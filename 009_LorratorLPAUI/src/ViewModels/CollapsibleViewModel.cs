/*
 * Base view model for a section whose content shows or hides with a drop-down control. It creates
 * its DropDownViewModel lazily on first access, from the label and initial state a subclass set
 * beforehand. It then keeps its own Visibility in step with that drop-down, recomputing it when
 * the drop-down reports an ImageResource change or when DropDownEnabled is called.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Lorrator.LPAUI.ViewModels
{ 
    public class CollapsibleViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility visibility;
        private DropDownViewModel dropDownViewModel;
        private string labelText;
        private bool labelVisible;

        /// <summary>
        /// These values and ContentInitiallyVisible are read only when the drop-down is first
        /// created, so they must be set before anything reads DropDownViewModel.
        /// </summary>
        protected void LabelText(string text, bool visible)
        {
            labelText = text;
            labelVisible = visible;
        }

        protected bool ContentInitiallyVisible { private get; set; }

        public DropDownViewModel DropDownViewModel
        {
            get
            {
                if (dropDownViewModel == null)
                {
                    dropDownViewModel = new DropDownViewModel(labelText, labelVisible, ContentInitiallyVisible);

                    // The field is assigned first so that UpdateVisibility, which reads this
                    // property, gets the new instance instead of re-entering creation.
                    UpdateVisibility();

                    dropDownViewModel.PropertyChanged += DropDownPropertyChanged;
                }

                return dropDownViewModel;
            }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private void UpdateVisibility()
        {
            // Content is Visible only when the drop-down icon is visible and the drop-down is
            // expanded; every other combination collapses it.
            Visibility = DropDownViewModel.DropDownIconVisibility == Visibility.Visible ? (DropDownViewModel.Expanded ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed; 
        }

        protected void DropDownPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only ImageResource changes trigger a recompute; other property names from the
                // drop-down are ignored.
                case "ImageResource": UpdateVisibility(); break;     
            }
        }

        public void DropDownEnabled(bool enabled)
        {
            DropDownViewModel.DropDownEnabled(enabled);
            UpdateVisibility();
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
