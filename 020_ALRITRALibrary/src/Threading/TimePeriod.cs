using System;

namespace ALRITRA.Library.Threading
{
    /*
     * TimePeriod
     * 
     * This class uses Environment.TickCount to implement and times out.
     */
    public class TimePeriod
    {
        // Constants
        public const long TicksPerMilliSecond = 10000;
        public const long TicksPerSecond = TicksPerMilliSecond * 1000;

        // Data related items
        private int timeOutTicks;
        private int pauseCount;
        private int startPauseTicks;

        public TimePeriod()
        {
            this.timeOutTicks = Environment.TickCount;
        }

        /// <summary>
        /// Get property that returns true if the time has expired
        /// </summary>
        public bool HasElapsed
        {
            get
            {
                // The subtraction, rather than a direct comparison, stays correct when TickCount
                // wraps past int.MaxValue, as long as the period is shorter than about 24.8 days.
                // A paused period never counts as elapsed.
                return (pauseCount == 0) && ((Environment.TickCount - timeOutTicks) >= 0);
            }
        }
        
        /// <summary>
        /// Gets the number of ticks remaining.
        /// </summary>
        public long TicksRemaining
        {
            get
            {
                // Milliseconds, not TimeSpan ticks, despite the name. The value is negative once
                // the period has elapsed, and it does not account for a pause that is in progress.
                return timeOutTicks - Environment.TickCount;
            }
        }
        #region Initialisation Functions
        /// <summary>
        /// Initialise the timer with a time out in clock ticks.
        /// </summary>
        public void Initialise(int ticks)
        {
            timeOutTicks = Environment.TickCount + ticks;
        }

        /// <summary>
        /// Initialise the timer with a TimeSpan structure, which uses 100s of nanoSeconds as the base value
        /// </summary>
        /// <param name="timeSpan">Timespan value</param>

        public void Initialise(TimeSpan timeSpan)
        {
            // TimeSpan ticks are 100 ns, so for example 2.5 s is 25,000,000 ticks, which gives
            // 2500 ms.
            long millisecs = timeSpan.Ticks / TicksPerMilliSecond;
            // The int limit on the duration is about 24.8 days. Negative values are not rejected,
            // and a negative duration counts as already elapsed.
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod Initialise(TimeSpan): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;
        }

        /// <summary>
        /// Initialise the timer with an elapsed time in seconds as an double value. 
        /// </summary>
        public void InitialiseFromSeconds(double seconds)
        {
            long millisecs = (long)((seconds * 1.0) * 1000.0);
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod InitialiseFromSeconds(double): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;

        }

        /// <summary>
        /// Initialise the timer with an elapsed time in seconds as an int value. 
        /// </summary>
        public void InitialiseFromSeconds(int seconds)
        {
            long millisecs = (long)seconds * 1000;
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod InitialiseFromSeconds(int): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;

        }
        /// <summary>
        /// Initialise the timer with an elapsed time in milliseconds as an long value. 
        /// </summary>
        public void InitialiseFromMilliseconds(long milliseconds)
        {
            long millisecs = milliseconds;
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod InitialiseFromMilliseconds(long): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;

        }

        /// <summary>
        /// Initialise the timer with an elapsed time in minutes as an double value. 
        /// </summary>
        public void InitialiseFromMinutes(double minutes)
        {
            long millisecs = (long)((minutes * 60) * 1000.0);
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod InitialiseFromMinutes(double): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;

        }

        /// <summary>
        /// Initialise the timer with an elapsed time in minutes as an int value. 
        /// </summary>
        public void InitialiseFromMinutes(int minutes)
        {
            long millisecs = (long)minutes * (long)60000;
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod InitialiseFromMinutes(int): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;

        }

        /// <summary>
        /// Initialise the timer with an elapsed time in hours as an double value. 
        /// </summary>
        public void InitialiseFromHours(double hours)
        {
            long millisecs = (long)((hours * 3600.0 * 1000.0));
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod InitialiseFromHours(double): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;

        }

        /// <summary>
        /// Initialise the timer with an elapsed time in hours as an int value. 
        /// </summary>
        public void InitialiseFromHours(int hours)
        {
            long millisecs = (long)hours * (long)3600000;
            if (millisecs > int.MaxValue)
            {
                throw new Exception("TimePeriod InitialiseFromHours(int): duration too long");
            }
            timeOutTicks = Environment.TickCount + (int)millisecs;

        }
        #endregion

        /// <summary>
        /// This function can be called to halt the time out process. It can be restarted with the Unpause function.
        /// </summary>
        public void Pause()
        {
            // Pauses nest. Only the first Pause records the start time.
            if (pauseCount++ == 0)
            {
                startPauseTicks = Environment.TickCount;
            }
        }

        /// <summary>
        /// This function can be called to unpause the process but only when all calls to Pause have been matched by a call to Unpause
        /// </summary>
        public bool Unpause()
        {
            if (pauseCount > 0)
            {
                if (--pauseCount == 0)
                {
                    int endPauseTicks = Environment.TickCount;
                    // Pushes the deadline back by the total length of the pause. For example, a
                    // 1000 ms pause moves the deadline 1000 ms later.
                    timeOutTicks += (endPauseTicks - startPauseTicks);
                }
            }
            // Returns true when the period is no longer paused. Extra calls to Unpause are
            // ignored.
            return pauseCount == 0;
        }

    }
}
