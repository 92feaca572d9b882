/*
 * Times a scope. The constructor starts a named Stopwatch, and Dispose stops it when a using block
 * ends.
 */
using System.Diagnostics;

namespace pelriVio.UtilsMirror.General
{
    /// <summary>
    /// Metrics utility class.
    /// </summary>
    public class StopWatch : System.IDisposable
    {
        private Stopwatch stopwatch;
        private string timerName = "";

        public StopWatch(string timerName)
        {
            this.timerName = timerName;
            stopwatch = new Stopwatch();
            stopwatch.Start();
        }

        public void Dispose()
        {
            stopwatch.Stop();
        }
    }
}
