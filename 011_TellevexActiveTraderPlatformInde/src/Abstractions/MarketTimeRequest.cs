/*
 * Carries one MarketTimes value as a request object; the constructor sets RequestedPeriod, which
 * stays publicly settable afterwards.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions
{
    public class MarketTimeRequest
    {
        public MarketTimes RequestedPeriod { get; set; }
        public MarketTimeRequest(MarketTimes requestedPeriod)
        {
            RequestedPeriod = requestedPeriod;
        }
    }
}
