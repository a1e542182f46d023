/*
 * Recomputes the gain or loss of every tax lot from one set of last, ask and bid prices plus a
 * conversion ratio, always passing the fixed flag "L" to CalculateGainLoss.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class WatchListTaxLotExtensions
    {
        public static void UpdateUnrealizedGainLoss(this IEnumerable<TaxLot> taxLots, string securityCode, double lastPrice, double askPrice, double bidPrice, double conversionRatio)
        {
            foreach(var taxLot in taxLots)
            {
                taxLot.CalculateGainLoss(securityCode, lastPrice, askPrice, bidPrice, conversionRatio, "L");
            }
        }
    }
}
