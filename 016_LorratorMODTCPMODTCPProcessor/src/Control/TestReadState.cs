using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.StatusLibrary.DataEntities;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    /// <summary>
    /// Responsible for checking the current result and if required reading the result details.
    /// Beginning of this state the results would mostly be available for the first time.
    /// After the first read of the status of "results available", we continually request the result within
    /// state WaitingState. The results become ready of be read when the state becomes "results available".
    /// 
    /// This state occurs when...
    /// 1) WaitUntilState is completed.  
    /// 2) The current time is since the latest read plus the test time plus 50%.
    /// 3) The cached values are compared to the new information already available.  If alarms have changed then a
    /// repeat device report is send to the front end.
    /// 
    /// </summary>
    class TestReadState : ReadNormalState
    {
        /// <summary>
        ///  Just looks for results that could be are available.  Registers and partial must be off.
        /// </summary>
        private static string RegistersAndPartialKey = "RegistersAndPartial";
        /// <summary>
        /// Read from the "RegistersAndPartial" app setting once and cached; missing or unparsable
        /// values give false.
        /// </summary>
        private bool RegistersAndPartial
        {
            get
            {
                if (!registersAndPartial.HasValue)
                {
                    bool value;
                    if (bool.TryParse(ConfigurationManager.AppSettings.Get(RegistersAndPartialKey), out value))
                    {
                        // Only an explicit setting turns this on.
                        registersAndPartial = value;  // can only be on if requested if not device may no support correctly.
                    }
                    else
                    {
                        registersAndPartial = false;
                    }
                }
                return registersAndPartial.Value;
            }
        }
        private bool? registersAndPartial;

        /// <summary>
        /// All and Partial are passed on to ReadResultsState; FromResult is mapped to Partial
        /// there.
        /// </summary>
        public enum DownloadType { All, Partial, FromResult }

        private DownloadType downloadType;

        public TestReadState(DownloadType downloadType)
        {
            this.downloadType = downloadType;
        }

        /// <summary>
        /// Asks for the registers straight away, so ProcessedResponse runs on fresh register
        /// values.
        /// </summary>
        protected override void Configure(DateTime now)
        {
            base.Configure(now);
            this.SendRegisterRequest();
        }

        /// <summary>
        /// Determines if the logs can be check using Registers or whether a full read should be performed.
        /// 
        /// </summary>
        /// <returns>If the registers cannot be read then the create all</returns>
        private bool ReadUsingRegisters()
        {
            // True means the result can be taken from the registers; false means a full log read
            // through ReadResultsState.
            bool readNormal = true;

            // Devices without valid software always take the full read.
            if (!this.StateParams.DeviceInfo.ValidSoftware)
            {
                readNormal = false;
            }
            else
            {
                // A skipped test number (current is not last plus one) means results may have been
                // missed, so do a partial read. A battery alarm bypasses this check.
                if (this.StateParams.DeviceInfo.BatteryAlarm == Lorrator.StatusLibrary.HardwareAlarm.AlarmType.None)
                {
                    if (!(this.StateParams.DeviceInfo.CurrentTestNumber.HasValue && this.StateParams.DeviceInfo.LastTestNumber.HasValue &&
                        this.StateParams.DeviceInfo.CurrentTestNumber.Value ==
                            (this.StateParams.DeviceInfo.LastTestNumber + 1)))
                    {
                        readNormal = false;
                        if (this.StateParams.EventListener != null)
                        {
                            string info = String.Format("Performing partial read. Current test number {0}. Last test number {1}. Device {2}",
                                this.StateParams.DeviceInfo.CurrentTestNumber,
                                this.StateParams.DeviceInfo.LastTestNumber,
                                this.StateParams.DeviceInfo.HardwareSerialNumber.Value);

                            this.StateParams.EventListener.ProcessInfo(
                                new EventInfoMessage { Text = info });
                        }
                        return readNormal;
                    }
                }

                // With no previous processed time, there is no base for the timing check below, so
                // read the logs instead.
                if (this.StateParams.DeviceInfo.BatteryAlarm == Lorrator.StatusLibrary.HardwareAlarm.AlarmType.None)
                {
                    if (!this.StateParams.DeviceInfo.LastResultDateTimeProcessed.HasValue)
                    {
                        readNormal = false;
                        if (this.StateParams.EventListener != null)
                        {
                            this.StateParams.EventListener.ProcessInfo(
                                    new EventInfoMessage
                                    {
                                        Text = String.Format("{0} : Performing partial read as no previous read time available",
                                                                Lorrator.Library.Helpers.DeviceHelper.ToString(this.StateParams.ConnectionInfo))
                                    });
                        } // if event Listener
                        return readNormal;
                    } // If no last read time available
                }
                // If the interval is shorter than the test duration, tests run back to back and
                // only the duration counts.
                var waitForTimeInSeconds = this.StateParams.DeviceInfo.TestInterval;                
                if (waitForTimeInSeconds < this.StateParams.DeviceInfo.TestDuration)
                {
                    waitForTimeInSeconds = 0;
                }
                // Interval plus 1.5 times the duration: interval 60 and duration 20 gives 90
                // seconds. Integer arithmetic, so duration 3 adds 4.
                var checkfterTime = waitForTimeInSeconds + (this.StateParams.DeviceInfo.TestDuration * 15) / 10;

                // With a battery alarm and no previous time, the time counts as long past, so the
                // logs are read.
                var readAfterTime = this.StateParams.DeviceInfo.LastResultDateTimeProcessed.GetValueOrDefault() + new TimeSpan(0, 0, checkfterTime);
                // Past this point a result may have been missed, so a log read is used rather than
                // the registers.
                if (DateTime.UtcNow >= readAfterTime)
                {
                    readNormal = false;
                    if (this.StateParams.EventListener != null)
                    {
                        this.StateParams.EventListener.ProcessInfo(
                                new EventInfoMessage
                                {
                                    Text = String.Format("{0} : Performing partial read as too long from previous read",
                                        Lorrator.Library.Helpers.DeviceHelper.ToString(this.StateParams.ConnectionInfo))
                                });
                    } // if event Listener
                }
            }

            return readNormal;
        }

        protected override IStateProcessing ProcessedResponse(DateTime now)
        {
            IStateProcessing next = null;

            // Only handles a result marked CanProcess, and only once a serial number is known. Any
            // other state just reports progress.
            if (this.StateParams.DeviceInfo.HardwareSerialNumber.HasValue &&
                    this.StateParams.DeviceInfo.CurrentInfo.ResultAvailable == StatusResult.NewResultState.CanProcess)
            {
                // Here we will just process the register 
                if (ReadUsingRegisters())
                {
                    // This registers must have been read during a WaitingState.
                    if (this.StateParams.DatabaseInterface != null &&
                        this.StateParams.DeviceInfo.LogicalSerialNumber.HasValue)
                    {
                        // Results are stored under the logical serial number, not the hardware
                        // one.
                        var identifier = this.StateParams.DeviceInfo.LogicalSerialNumber.Value;

                        var newResults = new List<Lorrator.Library.DataEntities.Messages.Database.LogInfoUpload>();

                        // Copy the counts so later register updates do not change the stored
                        // result.
                        var count = new int[this.StateParams.DeviceInfo.CurrentCounts.Length];
                        Array.Copy(this.StateParams.DeviceInfo.CurrentCounts, count, this.StateParams.DeviceInfo.CurrentCounts.Length);
                        uint? timeStamp = null;
                        uint currentTimeStamp;
                        // A missing or invalid device timestamp is replaced by the current time.
                        // currentTimeStamp keeps the device value so the difference can flag a
                        // battery failure below.
                        if (this.StateParams.DeviceInfo.TestTimeStamp != null)
                        {
                            currentTimeStamp = this.StateParams.DeviceInfo.TestTimeStamp.Value;
                            // if there is no time stamp
                            if (!Library.Helpers.TimestampHelper.IsValidTimestamp(currentTimeStamp))
                            {
                                timeStamp = Library.Helpers.TimestampHelper.Convert(now);
                            }
                            else
                            {
                                timeStamp = currentTimeStamp;
                            }
                        }
                        else
                        {
                            currentTimeStamp = Library.Helpers.TimestampHelper.Convert(now);
                            timeStamp = currentTimeStamp;
                        }
                        var result = new Lorrator.Library.DataEntities.Messages.Database.LogInfoUpload
                        {
                            Identifier = identifier,
                            Reference = this.StateParams.DeviceInfo.TestReference,
                            TimeStamp = timeStamp.Value,
                            LogInfo = new Lorrator.Library.DataEntities.Messages.Database.LogInfo
                            {
                                Count = count,
                                Flow = this.StateParams.DeviceInfo.FlowIndication,
                                TestNumber = this.StateParams.DeviceInfo.CurrentTestNumber ?? int.MinValue,
                                TemperatureValue = this.StateParams.DeviceInfo.Temperaturex100 == -32768 ? (double?)null :
                                            this.StateParams.DeviceInfo.Temperaturex100 / 100.0,
                                LEDLevel = this.StateParams.DeviceInfo.LEDLevel,
                                RHValue = this.StateParams.DeviceInfo.RHx100 == -32768 ? (double?)null :
                                            this.StateParams.DeviceInfo.RHx100 / 100.0,
                                TestTime = this.StateParams.DeviceInfo.TestDuration,
                                State = int.MinValue,
                                TestMode = 0
                            },
                            AlarmList = this.StateParams.DeviceInfo.GenerateAlarmList()
                        };
                        // The battery alarm is always added, even when its type is None.
                        result.AlarmList.Add(
                            new Lorrator.StatusLibrary.HardwareAlarm(
                                 Lorrator.StatusLibrary.HardwareAlarm.HardwareType.Battery,
                                 this.StateParams.DeviceInfo.BatteryAlarm)
                            );

                        // Has this result already been downloaded.
                        if (!this.StateParams.DeviceInfo.PreviousCache.Downloaded(currentTimeStamp, result.LogInfo.TestNumber))
                        {
                            this.StateParams.DeviceInfo.CurrentDownloadCache.Add(currentTimeStamp, result.LogInfo.TestNumber);  // add to the newly downloaded cache.
                            this.StateParams.DeviceInfo.UpdateLatestDownloadedTimeStampAndTestNumber(timeStamp.Value, result.LogInfo.TestNumber);
                            newResults.Add(result);
                            if (this.StateParams.EventListener != null && MODTCPController.FromConsole)
                            {
                                string info = string.Format("New Test {0} from Device {1}.", result.LogInfo.TestNumber, result.Identifier);
                                this.StateParams.EventListener.ProcessDebug(
                                    new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage { Text = info });
                            }

                            // In register-only mode the caches rotate after every new result, so
                            // only the last result counts as downloaded.
                            if (!RegistersAndPartial)
                            {
                                this.StateParams.DeviceInfo.PreviousCache = this.StateParams.DeviceInfo.CurrentDownloadCache;
                                this.StateParams.DeviceInfo.CurrentDownloadCache = new DownloadCache(); // create a new empty one
                            }

                            if (this.downloadType == TestReadState.DownloadType.All && this.StateParams.EventListener != null)
                            {
                                this.StateParams.EventListener.ProcessInfo(
                                    new Library.DataEntities.Messages.Events.EventInfoMessage { Text = String.Format("Read complete from {0}", this.StateParams.ControlInterface.Device) });
                            }
                            // if found, send this latest result to the database
                            if (this.StateParams.DatabaseInterface != null)
                            {
                                var currentTestInterval = this.StateParams.DeviceInfo.TestInterval;
                                this.StateParams.DatabaseInterface.ReceivedNewResults(
                                this.StateParams.ConnectionInfo.HardwareAddress,
                                this.StateParams.ConnectionInfo.Address,
                                identifier,
                                DeviceProtocol.PrototcolToConnectionType(this.StateParams.ConnectionInfo.Protocol),
                                currentTestInterval, newResults, downloadType == DownloadType.All);
                                // remember last time so next one will not read until after next time (remove duplicates).
                            }
                            // Sets the base time for the next read timing check in
                            // ReadUsingRegisters.
                            this.StateParams.DeviceInfo.LastResultDateTimeProcessed = now;
                            // this changes details about device to front end clients
                            if (this.StateParams.StatusListener != null)
                            {
                                // A timestamp that had to be replaced is reported to the front end
                                // as a battery failure.
                                var s = StatusHelper.CreateStatus(this.StateParams, count, currentTimeStamp != timeStamp.Value);
                                this.StateParams.StatusListener.Device(s);
                            }
                        } // if not downloaded
                        // Partial mode follows with a log read, to catch anything the registers
                        // did not show.
                        if (this.RegistersAndPartial)
                        {
                            next = new ReadResultsState(downloadType == DownloadType.All ? ReadResultsState.DownloadType.All : ReadResultsState.DownloadType.Partial);
                        }
                        else
                        {
                            next = new WaitingState(200);
                        }
                    }
                }
                else
                {
                    next = new ReadResultsState(downloadType == DownloadType.All ? ReadResultsState.DownloadType.All : ReadResultsState.DownloadType.Partial);
                }
                // Set on every branch, so this result is not handled again, even if it was skipped
                // as a duplicate or a log read is still pending.
                this.StateParams.DeviceInfo.CurrentInfo.ResultAvailable = StatusResult.NewResultState.Processed;
            }
            else
            {
                // send the front end the latest status only during waiting state since otherwise result would be overwritten.
                if (this.StateParams.StatusListener != null && this.StateParams.DeviceInfo.HardwareSerialNumber.HasValue)
                {
                    var status = new DeviceTesting
                    {
                        Identifier = this.StateParams.Identifier,
                        HardwareAddress = this.StateParams.ConnectionInfo.HardwareAddress,
                        Address = this.StateParams.ConnectionInfo.Address,
                        PercentageComplete = this.StateParams.DeviceInfo.TestCompletionx10 / 10.0
                    };

                    this.StateParams.StatusListener.Device(status);
                }
            }
            return next;
        }

    }
}
