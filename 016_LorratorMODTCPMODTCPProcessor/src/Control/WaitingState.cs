/*
 * Polls a device's status registers on a timer and decides when to leave polling for the
 * result-reading states. Configure resets the test window, sends a 0% progress status and arms the
 * timer. Each timer tick sends one register read request, and HasConnected sends one straight
 * after connecting. Received dispatches each reply by runtime type. A read response updates the
 * DeviceInfo register cache and, when valid software reports Testing, hands over to
 * WaitUntilReadState.WaitOrTestRead. Any reply that yields no next state sets the timer again at
 * the default period.
 */
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.StatusLibrary.DataEntities;
using System;
using System.Diagnostics;
using System.Linq;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    /// <summary>
    /// Responsible for checking the registers to see if results are available.
    /// 
    /// This state occurs when...
    /// 1) When the result is available is not ready then 
    /// 2) It is also reached with the latest results have been read.  It waits for x seconds before requesting registers
    /// </summary>
    class WaitingState : BaseState
    {
        /// <summary>
        /// Built once on the first send and reused; only its TransactionID changes from send to
        /// send.
        /// </summary>
        private MODBusRequest request;
        /// <summary>
        /// Counts read responses in this state instance; the second one triggers a single progress
        /// update.
        /// </summary>
        private int resultCount = 0;
        /// <summary>
        /// Period for the first timer tick only; later ticks use the default of 500 from
        /// SetTimerAction.
        /// </summary>
        private int initialWait;

        internal WaitingState(int initialWait = 200)
        {
            this.initialWait = initialWait;
        }

        protected override void Configure(DateTime now)
        {
            this.ResetTestStartAndEnd(now);
            // The type pattern also skips the update when StateParams or its listener is null.
            if (this.StateParams?.StatusListener is Lorrator.Library.Interfaces.Messages.Status.IStatusListener statusListener)
            {
                var status = new DeviceTesting()
                {
                    HardwareAddress = this.StateParams.ConnectionInfo.HardwareAddress,
                    Address = this.StateParams.ConnectionInfo.Address,
                    Identifier = this.StateParams.Identifier,
                    PercentageComplete = 0.0
                };
                statusListener.Device(status);
            }

            this.SetTimerAction(initialWait);
        }

        private void SetTimerAction(int? waitPeriod = default(int?))
        {
            // A null period selects the default of 500.
            this.Duration = waitPeriod.HasValue ? waitPeriod.Value : (500);
            this.TimeElapsedAction = TimerCheckAction;
        }

        private IStateProcessing TimerCheckAction(DateTime now)
        {
            this.SendRegisterRequest();
            return this;
        }

        protected void SendRegisterRequest()
        {
            // Reads 123 registers from address 0 of the unit given by DeviceInfo.DeviceID.
            if (request == null)
            {
                request = new MODBusRequest
                {
                    Read = true,
                    Type = Library.Hardware.HardwareLayout.Function.Registers,
                    UnitID = this.StateParams.DeviceInfo.DeviceID,
                    Start = 0x00,
                    Quantity = 123,
                    Description = "Read from Wait State"
                };
            }
            // Each send takes the current TransactionID value and increments the counter
            // afterwards.
            request.TransactionID = TransactionID++;
            SendWithReconnect(request);
        }

        // We want async, but comes back as sync.
        public override IStateProcessing Received(DateTime now, object received)
        {
            IStateProcessing result = null;
            try
            {
                if (received != null)
                {
                    // The dynamic cast picks the most specific Visit overload for the payload's
                    // runtime type, falling back to the Object overload for unknown types.
                    result = Visit(now, (dynamic)received);
                }
            }
            catch (Exception e)
            {
                // A failing Visit is logged and leaves result null, so polling resumes below
                // instead of the exception escaping.
                var text = string.Format("Problem during ProcessReceived in MODTCPController: {0}", e.Message);
                this.StateParams?.EventListener?.ProcessDebug(
                    new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage { Text = text });
                Trace.WriteLine(text);
            }
            if (result == null)
            {
                SetTimerAction(null);
            }
            return result;
        }

        private IStateProcessing Visit(DateTime now, Object payload)
        {
            // Unknown payloads are only logged; returning null keeps this state polling.
            var text = string.Format("MODTCP Controller unknown payload: {0}", payload.GetType().Name);
            this.StateParams?.EventListener?.ProcessDebug(
                new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage { Text = text });                
            Trace.WriteLine(text);

            return null;
        }

        private IStateProcessing Visit(DateTime now, MalformedMODBusResponse payload)
        {
            this.StateParams?.EventListener?.ProcessDebug(
                new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage { Text = this.Report(payload) });

            // A malformed reply drops and re-establishes the connection before polling continues.
            DisconnectThenReconnect(now);  // strange response
            return null;
        }

        // MODBus responce. Lets see how it processes...
        private IStateProcessing Visit(DateTime now, MODBusResponse payload)
        {
            IStateProcessing next = null;
            // Responses to writes fall through without changing state.
            if (payload.Read)
            {
                this.resultCount += 1;
                // Send on the initial process
                if (this.resultCount == 2)
                {
                    // Sent only on the second read response; the value is NaN while
                    // BaseState.DelayBetweenTests is true, otherwise 0.
                    if (this.StateParams.StatusListener is Lorrator.Library.Interfaces.Messages.Status.IStatusListener statusListener)
                    {
                        var status = new DeviceTesting()
                        {
                            HardwareAddress = this.StateParams.ConnectionInfo.HardwareAddress,
                            Address = this.StateParams.ConnectionInfo.Address,
                            Identifier = this.StateParams.Identifier,
                            PercentageComplete = BaseState.DelayBetweenTests(this.StateParams) ? double.NaN : 0.0
                        };
                        statusListener.Device(status);
                    }
                }
                if (this.StateParams.DeviceInfo !=null && payload.Values != null)
                {
                    var regs = payload.Values.ToArray();
                    this.StateParams.DeviceInfo.UpdateRegisters(0, 123, regs);  // update cache for registers read 0-123.
                    this.StateParams.DeviceInfo.Normal(); // set the counts to zero when null byte discovered

                    // Polling ends only when valid software reports the Testing status. Because
                    // currentState is this, WaitOrTestRead skips its short-wait branch and returns
                    // a TestReadState unless it chooses a timed wait.
                    if (this.StateParams.DeviceInfo.ValidSoftware &&
                        this.StateParams.DeviceInfo.CurrentInfo.Status == Library.Hardware.HardwareLayout.Status.Testing)
                    {
                        // on device prior to 460, read results request, seems to retrigger test prematurely. Therefore ignore during testing state 
                        this.ResetTestStartAndEnd(now);
                        this.CalculateTestStartAndEnd(now);
                        next = WaitUntilReadState.WaitOrTestRead(this.StateParams, this.StateParams.DeviceInfo.ValidSoftware ? TestReadState.DownloadType.FromResult : TestReadState.DownloadType.Partial,
                                    this);
                    }
                } // if device info not null
            }// if reading
            // No transition means this state stays active, so the timer is set again at the
            // default period.
            if (next == null)
            {
                SetTimerAction(null);
            }
            return next;
        }

        // connection so also send maintenance request, we are connected so these real repeat requests.
        protected override IStateProcessing HasConnected()
        {
            // Returning null keeps this state; the request goes out at once instead of waiting for
            // the timer.
            this.SendRegisterRequest();
            return null;
        }
    }
}
