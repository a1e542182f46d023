/*
 * Implements the application logger exported through MEF. Each call builds one invariant-culture
 * line stamped with local time and appends it to a file in the user's per-assembly isolated
 * storage. The exception overload turns the exception into text and writes it through the same
 * path. A static lock makes writes from threads in this process one at a time.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using Tellevex.Ralrivik.Commons.Services.Logging;

namespace Tellevex.OptionsCalculator.Common.Services
{
    /// <summary>
    /// The calculator's log: one line per entry ("time severity source: message"), appended to
    /// OptionsCalculator.log in the user's isolated storage.
    /// </summary>
    [Export(typeof(IApplicationLogger))]
    public class IsolatedStorageLogger : IApplicationLogger
    {
        private const string LogFileName = "OptionsCalculator.log";
        /// <summary>
        /// The lock is static so every logger instance shares it, because they all write the same
        /// file.
        /// </summary>
        private static readonly object SyncRoot = new object();

        public void Log(LogSeverity severity, string source, string message)
        {
            var line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, severity, source, message);
            lock (SyncRoot)
            {
                // Store, stream and writer are opened and disposed for each entry, so every line
                // is flushed before the lock is released. FileMode.Append creates the file when it
                // does not exist.
                using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
                using (var stream = new IsolatedStorageFileStream(LogFileName, FileMode.Append, FileAccess.Write, store))
                using (var writer = new StreamWriter(stream))
                {
                    writer.WriteLine(line);
                }
            }
        }

        public void Log(LogSeverity severity, string source, Exception exception)
        {
            // A null exception logs an empty message instead of throwing.
            Log(severity, source, exception == null ? string.Empty : exception.ToString());
        }
    }
}
