/*
 * Runs the given callback when disposed, so a using block runs cleanup on exit; each Dispose call
 * runs it again.
 */
using System;

namespace pelriVio.UtilsMirror.General
{
    public class ScopeCleaner : IDisposable
    {
        public delegate void CleanupFunction();

        private CleanupFunction cleanupFunction = null;
        public ScopeCleaner(CleanupFunction cleanupFunction)
        {
            this.cleanupFunction = cleanupFunction;
        }

        public void Dispose()
        {
            cleanupFunction();
        }
    }
}
