/*
 * Extends the results view model with connection and hardware alarm state for one device, plus a
 * command that opens the device's address over http. Update takes a DeviceInformation snapshot and
 * derives a three-state connection flag from it. It then either refreshes counts, the four
 * hardware alarms and the temperature and RH text from the device's FullInfo, or marks every alarm
 * as InvalidTimeStamp. Each alarm setter keeps a bit in the private deviceAlarms mask in step with
 * its alarm level, and Update reports whether that mask changed. Update and the browse command
 * both depend on the type and address stored by SetDeviceType.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAUI.ViewModels
{
    using Lorrator.StatusLibrary;
    using Lorrator.Library.DataEntities.Messages.MODBus;

    public class DeviceStatusControlViewModel : DeviceStatusControlResultsViewModel
    {
        /// <summary>
        /// There is one bit per alarm source, so Update can compare the whole alarm state before
        /// and after as a single value.
        /// </summary>
        [Flags]
        private enum DeviceAlarms { None = 0, Connected = 1, Contamination = 2, Water = 4, Temperature = 8, Battery = 16 }

        private Visibility descriptionVisibility;
        private Visibility reasonVisibility;
        private Visibility extendedVisibility;

        private Visibility browseVisibility = Visibility.Collapsed;
        private string deviceAddress;
        private DeviceProtocol.DeviceType deviceType;
        /// <summary>
        /// This is false when the status has no DisconnectedTime, null when it has one but the
        /// connection state is Undefined, and true otherwise; it starts as false.
        /// </summary>
        private bool? connectionAlarm = false;
        /// <summary>
        /// Each alarm object is created once and kept; the setters copy only the new Alarm level
        /// into it, so the getter always returns the same instance.
        /// </summary>
        private HardwareAlarm contaminationAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerCount, HardwareAlarm.AlarmType.None);
        private HardwareAlarm waterAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerWater, HardwareAlarm.AlarmType.None);
        private HardwareAlarm temperatureAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerTemperature, HardwareAlarm.AlarmType.None);
        private HardwareAlarm batteryAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.Battery, HardwareAlarm.AlarmType.None);
        private DeviceAlarms deviceAlarms = DeviceAlarms.None;

        public DeviceStatusControlViewModel(bool referencedRequired = true) : base(referencedRequired)
        {
            BrowseCommand = new RelayCommand(ExecuteBrowseToDevice);
        }
        
        /// <summary>
        /// Any alarm level other than None or Normal sets its bit, including InvalidTimeStamp, so a
        /// disconnected device is never Working. No notification is raised for this property.
        /// </summary>
        public bool Working { get { return deviceAlarms == DeviceAlarms.None; }}
        public bool? ConnectionAlarm { get { return connectionAlarm; } set { if (connectionAlarm != value) { connectionAlarm = value; NotifyPropertyChanged(); } } }
        /// <summary>
        /// Accepts only an alarm of Battery hardware type with a different level; None and Normal
        /// clear the Battery bit and any other level sets it. The three setters below follow the
        /// same rule for their own hardware type and bit.
        /// </summary>
        public HardwareAlarm BatteryAlarm { get { return batteryAlarm; } set { if (value.Hardware == HardwareAlarm.HardwareType.Battery && batteryAlarm.Alarm != value.Alarm) { batteryAlarm.Alarm = value.Alarm; deviceAlarms = (batteryAlarm.Alarm == HardwareAlarm.AlarmType.None || batteryAlarm.Alarm == HardwareAlarm.AlarmType.Normal) ? deviceAlarms & ~DeviceAlarms.Battery : deviceAlarms | DeviceAlarms.Battery; NotifyPropertyChanged(); } } }
        public HardwareAlarm ContaminationAlarm { get { return contaminationAlarm; } set { if (value.Hardware == HardwareAlarm.HardwareType.DataLoggerCount && contaminationAlarm.Alarm != value.Alarm) { contaminationAlarm.Alarm = value.Alarm; deviceAlarms = (contaminationAlarm.Alarm == HardwareAlarm.AlarmType.None || contaminationAlarm.Alarm == HardwareAlarm.AlarmType.Normal) ? deviceAlarms & ~DeviceAlarms.Contamination : deviceAlarms | DeviceAlarms.Contamination; NotifyPropertyChanged(); } } }
        public HardwareAlarm WaterAlarm { get { return waterAlarm; } set { if (value.Hardware == HardwareAlarm.HardwareType.DataLoggerWater && waterAlarm.Alarm != value.Alarm) { waterAlarm.Alarm = value.Alarm; deviceAlarms = (waterAlarm.Alarm == HardwareAlarm.AlarmType.None || waterAlarm.Alarm == HardwareAlarm.AlarmType.Normal) ? deviceAlarms & ~DeviceAlarms.Water : deviceAlarms | DeviceAlarms.Water; NotifyPropertyChanged(); } } }
        public HardwareAlarm TemperatureAlarm { get { return temperatureAlarm; } set { if (value.Hardware == HardwareAlarm.HardwareType.DataLoggerTemperature && temperatureAlarm.Alarm != value.Alarm) { temperatureAlarm.Alarm = value.Alarm; deviceAlarms = (temperatureAlarm.Alarm == HardwareAlarm.AlarmType.None || temperatureAlarm.Alarm == HardwareAlarm.AlarmType.Normal) ? deviceAlarms & ~DeviceAlarms.Temperature : deviceAlarms | DeviceAlarms.Temperature; NotifyPropertyChanged(); } } }

        public Visibility DescriptionVisibility { get { return descriptionVisibility; } set { if (descriptionVisibility != value) { descriptionVisibility = value; NotifyPropertyChanged(); } } }
        public Visibility ReasonVisibility { get { return reasonVisibility; } set { if (reasonVisibility != value) { reasonVisibility = value; NotifyPropertyChanged(); } } }
        public Visibility ExtendedVisibility { get { return extendedVisibility; } set { if (extendedVisibility != value) { extendedVisibility = value; NotifyPropertyChanged(); } } }
        public Visibility BrowseVisibility { get { return browseVisibility; } set { if (browseVisibility != value) { browseVisibility = value; NotifyPropertyChanged(); } } }

        public RelayCommand BrowseCommand { get; private set; }

        public string BrowseText { get { return DeviceStatusControlViewModel_Language.BrowseText.Text; } }

        /// <summary>
        /// Parses the type string through DeviceProtocol.FromString and shows the browse link only
        /// for LPAIR devices.
        /// </summary>
        public void SetDeviceType(string address, string deviceType)
        {
            deviceAddress = address;
            this.deviceType = DeviceProtocol.FromString(deviceType);

            BrowseVisibility = this.deviceType == DeviceProtocol.DeviceType.LPAIR ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The snapshot lets the return value report whether any alarm bit changed. For example, a
        /// connected device with only the Contamination bit set that then reports a disconnected
        /// time gets all four bits set, so Update returns true.
        /// </summary>
        public bool Update(DeviceInformation status)
        {
            DeviceAlarms previousDeviceAlarms = deviceAlarms;

            if (!status.DisconnectedTime.HasValue)
            {
                ConnectionAlarm = false;
            }
            else if (status.FullInfo.State == DeviceState.ConnectionState.Undefined)
            {
                //if we are connected but currently disabled or polling, do not change the current state - for example,
                //if previous result is alarm then this will be flagged on the colour
                //otherwise undefined is not coloured so we do not want to turn it green as it can look like connection
                //is working OK
                ConnectionAlarm = null;
            }
            else
            {
                ConnectionAlarm = true;
            }

            if (ConnectionAlarm == false)           //update even if we are polling or disabled, we are still connected to the device so that info is valid
            {             
                UpdateCounts(status);                              
                
                // Comparing first skips creating a HardwareAlarm when the level is unchanged; the
                // setter would ignore it anyway.
                if(ContaminationAlarm.Alarm != status.FullInfo.ContaminationAlarm) { ContaminationAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerCount, status.FullInfo.ContaminationAlarm); }
                if (WaterAlarm.Alarm != status.FullInfo.WatertAlarm) { WaterAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerWater, status.FullInfo.WatertAlarm); }
                if (temperatureAlarm.Alarm != status.FullInfo.TemperatureAlarm) { TemperatureAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerTemperature, status.FullInfo.TemperatureAlarm); }
                // Only C30 devices have their battery state read: BatteryFailure maps to Error,
                // otherwise None, and every other type gets None.
                if (deviceType != DeviceProtocol.DeviceType.C30)
                {
                    BatteryAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.Battery, HardwareAlarm.AlarmType.None);       //c30 only has battery                   
                }
                else
                {
                    BatteryAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.Battery, status.FullInfo.BatteryFailure ? HardwareAlarm.AlarmType.Error : HardwareAlarm.AlarmType.None);       //c30 only has battery                   
                }

                // Temperature and RH text are refreshed only on this connected path, so a device
                // that is not connected keeps the last shown readings.
                UpdateDeviceInfo(status.FullInfo);
            }
            else
            {
                //disconnected
                ContaminationAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerCount, HardwareAlarm.AlarmType.InvalidTimeStamp);
                WaterAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerWater, HardwareAlarm.AlarmType.InvalidTimeStamp);
                TemperatureAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.DataLoggerTemperature, HardwareAlarm.AlarmType.InvalidTimeStamp);
                BatteryAlarm = new HardwareAlarm(HardwareAlarm.HardwareType.Battery, HardwareAlarm.AlarmType.InvalidTimeStamp);
            }

            // This runs in every connection state, so results reported while disconnected still
            // reach the list.
            UpdateResults(status.PreviousResults);

            return deviceAlarms != previousDeviceAlarms;
        }

        private void ExecuteBrowseToDevice()
        {
            // Opens the address stored by SetDeviceType as an http URL; before SetDeviceType runs,
            // the address is null and the string is just the scheme.
            System.Diagnostics.Process.Start("http://" + deviceAddress);
        }
    }
}
