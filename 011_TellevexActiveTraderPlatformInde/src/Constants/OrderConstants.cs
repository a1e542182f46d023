/*
 * Holds the short codes for order status, action, price type, trailing value, option, routing,
 * time in force and fixed-income quantity fields, with display descriptions beside many of them.
 * Codes are unique only within their group: "S" is both the sell action and the stop-loss price
 * type, and "C" is both option close and call, so the field being read decides the meaning.
 * OrdersWithExecutions collects four status codes: filled, partial and the two cancelled-partial
 * states. It is built once, when the class is first used.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants
{
    /// <summary>
    /// Contains Constants related to Trading/Orders
    /// </summary>
    public static class OrderConstants
    {
        #region Order Status

        /// <summary>
        /// Statuses are strings, not numbers, so compare them with string equality. The sequence
        /// runs "1" to "9" and then wraps to "0" for the pending-cancelled-partial state.
        /// </summary>
        public const string OrderStatusFilled = "1";
        public const string OrderStatusPendingOpen = "2";
        public const string OrderStatusOpen = "3";
        public const string OrderStatusPartial = "4";
        public const string OrderStatusError = "5";
        public const string OrderStatusPendingCancelled = "6";
        public const string OrderStatusVerifiedCancelled = "7";
        public const string OrderStatusSettlementPending = "8";
        public const string OrderStatusVerifiedCancelledPartial = "9";
        public const string OrderStatusPendingCancelledPartial = "0";

        public const string OrderStatusExecutionPending = "E";
        /// <summary>
        /// Triggered open is the two-character "84". Code that looks only at the first character
        /// would read it as "8", settlement pending.
        /// </summary>
        public const string OrderStatusTriggeredOpen = "84";

        #endregion

        #region ActionCodes / Descriptions

        public const string ActionBuyCode = "B";
        public const string ActionSellCode = "S";

        public const string ActionExchangeFundCode = "EF";

        public const string RptActionMFExchangeSellCode = "SX";
        public const string RptActionMFExchangeBuyCode = "BX";

        /// <summary>
        /// These option action codes (BP, BC, SP, SC) differ from TradeConstants' BOPEN, BCLOSE,
        /// SOPEN and SCLOSE, so a value from one class never equals the other's.
        /// </summary>
        public const string ActionBuytoOpenCode = "BP";
        public const string ActionBuytoOpenDesc = "Buy to Open";

        public const string ActionBuytoCloseCode = "BC";
        public const string ActionBuytoCloseDesc = "Buy to Close";

        public const string ActionSelltoOpenCode = "SP";
        public const string ActionSelltoOpenDesc = "Sell to Open";

        public const string ActionSelltoCloseCode = "SC";
        public const string ActionSelltoCloseDesc = "Sell to Close";

        public const string ActionSellShortCode = "SH";
        /// <summary>
        /// Buy to cover has only a description here; its code "BH" is in TradeConstants.
        /// </summary>
        public const string ActionBuyToCoverDescription = "Buy to Cover";
        #endregion

        #region PriceTypes

        public const string PriceTypeMarketCode = "M";
        public const string PriceTypeMarketCloseCode = "MC";
        public const string PriceTypeMarketDesc = "Market";

        public const string PriceTypeLimitCode = "L";
        public const string PriceTypeLimitDollarCode = "LD";
        public const string PriceTypeOrBetterCode = "OB";
        public const string PriceTypeLimitDesc = "Limit";
        /// <summary>
        /// Yield Limit has a description but no code of its own in this class.
        /// </summary>
        public const string YieldLimitDesc = "Yield Limit";

        public const string PriceTypeStopLossCode = "S";
        public const string PriceTypeStopLossDesc = "Stop Loss";

        public const string PriceTypeStopLimitCode = "SL";
        public const string PriceTypeStopLimitDesc = "Stop Limit";

        public const string PriceTypeTrailingStopLimitCode = "TL";
        public const string PriceTypeTrailingStopLimitDesc = "Trailing Stop Limit";

        /// <summary>
        /// Trailing stops use one code each (TL, TS), and the dollar or percent choice is carried
        /// separately by the trailing value indicator. TradeConstants instead builds that choice
        /// into the code (TSD, TSP, TLD, TLP).
        /// </summary>
        public const string PriceTypeTrailingStopLossCode = "TS";
        public const string PriceTypeTrailingStopLossDesc = "Trailing Stop Loss";

        #endregion

        #region Trailing Value

        // Trailing Value Types
        public const string TrailingValueTypeLastCode = "T";
        public const string TrailingValueTypeLastDesc = "Last";

        /// <summary>
        /// Bid's "B" equals ActionBuyCode, so a trailing value type must be read only from its own
        /// field.
        /// </summary>
        public const string TrailingValueTypeBidCode = "B";
        public const string TrailingValueTypeBidDesc = "Bid";

        public const string TrailingValueTypeAskCode = "A";
        public const string TrailingValueTypeAskDesc = "Ask";

        // Trailing Value Indicators
        public const string TrailingValueIndicatorDollar = "D";
        public const string TrailingValueIndicatorPercent = "P";

        #endregion

        #region OptionConstants

        public const string OptionTypeOpenCode = "O";
        public const string OptionTypeCloseCode = "C";

        public const string OptionCallCode = "C";
        public const string OptionPutCode = "P";

        #endregion

        #region Debit/Credit

        public const string NetDebitDesc = "Net Debit";
        public const string NetCreditDesc = "Net Credit";
        public const string EvenDesc = "Even";

        #endregion

        #region TradeRoutingConstants

        public const string TradeRouteIndATP = "A";
        public const string TradeRouteIndDirected = "D";
        public const string TradeRouteIndRouted = "R";

        #endregion

        #region TIF Constants

        public const string TIFGoodTilCanceled = "Good 'til Canceled";
        public const string TIFGoodTilCanceledAbbr = "GTC";

        #endregion

        // Disaster Mode
        public static readonly string[] OrdersWithExecutions = new string[]{OrderStatusFilled,OrderStatusPartial,OrderStatusVerifiedCancelledPartial,OrderStatusPendingCancelledPartial};

        #region Fixed Income

        public const string QuantityTypeDollar = "D";
        public const string QuantityTypeShare = "S";
        #endregion
    }
}
