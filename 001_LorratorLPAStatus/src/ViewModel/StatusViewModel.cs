/*
 * Backs a WPF status window and tray icon. It turns reports about the server connection, the
 * message server, the message client and individual devices into bindable properties, coloured
 * lights and a device list. Reports can arrive on any thread through the IConnectionListener
 * methods and the internal Add/Remove/Update methods. Each entry point first checks the shutdown
 * flag, then either queues its Process counterpart on the dispatcher captured at construction or
 * runs it inline when already on that thread. The Process methods update the shared status models
 * reached through DataModelLocator, refresh the derived properties, and many finish with
 * UpdateOverAllLED so the overall light follows the latest state. Device rows are matched by
 * hardware address, reported ID or network address, and column widths reported by device controls
 * are widened for every row through DeviceStatusTextInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;

using Lorrator.Library.MultiLingual;
using Lorrator.LPAUI;
using Lorrator.LPAUI.Controls;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.Library.Helpers;
using Lorrator.LPAStatus.DataModel;
using static Lorrator.LPParticles.ParticleInfo;

namespace Lorrator.LPAStatus.ViewModel
{
	/// <summary>
	/// Describes the view model for StatusView
	/// </summary>
	public class StatusViewModel : INotifyPropertyChanged, IConnectionListener, IDeviceStatusControlListener
	{
		/// <summary>
		/// Raised by NotifyPropertyChanged. The setters below raise it only when the stored value
		/// actually changes, so bindings see no redundant updates.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		// Dynamic properties
		private bool? allDevicesValid;
		/// <summary>
		/// Null means not configured. The property documentation maps null to a hidden light, true
		/// to connected and false to disconnected.
		/// </summary>
		private bool? messageServerValid;
		/// <summary>
		/// Follows the same three-state rule as messageServerValid, but is driven by the message
		/// client status model instead.
		/// </summary>
		private bool? messageClientValid;
		/// <summary>
		/// Starts Hidden until the first message service report. After that,
		/// UpdateMessageServerVisibility only ever sets Collapsed or Visible.
		/// </summary>
		private Visibility messageServerVisibility = Visibility.Hidden;
		/// <summary>
		/// Starts Hidden until the first message client report. After that,
		/// UpdateMessageClientVisibility only ever sets Collapsed or Visible.
		/// </summary>
		private Visibility messageClientVisibility = Visibility.Hidden;
		/// <summary>
		/// Stays null until a service name is discovered. While it is null, the ServerName getter
		/// substitutes the localized unknown-server text.
		/// </summary>
		private string serverName;
		/// <summary>
		/// Rows shown in the status view. They are added, removed and cleared by the Process
		/// methods, which run on the dispatcher thread whenever a dispatcher exists.
		/// </summary>
		private ObservableCollection<DeviceViewModel> devices = new ObservableCollection<DeviceViewModel>();

		// Used to keep track of what devices exist on each hardware address
		// Key is hardware address
		// List is list of ID's assigned to it
		private Dictionary<string, List<string>> hardwareDevices = new Dictionary<string, List<string>>();

        /// <summary>
        /// Created with the view model. The constructor subscribes to its ApplyEvent and fills its
        /// language list.
        /// </summary>
        private SettingsControlViewModel settingsControlViewModel = new SettingsControlViewModel();

		// To is dispatch requests back to gui thread
		private readonly Dispatcher dispatcher;

		/// <summary>
		/// Taken only by ProcessAddDevice, around its find-then-add pass. The remove and update
		/// paths do not take it.
		/// </summary>
		private object addLock = new object();

		/// <summary>
		/// Stays null until UpdateServerColour first runs with a status model present. The
		/// ServerColour setter relies on that null to accept the first brush.
		/// </summary>
		private Brush serverColour;
		
        /// <summary>
        /// Backs MainWindowState. Changing it to Minimized can trigger hiding the window.
        /// </summary>
        private WindowState mainWindowState;
        /// <summary>
        /// Backs MainVisibility, which the tray-icon and minimise logic toggle between Visible and
        /// Hidden.
        /// </summary>
        private Visibility mainVisibility;

        /// <summary>
        /// The result format last pushed to the device rows. AppliedOccurred compares the registry
        /// value against it, so rows reformat only when the format really changed.
        /// </summary>
        private Format currentFormat;

        /// <summary>Creates the view model</summary>
        public StatusViewModel()
        {
            // Captures the format at startup, so the first Apply counts as a change only if the
            // user picked a different format.
            currentFormat = UserRegistrySettings.ResultFormat;
            // Registers this instance through a static property of DeviceStatusControl, so control
            // width changes arrive at OnSizeChanged.
            DeviceStatusControl.DeviceStatusControlListener = this;

            // The dispatcher of the constructing thread becomes the target for every marshalled
            // call. The thread checks below compare the calling thread against dispatcher.Thread.
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // Bound to the tray icon's left click. It can only restore a window that was hidden by
            // the minimise rule.
            LeftClickTrayIconCommand = new RelayCommand(ExecuteLeftClickTrayIcon);

            MainWindowState = WindowState.Normal;

            // Gives ServerColour its first value when the service status model already exists.
            // Otherwise the brush stays null.
            UpdateServerColour();

            // The translated names are collected in the same order as
            // AvailableLanguages.Languages, so list positions line up between the two.
            List<Language> languages = AvailableLanguages.Languages;
            List<string> languageTranslations = new List<string>();

            foreach (Language language in languages)
            {
                languageTranslations.Add(language.Translation);
            }

            // Every Apply in the settings panel reapplies the user's display preferences to each
            // listed device.
            SettingsControlViewModel.ApplyEvent += AppliedOccurred;
            SettingsControlViewModel.LanguageSelectionControlViewModel.SetLanguages(languageTranslations);
        }

        /// <summary>
        /// Gets the RelayCommand when the left tray icon is clicked
        /// </summary>
		public RelayCommand LeftClickTrayIconCommand
		{
			get; 
			// Private setter, so the command is assigned once, here in the constructor.
			private set;
		}

        public WindowState MainWindowState
        {
            get
            {
                return mainWindowState;
            }
            set
            {
                // An equality guard, so setting the same state twice neither notifies nor
                // schedules a second hide.
                if (mainWindowState != value)
                {
                    mainWindowState = value;

                    NotifyPropertyChanged();

                    // Hides the window only when the user chose hide-when-minimised and the new
                    // state is Minimized. The dispatcher null check guards the queued call.
                    if (UserRegistrySettings.HideWhenMinimised && value == WindowState.Minimized && dispatcher != null)
                    {
                        // Queued with BeginInvoke rather than called directly, so the window is
                        // hidden after the current state-change notification has been processed.
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidArgDelegate(MakeWindowHidden));
                    }
                }
            }
        }

        public Visibility MainVisibility
        {
            get
            {
                return mainVisibility;
            }
            set
            {
                if (mainVisibility != value)
                {
                    mainVisibility = value;

                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read fresh from the multilingual controller on every get, and no change notification is
        /// raised. A binding picks up a language direction change only when it re-reads the
        /// property.
        /// </summary>
        public FlowDirection LeftToRight
        {
            get
            {
                // When the controller reports that the language is not left-to-right, the layout
                // flips to RightToLeft. Otherwise it stays LeftToRight.
                if (!ALRITRA.Library.MultiLingual.MultiLingualController.Instance.LeftToRight)
                {
                    return FlowDirection.RightToLeft;
                }

                return FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// Gets or sets the collection of devices
        /// </summary>
        public ObservableCollection<DeviceViewModel> Devices
		{
            get { return devices; }
			set
			{
				// Compares by reference, so assigning the same collection instance raises nothing.
				if (value != devices)
				{
					devices = value;
					this.NotifyPropertyChanged();
				}
			}
		}

        public Brush ServerColour
        {
            get { return serverColour; }
            set
            {
                // Brushes are compared by their string form, so two separate brushes of the same
                // colour count as equal. For example, setting red while red is shown raises no
                // notification. While serverColour is null, any value is stored.
                if (serverColour == null || serverColour.ToString() != value.ToString())
                {
                    serverColour = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

		public Visibility MessageServerVisibility
		{
			get
			{
				return messageServerVisibility;
			}
			set
			{
				if (messageServerVisibility != value)
				{
					messageServerVisibility = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		public Visibility MessageClientVisibility
		{
			get
			{
				return messageClientVisibility;
			}
			set
			{
				if (messageClientVisibility != value)
				{
					messageClientVisibility = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the validity of all the devices (used by the green light)
		/// </summary>
		/// <remarks>
		/// True - All green
		/// False - at least 1 red
		/// Blank - Unknown (transparent to take on colour of window behind)
		/// </remarks>
		public bool? AllValid 
		{
			get
			{
				return allDevicesValid;
			}
			set
			{
				// Nullable comparison: moving between null, true and false each counts as a change
				// and notifies.
				if (allDevicesValid != value)
				{
					allDevicesValid = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the messaging server validity (used by the IO light)
		/// </summary>
		/// <remarks>
		/// True - Connected
		/// False - Disconnected
		/// Blank - Not visible
		/// </remarks>
		public bool? MessageServerValid
		{
			get
			{
				return messageServerValid;
			}
			set
			{
				if (messageServerValid != value)
				{
					messageServerValid = value;
					this.NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the messaging client validity (used by the MQTT light)
		/// </summary>
		/// <remarks>
		/// True - Connected
		/// False - Disconnected
		/// Blank - Not visible
		/// </remarks>
		public bool? MessageClientValid
		{
			get
			{
				return messageClientValid;
			}
			set
			{
				if (messageClientValid != value)
				{
					messageClientValid = value;
					this.NotifyPropertyChanged();
				}
			}
		}

        /// <summary>
        /// Gets or sets the name of the server
        /// </summary>
        public string ServerName
        {
            get
            {
                // The fallback is computed on every read, so it follows the current language until
                // a real name arrives.
                return (serverName ?? StatusViewModel_Language.UnknownServerName.Text);
            }
            set
            {
                if (serverName != value)
                {
                    serverName = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the server label text
        /// </summary>
        public string ServerLabelText
        {
            get
            {
                // Appends a colon and a space, so the view can place the server name directly
                // after this label.
                return (StatusViewModel_Language.ServerLabelText.Text + ": ");
            }
        }

        /// <summary>
        /// Gets the message server label text
        /// </summary>
        public string MessageServerLabelText
        {
            get
            {
                return (StatusViewModel_Language.MessageServerLabelText.Text);
            }
        }

        /// <summary>
        /// Gets the message client label text
        /// </summary>
        public string MessageClientLabelText
        {
            get
            {
                return (StatusViewModel_Language.MessageClientLabelText.Text);
            }
        }

        /// <summary>
        /// Gets the settings control view model
        /// </summary>
        public SettingsControlViewModel SettingsControlViewModel
        {
            get { return settingsControlViewModel; }
        }
        
        /// <summary>
        /// Acts only when hide-when-minimised is on, because that is the only rule that hides the
        /// window in this class.
        /// </summary>
        private void ExecuteLeftClickTrayIcon()
        {
            
            if (UserRegistrySettings.HideWhenMinimised && dispatcher != null)
            {
                // Queued rather than run inline, so the restore happens after the click handling
                // has finished.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidArgDelegate(MakeWindowVisible));
            }
        }

        /// <summary>
        /// Shows the window first and queues the state change separately. The Normal state is
        /// applied to a window that is already visible.
        /// </summary>
        private void MakeWindowVisible()
        {
            MainVisibility = Visibility.Visible;
            
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidArgDelegate(MakeWindowNormal));
            }
        }

        private void MakeWindowNormal()
        {
            // Setting Normal goes through the MainWindowState setter, which notifies. It cannot
            // trigger the hide rule, because that rule only fires for Minimized.
            MainWindowState = WindowState.Normal;
        }

        private void MakeWindowHidden()
        {
            MainVisibility = Visibility.Hidden;
        }

		void AppliedOccurred()
		{
            // With no rows there is nothing to update, and currentFormat is left as it was. A
            // format chosen while the list is empty is therefore still detected as a change on a
            // later Apply.
            if (devices.Count > 0)
            {
                Format newFormat = UserRegistrySettings.ResultFormat;

                bool formatChanged = false;

                // Example: currentFormat A and the registry now holds B, so every row gets
                // ChangeResultFormat. Applying again with B yields false, and only the drop-down
                // and visibility settings are refreshed.
                if (currentFormat != newFormat)
                {
                    currentFormat = newFormat;
                    formatChanged = true;
                }

                foreach (DeviceViewModel viewModel in devices)
                {
                    SetUserPreferences(viewModel, formatChanged);
                }
            }
		}

        /// <summary>
        /// New rows use the default of true, so their format is always applied once.
        /// AppliedOccurred passes false when the format is unchanged, to skip reformatting.
        /// </summary>
        private void SetUserPreferences(DeviceViewModel vm, bool changeResultformat = true)
        {
            // The drop-down is enabled from the Extended setting, while the Description and Reason
            // settings collapse their text rather than hide it, so no space is left for them.
            vm.DropDownEnabled(UserRegistrySettings.Extended);
            vm.StatusViewModel.DescriptionVisibility = (UserRegistrySettings.Description
                ? Visibility.Visible
                : Visibility.Collapsed);
            vm.StatusViewModel.ReasonVisibility = (UserRegistrySettings.Reason 
                ? Visibility.Visible
                : Visibility.Collapsed);

            if (changeResultformat)
            {
                vm.ChangeResultFormat();
            }
        }

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so setters pass no argument and
		/// renaming a property keeps its notification correct.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Does nothing when the service status model is missing. Any state other than Discovered
		/// or Connected, including unlisted ones, shows red.
		/// </summary>
		private void UpdateServerColour()
		{
			if (DataModelLocator.ServiceStatusDataModel != null)
			{
                switch (DataModelLocator.ServiceStatusDataModel.Connection)
				{
                    // Disconnected is red. Discovered is blue, meaning a service was found but not
                    // yet joined. Connected is green.
                    case ServiceStatusDataModel.ConnectionState.Disconnected:
						{
							ServerColour = BrushHelper.Brush(BrushHelper.SolidType.Red);
						} break;
                    case ServiceStatusDataModel.ConnectionState.Discovered:
						{
							ServerColour = BrushHelper.Brush(BrushHelper.SolidType.Blue);
						} break;
                    case ServiceStatusDataModel.ConnectionState.Connected:
						{
							ServerColour = BrushHelper.Brush(BrushHelper.SolidType.Green);
						} break;
					default:
						{
							ServerColour = BrushHelper.Brush(BrushHelper.SolidType.Red);
						} break;
				}
			}
		}

		/// <summary>
		/// Translates the message service state into the three-valued MessageServerValid:
		/// NotConfigured gives null, Connected gives true, and Disconnected or any unlisted state
		/// gives false.
		/// </summary>
		private void UpdateMessageServerStatus()
		{
			if (DataModelLocator.ServiceStatusDataModel != null)
			{
				switch (DataModelLocator.MessageServiceStatusDataModel.MessageConnection)
				{
					case MessageServiceStatus.MessageConnectionState.NotConfigured:
						{
							MessageServerValid = null;
						} break;
					case MessageServiceStatus.MessageConnectionState.Disconnected:
						{
							MessageServerValid = false;
						} break;
					case MessageServiceStatus.MessageConnectionState.Connected:
						{
							MessageServerValid = true;
						} break;
					default:
						{
							MessageServerValid = false;
						} break;
				}
			}
		}

		/// <summary>
		/// Same translation as the server version, for MessageClientValid. It is skipped when the
		/// client status model is missing.
		/// </summary>
		private void UpdateMessageClientStatus()
		{
			if (DataModelLocator.MessageClientStatusDataModel != null)
			{
				switch (DataModelLocator.MessageClientStatusDataModel.MessageConnection)
				{
                    case MessageClientStatus.MessageConnectionState.NotConfigured:
						{
							MessageClientValid = null;
						} break;
                    case MessageClientStatus.MessageConnectionState.Disconnected:
						{
							MessageClientValid = false;
						} break;
                    case MessageClientStatus.MessageConnectionState.Connected:
						{
							MessageClientValid = true;
						} break;
					default:
						{
							MessageClientValid = false;
						} break;
				}
			}
		}

		private void UpdateMessageServerVisibility()
		{
			if (DataModelLocator.MessageServiceStatusDataModel != null)
			{
				// NotConfigured collapses the message server light, so it takes no space. Every
				// other state shows it.
				if (DataModelLocator.MessageServiceStatusDataModel.MessageConnection == MessageServiceStatus.MessageConnectionState.NotConfigured)
				{
					MessageServerVisibility = Visibility.Collapsed;
				}
				else
				{
					MessageServerVisibility = Visibility.Visible;
				}
			}
		}

		private void UpdateMessageClientVisibility()
		{
			if (DataModelLocator.MessageClientStatusDataModel != null)
			{
                // Mirrors the server rule for the client light: NotConfigured collapses it and
                // every other state shows it.
                if (DataModelLocator.MessageClientStatusDataModel.MessageConnection == MessageClientStatus.MessageConnectionState.NotConfigured)
				{
					MessageClientVisibility = Visibility.Collapsed;
				}
				else
				{
					MessageClientVisibility = Visibility.Visible;
				}
			}
		}

		#region IConnectionListener interface

		/// <summary>
		/// May be called from a discovery thread. The shutdown flag is checked only here, when the
		/// call is made, not again when the queued work runs.
		/// </summary>
		void IConnectionListener.DiscoveredServiceName(string name)
		{
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

			// This is the marshalling pattern every entry point uses. Off the dispatcher thread,
			// the work is queued and this call returns at once. On that thread, or with no
			// dispatcher, it runs inline.
			if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
			    dispatcher.BeginInvoke(DispatcherPriority.Normal, new StringArgDelegate(ProcessDiscoveredServerName), name);
			}
			else
			{
                ProcessDiscoveredServerName(name);
            }
		}

        /// <summary>
        /// Records the name, moves the service model to Discovered, and recolours to blue. The
        /// overall light is not recalculated here.
        /// </summary>
        private void ProcessDiscoveredServerName(string name)
        {
            ServerName = name;
            DataModelLocator.ServiceStatusDataModel.Discovered();
            UpdateServerColour();
        }

		/// <summary>
		/// Entry point for server connection state changes. It is marshalled to the dispatcher
		/// thread like the others.
		/// </summary>
		void IConnectionListener.ConnectedToService(ServerConnectionState state)
		{
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

			if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
			    dispatcher.BeginInvoke(DispatcherPriority.Normal, new ServerConnectionStateArgDelegete(ProcessConnectedToService), state);
			}
			else
			{
                ProcessConnectedToService(state);
            }
		}

        /// <summary>
        /// Each connection state maps onto the service status model. The colour and the overall
        /// light are then refreshed, whichever branch ran.
        /// </summary>
        private void ProcessConnectedToService(ServerConnectionState state)
        {
            switch (state)
            {
                case ServerConnectionState.Connected:
                case ServerConnectionState.ConnectedToMQTT:
                    {
                        // Clear the list of ip/ID
                        while (devices.Count > 0)
                        {
                            // Rows are removed one at a time, so the view receives one Remove
                            // notification per row rather than a single Reset.
                            devices.RemoveAt(0);
                        }

                        // Dropping the dictionary makes every lookup key unseen again, so devices
                        // reporting on the new connection get fresh rows.
                        this.hardwareDevices = new Dictionary<string, List<string>>();

                        DataModelLocator.ServiceStatusDataModel.Connected();
                    }
                    break;
                case ServerConnectionState.Discovered:
                    {
                        // discovered a service, but not connected yet
                        DataModelLocator.ServiceStatusDataModel.Discovered();
                    }
                    break;
                // Starting and ServerOK count as connected, but unlike Connected they keep the
                // existing rows and lookup keys.
                case ServerConnectionState.Starting:
                case ServerConnectionState.ServerOK:
                    {
                        // The MQTT publisher is running and sending results
                        DataModelLocator.ServiceStatusDataModel.Connected();
                    }
                    break;
                default:
                    {
                        // Any other state, including unlisted ones, counts as disconnected.
                        DataModelLocator.ServiceStatusDataModel.Disconnected();

                        // Service disconnected so we are no longer connected to the message server either
                        ProcessConnectedToMessageService(null);
                    }
                    break;
            }

            UpdateServerColour();

            UpdateOverAllLED();
        }

        /// <summary>
        /// A plain bool can only become true or false below, so the NotConfigured branch of
        /// ProcessConnectedToMessageService is reached only from the disconnect path above.
        /// </summary>
        void IConnectionListener.ConnectedToMessageService(bool connected)
		{
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

			bool? connection = null;

			if (connected == false)
			{
				connection = false;
			}
			else if (connected == true)
			{
				connection = true;
            }
			
			if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new NullableBoolArgDelegate(ProcessConnectedToMessageService), connection);
			}
			else
			{
                ProcessConnectedToMessageService(connection);
            }
		}

        /// <summary>
        /// Null resets both the message server and the message client to NotConfigured. True or
        /// false sets only the message server state.
        /// </summary>
        private void ProcessConnectedToMessageService(bool? connected)
        {
            if (connected == null)
            {
                DataModelLocator.MessageServiceStatusDataModel.MessageService(MessageServiceStatus.MessageConnectionState.NotConfigured);
                DataModelLocator.MessageClientStatusDataModel.MessageClient(MessageClientStatus.MessageConnectionState.NotConfigured);
            }
            else if (connected == true)
            {
                DataModelLocator.MessageServiceStatusDataModel.MessageService(MessageServiceStatus.MessageConnectionState.Connected);
            }
            else
            {
                DataModelLocator.MessageServiceStatusDataModel.MessageService(MessageServiceStatus.MessageConnectionState.Disconnected);
            }

            // Both visibilities are refreshed, but only MessageServerValid is recomputed here.
            // MessageClientValid changes through ProcessMessageClientStatus.
            UpdateMessageServerVisibility();

            UpdateMessageClientVisibility();

            UpdateMessageServerStatus();

            UpdateOverAllLED();
        }

		#endregion

		#region For receiving status updates

		/// <summary>
		/// Entry point for a newly reported device. Reports already matched to a row are ignored by
		/// ProcessAddDevice.
		/// </summary>
		internal void AddDevice(DeviceInformation status)
		{
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

			if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new DeviceInformationArgDelegate(ProcessAddDevice), status);
			}
			else
			{
                ProcessAddDevice(status);
            }
		}

        private void ProcessAddDevice(DeviceInformation status)
        {
            lock (addLock)
            {
                try
                {
                    string textID;
                    bool usedAddress;

                    // When Find matches an existing row, nothing further happens here. Status
                    // changes for known rows come through UpdateDevice.
                    DeviceViewModel deviceViewModel = this.Find(status, out textID, out usedAddress);

                    if (deviceViewModel == null)
                    {
                        // Remove devices that have this IP address
                        List<string> assignedIDs;

                        string lookup;

                        // Devices that can change their network address are tracked by hardware
                        // address when they report one. Otherwise, and for every fixed-address
                        // type, the network address is the key.
                        if (DeviceTypeHelper.CanChangeIPAddress(status.FullInfo.DeviceType))
                        {
                            lookup = (String.IsNullOrEmpty(status.FullInfo.HardwareAddress) ? status.FullInfo.Address : status.FullInfo.HardwareAddress);
                        }
                        else
                        {
                            lookup = status.FullInfo.Address;
                        }

                        // Can we find this device again?
                        if (!hardwareDevices.TryGetValue(lookup, out assignedIDs))
                        {
                            // Didn't find it
                            this.hardwareDevices.Add(lookup, new List<string>());

                            deviceViewModel = new DeviceViewModel(status.FullInfo.HardwareAddress, status.FullInfo.Address);
                        }
                        else
                        {
                            // Found it, add a new device if this device isn't already on the list (10900 doesn't show up with all the tests, only shows up with ID)
                            if (!usedAddress && !assignedIDs.Contains(status.FullInfo.ID))
                            {
                                deviceViewModel = new DeviceViewModel(status.FullInfo.HardwareAddress, status.FullInfo.Address);
                            }
                        }

                        // Did we need to add a new device to our list
                        if (deviceViewModel != null)
                        {
                            // The row is named with the same key Find searched on: the reported
                            // ID, or the network address when no ID was given.
                            deviceViewModel.Identifier(textID);

                            // Applies the current display preferences before the row is added,
                            // with reformatting forced on.
                            this.SetUserPreferences(deviceViewModel);

                            devices.Add(deviceViewModel);

                            // The first status is applied after the row is in the list. The
                            // overall light is recalculated only when Update reports a change.
                            if (deviceViewModel.Update(status))
                            {
                                UpdateOverAllLED();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Consume the exception gracefully
                }
            }	
        }

        /// <summary>
        /// Matches an incoming report to a listed device. The key is the reported ID, or the
        /// network address while the ID is null. text returns that key and usedAddress says which
        /// one was used. For types that can change address, a match on a reported hardware address
        /// wins, and the entry's stored address is then overwritten with the reported one. Removals
        /// and updates therefore refresh the address too.
        /// </summary>
        private DeviceViewModel Find(DeviceInformation status, out string text, out bool usedAddress)
        {
            // If the device has reported it's ID, then we use that
            // but some devices respond before setting their ID, so we use the address
            string use;

            if (status.FullInfo.ID != null)
            {
                use = status.FullInfo.ID;
                usedAddress = false;
            }
            else
            {
                use = status.FullInfo.Address;
                usedAddress = true;
            }

            DeviceViewModel deviceViewModel = null;

            // Example: a row has hardware address H and network address A, and a report arrives
            // from H at B. The hardware match wins, the row's address becomes B, and the row is
            // returned whatever ID the report carries.
            if (DeviceTypeHelper.CanChangeIPAddress(status.FullInfo.DeviceType) && !String.IsNullOrEmpty(status.FullInfo.HardwareAddress))
            {
                // Find the device based on Hardware address first
                deviceViewModel = devices.FirstOrDefault(x => x.HardwareAddress == status.FullInfo.HardwareAddress);
                
                if (deviceViewModel != null)
                {
                    if (deviceViewModel.Address != status.FullInfo.Address)
                    {
                        deviceViewModel.DeviceInformation(deviceViewModel.HardwareAddress, status.FullInfo.Address);
                    }
                }
            }

            if (deviceViewModel == null)
            {
                // Rows are compared by ID against the key. Rows added before their ID was known
                // were named with their network address, so an address-keyed report finds them
                // here.
                deviceViewModel = devices.FirstOrDefault(x => x.ID == use);
            }

            text = use;

            return deviceViewModel;
        }

        /// <summary>
        /// Entry point for a departed device. A report that matches no row is ignored.
        /// </summary>
        internal void RemoveDevice(DeviceInformation status)
		{
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

			if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new DeviceInformationArgDelegate(ProcessRemoveDevice), status);
			}
			else
			{
                ProcessRemoveDevice(status);
            }
		}

        private void ProcessRemoveDevice(DeviceInformation status)
        {
            string textID;
            bool usedAddress;

            var device = this.Find(status, out textID, out usedAddress);

            if (device != null)
            {
                // Only the row is removed. Its key stays in hardwareDevices, so a later add under
                // that key takes the seen-key branch of ProcessAddDevice.
                devices.Remove(device);

                UpdateOverAllLED();
            }
        }

		/// <summary>
		/// Entry point for status changes of an already listed device. Reports that match no row do
		/// not create one.
		/// </summary>
		internal void UpdateDevice(DeviceInformation status)
		{
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

			if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new DeviceInformationArgDelegate(ProcessUpdateDevice), status);
			}
			else
			{
                ProcessUpdateDevice(status);
            }
		}

        private void ProcessUpdateDevice(DeviceInformation status)
        {
            string textID;
            bool usedAddress;

            var device = this.Find(status, out textID, out usedAddress);

            if (device != null)
            {
                // The overall light is recalculated only when the row's Update returns true.
                if (device.Update(status))
                {
                    UpdateOverAllLED();
                }
            }
        }

		/// <summary>
		/// Entry point for a device that has now reported its ID. It renames the matching row so
		/// that later reports keyed by ID find it.
		/// </summary>
		internal void DevicesIDReceived(DeviceInformation status)
		{
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

			if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
			{
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new DeviceInformationArgDelegate(this.ProcessDevicesIDReceived), status);
			}
			else
			{
				ProcessDevicesIDReceived(status);
			}
		}

		private void ProcessDevicesIDReceived(DeviceInformation status)
		{
            // A report without an ID carries nothing to rename to, so it is ignored.
            if (status.FullInfo.ID != null)
            {
                // If the device has reported it's ID, then we use that
                // but some devices respond before setting their ID, so we use the address

                DeviceViewModel deviceViewModel = null;

                if (DeviceTypeHelper.CanChangeIPAddress(status.FullInfo.DeviceType) && !String.IsNullOrEmpty(status.FullInfo.HardwareAddress))
                {
                    // Find the device based on Hardware address first
                    deviceViewModel = devices.FirstOrDefault(x => x.HardwareAddress == status.FullInfo.HardwareAddress);
                }

                if (deviceViewModel == null)
                {
                    // Looks for the row named with the network address. That is how
                    // ProcessAddDevice names rows whose first report had no ID.
                    deviceViewModel = devices.FirstOrDefault(x => x.ID == status.FullInfo.Address);
                }

                // Renames the row only when the ID differs, so a repeated ID report is a no-op.
                if (deviceViewModel != null && status.FullInfo.ID != deviceViewModel.ID)
                {
                    deviceViewModel.Identifier(status.FullInfo.ID);
                }
            }
		}

        /// <summary>
        /// Overload for result collections. It matches rows only by ID and leaves the overall light
        /// unchanged.
        /// </summary>
        internal void UpdateDevice(StatusCollection statusCollection)
        {
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

            if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new StatusCollectionArgDelegate(ProcessUpdateResults), statusCollection);
            }
            else
            {
                ProcessUpdateResults(statusCollection);
            }
        }

        private void ProcessUpdateResults(StatusCollection statusCollection)
        {
            // The collection's Identifier must equal a row's ID. Rows still named by network
            // address are not matched until their ID is received.
            var device = devices.FirstOrDefault(x => x.ID == statusCollection.Identifier);

            if (device != null)
            {
                device.Update(statusCollection);
            }
        }

        /// <summary>
        /// Entry point for a message server state report. It follows the same shutdown check and
        /// marshalling as the other entry points.
        /// </summary>
        internal void UpdateMessageServiceStatus(MessageServiceStatus messageServiceStatus)
        {
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

            if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new MessageServiceStatusArgDelegate(ProcessMessageServiceStatus), messageServiceStatus);
            }
            else
            {
                ProcessMessageServiceStatus(messageServiceStatus);
            }
        }

        /// <summary>
        /// The model is updated first, because the status and visibility refresh methods read it
        /// back from DataModelLocator.
        /// </summary>
        private void ProcessMessageServiceStatus(MessageServiceStatus messageServiceStatus)
        {
            DataModelLocator.MessageServiceStatusDataModel.MessageService(messageServiceStatus.State);

            UpdateMessageServerStatus();

            UpdateMessageServerVisibility();

            UpdateOverAllLED();
        }

        /// <summary>
        /// Entry point for a message client state report. It follows the same shutdown check and
        /// marshalling as the other entry points.
        /// </summary>
        internal void UpdateMessageClientStatus(MessageClientStatus messageClientStatus)
        {
            // Don't continue if the app is shutting down
            if (ShutdownHelper.ShuttingDown)
            {
                return;
            }

            if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new MessageClientStatusArgDelegate(ProcessMessageClientStatus), messageClientStatus);
            }
            else
            {
                ProcessMessageClientStatus(messageClientStatus);
            }
        }

        /// <summary>
        /// Mirrors ProcessMessageServiceStatus for the client: store the state, then refresh the
        /// light's value, its visibility and the overall light.
        /// </summary>
        private void ProcessMessageClientStatus(MessageClientStatus messageClientStatus)
        {
            DataModelLocator.MessageClientStatusDataModel.MessageClient(messageClientStatus.State);

            UpdateMessageClientStatus();

            UpdateMessageClientVisibility();

            UpdateOverAllLED();
        }

        /// <summary>
        /// Checks in order and stops at the first failure: the server is Disconnected, then the
        /// message server, then the message client, then any row that is not working. Only an
        /// explicit Disconnected fails the first three checks, so Discovered or NotConfigured still
        /// pass. With all services passing and an empty device list, AllValid becomes true.
        /// </summary>
        private void UpdateOverAllLED()
        {
            // Assume all are working
            bool allWorking = true;

            // Check the server first
            if (DataModelLocator.ServiceStatusDataModel.Connection == ServiceStatusDataModel.ConnectionState.Disconnected)
            {
                allWorking = false;
            }

            // Check the message server next
            else if (DataModelLocator.MessageServiceStatusDataModel.MessageConnection == MessageServiceStatus.MessageConnectionState.Disconnected)
            {
                allWorking = false;
            }

            // and the message client!
            else if (DataModelLocator.MessageClientStatusDataModel.MessageConnection == MessageClientStatus.MessageConnectionState.Disconnected)
            {
                allWorking = false;
            }
            else
            {
                // Find a device where the colour isn't green
                foreach (DeviceViewModel device in devices)
                {
                    if (!device.StatusViewModel.Working)
                    {
                        allWorking = false;
                        break;
                    }
                }
            }

            // Only true or false is ever set here. AllValid is null only before the first
            // recalculation.
            AllValid = allWorking;
        }
		
		#endregion
        
        #region IDeviceStatusControlListener interface

        /// <summary>
        /// Control names that are not listed are ignored. Each listed container name maps to one
        /// width group.
        /// </summary>
        void IDeviceStatusControlListener.OnSizeChanged(string controlName, double actualWidth)
        {
            switch (controlName)
            {
                case "DeviceInfoContainer":
                    {
                        ProcessContainerSizeChanged(DeviceStatusTextInfo.ContainerType.DeviceInfo, actualWidth);
                    }
                    break;
                case "ContaminationInfoContainer":
                    {
                        ProcessContainerSizeChanged(DeviceStatusTextInfo.ContainerType.Contamination, actualWidth);
                    }
                    break;
                case "WaterInfoContainer":
                    {
                        ProcessContainerSizeChanged(DeviceStatusTextInfo.ContainerType.Water, actualWidth);
                    }
                    break;
                case "TemperatureInfoContainer":
                    {
                        ProcessContainerSizeChanged(DeviceStatusTextInfo.ContainerType.Temperature, actualWidth);
                    }
                    break;
            }
        }

        private void ProcessContainerSizeChanged(DeviceStatusTextInfo.ContainerType container, double actualWidth)
        {
            // Width reports can arrive off the dispatcher thread, so they are marshalled in the
            // same way as status updates.
            if (dispatcher != null && dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new MinimumWidthDelegate(ProcessContainerMinWidth), container, actualWidth);
            }
            else
            {
                ProcessContainerMinWidth(container, actualWidth);
            }
        }
        
        private void ProcessContainerMinWidth(DeviceStatusTextInfo.ContainerType container, double actualWidth)
        {
            // Widths only grow. Example: the stored minimum is 120 and a report of 150 raises it
            // to 150 for every row, while a later report of 140 is ignored.
            if (actualWidth > DeviceStatusTextInfo.GetMinWidth(container))
            {
                DeviceStatusTextInfo.SetMinWidth(container, actualWidth);

                foreach (DeviceViewModel viewModel in devices)
                {
                    // Every row gets the new minimum, so the same column lines up across all
                    // devices.
                    viewModel.UpdateDeviceInfoContainerMinWidth(container, actualWidth);
                }
            }
        }

        internal void ResetInfoContainerMinWidth()
        {
            // Resets every container type to zero, which lets columns shrink. Size reports that
            // arrive afterwards widen them again.
            foreach (DeviceStatusTextInfo.ContainerType container in Enum.GetValues(typeof(DeviceStatusTextInfo.ContainerType)))
            {
                ResetContainerMinWidth(container);
            }
        }

        private void ResetContainerMinWidth(DeviceStatusTextInfo.ContainerType container)
        {
            // The shared minimum is cleared before the rows are told, so a width report handled in
            // between compares against zero.
            DeviceStatusTextInfo.SetMinWidth(container, 0);

            foreach (DeviceViewModel viewModel in devices)
            {
                viewModel.UpdateDeviceInfoContainerMinWidth(container, 0);
            }
        }

        #endregion

		#region Private Delegates

        // Delegates for Dispatcher.BegingInvoke
        private delegate void VoidArgDelegate();
        /// <summary>
        /// Typed delegates let BeginInvoke pass a typed argument through its object-array parameter
        /// to the matching Process method.
        /// </summary>
        private delegate void StringArgDelegate(string arg);
        private delegate void DoubleArgDelegate(double arg);
        private delegate void MessageClientStatusArgDelegate(MessageClientStatus arg);
        private delegate void MessageServiceStatusArgDelegate(MessageServiceStatus arg);
        private delegate void StatusCollectionArgDelegate(StatusCollection arg);
        private delegate void MinimumWidthDelegate(DeviceStatusTextInfo.ContainerType container, double actualWidth);
        private delegate void DeviceInformationArgDelegate(DeviceInformation arg);
        private delegate void NullableBoolArgDelegate(bool? arg);
        private delegate void ServerConnectionStateArgDelegete(ServerConnectionState arg);

		#endregion
	}
}
