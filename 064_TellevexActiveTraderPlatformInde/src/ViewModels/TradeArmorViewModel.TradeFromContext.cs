/*
 * Copies order details from a Context onto a Trade when TradeArmor is opened from a context.
 * Strings and codes are looked up in Trade's static lists, a time-in-force is derived from any GTC
 * expiration date and time, and the list views are refreshed. The file also sets the title from
 * the trade item's state and replace flag. It adds the order status of each trade item that has an
 * InternalOrderStatus to the contextual orders, subscribing to its changes. State shared with the
 * rest of the partial class includes _tradeItem, _tradeLists, _contextualOrders and Quote.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// The view model for the TradeArmor.
    /// </summary>
    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        #region EventArgs

        /// <summary>
        /// Property-change arguments for CanSkipPreview, OwnedShares and
        /// OwnedSharesLongDescription, created once for the type so the same instances can be
        /// raised repeatedly.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] _quoteEventArgs = new PropertyChangedEventArgs[]
                                                                                  {
                                                                                      new PropertyChangedEventArgs("CanSkipPreview"), new PropertyChangedEventArgs("OwnedShares"), 
                                                                                      new PropertyChangedEventArgs("OwnedSharesLongDescription")
                                                                                  };

        #endregion

        #region Private Methods

        /// <summary>
        /// Fill the Trade object with the Sourcecontext object.
        /// </summary>
        /// <param name="destTrade"> The object to fill with sourceContext data. </param>
        /// <param name="sourceContext"> The context data to fill the Trade object with. </param>
        private void FillTradeWithContext(Trade destTrade, Context sourceContext)
        {
            // A null context leaves destTrade untouched, and the list views below are not
            // refreshed either.
            if (sourceContext == null)
            {
                return;
            }

            DateTime? gtcExpirationTime = null;
            DateTime? gtcExpirationDate = null;

            // A missing key yields false; a present key must hold a boxed bool or the cast throws.
            destTrade.IsReplace = sourceContext.ContainsKey(PropertyNameTradeItemIsReplace)
                                  && (bool)sourceContext[PropertyNameTradeItemIsReplace];

            // Always assigned, so when no action Key's string form matches the context's
            // TradeAction the result is FirstOrDefault's default, replacing any earlier action.
            destTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key.ToString() == sourceContext.TradeAction);

            if (!string.IsNullOrWhiteSpace(sourceContext.AccountType))
            {
                destTrade.TradeType = Trade.AllTradeTypeList.FirstOrDefault(type => type.Key.ToString() == sourceContext.AccountType);
            }

            // A quantity of zero counts as not supplied and leaves both quantities as they were.
            if (Math.Abs(sourceContext.OrderQuantity - default(double)) > double.Epsilon)
            {
                // Equities are floored before conversion. For example, 10.7 gives Quantity 10 and
                // MFQuantity 10.7. Other types go straight to Convert.ToInt64, which rounds to
                // nearest even, so 10.7 gives 11 and 10.5 gives 10.
                var orderquantity = Quote.Security.Type == SecurityType.Equity
                                        ? Math.Floor(sourceContext.OrderQuantity)
                                        : sourceContext.OrderQuantity;

                destTrade.Quantity = Convert.ToInt64(orderquantity);
                destTrade.MFQuantity = Convert.ToDouble(sourceContext.OrderQuantity);
            }

            if (!string.IsNullOrWhiteSpace(sourceContext.OrderType))
            {
                destTrade.OrderType = Trade.AllOrderTypeList.FirstOrDefault(o => o.Key.ToString() == sourceContext.OrderType);
            }

            if (sourceContext.ContainsKey(PropertyNameTradeItemTIF) && !string.IsNullOrWhiteSpace(sourceContext[PropertyNameTradeItemTIF].ToString()))
            {
                // The reference "now" is UTC unless the session supplies DratefenTime. It is used
                // both to rebase the time and to test whether the expiration has already passed.
                var now = DateTime.UtcNow;
                if (SessionModelData.DratefenTime != null)
                {
                    now = SessionModelData.DratefenTime.Value;
                }

                if (sourceContext.ContainsKey("GTCExpirationDate"))
                {
                    gtcExpirationDate = (DateTime)sourceContext["GTCExpirationDate"];
                }

                if (sourceContext.ContainsKey("GTCExpirationTime"))
                {
                    gtcExpirationTime = (DateTime)sourceContext["GTCExpirationTime"];
                    // Only the hour, minute and second of GTCExpirationTime are kept, moved onto
                    // today's date; for example 15:30:00 on any day becomes now's date at
                    // 15:30:00.
                    gtcExpirationTime = new DateTime(now.Year, now.Month, now.Day, gtcExpirationTime.Value.Hour, gtcExpirationTime.Value.Minute, gtcExpirationTime.Value.Second);
                }

                // A supplied time drives the TIF choice; without one, any GTCExpirationDate is
                // read but not used.
                if (gtcExpirationTime != null)
                {
                    if (gtcExpirationDate == null)
                    {
                        // A time with no date is taken to mean today.
                        gtcExpirationDate = now;
                    }

                    var userSelectedDate = gtcExpirationDate.Value;
                    var userSelectedTime = gtcExpirationTime.Value;
                    // Combines the date's day with the time's clock value, dropping milliseconds.
                    // The equality tests below therefore only match targets that also have no
                    // sub-second part.
                    var userExpiration = new DateTime(userSelectedDate.Year, userSelectedDate.Month, userSelectedDate.Day, userSelectedTime.Hour, userSelectedTime.Minute, userSelectedTime.Second);

                    var dayAfterTomorrow = TradeArmorHelper.Instance.GetTradingDayCloseto180Day(now);
                    // Falls back to GetNextTradingDay when the session has no market close time.
                    var marketCloseTime = SessionModelData.GetMarketCloseDateTime(null);
                    if (marketCloseTime == null)
                    {
                        marketCloseTime = GetNextTradingDay();
                    }

                    // Checked in order: a match with GetTradingDayCloseto180Day picks EXT, a match
                    // with the market close picks DAY, and any other expiration picks EC5.
                    if (userExpiration == dayAfterTomorrow)
                    {
                        destTrade.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Key == Trade.TIFs.EXT);
                    }
                    else if (userExpiration == marketCloseTime.Value)
                    {
                        destTrade.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Key == Trade.TIFs.DAY);
                    }
                    else
                    {
                        destTrade.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Key == Trade.TIFs.EC5);
                    }

                    // A past expiration keeps the TIF just chosen but clears both GTC fields on
                    // the trade.
                    if (userExpiration < now)
                    {
                        gtcExpirationDate = null;
                        gtcExpirationTime = null;
                    }

                    destTrade.GtcExpirationDate = gtcExpirationDate;
                    destTrade.GtcExpirationTime = gtcExpirationTime;
                }
                else
                {
                    // Without a time, the TIF is found by matching its Description to the raw TIF
                    // string.
                    destTrade.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Description.Equals(sourceContext[PropertyNameTradeItemTIF].ToString()));
                }
            }

            // Each optional key below only overwrites its Trade property when present and
            // non-blank; otherwise the Trade keeps its existing value.
            if (sourceContext.ContainsKey("TrailingValueType") && !string.IsNullOrWhiteSpace(sourceContext["TrailingValueType"].ToString()))
            {
                destTrade.BasedOn = Trade.AllBasedOnList.FirstOrDefault(b => b.Code.Equals(sourceContext["TrailingValueType"].ToString()));
            }
            
            if (sourceContext.ContainsKey("Conditions") && !string.IsNullOrWhiteSpace(sourceContext["Conditions"].ToString()))
            {
                destTrade.Condition = Trade.AllConditionList.FirstOrDefault(a => a.Description.Equals(sourceContext["Conditions"].ToString()));
            }
            
            // Can override the TradeType set from AccountType above, this time matched by
            // Description rather than Key, so this one wins when both are given.
            if (sourceContext.ContainsKey(PropertyNameTradeItemTradeType) && !string.IsNullOrWhiteSpace(sourceContext[PropertyNameTradeItemTradeType].ToString()))
            {
                destTrade.TradeType = Trade.AllTradeTypeList.FirstOrDefault(t => t.Description.Equals(sourceContext[PropertyNameTradeItemTradeType].ToString()));
            }
            
            // The context's LimitPrice is stored as a string in LimitStopPrice.
            if (sourceContext.ContainsKey("LimitPrice") && !string.IsNullOrWhiteSpace(sourceContext["LimitPrice"].ToString()))
            {
                destTrade.LimitStopPrice = sourceContext["LimitPrice"].ToString();
            }

            if (sourceContext.ContainsKey(PropertyNameTradeItemStopPrice) && !string.IsNullOrWhiteSpace(sourceContext[PropertyNameTradeItemStopPrice].ToString()))
            {
                destTrade.StopPrice = sourceContext[PropertyNameTradeItemStopPrice].ToString();
            }
            
            if (sourceContext.ContainsKey("TrailingValueAmount") && !string.IsNullOrWhiteSpace(sourceContext["TrailingValueAmount"].ToString()))
            {
                destTrade.Amount = sourceContext["TrailingValueAmount"].ToString();
            }

            if (sourceContext.ContainsKey("RoutingCode") && !string.IsNullOrWhiteSpace(sourceContext["RoutingCode"].ToString()))
            {
                destTrade.RoutingCode = sourceContext["RoutingCode"].ToString();
            }

            if (sourceContext.ContainsKey("CancelOrderNumber") && !string.IsNullOrWhiteSpace(sourceContext["CancelOrderNumber"].ToString()))
            {
                destTrade.CancelOrderNumber = sourceContext["CancelOrderNumber"].ToString();
            }            

            if (sourceContext.ContainsKey("TradeRouteIndicator") && !string.IsNullOrWhiteSpace(sourceContext["TradeRouteIndicator"].ToString()))
            {
                destTrade.TradeRouteIndicator = sourceContext["TradeRouteIndicator"].ToString();
            }

            // Required to refresh because if the list is filtered and assigned a value then gets changed
            // to a value that is filtered out then the view is not refresh and will show an unselected value
            destTrade.ActionList.View.Refresh();
            destTrade.OrderTypeList.View.Refresh();
            destTrade.TIFList.View.Refresh();
            destTrade.ConditionList.View.Refresh();
            // Also refreshes the view model's own action list view, which is separate from the
            // trade's.
            this._tradeLists.ActionList.Refresh();
        }

        /// <summary>
        /// Update the TradeTitle with the correct title.
        /// </summary>
        private void UpdateTradeTitle()
        {
            // States other than edit, verify and confirm leave TradeTitle unchanged.
            switch (_tradeItem.TradeState)
            {
                case Trade.TradeOperationType.EditOperation:
                    TradeTitle = _tradeItem.IsReplace ? TradeTitleEditReplace : TradeTitleEdit;
                    break;
                case Trade.TradeOperationType.VerifyOperation:
                    TradeTitle = _tradeItem.IsReplace ? TradeTitleVerifyReplace : TradeTitleVerify;
                    break;
                case Trade.TradeOperationType.ConfirmOperation:
                    TradeTitle = _tradeItem.IsReplace ? TradeTitleConfirmReplace : TradeTitleConfirm;
                    break;
            }
        }

        /// <summary>
        /// When an order is active on the related quote(s), TradeArmor should put the corresponding replace operation in progress on the order status window, for it.
        ///  Otherwise, TradeArmor should put the replace operation on its contextual orderstatus tradestatus window.
        /// </summary>
        private void UndoInProcessReplaces()
        {
            // The query is deferred and runs during the foreach. Calling this twice would
            // subscribe the handler twice and add duplicate entries to _contextualOrders.
            var cancelReplaces = TradeArmorTradeItems.Where(t => t.InternalOrderStatus != null);

            foreach (var cancelReplace in cancelReplaces)
            {
                // Subscribes so status changes on the underlying order reach
                // OnOrderStatusPropertyChanged.
                cancelReplace.InternalOrderStatus.PropertyChanged += OnOrderStatusPropertyChanged;

                _contextualOrders.Add(new TradeArmorOrderStatus(cancelReplace.InternalOrderStatus, Quote));
            }
        }

        #endregion
    }
}
