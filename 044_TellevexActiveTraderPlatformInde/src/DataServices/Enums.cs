/*
 * Defines the kinds of history request and the lifecycle states a history cache item can be in.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public enum HistoryRequestType
    {
        Intraday,
        Historical,
        All

    }
    public enum HistoryCacheItemStatus
    {
        None,
        InFlight,
        HasError,
        Completed,
        Dirty
    }
}
