/*
 * Runs the trade ticket's order flow. PlaceOrderRequest reclassifies a GTD time-in-force by
 * comparing it with market close times, sets the expiration alert days, then sends the order
 * through TradeRequest, or through SubmitOCOOrder for conditional orders. TradeRequest validates
 * the fields, moves the trade items through the Reset, Verify, Confirm and Send states, and
 * invokes the trade service with a completion callback. LaunchTrade, NewTrade, EditTrade,
 * ClearTrade and CloseTrade open and reset the ticket. InitializeReplaceOrder turns an existing
 * equity order into a replace ticket through OrderStatusToContext. The trade items _tradeItem,
 * _tradeItemLower and _tradeItemUpper are state shared by many of these methods.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.Kali.Common.Abstractions;

    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        private void PlaceOrderRequest()
        {
            // The skip-preview and skip-confirm choices are copied onto _tradeItem before the
            // time-in-force and submit steps, so IsTradeOperationTypeConfirm later sees the
            // current IsSOP value.
            _tradeItem.IsSOP = CanSkipPreview;
            _tradeItem.IsSOC = CanSkipConfirm;

            // Only a GTD order with both an expiration date and an expiration time is
            // reclassified, and only when SessionModelData returns a market close time to compare
            // against.
            if (_tradeItem.TIF != null && _tradeItem.TIF.Key == Trade.TIFs.GTD)
            {
                if (_tradeItem.GtcExpirationDate != null &&
                    _tradeItem.GtcExpirationTime != null)
                {
                    // The expiration instant takes its year, month and day from the date field and
                    // its hour, minute and second from the time field, so any milliseconds are
                    // dropped.
                    var date = new DateTime(
                        _tradeItem.GtcExpirationDate.Value.Year,
                        _tradeItem.GtcExpirationDate.Value.Month,
                        _tradeItem.GtcExpirationDate.Value.Day,
                        _tradeItem.GtcExpirationTime.Value.Hour,
                        _tradeItem.GtcExpirationTime.Value.Minute,
                        _tradeItem.GtcExpirationTime.Value.Second);

                    var closeTime = SessionModelData.GetMarketCloseDateTime();

                    if (closeTime.HasValue)
                    {
                        // An expiration exactly at the close time becomes a plain DAY order,
                        // because it ends when that session ends anyway.
                        if (closeTime.Value == date)
                        {
                            _tradeItem.TIF = Trade.AllTIFList.FirstOrDefault(item => item.Key == Trade.TIFs.DAY);
                        }
                        else if (closeTime.Value > date)
                        {
                            // An expiration before the close stays GTD and is only relabelled as a
                            // custom day order.
                            _tradeItem.TIF.CustomDescription = "Custom Day";
                        }
                        else if (closeTime.Value < date)
                        {
                            // The expiration is after the close and the close is still after
                            // CurrentDate. An expiration equal to the trading day that
                            // TradeArmorHelper picks from CurrentDate becomes GTC, and any other
                            // expiration stays GTD with a custom good-til-canceled label.
                            if (closeTime.Value > CurrentDate)
                            {
                                var priorTradingDay = TradeArmorHelper.Instance.GetTradingDayCloseto180Day(CurrentDate);

                                if (date == priorTradingDay)
                                {
                                    _tradeItem.TIF =
                                        Trade.AllTIFList.FirstOrDefault(item => item.Key == Trade.TIFs.GTC);
                                }
                                else
                                {
                                    _tradeItem.TIF.CustomDescription = "Custom Good ‘til Canceled";
                                }
                            }
                            else if (closeTime.Value < CurrentDate)
                            {
                                // The close is already before CurrentDate, so the expiration is
                                // compared with the next session's close instead. Equal becomes
                                // DAY, earlier is labelled Custom Day, and later is labelled
                                // custom good-til-canceled. If the close equals CurrentDate,
                                // neither branch runs and the TIF is left unchanged.
                                var nextTradingDay = GetNextTradingDay();

                                if (date == nextTradingDay)
                                {
                                    _tradeItem.TIF = Trade.AllTIFList.FirstOrDefault(item => item.Key == Trade.TIFs.DAY);
                                }
                                else if (date < nextTradingDay)
                                {
                                    _tradeItem.TIF.CustomDescription = "Custom Day";
                                }
                                else if (date > nextTradingDay)
                                {
                                    _tradeItem.TIF.CustomDescription = "Custom Good ‘til Canceled";
                                }
                            }
                        }
                    }
                }
            }

            //Add days to expiration date for warning
            if (_tradeItem.GtcExpirationDate.HasValue)
            {
                var daysToAlertPreference = OrderPreferences.Value.OrderNearingExpirationAlertDays;

                // A preference of zero or less turns the nearing-expiration alert off, so
                // GtcExpirationAlertSettingDays is left as it was.
                if (_tradeItem.TIF != null && daysToAlertPreference > 0)
                {
                    if (_tradeItem.TIF.Key == Trade.TIFs.GTC ||
                        _tradeItem.TIF.Key == Trade.TIFs.GTD)
                    {
                        var alertBusinessDay = this.CalculateGtcAlertExpirationDay(
                            _tradeItem.GtcExpirationDate.Value, 
                            daysToAlertPreference);

                        // Suppose the expiration is a Friday and the preference is 2. If Thursday
                        // and Wednesday are trading days, the alert day is Wednesday. On or after
                        // that Wednesday the alert days are set to 0, because the order is already
                        // inside the alert window.
                        _tradeItem.GtcExpirationAlertSettingDays = this.CurrentDate >= alertBusinessDay
                                                                       ? 0
                                                                       : daysToAlertPreference;
                    }
                }
            }

            // Only orders with no conditional type go through the single-trade path. Every other
            // type is submitted as an OCO order.
            if (ConditionalTradeType == TradeArmorConditionalType.None)
            {
                TradeRequest();
            }
            else
            {
                SubmitOCOOrder();
            }
        }

        /// <summary>
        /// Steps back one calendar day at a time from the expiration and counts only the days
        /// SessionModelData.IsTradingDay accepts. The expiration day itself is never counted. For
        /// example, a Monday expiration with 1 alert day, where the weekend is not trading days,
        /// returns Friday. A count of zero or less returns the expiration unchanged.
        /// </summary>
        private DateTime CalculateGtcAlertExpirationDay(DateTime expirationDate, int alertBusinessDays)
        {
            var date = expirationDate;
            var remainingBusinessDays = alertBusinessDays;

            while (remainingBusinessDays > 0)
            {
                date = date.AddDays(-1);

                if (SessionModelData.IsTradingDay(date))
                {
                    remainingBusinessDays--;
                }
            }

            return date;
        }

        /// <summary>
        /// Probes each day after CurrentDate until GetMarketCloseDateTime returns a value. The
        /// result is that day's close date-time, not midnight, which is why PlaceOrderRequest
        /// compares it with a full expiration instant.
        /// </summary>
        private DateTime GetNextTradingDay()
        {
            var current = CurrentDate;

            DateTime? day = current.AddDays(1);
            DateTime? result;
            do
            {
                result = SessionModelData.GetMarketCloseDateTime(day);
                day = day.Value.AddDays(1);
            }
            while (result == null);

            return result.Value;
        }

        private void TradeRequest()
        {
            // Validation runs first and leaves any errors set on the view model. The request is
            // only sent when neither the view model nor the trade item has errors and a quote is
            // loaded.
            ValidateTradeFields();

            if (!HasErrors && !_tradeItem.HasErrors && QuoteItem != null)
            {
                UpdateTradeStateAndOperation();
                // The service's reply goes to OnVerifyConfirmTradeRequestComplete, which handles
                // the verify and confirm results.
                var request = new Request<Trade, ResponseWrapper<Trade>>(_tradeItem, OnVerifyConfirmTradeRequestComplete);
                request.Invoke(TradeService);
            }
        }

        /// <summary>
        /// Validate all required trade fields and set an error on the view model.
        /// </summary>
        protected void ValidateTradeFields()
        {
            // Errors from an earlier attempt are cleared first so that only the current problems
            // stay. OCO orders validate the lower and upper items instead of the main item.
            ClearAllErrors();

            switch (ConditionalTradeType)
            {
                case TradeArmorConditionalType.None:
                    _tradeItem.ValidateFields();
                    break;
                case TradeArmorConditionalType.BuyOCO:
                case TradeArmorConditionalType.SellOCO:
                    _tradeItemLower.ValidateFields();
                    _tradeItemUpper.ValidateFields();
                    break;
            }

            if (SelectedAccount == null)
                SetError(PropertyNameSelectedAccount, "Select an account");

            if (string.IsNullOrWhiteSpace(Symbol))
                SetError(PropertyNameSymbol, "Enter a symbol");
        }

        /// <summary>
        /// Moves the items one step forward from the state that GetTradeState reads. Reset moves
        /// all three items to Verify, and Verify moves all three to Confirm. In any other state,
        /// only a replace item that skips preview and is already in Send is set to Confirm.
        /// </summary>
        public void UpdateTradeStateAndOperation()
        {
            var state = GetTradeState();

            switch (state)
            {
                case Trade.TradeOperationType.Reset:
                    _tradeItem.TradeOperation = Trade.TradeOperationType.Verify;
                    _tradeItemLower.TradeOperation = Trade.TradeOperationType.Verify;
                    _tradeItemUpper.TradeOperation = Trade.TradeOperationType.Verify;
                    break;
                case Trade.TradeOperationType.Verify:
                    _tradeItem.TradeOperation = Trade.TradeOperationType.Confirm;
                    _tradeItemLower.TradeOperation = Trade.TradeOperationType.Confirm;
                    _tradeItemUpper.TradeOperation = Trade.TradeOperationType.Confirm;
                    break;
                case Trade.TradeOperationType.Confirm:
                default:
                    if (IsTradeOperationTypeConfirm(_tradeItem))
                    {
                        _tradeItem.TradeOperation = Trade.TradeOperationType.Confirm;
                    }
                    if (IsTradeOperationTypeConfirm(_tradeItemLower))
                    {
                        _tradeItemLower.TradeOperation = Trade.TradeOperationType.Confirm;
                    }
                    if (IsTradeOperationTypeConfirm(_tradeItemUpper))
                    {
                        _tradeItemUpper.TradeOperation = Trade.TradeOperationType.Confirm;
                    }
                    break;
            }
            // The main item's TradeState becomes Send, which is the value GetTradeState reads for
            // a non-conditional trade on the next call.
            _tradeItem.TradeState = Trade.TradeOperationType.Send;
            _tradeItemLower.TradeOperation = Trade.TradeOperationType.Send;
            _tradeItemUpper.TradeOperation = Trade.TradeOperationType.Send;
        }

        /// <summary>
        /// True only for a replace trade that skips preview and whose state is already Send.
        /// </summary>
        private bool IsTradeOperationTypeConfirm(Trade trade)
        {
            return trade.IsReplace &&
                   trade.IsSOP &&
                   trade.TradeState == Trade.TradeOperationType.Send;
        }

        /// <summary>
        /// The state comes from the main item for a single trade and from the lower item for OCO
        /// orders. Any other conditional type returns None, which UpdateTradeStateAndOperation
        /// handles in its default branch.
        /// </summary>
        private Trade.TradeOperationType GetTradeState()
        {
            var state = Trade.TradeOperationType.None;

            switch (ConditionalTradeType)
            {
                case TradeArmorConditionalType.None:
                    state = _tradeItem.TradeState;
                    break;
                case TradeArmorConditionalType.BuyOCO:
                case TradeArmorConditionalType.SellOCO:
                    state = _tradeItemLower.TradeState;
                    break;                
            }

            return state;
        }

        private void NewTrade()
        {
            // The ticket is cleared first, then marked as a new order rather than a replace.
            // EditTrade then puts it in the Reset state, so the next submit starts at Verify.
            ClearTrade();
            TradeItem.IsReplace = false;
            this.EditTrade();
            RaisePropertyChanged(PropertyNameTradeArmorAction);
        }

        private void LaunchTrade(double? price)
        {
            // Launches with a price only, leaving the action and order type at the values
            // initialization gives them.
            this.LaunchTrade(price, null, null);
        }

        private void LaunchTrade(double? price, Trade.Actions? action, Trade.OrderTypes? orderType)
        {
            // Nothing happens unless the quote validates. Any replace in progress is undone before
            // the ticket is rebuilt.
            if (ValidateQuote(this.QuoteItem))
            {
                UndoInProcessReplaces();
                this.IsTradeContainerVisible = true;
                this.NewTrade();
                this.InitializeTradeItem();
                this.TATradeItem = new TradeArmorTradeItem(_tradeItem, this.Quote, string.Empty);

                // The optional order type, action and price are applied after InitializeTradeItem,
                // so they override its defaults. First throws if the list has no matching key.
                if (orderType != null)
                {
                    _tradeItem.OrderType = Trade.AllOrderTypeList.First(a => a.Key == orderType.Value);
                }

                if (action != null)
                {
                    _tradeItem.TradeAction = Trade.AllActionList.First(a => a.Key == action.Value);
                }

                if (price != null)
                {
                    TATradeItem.Price = price.Value;
                }

                TradeArmorTradeItems.Add(TATradeItem);

                this.IsLaunchTradeAndAlertControlVisible = false;
            }
        }
        
        /// <summary>
        /// Putting the item in Reset makes the next UpdateTradeStateAndOperation start again at
        /// Verify. The CanSkipPreview change is raised even when TradeItem is null.
        /// </summary>
        private void EditTrade()
        {
            if (TradeItem != null)
            {
                TradeItem.TradeState = Trade.TradeOperationType.Reset;
                WarningMessage = string.Empty;
            }
            RaisePropertyChanged(PropertyNameCanSkipPreview);
        }
        
        private void ClearTrade()
        {
            ClearAllErrors();
            ClearTradeArmorTradeItems();

            // Each of the three trade items is cleared and its option list views are refreshed.
            // Its request status is set back to Success with no message, so no earlier result
            // stays on screen.
            foreach (var trade in new[] {TradeItem, TradeItemLower, TradeItemUpper})
            {
                trade.Clear(false);
                trade.ActionList.View.Refresh();
                trade.OrderTypeList.View.Refresh();
                trade.TIFList.View.Refresh();
                trade.BasedOnList.View.Refresh();
                trade.OrderTypeList.View.Refresh();
                trade.TradeRequestStatus = ResponseStatusCode.Success;
                trade.StatusMessage = null;
            }

            // The ticket's action goes back to Buy, and the position and GTC date and time are
            // emptied.
            TradeArmorAction = Trade.Actions.Buy;
            _tradeLists.ActionList.Refresh();

            Position = null;

            GTCTime = null;
            GTCDate = null;

            RaisePropertyChanged(PropertyNameCanSkipPreview);
        }

        private void LaunchAlert()
        {
            //INTENTIONALLY TO BE LEFT BLANK
        }

        /// <summary>
        /// Hides the ticket, undoes any replace in progress, removes the ticket items and leaves a
        /// fresh Reset trade behind.
        /// </summary>
        private void CloseTrade()
        {
            IsTradeContainerVisible = false;
            UndoInProcessReplaces();     
            ClearTradeArmorTradeItems();
            NewTrade();
        }

        /// <summary>
        /// Only trailing orders are queried. The request asks the order service for trail
        /// information, keyed by the order number and the account number.
        /// </summary>
        private void GetTrailingPrice(OrderStatus order)
        {
            if (!order.IsTrail) 
                return;

            var urequest = new OrderRequest
            {
                OrderRequestType = RequestType.STK_GetTrailInfo,
                OrderNumber = order.OrderNumber,
                AccountNumber = order.AccountNumber
            };
            var request = new Request<OrderRequest, ResponseWrapper<bool>>(urequest, TrailingPriceReceived);
            request.Invoke(OrderService);
        }

        private void TrailingPriceReceived(Response<OrderRequest, ResponseWrapper<bool>> response)
        {
            // A reply with no parameters or a non-success status is ignored.
            if (response.Params == null || response.Result.Status != ResponseStatusCode.Success) 
                return;

            // The order is matched on both the order number and the account number, and a reply
            // for an order no longer in the list is dropped.
            var order = _contextualOrders.FirstOrDefault(x => x.OrderNumber == response.Params.OrderNumber &&
                                                              x.AccountNumber == response.Params.AccountNumber);
            if (order == null)
                return;

            order.UpdateTrailingPrice();
        }

        /// <summary>
        /// Turns an existing order into a replace ticket. A null argument is ignored, and
        /// conditional or non-equity orders throw before any state changes.
        /// </summary>
        private void InitializeReplaceOrder(TradeArmorOrderStatus tradeArmorOrderStatus)
        {
            if (tradeArmorOrderStatus == null) return;

            var order = tradeArmorOrderStatus.InternalOrderStatus;

            // Conditional orders, and orders that are not equity, are rejected before any state
            // changes, since OrderStatusToContext accepts equity only.
            if (order.IsConditionalOrder || !order.IsEquity)
                throw new ArgumentException(@"Only non-conditional equity orders supported",
                                                              "tradeArmorOrderStatus");

            // Pending replaces are undone and the ticket is cleared before this item is marked as
            // a replace and put in Reset.
            UndoInProcessReplaces();

            ClearTrade();

            TradeItem.IsReplace = true;
            TradeItem.ClearAmountsOnOrderTypeChange = false;
            EditTrade();
           
            // The order's fields are copied into a Context, which then fills TradeItem.
            var context = OrderStatusToContext(order);

            FillTradeWithContext(TradeItem, context);

            IsTradeContainerVisible = true;                     

            //Cleanup orignal order item.
            tradeArmorOrderStatus.Cleanup();
            //remove the listener to the orderstatus event.
            tradeArmorOrderStatus.InternalOrderStatus.PropertyChanged -= OnOrderStatusPropertyChanged;
            // The original order is cleaned up and unsubscribed before it is removed from
            // ContextualOrders. The replace ticket item then gets the order number with "REPL"
            // appended and keeps a reference to the original OrderStatus.
            ContextualOrders.Remove(tradeArmorOrderStatus);

            TradeArmorTradeItems.Add(
                new TradeArmorTradeItem(
                    TradeItem, 
                    this.Quote, 
                    tradeArmorOrderStatus.OrderNumber + "REPL", 
                    tradeArmorOrderStatus.InternalOrderStatus));
        }        
        /// <summary>
        /// Maps an equity order into a Context. The action and order type are passed as strings,
        /// and the other fields are set by key. CancelOrderNumber carries the original order
        /// number, and IsReplace is always true.
        /// </summary>
        private Context OrderStatusToContext(OrderStatus order)
        {
            if (!order.IsEquity)
                throw new ArgumentException("method only support orders of type Equity","order");

            var context = new Context
            {
                AccountNumber = order.AccountNumber,
                Symbol = order.Symbol,
                TradeAction = order.TradeAction.ToString(),
                OrderQuantity = order.TradeQuantity,
                OrderType = order.TradeOrderType.ToString()
            };

            context["TrailingValueAmount"] = order.TrailingValueAmount;
            context["TrailingValueType"] = order.TrailingValueType;
            context["LimitPrice"] = order.LimitPrice;
            context[PropertyNameTradeItemStopPrice] = order.StopPrice;
            context[PropertyNameTradeItemTIF] = order.TimeInForce;
            context["Conditions"] = order.ConditionCode;
            context[PropertyNameTradeItemIsReplace] = true;
            context["RoutingCode"] = order.RoutingCode;
            context["CancelOrderNumber"] = order.OrderNumber;
            context["TradeRouteIndicator"] = order.TradeRouteIndicator;
            context[PropertyNameTradeItemTradeType] = order.TradeType;

            // The GTC expiration date and time are only set when present, so an order without them
            // leaves those keys unset rather than null.
            if(order.GTCExpirationDate != null)
            {
                context["GTCExpirationDate"] = order.GTCExpirationDate;
            }

            if(order.GTCExpirationTime != null)
            {
                context["GTCExpirationTime"] = order.GTCExpirationTime;
            }
            
            return context;
        }
    }
}
