using System.Diagnostics;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils
{
    /// <summary>
    /// Monotonic tick clock shared by publishers and receivers. Stopwatch ticks come from the
    /// system's monotonic clock, so stamps taken in two processes on one host compare.
    /// </summary>
    public static class HighResolutionCounter
    {
        /// <summary>
        /// Ticks per second.
        /// </summary>
        public static long Frequency
        {
            get { return Stopwatch.Frequency; }
        }

        /// <summary>
        /// The current tick.
        /// </summary>
        public static long GetTickCount()
        {
            return Stopwatch.GetTimestamp();
        }
    }
}
