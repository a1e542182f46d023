/*
 * Declares the program's logging contract: six levels from Trace to Fatal, each taking any object
 * as the message with or without an exception, and one flag per level telling whether that level
 * is enabled.
 */
using System;

namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// The program's logger. A message with an exception is logged together with that exception.
    /// </summary>
    public interface ILog
    {
        void Trace(object message);
        void Trace(object message, Exception exception);
        void Debug(object message);
        void Debug(object message, Exception exception);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);

        /// <summary>
        /// A caller can test these flags before building a message for that level.
        /// </summary>
        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
    }
}
