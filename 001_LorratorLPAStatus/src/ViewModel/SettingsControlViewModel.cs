/*
 * Backs the collapsible Settings panel, which groups the language, theme, result-format and
 * device-setting selectors. The constructor loads the device and result-format choices from
 * UserRegistrySettings. ExecuteApply, run through ApplyCommand, copies every choice back, writes
 * the settings and then raises ApplyEvent. The hide-when-minimised choice is also stored as soon
 * as the device settings raise their event, without waiting for Apply.
 */
using Lorrator.LPAUI;
using Lorrator.LPAUI.ViewModels;
using Lorrator.LPAUI.Window;
using Lorrator.Library.ViewModel;
using System.Windows;
using System.Windows.Controls;
using Lorrator.StatusLibrary;
using static Lorrator.LPAUI.ViewModels.ThemeSelectionControlViewModel;
using ALRITRA.Library.MultiLingual;

namespace Lorrator.LPAStatus.ViewModel
{
  public class SettingsControlViewModel : CollapsibleViewModel
  {
    LanguageSelectionControlViewModel languageSelectionControlViewModel = new LanguageSelectionControlViewModel();
    ThemeSelectionControlViewModel themeSelectionControlViewModel = new ThemeSelectionControlViewModel();
    ResultFormatSelectionControlViewModel resultFormatSelectionControlViewModel = new ResultFormatSelectionControlViewModel();

    public SettingsControlViewModel()
    {
      LabelText(SettingsControlViewModel_Language.SettingsText.Text, true);

      // The panel content starts hidden, and the drop-down shows its description.
      ContentInitiallyVisible = false ;
      this.DropDownViewModel.DescriptionVisible = Visibility.Visible ;

      deviceSettingsControlViewModel = new DeviceSettingsControlViewModel();
      deviceSettingsControlViewModel.HideWhenMinimizedEvent += new DeviceSettingsControlViewModel.HideWhenMinimizedDelegate ( HideWhenMinimizedEvent );
      // The device choices are seeded from stored settings; the language and theme selectors are
      // not set here.
      deviceSettingsControlViewModel.DescriptionRequired = UserRegistrySettings.Description;
      deviceSettingsControlViewModel.ReasonRequired = UserRegistrySettings.Reason ;
      deviceSettingsControlViewModel.ExtendedRequired = UserRegistrySettings.Extended ;
      deviceSettingsControlViewModel.HideWhenMinimized = UserRegistrySettings.HideWhenMinimised;

      // The stored result-format enum is cast to its integer to select the entry.
      ResultFormatSelectionControlViewModel.SelectedResultFormat = (int)UserRegistrySettings.ResultFormat ;

      ApplyCommand = new GalaSoft.MvvmLight.Command.RelayCommand(ExecuteApply);
    }

    public delegate void ApplyDelegate();

    public event ApplyDelegate ApplyEvent ;

    public GalaSoft.MvvmLight.Command.RelayCommand ApplyCommand { get; set; }

    public string ApplyText { get { return SettingsControlViewModel_Language.ApplyText.Text; } }

    public LanguageSelectionControlViewModel LanguageSelectionControlViewModel { get { return languageSelectionControlViewModel; } }
    public ThemeSelectionControlViewModel ThemeSelectionControlViewModel { get { return themeSelectionControlViewModel; } }
    DeviceSettingsControlViewModel deviceSettingsControlViewModel ;
    public DeviceSettingsControlViewModel DeviceSettingsControlViewModel { get { return deviceSettingsControlViewModel; } }
    public ResultFormatSelectionControlViewModel ResultFormatSelectionControlViewModel { get { return resultFormatSelectionControlViewModel; } }

    private void HideWhenMinimizedEvent(bool hide)
    {
      // Updates the stored setting straight away instead of waiting for Apply.
      UserRegistrySettings.HideWhenMinimised = hide;
    }

    public void ExecuteApply()
    {
      // The language is stored as the selected entry's text, which startup compares with each
      // Language.Translation. The theme is stored as its selection number, which startup uses to
      // look up the theme name.
      UserRegistrySettings.Language = LanguageSelectionControlViewModel.AvailableLanguages[LanguageSelectionControlViewModel.SelectedLanguage];
      UserRegistrySettings.Theme = ThemeSelectionControlViewModel.SelectedTheme ;

      UserRegistrySettings.Description = deviceSettingsControlViewModel.DescriptionRequired ;
      UserRegistrySettings.ResultFormat = (Lorrator.LPParticles.ParticleInfo.Format)ResultFormatSelectionControlViewModel.SelectedResultFormat ;
      // The old Reason value is read before it is overwritten below. Turning Reason off resets the
      // status view's info-container minimum widths, but turning it on does not.
      if ( deviceSettingsControlViewModel.ReasonRequired != UserRegistrySettings.Reason )
      {
        if ( !deviceSettingsControlViewModel.ReasonRequired )
          ( ViewModelLocator.Instance as StatusViewModelLocator )?.StatusViewModel.ResetInfoContainerMinWidth () ;
      }
      UserRegistrySettings.Reason = deviceSettingsControlViewModel.ReasonRequired ;
      UserRegistrySettings.Extended = deviceSettingsControlViewModel.ExtendedRequired ;

      UserRegistrySettings.HideWhenMinimised = deviceSettingsControlViewModel.HideWhenMinimized ;

      // All values are written together after every assignment, and ApplyEvent fires only after
      // the write.
      UserRegistrySettings.WriteSettings ();

      ApplyEvent?.Invoke();
    }
  }

  [MLClass]
  public class SettingsControlViewModel_Language
  {
    /// <summary>
    /// Default English texts for the panel label and the Apply button; ApplyText reads Text on each
    /// get.
    /// </summary>
    internal static readonly MLString SettingsText = new MLString("Settings");
    internal static readonly MLString ApplyText = new MLString("Apply");

  }
}
