/*
 * Presents one discovered device in the status list. It wraps a DeviceStatusControlViewModel that
 * holds the device's text and status, and adds a progress-bar state made of Percentage,
 * IsIndeterminate and ProgressForeground. Update(DeviceInformation) records the device type on its
 * first call, turns PercentageComplete into progress state and forwards the status to the inner
 * view model. Update(StatusCollection) forwards the collection and resets the progress. Each
 * property setter raises change notification only when the value differs.
 */
using Lorrator.LPAUI.Controls;
using Lorrator.LPAUI.ViewModels;
using Lorrator.StatusLibrary;
using Lorrator.StatusLibrary.DataEntities;
using System.Windows;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;
using System.Windows.Threading;
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAStatus.ViewModel
{
  public class DeviceViewModel : CollapsibleViewModel
  {
    private readonly Dispatcher dispatcher;

    private DeviceStatusControlViewModel deviceStatusControlViewModel = new DeviceStatusControlViewModel ( true ) ;

    int percentage = 0;

    string deviceType = null ;

    public DeviceStatusControlViewModel StatusViewModel { get { return deviceStatusControlViewModel; } }
    Brush DefaultColour = BrushHelper.Brush(BrushHelper.SolidType.Green);

    bool indeterminate = false ;

    string identifier = null;

    HardwareAlarm countAlarmType = new HardwareAlarm ( HardwareAlarm.HardwareType.DataLoggerCount , HardwareAlarm.AlarmType.Error );

    internal DeviceViewModel ( string hardwareAddress , string address )
    {
      // The field is set directly, so no notification fires during construction; the default
      // colour is green.
      progressForeground = DefaultColour;
      LabelText ( string.Empty , false );

      dispatcher = Dispatcher.CurrentDispatcher;

      DeviceInformation ( hardwareAddress , address );
    }

    public int Percentage
    {
      get { return percentage; }
      set
      {
        if ( percentage != value )
        {
          percentage = value;
          NotifyPropertyChanged ( "Percentage" );
        }
      }
    }

    public bool IsIndeterminate
    {
      get { return indeterminate; }
      set
      {
        if ( indeterminate != value )
        {
          indeterminate = value;
          NotifyPropertyChanged ( "IsIndeterminate" );
        }
      }
    }

    Brush progressForeground ;
    public Brush ProgressForeground
    {
      get { return progressForeground ; }
      set
      {
        if ( progressForeground != value )
        {
          progressForeground = value ;
          NotifyPropertyChanged ( "ProgressForeground" ) ;
        }
      }
    }

    internal void Identifier ( string id )
    {
      ID = id ;

      // ID keeps the raw id, while the displayed name comes from DeviceStatusTextInfo.Identifier.
      deviceStatusControlViewModel.DeviceName = DeviceStatusTextInfo.Identifier ( id );
    }

    public string ID
    {
      get { return identifier ; }
      set
      {
        if ( identifier != value )
        {
          identifier = value ;
          NotifyPropertyChanged ( "ID" );
        }
      }
    }

    public string HardwareAddress { get; private set; }
    public string Address { get; set; }

    internal void DeviceInformation ( string hardwareAddress , string address )
    {
      HardwareAddress = hardwareAddress ;
      Address = address;

      // Null parts become empty strings, so ("AA", null) gives "AA " with a trailing space.
      string di = $"{hardwareAddress??string.Empty} {address??string.Empty}" ;
      deviceStatusControlViewModel.DeviceInfo = di ;
    }

    internal bool Update(DeviceInformation status)
    {
      // The device type is taken from the first status only. Later statuses that carry another
      // type do not call SetDeviceType again.
      if ( deviceType == null )
      {
        deviceType = status.FullInfo.DeviceType ;
        deviceStatusControlViewModel.SetDeviceType ( status.FullInfo.Address , deviceType );
      }

      UpdatePercentage ( status );

      // The result of the inner view model's Update is passed through unchanged.
      return deviceStatusControlViewModel.Update ( status ) ;
    }

    internal void Update ( StatusCollection statusCollection )
    {
      deviceStatusControlViewModel.Update ( statusCollection );

      // A non-zero TestInterval shows an indeterminate bar at 0, while zero shows an empty
      // determinate bar.
      Percentage = 0 ;
      if ( statusCollection.TestInterval == 0 )
        IsIndeterminate = false ;
      else
        IsIndeterminate = true ;
    }

    /// <summary>
    /// Maps PercentageComplete to the bar. NaN gives an indeterminate blue bar at 0, and a value
    /// that casts to int.MinValue gives an indeterminate blue bar at 100. Other negatives show
    /// amber at their magnitude, so -30.0 gives 30. Non-negative values show the default colour and
    /// are truncated, so 42.7 gives 42.
    /// </summary>
    internal void UpdatePercentage ( DeviceInformation status )
    {
      if ( double.IsNaN ( status.FullInfo.PercentageComplete ) )
      {
        Percentage = 0 ;
        IsIndeterminate = true ;
        // BrushHelper returns a new brush on each call and ProgressForeground compares by
        // reference, so this assignment raises ProgressForeground every time.
        ProgressForeground = BrushHelper.Brush ( BrushHelper.SolidType.Blue ) ;
        return ;
      }

      int perc = (int)status.FullInfo.PercentageComplete;
      if (perc < 0)
      {
        if ( perc == int.MinValue )
        {
          Percentage = 100;
          IsIndeterminate = true;
          ProgressForeground = BrushHelper.Brush(BrushHelper.SolidType.Blue);
          return;
        }

        IsIndeterminate = false;
        ProgressForeground = BrushHelper.Brush ( BrushHelper.SolidType.Amber ) ;
        Percentage = -perc ;
      }
      else
      {
        IsIndeterminate = false;
        ProgressForeground = DefaultColour ;
        Percentage = perc;
      }
    }

    internal void UpdateDeviceInfoContainerMinWidth(DeviceStatusTextInfo.ContainerType container, double minWidth )
    {
      deviceStatusControlViewModel.InfoContainerMinWidth ( container , minWidth ) ;
    }

    internal void ChangeResultFormat()
    {
      deviceStatusControlViewModel.ChangeResultFormat();
    }
  }

  [MLClass]
  public class DeviceViewModel_Language
  {
  }
}
