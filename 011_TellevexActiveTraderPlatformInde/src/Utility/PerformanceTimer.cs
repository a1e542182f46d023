using System;
using System.Diagnostics;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Helper class to help in logging time for execution to determine the
    /// problem areas
    /// </summary>
    public static class PerformanceTimer
    {
        /// <summary>
        /// One stopwatch is shared by every caller in the process, so a Start on one path resets
        /// any timing begun on another.
        /// </summary>
        private static Stopwatch _sw;

        static PerformanceTimer()
        {
            _sw = new Stopwatch();
        }

        /// <summary>
        /// Starts the stop watch timer
        /// </summary>
        public static void Start()
        {
            // Stopping first ends any running interval, so each Start measures from zero.
            Stop();
            _sw.Start();
        }

        /// <summary>
        /// Stops the stop watch timer
        /// </summary>
        public static void Stop()
        {
            if (_sw.IsRunning == true)
            {
                _sw.Stop();
                // Write runs before Reset so the elapsed time can still be read inside it.
                Write(null);
            }

            // Reset runs even when the watch was not running, so Stop always leaves it at zero.
            _sw.Reset();
        }

        /// <summary>
        /// Hook for writing a timing message; currently writes nothing.
        /// </summary>
        /// <param name="message"></param>
        public static void Write(string message)
        {
        }
    }

    /// <summary>
    /// Implements IDisposable pattern for usage with PerformanceTimer class.
    /// </summary>
    public class PerformanceTimerScope<T> : IDisposable
    {
        /// <summary>
        /// Placeholder for recording the time since the previous call; currently does nothing.
        /// </summary>
        public static void TimeSinceLast()
        {
           
        }

        /// <summary>
        /// Supporting syntatic sugar to reduce clutter.
        /// </summary>
        public static PerformanceTimerScope<T> TimeThis
        {
            get
            {
                // Each access creates a new scope, meant for a using block. Dispose currently
                // records nothing.
                return new PerformanceTimerScope<T>();
            }

        }

        private PerformanceTimerScope()
        {
           
        }

        /// <summary>
        /// IDisposable implementation.
        /// </summary>
        public void Dispose()
        {
           
        }

        /// <summary>
        /// Dispose overload taking the dispose flag; currently does nothing.
        /// </summary>
        /// <param name="dispose"></param>
        private void Dispose(bool dispose)
        {
        }
    }
}
