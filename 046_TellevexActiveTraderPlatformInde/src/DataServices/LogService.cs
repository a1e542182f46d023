using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using Abstractions;

    using BusinessObjects;

    using global::Microsoft.Win32;

    using NLog;
    using NLog.Config;
    using NLog.Targets;
    using NLog.Targets.Wrappers;

    using Utility;

    using ILog = Tellevex.Kali.Common.Abstractions.ILog;

    /// <summary>
    /// Used to register logging to external file.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConfigLog))]
    [Export(typeof(ILog))]
    public class LogService : ILog, IConfigLog, IDisposable
    {
        /// <summary>
        /// All values live under this subkey of HKEY_CURRENT_USER, so they are kept per Windows
        /// user.
        /// </summary>
        private const string KeyName = "SOFTWARE\\Example Vendor\\ActiveTraderPro";

        private const string TraceMasksKey = "TraceMasks";

        private const string DepthOfBookConflationRateKey = "DepthOfBookConflationRate";

        private const string TradeConflationRateKey = "TradeConflationRate";

        private const string OptionChainConflationRateKey = "OptionChainConflationRate";

        /// <summary>
        /// The default path.
        /// </summary>
        private const string DefaultPath = @"\Example Vendor\Active Trader\Logs";

        /// <summary>
        /// The logger
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// The trace listener
        /// </summary>
        private ConsoleTraceListener _consoleTraceListener;

        /// <summary>
        /// The default layout
        /// </summary>
        private string _defaultLayout;

        /// <summary>
        /// The default log file
        /// </summary>
        private string _defaultLogFile;

        /// <summary>
        /// Empty until the first Configure call completes.
        /// </summary>
        private string _location = string.Empty;

        private string _fileName = "Atp.log";

        private string _archivalFileName = "Atp.{#}.log";

        private string _logArchivalFile;

        /// <summary>
        /// Copied from the configuration file's file target; it stays 0 when there is none.
        /// </summary>
        private long _archiveAboveSize;

        /// <summary>
        /// Gets or sets the masks.
        /// </summary>
        /// <value>The masks.</value>
        public TraceMasks? Masks { get; private set; }

        /// <summary>
        /// Gets or sets the conflation rates.
        /// </summary>
        /// <value>The conflation rates.</value>
        public IDictionary<string, int> ConflationRates { get; private set; }

        /// <summary>
        /// Gets the location to log files.
        /// </summary>
        /// <value>The location.</value>
        public string Location
        {
            get 
            {
                return this._location;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is debug window enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is debug window enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDebugWindowEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is file log enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is file log enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsFileLogEnabled { get; set; }

        /// <summary>
        /// Configures the specified log file name.
        /// </summary>
        /// <param name="logFileName">Name of the log file.</param>
        /// <param name="traceMasks">Trace masks.</param>
        /// <param name="conflationRates">Conflation rates.</param>
        public void Configure(string logFileName, TraceMasks? traceMasks, IDictionary<string, int> conflationRates)
        {
            // A path copied from a configuration layout may be wrapped in single quotes, so they
            // are stripped before the path is used as a file name.
            if (this._defaultLogFile != null)
            {
                this._defaultLogFile = this._defaultLogFile.Replace("'", string.Empty);
            }

            if (!string.IsNullOrWhiteSpace(logFileName))
            {
                this._defaultLogFile = logFileName.Replace("'", string.Empty);
            }
            else
            {
                // With no usable file name the log goes under CommonApplicationData. For example,
                // "<common data>" + DefaultPath + "\Atp.log".
                this.SetDefaultPaths();
            }

            // A fresh configuration is built on every call and assigned wholesale below, so rules
            // and targets from the configuration file stop applying; only the values copied out in
            // GetConfigValues carry over.
            LoggingConfiguration loggingConfiguration = new LoggingConfiguration();

            // An empty rule lets the level loop below call EnableLoggingForLevel even when the
            // window is off. It is added to the configuration only when IsDebugWindowEnabled is
            // true.
            LoggingRule traceRule = new LoggingRule();

            if (this.IsDebugWindowEnabled)
            {
                // Configure can run more than once, so the check keeps the shared listener from
                // being registered twice.
                if (!System.Diagnostics.Trace.Listeners.Contains(this._consoleTraceListener))
                {
                    System.Diagnostics.Trace.Listeners.Add(this._consoleTraceListener);
                }

                TraceTarget traceTarget = new TraceTarget { Layout = this._defaultLayout };
                loggingConfiguration.AddTarget("Trace", traceTarget);

                traceRule = new LoggingRule("*", traceTarget);
            }

            LoggingRule fileRule = new LoggingRule();

            if (this.IsFileLogEnabled)
            {
                SessionModel sessionModel = Tellevex.Kali.Common.Util.ClassFactory.CreateInstance<SessionModel>();
                sessionModel.ApplicationLogLocation = _defaultLogFile;

                // The archive settings mean that once the file passes _archiveAboveSize bytes it
                // rolls into a single numbered archive, and older archives are dropped. ASCII
                // encoding writes non-ASCII characters as '?'.
                FileTarget fileTarget = new FileTarget
                {
                    FileName = this._defaultLogFile,
                    Layout = this._defaultLayout,                    
                    KeepFileOpen = true,
                    ArchiveAboveSize = _archiveAboveSize,
                    ArchiveFileName = _logArchivalFile,
                    ArchiveNumbering = ArchiveNumberingMode.Sequence,
                    MaxArchiveFiles = 1,
                    ConcurrentWrites = true,
                    Encoding = Encoding.ASCII
                };

                fileRule = new LoggingRule("*", fileTarget);

                // Up to 5000 pending messages are queued. Beyond that, new messages are dropped
                // rather than blocking the caller.
                AsyncTargetWrapper asyncTargetWrapper = new AsyncTargetWrapper
                {
                    QueueLimit = 5000,
                    OverflowAction = AsyncTargetWrapperOverflowAction.Discard, 
                    WrappedTarget = fileTarget
                };

                loggingConfiguration.AddTarget("File", asyncTargetWrapper);
            }

            if (traceMasks.HasValue)
            {
                string[] traceLevels = traceMasks.ToString().Split(new[] { ',' });
                int totalTraceLevels = traceLevels.Count();
                int enabledLogLevels = 0;
                bool traceSpecified = false;

                if (traceMasks.Value.HasFlag(TraceMasks.INFO))
                {
                    enabledLogLevels++;
                    fileRule.EnableLoggingForLevel(LogLevel.Info);
                    traceRule.EnableLoggingForLevel(LogLevel.Info);
                }

                if (traceMasks.Value.HasFlag(TraceMasks.WARN))
                {
                    enabledLogLevels++;
                    fileRule.EnableLoggingForLevel(LogLevel.Warn);
                    traceRule.EnableLoggingForLevel(LogLevel.Warn);
                }

                if (traceMasks.Value.HasFlag(TraceMasks.DEBUG))
                {
                    enabledLogLevels++;
                    fileRule.EnableLoggingForLevel(LogLevel.Debug);
                    traceRule.EnableLoggingForLevel(LogLevel.Debug);
                }

                if (traceMasks.Value.HasFlag(TraceMasks.ERROR))
                {
                    enabledLogLevels++;
                    fileRule.EnableLoggingForLevel(LogLevel.Error);
                    traceRule.EnableLoggingForLevel(LogLevel.Error);
                }

                if (traceMasks.Value.HasFlag(TraceMasks.FATAL))
                {
                    enabledLogLevels++;
                    fileRule.EnableLoggingForLevel(LogLevel.Fatal);
                    traceRule.EnableLoggingForLevel(LogLevel.Fatal);
                }

                if (traceMasks.Value.HasFlag(TraceMasks.TRACE))
                {
                    enabledLogLevels++;
                    traceSpecified = true;
                    fileRule.EnableLoggingForLevel(LogLevel.Trace);
                    traceRule.EnableLoggingForLevel(LogLevel.Trace);
                }

                // Trace is also switched on when TRACE is absent but the mask's string form lists
                // more entries than the six checks matched. A zero mask prints as one entry and
                // matches none, so 0 < 1 and Trace alone is enabled.
                if (!traceSpecified && enabledLogLevels < totalTraceLevels)
                {
                    fileRule.EnableLoggingForLevel(LogLevel.Trace);
                    traceRule.EnableLoggingForLevel(LogLevel.Trace);
                }
            }

            if (this.IsFileLogEnabled)          
            {
                loggingConfiguration.LoggingRules.Add(fileRule);
            }
            
            if (this.IsDebugWindowEnabled)          
            {
                loggingConfiguration.LoggingRules.Add(traceRule);
            }

            // Location reports the path the file target was given, including the fallback default.
            this._location = this._defaultLogFile;

            this.Masks = traceMasks;

            this.ConflationRates = conflationRates;

            // Activate configuration.
            LogManager.Configuration = loggingConfiguration;

            // The logger is taken only after the new configuration is active. Until the first
            // Configure finishes, _logger is null, which is why the logging methods check for
            // null.
            this._logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogService"/> class.
        /// </summary>
        public LogService()
        {
            // The listener must exist before Configure runs, because Configure adds it to the
            // trace listeners.
            this._consoleTraceListener = new ConsoleTraceListener();

            // The configuration file is read first so that registry values, read next, override
            // its paths and masks.
            this.GetConfigValues(LogManager.Configuration);

            bool isRegistryDataAvailable = this.GetRegistryValues();

            // An empty name makes Configure fall back to SetDefaultPaths. That happens when the
            // registry gave no log directory.
            this.Configure(isRegistryDataAvailable ? this._defaultLogFile : string.Empty, this.Masks, this.ConflationRates);
        }

        private void GetConfigValues(LoggingConfiguration config)
        {
            if (config == null || config.LoggingRules == null || config.AllTargets == null)
            {
                return;
            }

            // Levels from every rule are ORed together. A level name such as "Info" is upper-cased
            // to "INFO" so it matches the TraceMasks member. A name with no matching member makes
            // Enum.Parse throw.
            var levels = config.LoggingRules.SelectMany(loggingRule => loggingRule.Levels);

            foreach (var level in levels)
            {
                Masks = Masks == null ? (TraceMasks)Enum.Parse(typeof(TraceMasks), level.Name.ToUpper(), true) : Masks | (TraceMasks)Enum.Parse(typeof(TraceMasks), level.Name.ToUpper());
            }

            // Both switches start off. Only a file target turns file logging on, and nothing here
            // turns the debug window on.
            IsFileLogEnabled = false;
            IsDebugWindowEnabled = false;

            var targets = config.AllTargets.OfType<FileTarget>();

            // If there are several file targets, the last one's path, layout and archive settings
            // win.
            foreach (var target in targets)
            {
                IsFileLogEnabled = true;
                _defaultLogFile = target.FileName.ToString();
                this._defaultLayout = target.Layout.ToString();
                _archiveAboveSize = target.ArchiveAboveSize;
                _logArchivalFile = target.ArchiveFileName.ToString();
            }
        }

        private bool GetRegistryValues()
        {
            bool hasLogLocation = false;

            // A non-empty directory overrides the configured file and archive paths. It is also
            // the only thing that makes this method return true.
            var logLocation = DirectoryHelper.GetAppLogDirectory();

            var masks = GetTraceMasks();

            // The rates are read whether or not a log directory exists.
            ConflationRates = GetConflationRates();

            if (!string.IsNullOrEmpty(logLocation))
            {
                _defaultLogFile = string.Format("{0}\\{1}", logLocation, _fileName);
                _logArchivalFile = string.Format("{0}\\{1}", logLocation, _archivalFileName);

                hasLogLocation = true;
            }

            if (string.IsNullOrEmpty(masks))
            {
                return hasLogLocation;
            }

            var maskNames = masks.Split(new[] { ',' });

            if (!maskNames.Any())
            {
                return hasLogLocation;
            }

            // Registry masks replace, rather than add to, the masks from the configuration file.
            // The reset happens only when the stored string holds at least one entry.
            Masks = TraceMasks.None;

            foreach (var maskName in maskNames.ToList())
            {
                TraceMasks mask;

                // Names are matched case-sensitively, and unknown entries are skipped. If no entry
                // parses, Masks stays zero rather than null.
                if (!Enum.TryParse(maskName, false, out mask))
                {
                    continue;
                }

                Masks = Masks | mask;
            }

            return hasLogLocation;
        }

        private void SetDefaultPaths()
        {
            try
            {
                var commonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                this._defaultLogFile = string.Format("{0}{1}\\{2}", commonDataPath, DefaultPath, _fileName);
                _logArchivalFile = string.Format("{0}{1}\\{2}", commonDataPath, DefaultPath, _archivalFileName);
            }
            catch (Exception exception)
            {
                this._logger.ErrorException("Default path not set.", exception);
            }
        }

        /// <summary>
        /// Saves the trace masks.
        /// </summary>
        /// <param name="traceMasks">The trace masks.</param>
        public void SaveTraceMasks(TraceMasks? traceMasks)
        {
            // Null leaves the stored value unchanged.
            if (!traceMasks.HasValue)
            {
                return;
            }

            // Stored as the enum's name text, which GetRegistryValues splits on commas and parses
            // back.
            SetTraceMasks(traceMasks.Value.ToString());
        }

        /// <summary>
        /// Saves the conflation rates.
        /// </summary>
        /// <param name="conflationRates">The conflation rates.</param>
        public void SaveConflationRates(IDictionary<string, int> conflationRates)
        {
            if (conflationRates == null)
            {
                return;
            }

            SetConflationRates(conflationRates);
        }

        /// <summary>
        /// Determines whether the specified mask is enabled.
        /// </summary>
        /// <param name="tracemask">The tracemask.</param>
        /// <returns>
        ///   <c>true</c> if the specified mask is enabled; otherwise, <c>false</c>.
        /// </returns>
        public bool IsMaskEnabled(TraceMasks tracemask)
        {
            // A null mask set reports every flag as disabled.
            return Masks != null && Masks.Value.HasFlag(tracemask);
        }

        /// <summary>
        /// Configures the logger.
        /// </summary>
        public void ConfigureLogger(string className)
        {
         
        }

        /// <summary>
        /// Traces the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Trace(object message)
        {
            var traceMessage = message.ToString();

            // Empty or whitespace-only text is dropped without logging.
            if (!string.IsNullOrWhiteSpace(traceMessage) && this._logger != null)
            {
                this._logger.Trace(traceMessage);
            }
        }

        /// <summary>
        /// Traces the specified message with the exception.
        /// </summary>
        /// <param name="message">The text.</param>
        /// <param name="exception">The exception.</param>
        public void Trace(object message, Exception exception)
        {
            if (this._logger == null)
            {
                return;
            }

            // A non-string message is discarded, and only the exception is logged, at Error level,
            // with a fixed text. The same holds for each overload below that takes an exception.
            if (message is string)
            {
                this._logger.TraceException(message as string, exception);
            }
            else
            {
                this._logger.ErrorException("!!Invalid Object for message provided - providing default logging...", exception);
            }
        }

        /// <summary>
        /// Debugs the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Debug(object message)
        {
            if (this._logger != null)
            {
                this._logger.Debug(message);
            }
        }

        /// <summary>
        /// Debugs the specified message with the exception.
        /// </summary>
        /// <param name="message">The text.</param>
        /// <param name="exception">The exception.</param>
        public void Debug(object message, Exception exception)
        {
            if (this._logger == null)
            {
                return;
            }

            if (message is string)
            {
                this._logger.DebugException(message as string, exception);
            }
            else
            {
                this._logger.ErrorException("!!Invalid Object for message provided - providing default logging...", exception);
            }
        }

        /// <summary>
        /// Infoes the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Info(object message)
        {
            if (this._logger != null)
            {
                this._logger.Info(message);
            }
        }

        /// <summary>
        /// Infoes the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Info(object message, Exception exception)
        {
            if (this._logger == null)
            {
                return;
            }

            if (message is string)
            {
                this._logger.InfoException(message as string, exception);
            }
            else
            {
                this._logger.ErrorException("!!Invalid Object for message provided - providing default logging...", exception);
            }
        }

        /// <summary>
        /// Warns the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Warn(object message)
        {
            if (this._logger != null)
            {
                this._logger.Warn(message);
            }
        }

        /// <summary>
        /// Warns the specified message with the exception.
        /// </summary>
        /// <param name="message">The text.</param>
        /// <param name="exception">The exception.</param>
        public void Warn(object message, Exception exception)
        {
            if (this._logger == null)
            {
                return;
            }

            if (message is string)
            {
                this._logger.WarnException(message as string, exception);
            }
            else
            {
                this._logger.ErrorException("!!Invalid Object for message provided - providing default logging...", exception);
            }
        }

        /// <summary>
        /// Errors the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Error(object message)
        {
            if (this._logger != null)
            {
                this._logger.Error(message);
            }
        }

        /// <summary>
        /// Errors the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Error(object message, Exception exception)
        {
            if (this._logger == null)
            {
                return;
            }

            if (message is string)
            {
                this._logger.ErrorException(message as string, exception);
            }
            else
            {
                this._logger.ErrorException("!!Invalid Object for message provided - providing default logging...", exception);
            }
        }

        /// <summary>
        /// Fatals the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Fatal(object message)
        {
            if (this._logger != null)
            {
                this._logger.Fatal(message);
            }
        }

        /// <summary>
        /// Fatals the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public void Fatal(object message, Exception exception)
        {
            if (this._logger == null)
            {
                return;
            }

            if (message is string)
            {
                this._logger.FatalException(message as string, exception);
            }
            else
            {
                this._logger.ErrorException("!!Invalid Object for message provided - providing default logging...", exception);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is trace enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is trace enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsTraceEnabled
        {
            get
            {
                return this._logger.IsTraceEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is debug enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is debug enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDebugEnabled
        {
            get
            {
                return this._logger.IsDebugEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is error enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is error enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsErrorEnabled
        {
            get
            {
                return this._logger.IsErrorEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is fatal enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is fatal enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsFatalEnabled
        {
            get
            {
                return this._logger.IsFatalEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is information enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is information enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsInfoEnabled
        {
            get
            {
                return this._logger.IsInfoEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is warn enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is warn enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsWarnEnabled
        {
            get
            {
                return this._logger.IsWarnEnabled;
            }
        }

        /// <summary>
        /// Return the trace masks set in the registry.
        /// </summary>
        /// <returns>The trace mask</returns>
        private static string GetTraceMasks()
        {
            string masks = string.Empty;

            // CreateSubKey creates the per-user key when it is missing. An absent value reads as
            // null, which the caller treats like an empty string.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName, RegistryKeyPermissionCheck.ReadSubTree);

            if (key == null)
            {
                return masks;
            }

            // The cast expects a string value, which is what SetTraceMasks writes.
            masks = (string)key.GetValue(TraceMasksKey);

            return masks;
        }

        /// <summary>
        /// Set the appliation trace masks in the registry.
        /// </summary>
        /// <param name="data">The trace mask</param>
        private static void SetTraceMasks(string data)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (key == null)
            {
                return;
            }

            key.SetValue(TraceMasksKey, data, RegistryValueKind.String);
        }

        /// <summary>
        /// Set the conflation rates in the registry.
        /// </summary>
        /// <param name="conflationRates">The conflation rates</param>
        private static void SetConflationRates(IDictionary<string, int> conflationRates)
        {
            // An empty dictionary leaves the stored rates untouched.
            if (conflationRates == null || conflationRates.Count == 0)
            {
                return;
            }

            RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (key == null)
            {
                return;
            }

            // Only these three known keys are written; any other dictionary entries are ignored.
            // Values are stored as invariant-culture text so GetConflationRates can convert them
            // back regardless of the user's locale.
            if (conflationRates.ContainsKey(DepthOfBookConflationRateKey))
            {
                key.SetValue(DepthOfBookConflationRateKey, conflationRates[DepthOfBookConflationRateKey].ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
            }

            if (conflationRates.ContainsKey(TradeConflationRateKey))
            {
                key.SetValue(TradeConflationRateKey, conflationRates[TradeConflationRateKey].ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
            }

            if (conflationRates.ContainsKey(OptionChainConflationRateKey))
            {
                key.SetValue(OptionChainConflationRateKey, conflationRates[OptionChainConflationRateKey].ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
            }     
        }

        /// <summary>
        /// Returns the conflation rates from the registry.
        /// </summary>
        /// <returns>The conflation rates</returns>
        private static IDictionary<string, int> GetConflationRates()
        {
            // If the key cannot be opened, the dictionary is returned empty, without the three
            // keys.
            IDictionary<string, int> conflationRates = new Dictionary<string, int>(3);
            
            RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName, RegistryKeyPermissionCheck.ReadSubTree);

            if (key == null)
            {
                return conflationRates;
            }

            // A missing value arrives as a null string, which Convert.ToInt32 turns into 0. So the
            // dictionary always has all three keys once the key opens.
            conflationRates[DepthOfBookConflationRateKey] = Convert.ToInt32((string)key.GetValue(DepthOfBookConflationRateKey));
            conflationRates[TradeConflationRateKey] = Convert.ToInt32((string)key.GetValue(TradeConflationRateKey));
            conflationRates[OptionChainConflationRateKey] = Convert.ToInt32((string)key.GetValue(OptionChainConflationRateKey));

            return conflationRates;
        }

        #region IDisposable Members

        private bool _disposed;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Clearing the logger turns every later logging call into a no-op through the
                    // null checks.
                    this._logger = null;

                    if (this._consoleTraceListener != null)
                    {
                        // The listener is closed here because this instance created it.
                        this._consoleTraceListener.Close();
                        this._consoleTraceListener = null;
                    }                   
                }
            }

            this._disposed = true;
        }

        #endregion
    }
}
