using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The spread strategy reply of OptionChainSpreadDataEndpoint as OptionChainService parses it:
    /// the spread groups (one chain row each) and the filters the service selected.
    /// </summary>
    public class SpreadData
    {
        public string Symbol { get; set; }

        public string StrategyName { get; set; }

        public int LegCount { get; set; }

        public List<SpreadGroup> SpreadGroupList { get; set; }

        public string SelectedStrikeFilter { get; set; }

        public double SelectedOffsetFilter { get; set; }

        public List<double> OffsetFilters { get; set; }

        public DateTime SelectedExpirationFilter { get; set; }

        public DateTime EndExpirationDate { get; set; }

        public List<DateTime> ExpirationFilters { get; set; }
    }

    /// <summary>
    /// The spreads of one chain row (for a straddle the call and the put spread).
    /// </summary>
    public class SpreadGroup
    {
        public List<Spread> SpreadList { get; set; }
    }

    /// <summary>
    /// One spread: its side ("Call"/"Put") and its legs.
    /// </summary>
    public class Spread
    {
        public string SubType { get; set; }

        public List<OptionLeg> Legs { get; set; }
    }
}
