/*
 * Fills in and keeps up to date the price, time-in-force and context values of a trade ticket in
 * the view model. When the order type changes, a new limit or stop price is seeded from the
 * previous order's price or from the rounded last quote. A sell-limit preset can instead derive
 * the limit from the ask or bid plus or minus an offset. For good-till-canceled orders,
 * SetBlackoutDates builds the calendar's blocked days, which AssignGTCValues or SetDefaultDateTime
 * then use to choose a default GTC date; both of them and SetGTCDateTime look times up in
 * GTCTimeList, which FillGTCTimeList builds. The remaining members gather the orders, position and
 * price triggers matching the ticket's symbol and account, and submit the OCO trade once
 * validation passes.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        /// <summary>
        /// Derives a default sell limit from the quote and an offset. Example: with an ask of 10.00
        /// and an offset of 0.05, "Sellask" gives "10.05", "SellATask" gives "10" and "SellBLask"
        /// gives "9.95"; the bid presets work the same way on BidPrice.
        /// </summary>
        private void SetSellLimit(string presetSellLimit, double sellLimitvalue)
        {
            // Runs only for order type code "L" and only while the limit is blank, so a price the
            // user has already entered is never overwritten.
            if (_tradeItem.OrderType != null && _tradeItem.OrderType.Code == "L" && string.IsNullOrWhiteSpace(_tradeItem.LimitStopPrice))
            {
                switch (presetSellLimit)
                {
                    case "Sellask":
                        _tradeItem.LimitStopPrice = (Quote.AskPrice + sellLimitvalue).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "SellATask":
                        _tradeItem.LimitStopPrice = Quote.AskPrice.ToString(CultureInfo.InvariantCulture);
                        break;
                    case "SellBLask":
                        _tradeItem.LimitStopPrice = (Quote.AskPrice - sellLimitvalue).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "SellABbid":
                        _tradeItem.LimitStopPrice = (Quote.BidPrice + sellLimitvalue).ToString(CultureInfo.InvariantCulture);
                        break;
                    case "SellATbid":
                        _tradeItem.LimitStopPrice = Quote.BidPrice.ToString(CultureInfo.InvariantCulture);
                        break;
                    case "SellBLbid":
                        _tradeItem.LimitStopPrice = (Quote.BidPrice - sellLimitvalue).ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        // Any unrecognised preset falls back to the last price rounded to 2
                        // decimals, or to blank when Last is empty. Last is written in the current
                        // culture, so it is parsed in it.
                        _tradeItem.LimitStopPrice = string.IsNullOrEmpty(Quote.Last) ? string.Empty : Math.Round(double.Parse(Quote.Last), 2).ToString(CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        /// <summary>
        /// Uses _previousOrderType, a per-trade record of the last order type seen, so that price
        /// fields are reset only when the type really changes, not on every call.
        /// </summary>
        private void UpdatePriceAndIndicatorsForNewOrderType(Trade thisTrade, bool useTradePreferencesForLimit)
        {
            // The first call for a trade seeds Unknown, so the reads below always find a key and
            // any real order type counts as a change.
            _previousOrderType[thisTrade] = _previousOrderType.ContainsKey(thisTrade) ? _previousOrderType[thisTrade] : Trade.OrderTypes.Unknown;
            // A stop-loss keeps its price in StopPrice and every other type keeps it in
            // LimitStopPrice, so the price to carry over is read from the field the previous type
            // used.
            var previousOrderPrice = _previousOrderType[thisTrade] == Trade.OrderTypes.StopLoss ? thisTrade.StopPrice : thisTrade.LimitStopPrice;
            // Last is parsed in the current culture and rounded to 2 decimals, so "12.3456"
            // becomes "12.35"; a missing quote or an empty Last gives an empty string.
            var lastprice = Quote == null || string.IsNullOrEmpty(Quote.Last) ? string.Empty : Math.Round(double.Parse(Quote.Last), 2).ToString(CultureInfo.InvariantCulture);
            // The previous order's price wins, and the last price is used only when that price is
            // blank.
            var defaultPrice = string.IsNullOrWhiteSpace(previousOrderPrice) ? lastprice : previousOrderPrice;
            if (thisTrade.OrderType != null && thisTrade.OrderType.Key != _previousOrderType[thisTrade])
            {
                // previousOrderPrice and defaultPrice were read before this clear, which is why
                // they can still be put back into the cleared fields below.
                thisTrade.ClearPriceAndAmountFields();
                switch (thisTrade.OrderType.Key)
                {
                    case Trade.OrderTypes.StopOnly:
                        thisTrade.Condition = Trade.AllConditionList.FirstOrDefault(a => a.Key == Trade.Conditions.Last);
                        break;
                    case Trade.OrderTypes.Limit:
                        {
                            // With preferences on, the limit starts from the previous price even
                            // when it is blank (there is no fall back to the last price), and
                            // ApplyLimitPricePreferences runs afterwards.
                            if (useTradePreferencesForLimit)
                            {
                                thisTrade.LimitStopPrice = previousOrderPrice;
                                ApplyLimitPricePreferences();
                            }
                            else
                            {
                                thisTrade.LimitStopPrice = defaultPrice;
                            }
                            break;
                        }


                    case Trade.OrderTypes.StopLimit:
                        thisTrade.LimitStopPrice = defaultPrice;
                        break;
                    // A stop-loss gets the same default in both its stop and limit fields.
                    case Trade.OrderTypes.StopLoss:
                        thisTrade.StopPrice = defaultPrice;
                        thisTrade.LimitStopPrice = defaultPrice;
                        break;
                    case Trade.OrderTypes.TrailingStopLoss:
                    case Trade.OrderTypes.TrailingStopLimit:
                        thisTrade.TrailingValueInd = "D";
                        break;
                    case Trade.OrderTypes.TrailingStopLossPercent:
                    case Trade.OrderTypes.TrailingStopLimitPercent:
                        thisTrade.TrailingValueInd = "P";
                        break;
                    default:
                        break;
                }
            }
            // The type is recorded after the switch so that the next call compares against it; a
            // null order type is stored as Unknown.
            _previousOrderType[thisTrade] = thisTrade.OrderType != null ? thisTrade.OrderType.Key : Trade.OrderTypes.Unknown;
        }

        /// <summary>
        /// Passes a CUSIP-keyed context to the browser-launch command; _tradeItem.Security must be
        /// set, because its Cusip is read without a check.
        /// </summary>
        private void OpenExchangeTradedFundProspectusCommand()
        {
            var etfInfo = new Context();
            etfInfo["SecurityIdType"] = "CUSIP";
            etfInfo["SecurityId"] = _tradeItem.Security.Cusip;
            etfInfo["endpoint"] = "ProspectusLink";
            ContextViewModel.LaunchBrowserWithContext.Execute(etfInfo);

        }

        /// <summary>
        /// Position is cleared first, so every path that does not match (a blank symbol, missing
        /// data, a non-equity security, buy or buy to cover) ends with no position.
        /// </summary>
        private void GetOwnedShares()
        {
            Position = null;
            if (!string.IsNullOrWhiteSpace(DisplaySymbol) && Positions != null && _tradeItem.Security != null)
            {
                // Symbols are matched ignoring case in the current culture, within the selected
                // account's positions only.
                var positions = Positions[SelectedAccount.Number].Where(p => p.Symbol.Equals(Symbol, StringComparison.CurrentCultureIgnoreCase)).ToList();
                if (_tradeItem.TradeAction != null)
                {
                    switch (_tradeItem.Security.Type)
                    {
                        case SecurityType.Equity:
                            switch (_tradeItem.TradeAction.Key)
                            {
                                case Trade.Actions.Buy:
                                    break;

                                case Trade.Actions.Sell:
                                    // A cash trade type takes the first position whose AccountType
                                    // is "Cash"; any other trade type takes the first "Margin"
                                    // one.
                                    Position = Trade.TradeTypes.Cash.Equals(_tradeItem.TradeType.Key)
                                                   ? positions.FirstOrDefault(p => "Cash".Equals(p.AccountType))
                                                   : positions.FirstOrDefault(p => "Margin".Equals(p.AccountType));
                                    break;

                                case Trade.Actions.SellShort:
                                    Position = positions.FirstOrDefault(p => "Short".Equals(p.AccountType));
                                    break;

                                case Trade.Actions.BuyToCover:
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Blackout dates are built before either branch runs, because both default-date paths read
        /// BlackoutDates.
        /// </summary>
        private void InitializeCustomTIFDateTime()
        {
            SetBlackoutDates();
            // The "U" preference applies the saved cancel-day and cancel-time defaults; otherwise
            // the earliest open date starting from today is chosen.
            if ("U".Equals(_tradePreferences.StockTIF))
            {
                AssignGTCValues();
            }
            else
            {
                SetDefaultDateTime(CurrentDate.Date);
            }
        }

        /// <summary>
        /// Starts from now plus DefaultCustomTIFCancelDay at the preferred cancel time. It then
        /// walks back past blacked-out days, adjusts the time, and writes GTCDate and GTCTime
        /// together, or sets both to null.
        /// </summary>
        private void AssignGTCValues()
        {
            var cancelDate = true;
            var isDateChanged = false;
            var cancelDateTime = DateTime.Now.AddDays(_tradePreferences.DefaultCustomTIFCancelDay);
            var gtcTime = GTCTimeList.FirstOrDefault(t => t.DateTimeItem.TimeOfDay == _tradePreferences.DefaultCancelCustomTIFTime.TimeOfDay);
            // When today is blacked out and the cancel day is today, no default applies and both
            // values are cleared.
            if (BlackoutDates != null && BlackoutDates.Contains(CurrentDate.Date) && cancelDateTime.Date == CurrentDate.Date)
            {
                GTCDate = null;
                GTCTime = null;
                return;
            }
            //To check for trading day & update only when blackout day
            while (cancelDate)
            {
                // Each blacked-out cancel day moves one day back. Example: if the target day is
                // blocked and the day before is open, the loop ends there with isDateChanged set.
                if (BlackoutDates != null && BlackoutDates.Contains(cancelDateTime))
                {
                    cancelDateTime = cancelDateTime.AddDays(-1);
                    isDateChanged = true;
                    // Walking back past today means there is no open day in range, so both values
                    // are cleared.
                    if (cancelDateTime.Date < CurrentDate.Date)
                    {
                        GTCDate = null;
                        GTCTime = null;
                        return;
                    }
                }
                else
                {
                    cancelDate = false;
                }
            }
            if (isDateChanged)
            {
                //When the cancel date moved back to a trading day, the default cancel time is the end of the trading day.
                gtcTime = GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == DateTime.Parse(DayEndTime).TimeOfDay);
            }
            if (gtcTime != null)
            {
                // If the chosen time has already passed and the cancel day is today, only the time
                // is dropped and the date is still set.
                if (CurrentDate.TimeOfDay > gtcTime.DateTimeItem.TimeOfDay)
                {
                    //for the cases where cancel time becomes less than current time because cancel date becomes one day before the default
                    //cancel day and default time (entered by user) is already over
                    if (cancelDateTime.Date == CurrentDate.Date)
                    {
                        gtcTime = null;
                    }
                }
            }
            // On an early-close day, a time later than EarlyCloseDayEndTime is replaced by the
            // list entry at EarlyCloseDayEndTime; an earlier time is looked up again at the same
            // time of day.
            if (gtcTime != null && SessionModelData.IsEarlyMarketClose(GTCDate))
            {
                gtcTime = gtcTime.DateTimeItem.TimeOfDay > DateTime.Parse(EarlyCloseDayEndTime).TimeOfDay ? GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == DateTime.Parse(EarlyCloseDayEndTime).TimeOfDay) : GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == gtcTime.DateTimeItem.TimeOfDay);
            }
            GTCDate = cancelDateTime;
            GTCTime = gtcTime;
        }

        /// <summary>
        /// Walks forward one day per recursive call until it reaches a date that is not blacked
        /// out. Callers pass date-only values, so the holiday comparison on the full dateTime
        /// matches whole days.
        /// </summary>
        private void SetDefaultDateTime(DateTime dateTime)
        {
            if (BlackoutDates == null || !BlackoutDates.Contains(dateTime.Date))
            {
                // Today is skipped when the current time is past DayEndTime, or past
                // EarlyCloseDayEndTime on a holiday entry of type "E" for that date.
                if (CurrentDate.Date == dateTime.Date && (CurrentDate.TimeOfDay > DateTime.Parse(DayEndTime).TimeOfDay
                                                          || (SessionModelData.HolidayList != null && SessionModelData.HolidayList.Any(date => date.HolidayType == "E" && date.Date.Date == dateTime) && CurrentDate.TimeOfDay > DateTime.Parse(EarlyCloseDayEndTime).TimeOfDay)))
                {
                    SetDefaultDateTime(dateTime.AddDays(1));
                    return;
                }
                GTCDate = dateTime.Date;
                return;
            }
            // Recursion rather than a loop. The blackout collection set up in SetBlackoutDates ends
            // with a range up to DateTime.MaxValue; with no open date ahead no default date is set.
            if (BlackoutDates.Any(r => r.End.Date == DateTime.MaxValue.Date && r.Start.Date <= dateTime.Date))
            {
                GTCDate = null;
                return;
            }
            SetDefaultDateTime(dateTime.AddDays(1));
        }
        /// <summary>
        ///     Sets the blackout dates for the GTC date control
        /// </summary>
        private void SetBlackoutDates()
        {
            // Only good-till-canceled tickets rebuild the collection; for any other TIF,
            // BlackoutDates keeps its earlier value.
            if (_tradeItem.TIF != null && _tradeItem.TIF.Key == Trade.TIFs.GoodTillCanceled)
            {
                // CalendarBlackoutDatesCollection needs an owning Calendar, so a throwaway one is
                // created. Every day before today is blocked.
                var blackoutDates = new CalendarBlackoutDatesCollection(new System.Windows.Controls.Calendar())
                {
                    new CalendarDateRange(DateTime.MinValue, CurrentDate.AddDays(-1))
                };
                // For buy to cover only today stays selectable: GTCDate is cleared and every day
                // after today is blocked.
                if (_tradeItem.TradeAction != null && _tradeItem.TradeAction.Key == Trade.Actions.BuyToCover)
                {
                    GTCDate = null;
                    blackoutDates.Add(new CalendarDateRange(CurrentDate.AddDays(1), DateTime.MaxValue));
                }
                else
                {
                    // Every non-trading day from today up to the expiry day, but not including it,
                    // is blocked one at a time, then the expiry day onward is blocked as one
                    // range. Example: with 3 expiry days, today, +1 and +2 are checked and +3
                    // onward is blocked.
                    var expiryDate = CurrentDate.AddDays(TradeArmorHelper.GTCExpiryDays);
                    var date = CurrentDate;
                    do
                    {
                        if (!SessionModelData.IsTradingDay(date))
                        {
                            blackoutDates.Add(new CalendarDateRange(date.Date, date.Date));
                        }
                        date = date.AddDays(1);
                    } while (date < expiryDate);
                    blackoutDates.Add(new CalendarDateRange(CurrentDate.AddDays(TradeArmorHelper.GTCExpiryDays), DateTime.MaxValue));
                }

                BlackoutDates = blackoutDates;
            }
        }

        /// <summary>
        /// Builds the list backwards from DayEndTime in half-hour steps, latest first. Example: a
        /// start of 09:30 and an end of 16:00 give 16:00, 15:30 … 09:30, which is 14 items. If the
        /// start is not a whole number of half hours before the end, the earliest entry falls after
        /// the start.
        /// </summary>
        private void FillGTCTimeList()
        {
            GTCTimeList = new ObservableCollection<TimeMenuItem>();
            var startDayTime = DateTime.Parse(DayStartTime);
            var endDayTime = DateTime.Parse(DayEndTime);
            //Half an hour value
            var halfHourTimeSpan = new TimeSpan(0, 30, 0);
            while (endDayTime >= startDayTime)
            {
                var itemTime = endDayTime;
                var time = new TimeMenuItem(itemTime, false);
                GTCTimeList.Add(time);
                endDayTime = endDayTime.Subtract(halfHourTimeSpan);
            }
        }

        //We want the GTC date/time to stay null if there is no GTC date selected.
        //This ensures that no defaults will be written to the trade xml when the user tries to set it but removes it.
        private void SetGTCDateTime(bool updateTimeToDefault = true)
        {
            // Enabling is refreshed on every call, even when no date is chosen, so that past times
            // are greyed out.
            UpdateGTCTimeList(SessionModelData.IsEarlyMarketClose(GTCDate));
            if (!GTCDate.HasValue || !updateTimeToDefault)
            {
                return;
            }
            var marketCloseDateTime = SessionModelData.GetMarketCloseDateTime(GTCDate);
            // Looks for the market close of the chosen date, falling back to DayEndTime; if no
            // list entry has that exact time, GTCTime becomes null.
            var findTime = marketCloseDateTime.HasValue ? marketCloseDateTime.Value.TimeOfDay : DateTime.Parse(DayEndTime).TimeOfDay;
            GTCTime = GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == findTime);
        }
        /// <summary>
        /// Disable past interval and early close(after 1 pm)  data in case of early market closure 
        /// </summary>
        /// <param name="isEarlyClosing">True while early closing</param>
        private void UpdateGTCTimeList(bool isEarlyClosing)
        {
            // Only when GTCDate is today must an entry be at least five minutes ahead. Example: at
            // 15:27 the 15:30 entry is disabled (15:32 > 15:30) and 16:00 stays enabled. On
            // early-close days, entries after a fixed 13:00 are also disabled, whatever
            // EarlyCloseDayEndTime is.
            var currentTimePlusFiveMin = CurrentDate.TimeOfDay + new TimeSpan(0, 5, 0);
            var isCurrentDate = GTCDate.HasValue && GTCDate.Value.Date.Equals(CurrentDate.Date);
            var earlyCloseTime = new TimeSpan(13, 0, 0);
            foreach (var selectedTIME in GTCTimeList)
                selectedTIME.IsEnabled = isEarlyClosing ? (selectedTIME.DateTimeItem.TimeOfDay <= earlyCloseTime) && (!isCurrentDate || currentTimePlusFiveMin <= selectedTIME.DateTimeItem.TimeOfDay)
                                                    : (!isCurrentDate || currentTimePlusFiveMin <= selectedTIME.DateTimeItem.TimeOfDay);
        }


        /// <summary>
        /// Keeps orders whose symbol and selected account match and whose type and status are
        /// supported. It clears the earlier list before adding, subscribes to each order's property
        /// changes, and fills in its trailing price before wrapping it with the current quote.
        /// </summary>
        private void SetContextualOrders()
        {
            if (Orders == null)
            {
                return;
            }
            var orders = Orders.Where(o => o.Symbol == Symbol && o.AccountNumber == SelectedAccount.Number && o.IsOrderTypeSupported() && o.IsOrderStatusSupported());
            ClearContextualOrders();
            foreach (var order in orders)
            {
                order.PropertyChanged += OnOrderStatusPropertyChanged;
                GetTrailingPrice(order);
                _contextualOrders.Add(new TradeArmorOrderStatus(order, Quote));
            }
        }

        /// <summary>
        /// Shows no position when there is no match, the only match when there is one (whatever its
        /// account type), and for several matches the one whose account type follows the margin
        /// agreement. Symbols here must match exactly, including case.
        /// </summary>
        private void SetContextualPosition()
        {
            ContextualPosition = null;
            if (SelectedAccount == null || Positions == null)
            {
                return;
            }

            ReadOnlyObservableCollection<Position> position;
            if (Positions.TryGetValue(SelectedAccount.Number, out position))
            {
                var positionForSymbol = position.Where(pos => pos.Symbol == Symbol).ToList();
                if (!positionForSymbol.Any())
                {
                    return;
                }
                if (positionForSymbol.Count() == 1)
                {
                    ContextualPosition = positionForSymbol.First();
                    return;
                }
                // When one symbol has more than one position, the account's margin agreement picks
                // which one to show. If none has that account type, no position is shown.
                var acctType = SelectedAccount.Indicators.IsMarginAgree ? "Margin" : "Cash";
                ContextualPosition = positionForSymbol.FirstOrDefault(pos => pos.AccountType == acctType);
            }
        }

        /// <summary>
        /// Only triggers on the ticket's symbol with a greater-than-or-equal or less-than-or-equal
        /// operator are shown; all other operators are skipped.
        /// </summary>
        private void SetContextualPriceTriggers()
        {
            if (_priceTriggers == null)
            {
                return;
            }

            ClearContextualPriceTriggers();

            foreach (var trigger in _priceTriggers.Where(t => t.Symbol.Equals(_symbol) && (t.PriceTriggerOperator.Equals(PriceTriggerOperators.GreaterThanOrEqualTo) || t.PriceTriggerOperator.Equals(PriceTriggerOperators.LessThanOrEqualTo))))
            {
                _contextualPriceTriggers.Add(new TradeArmorPriceTrigger(trigger));
            }
        }

        /// <summary>
        /// Validation runs first, and an error on the ticket or on either leg, or a missing
        /// QuoteItem, stops the submit without further notice. The response is handled in
        /// OCOOrderSubmitted.
        /// </summary>
        private void SubmitOCOOrder()
        {
            ValidateTradeFields();
            if (HasErrors || _tradeItemLower.HasErrors || _tradeItemUpper.HasErrors || QuoteItem == null)
            {
                return;
            }
            var trade = GetOCOTrade();
            var request = new Request<ConditionalTrade, ResponseWrapper<ConditionalTrade>>(trade, OCOOrderSubmitted);
            request.Invoke(TradeService);
        }
    }
}
