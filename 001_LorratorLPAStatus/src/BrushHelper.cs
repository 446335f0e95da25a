/*
 * Maps the four status colours to SolidColorBrush objects. Each call builds a new brush, and a
 * value outside the enum gives null.
 */
using System.Windows.Media;

using Colors = System.Windows.Media.Colors;

namespace Lorrator.LPAStatus
{
  public class BrushHelper
  {
    public enum SolidType
    {
      Red,
      Amber,
      Green,
      Blue,
    };

    static public SolidColorBrush Brush ( SolidType type )
    {
      switch ( type )
      {
        case SolidType.Red:
          return new SolidColorBrush ( Color.FromRgb ( 0xff, 0, 0 ) );

        case SolidType.Blue:
          return new SolidColorBrush ( Color.FromRgb ( 0, 0, 0xff ) );

        case SolidType.Green:
          return new SolidColorBrush ( Color.FromRgb ( 0, 128, 0 ) );

        case SolidType.Amber:
          return new SolidColorBrush ( Color.FromRgb ( 0xff, 0xff, 1 ) );
      }

      return null;
    }
  }
}
