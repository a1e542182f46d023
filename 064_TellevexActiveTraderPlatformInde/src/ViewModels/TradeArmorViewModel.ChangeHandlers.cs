/*
 * Backs the trade ticket pane of the quote view model: the selected support/resistance period,
 * chart frequency, owned-share and trailing-detail display strings, and the bid/ask launch
 * commands. ActivatePane hooks the view model's own property changes and the trade preference
 * changes, then initializes the trade item and loads accounts, positions, orders, price triggers
 * and selector lists; Deactivate detaches those handlers, disposes the trade item, clears the
 * contextual collections and drops every cached command. A new QuoteItem drives the main refresh:
 * the trade is closed, symbol data, snap points and contextual orders, triggers and position are
 * rebuilt, and the quote's security is pushed into the three trade items. Orders collection
 * changes and order status changes keep the contextual open-orders list in step. Trade item
 * property changes are routed to small handlers that mirror values into
 * ToolLayoutProperties.ToolContext and raise dependent notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.PAL;
using MidpointRounding = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions.MidpointRounding;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        #region Filtered Support Resistance Holding Period

        #region SelectedFilteredSupportResistanceHoldingPeriod

        /// <summary>
        /// Support Resistance Holding period according to security type
        /// </summary>
        public SupportResistanceHoldingPeriod SelectedSupportResistanceHoldingPeriod
        {
            get { return _selectedSupportResistanceHoldingPeriod; }
            set
            {
                // Acting only on a real change keeps equal assignments from triggering another
                // support/resistance request.
                if (_selectedSupportResistanceHoldingPeriod != value)
                {
                    _selectedSupportResistanceHoldingPeriod = value;
                    RaisePropertyChanged(PropertyNameSelectedSupportResistanceHoldingPeriod);
                    // Notification is raised before the data work, so bound controls show the new
                    // period first. A period whose ShortDescription equals TradeTicketNone clears
                    // both levels to zero instead of requesting them for the current Symbol.
                    if (value.ShortDescription != TradeTicketNone)
                    {
                        GetSupportResistance(Symbol);
                    }
                    else
                    {
                        Support = 0;
                        Resistance = 0;                        
                    }
                }
            }
        }

        #endregion

        #endregion
    
        #region SelectedChartTimeFrequency

        public TradeArmorChartTimeFrequency SelectedChartTimeFrequency
        {
            get { return _selectedChartTimeFrequency; }
            set
            {
                // Nothing happens when the same frequency is assigned again.
                if (_selectedChartTimeFrequency != value)
                {
                    _selectedChartTimeFrequency = value;
                    RaisePropertyChanged(PropertyNameSelectedChartTimeFrequency);
                    // The chart is rebuilt only when a chart model exists with a current view
                    // holding at least one preference; otherwise only the stored value and its
                    // notification change.
                    if (ChartModel != null && ChartModel.CurrentView != null && ChartModel.CurrentView.Preferences.Count > 0)
                    {
                        SetupChartModel(_chartModel);
                    }
                }
            }
        }

        #endregion

        #region Chart Time Frequencies

        public List<TradeArmorChartTimeFrequency> ChartTimeFrequencies
        {
            // Returns the backing list instance itself, so callers that add or remove items change
            // the list this view model holds.
            get { return _chartTimeFrequencies; }
        }

        #endregion
    
        #region LastSupportResistanceRequest

        public SupportResistanceRequest LastSupportResistanceRequest { get; set; }

        #endregion

        #region OwnedShares
        /// <summary>
        /// Returns an empty string when the trade action or position is missing or the quantity is zero
        /// </summary>
        public string OwnedShares
        {
            get
            {
                // A missing trade action, a missing position or a zero quantity all give the empty
                // string, which hides the label.
                if (_tradeItem.TradeAction != null && Position != null && Position.Quantity != 0)
                {
                    // The singular suffix is chosen from the unrounded quantity, so only an exact
                    // quantity of 1 reads " share "; 2.5 rounds away from zero to 3 and reads "3
                    // shares ".
                    string shares = string.Format(" {0} ", Position.Quantity == 1 ? "share" : "shares");
                    // Only round for display purposes.
                    Decimal ownedShares = Position.Quantity.Round(MidpointRounding.AwayFromZero);
                    // Up to 999,999 the full text is returned, grouped with the current culture's
                    // separator.
                    if (ownedShares <= 999999)
                    {
                        return ownedShares.ToString("#,0") + shares;
                    }
                    // Larger counts keep the number but cut the suffix to its first four
                    // characters and append an ellipsis, so 1234567 gives "1,234,567 sha...".
                    return string.Format("{0}{1}...", ownedShares.ToString("#,0"), shares.Substring(0, 4));
                }
                return string.Empty;
            }
        }
        #endregion

        #region OwnedSharesTooltip
        /// <summary>
        /// Returns an empty string when the trade action or position is missing or the quantity is zero
        /// </summary>
        public string OwnedSharesLongDescription
        {
            get
            {
                // Same guard and rounding as OwnedShares, but the suffix is never shortened,
                // whatever the size of the number.
                if (_tradeItem.TradeAction != null && Position != null && Position.Quantity != 0)
                {
                    string shares = string.Format(" {0} ", Position.Quantity == 1 ? "share" : "shares");
                    // Only round for display purposes.
                    Decimal ownedShares = Position.Quantity.Round(MidpointRounding.AwayFromZero);
                    return ownedShares.ToString("#,0") + shares;
                }
                return string.Empty;
            }
        }
        #endregion

        #region Display Trailing Details

        /// <summary>
        /// Gets Order trailing details when a trailing basis is set.
        /// </summary>
        public string DisplayTrailingDetails
        {
            get
            {
                // Empty when there is no trade item or no trailing basis.
                if (_tradeItem != null && _tradeItem.BasedOn != null)
                {
                    // "D" puts a dollar sign before the amount and "P" a percent sign after it, so
                    // an amount of 5 on a basis described as "Bid" shows "$5 Bid" or "5% Bid". Any
                    // other indicator shows the amount and basis with no unit.
                    switch (_tradeItem.TrailingValueInd)
                    {
                        case "D":
                            return string.Format("${0} {1}", _tradeItem.Amount, _tradeItem.BasedOn.Description);

                        case "P":
                            return string.Format("{0}% {1}", _tradeItem.Amount, _tradeItem.BasedOn.Description);
                    }
                    return string.Format("{0} {1}", _tradeItem.Amount, _tradeItem.BasedOn.Description);
                }
                return string.Empty;
            }
        }

        #endregion

        #region Overridden Member Variables

        #region Launch Trade From Bid Command

        /// <summary>
        /// The command to launch a trade from the quote pane
        /// </summary>
        public override ICommand LaunchTradeFromBidCommand
        {
            get
            {
                #region lazy initialization

                // The command is created on first read and cached; Deactivate sets the field to
                // null, so the next read after reactivation builds a new one. The command
                // parameter is ignored, and Quote.BidPrice is read when the command executes, not
                // when it is created, to launch a sell limit order.
                return _launchTradeFromBidCommand ?? (_launchTradeFromBidCommand = new RelayCommand<object>(obj => LaunchTrade(Quote.BidPrice, Trade.Actions.Sell, Trade.OrderTypes.Limit)));

                #endregion
            }
        }

        #endregion

        #region LaunchTradeFromAskCommand

        /// <summary>
        /// The command to launch a trade from the quote pane
        /// </summary>
        public override ICommand LaunchTradeFromAskCommand
        {
            get
            {
                #region lazy initialization

                // Same lazy caching as the bid command, but launches a buy limit order at the ask
                // price read at execution time.
                return _launchTradeFromAskCommand ?? (_launchTradeFromAskCommand = new RelayCommand<object>(obj => LaunchTrade(Quote.AskPrice, Trade.Actions.Buy, Trade.OrderTypes.Limit)));

                #endregion
            }
        }

        #endregion

        #region SeedBidAsk
        /// <summary>
        /// Used to indicate that this ViewModel participates in the bid/ask seeding logic
        /// </summary>
        public override bool SeedBidAsk 
        { 
            // Bid/ask seeding applies only while the trade container is hidden.
            get { return !IsTradeContainerVisible; }
        }
        #endregion

        #endregion

        #region ContextualPosition

        public Position ContextualPosition
        {
            get { return _contextualPosition; }
            set
            {
                // Static object.Equals treats two nulls as equal and tolerates null on either
                // side, so setting null twice raises only one notification.
                if (!Equals(_contextualPosition, value))
                {
                    _contextualPosition = value;
                    RaisePropertyChanged(PropertyNameContextualPosition);
                }
            }
        }

        #endregion

        #region Imports

        /// <summary>
        /// Supplied by composition; the Lazy wrapper defers creating the cancel-order view model
        /// until its Value is first read.
        /// </summary>
        [Import]
        public Lazy<ICancelOrderViewModel> CancelOrderViewModel { get; set; }

        #endregion

        #region Overridden Methods

        #region ActivatePane

        /// <summary>
        /// Called when the pane is activated
        /// </summary>
        public override void ActivatePane()
        {
            base.ActivatePane();
            // Removing before adding keeps repeated activations from attaching this handler more
            // than once.
            PropertyChanged -= OnTradeArmorViewModelPropertyChanged;
            PropertyChanged += OnTradeArmorViewModelPropertyChanged;
            if (_tradePreferences != null)
            {
                // Detached again in Deactivate.
                _tradePreferences.PropertyChanged += OnTradePreferencePropertyChanged;
            }
            // The trade item is initialized before accounts, positions, orders and price triggers
            // are loaded, and the support/resistance and chart frequency lists are built last.
            InitializeTradeItem();
            GetAccountsAndPositions();
            GetOrders();
            GetPriceTriggers();
            SetupSupportResistanceHoldingPeriods();
            SetupChartTimeFrequencies();
        }
        #endregion

        #region Deactivate

        /// <summary>
        /// Called when the pane is deactivated
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            // Detaches every handler this view model attached, so the deactivated pane stops
            // reacting to quotes, context, order and trigger updates.
            PropertyChanged -= OnTradeArmorViewModelPropertyChanged;
            if (ContextViewModel != null)
            {
                ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
            }
            if (Orders != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)Orders).CollectionChanged -= OnOrdersCollectionChanged;
            }
            if (PriceTriggers != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)PriceTriggers).CollectionChanged -= OnPriceTriggersCollectionChanged;
            }
            if (_tradeItem != null)
            {
                // The handler is removed before Dispose, so nothing raised during disposal reaches
                // this view model.
                _tradeItem.PropertyChanged -= TradeItem_PropertyChanged;
                _tradeItem.Dispose();
            }
                       
            if (_tradePreferences != null)
            {
                _tradePreferences.PropertyChanged -= OnTradePreferencePropertyChanged;
            }
            // Contextual orders, triggers, trade armor trade items and position are cleared, and
            // position change tracking for the selected account is stopped.
            ClearContextualOrders();
            ClearContextualPriceTriggers();
            ClearTradeArmorTradeItems();
            ContextualPosition = null;
            UnsubscribeFromPositionChanges(_selectedAccount);
            
            // Each cached command is dropped, so every lazy command getter builds a fresh instance
            // on the next activation.
            _setSymbolCommand = null;
            _submitOCOCommand = null;
            _submitTradeCommand = null;
            _setGTCDateTimeCommand = null;
            _exchangeTradedFundProspectusCommand = null;
            _cancelOrderCommand = null;
            _closeTradeCommand = null;
            _editTradeCommand = null;
            _clearTradeCommand = null;
            _newTradeCommand = null;
            _replaceTradeCommand = null;
            _setLaunchPriceCommand = null;
            _launchAlertCommand = null;
            _launchControlCollapsedCommand = null;
            _launchTradeFromBidCommand = null;
            _launchTradeFromAskCommand = null;
        }
        #endregion

        #endregion

        #region Private Methods

        #region OnOrdersCollectionChanged

        /// <summary>
        /// This is required to update the contextual orders at the <b>trade</b> ticket level - to update the current open orders grid
        /// </summary>
        /// <param name="sender">
        /// </param>
        /// <param name="notifyCollectionChangedEventArgs">
        /// </param>
        private void OnOrdersCollectionChanged(object sender,
                                               NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Only Add and Remove are handled; Replace, Move and Reset changes are ignored, and
            // only the first item of NewItems or OldItems is examined.
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var addedOrder = notifyCollectionChangedEventArgs.NewItems[0] as OrderStatus;
                    // An added order joins the contextual list only when it matches the current
                    // symbol and selected account and both its status and its order type are
                    // supported.
                    if (addedOrder != null && addedOrder.Symbol == Symbol && addedOrder.AccountNumber == SelectedAccount.Number && addedOrder.IsOrderStatusSupported() && addedOrder.IsOrderTypeSupported())
                    {
                        #region Subscribe for status changed events

                        // Watching the order's status lets OnOrderStatusPropertyChanged drop it
                        // once its status stops being supported.
                        addedOrder.PropertyChanged += OnOrderStatusPropertyChanged;

                        #endregion
                        // The trailing price is fetched before the order is wrapped together with
                        // the current quote.
                        this.GetTrailingPrice(addedOrder);
                        _contextualOrders.Add(new TradeArmorOrderStatus(addedOrder, Quote));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var orderRemoved = notifyCollectionChangedEventArgs.OldItems[0] as OrderStatus;
                    // Removal matches on both order number and revision number, so a revision
                    // other than the one held in the list is left alone.
                    var removedOrder = _contextualOrders.FirstOrDefault(item => item.OrderNumber == orderRemoved.OrderNumber && item.RevisionNumber == orderRemoved.RevisionNumber);
                    if (removedOrder != null)
                    {
                        #region Unsubscribe status changed events

                        // The handler is detached from the wrapped order status before Cleanup,
                        // mirroring the subscription made on Add.
                        removedOrder.InternalOrderStatus.PropertyChanged -= OnOrderStatusPropertyChanged;

                        #endregion

                        removedOrder.Cleanup();
                        _contextualOrders.Remove(removedOrder);
                    }
                    break;
            }
        }
        #endregion

        #region OnTradeArmorViewModelPropertyChanged

        /// <summary>
        /// Event handler for the view model property changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="propertyChangedEventArgs">The event args</param>
        private void OnTradeArmorViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Every property change is ignored until a quote item carrying a quote exists.
            if (QuoteItem == null || QuoteItem.Quote == null)
            {
                return;
            }
            // Only a QuoteItem change triggers work here.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "QuoteItem":
                    UpdateSymbol(DisplaySymbol);
                    // An invalid quote closes the trade, flags the symbol with an unknown-symbol
                    // error and stops before any symbol-specific data is loaded.
                    if (!ValidateQuote(QuoteItem))
                    {
                        CloseTrade();
                        SetError(PropertyNameSymbol, UnknownSymbolError);
                        return;
                    }
                    // For a valid quote the previous trade is closed before symbol data, snap
                    // points and the contextual orders, triggers and position are rebuilt for the
                    // new symbol.
                    CloseTrade();
                    GetSymbolSpecificData(_symbol);
                    SetSnapPoints();
                    SetContextualOrders();
                    SetContextualPriceTriggers();
                    SetContextualPosition();

                    // The main, lower and upper trade items all receive the new quote's security
                    // before InitializeTradeItem runs.
                    TradeItem.Security = Quote.Security;
                    TradeItemLower.Security = Quote.Security;
                    TradeItemUpper.Security = Quote.Security;

                    InitializeTradeItem();
                    TradeItem.RaiseProperty(PropertyNameTradeItemIsTradeTypeVisible);
                    GetOwnedShares();
                    RaisePropertyChanged(_quoteEventArgs);
                    // HasQuote is set only after the whole refresh, including the quote
                    // notification, has finished.
                    HasQuote = true;
                    break;
            }
        }
        #endregion

        #region OnContextViewModelPropertyChanged

        /// <summary>
        /// Event handler for the context view model property changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="propertyChangedEventArgs">The event args</param>
        private void OnContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (ContextViewModel == null)
            {
                return;
            }

            // Accounts and positions are copied from the context view model as each one is
            // announced.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case PropertyNameAccounts:
                    Accounts = ContextViewModel.Accounts;
                    break;
                case PropertyNamePositions:
                    Positions = ContextViewModel.Positions;
                    break;
            }
            // The check comes after the copy, so the update that completes both sets is applied
            // before this handler detaches itself; later context changes are no longer copied.
            if (ContextViewModel.HasAccounts && ContextViewModel.HasPositions)
            {
                ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
            }
        }
        #endregion

        #region OnOrderStatusPropertyChanged

        /// <summary>
        /// Event handler for the order status property changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="propertyChangedEventArgs">The event args</param>
        private void OnOrderStatusPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var order = sender as OrderStatus;
            // Only Status changes of order status objects are considered.
            if (order == null || propertyChangedEventArgs.PropertyName != "Status")
            {
                return;
            }

            if (!order.IsOrderStatusSupported())
            {
                // Removal here matches on order number only, unlike the collection Remove path,
                // which also compares revision number.
                TradeArmorOrderStatus innerOrder = ContextualOrders.FirstOrDefault(x => x.OrderNumber == order.OrderNumber);
                if (innerOrder != null)
                {
                    //Unsubscribe status changed events
                    innerOrder.InternalOrderStatus.PropertyChanged -= OnOrderStatusPropertyChanged;
                    innerOrder.Cleanup();
                    ContextualOrders.Remove(innerOrder);
                }
            }
        }
        #endregion

        #region OnBalanceRequestComplete

        /// <summary>
        /// Called when a balance request has been completed
        /// </summary>
        private void OnBalanceRequestComplete(Response<BalanceRequest, ResponseWrapper<AccountBalances>> response)
        {
            try
            {
                // Success, Warning and PartialSuccess all replace Balances with the response
                // payload; Failure only writes a debug log line naming the selected account, and
                // any other status is ignored.
                switch (response.Result.Status)
                {
                    case ResponseStatusCode.Success:
                    case ResponseStatusCode.Warning:
                    case ResponseStatusCode.PartialSuccess:
                        Balances = response.Result.Response;
                        break;
                    case ResponseStatusCode.Failure:
                        Logger.Debug(MethodBase.GetCurrentMethod(), "Balance Request failed for account : " + SelectedAccount.Name);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a bad response leaves the previous
                // Balances in place.
                Logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }
        #endregion

        #region TradeItem_PropertyChanged

        /// <summary>
        /// Event handler for the TradeItem property changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="propertyChangedEventArgs">The event args</param>
        private void TradeItem_PropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Routes each trade item property to its handler; the simple cases copy the value
            // straight into ToolLayoutProperties.ToolContext, using an empty string where the
            // value is missing.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case PropertyNameTradeItemTradeState:
                    TradeItem_StateChanged();
                    break;
                case PropertyNameTradeItemTradeAction:
                    TradeItem_ActionChanged();
                    break;
                case PropertyNameTradeItemOrderType:
                    TradeItem_OrderTypeChanged();
                    break;
                case PropertyNameTradeItemTradeType:
                    TradeItem_TypeChanged();
                    break;
                case PropertyNameTradeItemIsReplace:
                    // Switching replace mode only changes the ticket title and container state.
                    UpdateTradeTitle();
                    UpdateTradeTicketContainerState();
                    break;
                case PropertyNameTradeItemQuantity:
                    TradeItem_QuantityChanged();
                    break;
                case PropertyNameTradeItemTIF:
                    TradeItem_TIFChanged();
                    break;
                case PropertyNameTradeItemCondition:
                    ToolLayoutProperties.ToolContext["Conditions"] = _tradeItem.Condition == null ? string.Empty : _tradeItem.Condition.Description;
                    break;
                case PropertyNameTradeItemLimitStopPrice:
                    ToolLayoutProperties.ToolContext["LimitPrice"] = _tradeItem.LimitStopPrice;
                    break;
                case PropertyNameTradeItemStopPrice:
                    ToolLayoutProperties.ToolContext[PropertyNameTradeItemStopPrice] = _tradeItem.StopPrice;
                    break;
                case PropertyNameTradeItemAmount:
                    // A null amount is stored as an empty string.
                    ToolLayoutProperties.ToolContext["TrailingValueAmount"] = _tradeItem.Amount ?? string.Empty;
                    break;
                case PropertyNameTradeItemBasedOn:
                    ToolLayoutProperties.ToolContext["TrailingValueType"] = _tradeItem.BasedOn == null ? string.Empty : _tradeItem.BasedOn.Code;
                    break;
                case PropertyNameTradeItemAccountData:
                    ToolLayoutProperties.ToolContext.AccountNumber = _tradeItem.AccountData == null ? string.Empty : _tradeItem.AccountData.Number;
                    break;
                case PropertyNameTradeItemGtcExpirationDate:
                    // GTCDate follows the trade item even when the date is cleared, but the tool
                    // context is written only for a date that has a value, so clearing the date
                    // leaves the previous context entry in place.
                    GTCDate =_tradeItem.GtcExpirationDate;

                    if (_tradeItem.GtcExpirationDate.HasValue)
                    {
                        ToolLayoutProperties.ToolContext["GTCExpirationDate"] = _tradeItem.GtcExpirationDate.Value;
                    }
                    break;
                case PropertyNameTradeItemGtcExpirationTime:
                    if (_tradeItem.GtcExpirationTime.HasValue)
                    {
                        // GTCTime is built only when both a date and a time are present; a time
                        // without a date sets GTCTime to null while the time itself is still
                        // stored in the tool context.
                        GTCTime = _tradeItem.GtcExpirationDate.HasValue ? new TimeMenuItem(_tradeItem.GtcExpirationTime.Value, true) : null;
                        ToolLayoutProperties.ToolContext["GTCExpirationTime"] = _tradeItem.GtcExpirationTime.Value;
                    }
                    break;
            }
        }
        #endregion

        #region TradeItem_TIFChanged

        /// <summary>
        /// Called when the tif changes
        /// </summary>
        private void TradeItem_TIFChanged()
        {

            // With no TIF, the custom GTC controls are hidden and GTCDate and GTCTime keep their
            // current values.
            ShowCustomGTC = _tradeItem.TIF != null && Trade.TIFs.Custom.Equals(_tradeItem.TIF.Key);

			if (_tradeItem.TIF != null)
			{
				ShowCustomGTC = (_tradeItem.TIF.Key == Trade.TIFs.Custom);
				var key = _tradeItem.TIF.Key;

				// Month and Day set only GTCDate and leave GTCTime unchanged.
				switch (key)
				{
					case Trade.TIFs.Month:


						// Month takes its date from TradeArmorHelper.GetTradingDayCloseto180Day
						// for CurrentDate.
						GTCDate =
							TradeArmorHelper.Instance.GetTradingDayCloseto180Day(
								CurrentDate);


						break;
					case Trade.TIFs.Day:


						// Day uses the market close date and time from the session model.
						GTCDate = SessionModelData.GetMarketCloseDateTime(null);


						break;
					default:
						// Custom initializes the custom date and time; any other TIF clears both
						// GTC fields.
						if (key == Trade.TIFs.Custom)
						{
							InitializeCustomTIFDateTime();
						}
						else
						{
							GTCDate = null;
							GTCTime = null;
						}
						break;
				}
			}
        }
        #endregion

        #region TradeItem_QuantityChanged

        /// <summary>
        /// Called when the trade quantity changes
        /// </summary>
        private void TradeItem_QuantityChanged()
        {
            // A null quantity is recorded as 0 in the tool context.
            ToolLayoutProperties.ToolContext.OrderQuantity = _tradeItem.Quantity.HasValue ? _tradeItem.Quantity.Value : 0;
        }
        #endregion

        #region TradeItem_TypeChanged
        /// <summary>
        /// Called when the trade type changes
        /// </summary>
        private void TradeItem_TypeChanged()
        {
            // The displayed owned-share text depends on the trade type, so both share strings are
            // recomputed and re-announced.
            ToolLayoutProperties.ToolContext[PropertyNameTradeItemTradeType] = _tradeItem.TradeType != null ? _tradeItem.TradeType.Description : string.Empty;
            GetOwnedShares();
            RaisePropertyChanged(PropertyNameOwnedShares);
            RaisePropertyChanged(PropertyNameOwnedSharesLongDescription);
        }
        #endregion

        #region TradeItem_OrderTypeChanged

        /// <summary>
        /// Called when the order type changes
        /// </summary>
        private void TradeItem_OrderTypeChanged()
        {
            // The property value is read once into a local so every step below works on the same
            // trade item.
            var tradeItem = TradeItem;

            // The main trade item passes true here, while the lower and upper items pass false in
            // their own handlers.
            UpdatePriceAndIndicatorsForNewOrderType(tradeItem, true);

            if (tradeItem.OrderType != null)
            {
                ToolLayoutProperties.ToolContext.OrderType = tradeItem.OrderType.Key.ToString();

                // Limit price preferences are applied again whenever a non-null order type is
                // chosen.
                ApplyLimitPricePreferences();

                //default tif
                if (tradeItem.OrderType.Key != Trade.OrderTypes.Market)
                	if (_tradePreferences != null && tradeItem.TradeState == Trade.TradeOperationType.Trade)
                	{
                		// For non-market orders in the Trade state with preferences loaded, the
                		// TIF whose code, formatted with the invariant culture, equals the stock
                		// TIF preference is selected; no match leaves TIF null. A preference
                		// resolving to UserDefault is replaced by Day.
                		tradeItem.TIF = Trade.AllTIFList.FirstOrDefault(o=>o.Code.ToString(CultureInfo.InvariantCulture).Equals(_tradePreferences.StockTIF));
                              if(tradeItem.TIF != null && tradeItem.TIF.Key == Trade.TIFs.UserDefault)
                                   tradeItem.TIF = Trade.AllTIFList.FirstOrDefault(t => t.Key == Trade.TIFs.Day);
                	}
                       
            }
            else
            {
                // A cleared order type is recorded as an empty string.
                ToolLayoutProperties.ToolContext.OrderType = string.Empty;
            }
        }
        #endregion

        #region TradeItem_ActionChanged

        /// <summary>
        /// Called when the trade action changes
        /// </summary>
        private void TradeItem_ActionChanged()
        {
            // The trade action affects trade type visibility, the owned-share text and the limit
            // price preferences, so all of them are refreshed before the action itself is
            // announced.
            _tradeItem.RaiseProperty(PropertyNameTradeItemIsTradeTypeVisible);
            GetOwnedShares();
            RaisePropertyChanged(PropertyNameOwnedShares);
            RaisePropertyChanged(PropertyNameOwnedSharesLongDescription);
            ApplyLimitPricePreferences();
            RaisePropertyChanged(PropertyNameTradeArmorAction);
        }
        #endregion

        #region TradeItem_StateChanged

        /// <summary>
        /// Called when the trade state changes
        /// </summary>
        private void TradeItem_StateChanged()
        {
            // The pane shows as busy only while the trade is in the Submit state.
            IsBusy = _tradeItem.TradeState == Trade.TradeOperationType.Submit;

            UpdateTradeTitle();
            // Title and container state are refreshed first, then the warning and ETF prospectus
            // link visibility notifications are raised.
            UpdateTradeTicketContainerState();

            RaisePropertyChanged(PropertyNameIsWarningPresent);
            RaisePropertyChanged(PropertyNameIsETFProspectusLinkVisible);
        }
        #endregion

        #region TradeItemLower_PropertyChanged

        /// <summary>
        /// Event handler for the TradeItemLower property changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void TradeItemLower_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only order type changes on the lower trade item are handled.
            switch (e.PropertyName)
            {
                case PropertyNameTradeItemOrderType:
                    TradeItemLower_OrderTypeChanged();
                    break;
            }
        }
        #endregion

        #region TradeItemLower_OrderTypeChanged

        /// <summary>
        /// Called when the order type changes on TradeItemLower
        /// </summary>
        private void TradeItemLower_OrderTypeChanged()
        {
            // Passes false where the main trade item's handler passes true.
            UpdatePriceAndIndicatorsForNewOrderType(TradeItemLower, false);
        }
        #endregion

        #region TradeItemUpper_PropertyChanged

        /// <summary>
        /// Event handler for the TradeItemUpper property changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void TradeItemUpper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only order type changes on the upper trade item are handled.
            switch (e.PropertyName)
            {
                case PropertyNameTradeItemOrderType:
                    TradeItemUpper_OrderTypeChanged();
                    break;
            }
        }
        #endregion

        #region TradeItemUpper_OrderTypeChanged

        /// <summary>
        /// Called when the order type changes on TradeItemUpper
        /// </summary>
        private void TradeItemUpper_OrderTypeChanged()
        {
            // Same update as the lower item, also passing false.
            UpdatePriceAndIndicatorsForNewOrderType(TradeItemUpper, false);
        }
        #endregion

        #endregion
    }
}
