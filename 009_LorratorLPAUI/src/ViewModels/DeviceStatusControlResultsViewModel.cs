/*
 * Backs a device status panel with display strings for one device (name, info, counts, RH,
 * temperature) and a list of past test results, with new entries placed at the top. Every setter
 * raises PropertyChanged only when the value actually changes. Results arrive either incrementally
 * through Update and UpdateResults, which prepend only results not yet shown, or wholesale through
 * FullResults. Container minimum widths are kept in an array indexed by
 * DeviceStatusTextInfo.ContainerType, seeded in the constructor and exposed through one notifying
 * property per container type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lorrator.LPAUI.Controls;
using Lorrator.LPParticles;
using Lorrator.StatusLibrary.DataEntities;

namespace Lorrator.LPAUI.ViewModels
{
    public class DeviceStatusControlResultsViewModel : INotifyPropertyChanged
    {
        private string deviceName;
        private string deviceInfo;
        /// <summary>
        /// Counts, RH and Temperature start as empty strings, the same value UpdateDeviceInfo uses
        /// for a missing reading.
        /// </summary>
        private string counts = string.Empty;
        private string rh = string.Empty;
        private string temperature = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string DeviceName
        {
            get { return deviceName; }
            set
            {
                if (deviceName != value)
                {
                    deviceName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string DeviceInfo
        {
            get { return deviceInfo; }
            set
            {
                if (deviceInfo != value)
                {
                    deviceInfo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Counts
        {
            get { return counts; }
            set
            {
                if (counts != value)
                {
                    counts = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string RH
        {
            get { return rh; }
            set
            {
                if (rh != value)
                {
                    rh = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Temperature
        {
            get { return temperature; }
            set
            {
                if (temperature != value)
                {
                    temperature = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public ObservableCollection<ObservableResult> PreviousResults {get;set;}
        public ResultColumnNames Columns { get; private set; }

        /// <summary>
        /// There is one slot per ContainerType value, indexed by the value cast to int. This holds
        /// only while the enum's values run from 0 upward without gaps.
        /// </summary>
        private double[] containerMinWidths = new double[System.Enum.GetValues(typeof(DeviceStatusTextInfo.ContainerType)).Length];

        public DeviceStatusControlResultsViewModel(bool referenceRequired)
        {
            PreviousResults = new ObservableCollection<ObservableResult>();
            Columns = new ResultColumnNames(referenceRequired);
            
            // This writes the array directly, bypassing the notifying setters, so no
            // PropertyChanged events fire during construction.
            foreach(DeviceStatusTextInfo.ContainerType eCont in System.Enum.GetValues(typeof(DeviceStatusTextInfo.ContainerType)))
            {
                int iCont = (int)eCont;
                containerMinWidths[iCont] = DeviceStatusTextInfo.GetMinWidth(eCont);
            }
           
        }

        /// <summary>
        /// Routes through the matching property so bindings are notified; a container type not
        /// listed here is ignored.
        /// </summary>
        public void InfoContainerMinWidth(DeviceStatusTextInfo.ContainerType container, double minWidth)
        {
            switch(container)
            {
                case DeviceStatusTextInfo.ContainerType.DeviceInfo: DeviceInfoContainerMinWidth = minWidth; break;
                case DeviceStatusTextInfo.ContainerType.Contamination: ContaminationInfoContainerMinWidth = minWidth; break;
                case DeviceStatusTextInfo.ContainerType.Temperature: TemperatureInfoContainerMinWidth = minWidth; break;
                case DeviceStatusTextInfo.ContainerType.Water: WaterInfoContainerMinWidth = minWidth; break;               
            }
        }

        public double DeviceInfoContainerMinWidth
        {
            get { return (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.DeviceInfo]); }
            set { if (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.DeviceInfo] != value) { containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.DeviceInfo] = value; NotifyPropertyChanged(); } }
        }

        public double ContaminationInfoContainerMinWidth
        {
            get { return (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Contamination]); }
            set { if (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Contamination] != value) { containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Contamination] = value; NotifyPropertyChanged(); } }
        }

        public double TemperatureInfoContainerMinWidth
        {
            get { return (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Temperature]); }
            set { if (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Temperature] != value) { containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Temperature] = value; NotifyPropertyChanged(); } }
        }

        public double WaterInfoContainerMinWidth
        {
            get { return (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Water]); }
            set { if (containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Water] != value) { containerMinWidths[(int)DeviceStatusTextInfo.ContainerType.Water] = value; NotifyPropertyChanged(); } }
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void UpdateDeviceInfo(FullDeviceInfo fullDeviceInfo)
        {
            // NaN or anything below -327 counts as no reading and clears the text; otherwise the
            // value is shown with two decimals, so 21.5 becomes "21.50°C" and -400 becomes empty.
            if (double.IsNaN(fullDeviceInfo.Temperature) || fullDeviceInfo.Temperature < -327) { Temperature = string.Empty; }
            else { Temperature = string.Format("{0:0.00}°C",fullDeviceInfo.Temperature); }

            // RH follows the same rule, so 45.123 shows as "45.12%RH".
            if (double.IsNaN(fullDeviceInfo.RH) || fullDeviceInfo.RH < -327) { RH = string.Empty; }
            else { RH = string.Format("{0:0.00}%RH", fullDeviceInfo.RH); }
        }

        public void Update(StatusCollection statusCollection)
        {
            // A null collection leaves the list unchanged.
            if (statusCollection != null)
            {
                UpdateResults(statusCollection.Results);
            }
        }

        /// <summary>
        /// Walks results in order and stops at the first TestNumber already in the list, so only
        /// the leading run of unseen results is added. Each goes in at the next index from the top,
        /// keeping its incoming order. When the list already holds StatusCollection.MaxResults
        /// entries, the last one is dropped first. For example, list [5,4] and input [7,6,5] yields
        /// [7,6,5,4].
        /// </summary>
        protected void UpdateResults(List<StatusResult> results)
        {
            if (results != null && results.Count >= 1)
            {
                int insert = 0;
                foreach (StatusResult result in results)
                {
                    // The check also sees results inserted earlier in this loop, so a repeated
                    // TestNumber within the input ends the walk too.
                    if (PreviousResults.FirstOrDefault(x => x.Result.TestNumber == result.TestNumber) != null) { break; }

                    if (PreviousResults.Count >= StatusCollection.MaxResults)
                    {
                        PreviousResults.RemoveAt(PreviousResults.Count - 1);
                    }

                    ObservableResult newResult = new ObservableResult() { Result = result };
                    PreviousResults.Insert(insert, newResult);
                    insert++;
                }
            }
        }

        /// <summary>
        /// Replaces the list with the given results in their given order; unlike UpdateResults it
        /// applies neither the TestNumber check nor the MaxResults limit. Null or empty input
        /// leaves the list empty.
        /// </summary>
        public void FullResults(List<StatusResult> results)
        {
            PreviousResults.Clear();

            if (results != null && results.Count >= 1)
            {
                foreach (StatusResult result in results)
                {
                    ObservableResult newResult = new ObservableResult() { Result = result };
                    PreviousResults.Add(newResult);
                }
            }
        }

        /// <summary>
        /// Turns raw counts into codes and short text using the current
        /// UserRegistrySettings.ResultFormat; null counts leave the previous text in place.
        /// </summary>
        protected void UpdateCounts(DeviceInformation status)
        {
            int[] counts = status.FullInfo.Counts;
            if (counts != null)
            {
                int[] codes = CountsToCodes.Convert(UserRegistrySettings.ResultFormat, counts);
                string countText = CountHelper.ShortFormat(UserRegistrySettings.ResultFormat, codes);
                Counts = countText;
            }
        }

        /// <summary>
        /// Only the stored results are refreshed; Counts keeps its old format until UpdateCounts
        /// runs again.
        /// </summary>
        public void ChangeResultFormat()
        {
            foreach(ObservableResult result in PreviousResults)
            {
                result.Refresh();
            }
        }
    }
}
