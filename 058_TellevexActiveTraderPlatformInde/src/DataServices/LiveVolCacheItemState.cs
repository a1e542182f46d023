using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public enum LiveVolCacheItemState
    {
        /// <summary>
        /// Inflight is zero, so a default value of this enum reads as a request still pending.
        /// </summary>
        Inflight = 0,
        Success,
        Failure,
        // The names callers use for the members above.
        Loaded = Success,
        NotAvailable = Failure
    }
}
