/*
 * Starts a stopwatch when constructed and stops it when disposed, so it measures the span of a
 * using block.
 */
using Autodesk.Revit.DB;
using System;
using System.Diagnostics;

namespace pelriVio.UtilsMirror.General
{
    public class StopWatch : IDisposable
    {
        private Stopwatch stopwatch;
        private string timerName = "";

        public StopWatch(string timerName)
        {
            this.timerName = timerName;
            stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
        }

        public void Dispose()
        {
            // A second Dispose leaves the already stopped watch as it is.
            stopwatch.Stop();
        }
    }
}
