/*
 * Each overload builds one string from the method and the message and passes it, with any
 * exception, to the ILog method of the same level. The method is usually the caller's own; for a
 * method Save declared in PreferenceService, the message "done" is written as
 * "PreferenceService.Save: done".
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    using System;
    using System.Reflection;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// ILog calls that name the method logging: the message is written as
    /// "Type.Method: message".
    /// </summary>
    public static class LogExtensions
    {
        public static void Trace(this ILog log, MethodBase method, object message) { log.Trace(Format(method, message)); }

        public static void Trace(this ILog log, MethodBase method, object message, Exception exception) { log.Trace(Format(method, message), exception); }

        public static void Debug(this ILog log, MethodBase method, object message) { log.Debug(Format(method, message)); }

        public static void Debug(this ILog log, MethodBase method, object message, Exception exception) { log.Debug(Format(method, message), exception); }

        public static void Info(this ILog log, MethodBase method, object message) { log.Info(Format(method, message)); }

        public static void Info(this ILog log, MethodBase method, object message, Exception exception) { log.Info(Format(method, message), exception); }

        public static void Warn(this ILog log, MethodBase method, object message) { log.Warn(Format(method, message)); }

        public static void Warn(this ILog log, MethodBase method, object message, Exception exception) { log.Warn(Format(method, message), exception); }

        public static void Error(this ILog log, MethodBase method, object message) { log.Error(Format(method, message)); }

        public static void Error(this ILog log, MethodBase method, object message, Exception exception) { log.Error(Format(method, message), exception); }

        public static void Fatal(this ILog log, MethodBase method, object message) { log.Fatal(Format(method, message)); }

        public static void Fatal(this ILog log, MethodBase method, object message, Exception exception) { log.Fatal(Format(method, message), exception); }

        /// <summary>
        /// A null method logs only the message, and a null message is converted by Convert.ToString
        /// to an empty string.
        /// </summary>
        private static string Format(MethodBase method, object message)
        {
            if (method == null)
            {
                return Convert.ToString(message);
            }
            // A method with no declaring type gets no type prefix, so Save gives "Save: done".
            string type = method.DeclaringType != null ? method.DeclaringType.Name + "." : string.Empty;
            // A null message with a method still gives the prefix, since string.Format writes null
            // as empty: "PreferenceService.Save: ".
            return string.Format("{0}{1}: {2}", type, method.Name, message);
        }
    }
}
