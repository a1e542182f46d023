/*
 * A plain settable description of one route: its names and routing code, flags for the order
 * types, conditions and times in force it accepts, and its session times. Trade.SetMarketPlaceData
 * switches on the Day, GTC and limit flags. Trade.SortRoutes orders lists of routes by
 * Marketplace.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// A route (marketplace) a directed trade may be sent to: its names and routing code, the order
    /// types, conditions and times in force it accepts, and its session times (MarketplaceDataEndpoint).
    /// </summary>
    public class MarketplaceData
    {
        public string Marketplace { get; set; }
        public string MarketplaceFullName { get; set; }
        public string ExchangeName { get; set; }
        public string RoutingCode { get; set; }

        /// <summary>
        /// All flags start false. Nothing here derives one from another, so a caller must set every
        /// capability a route has.
        /// </summary>
        public bool IsMarketAccepted { get; set; }
        public bool IsLimitAccepted { get; set; }
        public bool IsStopLimitAccepted { get; set; }
        public bool IsTrailingStopAccepted { get; set; }
        public bool IsTrailingLimitAccepted { get; set; }
        public bool IsDiscretionaryAccepted { get; set; }
        public bool IsReserveAccepted { get; set; }
        public bool IsPeggedAccepted { get; set; }
        public bool IsHidden { get; set; }
        public double MinDisplayQty { get; set; }

        public bool IsAonAvailable { get; set; }
        public bool IsDnrAvailable { get; set; }
        public bool IsFokAvailable { get; set; }
        public bool IsIocAvailable { get; set; }
        public bool IsDayAvailable { get; set; }
        public bool IsGoodTilCanceledAvailable { get; set; }
        public bool CanCancelReplace { get; set; }
        public bool CanSellShort { get; set; }
        public bool IsShownPremarket { get; set; }
        public bool IsShownAfterHours { get; set; }

        public DateTime OpenTime { get; set; }
        public DateTime CloseTime { get; set; }
        public DateTime SellShortOpen { get; set; }
        public DateTime SellShortClose { get; set; }
        public DateTime MarketOrdersOpen { get; set; }
        public DateTime MarketOrdersClose { get; set; }
        public DateTime MarketOrdersAcceptedFrom { get; set; }
        public DateTime MarketOrdersAcceptedTo { get; set; }

        /// <summary>
        /// Returns Marketplace, which may be null. The same field is the sort key in
        /// Trade.SortRoutes.
        /// </summary>
        public override string ToString()
        {
            return Marketplace;
        }
    }
}
