using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions
{
	/// <summary>
	/// Each member is a distinct bit, so masks combine with | and test with HasFlag. Adding a
	/// member also adds a checkbox, because the dialog enumerates every value.
	/// </summary>
	[Flags]
	public enum TraceMasks
	{
		/// <summary>
		/// Mask bit used for all trace logging - use this bit to indicate that a message should always be written to
		/// the trace log
		/// </summary>
		TRACE = 1 << 0,

		/// <summary>
		/// Mask bit used for Debug, or more verbose logging
		/// </summary>
		DEBUG = 1 << 1,

		/// <summary>
		/// Mask bit used for Info or more verbose logging
		/// </summary>
		INFO = 1 << 2,

		/// <summary>
		/// Mask bit used for Warn or more verbose logging
		/// </summary>
		WARN = 1 << 3,

		/// <summary>
		/// Mask bit used for Error logging only
		/// </summary>
		ERROR = 1 << 4,

		/// <summary>
		/// Mask bit used for Fatal only logging
		/// </summary>
		FATAL = 1 << 5,

		/// <summary>
		/// Mask bit used to log chart status messages that are very verbose...
		/// </summary>
		CHARTDBG = 1 << 6,

		/// <summary>
		/// Mask bit used to log performance messages from core code
		/// </summary>
		PERFORMANCE = 1 << 7,

        /// <summary>
        /// Mask bit used to log complete contents of messages in summary
        /// </summary>
        SUMMARY = 1 << 8,

        /// <summary>
        /// Mask bit used to log complete contents of messages in detail
        /// </summary>
        DETAIL = 1 << 9,

        /// <summary>
        /// Mask bit used for Alert tracking
        /// </summary>
        ALERTDETAIL = 1 << 10,

		/// <summary>
		/// Mask bit used for News tracking
		/// </summary>
		NEWSDETAIL = 1 << 11,

		DATA_EXCHANGE = 1 << 12,

		DATALOG = 1 << 13,

		Alerts = 1 << 14,

		DataServicesRequests = 1 << 15,

		History = 1 << 16,

		PriceServer = 1 << 17,

		CONTENT_SERVICES = 1 << 18,

		None = 0,

		// The names callers use for the masks above.
		Debug = DEBUG,
		TimingInfo = PERFORMANCE,
		MiddlewareApiCallbackDataSummary = SUMMARY,
		MiddlewareApiCallbackDataDetail = DETAIL,
		LogMask12 = DATA_EXCHANGE,
		DataServices = DataServicesRequests
	}

    /// <summary>
    /// Masks and ConflationRates may be null. Consumers treat a null mask as no trace levels
    /// selected and skip conflation rates that are absent.
    /// </summary>
    public interface IConfigLog
    {
        /// <summary>
        /// Configure the log
        /// </summary>
        /// <param name="logFileName"></param>
        /// <param name="traceMasks"></param>
        /// <param name="conflationRates"></param>
        void Configure(string logFileName, TraceMasks? traceMasks, IDictionary<string, int> conflationRates);

        /// <summary>
        /// Get the current log trace masks
        /// </summary>
        TraceMasks? Masks { get; }

        /// <summary>
        /// Get the dictionary of selected conflationRates
        /// </summary>
        IDictionary<string, int> ConflationRates { get; }

        /// <summary>
        /// Get the current log file folder (directory)
        /// </summary>
        string Location { get; }

        /// <summary>
        /// Get/Set whether the log window is enabled
        /// </summary>
        bool IsDebugWindowEnabled { get; set; }
		
        /// <summary>
        /// Get/Set whether file logging is enabled
        /// </summary>
        bool IsFileLogEnabled { get; set; }

        /// <summary>
        /// Save the current trace masks
        /// </summary>
        /// <param name="traceMasks"></param>
        void SaveTraceMasks(TraceMasks? traceMasks);

        /// <summary>
        /// Save the current conflation rates
        /// </summary>
        /// <param name="conflationRates"></param>
        void SaveConflationRates(IDictionary<string, int> conflationRates);

        /// <summary>
        /// Find out if a particular mask is enabled
        /// </summary>
        /// <param name="tracemask"></param>
        /// <returns></returns>
        bool IsMaskEnabled(TraceMasks tracemask);
    }
}
