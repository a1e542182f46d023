namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The outcome of a service request (ResponseWrapper.Status): Success, or Failure (also named
    /// Error, which callers test) when the reply carries an error or cannot be read; the data
    /// services also report a Warning that still carries data, data answered from the cache
    /// (Cached), an empty answer (NoData) and a request canceled before its answer (Canceled).
    /// </summary>
    public enum ResponseStatusCode
    {
        Success,
        Failure,
        Warning,
        Cached,
        NoData,
        Canceled,
        EventsPending,
        Blocked,
        InProgress,
        Pending,
        InvalidRequest,
        PartialSuccess,
        PriceTriggersUnavailable,
        UNKNOWN,
        DataUpdated,
        // The names callers use for the members above.
        Ok = Success,
        OK = Success,
        SUCCESS = Success,
        S = Success,
        Successful = Success,
        Complete = Success,
        Completed = Success,
        Succeeded = Success,
        SuccessResponse = Success,
        SuccessDataReady = Success,
        Filtered = Success,
        F = Failure,
        FAILURE = Failure,
        Fail = Failure,
        Failed = Failure,
        FAIL = Failure,
        Error = Failure,
        ERROR = Error,
        ErrorResponse = Error,
        Exception = Error,
        EXCEPTION = Error,
        INTERNAL_ERROR = Error,
        Fault = Error,
        InternalServerError = Error,
        SystemError = Error,
        APPLICATION_ERROR = Error,
        WARNING = Warning,
        W = Warning,
        Warn = Warning,
        WarningFromDatasource = Warning,
        InformationOrWarning = Warning,
        CACHE = Cached,
        Cache = Cached,
        CACHED = Cached,
        SuccessDataCached = Cached,
        CachedSuccess = Cached,
        Cancelled = Canceled,
        ResponseCanceled = Canceled,
        OKWithWarning = PartialSuccess,
        SuccessWithErrors = PartialSuccess,
        PARTIAL_SUCCESS = PartialSuccess,
        SuccessfulWithWarnings = PartialSuccess,
        NoDataFound = NoData,
        NotFound = NoData,
        None = NoData
    }
}
