/*
 * Holds the bindable state of the trade view model as properties whose setters update a backing
 * field and raise change notification, mostly only when the value really changes. Double
 * properties count a change only when the difference exceeds Double.Epsilon; other properties use
 * != or Equals. Several setters go further: SelectedAccount re-targets the trade item and position
 * subscriptions, ConditionalTradeType rebuilds the main, upper and lower Trade objects and the
 * displayed TradeArmorTradeItems, and Symbol resets the symbol-specific context before validating.
 * Services are supplied through MEF [Import] properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{    
    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        public double Resistance
        {
            get { return _resistance; }
            set
            {
                // Differences at or below Double.Epsilon count as equal and raise nothing; the
                // Symbol setter resets this to -1 through this setter, so that reset still
                // notifies.
                if (Math.Abs(_resistance - value) > Double.Epsilon)
                {
                    _resistance = value;
                    RaisePropertyChanged(PropertyNameResistance);
                }
            }
        }

        /// <summary>
        /// Set to true by the LaunchPrice setter; nothing in this file sets it back to false.
        /// </summary>
        public bool IsLaunchTradeAndAlertControlVisible
        {
            get { return _isLaunchTradeAndAlertControlVisible; }
            set
            {
                if (_isLaunchTradeAndAlertControlVisible != value)
                {
                    _isLaunchTradeAndAlertControlVisible = value;
                    RaisePropertyChanged(PropertyNameIsLaunchTradeAndAlertControlVisible);
                }

            }
        }

        public double LaunchPrice
        {
            get { return _launchPrice; }
            set
            {
                if (Math.Abs(_launchPrice - value) > Double.Epsilon)
                {
                    _launchPrice = value;
                    RaisePropertyChanged(PropertyNameLaunchPrice);
                }
                // Runs outside the equality check, so assigning the same price again still shows
                // the control: setting 10.5 twice raises LaunchPrice once, and the second call
                // only sets visibility to true, which notifies only if it was false.
                IsLaunchTradeAndAlertControlVisible = true;
            }
        }

        public double DetailsControlPrice
        {
            get { return _detailsControlPrice; }
            set
            {
                // Has no equality check, so every assignment raises the notification, even with an
                // unchanged value.
                _detailsControlPrice = value;
                RaisePropertyChanged(PropertyNameDetailsControlPrice);
            }
        }

        /// <summary>
        /// Both read straight through _tradePreferences, so TradePreferences must be injected
        /// before they are read; they raise no notification of their own when the preferences
        /// change.
        /// </summary>
        public bool CanSkipPreview { get { return _tradePreferences.SkipSLOPreview; } }
        public bool CanSkipConfirm { get { return _tradePreferences.SkipSLOConfirmation; } }

        public string WarningMessage
        {
            get { return _warningMessage; }
            set
            {
                _warningMessage = value;
                // A null or empty message leaves TradeTitle as it was; only a non-empty one
                // switches the title, picking the replace wording when TradeItem.IsReplace is
                // true.
                if (!String.IsNullOrEmpty(_warningMessage))
                {
                    TradeTitle = TradeItem.IsReplace ? "CANCEL & REPLACE WARNING" : "TRADE WARNING";
                }
                RaisePropertyChanged(PropertyNameWarningMessage);
                // IsWarningPresent is derived from WarningMessage, so it has to be re-announced
                // whenever the message changes.
                RaisePropertyChanged(PropertyNameIsWarningPresent);
            }
        }

        public bool IsWarningPresent
        {
            get
            {
                // A message alone is not enough: with message "x" and TradeItem.TradeState equal
                // to TradeOpen this returns false.
                return !String.IsNullOrEmpty(WarningMessage) && !Trade.TradeOperationType.TradeOpen.Equals(TradeItem.TradeState);
            }
        }

        public double RecommendedStop
        {
            get { return _recommendedStop; }
            set
            {
                if (Math.Abs(_recommendedStop - value) > Double.Epsilon)
                {
                    _recommendedStop = value;
                    RaisePropertyChanged(PropertyNameRecommendedStop);
                }
            }
        }

        public Account SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                // Static object.Equals handles null on either side, so clearing the account or
                // setting it from null both pass this check.
                if (!Equals(_selectedAccount, value))
                {
                    // The subscription for the old account is removed before the field is
                    // replaced, and the one for the new account, possibly null, is added last,
                    // after all trade state has been updated.
                    UnsubscribeFromPositionChanges(_selectedAccount);

                    _selectedAccount = value;
                    ClearError(PropertyNameSelectedAccount);
                    _tradeItem.AccountData = value;
                    // Cleared before loading, so the previous account's balances are never shown
                    // against the new one.
                    Balances = null;

                    if (_selectedAccount != null)
                    {
                        // Matches the account type against each brokerage type's Code; with no
                        // match FirstOrDefault leaves BrokerageAccountType null. AccountType must
                        // be non-null here, since Equals is called on it.
                        _tradeItem.BrokerageAccountType = Trade.AllBrokerageAccountTypeList.FirstOrDefault(
                            t => _selectedAccount.AccountType.Equals(t.Code));

                        LoadBalancesForSelectedAccount();

                        GetOwnedShares();

                        // A replace or cancel in progress is closed when the account changes,
                        // while a brand-new trade moves to TradeOpen; other states are left as
                        // they are.
                        if (_tradeItem.IsReplace || _tradeItem.TradeState == Trade.TradeOperationType.TradeCancel)
                        {
                            CloseTrade();
                        }
                        else if (_tradeItem.TradeState == Trade.TradeOperationType.TradeNew)
                        {
                            _tradeItem.TradeState = Trade.TradeOperationType.TradeOpen;
                        }

                        RaisePropertyChanged(PropertyNameOwnedShares);
                        RaisePropertyChanged(PropertyNameOwnedSharesLongDescription);
                    }
                    else
                    {
                        _tradeItem.BrokerageAccountType = null;
                    }

                    // Runs for both a set and a cleared account; refreshing the collection views
                    // makes their filters and sorting re-evaluate against the new AccountData.
                    _tradeItem.SelectTradeType();
                    _tradeItem.ActionList.View.Refresh();
                    _tradeLists.ActionList.Refresh();
                    RaisePropertyChanged(PropertyNameSelectedAccount);
                    _tradeItem.RaiseProperty(PropertyNameTradeItemTradeAction);

                    SetContextualOrders();
                    SetContextualPosition();

                    SubscribeToPositionChanges(_selectedAccount);
                }
            }
        }

        public AccountBalances Balances
        {
            get { return _balances; }
            set
            {
                if (!Equals(_balances, value))
                {
                    _balances = value;
                    RaisePropertyChanged(PropertyNameBalances);
                }
            }
        }

        public IEnumerable<Account> TradableAccounts
        {
            get
            {
                // Returns null rather than an empty sequence when Accounts is null; otherwise the
                // query is deferred, so each enumeration re-reads Accounts and keeps only
                // tradable, non-hidden accounts ordered by Number.
                return Accounts == null ? null :
                    Accounts.Where(accounts => accounts.IsTradable && !accounts.Indicators.IsHidden).OrderBy(accounts => accounts.Number);
            }
        }

        /// <summary>
        /// The [Import] properties are filled in by MEF composition; the Lazy ones create their
        /// service only on first access to Value.
        /// </summary>
        [Import]
        public IGlobalPreferences GlobalPreferences { get; set; }

        [Import]
        public ILog Logger { get; set; }

        [Import]
        public IOrderService OrderService { get; set; }

        [Import]
        public IAlertService AlertService { get; set; }

        [Import]
        public Lazy<IBalancesService> BalanceService { get; set; }

        [Import]
        public ITradeService TradeService { get; set; }

        [Import]
        public Lazy<ISupportResistanceService> SupportResistanceService { get; set; }
       
        [Import]
        public ITabChartViewModel ChartModel
        {
            get { return _chartModel; }
            set
            {
                // Compared by reference; SetupChartModel runs before the notification, also when
                // the import assigns the model during composition.
                if (_chartModel != value)
                {
                    _chartModel = value;
                    SetupChartModel(_chartModel);
                    RaisePropertyChanged(PropertyNameChartModel);
                }
            }
        }

        [Import]
        public ITradePreferences TradePreferences
        {
            get { return _tradePreferences; }
            set
            {
                if (_tradePreferences != value)
                {
                    // Replacing the preferences does not raise CanSkipPreview or CanSkipConfirm,
                    // which read from this object.
                    _tradePreferences = value;
                    RaisePropertyChanged(PropertyNameTradePreferences);
                }
            }
        }

        public ReadOnlyObservableCollection<Account> Accounts
        {
            get { return _accounts; }
            set
            {
                if (_accounts != value)
                {
                    _accounts = value;
                    RaisePropertyChanged(PropertyNameAccounts);
                    // TradableAccounts is derived from Accounts, so it is announced too;
                    // SetDefaultAccount runs only after both notifications.
                    RaisePropertyChanged(ProperyNameTradableAccounts);
                    SetDefaultAccount();
                }
            }
        }

        public Enum TradeArmorAction
        {
            get
            {
                // With no conditional type the value is the key of TradeItem.TradeAction, or null
                // if none is chosen; otherwise it is the conditional type itself, so BuyOCO
                // returns BuyOCO whatever action TradeItem holds.
                return ConditionalTradeType == TradeArmorConditionalType.None ?
                    TradeItem.TradeAction != null ? (Enum)TradeItem.TradeAction.Key : null : (Enum)ConditionalTradeType;
            }
            set
            {
                if (!Equals(value, TradeArmorAction))
                {
                    // A conditional type goes to ConditionalTradeType, whose setter also assigns
                    // TradeItem's action and order type for the OCO cases.
                    if (value is TradeArmorConditionalType)
                    {
                        ConditionalTradeType = (TradeArmorConditionalType)value;
                    }
                    else
                    {
                        // Resetting to None first clears both bracket trades and
                        // TradeItem.OrderType; then the value must be a Trade.Actions that exists
                        // in AllActionList, or the cast or First throws.
                        ConditionalTradeType = TradeArmorConditionalType.None;
                        var tradeAction = (Trade.Actions) value;
                        TradeItem.TradeAction = Trade.AllActionList.First(a => a.Key == tradeAction);
                    }
                    RaisePropertyChanged(PropertyNameTradeArmorAction);
                }
            }
        }

        public TradeArmorConditionalType ConditionalTradeType
        {
            get { return _conditonalType; }
            set
            {
                if (value != _conditonalType)
                {
                    _conditonalType = value;

                    switch (_conditonalType)
                    {
                        // BuyOCO: lower bracket is a Buy Limit, upper a Buy Stop, and the main
                        // TradeItem a Buy Stop; each bracket gets its action, then cleared price
                        // and amount fields, then its order type, then a refreshed order-type
                        // view.
                        case TradeArmorConditionalType.BuyOCO:
                            TradeItemLower.TradeAction = Trade.AllActionList.First(a => a.Key == Trade.Actions.Buy);
                            TradeItemLower.ClearPriceAndAmountFields();
                            TradeItemLower.OrderType = Trade.AllOrderTypeList.First(a => a.Key == Trade.OrderTypes.Limit);
                            TradeItemLower.OrderTypeList.View.Refresh();

                            // The upper bracket reuses the same action entry as the lower one
                            // rather than looking it up again.
                            TradeItemUpper.TradeAction = TradeItemLower.TradeAction;
                            TradeItemUpper.ClearPriceAndAmountFields();
                            TradeItemUpper.OrderType = Trade.AllOrderTypeList.First(a => a.Key == Trade.OrderTypes.Stop);
                            TradeItemUpper.OrderTypeList.View.Refresh();

                            TradeItem.TradeAction = Trade.AllActionList.First(a => a.Key == Trade.Actions.Buy);
                            TradeItem.OrderType = Trade.AllOrderTypeList.First(a => a.Key == Trade.OrderTypes.Stop);
                            break;
                        // SellOCO mirrors BuyOCO with the order types swapped: lower is a Sell
                        // Stop, upper a Sell Limit, and the main TradeItem a Sell Stop.
                        case TradeArmorConditionalType.SellOCO:
                            TradeItemLower.TradeAction = Trade.AllActionList.First(a => a.Key == Trade.Actions.Sell);
                            TradeItemLower.ClearPriceAndAmountFields();
                            TradeItemLower.OrderType = Trade.AllOrderTypeList.First(a => a.Key == Trade.OrderTypes.Stop);
                            TradeItemLower.OrderTypeList.View.Refresh();

                            TradeItemUpper.TradeAction = TradeItemLower.TradeAction;
                            TradeItemUpper.ClearPriceAndAmountFields();
                            TradeItemUpper.OrderType = Trade.AllOrderTypeList.First(a => a.Key == Trade.OrderTypes.Limit);
                            TradeItemUpper.OrderTypeList.View.Refresh();

                            TradeItem.TradeAction = Trade.AllActionList.First(a => a.Key == Trade.Actions.Sell);
                            TradeItem.OrderType = Trade.AllOrderTypeList.First(a => a.Key == Trade.OrderTypes.Stop);
                            break;
                        // None clears both brackets fully but only the order type of TradeItem;
                        // its action is kept.
                        case TradeArmorConditionalType.None:
                            TradeItem.OrderType = null;
                            TradeItemUpper.TradeAction = null;
                            TradeItemUpper.ClearPriceAndAmountFields();
                            TradeItemUpper.OrderType = null;
                            TradeItemLower.TradeAction = null;
                            TradeItemLower.ClearPriceAndAmountFields();
                            TradeItemLower.OrderType = null;
                            break;
                    }

                    // The displayed items are always cleared, but are rebuilt only while the trade
                    // container is visible; otherwise the list stays empty after this setter.
                    ClearTradeArmorTradeItems();

                    if (IsTradeContainerVisible)
                    {
                        switch (_conditonalType)
                        {
                            case TradeArmorConditionalType.None:
                                // A plain trade shows one item wrapping TradeItem with an empty
                                // label.
                                TATradeItem = new TradeArmorTradeItem(TradeItem, Quote, string.Empty);
                                TradeArmorTradeItems.Add(TATradeItem);
                                break;
                            case TradeArmorConditionalType.BuyOCO:
                            case TradeArmorConditionalType.SellOCO:
                                // OCO shows two items, lower added before upper, each wrapping its
                                // bracket Trade with its bracket label.
                                TATradeItemLower = new TradeArmorTradeItem(TradeItemLower, Quote, LowerBracketOrder);
                                TATradeItemUpper = new TradeArmorTradeItem(TradeItemUpper, Quote, UpperBracketOrder);
                                TradeArmorTradeItems.Add(TATradeItemLower);
                                TradeArmorTradeItems.Add(TATradeItemUpper);
                                break;
                        }
                    }
                    RaisePropertyChanged(PropertyNameConditionalTradeType);
                }
            }
        }

        /// <summary>
        /// The three Trade objects are read-only here; ConditionalTradeType changes their contents,
        /// never the instances.
        /// </summary>
        public Trade TradeItem
        {
            get { return _tradeItem; }
        }

        public Trade TradeItemUpper
        {
            get { return _tradeItemUpper; }
        }

        public Trade TradeItemLower
        {
            get { return _tradeItemLower; }
        }

        public ICollectionView ActionList
        {
            // The same view that the SelectedAccount setter refreshes after an account change.
            get { return _tradeLists.ActionList; }
        }

        public IDictionary<String, ReadOnlyObservableCollection<Position>> Positions
        {
            get { return _positions; }
            set
            {
                // Compared by reference, so changes inside the dictionary or its collections raise
                // nothing here.
                if (_positions != value)
                {
                    _positions = value;
                    RaisePropertyChanged(PropertyNamePositions);
                }
            }
        }

        public ReadOnlyObservableCollection<OrderStatus> Orders
        {
            get { return _orders; }
            set
            {
                if (_orders != value)
                {
                    _orders = value;
                    RaisePropertyChanged(PropertyNameOrders);
                }
            }
        }

        public ReadOnlyObservableCollection<PriceTrigger> PriceTriggers
        {
            get { return _priceTriggers; }
            set
            {
                if (_priceTriggers != value)
                {
                    _priceTriggers = value;
                    RaisePropertyChanged(PropertyNamePriceTriggers);
                }
            }
        }

        public String Symbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                // String != is an ordinal, case-sensitive comparison, so "abc" to "ABC" counts as
                // a change and resets everything below.
                if (_symbol != value)
                {
                    _symbol = value;
                    RaisePropertyChanged(PropertyNameSymbol);

                    // Orders, price triggers, position and support/resistance belong to the old
                    // symbol and are reset before validation, even if the new symbol turns out
                    // invalid.
                    ClearContextualOrders();
                    ClearContextualPriceTriggers();

                    ContextualPosition = null;
                    Support = -1;
                    Resistance = -1;

                    // When the tool is linked the symbol is pushed to the global context before
                    // validation, so an invalid symbol is propagated as well.
                    if (ToolLayoutProperties != null && ToolLayoutProperties.IsLinked && GlobalContext != null)
                    {
                        GlobalContext.Symbol = _symbol;
                    }

                    // DisplaySymbol is updated only for a valid symbol; on error it keeps the
                    // previous value while the error is set on Symbol.
                    var error = ValidateSymbol(_symbol);
                    if (error != null)
                    {
                        SetError(PropertyNameSymbol, error);
                    }
                    else
                    {
                        ClearError(PropertyNameSymbol);
                        DisplaySymbol = _symbol;
                    }
                }
            }
        }

        public PriceSliderBarSnapPoints SnapPoints
        {
            get { return _snapPoints; }
            set
            {
                // Only HighPrice and LowPrice are compared: from High 10, Low 5 to High 10, Low
                // 5.5 the low differs by 0.5 and the value is stored, while a value equal in both
                // prices is ignored even if other members differ.
                if (Math.Abs(_snapPoints.HighPrice - value.HighPrice) > Double.Epsilon ||
                    Math.Abs(_snapPoints.LowPrice - value.LowPrice) > Double.Epsilon)
                {
                    _snapPoints = value;
                    RaisePropertyChanged(PropertyNameSnapPoints);
                }
            }
        }

        public bool HasQuote
        {
            get
            {
                return _hasQuote;
            }
            set
            {
                if (_hasQuote != value)
                {
                    _hasQuote = value;
                    RaisePropertyChanged(PropertyNameHasQuote);
                }
            }
        }

        /// <summary>
        /// The order fields below raise a notification only on a real change; enums and long use
        /// !=, the two prices use the Double.Epsilon test.
        /// </summary>
        public long OrderQuantity
        {
            get
            {
                return _orderQuantity;
            }
            set
            {
                if (_orderQuantity != value)
                {
                    _orderQuantity = value;
                    RaisePropertyChanged(PropertyNameOrderQuantity);
                }
            }
        }

        public Trade.Actions OrderAction
        {
            get
            {
                return _orderAction;
            }
            set
            {
                if (_orderAction != value)
                {
                    _orderAction = value;
                    RaisePropertyChanged(PropertyNameOrderAction);
                }
            }
        }

        public Trade.OrderTypes OrderTypeTop
        {
            get
            {
                return _orderTypeTop;
            }
            set
            {
                if (_orderTypeTop != value)
                {
                    _orderTypeTop = value;
                    RaisePropertyChanged(PropertyNameOrderTypeTop);
                }
            }
        }

        public Trade.OrderTypes OrderTypeBottom
        {
            get
            {
                return _orderTypeBottom;
            }
            set
            {
                if (_orderTypeBottom != value)
                {
                    _orderTypeBottom = value;
                    RaisePropertyChanged(PropertyNameOrderTypeBottom);
                }
            }
        }

        public Trade.TIFs OrderTIF
        {
            get
            {
                return _orderTIF;
            }
            set
            {
                if (_orderTIF != value)
                {
                    _orderTIF = value;
                    RaisePropertyChanged(PropertyNameOrderTIF);
                }
            }
        }

        public Trade.Conditions OrderCondition
        {
            get
            {
                return _orderCondition;
            }
            set
            {
                if (_orderCondition != value)
                {
                    _orderCondition = value;
                    RaisePropertyChanged(PropertyNameOrderCondition);
                }
            }
        }

        public double OrderPriceTop
        {
            get
            {
                return _orderPriceTop;
            }
            set
            {
                if (Math.Abs(_orderPriceTop - value) > Double.Epsilon)
                {
                    _orderPriceTop = value;
                    RaisePropertyChanged(PropertyNameOrderPriceTop);
                }
            }
        }

        public double OrderPriceBottom
        {
            get
            {
                return _orderPriceBottom;
            }
            set
            {
                if (Math.Abs(_orderPriceBottom - value) > Double.Epsilon)
                {
                    _orderPriceBottom = value;
                    RaisePropertyChanged(PropertyNameOrderPriceBottom);
                }
            }
        }

        public List<SupportResistanceHoldingPeriod> SupportResistanceHoldingPeriods
        {
            // Returns the field instance itself with no setter and no notification, so changes to
            // its contents are not announced here.
            get { return _supportResistanceHoldingPeriods; }
        }
    }
}
