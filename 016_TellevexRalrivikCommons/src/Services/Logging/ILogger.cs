using System;
using System.ComponentModel;

namespace Tellevex.Ralrivik.Commons.Services.Logging
{
    /// <summary>
    /// Provides methods for logging to a logger.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Sets the severity level for the logger.
        /// </summary>
        /// <param name="minimumLevel">The level at which entries will be logged.</param>
        void SetSeverity(LogSeverity minimumLevel);

        /// <summary>
        /// Logs a message with the specified severity.
        /// </summary>
        /// <param name="severity">The severity at which to log the message.</param>
        /// <param name="source">The source of the message.</param>
        /// <param name="message">The message to log.</param>
        void Log(LogSeverity severity, string source, string message);

        /// <summary>
        /// Logs an exception message with the specified severity.
        /// </summary>
        /// <param name="severity">The severity at which to log the message.</param>
        /// <param name="source">The source of the message.</param>
        /// <param name="exception">The exception to log.</param>
        void Log(LogSeverity severity, string source, Exception exception);

        /// <summary>
        /// Logs a message with the specified severity and format.
        /// </summary>
        /// <param name="severity">The severity at which to log the message.</param>
        /// <param name="source">The source of the message.</param>
        /// <param name="messageTemplate">The message template.</param>
        /// <param name="arguments">The arguments to apply to the message template.</param>
        void LogFormat(LogSeverity severity, string source, string messageTemplate, params object[] arguments);
    }

    /// <summary>
    /// Enumerates the severity of a log entry.
    /// </summary>
    public enum LogSeverity : short
    {
        /// <summary>
        /// Indicates a most chatty type of logging.
        /// </summary>
        [Description("Indicates a most chatty type of logging.")]
        Verbose = 0,

        /// <summary>
        /// Indicates an informational log entry.
        /// </summary>
        [Description("Indicates an informational log entry.")]
        Information = 1,

        /// <summary>
        /// Indicates a warning.
        /// </summary>
        [Description("Indicates a warning.")]
        Warning = 2,

        /// <summary>
        /// Another name for <see cref="Warning"/>.
        /// </summary>
        Warn = Warning,

        /// <summary>
        /// Indicates a logic or technical error within the application.
        /// </summary>
        [Description("Indicates a logic or technical error within the application.")]
        Error = 3,

        /// <summary>
        /// Indicates a critical error that will cause the application to terminate.
        /// </summary>
        [Description("Indicates a critical error that will cause the application to terminate.")]
        Critical = 4
    }
}
