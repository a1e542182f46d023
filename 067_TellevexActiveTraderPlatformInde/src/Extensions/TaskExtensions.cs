using System.Diagnostics;
using System.Threading.Tasks;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    /// <summary>
    /// Extensions to tasks that are started and not awaited
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Observes the task: an exception that ends it is written to the trace instead of being left
        /// unobserved. The task itself is handed back.
        /// </summary>
        /// <param name="task">the task</param>
        /// <returns>the same task</returns>
        public static Task ProcessExceptions(this Task task)
        {
            task.ContinueWith(t =>
            {
                foreach (var ex in t.Exception.Flatten().InnerExceptions)
                {
                    Trace.TraceError("Unhandled exception in a background task: {0}", ex);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }
    }
}
