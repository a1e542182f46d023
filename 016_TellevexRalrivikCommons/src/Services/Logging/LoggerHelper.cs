using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tellevex.Ralrivik.Commons.Services.Logging
{
    /// <summary>
    /// Helpers for naming the source of a log entry.
    /// </summary>
    public static class LoggerHelper
    {
        /// <summary>
        /// Gets the full name ("Namespace.Type.Method") of the method that called this one, or
        /// of a method further up the call stack.
        /// </summary>
        /// <param name="framesToSkip">callers to skip above the direct caller (0 for the caller itself)</param>
        /// <returns>the method's full name, or an empty string when the stack is shorter</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethodFullName(int framesToSkip = 0)
        {
            var frame = new StackFrame(1 + framesToSkip, false);
            MethodBase method = frame.GetMethod();
            if (method == null)
            {
                return string.Empty;
            }

            return method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;
        }
    }
}
