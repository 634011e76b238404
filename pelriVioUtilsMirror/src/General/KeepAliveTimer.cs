/*
 * Keeps one countdown per name in static maps that all instances share, guarded by a single lock.
 * The first instance for a name creates and starts the timer and runs the init callback. When the
 * interval passes, the tick handler removes that timer's entries and then runs its cleanup
 * callback, so each registered cleanup runs at most once.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace pelriVio.UtilsMirror.General
{
    public class KeepAliveTimer : IDisposable
    {
        private string name = "";
        private static Dictionary<string, Timer> timersByName = new Dictionary<string, Timer>();
        private static Dictionary<Timer, string> namesByTimer = new Dictionary<Timer, string>();
        private static Dictionary<Timer, CleanupFunction> cleanupFunctions = new Dictionary<Timer, CleanupFunction>();
        private static object thisLock = new object();

        public delegate void CleanupFunction();
        public delegate void InitFunction();

        /// <summary>
        /// If the name is already present, no second timer is started and initFunction is not run.
        /// Only Interval is set, which restarts a running System.Timers.Timer's countdown, so
        /// building another instance for the name keeps pushing the cleanup back.
        /// </summary>
        public KeepAliveTimer(string name, int milliseconds, InitFunction initFunction, CleanupFunction cleanupFunction)
        {
            lock (thisLock)
            {
                this.name = name;
                Timer timer = null;
                timersByName.TryGetValue(name, out timer);
                if (timer == null)
                {
                    timer = new Timer(milliseconds);
                    timersByName.Add(name, timer);
                    namesByTimer.Add(timer, name);
                    cleanupFunctions.Add(timer, cleanupFunction);
                    GC.KeepAlive(timer);

                    // Hook up the Elapsed event for the timer. 
                    timer.Elapsed += onTimedEvent;
                    timer.Start();

                    initFunction();
                }
                else
                {
                    timer.Interval = milliseconds;
                }
            }
        }

        /// <summary>
        /// Removes the shared timer for this name, even when other instances were built with the
        /// same name, and does not run the cleanup function.
        /// </summary>
        public void Dispose()
        {
            lock (thisLock)
            {
                Timer timer = null;
                timersByName.TryGetValue(name, out timer);
                deleteTimer(timer);
            }
        }

        private static void deleteTimer(Timer timer)
        {
            if (timer == null) return;
            String name = "";
            // The name is read before the reverse entry is removed, because it is the only link
            // back to the timersByName key.
            namesByTimer.TryGetValue(timer, out name);
            cleanupFunctions.Remove(timer);
            namesByTimer.Remove(timer);
            timer.Dispose();
            timersByName.Remove(name);
        }

        private static void onTimedEvent(Object source, ElapsedEventArgs e)
        {
            lock (thisLock)
            {
                Timer timer = source as Timer;
                CleanupFunction cleanupFunction = null;
                // A tick queued before the entry was removed (by an earlier tick or Dispose) finds
                // nothing to do.
                if (!cleanupFunctions.TryGetValue(timer, out cleanupFunction))
                    return;
                deleteTimer(timer);
                cleanupFunction();
            }
        }
    }
}
