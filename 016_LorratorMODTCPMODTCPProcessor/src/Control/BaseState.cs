/*
 * Base for the connection states: keeps the StateParams passed to Initialise, a single pending
 * timer action with its millisecond countdown, and helpers for connecting, sending under a read
 * timeout and working out test timing. ConnectionControl passes timer ticks, connect results,
 * disconnects and received data to the current state, and swaps in any different state that comes
 * back. Subclasses set themselves up in Configure, which Initialise calls last, after clearing the
 * timer, and react to a successful connect through HasConnected.
 */
using System;
using System.Text;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Hardware;
using Lorrator.Library.Interfaces.Messages.Status;
using Lorrator.StatusLibrary.DataEntities;
using ALRITRA.Library.Threading;
namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class BaseState : IStateProcessing
    {
        protected delegate IStateProcessing TimerAction(DateTime now);

        protected const ushort StartRegister = 0;
        protected const ushort ReadCount = 123;
        /// <summary>
        /// Starts at zero in each new state object and wraps from 65535 back to 0.
        /// </summary>
        protected ushort TransactionID;

        protected int Duration;
        /// <summary>
        /// Only one action can be pending at a time; Duration is its remaining time in
        /// milliseconds, and setting a new action replaces the old one.
        /// </summary>
        protected TimerAction TimeElapsedAction;

        protected StateParams StateParams { get; private set; }

        public void Initialise(DateTime now, StateParams stateParams)
        {
            StateParams = stateParams;
            Duration = 0;
            TimeElapsedAction = null;

            Configure(now);
        }

        protected virtual void Configure(DateTime now)
        {
        }

        /// <summary>
        /// A positive delay schedules the connect on the timer; zero or less connects at once.
        /// </summary>
        protected void Connect(int delay)
        {
            if (delay > 0)
            {
                Duration = delay;
                TimeElapsedAction = ConnectAfterDelayAction;
            }
            else
                StateParams.ControlInterface.Connect();
        }

        protected void Reconnect(DateTime now)
        {
            StateParams.ControlInterface.Disconnect(now);
        }

        private IStateProcessing ConnectAfterDelayAction(DateTime now)
        {
            StateParams.ControlInterface.Connect();
            return null;
        }

        /// <summary>
        /// A failed attempt is retried one second later through the timer, and the current state is
        /// kept.
        /// </summary>
        public virtual IStateProcessing Connected(bool success, string reason)
        {
            IStateProcessing newState = null;
            if (success)
                newState = HasConnected();
            else
                Connect(1000);

            return newState;
        }

        protected virtual IStateProcessing HasConnected()
        {
            return null;
        }

        /// <summary>
        /// The link is dropped and a reconnect scheduled one second after the timeout unless a
        /// Received clears the timer first. The timeout defaults to ConnectionInfo.ReadTimeout.
        /// </summary>
        protected void SendWithReconnect(MODBusRequest data, int? timeout = null)
        {
            if(! timeout.HasValue)
                Duration = StateParams.ConnectionInfo.ReadTimeout;
            else
                Duration = timeout.Value;

            TimeElapsedAction = TimerReconnectAction;
            StateParams.ControlInterface.Send(data);
        }
        
        private IStateProcessing TimerReconnectAction(DateTime now)
        {
            StateParams.ControlInterface.Disconnect(now);
            Connect(1000);
            return null;
        }

        protected void DisconnectThenReconnect(DateTime now)
        {
            StateParams.ControlInterface.Disconnect(now);
            Connect(0);
        }

        /// <summary>
        /// The subclass hook runs before the one-second reconnect is scheduled.
        /// </summary>
        public virtual IStateProcessing Disconnected(string reason)
        {
            HasDisconnected(reason);
            Connect(1000);
            return null;
        }

        protected virtual void HasDisconnected(string reason)
        {
        }

        public IStateProcessing ProcessTimer(DateTime now, int elapsedMilliseconds)
        {
            IStateProcessing newState = null;
            if(TimeElapsedAction != null)
            {
                Duration -= elapsedMilliseconds;
                if(Duration <= 0)
                {
                    // The action is cleared before it runs so that it can schedule its successor.
                    // For example, Duration 200 with 100 ms ticks fires on the second tick.
                    TimerAction action = TimeElapsedAction;
                    TimeElapsedAction = null;
                    newState = action(now);
                }
            }
            return newState;
        }

        public virtual IStateProcessing Received(DateTime now, object received)
        {
            return null;
        }

        public string Device { get { return StateParams.ControlInterface.Device; } }

        public string Report(MalformedMODBusResponse payload)
        {
            // Shows at most the first five bytes in hex, so a 7-byte packet lists its length 7
            // followed by five two-digit values.
            int length = payload.Received.Length > 5 ? 5 : payload.Received.Length;
            StringBuilder message = new StringBuilder();
            message.AppendFormat("Malformed packet: Length {0}:", payload.Received.Length);
            for (int i = 0; i < length; i++)
                message.AppendFormat(" {0:X2}", payload.Received[i]);
            return message.ToString();
        }

        public static bool DelayBetweenTests(StateParams stateParams)
        {
            bool delay = false;

            // Missing parameters count as needing a delay. Otherwise only a nonzero interval
            // longer than the duration does, so interval 300 with duration 60 gives true and 60
            // with 60 gives false.
            if(stateParams == null || stateParams.DeviceInfo == null)
            {
                delay = true;
            }
            else if(
                   stateParams.DeviceInfo.TestInterval != 0
                && stateParams.DeviceInfo.TestInterval > stateParams.DeviceInfo.TestDuration)
            {
                delay = true;
            }

            return delay;
        }

        public void CalculateTestStartAndEnd(DateTime now)
        {
            // Fills in only a window that is unset. TestCompletionx10 is percent times ten:
            // duration 120 s with value 500 is 50%, so start is now minus 60 s and end is now plus
            // 60 s.
            if (StateParams.StartofTestUTC == DateTime.MinValue)
            {
                double completion = StateParams.DeviceInfo.TestCompletionx10 / 10.0;    // %
                double duration = StateParams.DeviceInfo.TestDuration;                  // seconds
                double durationCompleted = duration / 100.0 * completion;               // seconds

                StateParams.StartofTestUTC = now - TimeSpan.FromSeconds(durationCompleted);
                StateParams.EndOfTestUTC = StateParams.StartofTestUTC + new TimeSpan(0, 0, (int)duration);
            }
        }

        public void ResetTestStartAndEnd(DateTime now)
        {
            // Setting MinValue lets the next CalculateTestStartAndEnd work out the window afresh.
            if(StateParams.StartofTestUTC != DateTime.MinValue)
            {
                StateParams.StartofTestUTC = DateTime.MinValue;
                StateParams.EndOfTestUTC = DateTime.MinValue;
            }
        }
    }
}
