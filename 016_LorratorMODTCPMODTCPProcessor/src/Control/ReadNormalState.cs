/*
 * Polls a MODBus device by reading the first ReadCount registers, storing them in DeviceInfo, and
 * writing any changed registers before the next poll. Received sends each payload to a Visit
 * overload chosen by its runtime type. Read responses update the device and may switch state
 * through the subclass's ProcessedResponse, write responses either continue writing or poll again,
 * and malformed packets force a reconnect. Between polls, TimerDelayAction decides when the next
 * read goes out, holding back until near the end of a running test when tests follow each other
 * with no gap.
 */
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using static Lorrator.Library.Hardware.HardwareLayout;
using Lorrator.Library.Interfaces.Messages.Status;
using Lorrator.MODTCP.MODTCPProcessor.Control.WriteMessages;
using Lorrator.StatusLibrary.DataEntities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ALRITRA.Library.Threading;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal abstract class ReadNormalState : BaseState
    {
        /// <summary>
        /// Initial is the default. Calculate works out the waiting window once, Waiting holds reads
        /// back until that window elapses, and Always sends on every call.
        /// </summary>
        private enum SendRequestState { Initial, Calculate, Waiting, Always };

        private MODBusRequest request;
        private TimePeriod timeToEndOfTest = new TimePeriod();
        private SendRequestState sendRequestState;
        /// <summary>
        /// Held per instance, so each new read state works out the test window again from its first
        /// read that carries values.
        /// </summary>
        private bool recalculateStartAndEnd = true;

        protected override void Configure(DateTime now)
        {
            // Clearing the window on entry makes CalculateTestStartAndEnd recompute it from the
            // next read.
            ResetTestStartAndEnd(now);

            // Built once and resent on every poll, with only TransactionID changing between sends.
            // The device ID is truncated to a byte to form the unit ID.
            request = new MODBusRequest()
            {
                Read = true,
                Type = Library.Hardware.HardwareLayout.Function.Registers,
                UnitID = (byte)StateParams.DeviceInfo.DeviceID,
                Start = StartRegister,
                Quantity = ReadCount,
                Description = "Read All"
            };
        }

        /// <summary>
        /// Runs 200 ms after a read response has been handled. The first call only moves from
        /// Initial to Calculate and still sends a read.
        /// </summary>
        private IStateProcessing TimerDelayAction(DateTime now)
        {
            bool sendRequest = true;

            switch (sendRequestState)
            {
                case SendRequestState.Initial:
                    // Wait for first window of opportunity to send a new request
                    sendRequestState = SendRequestState.Calculate;
                    break;

                case SendRequestState.Calculate:
                    // Calculate the window of opportunity to send a new requesst
                    int testDuration = StateParams.DeviceInfo.TestDuration;
                    int testInterval = StateParams.DeviceInfo.TestInterval;
                    sendRequestState = SendRequestState.Always;   // default

                    // Reads are held back only when tests run back to back, that is, when the
                    // interval is no longer than the duration. A longer interval leaves the state
                    // at Always.
                    if (testInterval <= testDuration)
                    {
                        // Gives the remaining test time in milliseconds. A 60 s test at 25%
                        // complete (value 250) gives 60 × 750 = 45000 ms, or 44500 after the
                        // half-second allowance.
                        int secondsPerSecond = 1000 - StateParams.DeviceInfo.TestCompletionx10;
                        int fraction = testDuration * secondsPerSecond;
                        fraction -= 500;       // 0.5 seconds to send the message
                        if (fraction > 0)
                        {
                            timeToEndOfTest.InitialiseFromMilliseconds(fraction);
                            // Rechecks every 100 ms instead of waiting out the whole window in one
                            // step.
                            Duration = 100;         // in case has already elapsed
                            TimeElapsedAction = TimerDelayAction;
                            sendRequestState = SendRequestState.Waiting;
                            sendRequest = false;
                        }
                    }
                    break;

                // The state stays Waiting after the window ends, so later calls find it elapsed
                // and send at once.
                case SendRequestState.Waiting:
                    // If the elapse time hasn't elapsed, then ping again again
                    if (!timeToEndOfTest.HasElapsed)
                    {
                        Duration = 100;
                        TimeElapsedAction = TimerDelayAction;
                        sendRequest = false;
                    }
                    break;
            }

            if (sendRequest)
                SendRegisterRequest();
            else
            {
                // Update out status to indicate what % finished
                double percentTestOver;
                if (StateParams.DeviceInfo.TestDuration > 0)
                    percentTestOver = (int)(((now - StateParams.StartofTestUTC).TotalSeconds * 100) / StateParams.DeviceInfo.TestDuration);
                else
                    percentTestOver = 100;

                IStatusListener statusListener = StateParams.StatusListener;
                if (statusListener != null)
                {
                    DeviceTesting device = new DeviceTesting()
                    {
                        Identifier = StateParams.Identifier,
                        HardwareAddress = StateParams.ConnectionInfo.HardwareAddress,
                        Address = StateParams.ConnectionInfo.Address,
                        PercentageComplete = percentTestOver
                    };

                    statusListener.Device(device);
                }
            }
            return null;
        }

        protected void SendRegisterRequest()
        {
            request.TransactionID = TransactionID++;
            SendWithReconnect(request);
        }

        /// <summary>
        /// A null from ChangedRegisters means nothing is sent and false is returned. True tells
        /// callers a write is in flight, so they skip the next read.
        /// </summary>
        protected bool SendWriteRequest()
        {
            bool sent = false;

            int start;
            int count;
            ushort[] changedRegisters = StateParams.DeviceInfo.ChangedRegisters(out start, out count);
            if (changedRegisters != null)
            {
                MODBusRequest write = new MODBusRequest()
                {
                    Read = false,
                    Type = Function.Registers,
                    UnitID = (byte)StateParams.DeviceInfo.DeviceID,
                    Start = (ushort)start,
                    Quantity = (ushort)count,
                    Values = changedRegisters.ToList(),
                    Description = string.Format("Write from {0}, length {1}", start, count)
                };
                SendWithReconnect(write);
                sent = true;
            }
            return sent;
        }

        /// <summary>
        /// After a reconnect, polling resumes with an immediate read.
        /// </summary>
        protected override IStateProcessing HasConnected()
        {
            SendRegisterRequest();
            return null;
        }

        protected abstract IStateProcessing ProcessedResponse(DateTime now);

        public override IStateProcessing Received(DateTime now, object received)
        {
            IStateProcessing newState = null;
            // A reply cancels the read timeout armed by SendWithReconnect, so the link is not
            // dropped.
            TimeElapsedAction = null;        // Cancel any timer
            try
            {
                // The dynamic cast picks the Visit overload that matches the payload's runtime
                // type and falls back to the object overload for unknown types. Exceptions are
                // reported to the event listener and to the trace, and they leave the state
                // unchanged.
                if (received != null)
                    newState = Visit(now, (dynamic)received);
            }
            catch (Exception e)
            {
                string message = string.Format("Problem during ProcessReceived in MODTCPController: {0}", e.Message);

                if (StateParams.EventListener != null)
                {
                    EventDebugMessage eventError = new EventDebugMessage()
                    {
                        Text = message
                    };
                    StateParams.EventListener.ProcessDebug(eventError);
                }

                System.Diagnostics.Trace.WriteLine(message);
            }
            return newState;
        }

        private IStateProcessing Visit(DateTime now, object payload)
        {
            string message = string.Format("MODTCP Controller unknown payload: {0}", payload.GetType().Name);

            if (StateParams.EventListener != null)
            {
                Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage eventError = new Library.DataEntities.Messages.Events.EventDebugMessage()
                {
                    Text = message
                };

                StateParams.EventListener.ProcessDebug(eventError);
            }

            System.Diagnostics.Trace.WriteLine(message);
            return null;
        }

        private IStateProcessing Visit(DateTime now, MalformedMODBusResponse payload)
        {
            if (StateParams.EventListener != null)
            {
                StateParams.EventListener.ProcessDebug(new Lorrator.Library.DataEntities.Messages.Events.EventDebugMessage()
                {
                    Text = Report(payload)
                });
            }

            // The link is dropped and reconnected immediately, before any pending write is
            // attempted.
            DisconnectThenReconnect(now);
            SendWriteRequest();     // Because we have obviously processed all "normal read values"                                          // We will write next time round
            return null;
        }

        private IStateProcessing Visit(DateTime now, MODBusResponse payload)
        {
            IStateProcessing newState = null;
            if (payload.Read)
            {
                if (StateParams.DeviceInfo != null)
                {
                    if(payload.Values != null)
                    {
                        ushort[] registers = payload.Values.ToArray();
                        // Registers are stored from address zero, matching StartRegister.
                        StateParams.DeviceInfo.UpdateRegisters(0, ReadCount, registers);
                        StateParams.DeviceInfo.Normal();

                        // Done only on the first read that carries values; later reads keep the
                        // same window.
                        if(recalculateStartAndEnd)
                        {
                            CalculateTestStartAndEnd(now);
                            recalculateStartAndEnd = false;
                        }

                        PreProcessResponse(payload);

                        // The software check comes after PreProcessResponse, so FirstReadState
                        // still announces the device before any switch to InvalidHardwareState.
                        if (!StateParams.DeviceInfo.ValidSoftware)
                        {
                            if (StateParams.EventListener != null)
                            {
                                StateParams.EventListener.ProcessError(new EventErrorMessage()
                                {
                                    Text = $"Invalid software version on device {StateParams.ConnectionInfo.Address}"
                                });
                            }
                            newState = new InvalidHardwareState();
                        }
                        else
                            newState = ProcessedResponse(now);
                    }
                }
                else
                    newState = ProcessedResponse(now);


                // Try to write anything that is required

                if(newState == null)
                {
                    // If time is different, update
                    if(StateParams.DeviceInfo.TestDateTime.HasValue)
                    {
                        // A drift of more than four seconds either way queues an UpdateTime write.
                        // A device 6 s behind gives seconds = 6 and is corrected, while a 4 s
                        // drift is left alone.
                        TimeSpan difference = now - StateParams.DeviceInfo.TestDateTime.Value;
                        int seconds = (int)difference.TotalSeconds;
                        if(seconds > 4 || seconds < -4)
                        {
                            UpdateTime updateTime = new UpdateTime();
                            StateParams.DeviceInfo.AddWriteAction(updateTime);
                        }
                    }

                    // Write actions, including any UpdateTime just queued, are processed before
                    // NeedToWrite is checked.
                    StateParams.DeviceInfo.ProcessWriteActions();

                    bool needToPoll = true;
                    if (StateParams.DeviceInfo.NeedToWrite)
                        needToPoll = !SendWriteRequest();             // if still writing, then don't send another Read

                    if (needToPoll)
                    {
                        Duration = 200;          // Wait 200ms before sending another request
                        TimeElapsedAction = TimerDelayAction;
                    }
                }
            }
            else
            {
                // After a write response, the write state is reset and the remaining actions are
                // processed. Then either the next write goes out or, with nothing left, a read is
                // sent immediately rather than after the 200 ms delay.
                StateParams.DeviceInfo.ResetWrite();
                StateParams.DeviceInfo.ProcessWriteActions();

                bool needToPoll = true;
                if(StateParams.DeviceInfo.NeedToWrite)
                    needToPoll = ! SendWriteRequest();             // if still writing, then don't send another Read

                if (needToPoll)
                    SendRegisterRequest();
            }
            return newState;
        }

        /// <summary>
        /// Hook called after the registers are stored and before the software check; it does
        /// nothing here.
        /// </summary>
        protected virtual void PreProcessResponse(MODBusResponse payload)
        {
        }
    } 
}
