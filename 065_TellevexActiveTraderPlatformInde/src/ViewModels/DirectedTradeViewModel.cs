using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
using System.Collections.ObjectModel;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System.ComponentModel;
using Telerik.Windows.Controls;
using Tellevex.Kali.CommonUI.PAL;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        #region Constants
        
        private const string ECN_SUFFIX = ".ECN";
        private const string AutoMarketplace = "AUTO";
        private const string NoOptionsErrorMessage = "No options returned";
        private const string DIRECTED_TRADE_OPTION = "DIRECTED TRADE OPTIONS";
		private const string DIRECTED_TRADE_STOCK = "DIRECTED TRADE STOCKS/ETFS";
        private const string BOOK_SORTBY_PRICE = "By Price";
        private const string BOOK_SORTBY_EXCHANGE = "By Exchange";
        private const string DirectedTradeViewText = "DirectedTradeView";
        private const string IsLinked = "IsLinked";
        #endregion

        #region Properties

        /// <summary>
        /// Trade object currently bound to the view.
        /// </summary>
        public Trade CurrentTrade
        {
            get
            {
                return _currentTrade;
            }
            set
            {
                _currentTrade = value;
            }
        }

        private Trade _currentTrade;

        /// <summary>    
        /// Command to handle selecting a bid depth of book item in the view.
        /// </summary>
        public ICommand SelectedBidDepthOfBookCommand
        {
            get
            {
                // A bid row is the price a buyer is paying, so clicking it presets a sell; the ask
                // command presets a buy. A new command is built on every get, so the view must not
                // compare command instances.
                return new RelayCommand<DepthOfBookItem>(p => this.OnDepthOfBookSelected(p, Trade.Actions.Sell));
            }
        }

        /// <summary>    
        /// Command to handle selecting a ask depth of book item in the view.
        /// </summary>
        public ICommand SelectedAskDepthOfBookCommand
        {
            get
            {
                // Clicking an ask row presets a buy, the mirror of the bid command above.
                return new RelayCommand<DepthOfBookItem>(p => this.OnDepthOfBookSelected(p, Trade.Actions.Buy));
            }
        }
         
        private bool _isActivDown;

        public bool IsActivDown
        {
            get
            {
                return _isActivDown;
            }
            set
            {
                // Raised only on a real change, so repeated status updates do not redraw the view.
                if (this._isActivDown != value)
                {
                    _isActivDown = value;
                    RaisePropertyChanged("IsActivDown");
                }
            }
        }

        #region Services
        /// <summary>
        /// Service used to retrieve trade data.
        /// </summary>
        public ITradeService TradeService { get; set; }

        [System.ComponentModel.Composition.Import]
        public Lazy<IHardToBorrowService> HardToBorrowService { get; set; }

        /// <summary>
        /// Service that is used to retrieve and save preferences.
        /// </summary>
        public IPreferenceService PreferenceService { get; set; }

        public Tellevex.Kali.Common.Abstractions.IConfiguration Configuration { get; set; }

        private IAccountService _accountService;

        private IBalancesService _balanceService;

        private Tellevex.Kali.Common.Abstractions.ILog _logger;
        #endregion

        [Import]
        public Lazy<ITradingProfileService> TradingProfileService { get; set; }

        #endregion Properties

        #region Public Commands
        public ICommand SetBookClickActionCommand
        {
            get
            {
                // The command is built once and cached. A null or unknown option changes nothing.
                // Stock choices only write StockBookClickAction and option choices only write
                // OptionBookClickAction, so one kind never overwrites the other.
                return _setBookClickActionCommand ?? (_setBookClickActionCommand = new RelayCommand<string>((option) =>
                {
                    if (option != null)
                    {
                        switch (option)
                        {
                            case "SellBuy":
                                _dtTradePreferences.StockBookClickAction = Trade.BookActions.SellOrBuy.ToString();
                                break;
                            case "SellShortBuytoCover":
                                _dtTradePreferences.StockBookClickAction = Trade.BookActions.SellShortOrBuyToCover.ToString();
                                break;
                            case "SelltoCloseBuytoOpen":
                                _dtTradePreferences.OptionBookClickAction = Trade.BookActions.SelltoCloseBuytoOpen.ToString();
                                break;
                            case "SelltoOpenBuytoOpen":
                                _dtTradePreferences.OptionBookClickAction = Trade.BookActions.SelltoOpenBuytoOpen.ToString();
                                break;
                            case "SelltoOpenBuytoClose":
                                _dtTradePreferences.OptionBookClickAction = Trade.BookActions.SelltoOpenBuytoClose.ToString();
                                break;
                            default:
                                break;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Command to clear the trade data and reset to default values.
        /// </summary>
        public System.Windows.Input.ICommand ClearTicket { get; private set; }

        /// <summary>
        /// Command to open verification window.
        /// </summary>
        public System.Windows.Input.ICommand VerifyConfirmTrade { get; private set; }

        /// <summary>
        /// Command to cancel verification window.
        /// </summary>
        public System.Windows.Input.ICommand EditTicket { get; private set; }

        /// <summary>
        /// New Trade clears the Order #.
        /// </summary>
        public System.Windows.Input.ICommand NewTrade { get; private set; }

        private ICommand _closeCommand;

        /// <summary>
        /// Command to close the view window.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // The parameter goes through Convert.ToBoolean, so null gives false and a string
                // must read "True" or "False", or the call throws.
                return _closeCommand ?? (_closeCommand = new RelayCommand<object>((obj) => { DialogResult = Convert.ToBoolean(obj); }));
            }
        }

        private ICommand _openProspectusCommand;

        /// <summary>
        /// Command to open the prospectus link for the current quote.
        /// </summary>
        public ICommand OpenProspectusCommand
        {
            get
            {
                return _openProspectusCommand ?? (_openProspectusCommand = new RelayCommand<object>(OpenProspectusLink));
            }
        }

        /// <summary>
        /// Command to handle the user selecting a preset.
        /// </summary> 
        public ICommand PresetSelectedCommand
        {
            get
            {
                return new RelayCommand<PresetType>(OnPresetSelected);
            }
        }

        private bool _dialogResult;

        /// <summary>
        /// Boolean ot determine of the user hit submit or cancel and close the dialog.
        /// </summary>
        public bool DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        private bool _failedValidation;

        /// <summary>
        /// Boolean to determine if validation has errors.
        /// </summary>
        public bool FailedValidation
        {
            get
            {
                return _failedValidation;
            }
            set
            {
                _failedValidation = value;
                RaisePropertyChanged("FailedValidation");
            }
        }

        private string _symbol;
        private ICommand _routeListOpened;
        private ICommand _actionListOpened;
        private ICommand _orderTypeListOpened;
        private ICommand _tifListOpened;
        private System.Windows.Input.ICommand _setBookClickActionCommand;
        private ICommand _goCommand;
        private ICommand _openHelpCommand;
        private ICommand _hardToBorrowCommand;

        /// <summary>
        /// Gets or sets the symbol that is bound to the view.
        /// </summary>
        public string Symbol
        {
            get
            {
                return _symbol;
            }

            set
            {
                if (_symbol != value)
                {
                    CurrentContractType = OptionTypes.None;
                    ClearError("Symbol");
                    _symbol = value;
                    if (!string.IsNullOrWhiteSpace(_symbol))
                    {
                        // Symbols are kept in upper case, so "msft" and "MSFT" are the same value;
                        // an equal value set again raises nothing.
                        _symbol = _symbol.ToUpper();
                        // The global symbol gets the upper-cased text before the exchange-specific
                        // form is stripped, so linked tools see the symbol as typed.
                        if (base.ToolLayoutProperties.IsLinked)
                        {
                            base.GlobalContext.Symbol = _symbol;
                        }

                        // The underlying is worked out first so that the option check, the
                        // currency check and the international check all look at the reduced
                        // symbol rather than the raw entry.
                        string symbol = GetUnderlyingIfExchangeSpecific(_symbol);

                        if (IsOption(symbol))
                        {
                            // Kept apart from _symbol so the option symbol the customer typed is
                            // still there after _symbol is swapped for the underlying.
                            _customerEnteredOptionSymbol = symbol;
                        }

                        if (!_symbol.Equals(symbol))
                        {
                            _symbol = symbol;
                        }

                        // These checks only set an error and leave the symbol set, so bindings
                        // still see the new value. The error is cleared at the top of the setter,
                        // so a later valid symbol removes it.
                        if (IsCurrency(_symbol))
                        {
                            SetError("Symbol", CurrenciesNotSupported);
                        }
                        else if (IsInternationalSymbol(_symbol))
                        {
                            SetError("Symbol", InternationalsNotSupported);
                        }
                    }
                    else
                    {
                        this.ClearTradeTicket();
                    }

                    // This runs after the empty-symbol branch, so an option ticket loses its
                    // option fields on any symbol change, including clearing the symbol. Contract
                    // type is reset at the top of the setter for the same reason.
                    if (CurrentTrade.IsDirectedOption == true)
                    {
                        this.ClearDirectedTradeOptions();
                    }

                    DisplaySymbol = _symbol;
                    RaisePropertyChanged(_symbolPropertyEventArgsArray);
                }
            }
        }

        /// <summary>
        /// Command to handle when the route list opens.
        /// </summary>
        public ICommand RouteListOpened
        {
            get
            {
                return _routeListOpened;
            }
        }

        /// <summary>
        /// Command to handle when the action list opens.
        /// </summary>
        public ICommand ActionListOpened
        {
            get
            {
                return _actionListOpened;
            }
        }

        /// <summary>
        /// Command to handle when the order type list opens.
        /// </summary>
        public ICommand OrderTypeListOpened
        {
            get
            {
                return _orderTypeListOpened;
            }
        }

        /// <summary>
        /// Command to handle when the time in force list opens.
        /// </summary>
        public ICommand TifListOpened
        {
            get
            {
                return _tifListOpened;
            }
        }

        /// <summary>
        /// Loading commands for column layout settings for the bid order book container.
        /// </summary>
        public ILoadDTBidColumnsCommand LoadBidColumns { get; private set; }

        /// <summary>
        /// Loading commands for column layout settings for the Ask order book container.
        /// </summary>
        public ILoadDTAskColumnsCommand LoadAskColumns { get; private set; }

        /// <summary>
        /// Loading commands for column layout settings for the time and sales container.
        /// </summary>
        public ILoadDTTimeInSalesColumnsCommand LoadTimeInSalesColumns { get; private set; }

        /// <summary>
        /// Command to save the column layout setting for the bid order book container.
        /// </summary>
        public ICommand SaveBidColumns { get; private set; }

        /// <summary>
        /// Command to save the column layout setting for the ask order book container.
        /// </summary>
        public ICommand SaveAskColumns { get; private set; }

        /// <summary>
        /// Command to save the column layout setting for the time and sales container.
        /// </summary>
        public ICommand SaveTimeInSalesColumns { get; private set; }

        /// <summary>
        /// Command to trigger a go on the quote containers.
        /// </summary>
        public ICommand GoCommand
        {
            get
            {
                return _goCommand ?? (_goCommand = new RelayCommand<string>((symbol) =>
                {
                    Symbol = symbol;
                }));
            }
        }

        /// <summary>
        /// Command to open the help window.
        /// </summary>
        public ICommand OpenHelpCommand
        {
            get
            {
                return _openHelpCommand ?? (_openHelpCommand = new RelayCommand<string>((o) =>
                {
                    // The help page follows the ticket's kind; anything that is not a directed
                    // option opens the stock help.
                    if (CurrentTrade.IsDirectedOption == true)
                    {
                        ContextViewModel.LaunchBrowserCommand.Execute("HelpDirectedTradeOptions");
                    }
                    else
                    {
                        ContextViewModel.LaunchBrowserCommand.Execute("HelpDirectedTrade");
                    }
                }));
            }
        }

        public ICommand HardToBorrowCommand
        {
            get
            {
                // Built once on first read and reused. The argument is ignored.
                if (this._hardToBorrowCommand == null)
                {
                    this._hardToBorrowCommand = new RelayCommand<object>(args =>
                    {
                        this.RequestForHTB();
                    });
                }

                return this._hardToBorrowCommand;
            }
        }
        #endregion Public Commands

        #region Account Focused Properties and methods

        #region Fields

        /// <summary>
        /// Account that is currently selected in the view.
        /// </summary>
        private Account _selectedAccount;
        private AccountBalances _balances;

        private ICollectionView _allAccounts;
        private int _accountCount;
        private bool _showHTBInfoInReplace;

        #endregion Fields
        /// <summary>
        /// Gets all accounts from the account service.
        /// </summary>
        public List<Account> Accounts
        {
            get
            {
                // Returns null, not an empty list, before the account view is set.
                if (this._allAccounts == null)
                {
                    return null;
                }

                // Option tickets only list accounts whose indicators mark them as option-agreed.
                // The list is rebuilt from the view on every get, so the caller gets a new list
                // each time.
                if (this.CurrentTrade.IsDirectedOption == true)
                {
                    return this._allAccounts.Cast<Account>().Where(ac => ac.Indicators.IsOptionAgree).ToList();
                }

                return this._allAccounts.Cast<Account>().ToList();
            }
        }

        /// <summary>
        /// Account number bound to the textbox.
        /// </summary>
        public Account SelectedAccount
        {
            get
            {
                return _selectedAccount;
            }
            set
            {
                // The same account set again does nothing, so market data and balances are not
                // requested twice.
                if (_selectedAccount != value)
                {
                    _selectedAccount = value;
                    // The tool, the quote context and the underlying context all get the same
                    // number; a null account writes an empty string to each instead of leaving the
                    // old number.
                    this.ToolLayoutProperties.ToolContext.AccountNumber = (_selectedAccount != null) ? _selectedAccount.Number : string.Empty;
                    this.ContextViewModel.BaseContext.AccountNumber = (_selectedAccount != null) ? _selectedAccount.Number : string.Empty;
                    ContextViewModelUnderlying.BaseContext.AccountNumber = (_selectedAccount != null) ? _selectedAccount.Number : string.Empty;

                    // Only equity tickets re-request market data here, because the account changes
                    // what is returned for stocks.
                    if (CurrentTrade.IsDirectedEquity)
                    {
                        this.RequestMarketData(); // Account effects market data requests and values. 
                    }

                    // get the balances for the selected account
                    if (_selectedAccount != null)
                    {
                        this.LoadBalancesForAccount(_selectedAccount);
                        this.UpdateTradingProfileData(_selectedAccount.Number);
                    }

                    // These run after _selectedAccount is set, so margin availability and the
                    // shares label use the new account, including when it is null.
                    this.CurrentTrade.IsSecurityAvailableAsMarginPosition = this.IsSecurityAvailableAsMarginInPositions();

                    this.CurrentTrade.AccountData = this._selectedAccount;
                    this.SetSharesLabel();

                    RaisePropertyChanged("SelectedAccount");
                }
            }
        }

        /// <summary>
        /// Balance 
        /// </summary>
        public AccountBalances Balances
        {
            get
            {
                return this._balances;
            }
            set
            {
                this._balances = value;
                this.RaisePropertyChanged("Balances");
            }
        }

        #endregion Names

        #region Time and Sales Related properties

        /// <summary>
        /// Always true, so the time and sales panel is never hidden by this property.
        /// </summary>
        public bool IsTimeAndSalesVisible
        {
            get
            {
                // If logic determines its needed then do it else return true always
                return true;
            }
        }
        /// <summary>
        /// Collection of Time and Sales data to be linked to time and sales view
        /// </summary>
        public ObservableTimeAndSalesData TimeAndSaleDataList
        {
            get;
            set;
        }
        #endregion

        #region Depth of Book Related Properties

        private DepthOfBook _depthOfBook;

        /// <summary>
        /// Gets or sets the Depth of Book info 
        /// </summary>
        public DepthOfBook DepthOfBookData
        {
            get
            {
                return _depthOfBook;
            }
            set
            {
                if (_depthOfBook != value)
                {
                    _depthOfBook = value;
                    RaisePropertyChanged("DepthOfBookData");
                }
            }
        }

        #endregion
        #region Preferences

        /// <summary>
        /// Gets or sets the directed trade Preferences.
        /// </summary>
        public IDirectedTradePreferences DTPreferences
        {
            get { return _dtTradePreferences; }
        }

        #endregion Preferences

        #region Market Closed

        /// <summary>
        /// Gets or sets if the market is closed.
        /// </summary>
        public bool IsMarketClosed
        {
            get
            {
                // Read on every get and never raised, so bindings only see a change when some
                // other property change makes them read it again.
                return _marketTimeHelper.CurrentMarketTime == MarketTimes.MarketClosed;
            }
        }

        #endregion

        #region Reserve/Shares related properties

        private string _reserveFieldText;
        private string _sharesLabel;
        private bool _isShareLabelToolTipVisble;
        private bool _isStrikePriceSetFromContext;
        private string _warningMessage;

        /// <summary>
        /// Gets or sets if Account has reserve.  Based on account number.
        /// </summary>
        public string ReserveFieldText
        {
            get
            {
                // Always prefixed, so an unset reserve shows as "Rsv. " and never as an empty
                // string.
                return string.Format("Rsv. {0}", this._reserveFieldText);
            }
            set
            {
                this._reserveFieldText = value;
                RaisePropertyChanged("ReserveFieldText");
            }
        }

        #endregion
        /// <summary>
        /// Gets or sets Warning message returned from the client trade service.
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return this._warningMessage;
            }
            set
            {
                // Tags are stripped before storage, so the server's HTML is never shown.
                // IsWarningPresent is raised too, because it is computed from this value.
                _warningMessage = HTMLParser.RemoveTags(value);
                RaisePropertyChanged("WarningMessage");
                RaisePropertyChanged("IsWarningPresent");
            }
        }

        /// <summary>
        /// Indicates whether a warning message was returned from the server
        /// </summary>
        public bool IsWarningPresent
        {
            get
            {
                // A warning is shown at the verify step unless the trade is SOP. At the confirm
                // step it is shown only for SOP or SOC. In any other state the warning text is
                // kept but hidden.
                return !string.IsNullOrEmpty(this.WarningMessage) &&
                    (
                    (Trade.TradeOperationType.Verify).Equals(this.CurrentTrade.TradeState) && !this.CurrentTrade.IsSOP
                    || (Trade.TradeOperationType.Confirm).Equals(this.CurrentTrade.TradeState) && (this.CurrentTrade.IsSOP || this.CurrentTrade.IsSOC)
                    );
            }
        }

        /// <summary>
        /// Gets or sets the shares label.
        /// We create a private _sharesLabel to bind  with so we can take reserve and drawdown reserve messages into account when calculating the value
        /// </summary>
        public string SharesLabel
        {
            get
            {
                return this._sharesLabel;
            }
            set
            {
                this._sharesLabel = value;
                RaisePropertyChanged("SharesLabel");
            }
        }  

        /// <summary>
        /// Gets or sets the shares label tooltip text.
        /// </summary>
        public string SharesLabelTooltip
        {
            get
            {
                return "Please contact a Zentrix Representative at 800-555-0100 for more information on share availability.";
            }
        }

        /// <summary>
        /// gets or sets the shares label visibility
        /// </summary>
        public bool IsShareLabelToolTipVisble
        {
            get
            {
                return this._isShareLabelToolTipVisble;
            }
            set
            {
                this._isShareLabelToolTipVisble = value;
                RaisePropertyChanged("IsShareLabelToolTipVisble");
            }
        }

        /// <summary>
        /// Gets or sets the title displayed at the top of the trade ticket.
        /// </summary>
        public string TradeToolTitle
        {
            get
            {
                return _tradeToolTitle;
            }
            set
            {
                if (_tradeToolTitle != value)
                {
                    _tradeToolTitle = value;
                    RaisePropertyChanged("TradeToolTitle");
                }
            }
        }

        /// <summary>
        /// Gets or sets the text displayed text for the Preview or Place button which ever is visible. 
        /// </summary>
        public string PreviewPlaceButtonText
        {
            get
            {
                return _previewButtonText;
            }
            set
            {
                if (_previewButtonText != value)
                {
                    _previewButtonText = value;
                    RaisePropertyChanged("PreviewPlaceButtonText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the text displayed text for the Place button 
        /// </summary>
        public string PlaceButtonText
        {
            get
            {
                return _placeButtonText;
            }
            set
            {
                if (_placeButtonText != value)
                {
                    _placeButtonText = value;
                    RaisePropertyChanged("PlaceButtonText");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the Preset button panel should be disabled.
        /// </summary>
        public bool ShowPresetButtons
        {
            get
            {
                // Presets need a symbol, marketplace data and a valid quote of the ticket's own
                // kind: the stock quote for equity, the option quote for options. This is
                // computed, so it updates only when some other property change makes bindings read
                // it again.
                return !string.IsNullOrEmpty(this.DisplaySymbol) &&
                       this.CurrentTrade != null &&
                       this.CurrentTrade.CurrentMarketplaceData != null &&
                       ((this.CurrentTrade.IsDirectedEquity && this.Quote != null && this.Quote.IsValidQuote) || (this.CurrentTrade.IsDirectedOption && OptionQuote != null && OptionQuote.IsValidQuote));
            }
        }

        public List<string> DTSecurityTypes
        {
            get
            {
                // Built on first read. The order fixes the order of the security type list, with
                // stocks first.
                if (_dtSecurityTypes == null)
                {
                    _dtSecurityTypes = new List<string>()
                    { 
                        DIRECTED_TRADE_STOCK,
                         DIRECTED_TRADE_OPTION
                    };
                }
                return _dtSecurityTypes;
            }
        }
        private List<string> _dtSecurityTypes;
        private string _dtSelectedSecurityType;

        private bool _canCustomerTradeOption;

        #region DepthOfBook sorting

        private List<DepthOfBookItem> _askTopOfBook = new List<DepthOfBookItem>();
        private List<DepthOfBookItem> _bidTopOfBook = new List<DepthOfBookItem>();

        private ICommand _sortBookCommand;

        #endregion DepthOfBook sorting

        #region Member variables

        private MarketplaceDataRequest _marketDataRequest;
        private bool _isSeedingComplete;
        private bool _isOptionSymbolSeeded;
        private IDisposable _connectionStateSubscription;

        private ITradePreferences _tradePreferences;
        private IDirectedTradePreferences _dtTradePreferences;
        private IGlobalPreferences _globalPreferences;
        private MarketTimeHelper _marketTimeHelper;

        #endregion

        #region Option Properties

        private List<string> _optionSubTypeList;

        private string _strike;
        private string _subType;         
        private DateTime? _expirationDate;
        private string _customerEnteredOptionSymbol;

        private OptionLeg _optionLeg;

        private QuoteItem _optionQuoteItem;

        private Quote _optionQuote;

        private OptionTypes _currentContractType;

        #endregion Option Properties

        #region Market Place List
        private List<MarketplaceData> _marketPlaceList;
        #endregion
    }
}
