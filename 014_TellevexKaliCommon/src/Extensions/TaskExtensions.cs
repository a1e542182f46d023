using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Common.Extensions
{
    /// <summary>
    /// Helpers for tasks that are started and not awaited.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Observes a fire-and-forget task: an exception that ends it is written to the log (to the
        /// trace where the caller has no log) instead of being left unobserved. The task itself is
        /// handed back.
        /// </summary>
        public static Task ProcessExceptions(this Task task, ILog logger = null)
        {
            task.ContinueWith(t =>
            {
                foreach (var ex in t.Exception.Flatten().InnerExceptions)
                {
                    if (logger != null)
                    {
                        logger.Error("Unhandled exception in a background task", ex);
                    }
                    else
                    {
                        Trace.TraceError("Unhandled exception in a background task: {0}", ex);
                    }
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }
    }
}
