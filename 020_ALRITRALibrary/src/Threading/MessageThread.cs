/*
 * Runs one dedicated thread that waits on a single handle array: the stop, invoke and rebuild
 * events at indexes 0 to 2, then one handle per registered callback. Start creates the events and
 * the thread, which builds the array, runs StartDelegate, then loops dispatching whichever handle
 * fires; Stop signals and joins it, and StopDelegate runs as the loop ends. Other threads change
 * callbacks under a lock on the callback list and signal a rebuild, while Invoke hands a delegate
 * to the thread through shared fields and blocks until it has run. Invoke and Stop rely on the
 * events that Start creates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ALRITRA.Library.Threading
{
    public class MessageThread
    {
        /// <summary>
        /// Static, so it applies to every instance; when true and Name is non-empty, Stop writes a
        /// trace line before and after joining the thread.
        /// </summary>
        public static bool TraceOnStop 
        {
            get; set;
        }

        public string Name { get; private set; }

        public MessageThread(string threadName)
        {
            Name = threadName;
        }

        public delegate void MessageThreadDelegate(int id);

        /// <summary>
        /// Master list of registrations, guarded by lock(callbacks); waitHandles and waitDelegates
        /// are snapshots rebuilt from it.
        /// </summary>
        private List<MessageThreadCallback> callbacks = new List<MessageThreadCallback>();
        /// <summary>
        /// While every callback keeps this priority, handles are waited on in registration order.
        /// </summary>
        public const int DefaultPriority = 100;
        private class MessageThreadCallback
        {
            public WaitHandle WaitEvent { get; set; }
            public MessageThreadDelegate Delegate { get; set; }
            public int Id { get; set; }
            public int Priority { get; set; }
        }

        public delegate void StartStopDelegate();

        public StartStopDelegate StartDelegate
        {
            get { return startDelegate; }
            set { startDelegate = value; }
        }

        public StartStopDelegate StopDelegate
        {
            get { return stopDelegate; }
            set { stopDelegate = value; }
        }

        public ManualResetEvent StopEvent
        {
            get { return stopEvent; }
        }

        public void Start()
        {
            // Events are created fresh on each Start because Stop closes and nulls them; the
            // callbacks list is kept across a Stop and Start.
            stopEvent = new ManualResetEvent(false);
            rebuildHandleListEvent = new AutoResetEvent(false);
            delegateAvailableEvent = new AutoResetEvent(false);
            delegateExecutedEvent = new AutoResetEvent(false);
            thread = new Thread(ThreadRun);
            // Any failure to set the name is ignored so naming never prevents the thread from
            // starting.
            try { thread.Name = Name; } catch { }
            thread.Start();
        }

        public void Stop()
        {
            if (this.thread != null)
            {
                if (TraceOnStop && !string.IsNullOrEmpty(Name))
                {
                    Trace.WriteLine(string.Format("{0}: Thread stopping: {1}", DateTime.UtcNow, Name));
                }
                this.stopEvent.Set();
                // Join returns only after ThreadRun has left its loop and run StopDelegate, so the
                // events below are closed after the thread has stopped waiting on them.
                this.thread.Join();   // wait for thread to finish
                thread = null;
                if (TraceOnStop && !string.IsNullOrEmpty(Name))
                {
                    Trace.WriteLine(string.Format("{0}: Thread stopped: {1}", DateTime.UtcNow, Name));
                }
                stopEvent.Close();
                rebuildHandleListEvent.Close();
                delegateAvailableEvent.Close();
                delegateExecutedEvent.Close();
                stopEvent = null;
                rebuildHandleListEvent = null;
                delegateAvailableEvent = null;
                delegateExecutedEvent = null;
            }
        }

        public void WaitForCompletion()
        {
            if (this.thread != null)
            {
                this.thread.Join();   // wait for thread to finish
            }
        }

        /// <summary>
        /// Before Start there is no rebuild event to signal; callbacks added then are picked up by
        /// the first RebuildWaitEventList in ThreadRun.
        /// </summary>
        public void AddEventCallback(WaitHandle waitEvent, int id, MessageThreadDelegate del, int priority = DefaultPriority)
        {
            lock (callbacks)
            {
                MessageThreadCallback callback = new MessageThreadCallback
                {
                    WaitEvent = waitEvent,
                    Id = id,
                    Delegate = del,
                    Priority = priority
                };
                callbacks.Add(callback);
                if (rebuildHandleListEvent != null)
                {
                    rebuildHandleListEvent.Set();
                }
            }
        }

        /// <summary>
        /// Removes every callback with this id, so duplicates go together. Only WaitableTimer
        /// handles are closed, since AddTimer created them; other handles stay with the caller.
        /// </summary>
        public void RemoveEventCallback(int id)
        {
            lock (callbacks)
            {
                for (int i = 0; i < callbacks.Count; )
                {
                    if (callbacks[i].Id == id)
                    {
                        if (callbacks[i].WaitEvent is WaitableTimer)
                        {
                            callbacks[i].WaitEvent.Close();
                        }
                        callbacks.RemoveAt(i);
                        delegateRemoved = true;   // Removing callback from callback in thread. Clear the handles before completing the callback
                    }
                    else
                    {
                        i++;
                    }
                }

                if (rebuildHandleListEvent != null)
                {
                    rebuildHandleListEvent.Set();
                }
            }
        }

        public void AddTimer(int timeout, int id, MessageThreadDelegate del, int priority = DefaultPriority)
        {
            // The timer fires every timeout milliseconds and starts running as soon as it is
            // constructed.
            WaitableTimer waitableTimer = new WaitableTimer(timeout);
            AddEventCallback(waitableTimer, id, del, priority);
        }

        public void RemoveTimer(int id)
        {
            RemoveEventCallback(id);
        }

        // Call delegate within thread context
        public object Invoke(Delegate del)
        {
            return Invoke(del, null);
        }

        /// <summary>
        /// The lock lets one caller at a time use the shared current fields. Calling this on the
        /// message thread itself blocks forever, because only that thread sets
        /// delegateExecutedEvent.
        /// </summary>
        public object Invoke(Delegate del, object[] parameters)
        {
            object obj = null;
            lock(this)
            {
                currentDelegate = del;
                currentParameters = parameters;
                currentReturnObject = null;
                lastDelegateException = null;
                delegateAvailableEvent.Set();       // Signal the thread, method to execute
                delegateExecutedEvent.WaitOne();    // Wait for handshake that method has completed
                if (lastDelegateException != null)
                {
                    // An exception thrown by the delegate surfaces in the caller's thread rather
                    // than the message thread.
                    throw lastDelegateException;
                }
                obj = currentReturnObject;
            }
            return obj;
        }

        private void ThreadRun()
        {
            RebuildWaitEventList();
            if (startDelegate != null)
            {
                startDelegate();
            }
            bool running = true;
            while (running)
            {
                // wait for some event to trigger...
                int index;
                try
                {
                    // WaitAny returns the lowest signalled index, so stop, invoke and rebuild take
                    // precedence over callbacks, and earlier callbacks over later ones.
                    index = WaitHandle.WaitAny(waitHandles);
                }
                catch (ObjectDisposedException)
                {
                    // A timer removed on another thread was closed after this list was built;
                    // rebuild the list without it.
                    index = 2;
                }
                try
                {
                    switch (index)
                    {
                        case 0: // stopEvent
                            running = false;
                            // An Invoke caller already waiting still gets its delegate run.
                            if (delegateAvailableEvent.WaitOne(0))
                            {
                                ExecuteInvokedDelegate();
                            }
                            break;
                        case 1: // Invoked Delegate Run in this thread
                            ExecuteInvokedDelegate();
                            break;
                        case 2: // Rebuild wait event list
                            RebuildWaitEventList();
                            break;
                        default: // Handle async calls to delegates from callbacks
                            ExecuteAsynchronousDelegate(index);
                            break;
                    }   // end of main switch
                }
                catch (Exception)
                {
                }

            }   // end of while (running)

            if (stopDelegate != null)
            {
                stopDelegate();
            }
        }

        private void ExecuteInvokedDelegate()
        {
            try
            {
                // DynamicInvoke wraps exceptions thrown by the target in
                // TargetInvocationException; the inner exception is kept so Invoke rethrows the
                // original.
                currentReturnObject = currentDelegate.DynamicInvoke(currentParameters);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    lastDelegateException = ex.InnerException;
                }
                else
                {
                    lastDelegateException = ex;
                }
            }
            // Set whether or not the delegate threw, so the waiting Invoke caller is always
            // released.
            delegateExecutedEvent.Set();
        }

        private void ExecuteAsynchronousDelegate(int index)
        {
            // Indexes below firstTimerDelegate belong to the fixed events, and waitDelegates
            // matches the array WaitAny was given.
            if (index >= firstTimerDelegate && index < waitDelegates.Count)
            {
                if (waitDelegates[index] != null)
                {
                    // Cleared before the call so only a RemoveEventCallback made during this
                    // callback sets it.
                    delegateRemoved = false;
                    waitDelegates[index].Delegate(waitDelegates[index].Id);
                    if (delegateRemoved && rebuildHandleListEvent != null)     // A timer may have been removed from the callback to the timer
                    {
                        // Remove the callbacks before calling the callback again
                        rebuildHandleListEvent.Reset();             // Clear the flag that indicate rebuild handle list has been requested
                        RebuildWaitEventList();
                    }
                }
            }
        }

        private void RebuildWaitEventList()
        {
            lock (callbacks)
            {
                List<WaitHandle> handles = new List<WaitHandle>();
                handles.Add(stopEvent);
                handles.Add(delegateAvailableEvent);
                handles.Add(rebuildHandleListEvent);
                waitDelegates = new List<MessageThreadCallback>();
                // The three placeholders keep waitDelegates aligned with handles, so a WaitAny
                // index selects the matching callback directly.
                waitDelegates.Add(null);            // Placeholder index for stopEvent
                waitDelegates.Add(null);            // Placeholder index for delegateAvailableEvent
                waitDelegates.Add(null);            // Placeholder index for rebuildHandleListEvent
                // Always 3: the number of fixed events before the first callback handle.
                firstTimerDelegate = handles.Count;
                if (callbacks.Count > 0)
                {
                    bool useAll = false;
                    foreach (var callback in callbacks)
                    {
                        if (callback.Priority != DefaultPriority)
                        {
                            useAll = true;
                            break;
                        }
                    }
                    // Example: priorities 100, 50, 100 set useAll, and the sort yields 50, 100,
                    // 100, so WaitAny index 3 maps to the priority-50 callback. Lower values are
                    // waited on first.
                    if (useAll)
                    {
                        List<MessageThreadCallback> useCallbacks = new List<MessageThreadCallback>();
                        useCallbacks.AddRange(callbacks);
                        useCallbacks.Sort(((a, b) => a.Priority.CompareTo(b.Priority)));
                        foreach (var callback in useCallbacks)
                        {
                            handles.Add(callback.WaitEvent);
                            waitDelegates.Add(callback);
                        }
                    }
                    else
                    {
                        // All priorities are the default, so registration order is kept.
                        foreach (var callback in callbacks)
                        {
                            handles.Add(callback.WaitEvent);
                            waitDelegates.Add(callback);
                        }
                    }
                }
                // The array is replaced as a whole, and the loop reads it only at its next
                // WaitAny.
                waitHandles = handles.ToArray();
            }
        }

        public Thread Thread
        {
            get { return thread; }
        }

        private Thread thread;
        private ManualResetEvent stopEvent;
        private AutoResetEvent rebuildHandleListEvent;
        private WaitHandle[] waitHandles;
        private List<MessageThreadCallback> waitDelegates;
        private int firstTimerDelegate;

        private AutoResetEvent delegateAvailableEvent;
        private AutoResetEvent delegateExecutedEvent;
        private Delegate currentDelegate;
        private object[] currentParameters;
        private object currentReturnObject;
        private Exception lastDelegateException;
        private StartStopDelegate startDelegate;
        private StartStopDelegate stopDelegate;

        /// <summary>
        /// Set by RemoveEventCallback and checked after each callback, so a removal made inside a
        /// callback takes effect before the next wait.
        /// </summary>
        private bool delegateRemoved; // Used to track whether a timer has been removed from the thread
    }
}
