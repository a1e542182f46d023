/*
 * Supplies the string keys under which modules store and read entries in a shared context holder.
 * The module that writes an entry and the module that reads it must use the same constant, because
 * an entry is found only by its exact key string. Keys are grouped by the feature that uses them.
 * Most values repeat the field name, but several do not, and CompositionName and ContractName are
 * one key under two names. Because they are const, the values are copied into every calling
 * assembly at compile time, so changing a value means rebuilding all callers.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants
{
    /// <summary>
    /// Contains constants used as keys in the context holder object for inter-module communication
    /// </summary>
    public class ContextConstants
    {
        #region context keys
        
        public const string ContextAction = "ContextAction";
        public const string TrailingValueAmount = "TrailingValueAmount";
        public const string TrailingValueType = "TrailingValueType";
        public const string TrailingValueIndicator = "TrailingValueIndicator";
        public const string LimitPrice = "LimitPrice";
        public const string StopPrice = "StopPrice";
        /// <summary>
        /// The key string is the short "TIF". The trade request tag for time in force is
        /// "TIME_IN_FORCE" in TradeConstants, so the two cannot be used in place of each other.
        /// </summary>
        public const string TIF = "TIF";
        public const string Conditions = "Conditions";
        public const string IsReplace = "IsReplace";
        public const string RoutingCode = "RoutingCode";        // trade ticket
        public const string CancelOrderNumber = "CancelOrderNumber";    // cancel
        public const string TradeRouteIndicator = "TradeRouteIndicator";
        public const string SecurityType = "SecurityType";
        public const string IsETF = "IsETF";
        public const string CUSIP = "CUSIP";
        public const string WatchListToEdit = "WatchListToEdit";
        public const string WatchListEditItems = "WatchListEditItems";
        public const string IsPegged = "IsPegged";
        public const string IsHidden = "IsHidden";
        public const string IsSimulatedPosition = "IsSimulatedPosition";
        public const string DiscretionaryAmount = "DiscretionaryAmount";
        public const string DisplayQuantity = "DisplayQuantity";
        public const string MarketplaceCode = "MarketplaceCode";
        public const string MarketplaceFullName = "MarketplaceFullName";
        public const string TradeType = "TradeType";
        public const string IsOrderData = "IsOrderData";
        public const string ExchangeSymbol = "ExchangeSymbol";
        public const string Filter = "Filter";
        public const string SubFilter = "SubFilter";

        // for browser
        public const string BrowserTargetName = "BrowserTargetName";
        public const string BrowserOptions = "BrowserOptions";
        /// <summary>
        /// The key string is "WebContent", not "BrowserWebContent", so a lookup must go through
        /// this constant rather than a literal copied from the field name.
        /// </summary>
        public const string BrowserWebContent = "WebContent";
        public const string BrowserTitle = "BrowserTitle";
        /// <summary>
        /// The key string is the lower-case "endpoint", unlike the PascalCase keys around it, so
        /// use the constant rather than retyping the text.
        /// </summary>
        public const string BrowserEndpoint = "endpoint";

        // for Set Alert
        public const string CallPut = "CallPut";
        public const string RisesAbove = "RisesAbove";
        public const string FallsBelow = "FallsBelow";
        /// <summary>
        /// The three crossing keys differ only in the day count inside the string (20, 50, 200), so
        /// each value must be read back with its own constant.
        /// </summary>
        public const string Crosses20Days = "Crosses20Days";
        public const string Crosses50Days = "Crosses50Days";
        public const string Crosses200Days = "Crosses200Days";
        public const string PercentIncrease = "PercentIncrease";
        public const string PercentDecrease = "PercentDecrease";

        // for charts
        public const string CurrentChartView = "CurrentView";
        /// <summary>
        /// Both chart keys drop the word Chart from the stored string: their values are
        /// "CurrentView" and "CurrentViewName".
        /// </summary>
        public const string CurrentChartViewName = "CurrentViewName";

        // for MLO
        public const string MLOAction = "MLOAction";
        public const string MLOQuantity = "MLOQuantity";
        public const string MLOExpiration = "MLOExpiration";
        public const string MLOStrike = "MLOStrike";
        public const string MLOAmount = "MLOAmount";
        public const string MLOOrderType = "MLOOrderType";
        public const string MLOIsEquity = "MLOIsEquity";
        public const string MLOIsBidAskOptionChainSeed = "MLOIsBidAskOptionChainSeed"; // Is seed from non-liquidity based option chain
        public const string MLOSeedBidOrAsk = "MLOSeedBidOrAsk"; // Seed from bid or ask cell
        public const string MLOStrategyBeforeMapping = "MLOStrategyBeforeMapping";
        /// <summary>
        /// FromFPIAA sits with the MLO keys but has no MLO prefix in either its name or its value.
        /// </summary>
        public const string FromFPIAA = "FromFPIAA";

        // Symbol (primary symbol in the case of Options,warrants etc)
        public const string PrimarySymbol = "PrimarySymbol";
        public const string UnderlyingSymbol = "UnderlyingSymbol";

        public const string PersistedTicketKey = "PersistedTicketKey";
        public const string IsSeededPersistedTicket = "IsSeededPersistedTicket";

        // for Rebalance from Account Browser
        public const string AccountBrowserItemType = "AccountBrowserItemType";

        // Watch Lists
        public const string SelectedWatchListName = "SelectedWatchListName";
        public const string PredefinedWatchListName = "PredefinedWatchListName";

        /// <summary>
        /// ViewName is a different key from CurrentChartViewName, whose value is "CurrentViewName",
        /// so the two never alias each other.
        /// </summary>
        public const string ViewName = "ViewName";

        // Generic reference to name of composition (class)
        public const string CompositionName = "ContractName";
        /// <summary>
        /// ContractName is defined from CompositionName rather than from its own literal. Both
        /// names therefore resolve to the one key "ContractName", and an entry written under either
        /// name is read back under the other. Changing CompositionName changes both.
        /// </summary>
        public const string ContractName = CompositionName;

        // options view
        public const string Strategy = "Strategy";
        public const string StrikeFilter = "StrikeFilter";
        public const string FromStrikeFilter = "FromStrikeFilter";
        public const string ToStrikeFilter = "ToStrikeFilter";
        public const string IsHistorgramOn = "IsHistorgramOn";
        public const string IsAdjustedOn = "IsAdjustedOn";
        public const string SelectedExpirations = "SelectedExpirations";
        public const string UrlKey = "UrlKey";
        public const string IsSecondDefault = "IsSecondDefault";
        public const string FromGrid = "FromGrid";
        public const string SeedOptionsIntoMLO = "SeedOptionsIntoMLO";

        public const string DisplayOrder = "DisplayOrder";

        // trade view
        public const string TradeId = "TradeId";
        public const string SelectedSecurityType = "SelectedSecurityType";
        /// <summary>
        /// GTC expiration is split across two keys, one for the date and one for the time, so a
        /// reader needs both entries to get the full moment.
        /// </summary>
        public const string GTCExpirationDate = "GTCExpirationDate";
        public const string GTCExpirationTime = "GTCExpirationTime";
        public const string SeedFromOA = "SeedFromOA";
        public const string IsShort = "IsShort";

        // symbol browser
        public const string Volume = "Volume";
        public const string OpenInterest = "OpenInterest";
        public const string SelectedFilterPrice = "SelectedFilterPrice";
        public const string SelectedFilterExchange = "SelectedFilterExchange";
        public const string SelectedFilterDate = "SelectedFilterDate";
        public const string SelectedFilterHour = "SelectedFilterHour";
        public const string SelectedFilterSize = "SelectedFilterSize";
        /// <summary>
        /// Price, hour and size each have a SelectedFilter key plus a pair of bound keys. The size
        /// pair is named SelectedSizeFrom/SelectedSizeTo, while price and hour use
        /// SelectedFrom…/SelectedTo…, so match each constant by its name rather than by pattern.
        /// </summary>
        public const string SelectedFromPrice = "SelectedFromPrice";
        public const string SelectedToPrice = "SelectedToPrice";
        public const string SelectedFromHour = "SelectedFromHour";
        public const string SelectedToHour = "SelectedToHour";
        public const string SelectedSizeFrom = "SelectedSizeFrom";
        public const string SelectedSizeTo = "SelectedSizeTo";

        // Add to watchlist flows
        public const string ContextContainsLimitFieldsTag = "ContextContainsLimitFieldsTag";

        /// <summary>
        /// SecurityIdType and SecurityId hold values equal to their field names. They are different
        /// strings from the trade request tags SEC_ID_TYPE and SECURITY_ID in TradeConstants.
        /// </summary>
        public const string SecurityIdType = "SecurityIdType";
        public const string SecurityId = "SecurityId";
        public const string AccountGroupId = "AccountGroupId";

        // Positions
        public const string OptionType = "OptionType";
        /// <summary>
        /// OptionType is a context key. TradeConstants.OptionTypeTag is the request tag
        /// "OPTION_TYPE", a different string.
        /// </summary>
        public const string IsSecondaryToolBarExpanded = "IsSecondaryToolBarExpanded";
        public const string SelectedIVItem = "SelectedIVItem";
        public const string IVValue = "IVValue";
        public const string SelectedPLChartType = "SelectedPLChartType";
        public const string SelectedPLChartExpiredOption = "SelectedPLChartExpiredOption";
        public const string IsPositionsGridExpanded = "IsPositionsGridExpanded";
        public const string SelectedIds = "SelectedIds";
        public const string PositionDataCount = "PositionDataCount";
        public const string IsSummaryItemSelected = "IsSummaryItemSelected";
        public const string PositionsGridSelectedAccount = "PositionsGridSelectedAccount";
        public const string SelectedVolatilityPreset = "SelectedVolatilityPreset";
        public const string Volatility = "Volatility";
        public const string UnderlyingPrice = "UnderlyingPrice";
        public const string EvaluationDate = "EvaluationDate";
        public const string Location = "Location";
        /// <summary>
        /// IsCurrentWatchListAccount sits under the Positions heading although its name refers to
        /// watch lists. The group comments only organize the file and have no effect on lookups.
        /// </summary>
        public const string IsCurrentWatchListAccount = "IsCurrentWatchListAccount";

        #endregion
    }
}
