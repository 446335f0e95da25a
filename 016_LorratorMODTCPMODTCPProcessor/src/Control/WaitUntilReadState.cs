/*
 * Holds a device in a timed wait until its running test should be finished, then moves on to
 * reading results. The static WaitOrTestRead picks the next state: a short WaitingState, this wait
 * with a computed switch time, or a TestReadState. Configure arms a timer whose action compares
 * the current time with the switch time. While waiting it sends progress updates to the status
 * listener, and once the time is reached it returns a TestReadState. Two app settings, read once
 * and cached statically, turn the wait off or control its log message.
 */
using Lorrator.StatusLibrary.DataEntities;
using System;
using System.Configuration;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    /// <summary>
    /// Responsible for checking the registers to see if results are available.
    /// 
    /// This state occurs when...
    /// 1) When the result is available is not ready then 
    /// 2) It is also reached with the latest results have been read.  It waits for x seconds before requesting registers
    /// </summary>
    class WaitUntilReadState : BaseState
    {
        /// <summary>
        /// Passed on unchanged to the TestReadState created when the wait ends.
        /// </summary>
        private TestReadState.DownloadType downloadType;
        /// <summary>
        /// Starts far below any real percentage, so the first timer tick always sends a progress
        /// update because the change is at least 100 points.
        /// </summary>
        private double previousPercentage = -100;

        /// <summary>
        /// Absolute UTC time at which the timer action stops waiting; WaitOrTestRead sets it to now
        /// plus the computed wait.
        /// </summary>
        private DateTime switchToReadDateTime;
        public WaitUntilReadState(TestReadState.DownloadType downloadType, DateTime switchToReadDateTime)
        {
            this.downloadType = downloadType;
            this.switchToReadDateTime = switchToReadDateTime;
        }

        /// <summary>
        /// Read from the DisableWaitState app setting on first use and cached for all instances; a
        /// missing or unparsable value counts as false, so waiting stays on.
        /// </summary>
        private static bool DisableWaitState
        {
            get
            {
                if (!disableWaitState.HasValue)
                {
                    bool value;
                    if (bool.TryParse(ConfigurationManager.AppSettings.Get(DisableWaitStateKey), out value))
                    {
                        disableWaitState = value;  // can only be on if requested if not device may no support correctly.
                    }
                    else
                    {
                        disableWaitState = false;
                    }
                }
                return disableWaitState.Value;
            }
        }
        private static bool? disableWaitState;
        /// <summary>
        /// Cached the same way as DisableWaitState, but a missing or unparsable VerboseWaitState
        /// value counts as true, so the waiting message is logged by default.
        /// </summary>
        private static bool VerboseWaitState
        {
            get
            {
                if (!verboseWaitState.HasValue)
                {
                    bool value;
                    if (bool.TryParse(ConfigurationManager.AppSettings.Get(VerboseWaitStateKey), out value))
                    {
                        verboseWaitState = value;  // can only be on if requested if not device may no support correctly.
                    }
                    else
                    {
                        verboseWaitState = true;
                    }
                }
                return verboseWaitState.Value;
            }
        }

        private static bool? verboseWaitState;

        private static string DisableWaitStateKey = "DisableWaitState";
        private static string VerboseWaitStateKey = "VerboseWaitState";

        /// <summary>
        /// Picks the next state after a status read. With waiting enabled, a caller that is not a
        /// WaitingState gets WaitingState(200) when BaseState.DelayBetweenTests is true. Otherwise,
        /// valid software with a previous result time gets this state for waits of at least 2
        /// seconds. With no state chosen, a TestReadState caller gets WaitingState(1000), and any
        /// other caller gets a new TestReadState.
        /// </summary>
        public static IStateProcessing WaitOrTestRead(StateParams stateParams, TestReadState.DownloadType downloadType, IStateProcessing currentState)
        {
            IStateProcessing result = null;
            if (!DisableWaitState)  // Enabled through configuration
            {
                // Always wait 2 seconds before reading a previously read device not a real result.
                if (!(currentState is WaitingState) && BaseState.DelayBetweenTests(stateParams))
                {
                    result = new WaitingState(200);
                }
                else if (stateParams.DeviceInfo.ValidSoftware)
                {
                    var now = DateTime.UtcNow;
                    if (stateParams.DeviceInfo.LastResultDateTimeProcessed != null)
                    {
                        double completed = PercentageComplete(stateParams.DeviceInfo);
                        var testDuration = (double)stateParams.DeviceInfo.TestDuration;
                        // remainingTime holds the part of the test already done. Example:
                        // TestDuration 600 and TestCompletionx10 250 give completed 25.0,
                        // remainingTime 150, and waitTime (int)450 - 3 = 447 seconds.
                        var remainingTime = (testDuration / 100.0) * completed;
                        var waitTime = (int)(testDuration - remainingTime) - 3 /* 3 seconds after completion */;
                        // With no known test start the wait is zeroed, so the fallback below
                        // chooses the next state instead.
                        if (stateParams.StartofTestUTC == DateTime.MinValue)
                        {
                            waitTime = 0;
                        }
                        // Waits below 2 seconds leave result null, so the fallback applies.
                        if (waitTime >= 2)
                        {
                            result = new WaitUntilReadState(downloadType, now.AddSeconds(waitTime));
                            if (VerboseWaitState)
                            {
                                stateParams.EventListener?.ProcessInfo(new Library.DataEntities.Messages.Events.EventInfoMessage { Text = string.Format("Waiting {0} seconds", waitTime) });
                            }

                            if (stateParams.StatusListener != null)
                            {
                                var status = new DeviceTesting
                                {
                                    HardwareAddress = stateParams.ConnectionInfo.HardwareAddress,
                                    Address = stateParams.ConnectionInfo.Address,
                                    Identifier = stateParams.Identifier,
                                    PercentageComplete = completed
                                };
                                stateParams.StatusListener.Device(status);
                            }
                        }
                    }
                }
            }
            if (result == null)
            {
                // Test is possibly not completed so read using latest device results, pointless when device has just been connected
                if (currentState is TestReadState)
                {
                    result = new WaitingState(1000);
                }
                else
                {
                    result = new TestReadState(downloadType);
                }
            }
            return result;
        }
        /// <summary>
        /// Converts the device's tenths-of-a-percent counter, so 457 gives 45.7; a zero
        /// TestDuration gives 0 whatever the counter says.
        /// </summary>
        private static double PercentageComplete(DeviceInfo deviceInfo)
        {
            double result;
            if (deviceInfo.TestDuration == 0)
            {
                result = 0.0;
            }
            else
            {
                result = deviceInfo.TestCompletionx10 / 10.0;
            }
            return result;
        }
        /// <summary>
        /// Estimates progress from wall-clock time instead of the device counter, clamped to
        /// 0..100. A zero duration gives 0 and avoids dividing by zero; an unknown start gives 100.
        /// </summary>
        private double PercentageComplete(DateTime now)
        {
            double result;
            if (this.StateParams.DeviceInfo.TestDuration == 0)
            {
                result = 0.0;
            }
            else if (this.StateParams.StartofTestUTC == DateTime.MinValue)
            {
                result = 100.0;
            }
            else
            {
                // Example: a start 90 seconds ago with TestDuration 600 gives 90 × 100 / 600 =
                // 15.0.
                result = (now - this.StateParams.StartofTestUTC).TotalSeconds * 100 / this.StateParams.DeviceInfo.TestDuration;
                if (result < 0.0)
                {
                    result = 0.0;
                }
                else if (result > 100)
                {
                    result = 100.0;
                }
            }
            return result;
        }

        private void SetTimerAction()
        {
            // Configure and every non-final timer tick call this, so the check repeats at this
            // short period until the switch time is reached.
            this.Duration = 200;  // refresh quickly after this elapsed to get status
            this.TimeElapsedAction = TimerCheckAction;
        }

        protected override void Configure(DateTime now)
        {
            // hold for x more seconds.
            this.SetTimerAction();
        }

        /****** -- State Actions -- *******/
        private IStateProcessing TimerCheckAction(DateTime now)
        {
            IStateProcessing next;
            // At or after the switch time, one last progress update is sent and control passes to
            // a TestReadState with the stored download type.
            if (now >= this.switchToReadDateTime)
            {
                this.StateParams?.StatusListener?.Device(new DeviceTesting
                {
                    HardwareAddress = this.StateParams.ConnectionInfo.HardwareAddress,
                    Address = this.StateParams.ConnectionInfo.Address,
                    Identifier = this.StateParams.Identifier,
                    PercentageComplete = this.PercentageComplete(now)
                });
                next = new TestReadState(downloadType);
            }
            else
            {
                if (this.StateParams.StatusListener != null)
                {
                    // Only changes larger than half a percentage point, in either direction, are
                    // reported, which limits status messages while the estimate creeps up.
                    var change = PercentageComplete(now) - previousPercentage;
                    if (change < 0.0)
                    {
                        change = -change;
                    }
                    if (change > 0.5)
                    {
                        var status = new DeviceTesting
                        {
                            HardwareAddress = this.StateParams.ConnectionInfo.HardwareAddress,
                            Address = this.StateParams.ConnectionInfo.Address,
                            Identifier = this.StateParams.Identifier,
                            PercentageComplete = PercentageComplete(now)
                        };
                        this.StateParams.StatusListener.Device(status);
                        previousPercentage = status.PercentageComplete;
                    }
                }

                // Returning this keeps the state active with the timer set again.
                this.SetTimerAction();
                next = this;
            }  /* not end of timed wait */
            return next;
        }
    }
}
