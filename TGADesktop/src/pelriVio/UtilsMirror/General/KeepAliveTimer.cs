/*
 * Keeps one-shot named timers alive by holding them in static dictionaries. The constructor
 * creates and starts a timer the first time a name is used, and then runs initFunction. On the
 * first Elapsed event, the timer is removed and disposed, and then its cleanup runs. Dispose
 * removes the timer without running cleanup. One static lock serialises all of these steps.
 */
using System.Collections.Generic;
using System.Timers;

namespace pelriVio.UtilsMirror.General
{
    /// <summary>
    /// Using this timer prevents the GC from destroying it.
    /// </summary>
    public class KeepAliveTimer : System.IDisposable
    {
        public delegate void CleanupFunction();
        public delegate void InitFunction();

        private string name = "";

        private static Dictionary<string, System.Timers.Timer> timersByName = new Dictionary<string, System.Timers.Timer>();
        private static Dictionary<System.Timers.Timer, string> namesByTimer = new Dictionary<System.Timers.Timer, string>();
        private static Dictionary<System.Timers.Timer, CleanupFunction> cleanupFunctions = new Dictionary<System.Timers.Timer, CleanupFunction>();
        private static object thisLock = new object();

        public KeepAliveTimer(string name, int milliseconds, InitFunction initFunction, CleanupFunction cleanupFunction)
        {
            lock (thisLock)
            {
                this.name = name;

                System.Timers.Timer timer = null;
                timersByName.TryGetValue(name, out timer);

                // A name that is already registered only gets a new interval. Its initFunction is
                // not run, and the new cleanup is ignored.
                if (timer == null)
                {
                    timer = new System.Timers.Timer(milliseconds);
                    timersByName.Add(name, timer);
                    namesByTimer.Add(timer, name);
                    cleanupFunctions.Add(timer, cleanupFunction);
                    System.GC.KeepAlive(timer);
                    timer.Elapsed += new System.Timers.ElapsedEventHandler(onTimedEvent);
                    timer.Start();
                    // The lock is still held here, so an event that fires early waits until init
                    // has finished.
                    initFunction.Invoke();
                }
                else
                {
                    timer.Interval = milliseconds;
                }
            }
        }

        public void Dispose()
        {
            lock (thisLock)
            {
                System.Timers.Timer timer = null;
                timersByName.TryGetValue(name, out timer);

                deleteTimer(timer);
            }
        }

        /// <summary>
        /// Callers must hold thisLock, because this method edits all three shared dictionaries.
        /// </summary>
        private static void deleteTimer(System.Timers.Timer timer)
        {
            if (timer == null)
            {
                return;
            }

            string name = "";
            namesByTimer.TryGetValue(timer, out name);

            cleanupFunctions.Remove(timer);
            namesByTimer.Remove(timer);

            timer.Dispose();
            timersByName.Remove(name);

        }

        private static void onTimedEvent(object source, ElapsedEventArgs e)
        {
            lock (thisLock)
            {
                System.Timers.Timer timer = source as System.Timers.Timer;
                CleanupFunction cleanupFunction = null;
                // A timer already removed (by Dispose or its first event) has nothing left to run.
                if (!cleanupFunctions.TryGetValue(timer, out cleanupFunction))
                {
                    return;
                }

                // The timer is removed before cleanup runs. The lock can be re-entered, so a
                // cleanup that constructs a timer with the same name gets a new timer.
                deleteTimer(timer);
                
                cleanupFunction.Invoke();
            }
        }
    }
}
