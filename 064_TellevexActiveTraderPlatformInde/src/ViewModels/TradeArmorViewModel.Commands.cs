/*
 * Handles the rest of the trade ticket view model's work. It processes verify/confirm responses to
 * decide whether to show a warning, resend, clear or close the ticket, or show an error dialog. It
 * exposes lazily built UI commands and maps the conditional order type and trade state onto a
 * ticket container state. It loads price triggers from the alert service and keeps a per-symbol
 * trigger list in step with that collection. It also seeds a fresh trade item with defaults,
 * stored preferences and preset limit prices taken from the current quote.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;

    using BusinessObjects;
    using Controls;
    using DataServices;

    using Tellevex.Kali.Common.Abstractions;

    using Interfaces;
    using Telerik.Windows.Controls;

    using Utilities;
    using Kali.CommonUI.PAL;

    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        /// <summary>
        /// Callback for a verify or confirm request. Any non-failure status drives the ticket
        /// forward using the current trade state, the operation just performed and the
        /// replace/SOP/SOC flags. A failure only shows a dialog.
        /// </summary>
        private void OnVerifyConfirmTradeRequestComplete(Response<Trade, ResponseWrapper<Trade>> response)
        {
            try
            {
                if (response.Result.Status != ResponseStatusCode.Failure)
                {
                    // Refreshes trailing-detail bindings and data triggers first, so the view
                    // reflects the response even when an early return below skips everything else.
                    RaisePropertyChanged(PropertyNameDisplayTrailingDetails);
                    _tradeItem.RaiseTradeChangesForDatatriggers();

                    // Once the trade has reached the Confirm state, the ticket's trade items are
                    // cleared before the remaining checks run.
                    if (Trade.TradeOperationType.Confirm.Equals(_tradeItem.TradeState))
                    {
                        ClearTradeArmorTradeItems();
                    }

                    // Replacing an order while still in Preview has its own path. It always
                    // returns, so the warning reset and auto-close logic below never run for it.
                    if (_tradeItem.IsReplace && Trade.TradeOperationType.Preview == _tradeItem.TradeState)
                    {
                        // For SOP verify, the server warning is stored and the trade request is
                        // sent again immediately, so the next step follows without user input.
                        if (_tradeItem.TradeOperation == Trade.TradeOperationType.Verify && _tradeItem.IsSOP)
                        {
                            WarningMessage = response.Result.WarningMessage;
                            TradeRequest();
                            return;
                        }

                        // For SOC confirm, a stored warning moves the ticket to Confirm so the
                        // user can see it. With no warning, the ticket closes.
                        if (Trade.TradeOperationType.Confirm == _tradeItem.TradeOperation && _tradeItem.IsSOC)
                        {
                            if (!string.IsNullOrEmpty(WarningMessage))
                            {
                                _tradeItem.TradeState = Trade.TradeOperationType.Confirm;
                            }
                            else
                            {
                                CloseTrade();
                            }
                        }

                        return;
                    }

                    if (!_tradeItem.IsReplace || !_tradeItem.IsSOP)
                    {
                        // The server warning is kept only in the Verify state, or in Confirm when
                        // the trade is SOP; every other state clears it. For example, a
                        // non-replace trade in the Edit state ends with an empty WarningMessage.
                        WarningMessage = (Trade.TradeOperationType.Verify.Equals(_tradeItem.TradeState) || (Trade.TradeOperationType.Confirm.Equals(_tradeItem.TradeState) && _tradeItem.IsSOP)) ? response.Result.WarningMessage : string.Empty;
                    }

                    // Auto-close needs no warning plus one of two cases: a non-replace trade with
                    // confirm skipping whose operation isn't Verify, or both preview and confirm
                    // skipping turned on.
                    if (!IsWarningPresent && ((!_tradeItem.IsReplace && CanSkipConfirm && _tradeItem.TradeOperation != Trade.TradeOperationType.Verify) ||
                        (CanSkipPreview && CanSkipConfirm)))
                    {
                        CloseTrade();
                    }
                }
                else
                {
                    // On failure the ticket state is left as is; the user only sees the server's
                    // error text in a modal OK dialog.
                    var errorWindow = new ATMessageWindow("TRADE ERROR", response.Result.ErrorMessage, MessageButtonType.OK, MessageIconType.Exclamation);
                    errorWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handling above is logged and the whole trade is cleared, so
                // the ticket isn't left half-updated.
                Logger.Error(MethodBase.GetCurrentMethod(), ex);
                ClearTrade();
            }
        }

        /// <summary>
        /// Re-raises CanSkipPreview for every preference change, whatever property name the event
        /// carries.
        /// </summary>
        private void OnTradePreferencePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs) => RaisePropertyChanged(PropertyNameCanSkipPreview);
        /// <summary>
        /// Each command is built on first read and cached in its backing field, so every binding
        /// gets the same instance.
        /// </summary>
        public ICommand DeletePriceTriggerCommand => this._deletePriceTriggerCommand ?? (this._deletePriceTriggerCommand = new RelayCommand<TradeArmorPriceTrigger>(DeletePriceTrigger));
        public ICommand CancelOrderCommand => this._cancelOrderCommand ?? (this._cancelOrderCommand = new RelayCommand<TradeArmorOrderStatus>(this.CancelOrder));
        public ICommand SetSymbolCommand => this._setSymbolCommand ?? (this._setSymbolCommand = new RelayCommand<string>((symbol) => { this.Symbol = symbol; }));

        public ICommand SubmitOCOCommand => this._submitOCOCommand ?? (this._submitOCOCommand = new RelayCommand<object>((val) => { SubmitOCOOrder(); }));

        public ICommand SubmitTradeCommand => this._submitTradeCommand ?? (this._submitTradeCommand = new RelayCommand<object>((obj) => PlaceOrderRequest()));

        public ICommand ExchangeTradedFundProspectusCommand => this._exchangeTradedFundProspectusCommand ?? (this._exchangeTradedFundProspectusCommand = new RelayCommand<object>((obj) => OpenExchangeTradedFundProspectusCommand()));

        /// <summary>
        /// The GTC date is applied only when the parameter is false, meaning the picker reported it
        /// is no longer open; opening it does nothing.
        /// </summary>
        public ICommand SetGTCDateTimeCommand => this._setGTCDateTimeCommand ?? (this._setGTCDateTimeCommand = new RelayCommand<Boolean>((isOpened) =>
            {
                if (!isOpened)
                {
                    this.SetGTCDateTime(false);
                }
            }
            ));

        public ICommand ClearTradeCommand => this._clearTradeCommand ?? (this._clearTradeCommand = new RelayCommand<object>((obj) => ClearTrade()));

        public ICommand CloseTradeCommand => this._closeTradeCommand ?? (this._closeTradeCommand = new RelayCommand<object>((obj) => CloseTrade()));

        public ICommand NewTradeCommand => this._newTradeCommand ?? (this._newTradeCommand = new RelayCommand<double?>(LaunchTrade));

        public ICommand EditTradeCommand => this._editTradeCommand ?? (this._editTradeCommand = new RelayCommand<object>((obj) => EditTrade()));

        /// <summary>
        /// Parameters that aren't an order status are ignored, so the command is a no-op for other
        /// bound values.
        /// </summary>
        public ICommand ReplaceTradeCommand => this._replaceTradeCommand ?? (this._replaceTradeCommand = new RelayCommand<object>((parameter) =>
            {
                if (parameter is TradeArmorOrderStatus)
                {
                    InitializeReplaceOrder((TradeArmorOrderStatus)parameter);
                }
            }
            ));

        /// <summary>
        /// Empty or whitespace text leaves LaunchPrice unchanged; other text is parsed with the
        /// current culture.
        /// </summary>
        public ICommand SetLaunchPriceCommand => this._setLaunchPriceCommand ?? (this._setLaunchPriceCommand = new RelayCommand<string>((launchPrice) =>
        {
            if (!string.IsNullOrWhiteSpace(launchPrice))
            {
                LaunchPrice = Double.Parse(launchPrice);
            }
        }
            ));

        public ICommand LaunchAlertCommand => this._launchAlertCommand ?? (this._launchAlertCommand = new RelayCommand<object>((obj) => LaunchAlert()));

        /// <summary>
        /// Only hides the launch trade/alert control; no trade or alert state is reset.
        /// </summary>
        public ICommand LaunchControlCollapsedCommand => this._launchControlCollapsedCommand ?? (this._launchControlCollapsedCommand = new RelayCommand<object>((obj) => IsLaunchTradeAndAlertControlVisible = false));

        /// <summary>
        /// Chooses the ticket layout from two inputs. Example: BuyOCO or SellOCO in Confirm with
        /// IsReplace true gives TradeTicketOCOReplaceConfirm. Conditional types other than None,
        /// BuyOCO and SellOCO leave the current state untouched.
        /// </summary>
        private void UpdateTradeTicketContainerState()
        {
            // Without a trade item there is nothing to map, and the container state keeps its
            // previous value.
            if (this.TradeItem == null)
            {
                return;
            }

            var tradeState = TradeItem.TradeState;
            var isReplace = TradeItem.IsReplace;
            switch (ConditionalTradeType)
            {
                case TradeArmorConditionalType.None:
                    switch (tradeState)
                    {
                        case Trade.TradeOperationType.Verify:
                            TradeTicketContainerState = isReplace ? TradeTicketReplaceVerify : TradeTicketVerify;
                            break;
                        case Trade.TradeOperationType.Confirm:
                            TradeTicketContainerState = isReplace ? TradeTicketReplaceConfirm : TradeTicketConfirm;
                            break;
                        case Trade.TradeOperationType.Edit:
                            TradeTicketContainerState = isReplace ? TradeTicketReplaceEdit : TradeTicketEdit;
                            break;
                        // States other than Verify, Confirm and Edit, such as Preview, fall back
                        // to TradeTicketNone.
                        default:
                            TradeTicketContainerState = TradeTicketNone;
                            break;
                    }
                    break;
                case TradeArmorConditionalType.BuyOCO:
                case TradeArmorConditionalType.SellOCO:
                    switch (tradeState)
                    {
                        case Trade.TradeOperationType.Verify:
                            TradeTicketContainerState = isReplace ? TradeTicketOCOReplaceVerify : TradeTicketOCOVerify;
                            break;
                        case Trade.TradeOperationType.Confirm:
                            TradeTicketContainerState = isReplace ? TradeTicketOCOReplaceConfirm : TradeTicketOCOConfirm;
                            break;
                        case Trade.TradeOperationType.Edit:
                            TradeTicketContainerState = isReplace ? TradeTicketOCOReplaceEdit : TradeTicketOCOEdit;
                            break;
                        default:
                            TradeTicketContainerState = TradeTicketNone;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends a one-element list holding the trigger's id to the alert service; the response
        /// goes to DeletedTriggersCallback.
        /// </summary>
        private void DeletePriceTrigger(TradeArmorPriceTrigger tradeArmorPriceTrigger)
        {
            var triggerIds = new List<String>() { tradeArmorPriceTrigger.PriceTrigger.TriggerId };
            Request<List<String>, ResponseWrapper<bool>> DeleteTriggerRequest =
                new Request<List<String>, ResponseWrapper<bool>>(triggerIds, DeletedTriggersCallback);
            DeleteTriggerRequest.Invoke(AlertService);
        }

        private void DeletedTriggersCallback(Response<List<String>, ResponseWrapper<bool>> response)
        {
            var status = response.Result.Status;
        }

        /// <summary>
        /// The request carries a null payload; the result is handled by TriggersReceived.
        /// </summary>
        private void GetPriceTriggers()
        {
            Request<Object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>> GetTriggerRequest =
                new Request<Object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>(null, TriggersReceived);
            GetTriggerRequest.Invoke(AlertService);
        }

        private void TriggersReceived(Response<Object, ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.PriceTrigger>>> response)
        {
            // Failure or unavailable triggers leave the existing PriceTriggers collection and its
            // handlers as they are.
            if (ResponseStatusCode.Failure == response.Result.Status || ResponseStatusCode.PriceTriggersUnavailable == response.Result.Status)
                return;
            PriceTriggers = response.Result.Response;
            ((INotifyCollectionChanged)PriceTriggers).CollectionChanged += OnPriceTriggersCollectionChanged;
        }
        /// <summary>
        /// Only the first item of each Add or Remove event is looked at; Reset, Replace and Move
        /// events are ignored.
        /// </summary>
        private void OnPriceTriggersCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    var triggerRemoved = e.OldItems[0] as PriceTrigger;
                    // A removal is matched by TriggerId against the wrapped triggers; if none
                    // matches, the contextual list is unchanged.
                    var triggerForCurrentSymbol = _contextualPriceTriggers.FirstOrDefault(t => triggerRemoved != null && t.PriceTrigger != null && t.PriceTrigger.TriggerId == triggerRemoved.TriggerId);
                    if (triggerForCurrentSymbol != null)
                    {
                        _contextualPriceTriggers.Remove(triggerForCurrentSymbol);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    var triggerAdded = e.NewItems[0] as PriceTrigger;
                    // An added trigger is wrapped only when it is for the symbol now shown and is
                    // a buy or sell price trigger.
                    if (triggerAdded != null && triggerAdded.Symbol == Symbol && (PriceTriggerOperators.BuyPriceTrigger == triggerAdded.PriceTriggerOperator || PriceTriggerOperators.SellPriceTrigger == triggerAdded.PriceTriggerOperator))
                    {
                        _contextualPriceTriggers.Add(new TradeArmorPriceTrigger(triggerAdded));
                    }
                    break;
            }
        }

        /// <summary>
        /// Wraps the order's internal status with the selected account and passes it, as a one-item
        /// batch, to the cancel-order view model.
        /// </summary>
        private void CancelOrder(TradeArmorOrderStatus orderToCancel)
        {
            var orderStatusItems = new List<OrderStatusItemData> { new OrderStatusItemData(orderToCancel.InternalOrderStatus, SelectedAccount) };
            CancelOrderViewModel.Value.CancelOrders(orderStatusItems);
        }

        /// <summary>
        /// Resets a new trade item to equity, all-shares-or-max quantity and no condition. It
        /// refreshes the action, order type, TIF and condition views so their filters reapply, then
        /// layers preferences on top.
        /// </summary>
        private void InitializeTradeItem()
        {
            if (_tradeItem != null)
            {
                _tradeItem.QuantityType = Trade.AllQuantityTypeList.First(t => t.Key == Trade.QuantityTypes.AllSharesOrMax);
                _tradeItem.TradeCategory = Trade.TradeCategoryTypes.Equity;
                _tradeItem.ActionList.View.Refresh();
                _tradeItem.OrderTypeList.View.Refresh();
                _tradeItem.TIFList.View.Refresh();
                _tradeItem.ConditionList.View.Refresh();
                _tradeItem.Condition = Trade.AllConditionList.First(t => t.Key == Trade.Conditions.None);
                this.ApplyTradePreferences();
            }
            // The shared action list view is refreshed even when there is no trade item.
            this._tradeLists.ActionList.Refresh();
        }

        /// <summary>
        /// Preferences are applied only to an item in the Edit state, so an item in any other state
        /// keeps its values.
        /// </summary>
        private void ApplyTradePreferences()
        {
            if (_tradePreferences != null && this._tradeItem.TradeState == Trade.TradeOperationType.Edit)
            {
                // A stored quantity of zero or less keeps the item's current quantity.
                if (_tradePreferences.StockQuantity > 0)
                {
                    this._tradeItem.Quantity = this._tradePreferences.StockQuantity;
                }
                if (!string.IsNullOrWhiteSpace(_tradePreferences.StockTIF))
                {
                    _tradeItem.TIF = Trade.AllTIFList.FirstOrDefault(o => o.Code.ToString(CultureInfo.InvariantCulture).Equals(_tradePreferences.StockTIF));
                }
                // Unlike TIF, the condition is always overwritten; a code with no match sets it to
                // null.
                this._tradeItem.Condition = Trade.AllConditionList.FirstOrDefault(o => o.Code == _tradePreferences.StockCondition);
                // An empty stored order type is looked up as the "None Selected" description; an
                // unknown description yields a null order type.
                var preferredType = string.IsNullOrEmpty(_tradePreferences.StockOrderType) ? "None Selected" : _tradePreferences.StockOrderType;
                this._tradeItem.OrderType = Trade.AllOrderTypeList.Where(orderType => orderType.Description.Equals(preferredType)).FirstOrDefault<Trade.OrderTypeItem>();
                // A preferred TIF code of "U" also fills in the GTC values.
                if ("U".Equals(_tradePreferences.StockTIF))
                {
                    AssignGTCValues();
                }
            }
        }

        private void ApplyLimitPricePreferences()
        {
            // Presets are applied only to stock quotes whose limit/stop price is still zero or
            // less and only once preferences are loaded.
            if (this.Quote != null && (Quote.Security.Type == SecurityType.Stock) && this._tradeItem.LimitStopPriceAsDouble <= 0 && this._tradePreferences != null)
            {
                SetLimitPrice(this._tradePreferences.PresetStockBuyLimitValue, this._tradePreferences.PresetStockSellLimitValue, this._tradePreferences.PresetStockBuyLimit, this._tradePreferences.PresetStockSellLimit);
            }
        }

        /// <summary>
        /// Buy-side action codes use the buy preset and sell-side codes use the sell preset; any
        /// other code leaves the price alone. With no action yet, the price falls back to the last
        /// trade rounded to two decimals, e.g. "101.237" becomes "101.24".
        /// </summary>
        private void SetLimitPrice(double buyLimitValue, double sellLimitvalue, String presetBuyLimit, String presetSellLimit)
        {
            if (this._tradeItem.TradeAction != null)
            {
                switch (this._tradeItem.TradeAction.Code)
                {
                    case "BH":
                    case "BCLOSE":
                    case "BOPEN":
                    case "B":
                        SetBuyLimit(presetBuyLimit, buyLimitValue);
                        break;

                    case "SH":
                    case "SOPEN":
                    case "SCLOSE":
                    case "S":
                        SetSellLimit(presetSellLimit, sellLimitvalue);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                this._tradeItem.LimitStopPrice = Math.Round(Double.Parse(this.Quote.Last), 2).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Runs only for order type "L" with an empty limit field, so a price the user typed is
        /// never overwritten. Each preset offsets the ask or bid by the value, e.g. "Buyask" with
        /// ask 10.25 and value 0.25 gives "10.5". An unrecognised preset uses the rounded last
        /// price.
        /// </summary>
        private void SetBuyLimit(String presetBuyLimit, double buyLimitValue)
        {
            if (this._tradeItem.OrderType != null && this._tradeItem.OrderType.Code == "L" && string.IsNullOrWhiteSpace(this._tradeItem.LimitStopPrice))
            {
                switch (presetBuyLimit)
                {
                    case "Buyask":
                        this._tradeItem.LimitStopPrice = (Quote.AskPrice + buyLimitValue).ToString(CultureInfo.InvariantCulture);
                        break;

                    case "BuyATask":
                        this._tradeItem.LimitStopPrice = Quote.AskPrice.ToString(CultureInfo.InvariantCulture);
                        break;

                    case "BuyBLask":
                        this._tradeItem.LimitStopPrice = (Quote.AskPrice - buyLimitValue).ToString(CultureInfo.InvariantCulture);
                        break;

                    case "BuyABbid":
                        this._tradeItem.LimitStopPrice = (Quote.BidPrice + buyLimitValue).ToString(CultureInfo.InvariantCulture);
                        break;

                    case "BuyATbid":
                        this._tradeItem.LimitStopPrice = Quote.BidPrice.ToString(CultureInfo.InvariantCulture);
                        break;

                    case "BuyBLbid":
                        this._tradeItem.LimitStopPrice = (Quote.BidPrice - buyLimitValue).ToString(CultureInfo.InvariantCulture);
                        break;

                    default:
                        this._tradeItem.LimitStopPrice = Math.Round(Double.Parse(this.Quote.Last), 2).ToString(CultureInfo.InvariantCulture);
                        break;
                }
            }
        }
    }
}
