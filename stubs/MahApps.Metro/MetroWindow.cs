// Stand-in for MahApps.Metro's MetroWindow: a plain WPF window that takes its colours from the
// theme ThemeManager.ChangeAppStyle put into the application resources.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, ThemeManager.BackgroundKey);
            SetResourceReference(ForegroundProperty, ThemeManager.ForegroundKey);
        }
    }
}
