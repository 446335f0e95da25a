using Microsoft.Win32.SafeHandles;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ALRITRA.Library.Threading
{
    /// <summary>
    /// A Win32 auto-reset waitable timer, usable in WaitHandle.WaitAny. It belongs to the library
    /// and is closed by MessageThread when the callback is removed. Where Kernel32 is absent
    /// (Mono) an auto-reset event set by a managed timer does the same.
    /// </summary>
    class WaitableTimer: WaitHandle
    {
        [DllImport("Kernel32.Dll")]
        static extern IntPtr CreateWaitableTimer(IntPtr timerAttributes, Boolean manualReset, String timerName);
        [DllImport("Kernel32.Dll")]
        static extern Boolean SetWaitableTimer(IntPtr timer, ref long dueTime, Int32 period, IntPtr completionRoutine, IntPtr argToCompletionRoutine, Boolean resume);

        public WaitableTimer(int period)
            : this(period, true)
        {

        }

        public WaitableTimer(int period, Boolean activate)
        {
            this.period = period;
            try
            {
                base.SafeWaitHandle = new SafeWaitHandle(CreateWaitableTimer(IntPtr.Zero, false, null), true);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                managedEvent = new AutoResetEvent(false);
                base.SafeWaitHandle = managedEvent.SafeWaitHandle;
            }
            if (activate)
            {
                Set();
            }
        }

        public void Set()
        {
            if (!activated)
            {
                // A negative due time is relative. A due time of -1 means 100 ns from now, so the
                // first fire is effectively immediate and then it repeats every period ms.
                long interval = -1;          // negative value used to select relative time => safe from system time changes (/day light saving)
                if (managedEvent != null)
                {
                    // A tick already under way when the timer is closed finds the event closed.
                    managedTimer = new Timer(state => { try { managedEvent.Set(); } catch (ObjectDisposedException) { } }, null, 0, period);
                }
                else
                {
                    SetWaitableTimer(base.SafeWaitHandle.DangerousGetHandle(), ref interval, period, IntPtr.Zero, IntPtr.Zero, true);
                }
                activated = true;
            }
        }

        protected override void Dispose(bool explicitDisposing)
        {
            if (managedTimer != null)
            {
                managedTimer.Dispose();
                managedTimer = null;
            }
            base.Dispose(explicitDisposing);
        }

        private int period;
        private Boolean activated;
        private AutoResetEvent managedEvent;
        private Timer managedTimer;

    }
}
