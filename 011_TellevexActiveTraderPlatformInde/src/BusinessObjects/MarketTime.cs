/*
 * Groups the pre-market, regular and post-market time ranges of a trading day as settable
 * properties.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class MarketTime
    {
        public MarketTimeRange PreMarketHours { get; set; }

        public MarketTimeRange MarketHours { get; set; }

        public MarketTimeRange PostMarketHours { get; set; }

        public MarketTime()
        {
            
        }
    }
}
