namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The outcome of a service request (ResponseWrapper.Status): Success, or Failure when the
    /// reply carries an error or cannot be read; the data services also report a server Error, a
    /// Warning that still carries data, data answered from the cache (Cached), an empty answer
    /// (NoData) and a request canceled before its answer (Canceled).
    /// </summary>
    public enum ResponseStatusCode
    {
        Success,
        Failure,
        Error,
        Warning,
        Cached,
        NoData,
        Canceled
    }
}
