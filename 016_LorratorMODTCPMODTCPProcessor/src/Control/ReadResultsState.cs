using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Devices;
using Lorrator.Library.Interfaces.Messages.Status;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.UploadLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Hardware = Lorrator.Library.Hardware;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    /// <summary>
    /// State that polls a device for stored results: first sends a seek-end command, then
    /// repeatedly reads result blocks until an empty or already-seen block, then hands the results
    /// to the database and moves to WaitingState.
    /// </summary>
    internal class ReadResultsState : BaseState
    {
        public enum DownloadType
        {
            Latest,
            All,
            /// <summary>
            /// Reads back to the first result already downloaded, with no need of a known latest
            /// result as Latest has.
            /// </summary>
            Partial
        };

        private DownloadType downloadType;                                      // Type of download

        int[] latestCounts;                                                     // Counts from the latest test

        private MODBusRequest request;                                          // Current request

        private List<LogInfoUpload> resultList = new List<LogInfoUpload>();     // Results in this download

        /// <summary>
        /// Progress value runs from -100 upward in steps of 2 and wraps back to -100 at 0, so it
        /// signals activity rather than a true fraction complete.
        /// </summary>
        private double percentage = -100;                                       // Used to calc percentage complete

        public ReadResultsState(DownloadType downloadType)
        {
            this.downloadType = downloadType;
        }

        protected override void Configure(DateTime now)
        {
            // For each state params
            if (StateParams != null)
            {
                // Update download status
                IStatusListener statusListener = StateParams.StatusListener;
                {
                    DeviceTesting deviceTesting = new DeviceTesting()
                    {
                        HardwareAddress = StateParams.ConnectionInfo.HardwareAddress,
                        Address = StateParams.ConnectionInfo.Address,
                        Identifier = StateParams.Identifier,
                        PercentageComplete = percentage
                    };
                    statusListener.Device(deviceTesting);
                }
            }

            // A full download starts both caches empty, so no earlier result stops the loop and
            // every valid result in the device is collected.
            if (downloadType == DownloadType.All)
            {
                // Create new current and previous caches because were doing a full download
                StateParams.DeviceInfo.PreviousCache = new DownloadCache();
                StateParams.DeviceInfo.CurrentDownloadCache = new DownloadCache();
            }

            // Create seek end request
            request = CreateSeekEnd();
            // Sends the seek-end command; its response, with Read false, triggers the first
            // download request.
            SendWithReconnect(request);
        }

        /// <summary>
        /// After a reconnect, the pending request is resent with a fresh transaction ID so the
        /// reply is not matched to the stale one.
        /// </summary>
        protected override IStateProcessing HasConnected()
        {
            request.TransactionID = TransactionID++;
            SendWithReconnect(request);
            return null;
        }

        /// <summary>
        /// Dispatches on the runtime type of the payload through dynamic overload resolution;
        /// exceptions are logged and swallowed, so the state stays unchanged and null is returned.
        /// </summary>
        public override IStateProcessing Received(DateTime now, dynamic received)
        {
            // Clears any pending timeout action because a reply has arrived.
            TimeElapsedAction = null;
            IStateProcessing stateProcessing = null;

            try
            {
                stateProcessing = Visit(now, received);
            }
            catch (Exception ex)
            {
                string message = string.Format("Problem during ProcessReceived in MODTCPController: {0}",
                                                ex.Message);

                if (StateParams.EventListener != null)
                {
                    StateParams.EventListener.ProcessDebug(new EventDebugMessage() { Text = message });
                }

                // Log the problem..
                Trace.WriteLine(message);
            }

            return stateProcessing;
        }

        /// <summary>
        /// Fallback overload for any payload that is not a MODBusResponse; logs the type name and
        /// stays in this state.
        /// </summary>
        private IStateProcessing Visit(DateTime now, Object payload)
        {
            string output = string.Format("MODTCP Controller unknown payload: {0}", payload.GetType().Name);
            StateParams?.EventListener.ProcessDebug(new EventDebugMessage() { Text = output });
            Trace.WriteLine(output);
            return null;
        }

        private IStateProcessing Visit(DateTime now, MODBusResponse payload)
        {
            IStateProcessing stateProcessing = null;

            // A non-read response acknowledges the seek-end command, so the download proper starts
            // here.
            if (payload.Read == false)
            {
                // Create and send download request
                request = CreateDownload();
                // Reset so the first result of this download supplies the counts used for the
                // status sent at the end.
                latestCounts = null;    // Require to use this for status indicator
                SendWithReconnect(request);
            }
            else
            {
                // Update download status
                percentage += 2;
                // Wrap the progress indicator, for example -2 plus 2 gives 0, which becomes -100
                // again.
                if (percentage >= 0)
                {
                    percentage = -100;
                }
                if (StateParams != null)
                {
                    IStatusListener statusListener = StateParams.StatusListener;
                    {
                        DeviceTesting deviceTesting = new DeviceTesting()
                        {
                            HardwareAddress = StateParams.ConnectionInfo.HardwareAddress,
                            Address = StateParams.ConnectionInfo.Address,
                            Identifier = StateParams.Identifier,
                            PercentageComplete = percentage
                        };

                        statusListener.Device(deviceTesting);
                    }
                }

                // Change range for next one..
                request.Start = (request.Start == 125) ? (ushort)250 : (ushort)125;

                // Get results
                ushort[] results = payload.Values.ToArray();
                int start = 0;
                int newResults = 0;

                // Check for valid size here and whether we have a valid serial number - should only allow if both are valid as we cannot interpret without size as we would not know ho lonbg the variable record is
                bool haveNewResults = payload.DownloadStructureSize != null;

                uint identifier = 0;                                        // Identifier used in database
                int testInterval = StateParams.DeviceInfo.TestInterval;
                if (StateParams.DeviceInfo.HardwareSerialNumber == null)    // Should not be able to get here without the serial number but just in case...
                {
                    haveNewResults = false;
                }
                else
                {
                    identifier = (uint)StateParams.DeviceInfo.LogicalSerialNumber;

                    // A latest-only download needs a known timestamp and test number from before;
                    // without them nothing is parsed from the block.
                    if (downloadType == DownloadType.Latest)    // Latest results we not want because we know them already
                    {
                        if (StateParams.DeviceInfo.LatestDownloadedTimeStamp == null)
                        {
                            haveNewResults = false;
                        }

                        if (StateParams.DeviceInfo.LatestDownloadedTestNumber == null)
                        {
                            haveNewResults = false;
                        }
                    }
                }

                // Set when a result already in the previous cache is met, which ends the download
                // even if new results were found earlier in this block.
                bool alreadyProcessed = false;          // Must be here to allow break out the while loop
                bool weHaventGotATimeStampYet = false;
                while (haveNewResults)
                {
                    // Parses one record and advances start past it; a null result or null LogInfo
                    // ends parsing of this block.
                    LogInfoUpload newResult = LogInfoUploadHelper.Convert(results, ref start, (int)payload.DownloadStructureSize);

                    // Check for bad return
                    if (newResult == null)
                    {
                        haveNewResults = false;
                    }
                    else if (newResult.LogInfo == null)
                    {
                        haveNewResults = false;
                    }
                    else
                    {
                        // First result..
                        if (latestCounts == null)
                        {
                            // The first result parsed is the newest, so its counts and timestamp
                            // validity feed the final status.
                            latestCounts = newResult.LogInfo.Count;
                            weHaventGotATimeStampYet = (TimestampHelper.IsValidTimestamp(newResult.TimeStamp) == false);
                        }

                        // Add identifying items not contained within the response..
                        newResult.Identifier = identifier;

                        // Check for previously downloaded result
                        if (downloadType == DownloadType.All)
                        {
                            // Add item to current download cache
                            StateParams.DeviceInfo.CurrentDownloadCache.Add(newResult.TimeStamp, newResult.LogInfo.TestNumber);

                            // In a full download, results without a valid timestamp are cached but
                            // neither uploaded nor used to update the latest markers.
                            if (TimestampHelper.IsValidTimestamp(newResult.TimeStamp))
                            {
                                // Update the latest results so the latest result is kept up to date in case of loss of connection
                                StateParams.DeviceInfo.UpdateLatestDownloadedTimeStampAndTestNumber(newResult.TimeStamp, newResult.LogInfo.TestNumber);

                                // Results are added to the list for upload - irrespective of whether they are already in the database..
                                resultList.Add(newResult);

                                newResults++;
                            }
                        }
                        else if (StateParams.DeviceInfo.PreviousCache.Downloaded(newResult.TimeStamp, newResult.LogInfo.TestNumber))
                        {
                            haveNewResults = false;
                            alreadyProcessed = true;
                        }
                        else 
                        {
                            // The cache keeps the device's own timestamp, so the next download
                            // knows the result again.
                            uint deviceTimeStamp = newResult.TimeStamp;
                            if (!TimestampHelper.IsValidTimestamp(newResult.TimeStamp))
                            {
                                // An invalid timestamp is replaced by the current time.
                                newResult.TimeStamp = TimestampHelper.Convert(DateTime.UtcNow);
                            }

                            // Add item to current download cache
                            StateParams.DeviceInfo.CurrentDownloadCache.Add(deviceTimeStamp, newResult.LogInfo.TestNumber);

                            // Update the latest results so the latest result is kept up to date in case of loss of connection
                            StateParams.DeviceInfo.UpdateLatestDownloadedTimeStampAndTestNumber(newResult.TimeStamp, newResult.LogInfo.TestNumber);

                            // Results are added to the list for upload - irrespective of whether they are already in the database..
                            resultList.Add(newResult);

                            newResults++;
                        }
                    }
                }

                // Check for new results or already processed ones..
                if ((newResults == 0) || alreadyProcessed)
                {
                    // Caches rotate only when results were collected, so an empty download keeps
                    // the previous cache for the next comparison.
                    if (resultList != null && resultList.Count > 0)
                    {
                        // Move test number cache
                        StateParams.DeviceInfo.PreviousCache = StateParams.DeviceInfo.CurrentDownloadCache;

                        // Clear the current cache in preparation for the next full download run..
                        StateParams.DeviceInfo.CurrentDownloadCache = new DownloadCache();

                        if (downloadType == DownloadType.All && StateParams.EventListener != null)
                        {
                            string message = string.Format("Full download complete from {0}. Device {1}",
                                                            StateParams.ControlInterface.Device,
                                                            StateParams.DeviceInfo.HardwareSerialNumber.Value);
                            StateParams.EventListener.ProcessInfo(new EventInfoMessage() { Text = message });
                        }

                        if (StateParams.DatabaseInterface != null)
                        {
                           StateParams.DatabaseInterface.ReceivedNewResults(StateParams.ConnectionInfo.HardwareAddress,
                                                                           StateParams.ConnectionInfo.Address,
                                                                           identifier,
                                                                           DeviceProtocol.PrototcolToConnectionType(StateParams.ConnectionInfo.Protocol),
                                                                           testInterval,
                                                                           resultList,
                                                                           downloadType == DownloadType.All);
                        }
                    }

                    if (StateParams.EventListener != null)
                    {
                        string message = string.Format("{0} : Current test number from download is {1}. Device {2}",
                                                        DeviceHelper.ToString(StateParams.ConnectionInfo),
                                                        StateParams.DeviceInfo.CurrentTestNumber,
                                                        StateParams.DeviceInfo.HardwareSerialNumber.Value);
                        StateParams.EventListener.ProcessDebug(new EventDebugMessage() { Text = message });
                    }

                    // For testing..
                    StateParams.DeviceInfo.LastResultDateTimeProcessed = now;

                    // Finished..start waiting until next time..
                    const int delayMilliseconds = 200;
                    // Leaves this state and waits 200 ms before the next poll.
                    stateProcessing = new WaitingState(delayMilliseconds);

                    // Send status if we have some results..
                    if (latestCounts != null && StateParams.StatusListener != null)
                    {
                        DeviceStatus newStatus = StatusHelper.CreateStatus(StateParams,
                                                                           latestCounts,
                                                                           weHaventGotATimeStampYet);
                        StateParams.StatusListener.Device(newStatus);
                    }
                }
                else
                {
                    SendWithReconnect(request);
                }
            }

            return stateProcessing;
        }

        public MODBusRequest CreateSeekEnd()
        {
            // Seek-end is written into the command register as a single value.
            return CreateCommand(Hardware.HardwareLayout.Command.SeekEndCmd);
        }

        private MODBusRequest CreateCommand(Hardware.HardwareLayout.Command command)
        {
            MODBusRequest request = new MODBusRequest()
            {
                Read = false,
                Type = Hardware.HardwareLayout.Function.Registers,
                UnitID = StateParams.DeviceInfo.DeviceID,
                Start = Hardware.HardwareLayout.HODBannerSensorRegister.HardwareModelCommand,
                Quantity = 1,
                Values = new List<ushort>() { (ushort)command },
                TransactionID = TransactionID++,
                Description = string.Format("Write command {0}", command)
            };

            return request;
        }

        private MODBusRequest CreateDownload()
        {
            MODBusRequest request = new MODBusRequest()
            {
                Read = true,
                Type = Hardware.HardwareLayout.Function.Registers,
                UnitID = StateParams.DeviceInfo.DeviceID,
                Start = 125,
                Quantity = 512,
                TransactionID = TransactionID++,
                Description = "Download"
            };

            if (StateParams.EventListener != null)
            {
                string message = string.Format("{0} : Requesting download", DeviceHelper.ToString(StateParams.ConnectionInfo));
                StateParams.EventListener.ProcessDebug(new EventDebugMessage() { Text = message });
            }

            return request;
        }
    }
}
