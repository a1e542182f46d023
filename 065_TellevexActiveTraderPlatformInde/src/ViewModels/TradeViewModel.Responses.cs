/*
 * Handles the completion callbacks of the trade ticket's service requests (trading profile,
 * tradable accounts, balances, verify/confirm, positions, tax lots and hard-to-borrow data) and
 * copies each result into view model state, raising property change notifications so bindings
 * refresh. It also reclassifies a Custom time-in-force by comparing its expiration with
 * trading-day close times from SessionModelData, and sets the expiration alert by counting
 * business days backwards. PrepareTradeTIF and the verify/confirm callback share the
 * _isDefaultCustomTIFSelected flag: the first sets it when the custom expiration equals the
 * reference close, the second consumes it once. Symbol checks put an error on Symbol or
 * MFExchangeSymbol for unsupported kinds, and RequestQuote calls the base request only when no
 * check matched.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class TradeViewModel : BaseQuoteViewModel, ITradeViewModel, ITaxLotsViewModel
    {
        /// <summary>
        /// Works in two steps. It first reclassifies a Custom TIF, which may replace TradeItem.TIF
        /// with the standard Day or Good 'til Canceled entry. It then sets the alert days, which
        /// tests the resulting key. The classification must run first so the alert step sees the
        /// final TIF.
        /// </summary>
        private void PrepareTradeTIF()
        {
            if (TradeItem.TIF != null)
            {
                if (Trade.TIFs.Custom == TradeItem.TIF.Key)
                {
                    // Precondition: when the TIF is Custom, both GtcExpirationDate and
                    // GtcExpirationTime must have values, because .Value is read without a check.
                    // The result takes the date part of one and the hour, minute and second of the
                    // other.
                    DateTime gtcExpirationDateTime = new DateTime(
                        TradeItem.GtcExpirationDate.Value.Year,
                        TradeItem.GtcExpirationDate.Value.Month,
                        TradeItem.GtcExpirationDate.Value.Day,
                        TradeItem.GtcExpirationTime.Value.Hour,
                        TradeItem.GtcExpirationTime.Value.Minute,
                        TradeItem.GtcExpirationTime.Value.Second);

                    // Check the custom date and time are same as current date and time, if so get the next upcoming trading day date time
                    // else set the current value
                    DateTime? GetCustomDateCloseDateTime = SessionModelData.GetMarketCloseDateTime();
                    // The reference point is the close time the session reports. When it reports
                    // none, the close of the next trading day after CurrentDate is used instead.
                    DateTime TradingDayToSet = GetCustomDateCloseDateTime.HasValue ? GetCustomDateCloseDateTime.Value : GetNextTradingDay();

                    // An expiration exactly at the reference close is shown as Custom Day. The
                    // flag lets the verify/confirm callback swap it to the plain Day TIF later.
                    if (TradingDayToSet == gtcExpirationDateTime)
                    {
                        TradeItem.TIF.CustomDescription = "Custom Day";
                        _isDefaultCustomTIFSelected = true;
                    }
                    else if (TradingDayToSet > gtcExpirationDateTime)
                    {
                        // An expiration before the reference close still counts as a day-type
                        // custom order.
                        TradeItem.TIF.CustomDescription = "Custom Day";
                    }
                    else if (TradingDayToSet < gtcExpirationDateTime)
                    {
                        // The expiration is later than the reference close, and that close is
                        // still ahead of CurrentDate. Example: CurrentDate is 10:00, the close is
                        // 16:00 the same day and the expiration is three trading days out, so the
                        // description becomes Custom Good 'til Canceled unless the expiration hits
                        // the 180-day close exactly.
                        if (TradingDayToSet > CurrentDate)
                        {
                            DateTime GetTradingDayClosestTo180Days = GetTradingDayCloseto180Day();
                            if (gtcExpirationDateTime == GetTradingDayClosestTo180Days)
                            {
                                // An expiration equal to the close of the trading day found near
                                // CurrentDate plus 180 days is the same as a standard GTC order,
                                // so the standard entry is selected.
                                TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(item => item.Key == Trade.TIFs.GoodTilCancelled);
                            }
                            else
                            {
                                TradeItem.TIF.CustomDescription = "Custom Good ‘til Canceled";
                            }
                        }
                        else if (TradingDayToSet < CurrentDate)
                        {
                            // here there is no gtc, just set the day so that user gets pre-filled with this when selecting custom time
                            var nextTradingDay = GetNextTradingDay();
                            // The reference close has already passed CurrentDate, so the
                            // expiration is compared with the next trading day's close instead.
                            // Equal means plain Day, earlier means Custom Day and later means
                            // Custom GTC.
                            if (gtcExpirationDateTime == nextTradingDay)
                            {
                                TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(item => item.Key == Trade.TIFs.Day);
                            }
                            else if (gtcExpirationDateTime < nextTradingDay)
                            {
                                TradeItem.TIF.CustomDescription = "Custom Day";
                            }
                            else if (gtcExpirationDateTime > nextTradingDay)
                            {
                                TradeItem.TIF.CustomDescription = "Custom Good ‘til Canceled";
                            }
                        }
                    }
                }
                // This step runs for every TIF with an expiration date, whether or not the custom
                // branch above ran.
                if (TradeItem.GtcExpirationDate.HasValue)
                {
                    // A preference of zero or less leaves GtcExpirationAlertSettingDays unchanged.
                    int alertDapPref = OrderPreferences.Value.OrderNearingExpirationAlertDays;
                    if (alertDapPref > 0)
                    {
                        if (Trade.TIFs.Custom == TradeItem.TIF.Key || Trade.TIFs.GoodTilCancelled == TradeItem.TIF.Key)
                        {
                            DateTime alertExpiryDateTime = CalculateGtcAlertExpirationDay(TradeItem.GtcExpirationDate.Value, alertDapPref);
                            // Example: the expiration is Friday, the preference is 2, and
                            // Wednesday and Thursday are trading days, so the alert date is
                            // Wednesday with the expiration's time. If CurrentDate is at or past
                            // that moment, the setting is 0; otherwise it is 2.
                            TradeItem.GtcExpirationAlertSettingDays = CurrentDate >= alertExpiryDateTime ? 0 : alertDapPref;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets the Trading day which is 180 days from the trading day of current datetime
        /// if current datetime is in non-trading day then consider next trading day +180 days
        /// </summary>
        /// <returns>close datetime of trading day</returns>
        public DateTime GetTradingDayCloseto180Day()
        {
            // Starts 180 calendar days ahead and steps back one day at a time until the session
            // reports a close time, so the result is the latest trading day at or before that
            // date. Example: if that date is a Sunday and the weekend has no sessions, Friday's
            // close is returned. The decrement runs after each lookup, so the returned value comes
            // from the last date queried.
            DateTime AddedDateTime = CurrentDate.AddDays(180);
            DateTime? closeDateTime = null;
            do
            {
                closeDateTime = SessionModelData.GetMarketCloseDateTime(AddedDateTime);
                AddedDateTime = AddedDateTime.AddDays(-1);
            }
            while (!closeDateTime.HasValue);
            return closeDateTime.Value;
        }
        /// <summary>
        /// gets the first trading day from current date
        /// if the current date is in non-trading day, the next trading day is returned
        /// </summary>
        /// <returns></returns>
        public DateTime GetNextTradingDay()
        {
            // Starts one calendar day after CurrentDate and moves forward until a close time
            // exists. Example: from a Friday with no weekend sessions, Saturday and Sunday yield
            // nothing and Monday's close is returned.
            DateTime AddedDateTime = CurrentDate.AddDays(1);
            DateTime? closeDateTime = null;
            do
            {
                closeDateTime = SessionModelData.GetMarketCloseDateTime(AddedDateTime);
                AddedDateTime = AddedDateTime.AddDays(1);
            }
            while (!closeDateTime.HasValue);
            return closeDateTime.Value;
        }

        /// <summary>
        ///  This API calculates the given expiration day minus alertBusinessDays and returns
        /// </summary>
        /// <param name="expirationDate">Gtc Expiration Date</param>
        /// <param name="alertBusinessDays">order Alert days</param>
        /// <returns></returns>
        public DateTime CalculateGtcAlertExpirationDay(DateTime expirationDate, int alertBusinessDays)
        {
            // Only trading days lower the counter; other days are stepped over. Example: a Monday
            // expiration with 2 alert days visits Sunday and Saturday (skipped), then Friday (1
            // left), then Thursday (0 left), and returns Thursday. A count of zero or less returns
            // expirationDate unchanged.
            DateTime AlertBusinessDate = expirationDate;
            int AlertBusinessDaysCounter = alertBusinessDays;

            while (AlertBusinessDaysCounter > 0)
            {
                AlertBusinessDate = AlertBusinessDate.AddDays(-1);

                if (SessionModelData.IsTradingDay(AlertBusinessDate))
                {
                    AlertBusinessDaysCounter--;
                }
            }
            return AlertBusinessDate;
        }

        /// <summary>
        /// Returns true only when all of these hold: an account is loaded, it is limited-margin or
        /// the restriction flag is passed in, positions exist, a valid quote exists, and the symbol
        /// is held only as Margin in that account. Any missing piece gives false.
        /// </summary>
        public bool IsSecurityAvailableAsMarginInPositions(bool isRestriction81Enabled = false)
        {
            if (AccountData != null)
            {
                if (AccountData.IsLimitedMarginAccount || isRestriction81Enabled)
                {
                    if (ContextViewModel.Positions != null && Quote != null && Quote.IsValidQuote)
                    {
                        // Positions are looked up by the selected account's number, so only
                        // holdings of that account are considered.
                        ReadOnlyObservableCollection<Position> positions = ContextViewModel.Positions[AccountData.Number];
                        return IsSymbolOnlyOwnedInTheAccountTypePassed(positions, "Margin");
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only if at least one position for the quote's symbol has the given type and none
        /// has a different type. Example: Margin and Cash lots of the same symbol give false, and
        /// an empty collection gives false.
        /// </summary>
        private bool IsSymbolOnlyOwnedInTheAccountTypePassed(ReadOnlyObservableCollection<Position> positions, string accountType)
        {
            //Positions contains Symbol -> accountType"
            //Does not contains Symbol -> OtherTyoe
            return positions != null && positions.Any(pos => pos.Symbol.Equals(Quote.Security.Symbol) && accountType.Equals(pos.AccountType)) && !positions.Any(pos => pos.Symbol.Equals(Quote.Security.Symbol) && !accountType.Equals(pos.AccountType));
        }

        /// <summary>
        /// Success and Failure payloads are treated alike. The margin check is computed with the
        /// returned restriction flag before that flag is stored on TradeItem.
        /// </summary>
        private void OnTradeProfileRequestComplete(Response<string, ResponseWrapper<TradingProfileData>> response)
        {
            if (response.Result != null && response.Result.Response != null && (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.Failure))
            {
                TradeItem.IsSecurityAvailableAsMarginPosition = IsSecurityAvailableAsMarginInPositions(response.Result.Response.IsRestriction81Enabled);
                TradeItem.IsRestriction81Enabled = response.Result.Response.IsRestriction81Enabled;
            }
            else
            {
                // Use default value if the request fails
                TradeItem.IsSecurityAvailableAsMarginPosition = IsSecurityAvailableAsMarginInPositions();
                // Without a usable profile, the margin check above ran as if the restriction were
                // off, and the stored flag matches that.
                TradeItem.IsRestriction81Enabled = false;
            }
        }

        private void OnFilteredAccountsRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            if (response != null && response.Result != null)
            {
                // Failure responses (Error is the same status) still carry an account list and
                // are applied.
                if (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.Failure)
                {
                    SetTradableAccountListInternal(response.Result.Response);

                    // A null view leaves no list to choose from, so a default account is selected
                    // only when one was set.
                    if (TradableAccountList != null)
                    {
                        SelectDefaultAccount();
                    }
                }
                else if (response.Result.Status == ResponseStatusCode.Error)
                {
                    Logger.Error(MethodBase.GetCurrentMethod(), "Gets Tradable accounts request failed.");
                }
            }
        }

        /// <summary>
        /// Detaches the change handler from the old view before swapping. Otherwise the old view
        /// would keep raising notifications for a list no longer shown. Listeners are notified
        /// after the new view is attached.
        /// </summary>
        private void SetTradableAccountListInternal(ICollectionView view)
        {
            if (_tradableAccountList != null) { _tradableAccountList.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnTradableAccountCollectionViewChanged); }
            _tradableAccountList = view;
            if (_tradableAccountList != null) { _tradableAccountList.CollectionChanged += new NotifyCollectionChangedEventHandler(OnTradableAccountCollectionViewChanged); }
            RaisePropertyChanged(TradableAccountListChangedEventArgs);
        }

        /// <summary>
        /// Any change inside the view raises the same notification as replacing the list, so
        /// bindings re-read TradableAccountList.
        /// </summary>
        private void OnTradableAccountCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(TradableAccountListChangedEventArgs);
        }

        /// <summary>
        /// Both Success and Failure assign Balances, even when the payload is null. Error is only
        /// logged, and any other status is ignored.
        /// </summary>
        private void OnBalanceRequestComplete(Response<BalanceRequest, ResponseWrapper<AccountBalances>> response)
        {
            if (response != null && response.Result != null)
            {
                if (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.Failure)
                {
                    Balances = response.Result.Response;
                }
                else if (response.Result.Status == ResponseStatusCode.Error)
                {
                    Logger.Error(MethodBase.GetCurrentMethod(), "Balance service request response is failure : " + AccountData.Name);
                }
            }
        }

        /// <summary>
        /// Central callback after a verify or confirm call. Any status other than Error refreshes
        /// derived properties, adopts the returned trade and then picks the next dialog step. Error
        /// shows a message box, and an exception logs and clears the trade.
        /// </summary>
        private void OnVerifyConfirmTradeRequestComplete(Response<Trade, ResponseWrapper<Trade>> response)
        {
            try
            {
                if (response.Result.Status != ResponseStatusCode.Error)
                {
                    // These notifications are raised before the returned trade is assigned at the
                    // TradeItem step below.
                    RaisePropertyChanged("EstimatedOrderValue");
                    RaisePropertyChanged("IsMFTransactionFeeVisible");
                    RaisePropertyChanged("IsMFRedemptionFeeVisible");
                    RaisePropertyChanged("DisplayTrailingDetails");
                    RaisePropertyChanged("IsLoadAndFeeLinkVisible");

                    //update TradeItem with new values
                    TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;

                    TradeItem.RaiseTradeChangesForDatatriggers();

                    TradeItem.PropertyChanged += OnTradeItemPropertyChanged;

                    // From here on, TradeItem refers to the trade returned by the service, and
                    // every later branch reads its state.
                    TradeItem = response.Result.Response;
                    // The estimated daily financing cost is recalculated only when hard-to-borrow
                    // info is shown in the preview; otherwise only the visibility notification is
                    // raised.
                    if (ShowHTBInfoInPreview)
                    {
                        CalEstDailyFinancingCost();
                    }
                    else
                    {
                        RaisePropertyChanged(ShowHTBInfoInPreviewChangedEventArg);
                    }

                    // if SOP and trade request pass, submit trade to backend and market
                    if (TradeItem.IsReplace && Trade.TradeOperationType.RequestInFlight == TradeItem.TradeState)
                    {
                        // On a replace still in flight, a Stop-on-prior Verify resubmits at once
                        // through TradeRequest with the response's warning. A Confirm with IsSOC
                        // goes to the confirm step if a warning is held, or else closes the dialog
                        // with a true result. Either way the method returns, skipping the mutual
                        // fund, warning and skip logic.
                        if (TradeItem.TradeOperation == Trade.TradeOperationType.Verify && TradeItem.IsSOP)
                        {
                            //reset preview dialog for stop on priior price ( change verify to request inflight )
                            WarningMessage = response.Result.WarningMessage;
                            TradeRequest();
                        }
                        else if (Trade.TradeOperationType.Confirm == TradeItem.TradeOperation && TradeItem.IsSOC)
                        {
                            //take user to confirm dialog
                            if (!string.IsNullOrEmpty(WarningMessage))
                            {
                                // This test reads the WarningMessage already held; this branch
                                // does not update it from the response.
                                TradeItem.TradeState = Trade.TradeOperationType.Confirm;
                            }
                            else
                            {
                                DialogResult = true;
                            }
                        }

                        //no further action
                        return;
                    }
                    // if MF order modification has Load then user needs to process
                    if (IsMutualFund && TradeItem.LoadOrFee > 0)
                    {
                        if (Trade.TradeOperationType.Confirm == TradeItem.TradeState)
                        {
                            WarningMessage = string.Empty;
                        }
                        else
                        {
                            WarningMessage = response.Result.WarningMessage;

                            ATModalWindow mfDisclosureView = ClassFactory.CreateInstance<ATModalWindow>("MutualFundDisclaimerView");
                            // The disclaimer binds to this view model, so it reads the same
                            // TradeItem and WarningMessage.
                            mfDisclosureView.DataContext = this;
                            // show the dialog if mutual fund order as Mutual Fund disclosure should be shown 
                            mfDisclosureView.Closed += (s, e) => { if (mfDisclosureView.DialogResult == true) { TradeItem.TradeState = Trade.TradeOperationType.Verify; } };
                            mfDisclosureView.ShowDialog();
                        }
                    }
                    else if (IsMutualFund && TradeItem.LoadOrFee == 0)
                    {
                        if (Trade.TradeOperationType.Confirm == TradeItem.TradeState)
                        {
                            WarningMessage = string.Empty;
                        }
                        else
                        {
                            // When a disclosure exists it is appended on a new line after the
                            // server warning. Example: warning "W" and disclosure "D" give "W", a
                            // newline, then "D".
                            WarningMessage = string.IsNullOrEmpty(TradeItem.DisclosureMessage) ? response.Result.WarningMessage : string.Format("{0}{1}{2}", response.Result.WarningMessage, Environment.NewLine, TradeItem.DisclosureMessage);
                        }
                    }
                    else if (!TradeItem.IsReplace || !TradeItem.IsSOP)
                    {
                        // The server warning is kept only in the Verify state, or in Confirm for a
                        // Stop-on-prior order; otherwise it is cleared.
                        WarningMessage = Trade.TradeOperationType.Verify.Equals(TradeItem.TradeState) || (Trade.TradeOperationType.Confirm.Equals(TradeItem.TradeState) && TradeItem.IsSOP) ? response.Result.WarningMessage : string.Empty;
                        if (_isDefaultCustomTIFSelected)
                        {
                            // Consumes the flag set by PrepareTradeTIF: a Custom Day expiring at
                            // the reference close is turned back into plain Day once, and the flag
                            // is then cleared.
                            TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(item => item.Key == Trade.TIFs.Day);
                            _isDefaultCustomTIFSelected = !_isDefaultCustomTIFSelected;
                        }
                    }

                    //skip trade views and submit trade
                    if (!IsWarningPresent
                        && ((!TradeItem.IsReplace && CanSkipConfirm && TradeItem.TradeOperation != Trade.TradeOperationType.Verify) || (CanSkipPreview && CanSkipConfirm)))
                    {
                        // With no warning, the trade is cleared without further dialogs in two
                        // cases. One is a new order that may skip confirm and is not in Verify.
                        // The other is any order that may skip both preview and confirm.
                        ClearTrade();
                    }
                }
                else
                {
                    ATMessageWindow errorDialog = new ATMessageWindow("TRADE ERROR", response.Result.ErrorMessage, MessageButtonType.OK, MessageIconType.Error);
                    errorDialog.ShowDialog();
                    // On an Error response both loading flags are reset, so the ticket leaves its
                    // busy state after the message is dismissed.
                    IsTaxLotsLoaded = false;
                    IsBusy = false;
                }
            }
            catch (Exception exception)
            {
                IsTaxLotsLoaded = false;
                Logger.Error(MethodBase.GetCurrentMethod(), exception);
                // An exception anywhere above is logged and ends the trade by clearing it,
                // whatever step had been reached.
                ClearTrade();
            }
        }

        /// <summary>
        /// Owned shares are recalculated and their notifications raised after every response,
        /// including a null one or an Error, using whatever Positions holds at that point.
        /// </summary>
        private void OnPositionRequestComplete(Response<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>> response)
        {
            // Failure responses (Error is the same status) still update the positions.
            if (response != null && (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.Failure))
            {
                Positions = response.Result.Response;
            }
            else if (response != null && response.Result.Status == ResponseStatusCode.Error)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), "Get all positions for selected account request failed.");
            }
            GetOwnedShares();
            RaisePropertyChanged(OwnedSharesPropertyChangedEventArg);
            RaisePropertyChanged(OwnedSharesLongDescriptionPropertyChangedEventArg);
            RaisePropertyChanged(CanTradeSpecificLotsChangedEventArgs);
        }

        /// <summary>
        /// For any status other than Error with at least one lot, the lots are stored and aggregate
        /// figures computed first. Each lot's gain or loss is then priced from the current quote.
        /// </summary>
        public void OnTradableLotsResponse(Response<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> response)
        {
            if (response != null && response.Result.Status != ResponseStatusCode.Error)
            {
                if (response.Result.Response != null && response.Result.Response.Count > 0)
                {
                    TaxLots = response.Result.Response;
                    // TaxLots must be assigned before these calculations, which work from it.
                    CalculateSpecifiedShares();
                    CalculateGainLoss();
                    TaxLotsMissingMessage = "";
                    // Without PositionData, the conversion ratio defaults to 1 and the asset type
                    // to "L".
                    double conversionRatio = PositionData != null ? PositionData.ConversionRatio : 1;
                    if (Quote != null && Quote.Security != null && TaxLots != null)
                    {
                        string scCode = Quote.Security.SCCode;
                        double lastPrice = Quote.LastPrice;
                        double bidPrice = Quote.BidPrice;
                        double askPrice = Quote.AskPrice;
                        string assetType = PositionData != null ? PositionData.PositionTypeCode : "L";

                        foreach (TaxLot lot in TaxLots)
                        {
                            lot.CalculateGainLoss(scCode, lastPrice, askPrice, bidPrice, conversionRatio, assetType);
                        }
                    }
                }
                else
                {
                    // A null or empty lot list shows the default missing-lots message instead of
                    // an error.
                    TaxLotsMissingMessage = DefaultTaxLotsMissingMessage;
                }
            }
            else
            {
                TaxLotsMissingMessage = response.Result.ErrorMessage;
                Logger.Error(MethodBase.GetCurrentMethod(), "Error while getting taxlots: \n Message: " + TaxLotsMissingMessage);
            }
            // IsTaxLotsLoaded is reset on every path that returns normally.
            IsTaxLotsLoaded = false;
        }


        protected void RequestForHTB()
        {
            // Sends a request only if at least one account, a quote with an FpsSymbol and the
            // service all exist. The first account's number is sent, as the existing comment
            // notes.
            if (ContextViewModel.Accounts.Count > 0 && Quote != null && !string.IsNullOrEmpty(Quote.FpsSymbol) && HardToBorrowService != null)
            {
                // for the current service we have to send accountNumberand fpsSymboland are hold of the account number of the selected account 
                // Also as the HTB values are not dependent on accounts we are calling presently with first account in the account list
                var request = new Request<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>>(new HardToBorrowRequest(ContextViewModel.Accounts[0].Number, Quote.FpsSymbol), response =>
                {
                    if (response != null && response.Result != null)
                    {
                        var resp = response.Result.Response;
                        // Applied only if the quote still has the same FpsSymbol as the response.
                        // A response that arrives after the user switched symbols is dropped. A
                        // missing quantity or rate is stored as 0.
                        if (resp != null && Quote != null && !string.IsNullOrEmpty(Quote.FpsSymbol) && Quote.FpsSymbol.Equals(resp.Symbol) && Quote.Security != null)
                        {
                            //Data is valid as quote has not changed and we have response.
                            if (Quote.Security.HardToBorrow == null)
                            {
                                Quote.Security.HardToBorrow = new HardToBorrow { ShortableShareQuantity = resp.QuantityAvailable.HasValue ? resp.QuantityAvailable.Value : 0, EstAnnualInterestRate = resp.InterestRate.HasValue ? resp.InterestRate.Value : 0 };
                            }
                            else
                            {
                                //Set last known values
                                Quote.Security.HardToBorrow.ShortableShareQuantity = resp.QuantityAvailable.HasValue ? resp.QuantityAvailable.Value : 0;
                                Quote.Security.HardToBorrow.EstAnnualInterestRate = resp.InterestRate.HasValue ? resp.InterestRate.Value : 0;
                            }
                            //need to refresh ui as values have changed during request
                            RaisePropertyChanged(ShowHTBInfoChangedEventArg);
                            RaisePropertyChanged(ShowHTBLabelOrToolTipChangedEventArg);
                        }
                    }
                });
                // The callback above runs when the service responds, not during this call.
                request.Invoke(HardToBorrowService);
            }
        }

        /// <summary>
        /// This Validation is needed even if RequestQuote is overridden
        /// To ensure Symbol validation doesnot happen twice
        /// </summary>
        private void ValidateQuote()
        {
            // The checks run in order (international, index, currency, invalid) and the first
            // match wins. The error goes on Symbol when Symbol is filled and MFExchangeSymbol is
            // blank, and on MFExchangeSymbol otherwise. No quote is requested here.
            if (BaseQuoteViewModel.IsInternationalSymbol(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "International symbols not supported");
                }
                else
                {
                    SetError("MFExchangeSymbol", "International symbols not supported");
                }
            }
            else if (BaseQuoteViewModel.IsIndex(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "Indices not supported");
                }
                else
                {
                    SetError("MFExchangeSymbol", "Indices not supported");
                }
            }
            else if (BaseQuoteViewModel.IsCurrency(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "Currencies not supported");
                }
                else
                {
                    SetError("MFExchangeSymbol", "Currencies not supported");
                }
            }
            else if (BaseQuoteViewModel.IsInvalidSymbol(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "Unknown symbol");
                }
                else
                {
                    SetError("MFExchangeSymbol", "Unknown symbol");
                }
            }
        }

        /// <summary>
        /// To validate the error whenever a symbol is typed
        /// </summary>
        public override void RequestQuote()
        {
            // Runs the same four checks as ValidateQuote, in the same order. Any match sets the
            // error and ends the method, so a rejected symbol never reaches the base quote
            // request.
            if (BaseQuoteViewModel.IsInternationalSymbol(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "International symbols not supported");
                }
                else
                {
                    SetError("MFExchangeSymbol", "International symbols not supported");
                }
                return;
            }
            else if (BaseQuoteViewModel.IsIndex(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "Indices not supported");
                }
                else
                {
                    SetError("MFExchangeSymbol", "Indices not supported");
                }
                return;
            }
            else if (BaseQuoteViewModel.IsCurrency(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "Currencies not supported");
                }
                else
                {
                    SetError("MFExchangeSymbol", "Currencies not supported");
                }
                return;
            }
            else if (BaseQuoteViewModel.IsInvalidSymbol(DisplaySymbol))
            {
                if (!string.IsNullOrWhiteSpace(Symbol) && string.IsNullOrWhiteSpace(MFExchangeSymbol))
                {
                    SetError("Symbol", "Unknown symbol");
                }
                else
                {
                    SetError("MFExchangeSymbol", "Unknown symbol");
                }
            }
            else
            {
                // Reached only when none of the four checks matched DisplaySymbol.
                base.RequestQuote();
            }
        }
    }
}
