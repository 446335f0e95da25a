/*
 * Starts and stops the status application. On startup it restores the saved theme, handles the
 * multilingual command-line switches and switches to the saved language. It then creates the data
 * model, installs the status view-model locator and starts the status, service-discovery and MQTT
 * background threads. On exit it raises the shutdown flag and stops those threads. It also acts as
 * the discovery thread's starting listener, handing that thread the status comms thread and the
 * status view model. An exception in the main startup stage skips the remaining steps and is shown
 * in a message box.
 */
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAStatus.DataModel;

using Lorrator.LPAStatus.StatusCommsProcessor;
using Lorrator.LPAStatus.ViewModel;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using ALRITRA.Library.MultiLingual;

using Lorrator.LPAStatus ;
using Lorrator.Library.MultiLingual ;
using Lorrator.Library.Registry ;
using Lorrator.Library.ViewModel ;
using Lorrator.LPAUI  ;
using Lorrator.LPAUI.ViewModels  ;

using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor;
using Lorrator.StatusLibrary;
using Lorrator.StatusLibrary.DataEntities ;
using System.Diagnostics;

namespace Lorrator.LPAStatus
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application , IDiscoveryStartingListener
  {
    StatusViewModelLocator viewModelLocator ;

    void ApplicationStartup ( object sender , StartupEventArgs e )
    {
      // Any exception while reading settings or applying the theme is swallowed, so startup
      // continues with the default look.
      try
      {
        ApplicationRegistry.Application = Assembly.GetEntryAssembly ().GetName ().Name ;

        UserRegistrySettings.ReadSettings ();

        if ( UserRegistrySettings.Theme != (int)ThemeViewModel.ThemeType.Default )
        {
          // The stored theme number selects the theme name from AssociatedThemes, and the accent
          // is always Blue.
          string themeName = ThemeSelectionControlViewModel_Language.AssociatedThemes[ UserRegistrySettings.Theme ] ;
          MahApps.Metro.ThemeManager.ChangeAppStyle ( App.Current ,
                                       MahApps.Metro.ThemeManager.GetAccent ( "Blue" ) ,
                                       MahApps.Metro.ThemeManager.GetAppTheme ( themeName ) ) ;
        }
      }
      catch
      {
      }

      try
      {
        // Arguments are parsed first because the language-file generation below depends on the
        // -mlp and -mli values.
        CommandLine.Process ( e.Args );
        if ( CommandLine.MultiLingualGenerationPath != null )
        {
          string iso = CommandLine.MultiLingualGenerationISOLanguage;
          // Without -mli the files are generated under the code xx.
          if ( string.IsNullOrEmpty ( iso ) )
            iso = "xx";

          MultiLingualController.Instance.GenerateLanguageFiles ( typeof ( App ) , iso , CommandLine.MultiLingualGenerationPath );
        }

        AvailableLanguages.Generate();

        // The saved language is compared with each Language.Translation, and the first match loads
        // its files from the Languages folder under the working directory. If nothing matches, the
        // current language is kept.
        if (!string.IsNullOrEmpty(UserRegistrySettings.Language))
        {
          foreach (Language language in AvailableLanguages.Languages)
          {
            if (language.Translation == UserRegistrySettings.Language)
            {
              MultiLingualController.Instance.ChangeLanguage(typeof(App), @".\" + @"Languages", language.Translation, language.ISO);
              break;
            }
          }
        }


        DataModelLocator.CreateInstance();

        // The locator is published before any thread starts, because DiscoveryStarting reads
        // ViewModelLocator.Instance when the discovery thread calls back.
        viewModelLocator = new StatusViewModelLocator();

        ViewModelLocator.Instance = viewModelLocator;

        DataModelLocator.ServiceStatusDataModel?.StatusCommsThread?.Start();

        if (DataModelLocator.ServiceDiscoveryDataModel != null)
        {
          // The listener is attached before Start so it is already set when the thread begins.
          DataModelLocator.ServiceDiscoveryDataModel.ServiceDiscoveryThread.DiscoveryStartingListener = this;
          DataModelLocator.ServiceDiscoveryDataModel.ServiceDiscoveryThread.Start();
        }

        DataModelLocator.MQTTStatusDataModel?.MQTTCommsThread.Start ();
      }
      catch (Exception ex)
      {
        MessageBox.Show ( ex.Message );
      }
    }

    void ApplicationExit ( object sender , ExitEventArgs e )
    {
      // The shared flag is raised before the threads are stopped, so code that reads
      // ShutdownHelper.ShuttingDown sees the shutdown while the stops are in progress.
      ShutdownHelper.ShuttingDown = true ;

      DataModelLocator.ServiceDiscoveryDataModel?.ServiceDiscoveryThread.Stop();
      DataModelLocator.ServiceStatusDataModel?.StatusCommsThread?.Stop() ;
      DataModelLocator.MQTTStatusDataModel?.MQTTCommsThread.Stop ();
    }

    /// <summary>
    /// Gives the discovery thread the status comms thread as its talker. If the current locator's
    /// StatusViewModel implements IConnectionListener, that view model is returned as the listener;
    /// otherwise the out value is null.
    /// </summary>
    public IStatusTalker DiscoveryStarting ( out IConnectionListener connectionListener )
    {
      StatusCommsThread st = DataModelLocator.ServiceStatusDataModel.StatusCommsThread ;
      connectionListener = null ;
      if ( ViewModelLocator.Instance is StatusViewModelLocator statusViewModelLocator )
      {
        if ( statusViewModelLocator.StatusViewModel is IConnectionListener conn )
          connectionListener = conn ;
      }

      return st ;
    }
  }
}
