/*
 * Holds the criteria for a spread data request as settable properties with no defaults; the expiry
 * dates and strike filter are passed as text, and Offset is the only numeric field.
 */
using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class SpreadDataRequest
    {
        public String Symbol { get; set; }
        public String StrategyName { get; set; }
        public String StartExpiryDate { get; set; }
        public String EndExpiryDate { get; set; }
        public String Exchange { get; set; }
        public double Offset { get; set; }
        public String StrikeFilter { get; set; }
    }
}
