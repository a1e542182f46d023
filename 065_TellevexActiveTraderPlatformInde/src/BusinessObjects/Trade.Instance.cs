/*
 * Holds one order ticket's state as change-notifying properties, each written through Set. Set
 * raises PropertyChanged only on a real change and refreshes the action filter when the category
 * or security changes. The constructor wraps the master choice lists in per-trade
 * CollectionViewSources, hooks the action filter, and seeds Day, no condition and Shares; Dispose
 * unhooks that filter. ValidateFields records errors by field name, and ClearAllErrors removes
 * exactly those names. Clear empties the entered values either fully or lightly, and static
 * helpers sort routes, mark route capabilities and delegate strategy codes to MLOTradeHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The order a ticket builds: what the tickets, the services and the description builders read
    /// and set, the lists (views of the master lists) its combo boxes show, and its checks.
    /// </summary>
    public partial class Trade : IDisposable
    {
        /// <summary>
        /// Defaults to an equity trade that is not a settings trade.
        /// </summary>
        public Trade()
            : this(TradeCategoryTypes.Equity, false)
        {
        }

        /// <param name="category">The kind of ticket the trade belongs to.</param>
        /// <param name="isTradeSettings">True for the trades the settings pane edits defaults on.</param>
        public Trade(TradeCategoryTypes category, bool isTradeSettings)
        {
            // IsTradeSettings has a private setter, so this constructor is the only place it is
            // decided.
            IsTradeSettings = isTradeSettings;
            // Each master list is wrapped rather than bound directly. The ticket's combo boxes can
            // then be filtered and refreshed through this trade's views without changing the
            // master lists.
            ActionList = new CollectionViewSource { Source = AllActionList };
            OrderTypeList = new CollectionViewSource { Source = AllOrderTypeList };
            TIFList = new CollectionViewSource { Source = AllTIFList };
            ConditionList = new CollectionViewSource { Source = AllConditionList };
            BasedOnList = new CollectionViewSource { Source = AllBasedOnList };
            // RouteList starts with no Source. Routes are supplied to it later.
            RouteList = new CollectionViewSource();
            // This handler is removed in Dispose. Until then, the view's event keeps a reference
            // to this trade.
            ActionList.Filter += OnActionListFilter;
            // This assignment must come after ActionList is created. Set calls
            // ActionList.View.Refresh when TradeCategory or Security changes, and with ActionList
            // still null that call would throw.
            TradeCategory = category;
            TradeState = TradeOperationType.Edit;
            TradeOperation = TradeOperationType.Edit;
            // First throws InvalidOperationException if the master list has no Day entry. The same
            // applies to the None condition and the Shares quantity type below.
            TIF = AllTIFList.First(t => t.Key == TIFs.Day);
            Condition = AllConditionList.First(c => c.Key == Conditions.None);
            QuantityType = AllQuantityTypeList.First(q => q.Key == QuantityTypes.Shares);
            // This defaults to true for every new trade. Only a caller that assigns it false
            // changes it.
            ClearAmountsOnOrderTypeChange = true;
        }

        #region Properties

        private double _absNetAmount;
        public double AbsNetAmount { get { return _absNetAmount; } set { Set(ref _absNetAmount, value, "AbsNetAmount"); } }

        private Account _accountData;
        public Account AccountData { get { return _accountData; } set { Set(ref _accountData, value, "AccountData"); } }

        private string _addDisclosureMessage;
        public string AddDisclosureMessage { get { return _addDisclosureMessage; } set { Set(ref _addDisclosureMessage, value, "AddDisclosureMessage"); } }

        /// <summary>
        /// Amount, LimitStopPrice, StopPrice and the other price fields are kept as the text the
        /// user typed. They are parsed only when read as numbers, for example in
        /// LimitStopPriceAsDouble and ValidateFields.
        /// </summary>
        private string _amount;
        public string Amount { get { return _amount; } set { Set(ref _amount, value, "Amount"); } }

        private BasedOnItem _basedOn;
        public BasedOnItem BasedOn { get { return _basedOn; } set { Set(ref _basedOn, value, "BasedOn"); } }

        private BrokerageAccountTypeItem _brokerageAccountType;
        public BrokerageAccountTypeItem BrokerageAccountType { get { return _brokerageAccountType; } set { Set(ref _brokerageAccountType, value, "BrokerageAccountType"); } }

        private string _cancelOrderNumber;
        public string CancelOrderNumber { get { return _cancelOrderNumber; } set { Set(ref _cancelOrderNumber, value, "CancelOrderNumber"); } }

        private ConditionItem _condition;
        public ConditionItem Condition { get { return _condition; } set { Set(ref _condition, value, "Condition"); } }

        private List<MarketplaceData> _currentMarketplaceData;
        public List<MarketplaceData> CurrentMarketplaceData { get { return _currentMarketplaceData; } set { Set(ref _currentMarketplaceData, value, "CurrentMarketplaceData"); } }

        private OptionStrategy _currentStrategy;
        public OptionStrategy CurrentStrategy { get { return _currentStrategy; } set { Set(ref _currentStrategy, value, "CurrentStrategy"); } }

        private string _disclosureMessage;
        public string DisclosureMessage { get { return _disclosureMessage; } set { Set(ref _disclosureMessage, value, "DisclosureMessage"); } }

        private string _discretionaryAmount;
        public string DiscretionaryAmount { get { return _discretionaryAmount; } set { Set(ref _discretionaryAmount, value, "DiscretionaryAmount"); } }

        private string _displayQuantity;
        public string DisplayQuantity { get { return _displayQuantity; } set { Set(ref _displayQuantity, value, "DisplayQuantity"); } }

        private double _estimatedCommission;
        public double EstimatedCommission { get { return _estimatedCommission; } set { Set(ref _estimatedCommission, value, "EstimatedCommission"); } }

        private double _estimatedRedemptionFee;
        public double EstimatedRedemptionFee { get { return _estimatedRedemptionFee; } set { Set(ref _estimatedRedemptionFee, value, "EstimatedRedemptionFee"); } }

        private Security _exchangeSecurity;
        public Security ExchangeSecurity { get { return _exchangeSecurity; } set { Set(ref _exchangeSecurity, value, "ExchangeSecurity"); } }

        private DateTime? _gtcExpirationAlertDate;
        public DateTime? GtcExpirationAlertDate { get { return _gtcExpirationAlertDate; } set { Set(ref _gtcExpirationAlertDate, value, "GtcExpirationAlertDate"); } }

        private int _gtcExpirationAlertSettingDays;
        public int GtcExpirationAlertSettingDays { get { return _gtcExpirationAlertSettingDays; } set { Set(ref _gtcExpirationAlertSettingDays, value, "GtcExpirationAlertSettingDays"); } }

        private DateTime? _gtcExpirationDate;
        public DateTime? GtcExpirationDate { get { return _gtcExpirationDate; } set { Set(ref _gtcExpirationDate, value, "GtcExpirationDate"); } }

        private DateTime? _gtcExpirationTime;
        public DateTime? GtcExpirationTime { get { return _gtcExpirationTime; } set { Set(ref _gtcExpirationTime, value, "GtcExpirationTime"); } }

        private bool _isConditionalTrade;
        public bool IsConditionalTrade { get { return _isConditionalTrade; } set { Set(ref _isConditionalTrade, value, "IsConditionalTrade"); } }

        private bool _isExchangeTradedFund;
        public bool IsExchangeTradedFund { get { return _isExchangeTradedFund; } set { Set(ref _isExchangeTradedFund, value, "IsExchangeTradedFund"); } }

        private bool _isListedSecurity;
        public bool IsListedSecurity { get { return _isListedSecurity; } set { Set(ref _isListedSecurity, value, "IsListedSecurity"); } }

        private bool _isPeggedEnabled;
        public bool IsPeggedEnabled { get { return _isPeggedEnabled; } set { Set(ref _isPeggedEnabled, value, "IsPeggedEnabled"); } }

        private bool _isReplace;
        public bool IsReplace { get { return _isReplace; } set { Set(ref _isReplace, value, "IsReplace"); } }

        private bool _isRestriction81Enabled;
        public bool IsRestriction81Enabled { get { return _isRestriction81Enabled; } set { Set(ref _isRestriction81Enabled, value, "IsRestriction81Enabled"); } }

        private bool _isSOC;
        public bool IsSOC { get { return _isSOC; } set { Set(ref _isSOC, value, "IsSOC"); } }

        private bool _isSOP;
        public bool IsSOP { get { return _isSOP; } set { Set(ref _isSOP, value, "IsSOP"); } }

        private bool _isSecurityAvailableAsMarginPosition;
        public bool IsSecurityAvailableAsMarginPosition { get { return _isSecurityAvailableAsMarginPosition; } set { Set(ref _isSecurityAvailableAsMarginPosition, value, "IsSecurityAvailableAsMarginPosition"); } }

        private bool _isSpecificShare;
        public bool IsSpecificShare { get { return _isSpecificShare; } set { Set(ref _isSpecificShare, value, "IsSpecificShare"); } }

        private string _limitStopPrice;
        public string LimitStopPrice { get { return _limitStopPrice; } set { Set(ref _limitStopPrice, value, "LimitStopPrice"); } }

        private double _loadOrFee;
        public double LoadOrFee { get { return _loadOrFee; } set { Set(ref _loadOrFee, value, "LoadOrFee"); } }

        private string _mFExchangeSymbol;
        public string MFExchangeSymbol { get { return _mFExchangeSymbol; } set { Set(ref _mFExchangeSymbol, value, "MFExchangeSymbol"); } }

        private double? _mFQuantity;
        public double? MFQuantity { get { return _mFQuantity; } set { Set(ref _mFQuantity, value, "MFQuantity"); } }

        private double _netProceeds;
        public double NetProceeds { get { return _netProceeds; } set { Set(ref _netProceeds, value, "NetProceeds"); } }

        private string _optionType;
        public string OptionType { get { return _optionType; } set { Set(ref _optionType, value, "OptionType"); } }

        private string _orderNumber;
        public string OrderNumber { get { return _orderNumber; } set { Set(ref _orderNumber, value, "OrderNumber"); } }

        private OrderTypeItem _orderType;
        public OrderTypeItem OrderType { get { return _orderType; } set { Set(ref _orderType, value, "OrderType"); } }

        private bool _pegged;
        public bool Pegged { get { return _pegged; } set { Set(ref _pegged, value, "Pegged"); } }

        /// <summary>
        /// Null means no quantity was entered. Clear sets it back to null, and ValidateFields
        /// treats null like 0.
        /// </summary>
        private long? _quantity;
        public long? Quantity { get { return _quantity; } set { Set(ref _quantity, value, "Quantity"); } }

        private QuantityTypeItem _quantityType;
        public QuantityTypeItem QuantityType { get { return _quantityType; } set { Set(ref _quantityType, value, "QuantityType"); } }

        private MarketplaceData _route;
        public MarketplaceData Route { get { return _route; } set { Set(ref _route, value, "Route"); } }

        private string _routingCode;
        public string RoutingCode { get { return _routingCode; } set { Set(ref _routingCode, value, "RoutingCode"); } }

        private Security _security;
        public Security Security { get { return _security; } set { Set(ref _security, value, "Security"); } }

        private bool _showDisplayQuantityDropDown;
        public bool ShowDisplayQuantityDropDown { get { return _showDisplayQuantityDropDown; } set { Set(ref _showDisplayQuantityDropDown, value, "ShowDisplayQuantityDropDown"); } }

        private string _statusMessage;
        public string StatusMessage { get { return _statusMessage; } set { Set(ref _statusMessage, value, "StatusMessage"); } }

        private string _stopPrice;
        public string StopPrice { get { return _stopPrice; } set { Set(ref _stopPrice, value, "StopPrice"); } }

        private TIFItem _tIF;
        public TIFItem TIF { get { return _tIF; } set { Set(ref _tIF, value, "TIF"); } }

        private double _totalCost;
        public double TotalCost { get { return _totalCost; } set { Set(ref _totalCost, value, "TotalCost"); } }

        private TradeActionItem _tradeAction;
        public TradeActionItem TradeAction { get { return _tradeAction; } set { Set(ref _tradeAction, value, "TradeAction"); } }

        private TradeCategoryTypes _tradeCategory;
        public TradeCategoryTypes TradeCategory { get { return _tradeCategory; } set { Set(ref _tradeCategory, value, "TradeCategory"); } }

        private List<MLOTradeLeg> _tradeLegs;
        public List<MLOTradeLeg> TradeLegs { get { return _tradeLegs; } set { Set(ref _tradeLegs, value, "TradeLegs"); } }

        private List<TaxLot> _tradeLots;
        public List<TaxLot> TradeLots { get { return _tradeLots; } set { Set(ref _tradeLots, value, "TradeLots"); } }

        /// <summary>
        /// TradeOperation and TradeState both start at Edit in the constructor. A full Clear
        /// returns both to Edit.
        /// </summary>
        private TradeOperationType _tradeOperation;
        public TradeOperationType TradeOperation { get { return _tradeOperation; } set { Set(ref _tradeOperation, value, "TradeOperation"); } }

        private ResponseStatusCode _tradeRequestStatus;
        public ResponseStatusCode TradeRequestStatus { get { return _tradeRequestStatus; } set { Set(ref _tradeRequestStatus, value, "TradeRequestStatus"); } }

        private string _tradeRouteIndicator;
        public string TradeRouteIndicator { get { return _tradeRouteIndicator; } set { Set(ref _tradeRouteIndicator, value, "TradeRouteIndicator"); } }

        private TradeOperationType _tradeState;
        public TradeOperationType TradeState { get { return _tradeState; } set { Set(ref _tradeState, value, "TradeState"); } }

        private TradeTypeItem _tradeType;
        public TradeTypeItem TradeType { get { return _tradeType; } set { Set(ref _tradeType, value, "TradeType"); } }

        private string _trailingValueInd;
        public string TrailingValueInd { get { return _trailingValueInd; } set { Set(ref _trailingValueInd, value, "TrailingValueInd"); } }

        private long _unSpecifiedShares;
        public long UnSpecifiedShares { get { return _unSpecifiedShares; } set { Set(ref _unSpecifiedShares, value, "UnSpecifiedShares"); } }

        private bool _clearAmountsOnOrderTypeChange;
        public bool ClearAmountsOnOrderTypeChange { get { return _clearAmountsOnOrderTypeChange; } set { Set(ref _clearAmountsOnOrderTypeChange, value, "ClearAmountsOnOrderTypeChange"); } }
        public bool IsTradeSettings { get; private set; }

        /// <summary>
        /// The private setters mean these views are created only in the constructor. The filters
        /// and refreshes attached to them stay valid for the trade's lifetime.
        /// </summary>
        public CollectionViewSource ActionList { get; private set; }
        public CollectionViewSource OrderTypeList { get; private set; }
        public CollectionViewSource TIFList { get; private set; }
        public CollectionViewSource ConditionList { get; private set; }
        public CollectionViewSource BasedOnList { get; private set; }
        public CollectionViewSource RouteList { get; private set; }

        /// <summary>The session times of the directed-trade routes, set by the directed-trade ticket.</summary>
        public DTMarketTimeHelper DTMarketTimeHelper { get; set; }

        /// <summary>
        /// IsDirectedEquity and the two properties below are computed from TradeCategory on every
        /// read.
        /// </summary>
        public bool IsDirectedEquity
        {
            get { return TradeCategory == TradeCategoryTypes.DirectedEquity; }
        }

        public bool IsDirectedOption
        {
            get { return TradeCategory == TradeCategoryTypes.DirectedOption; }
        }

        public bool IsDirectedTrade
        {
            get { return IsDirectedEquity || IsDirectedOption; }
        }

        public bool IsTrailing
        {
            get
            {
                // Covers the four trailing order types and is false when no order type is
                // selected. RaiseTradeChangesForDatatriggers is what announces changes to this
                // computed value.
                return OrderType != null && (OrderType.Key == OrderTypes.TrailingStopDollar || OrderType.Key == OrderTypes.TrailingStopPercent
                                             || OrderType.Key == OrderTypes.TrailingStopLimitDollar || OrderType.Key == OrderTypes.TrailingStopLimitPercent);
            }
        }

        /// <summary>The limit (or stop) price as a number; 0 when it is empty or not a number.</summary>
        public double LimitStopPriceAsDouble
        {
            get
            {
                double price;
                // Parses with the current culture. For example, "12.5" gives 12.5, while null, ""
                // and "abc" all give 0, so ValidateFields reports any of them as a missing price.
                return double.TryParse(LimitStopPrice, out price) ? price : 0;
            }
        }

        /// <summary>
        /// Static, so one list is shared by every trade. Editing its items affects all tickets.
        /// </summary>
        public static List<BookActionsItem> BookClickActions { get; private set; } = new List<BookActionsItem>
        {
            new BookActionsItem(BookActions.SellOrBuy, "Sell / Buy"),
            new BookActionsItem(BookActions.SellShortOrBuyToCover, "Sell Short / Buy to Cover")
        };

        public static List<BookActionsItem> OptionsBookClickActions { get; private set; } = new List<BookActionsItem>
        {
            new BookActionsItem(BookActions.SelltoCloseBuytoOpen, "Sell to Close / Buy to Open"),
            new BookActionsItem(BookActions.SelltoOpenBuytoClose, "Sell to Open / Buy to Close"),
            new BookActionsItem(BookActions.SelltoOpenBuytoOpen, "Sell to Open / Buy to Open")
        };

        public static List<BookColorSchemesItem> DepthOfBookColorSchemes { get; private set; } = new List<BookColorSchemesItem>
        {
            new BookColorSchemesItem(BookColorSchemes.Blue, "Blue"),
            new BookColorSchemesItem(BookColorSchemes.Green, "Green"),
            new BookColorSchemesItem(BookColorSchemes.Gray, "Gray")
        };

        #endregion

        #region Methods

        /// <summary>
        /// Lets outside code raise a notification for any name, including computed properties such
        /// as IsTrailing that Set never announces.
        /// </summary>
        public void RaiseProperty(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>Raises the properties the view's data triggers watch.</summary>
        public void RaiseTradeChangesForDatatriggers()
        {
            // Re-announces these names even when nothing changed, so the view's data triggers
            // re-read the current values. "IsTrailing" is included because it has no setter of its
            // own.
            foreach (var name in new[] { "TradeAction", "OrderType", "TIF", "Condition", "TradeState", "TradeOperation", "IsReplace", "IsTrailing" })
            {
                RaisePropertyChanged(name);
            }
        }

        /// <summary>
        /// Empties the order. A full clear (the ticket's Clear) also resets the action, time in force,
        /// condition and the state; a light one keeps them.
        /// </summary>
        public void Clear(bool clearAll = true)
        {
            // Quantities become null rather than 0, so the boxes show empty and validation asks
            // for a value.
            Quantity = null;
            MFQuantity = null;
            ClearPriceAndAmountFields();
            OrderNumber = null;
            StatusMessage = null;
            EstimatedCommission = 0;
            NetProceeds = 0;
            TotalCost = 0;
            // TradeCategory, Security, Route, AccountData and TradeType are untouched by both
            // kinds of clear.
            TradeLots = null;
            // A light clear (clearAll false) keeps the action, order type, time in force,
            // condition, GTC date and time, and both states.
            if (clearAll)
            {
                TradeAction = null;
                OrderType = null;
                // Restores the same defaults as the constructor, rather than null, so a cleared
                // ticket always has a time in force and a condition.
                TIF = AllTIFList.First(t => t.Key == TIFs.Day);
                Condition = AllConditionList.First(c => c.Key == Conditions.None);
                GtcExpirationDate = null;
                GtcExpirationTime = null;
                TradeState = TradeOperationType.Edit;
                TradeOperation = TradeOperationType.Edit;
            }

            // Runs after the fields are emptied, so errors left from an earlier validation do not
            // remain on the empty ticket.
            ClearAllErrors();
        }

        public void ClearPriceAndAmountFields()
        {
            LimitStopPrice = null;
            StopPrice = null;
            Amount = null;
            DiscretionaryAmount = null;
        }

        public void ClearAllErrors()
        {
            // These names cover every error ValidateFields can set. Errors recorded under any
            // other name are left in place.
            foreach (var name in new[] { "Quantity", "MFQuantity", "LimitStopPrice", "StopPrice", "Amount", "TradeAction", "OrderType", "TIF" })
            {
                ClearError(name);
            }
        }

        /// <summary>Checks the fields the order needs and records an error on each that fails.</summary>
        public void ValidateFields()
        {
            // Old errors are removed first, so only the failures of this run remain. Several can
            // accumulate: no action together with a quantity of 0 records both errors.
            ClearAllErrors();
            if (TradeAction == null)
            {
                SetError("TradeAction", "Select an action");
            }

            // Mutual-fund trades check only the action and MFQuantity, then return. Order type and
            // price fields are ignored for them.
            if (TradeCategory == TradeCategoryTypes.MutualFund)
            {
                if (MFQuantity == null || MFQuantity <= 0)
                {
                    SetError("MFQuantity", "Enter a quantity greater than 0");
                }

                return;
            }

            // Null, 0 and negative values all fail. Given long?, the comparison with null is
            // false, hence the explicit null test.
            if (Quantity == null || Quantity <= 0)
            {
                SetError("Quantity", "Enter a quantity greater than 0");
            }

            if (OrderType == null)
            {
                SetError("OrderType", "Select an order type");
                // Without an order type, the price checks are skipped, because they depend on
                // OrderType.Key.
                return;
            }

            // Limit, stop loss and stop limit all need LimitStopPrice above 0, and market orders
            // need no price. For example, a limit order with LimitStopPrice "0" records "Enter a
            // price greater than 0".
            switch (OrderType.Key)
            {
                case OrderTypes.Limit:
                case OrderTypes.StopLoss:
                case OrderTypes.StopLimit:
                    if (LimitStopPriceAsDouble <= 0)
                    {
                        SetError("LimitStopPrice", "Enter a price greater than 0");
                    }

                    break;
            }

            // A stop limit also needs its own stop price. With LimitStopPrice "10" and StopPrice
            // "", only StopPrice gets an error.
            if (OrderType.Key == OrderTypes.StopLimit)
            {
                double stop;
                if (!double.TryParse(StopPrice, out stop) || stop <= 0)
                {
                    SetError("StopPrice", "Enter a price greater than 0");
                }
            }

            // Trailing types need a positive Amount, parsed like the other prices. "abc", "" and
            // "-1" all fail.
            if (IsTrailing)
            {
                double amount;
                if (!double.TryParse(Amount, out amount) || amount <= 0)
                {
                    SetError("Amount", "Enter an amount greater than 0");
                }
            }
        }

        public void Validate()
        {
            ValidateFields();
        }

        /// <summary>
        /// Runs a full validation each call, so it also refreshes the error list the view shows. It
        /// returns false while any error, including one not set by ValidateFields, remains.
        /// </summary>
        public bool FieldsAreValid()
        {
            ValidateFields();
            return !HasErrors;
        }

        /// <summary>Picks the trade type: margin for an account with the margin agreement, else cash.</summary>
        public void SelectTradeType()
        {
            // A missing account or missing indicators fall through to Cash. First throws if the
            // master list lacks the chosen entry.
            if (AccountData != null && AccountData.Indicators != null && AccountData.Indicators.IsMarginAgree)
            {
                TradeType = AllTradeTypeList.First(t => t.Key == TradeTypes.Margin);
            }
            else
            {
                TradeType = AllTradeTypeList.First(t => t.Key == TradeTypes.Cash);
            }
        }

        /// <summary>Refreshes the time-in-force choices after the route changed.</summary>
        public void ResetTifAvailablity()
        {
            // Refresh rebuilds TIFList's view from AllTIFList and reapplies any filter on that
            // view.
            TIFList.View.Refresh();
        }

        /// <summary>Fills in which order types and times in force a route accepts, from what it is known for.</summary>
        public static void SetMarketPlaceData(MarketplaceData marketplace)
        {
            // A null route is ignored.
            if (marketplace == null)
            {
                return;
            }

            // Only switches these three flags on. It never clears them and leaves every other flag
            // as it was.
            marketplace.IsDayAvailable = true;
            marketplace.IsGoodTilCanceledAvailable = true;
            marketplace.IsLimitAccepted = true;
        }

        /// <summary>Sorts routes by their marketplace name.</summary>
        public static void SortRoutes(List<MarketplaceData> routes)
        {
            // A null list is ignored.
            if (routes != null)
            {
                // Sorts in place, comparing ordinally and ignoring case. For example, "nyse",
                // "ARCA", "Edgx" become "ARCA", "Edgx", "nyse". A null Marketplace sorts first.
                // List.Sort is not stable, so routes with equal names may change order.
                routes.Sort((a, b) => string.Compare(a.Marketplace, b.Marketplace, StringComparison.OrdinalIgnoreCase));
            }
        }

        public static string GetComplexTypeForStrategy(OptionStrategy strategy)
        {
            return MLOTradeHelper.GetComplexTypeForStrategy(strategy);
        }

        public static string GetComplexIDForStrategy(OptionStrategy strategy)
        {
            return MLOTradeHelper.GetComplexIDForStrategy(strategy);
        }

        public void Dispose()
        {
            // Only detaches the filter handler. Properties and views are left as they are.
            ActionList.Filter -= OnActionListFilter;
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Equal values, including the same reference, raise nothing, so repeated assignments
            // from bindings do not cause extra notifications or refreshes.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
                // The action filter reads TradeCategory and Security. Its view must be refreshed
                // when either changes, or the action list would keep offering the previous kind of
                // actions.
                if (propertyName == "TradeCategory" || propertyName == "Security")
                {
                    ActionList.View.Refresh();
                }
            }
        }

        /// <summary>Offers only the actions of the trade's kind of security.</summary>
        private void OnActionListFilter(object sender, FilterEventArgs e)
        {
            // Items that are not TradeActionItem return without setting Accepted, so they keep
            // FilterEventArgs' default and stay in the list.
            var item = e.Item as TradeActionItem;
            if (item == null)
            {
                return;
            }

            switch (TradeCategory)
            {
                case TradeCategoryTypes.MutualFund:
                    // Mutual funds offer only the buy, the two sell and the two exchange actions.
                    e.Accepted = item.Key == Actions.MFBuy || item.Key == Actions.MFSellDollars || item.Key == Actions.MFSellShares
                                 || item.Key == Actions.ExchangeDollars || item.Key == Actions.ExchangeShares;
                    break;
                case TradeCategoryTypes.DirectedOption:
                case TradeCategoryTypes.MultiLegOption:
                    e.Accepted = IsOptionAction(item.Key);
                    break;
                default:
                    // For equity and other categories, the security's type decides. An option
                    // security gets the four option actions, while a null or non-option security
                    // gets the equity actions.
                    e.Accepted = Security != null && Security.Type == SecurityType.Option ? IsOptionAction(item.Key) : IsEquityAction(item.Key);
                    break;
            }
        }

        private static bool IsOptionAction(Actions action)
        {
            return action == Actions.BuyToOpen || action == Actions.SellToClose || action == Actions.BuyToClose || action == Actions.SellToOpen;
        }

        private static bool IsEquityAction(Actions action)
        {
            // SellAllShares counts as an equity action, so it is offered wherever Buy is.
            return action == Actions.Buy || action == Actions.Sell || action == Actions.SellShort || action == Actions.BuyToCover || action == Actions.SellAllShares;
        }

        #endregion
    }
}
