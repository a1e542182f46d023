using System;
using Solvenor.Infrastructure.Logger;
using Solvenor.Commons.Enums;
using Tellevex.Kali.Common.Abstractions;
using System.Reflection;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Logger wrapper for base http-service
    /// </summary>
    internal class OldLoggerWrapper : ILogger
    {
        /// <summary>
        /// Calls are forwarded here unchanged apart from the method-name prefix, so any filtering
        /// or formatting rules belong to the wrapped log.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// The log is not null-checked here, so passing null only fails on the first logging call.
        /// </summary>
        public OldLoggerWrapper(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Currently unused. Exists to satisfy the old logger interface
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public int SetTraceMask(TraceMask level)
        {
            // The mask is ignored and the call always returns 0, so changing levels through this
            // wrapper has no effect.
            return 0;
        }

        /// <summary>
        /// Currently unused. Exists to satisfy the old logger interface
        /// </summary>
        /// <returns></returns>
        public int GetTraceMask()
        {
            // Always 0, whatever mask was passed to SetTraceMask.
            return 0;
        }

        /// <summary>
        /// Logs a debugging message
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <remarks>
        /// Messages at this level are typically for development/testing
        /// </remarks>
        public void Debug(MethodBase info, string message)
        {
            // The text is prefixed with the calling method's name, so "Load" and "started" become
            // "Load: started". A null info throws here.
            _log.Debug(info.Name + ": " + message);
        }

        /// <summary>
        /// Logs an info message
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <remarks>
        /// Messages at this level should only reference significant events such as
        /// logon and session initialization
        /// </remarks>
        public void Info(MethodBase info, string message)
        {
            _log.Info(info.Name + ": " + message);
        }

        /// <summary>
        /// Logs a warning message
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <remarks>
        /// This level is used to indicate less severe errors that may
        /// cause incorrect behavior, but are not serious enough to cause
        /// a program error and quit.
        /// </remarks>
        public void Warn(MethodBase info, string message)
        {
            _log.Warn(info.Name + ": " + message);
        }

        /// <summary>
        /// Logs an error message
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <remarks>
        /// This log is useful in catch blocks, but calling it doesn't necessarily mean
        /// a program error is in progress
        /// </remarks>
        public void Error(MethodBase info, string message)
        {
            _log.Error(info.Name + ": " + message);
        }

        /// <summary>
        /// Logs an error message and an exception
        /// </summary>
        /// <param name="info"></param>
        /// <param name="exception"></param>
        /// <remarks>
        /// This level is meant to be used when the application is in the same state it was before
        /// the exception occured.
        /// </remarks>
        public void Error(MethodBase info, Exception exception)
        {
            // The text is only the method name and ": ", so the exception object carries all the
            // detail.
            _log.Error(info.Name + ": ", exception);
        }

        /// <summary>
        /// Logs a fatal error message
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        /// <remarks>
        /// This log priority should be used to indicate a program error where the application
        /// cannot continue (and will likely shut down soon).
        /// </remarks>
        public void Fatal(MethodBase info, string message)
        {
            _log.Fatal(info.Name + ": " + message);
        }

        /// <summary>
        /// Logs a fatal error message and an exception
        /// </summary>
        /// <param name="info"></param>
        /// <param name="exception"></param>
        /// <remarks>
        /// This level is meant to be used when the application is NOT in the same state it was before
        /// the exception occured, so the application will likely shut down.
        /// </remarks>
        public void Fatal(MethodBase info, Exception exception)
        {
            // Same layout as the Error overload that takes an exception: only the method name as
            // text, and the exception passed through.
            _log.Fatal(info.Name + ": ", exception);
        }

        /// <summary>
        /// Logs a message at the given trace level
        /// </summary>
        public void Log(TraceMask level, MethodBase info, string message)
        {
            // Levels not listed below are dropped silently rather than mapped to a default.
            switch (level)
            {
                case TraceMask.Information:
                    Info(info, message);
                    break;
                case TraceMask.Warning:
                    Warn(info, message);
                    break;
                case TraceMask.Debug:
                    Debug(info, message);
                    break;
                case TraceMask.Error:
                    Error(info, message);
                    break;
                case TraceMask.FatalError:
                    Fatal(info, message);
                    break;
            }
        }
    }

}
