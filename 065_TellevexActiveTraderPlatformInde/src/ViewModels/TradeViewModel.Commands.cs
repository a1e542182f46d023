#region Using Statements

using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// TradeViewModel is the underlying ViewModel for the Trade View
    /// </summary> 
    public partial class TradeViewModel : BaseQuoteViewModel, ITradeViewModel, ITaxLotsViewModel
    {
        #region Commands

        /// <summary>
        /// Gets the command that places the trade order.
        /// </summary>
        public ICommand TradeOrderCommand
        {
            get
            {
                // Each command is built once on first access and cached, so every binding shares
                // the same instance.
                return _tradeOrderCommand ?? (_tradeOrderCommand = new RelayCommand<UserControl>(tradeView =>
                {
                    ATWindow tradeViewParent = null;
                    if (tradeView != null)
                    {
                        tradeViewParent = tradeView.Parent as ATWindow;
                    }

                    // Option trades require the option agreement on the selected account.
                    if (TradeItem != null && TradeItem.Security != null && SecurityType.Option.Equals(TradeItem.Security.Type) && AccountData != null && !AccountData.Indicators.IsOptionAgree)
                    {
                        var optionAgreementView = ClassFactory.CreateInstance<ATModalWindow>("OptionAgreementView");
                        optionAgreementView.DataContext = this;
                        if (tradeViewParent != null)
                        {
                            optionAgreementView.Owner = tradeViewParent.FloatingWindow;
                        }
                        optionAgreementView.ShowDialog();
                        return;
                    }

                    // The order quantity is less than the shares specified in the tax lots.
                    if (TradeItem.Quantity < TaxLotsTotalSharesInOrder)
                    {
                        var taxLotsValidationView = ClassFactory.CreateInstance<ATModalWindow>("TaxLotsQuantityValidateView");
                        // Marks that the validation dialog was raised from the trade button, not
                        // from the tax lot window.
                        IsSourceTaxLotWindow = false;
                        taxLotsValidationView.DataContext = this;
                        if (tradeViewParent != null)
                        {
                            taxLotsValidationView.Owner = tradeViewParent.FloatingWindow;
                        }
                        // The handler runs after the modal dialog closes, so DialogResult is final
                        // when it is read.
                        taxLotsValidationView.Closed += (s, e) =>
                        {
                            if (taxLotsValidationView.DialogResult == true)
                            {
                                OpenTaxLotsChildWindow(tradeViewParent);
                            }
                        };
                        taxLotsValidationView.ShowDialog();
                        return;
                    }

                    PlaceOrderRequest();
                }));
            }
        }

        /// <summary>
        /// Gets the command that opens the prospectus link.
        /// </summary>
        public ICommand ProspectusCommand
        {
            get
            {
                return _prospectusCommand ?? (_prospectusCommand = new RelayCommand<object>(obj => OpenProspectusLink()));
            }
        }

        /// <summary>
        /// Gets the command that opens the exchange traded fund prospectus link.
        /// </summary>
        public ICommand ExchangeTradedFundProspectusCommand
        {
            get
            {
                return _exchangeTradedFundProspectusCommand ?? (_exchangeTradedFundProspectusCommand = new RelayCommand<object>(obj => OpenExchangeTradedFundProspectusCommand()));
            }
        }

        /// <summary>
        /// Gets the command that clears the trade view.
        /// </summary>
        public ICommand ClearTradeCommand
        {
            get
            {
                return _clearTradeCommand ?? (_clearTradeCommand = new RelayCommand<object>(obj => ClearTrade()));
            }
        }

        /// <summary>
        /// Gets the command that initiates a new trade.
        /// </summary>
        public ICommand NewTradeCommand
        {
            get
            {
                return _newTradeCommand ?? (_newTradeCommand = new RelayCommand<object>(obj => NewTradeOrder()));
            }
        }

        /// <summary>
        /// Gets the command that shows the Mutual Fund Load amount and fee.
        /// </summary>
        public ICommand MutualFundLoadAndFeeCommand
        {
            get
            {
                return _mutualFundLoadAndFeeCommand ?? (_mutualFundLoadAndFeeCommand = new RelayCommand<UserControl>(tradeView =>
                {
                    ATWindow tradeViewParent = null;
                    if (tradeView != null)
                    {
                        tradeViewParent = tradeView.Parent as ATWindow;
                    }

                    var loadAndFeeView = ClassFactory.CreateInstance<ATModalWindow>("MutualFundLoadAndFeeInfoView");
                    loadAndFeeView.DataContext = this;
                    if (tradeViewParent != null)
                    {
                        loadAndFeeView.Owner = tradeViewParent.FloatingWindow;
                    }
                    loadAndFeeView.ShowDialog();
                }));
            }
        }

        /// <summary>
        /// Gets the command that edits the trade.
        /// </summary>
        public ICommand EditTradeCommand
        {
            get
            {
                return _editTradeCommand ?? (_editTradeCommand = new RelayCommand<object>(obj => EditOrder()));
            }
        }

        /// <summary>
        /// Gets the command that sets the Mutual Fund exchange symbol.
        /// </summary>
        public ICommand MFSymbolGoCommand
        {
            get
            {
                return _mfSymbolGoCommand ?? (_mfSymbolGoCommand = new RelayCommand<string>(symbol => MFExchangeSymbol = symbol));
            }
        }

        /// <summary>
        /// Gets the command that sets the symbol entered by the user.
        /// </summary>
        public ICommand SymbolGoCommand
        {
            get
            {
                return _symbolGoCommand ?? (_symbolGoCommand = new RelayCommand<string>(symbol => Symbol = symbol));
            }
        }

        /// <summary>
        /// Gets the command that opens the tax lot window.
        /// </summary>
        public ICommand TaxLotsCommand
        {
            get
            {
                return _taxLotsCommand;
            }
        }

        /// <summary>
        /// Gets the command that returns to the Trade Pane.
        /// </summary>
        public ICommand ReturnToTradeCommand
        {
            get
            {
                return _returnToTradeommand;
            }
        }

        /// <summary>
        /// Gets the Tax Lots Sorting command.
        /// </summary>
        public ICommand TaxLotsSortingCommand
        {
            get
            {
                return _taxLotsSortingCommand;
            }
        }

        /// <summary>
        /// Gets the Tax Lots Loaded command.
        /// </summary>
        public ICommand TaxLotsLoadedCommand
        {
            get
            {
                return _taxLotsLoadedCommand;
            }
        }

        /// <summary>
        /// Gets the command that handles loading the trade view.
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return _loadedCommand ?? (_loadedCommand = new RelayCommand<object>(o =>
                {
                    // Re-raising on load refreshes bindings; a replace order with a custom TIF
                    // also refreshes the GTC time shown.
                    RaisePropertyChanged("TradeItem");
                    if (TradeItem != null && TradeItem.IsReplace && TradeItem.TIF != null && TradeItem.TIF.Key == Trade.TIFs.Custom)
                    {
                        RaisePropertyChanged(GTCTimePropertyChangedEventArg);
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the command that closes the window.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Convert.ToBoolean turns a null parameter into false.
                return _closeCommand ?? (_closeCommand = new RelayCommand<object>(obj => DialogResult = Convert.ToBoolean(obj)));
            }
        }

        /// <summary>
        /// Gets the command that opens the partner site for help.
        /// </summary>
        public ICommand OpenHelpCommand
        {
            get
            {
                return _openHelpCommand ?? (_openHelpCommand = new RelayCommand<string>(o => ContextViewModel.LaunchBrowserCommand.Execute("HelpStandardTrade")));
            }
        }

        /// <summary>
        /// Gets the command that handles the ComboBox item selection.
        /// </summary>
        public ICommand SelectItemCommand
        {
            get
            {
                return _selectItemCommand ?? (_selectItemCommand = new RelayCommand<bool>(isOpened =>
                {
                    // The GTC date and time are recomputed only when the drop-down closes, not
                    // while it is open.
                    if (!isOpened)
                    {
                        SetGTCDateTime(false);
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the command that runs the HTB request.
        /// </summary>
        public ICommand HardToBorrowCommand
        {
            get
            {
                return _hardToBorrowCommand ?? (_hardToBorrowCommand = new RelayCommand<object>(args => RequestForHTB()));
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the share label text by Trade item security type
        /// </summary>
        /// <returns>Share or Contract</returns>
        protected string GetShareLabelByTradeItemSecurityType()
        {
            var label = string.Empty;

            // In case of empty position, zero is the value. So pluralize label correctly in either one share or zero shares in the position.
            if (SecurityType.Option.Equals(TradeItem.Security.Type))
            {
                // One gives the singular; zero and every other count give the plural.
                label = PositionData.Quantity == 1 ? "contract" : "contracts";
            }
            else
            {
                label = PositionData.Quantity == 1 ? "share" : "shares";
            }

            return label;
        }

        /// <summary>
        /// Request the filtered account lists from account service
        /// </summary>
        protected void RequestAccountList()
        {
            if (_accountService != null)
            {
                // The account list arrives asynchronously through
                // OnFilteredAccountsRequestComplete.
                var accountFilterRequest = new Request<AccountFilterRequest, ResponseWrapper<System.ComponentModel.ICollectionView>>
                                               (AccountFilterRequest.GetAccountList,
                                                OnFilteredAccountsRequestComplete);

                accountFilterRequest.Invoke(_accountService);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Select the default account based on the GlobalPreferences in the platform
        /// 
        /// Note: As per request from Active Trader team, when second default account is selected,
        /// user should start with the next account after the default account in the account drop down instead of default account.
        /// So if only one account exists in the drop-down, selecting the next account will cycle the selection to this account again.
        /// </summary>
        public void SelectDefaultAccount()
        {
            // Only runs when no account is chosen yet, so an account the user already picked is
            // never replaced.
            if (AccountData == null)
            {
                // Warning: This code assumes AccountPreferences property doesn't throw exception.
                // Warning: This code assumes _globalPreferences property doesn't throw exception.
                if (LocalContext != null && !string.IsNullOrEmpty(LocalContext[0].AccountNumber))
                {
                    // An account number passed in the local context wins over the global
                    // preference; if it is not in the tradable list, the fallback below picks the
                    // first account.
                    AccountData = TradableAccountList.FirstOrDefault(acct => acct.Number.Equals(LocalContext[0].AccountNumber));
                }
                else if (_globalPreferences != null)
                {
                    var defaultAccountData = TradableAccountList.FirstOrDefault(acct => acct.Number.Equals(_globalPreferences.DefaultAccountNumber));

                    // if second default is set -- select the account index after the default one in cycling mode, rather than default account
                    if (LocalContext != null && LocalContext[0].ContainsKey("IsSecondDefault") && LocalContext[0]["IsSecondDefault"] is bool && (bool)LocalContext[0]["IsSecondDefault"])
                    {
                        var defaultAccountIndex = TradableAccountList.IndexOf(defaultAccountData);
                        // Wraps around the list: with three accounts and the default at index 2,
                        // the second default is index 0; with one account it is that same account
                        // again.
                        var secondDefaultAccountIndex = defaultAccountIndex == TradableAccountList.Count - 1 ? 0 : defaultAccountIndex + 1;
                        AccountData = TradableAccountList[secondDefaultAccountIndex];
                    }
                    else
                    {
                        AccountData = defaultAccountData;
                    }
                }

                //---- If no default account is mentioned in preferences then first account of account grid is assigned as Default account ----//
                if (AccountData == null && TradableAccountList != null)
                {
                    AccountData = TradableAccountList.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Activate Trade Pane
        /// </summary>
        public override void ActivatePane()
        {
            // Set the action if we are being passed drop through information.
            if (LocalContext != null && LocalContext[0].ContainsKey("ContextAction"))
            {
                // The action is matched by its description; no match leaves the action null.
                TradeItem.TradeAction = Trade.AllActionList.FirstOrDefault(action => action.Description == LocalContext[0]["ContextAction"] as string);
            }
            
            // The action is set before base activation, which then runs with it in place.
            base.ActivatePane();
            
            // Request account list for current user
            RequestAccountList();
        }

        /// <summary>
        /// Sets the GTC Date and GTC Time
        /// </summary>
        /// <param name="preference"> preference object.</param>
        /// <remarks>
        /// Sets the GTC Date and GTC Time by looking at the defaults from global preferences and the GTC time list.
        /// If the global preference datetime is past global preferences time then set it to next eligible day, else show the 
        /// first time at or before global preferences time. If global defaults time is not found just equal control will be chosen.
        /// In case if the global preference time is past the max time in the list and date is moved then next eligible or the one before the max in the list
        /// is chosen as the default.
        /// </remarks>
        private void AssignGTCValues(ITradePreferences preference)
        {
            bool checkForDate = true, useNewTime = false;
            // Carries the current time of day; with a default of 3 cancel days, a Monday 10:15
            // start gives Thursday 10:15.
            var cancelDate = DateTime.Now.AddDays(preference.DefaultCustomTIFCancelDay);
            // Null when the preferred cancel time is not one of the offered GTC times.
            var gtcTime = GTCTimeList.FirstOrDefault(t => t.DateTimeItem.TimeOfDay == preference.DefaultCancelCustomTIFTime.TimeOfDay);

            #region If the blackout dates contain the default date and replaceDate is also the current date return

            // If today is blacked out and the cancel date is today, there is no usable default, so
            // both fields are cleared and validation will flag GTCDate.
            if (BlackoutDates != null && BlackoutDates.Contains(CurrentDate.Date) && CurrentDate.Date == cancelDate.Date)
            {
                GTCDate = null;
                GTCTime = null;
                return;
            }

            #endregion

            #region Tries to find the next eligible date if the Blackoutdates contains a date.

            #region Date decrementation

            // Steps the date backwards one day at a time until it leaves the blackout set, so the
            // cancel date only moves earlier, never later.
            while (checkForDate)
            {
                if (BlackoutDates != null && BlackoutDates.Contains(cancelDate))
                {
                    cancelDate = cancelDate.AddDays(-1);
                    checkForDate = true;
                    useNewTime = true;
                }
                else
                {
                    checkForDate = false;
                }
            }

            #endregion

            #region new time

            // Any moved date uses the day-end time instead of the preferred time.
            if (useNewTime)
            {
                gtcTime = GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == DateTime.Parse(DayEndTime).TimeOfDay);
            }

            #endregion

            #endregion

            #region Tries to find the next eligible time if the current time crosses the member defaults.

            // When the default cancel date moved to next eligible day.
            if (gtcTime != null && CurrentDate.TimeOfDay > gtcTime.DateTimeItem.TimeOfDay)
            {
                // The chosen time has already passed today, so only the date is kept and the time
                // is left empty for the user.
                if (cancelDate.Date == CurrentDate.Date)
                {
                    gtcTime = null;
                }
            }

            if (gtcTime != null && SessionModelData.IsEarlyMarketClose(cancelDate))
            {
                // On an early-close day a later time is pulled down to the early-close end time;
                // earlier times are kept.
                if (gtcTime.DateTimeItem.TimeOfDay > DateTime.Parse(EarlyCloseDayEndTime).TimeOfDay)
                {
                    gtcTime = GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == DateTime.Parse(EarlyCloseDayEndTime).TimeOfDay);
                }
                else
                {
                    gtcTime = GTCTimeList.FirstOrDefault(o => o.DateTimeItem.TimeOfDay == gtcTime.DateTimeItem.TimeOfDay);
                }
            }

            #endregion

            // Date and time are assigned together at the end so the view never sees a half-updated
            // pair.
            GTCDate = cancelDate;
            GTCTime = gtcTime;
        }
        #endregion

        #region Last time
        protected void ValidateTradeFields()
        {
            // Clear the errors
            ClearAllErrors();
            TradeItem.ValidateFields();

            // Validate Quote Item element
            ValidateQuote();

            #region Validate Account Data

            if (AccountData == null)
            {
                SetError("AccountData", "Select an account");
            }

            #endregion

            #region Symbol, Pricing and Mutual Fund validations
            if (string.IsNullOrWhiteSpace(DisplaySymbol))
            {
                SetError("Symbol", "Enter a symbol");
                // Both keys get the error so either bound field shows it.
                SetError("DisplaySymbol", "Enter a symbol");
            }

            // The exchange symbol is required only for exchange-by-shares and exchange-by-dollars
            // actions.
            if (IsMutualFund && TradeItem.TradeAction != null && string.IsNullOrWhiteSpace(MFExchangeSymbol))
            {
                if (Trade.Actions.ExchangeShares.Equals(TradeItem.TradeAction.Key) || Trade.Actions.ExchangeDollars.Equals(TradeItem.TradeAction.Key))
                {
                    SetError("MFExchangeSymbol", "Enter a symbol");
                }
            }
            #endregion

            #region Custom GTC Dates

            if (ShowCustomGTC)
            {
                // A custom TIF needs a date; the time may stay empty.
                if (!GTCDate.HasValue)
                {
                    SetError("GTCDate", InvalidDateMessage);
                }
            }
            #endregion
        }

        /// <summary>
        /// The request to preview the current trade.
        /// </summary>
        private void TradeRequest()
        {
            // Validate Trade Fields
            ValidateTradeFields();
            // Nothing is sent when any error remains or no quote is loaded.
            if (!HasErrors && !TradeItem.HasErrors && QuoteItem != null)
            {
                // TIF, tax lots and state must be written onto TradeItem before the request, since
                // the request carries TradeItem itself.
                PrepareTradeTIF();
                SetTradeOrderTaxLots();
                UpdateTradeStateAndOperation();

                var preScreenRequest = new Request<Trade, ResponseWrapper<Trade>>(TradeItem, OnVerifyConfirmTradeRequestComplete);

                preScreenRequest.Invoke(TradeService);
            }
        }

        /// <summary>
        /// Set the Tax lots and set specific share for the order. 
        /// If the Tax Lots are unspecified and get back into specific lot option, then
        /// not to set the tax lots other then tradeItem.TradeLots = CanTradeSpecificLots ? GetSortedSpecifiedLots(SpecifiedTaxLots) : null;
        /// The UnSpecifiedShares and SpecificShares should be set.
        /// </summary>
        public void SetTradeOrderTaxLots()
        {
            // Set the tax lots if specific and any tax lots are specified otherwise set the share flag.
            TradeItem.TradeLots = CanTradeSpecificLots ? GetSortedSpecifiedLots(SpecifiedTaxLots, TaxLotsSortDescription) : null;
            TradeItem.UnSpecifiedShares = UnspecifiedShares;
            // Specific-share mode is only set when lots are both allowed and actually chosen.
            TradeItem.IsSpecificShare = SpecifiedTaxLots != null && SpecifiedTaxLots.Count > 0 && CanTradeSpecificLots;
        }

        /// <summary>
        /// Handles the Trade State and Operations based on the current state.
        /// </summary>
        public void UpdateTradeStateAndOperation()
        {
            // Edit state sends a preview, Default state sends a confirm, and a replace order
            // already in flight is sent to confirm.
            if (Trade.TradeOperationType.Edit == TradeItem.TradeState)
            {
                TradeItem.TradeOperation = Trade.TradeOperationType.Verify;
            }
            else if (Trade.TradeOperationType.Default == TradeItem.TradeState)
            {
                TradeItem.TradeOperation = Trade.TradeOperationType.Confirm;
            }
            else if (TradeItem.IsReplace && TradeItem.IsSOP && Trade.TradeOperationType.RequestInFlight == TradeItem.TradeState)
            {
                TradeItem.TradeOperation = Trade.TradeOperationType.Confirm;
            }

            // Always ends in flight, whichever branch ran, so a second click sees the in-flight
            // state.
            TradeItem.TradeState = Trade.TradeOperationType.RequestInFlight;
        }

        /// <summary>
        /// New trade order
        /// </summary>
        private void NewTradeOrder()
        {
            // The security is cleared first so the clear below starts a fresh order, not an edit
            // of the old one.
            TradeItem.Security = null;
            // Returning to Edit state before clearing lets the fields be edited again.
            EditOrder();
            ClearTrade();
        }

        /// <summary>
        /// Edit trade order
        /// </summary>
        private void EditOrder()
        {
            if (TradeItem != null)
            {
                TradeItem.TradeState = Trade.TradeOperationType.Edit;
                WarningMessage = "";
            }
            RaisePropertyChanged(CanTradeSpecificLotsChangedEventArgs);
            RaisePropertyChanged("CanSkipPreview");
        }

        /// <summary>
        /// Opens Prospectus link.
        /// </summary>
        private void OpenProspectusLink()
        {
            var symbol = string.Empty;
            // If the symbol is mutual fund exchange symbol, open prospectus for the corresponding symbol
            if (!string.IsNullOrWhiteSpace(MFExchangeSymbol) && TradeItem.TradeAction != null)
            {
                // For dollar sells and dollar exchanges the prospectus is for the exchange symbol;
                // every other action uses the main symbol.
                if (Trade.Actions.MFSellDollars.Equals(TradeItem.TradeAction.Key) || Trade.Actions.ExchangeDollars.Equals(TradeItem.TradeAction.Key))
                {
                    symbol = MFExchangeSymbol;
                }
                else
                {
                    symbol = Symbol;
                }
            }
            else
            {
                symbol = Symbol;
            }

            var context = new Context();
            // The main symbol is passed with the FTS id type, while the exchange traded fund link
            // uses the CUSIP.
            context["SecurityIdType"] = "FTS";
            context["SecurityId"] = symbol;
            context["endpoint"] = "ProspectusLink";

            ContextViewModel.LaunchBrowserWithContext.Execute(context);
        }

        /// <summary>
        /// Opens Exchange Traded Fund Prospectus link.
        /// </summary>
        private void OpenExchangeTradedFundProspectusCommand()
        {
            var context = new Context();
            context["SecurityIdType"] = "CUSIP";
            // Reads TradeItem.Security directly, so a security must be loaded before this command
            // runs.
            context["SecurityId"] = TradeItem.Security.Cusip;
            context["endpoint"] = "ProspectusLink";
            ContextViewModel.LaunchBrowserWithContext.Execute(context);
        }

        /// <summary>
        /// Clears the Trade
        /// </summary>
        private void ClearTrade()
        {
            // Clearing the order first lets the symbol and list resets below act on an empty
            // trade.
            TradeItem.Clear(true);

            Symbol = string.Empty;
            MFExchangeSymbol = string.Empty;

            TradeItem.TradeLots = null;
            PositionData = null;
            GTCDate = null;
            GTCTime = null;

            // Refresh the view.
            TradeItem.ActionList.View.Refresh();
            TradeItem.OrderTypeList.View.Refresh();
            TradeItem.TIFList.View.Refresh();
            TradeItem.BasedOnList.View.Refresh();

            // Resets the tax lot share count so the quantity check against tax lots starts from
            // zero.
            SpecifiedShares = 0;

            ClearAllErrors();
            TradeItem.ClearAllErrors();
            TradeItem.OrderTypeList.View.Refresh();

            // Skip-preview availability depends on the cleared state, so the view is told to
            // re-read it.
            RaisePropertyChanged("CanSkipPreview");
        }
        #endregion
    }
}
