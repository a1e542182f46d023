/*
 * Fills a trade ticket from the first entry of LocalContext and manages the date and time pickers
 * for a custom time-in-force expiration. SeedTicket copies symbol, action, quantity, order type,
 * TIF, prices and codes into TradeItem. It stores any seeded GTC expiration date and time in
 * _seededGTCExpirationDate and _seededGTCExpirationTime instead of applying them.
 * InitializeCustomTIFDateTime later builds the blackout calendar and then either uses those fields
 * and clears them, or falls back to the trade preference or to SetDefaultDateTime, which walks
 * forward to the first day the blackout allows. FillGTCTimeList builds the half-hour expiration
 * slots that UpdateGTCTimeList enables per selected date and that SetGTCDateTime picks from.
 */
using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Windows.Controls;
using System.Linq;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System.Windows;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Trade view model object
    /// </summary>
    public partial class TradeViewModel : BaseQuoteViewModel, ITradeViewModel, ITaxLotsViewModel
    {
        #region private methods


        /// <summary>
        /// Method to seed ticket with initiating object data
        /// </summary>
        private void SeedTicket()
        {
            // Only the first context entry is read; a null or empty LocalContext leaves the ticket
            // untouched.
            if (LocalContext != null && LocalContext.Count > 0)
            {
                // IsReplace is false when the key is absent; a present value is unboxed, so it
                // must be a boolean.
                TradeItem.IsReplace = LocalContext[0].ContainsKey("IsReplace") ? (bool)LocalContext[0]["IsReplace"] : false; 

                //Included extra check to handle sub accounts
                if (!string.IsNullOrEmpty(LocalContext[0]["PrimarySymbol"] as string))
                {
                    // PrimarySymbol wins; the entry's Symbol is used only when ExchangeSymbol is
                    // empty, otherwise Symbol keeps its current value and the exchange symbol is
                    // sent to MFExchangeSymbol further down.
                    Symbol = LocalContext[0]["PrimarySymbol"] as string;
                }
                else if (!String.IsNullOrEmpty(LocalContext[0].Symbol) && string.IsNullOrEmpty(LocalContext[0]["ExchangeSymbol"] as string))
                {
                    Symbol = LocalContext[0].Symbol;
                }
                // A null or blank ContextAction falls back to matching the action by key in the
                // else branch.
                if (!string.IsNullOrWhiteSpace((string)LocalContext[0]["ContextAction"]))
                {
                    string tempAction = (string)LocalContext[0]["ContextAction"];
                
                    // A "Buy" on an open-end or closed-end fund quote maps to MFBuy rather than to
                    // the description match; this needs Quote to be loaded already.
                    if (tempAction.Equals("Buy") && Quote != null && (Quote.Security.Type == SecurityType.OpenEndFund || Quote.Security.Type == SecurityType.ClosedEndFund))
                    {
                        TradeItem.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.MFBuy);
                    }
                    else
                    {
                        // Matched by description text, so an unknown description leaves
                        // TradeAction null; only this branch raises the TradeAction change
                        // explicitly.
                        TradeItem.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Description.ToString() == (string)LocalContext[0]["ContextAction"]);
                        TradeItem.RaiseProperty("TradeAction");
                    }
                }
                else
                {
                    // Here the action is matched by the key's string form, not by its description.
                    TradeItem.TradeAction = Trade.AllActionList.FirstOrDefault(a => ((object)a.Key).ToString() == LocalContext[0].TradeAction);
                }

                // AccountType seeds TradeType by key; a TradeType entry further down, matched by
                // description, overrides it.
                if (!string.IsNullOrWhiteSpace(LocalContext[0].AccountType))
                {
                    TradeItem.TradeType = Trade.AllTradeTypeList.FirstOrDefault(type => ((object)type.Key).ToString() == LocalContext[0].AccountType);
                }

                // A zero quantity means no quantity is seeded and the ticket keeps its own.
                if (LocalContext[0].OrderQuantity != 0)
                {
                    double tempOrderQuantity = 0;
                    // Equities are floored before conversion, so 12.7 gives 12; for other types
                    // Convert.ToInt64 rounds to nearest even, so 12.7 gives 13 and 12.5 gives 12,
                    // while MFQuantity keeps 12.7.
                    if (Quote != null && Quote.Security.Type == SecurityType.Equity)
                    {
                        tempOrderQuantity = Math.Floor(LocalContext[0].OrderQuantity);
                    }
                    else
                    {
                        tempOrderQuantity = LocalContext[0].OrderQuantity;
                    }
                    TradeItem.Quantity = Convert.ToInt64(tempOrderQuantity);
                    TradeItem.MFQuantity = Convert.ToDouble(LocalContext[0].OrderQuantity);
                }
                if (!string.IsNullOrWhiteSpace(LocalContext[0].OrderType))
                {
                    // Order type is matched by the key's string form; no match sets it to null.
                    TradeItem.OrderType = Trade.AllOrderTypeList.FirstOrDefault(o => ((object)o.Key).ToString() == LocalContext[0].OrderType);
                }
                
                // GTC values are read only when a non-blank TIF is present, and they are kept in
                // fields so InitializeCustomTIFDateTime can apply them once the Custom TIF is
                // active.
                if (LocalContext[0].ContainsKey("TIF") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["TIF"]).ToString()))
                {
                    if (LocalContext[0].ContainsKey("GTCExpirationDate"))
                    {
                        var date = LocalContext[0]["GTCExpirationDate"];
                        if (date != null)
                        {
                            // The value is unboxed, so a non-null entry must be a DateTime.
                            _seededGTCExpirationDate = (DateTime)date;
                        }
                    }

                    if (LocalContext[0].ContainsKey("GTCExpirationTime"))
                    {
                        var time = LocalContext[0]["GTCExpirationTime"];
                        if (time != null)
                        {
                            _seededGTCExpirationTime = (DateTime)time;

                            // Only the time of day is kept, stamped onto today's date; a seeded
                            // 16:00:00 becomes today at 16:00:00 and milliseconds are dropped.
                            if (_seededGTCExpirationTime.HasValue)
                            {
                                //Take time part only
                                _seededGTCExpirationTime = new DateTime(CurrentDate.Year, CurrentDate.Month, CurrentDate.Day, _seededGTCExpirationTime.Value.Hour, _seededGTCExpirationTime.Value.Minute, _seededGTCExpirationTime.Value.Second);
                            }
                        }
                    }

                    // Without a seeded time the TIF is matched by description alone, and a seeded
                    // date by itself does not choose the TIF.
                    if (_seededGTCExpirationTime.HasValue)
                    {
                        if (!_seededGTCExpirationDate.HasValue)
                        {
                            // A time without a date is taken as today.
                            _seededGTCExpirationDate = CurrentDate; 
                        }
                        
                        // Joins the date part of the date field with the time part of the time
                        // field for the comparisons below.
                        var seededGTCExpirationDateTime = new DateTime(_seededGTCExpirationDate.Value.Year, _seededGTCExpirationDate.Value.Month, _seededGTCExpirationDate.Value.Day, _seededGTCExpirationTime.Value.Hour, _seededGTCExpirationTime.Value.Minute, _seededGTCExpirationTime.Value.Second);
                        var dayOfference = GetTradingDayCloseto180Day();
                        // When the session has no market close for today, the next trading day is
                        // the value compared for a Day TIF.
                        var marketClosedDateTime = SessionModelData.GetMarketCloseDateTime();
                        if (!marketClosedDateTime.HasValue)
                        {
                            marketClosedDateTime = GetNextTradingDay();
                        }

                        // Exact equality picks the TIF: the value from GetTradingDayCloseto180Day
                        // gives GoodTilCancelled, today's close (or its fallback) gives Day, and
                        // any other instant gives Custom.
                        if(seededGTCExpirationDateTime == dayOfference)
                        {
                            TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Key == Trade.TIFs.GoodTilCancelled);
                        }
                        else if(seededGTCExpirationDateTime == marketClosedDateTime)
                        {
                            TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Key == Trade.TIFs.Day);
                        }
                        else
                        {
                            TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Key == Trade.TIFs.Custom);    
                        }

                        //Reset seededGTCExpirationDate If seededGTCExpirationDate smaller than current date
                        if (seededGTCExpirationDateTime < CurrentDate)
                        {
                            // An expiration already before the current date and time drops both
                            // seeded values, so InitializeCustomTIFDateTime uses defaults while
                            // the TIF chosen above stays.
                            _seededGTCExpirationDate = null;
                            _seededGTCExpirationTime = null;
                        }
                    }
                    else
                    {
                        // The TIF text is matched against each TIF description; no match leaves
                        // TIF null.
                        TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(a => a.Description.Equals(((object)LocalContext[0]["TIF"]).ToString()));    
                    }
                }
                // Each remaining entry is applied only when its key exists and its text is
                // non-blank; list fields become null on no match, and prices and codes are copied
                // as text.
                if(LocalContext[0].ContainsKey("TrailingValueType") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["TrailingValueType"]).ToString()))
                {
                    // BasedOn is matched by Code rather than by description.
                    TradeItem.BasedOn = Trade.AllBasedOnList.FirstOrDefault(b => b.Code.Equals(((object)LocalContext[0]["TrailingValueType"]).ToString()));
                }
                if (LocalContext[0].ContainsKey("Conditions") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["Conditions"]).ToString()))
                {
                    TradeItem.Condition = Trade.AllConditionList.FirstOrDefault(a => a.Description.Equals(((object)LocalContext[0]["Conditions"]).ToString()));
                }
                if (LocalContext[0].ContainsKey("TradeType") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["TradeType"]).ToString()))
                {
                    // Overrides the TradeType set earlier from AccountType.
                    TradeItem.TradeType = Trade.AllTradeTypeList.FirstOrDefault(t => t.Description.Equals(((object)LocalContext[0]["TradeType"]).ToString()));
                }

                if (LocalContext[0].ContainsKey("LimitPrice") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["LimitPrice"]).ToString()))
                {
                    // The limit price is stored as text on LimitStopPrice.
                    TradeItem.LimitStopPrice = ((object)LocalContext[0]["LimitPrice"]).ToString();
                }

                if (LocalContext[0].ContainsKey("StopPrice") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["StopPrice"]).ToString()))
                {
                    TradeItem.StopPrice = ((object)LocalContext[0]["StopPrice"]).ToString();
                }

                if (LocalContext[0].ContainsKey("TrailingValueAmount") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["TrailingValueAmount"]).ToString()))
                {
                    TradeItem.Amount = ((object)LocalContext[0]["TrailingValueAmount"]).ToString();
                }

                if (LocalContext[0].ContainsKey("RoutingCode") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["RoutingCode"]).ToString()))
                {
                    TradeItem.RoutingCode = ((object)LocalContext[0]["RoutingCode"]).ToString();
                }
                if (LocalContext[0].ContainsKey("CancelOrderNumber") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["CancelOrderNumber"]).ToString()))
                {
                    TradeItem.CancelOrderNumber = ((object)LocalContext[0]["CancelOrderNumber"]).ToString();
                }
                if (LocalContext[0].ContainsKey("TradeRouteIndicator") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["TradeRouteIndicator"]).ToString()))
                {
                    TradeItem.TradeRouteIndicator = ((object)LocalContext[0]["TradeRouteIndicator"]).ToString();
                }

                if (LocalContext[0].ContainsKey("ExchangeSymbol") && !string.IsNullOrWhiteSpace(((object)LocalContext[0]["ExchangeSymbol"]).ToString()))
                {
                    // Together with the symbol check above, a present ExchangeSymbol stops the
                    // entry's Symbol from being used as Symbol.
                    MFExchangeSymbol = ((object)LocalContext[0]["ExchangeSymbol"]).ToString();
                }

                //refresh view model here after
                TradeItem.ActionList.View.Refresh();
                // Refreshing each collection view re-runs its filtering and sorting against the
                // seeded values.
                TradeItem.OrderTypeList.View.Refresh();
                TradeItem.TIFList.View.Refresh();
                TradeItem.ConditionList.View.Refresh();
            }
        }

        /// <summary>
        /// Sets the black out dates.
        /// </summary>
        private void SetBlackoutDates()
        {
            // Blackout dates are rebuilt only for a Custom TIF; for any other TIF BlackoutDates
            // keeps its previous value.
            if (TradeItem.TIF != null && TradeItem.TIF.Key == Trade.TIFs.Custom)
            {
                CalendarBlackoutDatesCollection blackoutDates = new CalendarBlackoutDatesCollection(new Calendar());
                //Disable all dates before today
                blackoutDates.Add(new CalendarDateRange(DateTime.MinValue, CurrentDate.AddDays(-1)));
                // Sell short clears GTCDate and blacks out every day after today, leaving today as
                // the only choice.
                if (TradeItem.TradeAction != null && TradeItem.TradeAction.Key == Trade.Actions.SellShort)
                {
                    GTCDate = null;
                    //Sell short orders may only expire today
                    blackoutDates.Add(new CalendarDateRange(CurrentDate.AddDays(1), DateTime.MaxValue));
                }
                else
                {
                    // Each day from today through today plus 180 is checked and non-trading days
                    // are blacked out singly, then everything from day 181 on is blocked.
                    var dateTimeThreshold = CurrentDate.AddDays(181);
                    var tempDate = CurrentDate;
                    do
                    {
                        //If Market Close Time on this day is null, it is Closed all day, otherwise it is trading day
                        if (!SessionModelData.IsTradingDay(tempDate))
                        {
                            // A one-day range covering just this non-trading date.
                            blackoutDates.Add(new CalendarDateRange(tempDate.Date, tempDate.Date));
                        }

                        tempDate = tempDate.AddDays(1);
                    } while (tempDate < dateTimeThreshold);

                    blackoutDates.Add(new CalendarDateRange(CurrentDate.AddDays(181), DateTime.MaxValue));
                }
                // The finished collection is assigned in one step, so bindings only see the
                // complete set.
                BlackoutDates = blackoutDates;
            }
        }

        /// <summary>
        /// Fills the GTC time list.
        /// </summary>
        private void FillGTCTimeList()
        {
            // A new collection replaces any earlier list, so old items and their enabled flags are
            // dropped.
            GTCTimeList = new ObservableCollection<TimeMenuItem>();
            // With a start of 09:30 and an end of 16:00 the loop yields 16:00, 15:30, down to
            // 09:30, fourteen slots; a start not on a half-hour step from the end is not included.
            var startTime = DateTime.Parse(DayStartTime);
            var endTime = DateTime.Parse(DayEndTime);

            //Store time in reverse order. This will be used to display in the UI
            while (endTime >= startTime)
            {
                TimeMenuItem temp_menuItemTime = new TimeMenuItem(endTime, false);
                GTCTimeList.Add(temp_menuItemTime);
                endTime = endTime.Subtract(new TimeSpan(0, 30, 0));
            }
        }

        /// <summary>
        /// Updates the GTC time list.
        /// </summary>
        private void UpdateGTCTimeList(bool isEarlyClosing)
        {
            // Slots for today must be at least five minutes ahead: at 15:27 the buffer is 15:32,
            // so 15:30 is disabled and 16:00 stays enabled.
            var timeBuffer = CurrentDate.TimeOfDay + new TimeSpan(0, 5, 0); // 5 Minute buffer
            // A null GTCDate counts as not today, so no slot is disabled for the time of day.
            var isToday = GTCDate.HasValue && GTCDate.Value.Date.Equals(CurrentDate.Date);
            var earlyMarketTime = new TimeSpan(13, 0, 0);

            foreach (var menuItem in GTCTimeList)
            {
                if (isEarlyClosing)
                {
                    // On an early-close day slots after 13:00 are disabled for any date, on top of
                    // the buffer rule for today.
                    menuItem.IsEnabled = menuItem.DateTimeItem.TimeOfDay <= earlyMarketTime &&  (!isToday || timeBuffer <= menuItem.DateTimeItem.TimeOfDay);
                }
                else
                {
                    menuItem.IsEnabled = (!isToday || timeBuffer <= menuItem.DateTimeItem.TimeOfDay); 
                }
            }
        }

        /// <summary>
        /// Initializes the custom TIF date time.
        /// </summary>
        private void InitializeCustomTIFDateTime()
        {
            // Blackout dates are built first because SetDefaultDateTime reads BlackoutDates.
            SetBlackoutDates();
            // Seeded values are used once and cleared; SeedTicket always sets the date whenever it
            // keeps a time, so the date's Value is present here.
            if (_seededGTCExpirationTime != null)
            {
                GTCDate = _seededGTCExpirationDate.Value.Date;
                GTCTime = new TimeMenuItem(_seededGTCExpirationTime.Value, true);
                _seededGTCExpirationDate = null;
                _seededGTCExpirationTime = null;
            }
            else
            {
                // A "U" stock TIF preference takes values from the trade preference; any other
                // value searches forward from today.
                if("U".Equals(_tradePreference.StockTIF))
                {
                    AssignGTCValues(_tradePreference);
                }
                else
                {
                    SetDefaultDateTime(CurrentDate.Date);    
                }
                 
            }
        }
        /// <summary>
        /// Sets the GTC date time.
        /// </summary>
        /// <param name="updateTimeToDefault">if set to <c>true</c> [update time to default].</param>
        private void SetGTCDateTime(bool updateTimeToDefault = true)
        {
            // The slot list is re-enabled for the selected date even when GTCDate is null, in
            // which case only the early-close cap can disable slots.
            UpdateGTCTimeList(SessionModelData.IsEarlyMarketClose(GTCDate));

            if (GTCDate.HasValue)
            {
                // Set To market close time
                if (updateTimeToDefault)
                {
                    // Selects the slot equal to that date's market close, or to DayEndTime when
                    // the close is unknown; with no exact slot GTCTime becomes null.
                    var tempMarketCloseTime = SessionModelData.GetMarketCloseDateTime(GTCDate);
                    var findTime = tempMarketCloseTime.HasValue ? tempMarketCloseTime.Value.TimeOfDay : DateTime.Parse(DayEndTime).TimeOfDay;
                    GTCTime = GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == findTime);
                }
            }
        }

        /// <summary>
        /// Sets the default date time.
        /// </summary>
        /// <param name="dt">The dt.</param>
        private void SetDefaultDateTime(DateTime dt)
        {
            bool isReseted = false;
            var tempDate = dt;
            do
            {
                // The loop only ends when GTCDate is set, moving one day forward per pass; a null
                // BlackoutDates blocks no day.
                if (BlackoutDates == null || !BlackoutDates.Contains(tempDate.Date))
                {
                    // Today is skipped once the time is past DayEndTime, or past
                    // EarlyCloseDayEndTime when the holiday list has an "E" entry for today.
                    if (CurrentDate.Date == tempDate.Date && (CurrentDate.TimeOfDay > DateTime.Parse(DayEndTime).TimeOfDay
                            || (SessionModelData.HolidayList != null && SessionModelData.HolidayList.Any(date => date.HolidayType == "E" && date.Date == tempDate.Date) && CurrentDate.TimeOfDay > DateTime.Parse(EarlyCloseDayEndTime).TimeOfDay)))
                    {
                        if (TradeItem.TradeAction != null && TradeItem.TradeAction.Key == Trade.Actions.SellShort)
                        {
                            // Sell short jumps to the next trading day because its blackout covers
                            // every day after today, so the forward search would never reach one.
                            GTCDate = GetNextTradingDay();        
                            isReseted = true;
                        }
                        else
                        {
                            tempDate = tempDate.AddDays(1);
                        }
                    }
                    else
                    {
                        GTCDate = tempDate.Date;
                        isReseted = true;
                    }
                }
                else
                {
                    tempDate = tempDate.AddDays(1);
                }
            } while (!isReseted);
        }

        /// <summary>
        /// Method to place order
        /// </summary>  
        private void PlaceOrderRequest()
        {
            // The skip flags are copied before TradeRequest runs so the request carries the
            // current choices.
            TradeItem.IsSOP = CanSkipPreview;
            TradeItem.IsSOC = CanSkipConfirm; 

            // The property change is raised after the request so the specified-lots grid reflects
            // its result.
            TradeRequest();

            //Notify CanPreviewSpecifiedLots to hide or show specific lots grid.
            RaisePropertyChanged("CanPreviewSpecifiedTaxLots");
        }
        #endregion
    }
}
