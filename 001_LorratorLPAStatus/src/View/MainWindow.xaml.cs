/*
 * Saves and restores the main window's placement through the user-scoped MainWindowPlacement
 * setting.
 */
using MahApps.Metro.Controls;
using Lorrator.LPAUI.Window;
using System;

using Lorrator.LPAStatus ;
using System.ComponentModel;
using System.Windows;

namespace Lorrator.LPAStatus.View
{
  public partial class MainWindow : MetroWindow
  {
    public MainWindow ()
    {
      InitializeComponent ();

      // The handler is attached to Application.Current.MainWindow, which WPF sets to the first
      // window created, so for the first MainWindow it is this instance.
      Application.Current.MainWindow.Closing += new CancelEventHandler ( MainWindowClosing );
    }

    protected override void OnSourceInitialized ( EventArgs e )
    {
      base.OnSourceInitialized ( e );

      // Placement is applied in OnSourceInitialized, once the native window exists but before it
      // is shown.
      WindowPlacement.SetPlacement ( this , Properties.Settings.Default.MainWindowPlacement );
    }

    private void MainWindowClosing ( object sender , CancelEventArgs e )
    {
      string placement = WindowPlacement.GetPlacement ( this );
      // An empty placement is not saved, so the previously stored value stays.
      if ( !string.IsNullOrEmpty ( placement ) )
      {
        Properties.Settings.Default.MainWindowPlacement = placement;
        Properties.Settings.Default.Save ();
      }
    }
  }
}
