/*
 * Drives an expandable header that shows a description and an arrow image showing whether its
 * content is open. The ImageLoaded command builds the open and closed arrows, tinting them to a
 * Label's foreground colour when one is passed. It then shows the arrow that matches Expanded. The
 * Clicked command flips Expanded and swaps the arrow. Until ImageLoaded has run, both arrow images
 * are null, so a click sets ImageResource to null. The tint works pixel by pixel: white becomes
 * the foreground colour, transparent stays transparent, and every other pixel becomes an opaque,
 * scaled version of that colour.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Command;
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAUI.ViewModels
{
    public class DropDownViewModel : INotifyPropertyChanged
    {
        #region " MVVM Data "
        private ImageSource image;
        private ImageSource downImage;
        private ImageSource collapsedImage;
        private Visibility descriptionVisible;
        private string description;
        private Visibility dropDownIconVisibility;
        /// <summary>
        /// Pack URI template into which GenerateImage puts the arrow's file name.
        /// </summary>
        private const string ImagePathFormat = "pack://application:,,,/CMPUI;component/Graphics/{0}";
        #endregion
        #region " Commands "
        public RelayCommand Clicked
        {
            get;
            private set;
        }

        public RelayCommand<object> ImageLoaded
        {
            get;
            private set;
        }
        #endregion
        #region " Properties "
        /// <summary>
        /// Changing this raises no PropertyChanged; views see the open or closed state only through
        /// ImageResource.
        /// </summary>
        public bool Expanded
        {
            get;
            private set;
        }

        public Visibility DropDownIconVisibility
        {
            get
            {
                return dropDownIconVisibility;
            }
            set
            {
                if (dropDownIconVisibility != value)
                {
                    dropDownIconVisibility = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public void DropDownEnabled(bool enabled)
        {
            // Collapsed removes the arrow from layout entirely instead of just hiding it.
            this.DropDownIconVisibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
        /// <summary>
        /// Sets up the description's visibility, the starting Expanded state and both commands. No
        /// image is loaded here; that waits for ImageLoaded.
        /// </summary>
        public DropDownViewModel(string description, bool descriptionVisible, bool contentVisible)
        {
            this.Description = description;
            // An empty description that should not show becomes Hidden, which keeps its layout
            // space. A non-empty description with descriptionVisible false becomes Collapsed
            // instead.
            if (string.IsNullOrEmpty(description) && !descriptionVisible)
            {
                this.DescriptionVisible = Visibility.Hidden;
            }
            else
            {
                this.DescriptionVisible = descriptionVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            this.Expanded = contentVisible;

            this.Clicked = new RelayCommand(ExecuteClick);
            // The command parameter goes straight through, so the view decides which element's
            // colours set the tint.
            this.ImageLoaded = new RelayCommand<object>((e) => ExecuteImageLoaded(e));
        }

        public ImageSource ImageResource
        {
            get
            {
                return image;
            }
            set
            {
                if (image != value)
                {
                    image = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public Visibility DescriptionVisible
        {
            get
            {
                return descriptionVisible;
            }
            set
            {
                if (descriptionVisible != value)
                {
                    descriptionVisible = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public string Description
        {
            get { return this.description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        #region " INotifyPropertyChanged "
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Any parameter that is not a Label leaves both brushes null, which makes GenerateImage
        /// return the arrows untinted.
        /// </summary>
        private void ExecuteImageLoaded(object commandParameter)
        {
            Brush foreground = null;
            Brush background = null;
            if (commandParameter is Label)
            {
                Label l = (Label)commandParameter;
                foreground = l.Foreground;
                background = l.Background;
            }
            InitialiseImages(foreground, background);

            // Reapplies the current state so ImageResource gets the arrow that matches Expanded as
            // soon as the images exist.
            ContentVisible(Expanded);
        }

        private void ExecuteClick()
        {
            ContentVisible(!Expanded);
        }

        /// <summary>
        /// Sets Expanded and then picks the matching arrow: down when open, the sideways arrow when
        /// closed.
        /// </summary>
        private void ContentVisible(bool visible)
        {
            Expanded = visible;

            if (Expanded)
            {
                ImageResource = downImage;
            }
            else
            {
                ImageResource = collapsedImage;
            }
        }

        private void InitialiseImages(Brush foreground, Brush background)
        {
            string collapsed;
            // The closed arrow points along the reading direction: right for left-to-right text,
            // left otherwise. It falls back to right when no MultiLingualController instance
            // exists.
            if (MultiLingualController.Instance != null)
            {
                collapsed = MultiLingualController.Instance.LeftToRight ? "RightArrowx18.png" : "LeftArrowx18.png";
            }
            else
            {
                collapsed = "RightArrowx18.png";
            }
            collapsedImage = GenerateImage(collapsed, foreground, background);
            downImage = GenerateImage("DownArrowx18.png", foreground, background);
        }

        private BitmapSource GenerateImage(string imageFile, Brush foreground, Brush background)
        {
            // Returns the source bitmap unchanged unless both brushes are given and the colour can
            // be read from the foreground.
            BitmapImage bmpi = new BitmapImage(new System.Uri(string.Format(ImagePathFormat, imageFile)));
            BitmapSource bmps = bmpi;

            if (foreground != null && background != null)
            {
                string foregroundString = foreground.ToString();
                string backgroundString = background.ToString();
                // Tinting is skipped only when the foreground is exactly opaque white and the
                // background exactly transparent white. Any other pair goes on to tint.
                if (foregroundString != "#FFFFFFFF" || backgroundString != "#00FFFFFF")
                {
                    object value = foreground.GetValue(SolidColorBrush.ColorProperty);
                    if (value is Color)
                    {
                        Color color = (Color)value;
                        int width = bmpi.PixelWidth;
                        int height = bmpi.PixelHeight;
                        // The buffer is laid out as 4 bytes per pixel, and the loop reads them as
                        // blue, green, red, alpha, which matches the Bgra32 bitmap they are
                        // written into.
                        int stride = width * 4;
                        byte[] pixels = new byte[stride * height];
                        bmpi.CopyPixels(pixels, stride, 0);
                        int offset = 0;

                        WriteableBitmap bmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);

                        // Ordered blue, green, red, alpha so it can be copied straight over one
                        // pixel in the buffer.
                        byte[] highlight = new byte[4];
                        highlight[0] = color.B;
                        highlight[1] = color.G;
                        highlight[2] = color.R;
                        highlight[3] = color.A;

                        byte[] transparent = new byte[4];

                        // This is computed afresh for each pixel that is neither white nor
                        // transparent.
                        byte[] shade = null;
                        // The offset moves forward by 4 bytes each time, whatever x and y are. The
                        // two loops therefore just visit every pixel once in buffer order, and the
                        // rule for each pixel does not depend on its position.
                        for (int x = 0; x < width; x++)
                        {
                            for (int y = 0; y < height; y++)
                            {
                                // A pixel with zero alpha is cleared to all-zero bytes whatever
                                // its colour.
                                if (pixels[offset + 3] != 0)
                                {
                                    byte blue = pixels[offset];
                                    byte green = pixels[offset + 1];
                                    byte red = pixels[offset + 2];
                                    // Pure white takes the highlight exactly, including the
                                    // highlight's own alpha.
                                    if (blue == 255 && green == 255 && red == 255)
                                    {
                                        // White replaced with highlight
                                        System.Array.Copy(highlight, 0, pixels, offset, 4);
                                    }
                                    else
                                    {
                                        // Everything else a percentage of highlight
                                        shade = new byte[4];
                                        // Each channel is scaled by the highlight channel. For
                                        // example, blue 128 with a highlight blue of 200 gives 128
                                        // / 255 × 200 ≈ 100.4, which truncates to 100.
                                        shade[0] = Percentage(blue, highlight[0]);
                                        shade[1] = Percentage(green, highlight[1]);
                                        shade[2] = Percentage(red, highlight[2]);
                                        // Alpha is forced to fully opaque, whatever alpha the
                                        // source pixel or the highlight had.
                                        shade[3] = 255;
                                        System.Array.Copy(shade, 0, pixels, offset, 4);
                                    }
                                }
                                else
                                {
                                    // Make transparent
                                    System.Array.Copy(transparent, 0, pixels, offset, 4);
                                }
                                offset += 4;
                            }
                        }

                        // Writes the whole recoloured buffer in one call, using the same stride it
                        // was copied with.
                        bmp.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);

                        bmps = bmp;
                    }
                }
            }
            return bmps;
        }

        /// <summary>
        /// Scales ratioOf255 as a fraction of 255 against oneHundredPercent. When oneHundredPercent
        /// is 255 the input comes back unchanged, with no floating-point step.
        /// </summary>
        private byte Percentage(byte ratioOf255, byte oneHundredPercent)
        {
            byte percentage;
            if (oneHundredPercent == 255)
            {
                percentage = ratioOf255;
            }
            else
            {
                // The cast truncates, so for example 1 / 255 × 254 ≈ 0.996 becomes 0.
                percentage = (byte)((ratioOf255 / 255.0) * (double)oneHundredPercent);
            }
            return percentage;
        }

        #region "Implementation"

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
