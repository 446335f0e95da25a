// Stand-in for MahApps.Metro's ThemeManager, Accent and AppTheme: only GetAccent, GetAppTheme and
// ChangeAppStyle, which put the chosen colours into the application resources.
using System;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    /// <summary>
    /// An accent colour, named as in System.Windows.Media.Colors.
    /// </summary>
    public class Accent
    {
        internal Accent(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }

    /// <summary>
    /// A base theme: window background and text colours.
    /// </summary>
    public class AppTheme
    {
        internal AppTheme(Color background, Color foreground)
        {
            Background = background;
            Foreground = foreground;
        }

        internal Color Background { get; }

        internal Color Foreground { get; }
    }

    public static class ThemeManager
    {
        internal const string BackgroundKey = "MahApps.Brushes.ThemeBackground";
        internal const string ForegroundKey = "MahApps.Brushes.ThemeForeground";
        internal const string AccentKey = "MahApps.Brushes.Accent";

        /// <summary>
        /// Null when the name is not a known colour.
        /// </summary>
        public static Accent GetAccent(string accentName)
        {
            try
            {
                return new Accent((Color)ColorConverter.ConvertFromString(accentName));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// BaseLight or BaseDark; null for any other name.
        /// </summary>
        public static AppTheme GetAppTheme(string appThemeName)
        {
            switch (appThemeName)
            {
                case "BaseLight":
                    return new AppTheme(Colors.White, Colors.Black);
                case "BaseDark":
                    return new AppTheme(Color.FromRgb(0x25, 0x25, 0x25), Colors.White);
                default:
                    return null;
            }
        }

        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            if (newAccent == null) throw new ArgumentNullException(nameof(newAccent));
            if (newTheme == null) throw new ArgumentNullException(nameof(newTheme));

            app.Resources[BackgroundKey] = new SolidColorBrush(newTheme.Background);
            app.Resources[ForegroundKey] = new SolidColorBrush(newTheme.Foreground);
            app.Resources[AccentKey] = new SolidColorBrush(newAccent.Color);
        }
    }
}
