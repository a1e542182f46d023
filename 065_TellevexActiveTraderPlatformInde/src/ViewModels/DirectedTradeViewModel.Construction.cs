/*
 * Wires up the directed-trade view model and covers its account, security-type and market-data
 * flows. The constructor stores the injected services, creates an equity trade and subscribes to
 * change events. It builds the commands, then starts an asynchronous account load whose callback
 * hooks the account view and picks an account. Switching the security type between stock and
 * option clears the ticket and adjusts the symbol or contract type. For equity trades, market data
 * is requested once per account and symbol pair, and the reply reseeds the ticket while the user's
 * entries are snapshotted and restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
	{
        private List<string> _listedExchanges = new List<string>() { "NYSE", "PSE", "AMEX", "PHLX", "BSX", "CSE", "CHX", "American" };
        private string _tradeToolTitle = "DIRECTED TRADE";
        private string _previewButtonText = "Preview";
        private string _placeButtonText = "Place";

        #region CDTI Functionality
        /// <summary>
        /// Null until the first switch between stock and option; true after stock to option, false
        /// after option to stock. It is never reset to null here, so later type changes rerun the
        /// clearing block in the setter below.
        /// </summary>
        private bool? stockToOptionToggle = null;
        #endregion

        #region Option Chains
        private List<OptionLeg> _optionChain = new List<OptionLeg>();
        /// <summary>
        /// Strike lists keyed by expiration date; the key type is nullable, so a null date is a
        /// valid key.
        /// </summary>
        private Dictionary<DateTime?, List<string>> _strikesByExpirationDate = new Dictionary<DateTime?, List<string>>();
        private ObservableCollection<DateTime?> _expirationDates = new ObservableCollection<DateTime?>();
        private ObservableCollection<string> _availableStrikes = new ObservableCollection<string>();
        private AscendingPriceSort _ascendingPriceSort = new AscendingPriceSort();
        private DescendingPriceSort _descendingPriceSort = new DescendingPriceSort();
        private AscendingExchangeNameSort _ascendingExchangeNameSort = new AscendingExchangeNameSort();

        #endregion

        public string DTSelectedSecurityType
        {
            get
            {
                return _dtSelectedSecurityType;
            }
            set
            {
                // Assigning the current value again does nothing: no notification, no ticket
                // clearing and no account refresh.
                if (_dtSelectedSecurityType != value)
                {
                    // The direction has to be found by comparing the old and new values before the
                    // backing field is overwritten below.
                    if (DIRECTED_TRADE_STOCK.Equals(_dtSelectedSecurityType) && DIRECTED_TRADE_OPTION.Equals(value))
                    {
                        this.stockToOptionToggle = true;
                    }
                    else if (DIRECTED_TRADE_OPTION.Equals(_dtSelectedSecurityType) && DIRECTED_TRADE_STOCK.Equals(value))
                    {
                        this.stockToOptionToggle = false;
                    }

                    _dtSelectedSecurityType = value;
                    RaisePropertyChanged(DTSelectedSecurityTypeChangedEventArgs);

                    SetOmniture(value, MessageSubject.OmnitureSource.Toggle, MessageSubject.OmnitureEvent.UpdateDirectedTradeToggle);

                    // Any value other than the option constant maps to a directed equity trade.
                    CurrentTrade.TradeCategory = DIRECTED_TRADE_OPTION.Equals(_dtSelectedSecurityType) ? Trade.TradeCategoryTypes.DirectedOption : Trade.TradeCategoryTypes.DirectedEquity;

                    // These labels depend on the trade category, so they are raised only after the
                    // category has been set.
                    RaisePropertyChanged(SharesColumnLabelChangedEventArgs);
                    RaisePropertyChanged(MarketColumnLabelChangedEventArgs);

                    // True once any stock/option switch has happened, so the ticket is cleared on
                    // this and every later type change.
                    if (this.stockToOptionToggle.HasValue)
                    {
                        ClearTradeTicket();

                        if (Quote != null)
                        {
                            var currentSymbol = Symbol;

                            // Stock to Option toggle
                            if (this.stockToOptionToggle.Value)
                            {
                                // An index symbol is replaced with its option root. ETF and equity
                                // symbols stay, stop depth-of-book streaming and set the contract
                                // type to Both. That setter requests the option chain when the
                                // value actually changes.
                                if (SecurityType.Index.Equals(Quote.Security.Type))
                                {
                                    Symbol = GetOptionRoot(Quote.Security.Symbol);
                                }
                                else if (SecurityType.ETF.Equals(Quote.Security.Type))
                                {
                                    StopDepthOfBookStreaming();
                                    CurrentContractType = OptionTypes.Both;
                                }
                                else if (SecurityType.Equity.Equals(Quote.Security.Type))
                                {
                                    StopDepthOfBookStreaming();
                                    CurrentContractType = OptionTypes.Both;
                                }
                                RaisePropertyChanged(ShowContractTypePropertyChangedEventArgs);
                            }

                            // Option to Stock toggle
                            else
                            {
                                // Worked out from the quote before the option state is cleared.
                                // Only equity and ETF symbols are restored; an index symbol is
                                // left null.
                                bool isToolEquity = Quote != null ? SecurityType.Equity.Equals(Quote.Security.Type) || SecurityType.ETF.Equals(Quote.Security.Type) : false;
                                ClearDirectedTradeOptions();
                                // Assigning null before restoring the saved symbol means the
                                // restore is a change from null rather than the same value again.
                                Symbol = null;
                                if (isToolEquity) Symbol = currentSymbol;
                            }
                        }
                    }
                    // Passes false, the value the collection handler passes when the account count
                    // has changed.
                    RaisePropertyChanged(new AccountsPropertyChangedEventArgs(false));
                    SetSelectedAccountIfNull();
                    // Refreshing the action list view makes it re-evaluate its items after the
                    // trade category switch.
                    _currentTrade.ActionList.View.Refresh();
                }
            }
        }

        public bool CanCustomerTradeOption
        {
            get { return _canCustomerTradeOption; }
            set
            {
                if (_canCustomerTradeOption != value)
                {
                    _canCustomerTradeOption = value;
                    RaisePropertyChanged(CanCustomerTradeOptionChangedEventArgs);
                }
            }
        }

        public ObservableCollection<PresetType> CurrentDirectedTradePresetList
        {
            get
            {
                // The preset list follows the trade category: equity trades get the equity list,
                // anything else gets the option list.
                return CurrentTrade.IsDirectedEquity ? DTPreferences.DirectedTradePresetList : DTPreferences.DirectedTradePresetListForOptions;
            }
        }
		public IContextViewModel ContextViewModelUnderlying { get; set; }

        /// <summary>
        /// Quantity steps by 1 for directed option trades and by 100 otherwise.
        /// </summary>
        public double IncrementValue { get { return CurrentTrade.IsDirectedOption ? 1 : 100; } }

        /// <summary>
        /// Preview shows hard-to-borrow data only when the base conditions hold and the security's
        /// HTB record asks for it in preview/confirm.
        /// </summary>
        public bool ShowHTBInfoInPreview { get { return ShowHTBInfo && CurrentTrade.Security.HardToBorrow != null && CurrentTrade.Security.HardToBorrow.IsHTBInPreviewConfirm; }}
        /// <summary>
        /// Hidden only for a replace order whose HTB record reports zero shortable shares; with no
        /// HTB record it stays visible.
        /// </summary>
        public bool ShowHTBLabelOrToolTip { get { return !CurrentTrade.IsReplace || CurrentTrade.Security.HardToBorrow == null || CurrentTrade.Security.HardToBorrow.ShortableShareQuantity != 0; } }
        /// <summary>
        /// Requires an action with code "SH" on an equity security with a non-empty symbol, plus a
        /// selected account; a null action or security yields false.
        /// </summary>
        public bool ShowHTBInfo { get { return CurrentTrade.TradeAction != null && CurrentTrade.Security != null && !String.IsNullOrEmpty(CurrentTrade.Security.Symbol) && SelectedAccount != null && "SH".Equals(CurrentTrade.TradeAction.Code) && SecurityType.Equity.Equals(CurrentTrade.Security.Type); } }

        public bool ShowHTBInfoInReplace
        {
            get { return _showHTBInfoInReplace; }
            set { if (_showHTBInfoInReplace != value)
                {
                    _showHTBInfoInReplace = value;
                    RaisePropertyChanged(ShowHTBInfoInReplaceChangedEventArg);
                }
            }
        }

        /// <summary>
        /// The contract picker appears only when a symbol is shown and the quote offers more than
        /// one option type.
        /// </summary>
        public bool ShowContractType {get { return !string.IsNullOrWhiteSpace(DisplaySymbol) && Quote != null && Quote.OptionTypeList != null && Quote.OptionTypeList.Count > 1; } }
        public OptionTypes CurrentContractType
        {
            get { return _currentContractType; }
            set
            {
                if (_currentContractType != value)
                {
                    _currentContractType = value;
                    // None skips the option chain request, but the notification and the
                    // tool-context entry are still updated so the choice is stored.
                    if (_currentContractType != OptionTypes.None)
                    {
                        RequestOptionChain();
                    }
                    RaisePropertyChanged(CurrentContractTypeChangedEventArgs);
                    ToolLayoutProperties.ToolContext["OptionType"] = _currentContractType;
                }
            }
        }

        #region Constructors
        /// <summary>
        /// The order matters: the trade and its event handlers exist before the account load
        /// begins, so the load callback can touch CurrentTrade and selection safely.
        /// </summary>
        [ImportingConstructor]
        public DirectedTradeViewModel(ILog logger, IAccountService accountService, ITradePreferences tradePreferences, IDirectedTradePreferences dtPreferences, 
            IGlobalPreferences globalPreferences, ITradeService tradeService, IPreferenceService preferenceService, IConfiguration configuration, MarketTimeHelper marketTimeHelper)
		{
            this._accountService = accountService;
            this._globalPreferences = globalPreferences;
            this._tradePreferences = tradePreferences;
            this._logger = logger;
            this._dtTradePreferences = dtPreferences;
            this._marketTimeHelper = marketTimeHelper;

			TradeService = tradeService;
			PreferenceService = preferenceService;
			Configuration  = configuration;
			UseExplicitValidation = true;

            // Every new view model starts as a directed equity trade; the type setter switches the
            // category later.
            this.CurrentTrade = new Trade(Trade.TradeCategoryTypes.DirectedEquity, false);
            this.CurrentTrade.PropertyChanged += OnCurrentTradePropertyChanged;
            this._marketTimeHelper.PropertyChanged += OnMarketTimeHelperPropertyChanged;
            this._tradePreferences.PropertyChanged += OnTradePreferencesPropertyChanged;
            this._dtTradePreferences.PropertyChanged += OnDTPreferencesPropertyChanged;
            
            SetButtonText();

            // The time-and-sales buffer is created only when that panel is visible, capped at 200
            // rows and streamed unconflated.
            if (IsTimeAndSalesVisible)
            {
                TimeAndSaleDataList = new ObservableTimeAndSalesData();
                TimeAndSaleDataList.NumberOfTimeAndSaleRows = 200;
				ConflationLevel = DataServices.ConflationLevel.Unconflated;
            }

            // Only ACTIVTrader messages count: a Disconnected state sets the flag and any other
            // state clears it.
            _connectionStateSubscription = MessagingService<ConnectionStateSubject>.Instance.Subscribe(subject =>
            {
                if (subject.Source == ConnectionSource.ACTIVTrader)
                {
                    this.IsActivDown = subject.State == ConnectionState.Disconnected;
                }
            });

            ClearTicket = new RelayCommand<object>(ClearAll, CanClearAll);
            VerifyConfirmTrade = new RelayCommand<object>(RequestTradeVerifyConfirm);

            EditTicket = new RelayCommand<object>(EditTradeTicket);

            NewTrade = new RelayCommand<String>(SetNewTrade);
            LoadBidColumns = ClassFactory.CreateInstance<ILoadDTBidColumnsCommand>();
            LoadAskColumns = ClassFactory.CreateInstance<ILoadDTAskColumnsCommand>();
            LoadTimeInSalesColumns = ClassFactory.CreateInstance<ILoadDTTimeInSalesColumnsCommand>();

            SaveBidColumns = ClassFactory.CreateInstance<ISaveDTBidColumnsCommand>();
            SaveAskColumns = ClassFactory.CreateInstance<ISaveDTAskColumnsCommand>();
            SaveTimeInSalesColumns = ClassFactory.CreateInstance<ISaveDTTimeInSalesColumnsCommand>();
            RegisterDropDownCommands();

            ToolsInUseName = "Directed Trade & Extended Hrs";

            ContextViewModelUnderlying = ClassFactory.CreateInstance<IContextViewModel>();
            
            // Attached before the account load, so account and selection changes made in its
            // callback reach this handler.
            PropertyChanged += OnDirectedTradeViewModelPropertyChanged;


            LoadAccounts();
            this.IsReuseable = true;
        }
        #endregion
        #region Account 
        private void LoadAccounts()
        {
            // The account service replies through OnFilteredAccountsRequestComplete with a
            // collection view filtered for ActiveTrader.
            Request<AccountFilterRequest, ResponseWrapper<ICollectionView>> request = new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(AccountFilterRequest.ActiveTrader, OnFilteredAccountsRequestComplete);
            request.Invoke(_accountService);
        }

        private void OnFilteredAccountsRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            if (response.Result != null && response.Result.Response != null)
            {
                // A null result or null response keeps the previous accounts and attaches no
                // collection handler.
                _allAccounts = response.Result.Response;

                _allAccounts.CollectionChanged += OnAllAccountsCollectionViewChanged;
                // Calling the handler directly with a Reset event sets the first count and account
                // selection without waiting for a change.
                OnAllAccountsCollectionViewChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                //Temporarily enabling when an account which is configured i.e. option agreement is signed.
                if (Accounts != null && Accounts.Count > 0)
                {
                    // Option trading is only ever switched on here, when some account has the
                    // option agreement flag and the trade is not a replace; it is never switched
                    // off.
                    if (Accounts.Any(acct => acct.Indicators.IsOptionAgree) && !CurrentTrade.IsReplace)
                    {
                        CanCustomerTradeOption = true;
                    }
                }

                if (ShowHTBInfoInReplace)
                {
                    RequestForHTB();
                }
            }
        }
        private void OnAllAccountsCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int oldCount = _accountCount;
            // Each item is cast to Account, so a non-Account item would throw. Example: going from
            // 0 to 3 accounts runs selection and passes false; a refresh with 3 again skips
            // selection and passes true.
            _accountCount = _allAccounts == null ? 0 : ((IEnumerable)_allAccounts).Cast<Account>().Count();

            if (oldCount != _accountCount) { SetSelectedAccountIfNull(); }

            RaisePropertyChanged(new AccountsPropertyChangedEventArgs(oldCount == _accountCount));
        }

        
        private void SetSelectedAccountIfNull()
        {
            if (Accounts != null && Accounts.Count > 0)
            {
                // An existing selection is kept as long as it is still in the list.
                if (SelectedAccount == null || !Accounts.Contains(SelectedAccount))
                {
                    // Fallback order: the local context's account number, then the global default
                    // account number, then the first account.
                    if (LocalContext != null && LocalContext.Count > 0 && !String.IsNullOrWhiteSpace(LocalContext[0].AccountNumber))
                    {
                        SelectedAccount = Accounts.Where(i => i.Number == LocalContext[0].AccountNumber).FirstOrDefault();
                    }
                    if (SelectedAccount == null)
                    {
                        SelectedAccount = Accounts.Where(i => i.Number == _globalPreferences.DefaultAccountNumber).FirstOrDefault();
                    }
                    if (SelectedAccount == null)
                    {
                        // Safe to index because the outer check ensures the list has at least one
                        // account.
                        SelectedAccount = Accounts[0];
                    }
                }
            }
        }

        private void LoadBalancesForAccount(Account selectedAccount)
        {
            if (selectedAccount != null)
            {
                // The balances service is created on the first load and reused for later accounts.
                if (_balanceService == null)
                {
                    _balanceService = ClassFactory.CreateInstance<IBalancesService>();
                }

				var request = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(new BalanceRequest() { Account = selectedAccount, Operation = BalanceRequestType.Load }, OnBalanceRequestComplete);
				request.Invoke(_balanceService);
            }
        }

        private void OnBalanceRequestComplete(Response<BalanceRequest, ResponseWrapper<AccountBalances>> response)
        {
            // Error or null responses keep the previous balances rather than clearing them.
            if (response != null && response.Result != null && response.Result.Status != ResponseStatusCode.Error)
            {
                Balances = response.Result.Response;
            }
        }

        #endregion

        #region Overrides
        public override void RequestQuote()
        {
            // For option trades, the displayed symbol is captured before the option state is
            // cleared and reapplied through ChangeSymbol when it is not blank.
            ClearTradeTicket();
            if (CurrentTrade.IsDirectedOption) 
            {
                var symbol = DisplaySymbol;
                ClearDirectedTradeOptions();
                if(!string.IsNullOrWhiteSpace(symbol))
                    ChangeSymbol(symbol);
            }
            // The shared context gets the symbol before the base quote request runs.
            ContextViewModel.BaseContext.Symbol = DisplaySymbol;

            base.RequestQuote();
            
        }

        protected override void StopStreaming()
        {
            // The quote handler is removed before the base class stops streaming, so the old quote
            // no longer updates this view model.
            if (Quote != null) { Quote.PropertyChanged -= OnQuotePropertyChanged; }
            StopDepthOfBookStreaming();
            base.StopStreaming();
        }

        #endregion

        #region Market Data
        private void RequestMarketData()
        {
            // Market data is fetched only for directed equity trades that have both an account and
            // a symbol.
            if (SelectedAccount != null && !String.IsNullOrEmpty(DisplaySymbol) && CurrentTrade.IsDirectedEquity)
            {
                // A repeat for the same account and symbol is skipped. Example: account A with
                // symbol X twice sends one request; switching to symbol Y sends another. The
                // cached request is stored before any reply arrives.
                if (_marketDataRequest == null || !SelectedAccount.Number.Equals(_marketDataRequest.AccountNumber) || !DisplaySymbol.Equals(_marketDataRequest.Symbol))
                {
                    _marketDataRequest = new MarketplaceDataRequest() { AccountNumber = SelectedAccount.Number, Symbol = DisplaySymbol };

                    var request = new Request<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>>(_marketDataRequest, OnMarketPlaceDataReceived);
                    request.Invoke(TradeService);
                }
            }
        }

        private void OnMarketPlaceDataReceived(Response<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>> response)
        {
            // The reply is handled through UISync.Post, so the trade and bound properties change
            // on the UI synchronization context.
            UISync.Post(new UISync.SimpleSendOrPostDelegate(() =>
            {
                // An error reply marks the symbol field as unknown and blanks the displayed
                // symbol.
                if (response.Result.Status == ResponseStatusCode.Error)
                {
                    SetError("Symbol", UnknownSymbolError);
                    DisplaySymbol = String.Empty;
                }
                else
                {
                    // A reply that arrives while the tool is deactivating is dropped without
                    // touching the ticket.
                    if (IsDeactivating) { return; }
                    String route = CurrentTrade.Route != null ? CurrentTrade.Route.Marketplace : String.Empty;
                    // The user's current entries are snapshotted first, because SeedTicket and
                    // ApplyDefaults overwrite them; UsePersistedData then puts them back. The
                    // route is reduced to its marketplace name, or empty when there is no route.
                    PersistedData persistedData = new PersistedData(CurrentTrade.TradeAction, CurrentTrade.OrderType, route, CurrentTrade.TIF, CurrentTrade.Condition, CurrentTrade.LimitStopPrice, CurrentTrade.StopPrice, CurrentTrade.Amount, CurrentTrade.DiscretionaryAmount, CurrentTrade.DisplayQuantity);
                    _currentTrade.CurrentMarketplaceData = response.Result.Response;
                    if (CurrentTrade.CurrentMarketplaceData != null)
                    {
                        SeedTicket();
                        ApplyDefaults();
                        UsePersistedData(persistedData);
                    }
                    // Raised even when the reply carries no marketplace data, so the preset
                    // buttons re-check their visibility either way.
                    RaisePropertyChanged("ShowPresetButtons");
                }
            }));
        }
        #endregion

	}
}
