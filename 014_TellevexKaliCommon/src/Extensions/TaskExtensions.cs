using System;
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
        /// Observes a fire-and-forget task: an exception that ends it is written to the log
        /// instead of being left unobserved. The task itself is handed back.
        /// </summary>
        public static Task ProcessExceptions(this Task task, ILog logger)
        {
            task.ContinueWith(t =>
            {
                foreach (var ex in t.Exception.Flatten().InnerExceptions)
                {
                    logger.Error("Unhandled exception in a background task", ex);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }
    }
}
