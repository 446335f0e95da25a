using Microsoft.Win32.SafeHandles;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ALRITRA.Library.Threading
{
    /// <summary>
    /// A Win32 auto-reset waitable timer, usable in WaitHandle.WaitAny. It belongs to the library
    /// and is closed by MessageThread when the callback is removed.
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
            base.SafeWaitHandle = new SafeWaitHandle(CreateWaitableTimer(IntPtr.Zero, false, null), true);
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
                SetWaitableTimer(base.SafeWaitHandle.DangerousGetHandle(), ref interval, period, IntPtr.Zero, IntPtr.Zero, true);
                activated = true;
            }
        }

        private int period;
        private Boolean activated;

    }
}
