namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using Tellevex.ActiveTrader.ATP.Commons.Utilities;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.Common.Util;
    using Tellevex.Kali.CommonUI.PAL;
    using Tellevex.Kali.CommonUI.Services;
    using Telerik.Windows.Controls;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Primitives;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// NonShared gives every importer its own instance, so each menu host keeps its own context
    /// list and selection state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IContextViewModel))]
    public class ContextViewModel : ObservableObject, IContextViewModel, INotifyPropertyChanged
    {
        #region Members
        /// <summary>
        /// These tab ids are the values LaunchOptionAnalytics stores in BaseContext.TabIndex.
        /// OpenToolEx switches on the same constants to pick the usage-event view name, so both
        /// places must change together.
        /// </summary>
        private const int OptionStatTabId = 0;
        private const int BiggestTradeSTabId = 1;
        private const int ProbabilityTabId = 2;
        private const int ProfitLossTabId = 3;

        /// <summary>
        /// get all account information
        /// </summary>
        private ReadOnlyObservableCollection<Account> _accounts;

        /// <summary>
        /// get positions for all accounts
        /// </summary>
        private IDictionary<string, ReadOnlyObservableCollection<Position>> _positions;

        /// <summary>
        /// account service
        /// </summary>
        private IAccountService _accountService;

        /// <summary>
        /// position service
        /// </summary>
        private IPositionsService _positionService;

        /// <summary>
        /// Custom Watch List service
        /// </summary>
        private IWatchListService _watchListService;

        /// <summary>
        /// user configuration
        /// </summary>
        private UserConfigurationModel _userConfig;

        /// <summary>
        /// command which open a view
        /// </summary>
        private ICommand _openTool;

        /// <summary>
        /// command which open's default trade tool
        /// </summary>
        private ICommand _openDefaultTradeTool;
        /// <summary>
        /// command which opens a view without context
        /// </summary>
        private ICommand _openToolWithoutContext;
        /// <summary>
        /// command which opens or reuse a view without context
        /// </summary>
        private ICommand _openOrReuseToolWithoutContext;
        /// <summary>
        /// command which open's default trade tool without context
        /// </summary>
        private ICommand _openDefaultTradeToolWithoutContext;
        /// <summary>
        /// command which opens or reuses default trade tool without context
        /// </summary>
        private ICommand _openOrReuseDefaultTradeToolWithoutContext;

        /// <summary>
        /// command which open's option settings
        /// </summary>
        private ICommand _openSettings;

        /// <summary>
        /// command which launches int'l trade ticket
        /// </summary>
        private ICommand _launchInternationlTradeTicket;

        /// <summary>
        /// command which launch research links from context menu
        /// </summary>
        private ICommand _launchResearchLink;

        /// <summary>
        /// command which launch research links from action menu
        /// </summary>
        private ICommand _launchResearchLinkFromActionMenu;

        /// <summary>
        /// OnlineOptionAgreement Command
        /// </summary>
        private ICommand _onlineOptionAgreementCommand;

        /// <summary>
        /// command that's calls the LaunchBrowser command in order to open a new browser window
        /// </summary>
        ICommand _launchBrowserCommand;

        /// <summary>
        /// launch by calling with a contextobject as a param
        /// </summary>
        ICommand _launchBrowserCommandWithContext;

        /// <summary>
        /// launch the Option Analytic by calling with a contextobject as a param
        /// </summary>
        ICommand _launchOptionAnalyticsCommand;

        ICommand _launchOptionAnalyticsFromActionMenuCommand;

        /// <summary>
        /// the list of chart actions to be displayed
        /// </summary>
        ChartMenuItems _chartMenu;

        /// <summary>
        /// host accounts and positions flags
        /// </summary>
        private bool _gotAccounts;

        /// <summary>
        /// host accounts and positions flags
        /// </summary>
        private bool _gotPositions;

        /// <summary>
        /// flag to determine if the Account holder has signed option agreement
        /// </summary>
        private bool _isOptionAgreementSigned;

        /// <summary>
        /// flag to determine if the filter should be applied for context menus
        /// </summary>
        private bool _filterForContextMenu;

        /// <summary>
        /// flag to determine the option level of the selected account
        /// </summary>
        private string _optionLevel;

        private bool _spreadEnabled;

        /// <summary>
        /// spread flag read from the accounts that raised the highest option level
        /// </summary>
        private bool _highestSpreadEnabled;

        /// <summary>
        /// Default item used in MultiContext collection
        /// </summary>
        private Context _defaultItem;

        /// <summary>
        /// Collection that contains symbols view datacontext
        /// </summary>
        private List<Context> _contextList;

        /// <summary>
        /// available Research links
        /// </summary>
        private CollectionViewSource _availableResearchLinks;

        /// <summary>
        /// represents custom watch list by there names only
        /// </summary>
        List<string> _customWatchList;

        /// <summary>
        /// custom watch lists returned by the watch list service
        /// </summary>
        private ReadOnlyObservableCollection<WatchList> _readOnlyCustomWatchList;

        #endregion // Members

        #region Imports

        /// <summary>
        /// available control properties for all element controls (rows, columns and individual rows)
        /// </summary>
        [ImportMany(typeof(IControlProperties), RequiredCreationPolicy = CreationPolicy.Shared, AllowRecomposition = true)]
        public IEnumerable<Lazy<IControlProperties>> ControlProperties { get; set; }

        /// <summary>
        /// layout service for shells interaction
        /// </summary>
        [Import]
        public Lazy<ILayoutService> LayoutService { get; set; }

        /// <summary>
        /// view locator for lookup of views and view model creation
        /// </summary>
        [Import]
        public Lazy<IViewLocator> ViewLocator { get; set; }

        /// <summary>
        /// trader preferences
        /// </summary>
        [Import]
        public Lazy<ITradePreferences> TradePreference { get; set; }

        /// <summary>
        /// Trader Preferences
        /// </summary>
        [Import]
        public IGlobalPreferences GlobalPreferences { get; set; }

        /// <summary>
        /// Gets or sets the Session Model data
        /// </summary>
        [Import]
        public SessionModel SessionModelData { get; set; }

        /// <summary>
        /// launch the browser with the given endpoint
        /// </summary>
        [Import(typeof(IOpenBrowserCommand))]
        public ICommand LaunchBrowser { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ContextViewModel class.
        /// </summary>
        /// 
        /// <param name="accountService">
        /// services that provide account service Constituents
        /// </param>
        /// 
        /// <param name="positionService">
        /// services that provide position data for the context menu
        /// </param>
        /// 
        /// <param name="userConfig">
        /// User config Model
        /// </param>
        /// 
        /// <param name="watchListService">
        /// Ticket service that provides Custom Watch list for context and action menu
        /// </param>
        [ImportingConstructor]
        public ContextViewModel(IAccountService accountService, IPositionsService positionService, UserConfigurationModel userConfig, IWatchListService watchListService)
        {
            // The default context goes into the list before anything else. ClearContext later
            // re-adds this same object, so BaseContext is always the first entry and
            // IsMultipleContext means "more than this one".
            _contextList = new List<Context>();
            _defaultItem = new Context();
            // Starting at SecurityType.None disables every type-gated menu entry until a real
            // security type is assigned.
            _defaultItem["SecurityType"] = SecurityType.None;
            // Only the default context is watched. Changes to contexts added later through
            // AddContext do not refresh the menu flags.
            _defaultItem.PropertyChanged += OnContextPropertyChanged;
            AddContext(_defaultItem);

            // set services
            _accountService = accountService;
            _positionService = positionService;
            _watchListService = watchListService;
            _userConfig = userConfig;

            // Get accounts and positions
            GetAccounts();
            // Accounts and positions are requested separately. HasAccounts and HasPositions report
            // each arrival on its own, and a flag stays false if its response comes back with
            // status None.
            GetPositions();

            //Get Watch Lists
            GetWatchLists();

            // Register to watchlist changed event
            watchListService.WatchListsChangedEvent += new EventHandler(OnWatchListsChanged);

            // set event handlers for account property changes
            _userConfig.PropertyChanged += OnUserConfigPropertyChanged;

            //Available Strategies
            AvailableStrategies = new CollectionViewSource();
            // The strategy list is static and shared by all instances. Only the per-instance view
            // and its filter differ.
            AvailableStrategies.Source = AllOptionStrategiesList;
            // The filter reads _optionLevel, _spreadEnabled and _filterForContextMenu. Those
            // fields must be set before View.Refresh, which is what
            // GetStrategiesBasedOnOptionLevel does.
            AvailableStrategies.Filter += new FilterEventHandler(AvailableOptionStrategiesFilter);

            //Available ResearchLinks
            _availableResearchLinks = new CollectionViewSource();
            // The view is built over the display names, not the endpoints.
            // AvailableResearchLinksFilter and LaunchResearchLink both key on these display
            // strings.
            _availableResearchLinks.Source = _researchLinkDictionary.Keys.ToList();
            _availableResearchLinks.Filter += new FilterEventHandler(AvailableResearchLinksFilter);

            //Instantiate the chart menu
            ChartMenu = new ChartMenuItems();
            // Choosing a chart in this menu ends in OnChartMenuSelectChart, which records the
            // chosen view and opens ChartView.
            ChartMenu.SelectChart += new EventHandler<ChartMenuEventArgs>(OnChartMenuSelectChart);
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Gets the list of accounts.
        /// </summary>
        public ReadOnlyObservableCollection<Account> Accounts
        {
            get { return _accounts; }
            private set
            {
                // set value
                _accounts = value;


                //set flag
                _gotAccounts = true;

                if (_accounts != null)
                {
                    // The agreement flag is true when any one account has agreed. OpenToolEx uses
                    // it to gate the multi-leg option ticket for all accounts.
                    _isOptionAgreementSigned = Accounts.Any(acc => acc.Indicators.IsOptionAgree);

                    //get the highest option level account from the account list
                    foreach (Account account in _accounts)
                    {
                        // Levels are compared as strings, so a later letter means a higher level,
                        // and "N" never counts. For example, accounts at "A", "N" and "C" leave
                        // "C". The field starts empty, and any non-empty level compares greater
                        // than that.
                        if (!account.OptionLevel.Equals("N") && string.Compare(_highestOptionLevel, account.OptionLevel) < 0)
                        {
                            _highestOptionLevel = account.OptionLevel;
                            // The spread flag is read only from accounts that raised the highest
                            // level. Once one of them reports true, it stays true for the rest of
                            // the loop.
                            if (!_highestSpreadEnabled)
                            {
                                // A spread-enabled account at a lower level than a later account
                                // can still leave this flag true.
                                _highestSpreadEnabled = account.OptionsSpreadEnabled;
                            }
                        }
                    }

                    // rise property changed events of the OPTION related property based on the option level 
                    RaisePropertyChanged(OptionPropertiesRaiseEventArgs);
                }

                // Raised even when the value is null, so bindings see that an account response
                // arrived.
                base.RaisePropertyChanged("Accounts");
            }
        }

        /// <summary>
        /// Gets or sets the list of Positions.
        /// </summary>
        public IDictionary<string, ReadOnlyObservableCollection<Position>> Positions
        {
            get { return _positions; }
            set
            {
                _positions = value;

                // The flag means a response was stored, not that any positions exist. An empty
                // dictionary still sets it.
                _gotPositions = true;

                // Only Positions is raised here. GetPositions raises IsFindPosInAccountValid
                // separately after this setter.
                base.RaisePropertyChanged("Positions"); 
            }
        }

        /// <summary>
        /// Gets a flag to indicate that the view can be floated
        /// </summary>
        public bool CanFloat
        {
            // A null SessionModelData gives false, not an exception.
            get { return this.SessionModelData != null && this.SessionModelData.ProductId == ProductId.WebBased; }
        }

        /// <summary>
        /// Gets a flag indicating that the account property was set.
        /// </summary>
        public bool HasAccounts
        {
            get { return _gotAccounts; }
        }

        /// <summary>
        /// Gets a flag indicating that the positions property was set.
        /// </summary>
        public bool HasPositions
        {
            get { return _gotPositions; }
        }

        /// <summary>
        /// Gets Context object.
        /// </summary>
        public Context BaseContext
        {
            get { return _defaultItem; }
        }

        /// <summary>
        /// Gets or sets the chart menu items
        /// </summary>
        public ChartMenuItems ChartMenu
        {
            get { return _chartMenu; }
            set
            {
                _chartMenu = value;
                base.RaisePropertyChanged("ChartMenu");
            }
        }

        /// <summary>
        /// Add a new Context in the collection. 
        /// </summary>
        /// <param name="context">Context to be added to the collection</param>
        public void AddContext(Context context)
        {
            // check if new symbol is added to the list
            if (!_contextList.Contains(context))
            {
                // add context to the list
                _contextList.Add(context);

                // notify control of context list change
                RaisePropertyChanged(ContextListChangedEventArgs);
            }
        }

        /// <summary>
        /// Clears all values from all Contexts, and removes all Contexts except
        /// for the default context.
        /// </summary>
        public void ClearContext()
        {
            // Clearing the list, emptying the shared default context and re-adding it keeps the
            // same Context instance. Its PropertyChanged subscription therefore stays in place.
            _contextList.Clear();
            this.BaseContext.Clear();
            _contextList.Add(_defaultItem);

            // Set property changed
            RaisePropertyChanged(ContextListChangedEventArgs);
        }

        /// <summary>
        /// Multi-Context flag
        /// </summary>
        public bool IsMultipleContext
        {
            get
            {
                // One context is the normal single selection. Every "InContextMenu" flag turns
                // false once a second context is added.
                return _contextList.Count > 1;
            }
        }
        
        /// <summary>
        /// Return the positions grouped by symbol
        /// </summary>
        public IDictionary<string, List<Position>> PositionsCollectionBySymbol
        {
            get
            {
                // Returns null, not an empty dictionary, until both accounts and positions have
                // arrived.
                if (this.Positions != null && this.Accounts != null && this.BaseContext != null)
                {
                    // Keeps only the position-dictionary entries holding at least one position for
                    // the current symbol. Each kept value is narrowed to those matching positions,
                    // so dictionary keys without a match are omitted.
                    return (from p in this.Positions
                            where p.Value.FirstOrDefault(pos => pos.Symbol.Equals(this.BaseContext.Symbol)) != null
                            select p).ToDictionary(entry => entry.Key, entry => entry.Value.Where(pos => pos.Symbol.Equals(this.BaseContext.Symbol)).ToList());
                }

                return null;
            }
        }

        /// <summary>
        /// Determines if Margin account exists inthe current account list
        /// </summary>
        public bool IsMarginAccountAvailable
        {
            get
            {
                if (this.Accounts != null && this.Accounts.Count > 0)
                {
                    // When an account is selected, only that account's margin agreement counts.
                    // Otherwise any account with a margin agreement is enough.
                    if (!string.IsNullOrWhiteSpace(BaseContext.AccountNumber))
                    {
                        // If the selected number matches no account, the result is false, even
                        // when other accounts have margin.
                        return Accounts.FirstOrDefault(acc => (acc.Number.Equals(BaseContext.AccountNumber) && acc.Indicators.IsMarginAgree)) != null;
                    }

                    return Accounts.FirstOrDefault(acc => acc.Indicators.IsMarginAgree) != null;
                }

                return false;
            }
        }

        /// <summary>
        /// Flag for weather to enable FindInAccount feature
        /// Will be true only if data exists in positions for the symbol of a supported security type
        /// </summary>
        public bool IsFindPosInAccountValid
        {
            get
            {
                // Find-in-accounts is offered only for these types, including Unknown, and only
                // when some position carries exactly the context symbol.
                SecurityType contextSecType = GetFirstContextSecurityType();
                if (this.Positions != null && this.BaseContext != null && !string.IsNullOrEmpty(this.BaseContext.Symbol) &&
                    (contextSecType == SecurityType.Eqty || contextSecType == SecurityType.OptionLeg
                    || contextSecType == SecurityType.IntlEqty || contextSecType == SecurityType.Mutual
                    || contextSecType == SecurityType.MutualMoney || contextSecType == SecurityType.Unknown))
                {
                    // Symbol match is an exact, case-sensitive string comparison.
                    return this.Positions.Any(entry => entry.Value.Any(pos => pos.Symbol.Equals(this.BaseContext.Symbol)));
                }
                
                return false;
            }
        }
        
        /// <summary>
        /// represents Option Strategies
        /// </summary>
        private static List<OptionStrategy> _optionStrategies = new List<OptionStrategy> { OptionStrategy.BuyToOpenSellToCloseCalendarSpread,
                                                              OptionStrategy.CallRatioSpread, OptionStrategy.BuyToOpenSellToClose,
                                                              OptionStrategy.SellToOpenBuyToCloseCalendarSpread, OptionStrategy.BuyToOpenSellToCloseLinkedVerticalSpread,
                                                              OptionStrategy.SellToOpenBuyToCloseLinkedVerticalSpread, OptionStrategy.PutRatioSpread,
                                                              OptionStrategy.Diagonal, OptionStrategy.VerticalSpread,
                                                              OptionStrategy.SellToOpenBuyToClose, OptionStrategy.IronCondor};

        /// <summary>
        /// represents All Option Strategies list
        /// </summary>
        public static List<OptionStrategy> AllOptionStrategiesList
        {
            get
            {
                // Returns the shared static list itself. Changing it changes the source of every
                // instance's AvailableStrategies view.
                return _optionStrategies;
            }
        }
        
        /// <summary>
        /// Dictionary of available research links
        /// </summary>
        private static Dictionary<string, string> _researchLinkDictionary = new Dictionary<string, string>
        {
            { "Snapshot", "Snapshot" },
            { "Summary", "MutualFundsSummary" },
            { "Performance & Risk", "PerformanceRisk" },
            { "Portfolio Composition", "PortfolioComposition" },
            { "Compare", "Compare" },
            { "Analyst Opinions", "AnalystOpinions" },
            { "Research Reports", "ResearchReports" },
            { "Key Statistics", "KeyStatistics" },
            { "Earnings & Dividends", "EarningsDividends" },
            { "Ownership & Insiders", "OwnershipInsiders" },
            { "Financial Statements", "FinancialStatements" },
            { "Distributions", "Distributions" },
            { "Ownership", "Ownership" },
            { "SEC Filings", "SECFilings" },
            { "Profit & Loss Calculator", "ProfitLossCalculator" },
            { "IV Index", "IVIndex" },
            { "Ideas & Screens", "IdeasScreens" },
            { "Education", "Education" },
            { "Ratings", "MutualFundsRatings" },
            { "Compositions", "MutualFundsCompositions" },
            { "Fees & Features", "MutualFundsFeesFeatures" }
        };

        /// <summary>
        /// Property paths for firing raised events
        /// </summary>
        private static PropertyChangedEventArgs OptionStrategiesAvailableChangedEventArgs = new PropertyChangedEventArgs("OptionStrategiesAvailable");
        private static PropertyChangedEventArgs IsTradeStrategyEnabledChangedEventArgs = new PropertyChangedEventArgs("IsTradeStrategyEnabled");
        private static PropertyChangedEventArgs IsBuyEnabledInActionMenuChangedEventArgs = new PropertyChangedEventArgs("IsBuyEnabledInActionMenu");
        private static PropertyChangedEventArgs IsSellEnabledInActionMenuChangedEventArgs = new PropertyChangedEventArgs("IsSellEnabledInActionMenu");
        private static PropertyChangedEventArgs IsBuyToCoverSellShortEnabledInActionMenuChangedEventArgs = new PropertyChangedEventArgs("IsBuyToCoverSellShortEnabledInActionMenu");
        private static PropertyChangedEventArgs IsOptionChainEnableChangedEventArgs = new PropertyChangedEventArgs("IsOptionChainEnable");
        private static PropertyChangedEventArgs IsFindPosInAccountValidChangedEventArgs = new PropertyChangedEventArgs("IsFindPosInAccountValid");
        private static PropertyChangedEventArgs IsMutualFundOrMoneyMarketOnlyChangedEventArgs = new PropertyChangedEventArgs("IsMutualFundOrMoneyMarketOnly");
        private static PropertyChangedEventArgs IsEquityOnlyChangedEventArgs = new PropertyChangedEventArgs("IsEquityOnly");
        private static PropertyChangedEventArgs IsMutualFundOnlyChangedEventArgs = new PropertyChangedEventArgs("IsMutualFundOnly");
        private static PropertyChangedEventArgs IsOptionOnlyChangedEventArgs = new PropertyChangedEventArgs("IsOptionOnly");
        private static PropertyChangedEventArgs IsNotIndexTypeChangedEventArgs = new PropertyChangedEventArgs("IsNotIndexType");
        private static PropertyChangedEventArgs IsDirectedTradeEnabledChangedEventArgs = new PropertyChangedEventArgs("IsDirectedTradeEnabled");
        private static PropertyChangedEventArgs IsOptionOrEquityOnlyChangedEventArgs = new PropertyChangedEventArgs("IsOptionOrEquityOnly");
        private static PropertyChangedEventArgs IsOptionOrEquityOrInternationalOnlyChangedEventArgs = new PropertyChangedEventArgs("IsOptionOrEquityOrInternationalOnly");
        private static PropertyChangedEventArgs IsInternationalChangedEventArgs = new PropertyChangedEventArgs("IsInternational");
        private static PropertyChangedEventArgs IsBuyEnabledChangedEventArgs = new PropertyChangedEventArgs("IsBuyEnabled");
        private static PropertyChangedEventArgs IsSellToOpenBuyToCloseEnabledChangedEventArgs = new PropertyChangedEventArgs("IsSellToOpenBuyToCloseEnabled");
        private static PropertyChangedEventArgs IsBuyToOpenSellToCloseEnabledChangedEventArgs = new PropertyChangedEventArgs("IsBuyToOpenSellToCloseEnabled");
        private static PropertyChangedEventArgs IsBuyToCoverSellShortEnabledInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsBuyToCoverSellShortEnabledInContextMenu");
        private static PropertyChangedEventArgs IsResearchAvailableInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsResearchAvailableInContextMenu");
        private static PropertyChangedEventArgs IsResearchAvailableInHistoryContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsResearchAvailableInHistoryContextMenu");
        private static PropertyChangedEventArgs IsChartingAvailableInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsChartingAvailableInContextMenu");
        private static PropertyChangedEventArgs IsResearchAvailableInActionMenuChangedEventArgs = new PropertyChangedEventArgs("IsResearchAvailableInActionMenu");
        private static PropertyChangedEventArgs AreToolsEnabledChangedEventArgs = new PropertyChangedEventArgs("AreToolsEnabled");
        private static PropertyChangedEventArgs PositionsCollectionBySymbolChangedEventArgs = new PropertyChangedEventArgs("PositionsCollectionBySymbol");
        private static PropertyChangedEventArgs IsMutualFundOrMoneyMarketOnlyInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsMutualFundOrMoneyMarketOnlyInContextMenu");
        private static PropertyChangedEventArgs IsInternationalInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsInternationalInContextMenu");
        private static PropertyChangedEventArgs IsBuyEnabledInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsBuyEnabledInContextMenu");
        private static PropertyChangedEventArgs IsTradeStrategyEnabledInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsTradeStrategyEnabledInContextMenu");
        private static PropertyChangedEventArgs IsSetPriceAlertEnabledInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsSetPriceAlertEnabledInContextMenu");
        private static PropertyChangedEventArgs IsSellToOpenBuyToCloseEnabledInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsSellToOpenBuyToCloseEnabledInContextMenu");
        private static PropertyChangedEventArgs IsBuyToOpenSellToCloseEnabledInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsBuyToOpenSellToCloseEnabledInContextMenu");
        private static PropertyChangedEventArgs IsMultipleContextChangedEventArgs = new PropertyChangedEventArgs("IsMultipleContext");
        private static PropertyChangedEventArgs ResearchLinksEventArgs = new PropertyChangedEventArgs("ResearchLinks");
        private static PropertyChangedEventArgs IsOptionAnalyticsAvailableInContextMenuChangedEventArgs = new PropertyChangedEventArgs("IsOptionAnalyticsAvailableInContextMenu");
        private static PropertyChangedEventArgs IsOptionAnalyticsAvailableChangedEventArgs = new PropertyChangedEventArgs("IsOptionAnalyticsAvailable");
        private static PropertyChangedEventArgs IsCustomWatchListAvailableEventArgs = new PropertyChangedEventArgs("IsWatchListAvailable");
        private static PropertyChangedEventArgs CustomWatchListEventArgs = new PropertyChangedEventArgs("CustomWatchList");
        private static readonly PropertyChangedEventArgs IsPostionWatchListsAvailabletEventArgs = new PropertyChangedEventArgs("IsPostionWatchListsAvailable");

        /// <summary>
        /// Determines if Buy to Cover / Sell Short actions will be enabled in action menu
        /// </summary>
        public bool IsBuyToCoverSellShortEnabledInActionMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                // None is included so the action menu enables these entries before any security is
                // selected, provided a margin agreement exists.
                return (secType == SecurityType.Eqty || secType == SecurityType.Etf || secType == SecurityType.None) && this.IsMarginAccountAvailable;
            }
        }

        /// <summary>
        /// Determines if Option Analytics action will be enabled
        /// </summary>
        public bool IsOptionAnalyticsAvailable
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                // None is not excluded here, unlike the context-menu variant, so the action menu
                // offers option analytics with no selection.
                return !(secType == SecurityType.IntlEqty || secType == SecurityType.Mutual || secType == SecurityType.MutualMoney
                    || secType == SecurityType.Bond || secType == SecurityType.Futures || secType == SecurityType.Unknown);
            }
        }

        /// <summary>
        /// Determines if Option Analytics action will be enabled in context menu
        /// </summary>
        public bool IsOptionAnalyticsAvailableInContextMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                // Same exclusions as IsOptionChainEnable, plus a false result for any
                // multi-selection.
                return (this.IsMultipleContext || (secType == SecurityType.IntlEqty || secType == SecurityType.Mutual || secType == SecurityType.MutualMoney
                    || secType == SecurityType.Bond || secType == SecurityType.Futures
                    || secType == SecurityType.None || secType == SecurityType.Unknown)) ? false : true;
            }
        }

        /// <summary>
        /// Determines if Option Chain action will be enabled
        /// </summary>
        public bool IsOptionChainEnable
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                return (secType == SecurityType.IntlEqty || secType == SecurityType.Mutual || secType == SecurityType.MutualMoney
                    || secType == SecurityType.Bond || secType == SecurityType.Futures
                    || secType == SecurityType.None || secType == SecurityType.Unknown) ? false : true;
            }
        }

        /// <summary>
        /// Determines if Money Market only exists in the current context
        /// </summary>
        public bool IsMutualFundOrMoneyMarketOnly
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                return secType == SecurityType.Mutual || secType == SecurityType.MutualMoney;
            }
        }
        
        /// <summary>
        /// Determines if Money Market option is available in context menu
        /// </summary>
        public bool IsMutualFundOrMoneyMarketOnlyInContextMenu
        {
            get
            {
                // Every "InContextMenu" wrapper follows this pattern: false for a multi-selection,
                // otherwise the single-context rule.
                return IsMultipleContext ? false : IsMutualFundOrMoneyMarketOnly;
            }
        }

        /// <summary>
        /// Determines if Directed trade is enabled
        /// </summary>
        public bool IsDirectedTradeEnabled
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();
                // Directed trade needs the user setting and an equity. OnUserConfigPropertyChanged
                // re-raises this when the setting changes.
                return this._userConfig.IsDTEnabled && secType == SecurityType.Eqty;
            }
        }

        /// <summary>
        /// Determines if buy action will be enabled in action menu
        /// </summary>
        public bool IsBuyEnabledInActionMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                // The action menu also enables Buy with no selection (None). IsBuyEnabled, used by
                // the context menu, does not.
                return (secType == SecurityType.Eqty || secType == SecurityType.Mutual || secType == SecurityType.MutualMoney || secType == SecurityType.None)  ? true : false;
            }
        }

        /// <summary>
        /// Determines if sell action will be enabled in action menu
        /// </summary>
        public bool IsSellEnabledInActionMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                return (secType == SecurityType.Eqty || secType == SecurityType.None) ? true : false; 
            }
        }

        /// <summary>
        /// Determines if Eqty exists in the current context
        /// </summary>
        public bool IsEquityOnly
        {
            get
            {
                return IsMultipleContext ? false : GetFirstContextSecurityType() == SecurityType.Eqty;
            }
        }
        
        /// <summary>
        /// Determines if Mutual fund action alert will be enabled
        /// </summary>
        public bool IsMutualFundOnly
        {
            get
            {
                return GetFirstContextSecurityType() == SecurityType.Mutual;
            }
        }

        /// <summary>
        /// Determines if Option or Eqty exists in the current context
        /// </summary>
        public bool IsOptionOrEquityOnly
        {
            get
            {
                var type = GetFirstContextSecurityType();

                return (type == SecurityType.OptionLeg || type == SecurityType.Eqty);
            }
        }

        /// <summary>
        /// Determines if Option, Eqty or Intl Eqty exists in the current context
        /// </summary>
        public bool IsOptionOrEquityOrInternationalOnly
        {
            get
            {
                var type = GetFirstContextSecurityType();

                return (type == SecurityType.OptionLeg || type == SecurityType.Eqty || type == SecurityType.IntlEqty);
            }
        }
        
        /// <summary>
        /// Determines if Option exists in the current context
        /// </summary>
        public bool IsOptionOnly
        {
            get
            {
                return IsMultipleContext ? false : GetFirstContextSecurityType() == SecurityType.OptionLeg;
            }
        }
        
        /// <summary>
        /// Determines if Index action alert will be enabled
        /// </summary>
        public bool IsNotIndexType
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                return !(secType == SecurityType.Index);
            }
        }

        /// <summary>
        /// Determines if Intl Eqty exists in the current context
        /// </summary>
        public bool IsInternational
        {
            get
            {
                return GetFirstContextSecurityType() == SecurityType.IntlEqty;
            }
        }

        /// <summary>
        /// Determines if Intl Eqty exists in the current context menu
        /// </summary>
        public bool IsInternationalInContextMenu
        {
            get
            {
                return IsMultipleContext ? false : IsInternational;
            }
        }
        
        /// <summary>
        /// Determines if buy action will be enabled in context menu
        /// </summary>
        public bool IsBuyEnabled
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();
                return (secType == SecurityType.Eqty || secType == SecurityType.Mutual || secType == SecurityType.MutualMoney) ? true : false;
            }
        }

        public bool IsBuyEnabledInContextMenu
        {
            get
            {
                return this.IsMultipleContext ? false : this.IsBuyEnabled;
            }
        }

        /// <summary>
        /// Determines if Buy to Cover / Sell Short actions will be enabled in context menu
        /// </summary>
        public bool IsBuyToCoverSellShortEnabledInContextMenu
        {
            get
            {
                return this.IsMultipleContext ? false : ((GetFirstContextSecurityType() == SecurityType.Eqty) && this.IsMarginAccountAvailable);
            }
        }

        /// <summary>
        /// Gets the type of the first security.
        /// </summary>
        public SecurityType Type
        {
            get
            {
                return GetFirstContextSecurityType();
            }
        }

        /// <summary>
        /// Option Strategies available from the combinations of user accounts
        /// </summary>
        public List<OptionStrategy> OptionStrategiesAvailable
        {
            get
            {
                //Check for any specific account selection in LaunchBar
                if (!string.IsNullOrWhiteSpace(BaseContext.AccountNumber) && Accounts != null && Accounts.Count > 0)
                {
                    // A selected account number that matches no loaded account falls back to the
                    // highest level across all accounts.
                    Account account = Accounts.FirstOrDefault(acc => acc.Number.Equals(BaseContext.AccountNumber));
                    if (account != null)
                    {
                        //Get the Option level using selected account number
                        return GetStrategiesBasedOnOptionLevel(account.OptionLevel, account.OptionsSpreadEnabled, true);
                    }
                }

                //Get the Option level using higest option level found in user accounts
                return GetStrategiesBasedOnOptionLevel(_highestOptionLevel, _highestSpreadEnabled, true);
            }
        }

        /// <summary>
        /// Gets or sets the AvailableStrategies
        /// </summary>
        public CollectionViewSource AvailableStrategies { get; set; }

        /// <summary>
        /// Gets the list of research links available
        /// </summary>
        public List<string> ResearchLinks 
        {
            get
            {
                // The filter depends on the current context's security type and ETF flag, not on
                // the source list. The view must be refreshed before every read.
                this._availableResearchLinks.View.Refresh();
                return this._availableResearchLinks.View.Cast<string>().ToList();
            }
        }

        /// <summary>
        /// Determines if Trader strategy alert will be enabled
        /// </summary>
        public bool IsTradeStrategyEnabled
        {
            get
            {
                // Levels A through E enable strategy trading. An empty level, "N" or any other
                // value disables it.
                return IsOptionOnly && ("A".Equals(_highestOptionLevel) || "B".Equals(_highestOptionLevel) || "C".Equals(_highestOptionLevel)
                                        || "D".Equals(_highestOptionLevel) || "E".Equals(_highestOptionLevel));
            }
        }

        /// <summary>
        /// Determines if Trader strategy alert will be enabled
        /// </summary>
        public bool IsTradeStrategyEnabledInContextMenu
        {
            get
            {
                return IsMultipleContext ? false : IsTradeStrategyEnabled;
            }
        }

        /// <summary>
        /// Determines if SetPriceAlert alert will be enabled
        /// </summary>
        public bool IsSetPriceAlertEnabledInContextMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();
                // Needs both a symbol and a known type. The multi-selection state is not checked
                // here, even though this is raised as a context-list property.
                return (secType != SecurityType.None && !string.IsNullOrWhiteSpace(BaseContext.Symbol)) ? true : false;
            }
        }

        /// <summary>
        /// Determines if Sell to open and buy to close are allowed
        /// </summary>
        public bool IsSellToOpenBuyToCloseEnabled
        {
            get
            {
                // Compare against "A" is false for "A" and any later letter, and true for an empty
                // level. So with no accounts loaded, sell-to-open is disabled.
                return IsOptionOnly && !(string.Compare(_highestOptionLevel, "A") < 0);
            }
        }

        /// <summary>
        /// Determines if Sell to open and buy to close are allowed in context menu
        /// </summary>
        public bool IsSellToOpenBuyToCloseEnabledInContextMenu
        {
            get
            {
                return IsMultipleContext ? false : IsSellToOpenBuyToCloseEnabled;
            }
        }
        
        /// <summary>
        /// Determines if BuyToOpenSellToClose is enabled
        /// </summary>
        public bool IsBuyToOpenSellToCloseEnabled
        {
            get
            {
                //Check for any specific account selection in LaunchBar
                if (!string.IsNullOrWhiteSpace(BaseContext.AccountNumber) && Accounts != null && Accounts.Count > 0)
                {
                    Account account = Accounts.FirstOrDefault(acc => acc.Number.Equals(BaseContext.AccountNumber));
                    if (account != null)
                    {
                        // Buy-to-open needs level "B" or above on the selected account. Any
                        // account-number change re-raises this through OnContextPropertyChanged.
                        return (IsOptionOnly && !account.OptionLevel.Equals("N") && !(string.Compare(account.OptionLevel, "B") < 0));
                    }
                }
                return (IsOptionOnly && !(string.Compare(_highestOptionLevel, "B") < 0));
            }
        }
        
        /// <summary>
        /// Determines if Buy to open and sell to close are allowed in context menu
        /// </summary>
        public bool IsBuyToOpenSellToCloseEnabledInContextMenu
        {
            get
            {
                return IsMultipleContext ? false : IsBuyToOpenSellToCloseEnabled;
            }
        }

        /// <summary>
        /// Determines if research is available in context menu
        /// </summary>
        public bool IsResearchAvailableInContextMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();
                // Context-menu research covers only equities and mutual funds. ETFs arrive as Eqty
                // with IsETF set, and the research link filter handles them.
                return (!IsMultipleContext && (secType == SecurityType.Eqty || secType == SecurityType.Mutual)) ? true : false;
            }
        }

        /// <summary>
        /// Determines if research is available in Action Menu for History column
        /// </summary>
        public bool IsResearchAvailableInHistoryContextMenu
        {
            get
            { 
                var secType = this.GetFirstContextSecurityType();
                // The history column allows every typed security except international equity and
                // bond. It does not depend on multi-selection.
                return (!string.IsNullOrWhiteSpace(BaseContext.Symbol) && secType != SecurityType.Unknown && secType != SecurityType.None
                            && secType != SecurityType.IntlEqty && secType != SecurityType.Bond);
            }
        }
        
        /// <summary>
        /// Determines if charting is available
        /// </summary>
        public bool IsChartingAvailableInContextMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                return !this.IsMultipleContext && !string.IsNullOrWhiteSpace(BaseContext.Symbol)
                   && secType != SecurityType.None;
            }
        }
        
        /// <summary>
        /// Determines if research is available from action menu
        /// </summary>
        public bool IsResearchAvailableInActionMenu
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();
                // The action menu offers research for every type but Index, including None. The
                // default endpoint for None is "Research".
                return secType == SecurityType.Index ? false : true;
            }
        }
        
        /// <summary>
        /// Determines if tools are enabled
        /// </summary>
        public bool AreToolsEnabled
        {
            get
            {
                var secType = this.GetFirstContextSecurityType();

                // International equities still enable tools. Bonds, futures and unknown or missing
                // types do not.
                return (secType == SecurityType.Bond || secType == SecurityType.Unknown || secType == SecurityType.Futures
                    || secType == SecurityType.None) ? false : true;
            }
        }

        /// <summary>
        /// Gets or sets a flag to determines whether to show MessageWindow when there is not account have enough option level (for Multi Account)
        /// </summary>
        public bool ShowOptLevelMessageForSinglAccount { get; set; }
        
        /// <summary>
        /// Gets the Command which is used to open option analysis view 
        /// </summary>
        public ICommand LaunchOptionAnalyticsCommand
        {
            get
            {
                // The tab index must be set before OpenTool runs. OpenToolEx reads
                // BaseContext.TabIndex to name the target view for the usage event.
                return _launchOptionAnalyticsCommand ??
                    (_launchOptionAnalyticsCommand = new RelayCommand<object>((viewName) =>
                    {
                        string viewToLoad = "OptionAnalyticsView";
                        // An argument that matches none of the four names leaves the previous
                        // TabIndex in place.
                        LaunchOptionAnalytics(viewName);
                        this.OpenTool.Execute(viewToLoad);
                    }));
            }
        }
        
        /// <summary>
        /// Gets the Command which is used to open option analysis view from action menu
        /// </summary>
        public ICommand LaunchOptionAnalyticsFromActionMenuCommand
        {
            get
            {
                return _launchOptionAnalyticsFromActionMenuCommand ??
                    (_launchOptionAnalyticsFromActionMenuCommand = new RelayCommand<object>((viewName) =>
                    {
                        string viewToLoad = "OptionAnalyticsView";
                        LaunchOptionAnalytics(viewName);
                        //just manually set the flag if needed
                        this.OpenToolEx(viewToLoad, requiredOmnitureRequest: true);
                    }));
            }
        }
                
        /// <summary>
        /// Gets the Command which is used to launch a tool
        /// </summary>
        public ICommand OpenTool
        {
            get
            {
                return _openTool ??
                    (_openTool = new RelayCommand<object>((args) =>
                    {
                        OpenToolEx(args);
                    }));
            }
        }

        /// <summary>
        /// Gets the Command which is used to launch a tool
        /// </summary>
        public ICommand OpenOrReuseTool
        {
            get
            {
                // This getter shares the _openTool field with OpenTool. Whichever of the two is
                // read first decides which delegate both return.
                return _openTool ??
                    (_openTool = new RelayCommand<object>((args) =>
                    {
                        OpenToolEx(args, false, false);
                    }));
            }
        }
                
        /// <summary>
        /// Gets the Command which is used to launch a default trade tool
        /// </summary>
        public ICommand OpenDefaultTradeTool
        {
            get
            {
                return _openDefaultTradeTool ??
                    (_openDefaultTradeTool = new RelayCommand<object>((args) =>
                    {
                        OpenToolEx(args, true);
                    }));
            }
        }
                
        /// <summary>
        /// Gets the Command which is used to launch a default trade tool
        /// </summary>
        public ICommand OpenOrReuseDefaultTradeTool
        {
            get
            {
                // This getter shares the _openDefaultTradeTool field with OpenDefaultTradeTool.
                // Whichever is read first decides the delegate both return.
                return _openDefaultTradeTool ??
                    (_openDefaultTradeTool = new RelayCommand<object>((args) =>
                    {
                        OpenToolEx(args, true, false);
                    }));
            }
        }

        /// <summary>
        /// Gets the Command which is used to launch a tool without context
        /// </summary>
        public ICommand OpenToolWithoutContext
        {
            get
            {
                return _openToolWithoutContext ??
                    (_openToolWithoutContext = new RelayCommand<object>((args) =>
                    {
                        // Arguments are isTrade, newWindow and ignoreContext. Ignoring the context
                        // sends only the symbol and security type.
                        OpenToolEx(args, false, true, true);
                    }));
            }
        }

        /// <summary>
        /// Gets the Command which is used to launch or reuse a tool without context
        /// </summary>
        public ICommand OpenOrReuseToolWithoutContext
        {
            get
            {
                return _openOrReuseToolWithoutContext ??
                    (_openOrReuseToolWithoutContext = new RelayCommand<object>((args) =>
                    {
                        OpenToolEx(args, false, false, true);
                    }));
            }
        }
                
        /// <summary>
        /// Gets the Command which is used to launch a default trade tool without context
        /// </summary>
        public ICommand OpenDefaultTradeToolWithoutContext
        {
            get
            {
                return _openDefaultTradeToolWithoutContext ??
                    (_openDefaultTradeToolWithoutContext = new RelayCommand<object>((args) =>
                    {
                        OpenToolEx(args, true, true, true);
                    }));
            }
        }
        
        /// <summary>
        /// Gets the Command which is used to launch or reuse a default trade tool without context
        /// </summary>
        public ICommand OpenOrReuseDefaultTradeToolWithoutContext
        {
            get
            {
                return _openOrReuseDefaultTradeToolWithoutContext ??
                    (_openOrReuseDefaultTradeToolWithoutContext = new RelayCommand<object>((args) =>
                    {
                        OpenToolEx(args, true, false, true);
                    }));
            }
        }

        /// <summary>
        /// Gets the Command which is used for options settings
        /// </summary>
        public ICommand OpenSettings
        {
            // The settings handler is empty, so executing this command has no effect.
            get { return _openSettings ?? (_openSettings = new RelayCommand<string>(LaunchOptionSettings)); }
        }
            
        /// <summary>
        /// Gets the Command which is used to launch internationl trade ticket
        /// </summary>
        public ICommand LaunchInternationlTradeTicket
        {
            get
            {
                return _launchInternationlTradeTicket ??
                    (_launchInternationlTradeTicket = new RelayCommand<object>((menuItem) =>
                    {
                        // collapse context menu when esc key is pressed
                        RadMenuItem radMenuItem = menuItem as RadMenuItem;
                        // The argument must be a RadMenuItem. Its Header is read below without a
                        // null check to choose the order action.
                        CollapseContextMenu(radMenuItem);

                        Context browserContext = new Context();
                        browserContext.Symbol = this.BaseContext.Symbol;
                        browserContext["endpoint"] = "Trade";


                        //The default account is not enough to launch/ book intl trade unless it is multicurrency enabled. Hence looking for other accounts 
                        //in list of accounts with multicurrency enabled.
                        Account defaultAccount = null;
                        // A launch-bar account selection takes priority over the global default
                        // account.
                        string defaultAccountNumber = !string.IsNullOrWhiteSpace(BaseContext.AccountNumber) ? BaseContext.AccountNumber : this.GlobalPreferences.DefaultAccountNumber;
                        if (!string.IsNullOrWhiteSpace(defaultAccountNumber))
                        {
                            defaultAccount = this.Accounts.Where(account => account.Number == defaultAccountNumber).FirstOrDefault();
                        }

                        // An international trade needs a multi-currency account. If the chosen
                        // account lacks it, the first multi-currency account in list order is used
                        // instead.
                        if (defaultAccount != null && defaultAccount.IsMultiCurrencyEnabled)
                        {
                            browserContext.AccountNumber = defaultAccount.Number;
                        }
                        else
                        {
                            // If no account is multi-currency enabled, AccountNumber is left unset
                            // and the browser opens without an account.
                            foreach (Account account in this.Accounts)
                            {
                                if (account.IsMultiCurrencyEnabled)
                                {
                                    browserContext.AccountNumber = account.Number;
                                    break;
                                }
                            }
                        }

                        // The order action is derived from the header of the selected menu item
                        if (radMenuItem.Header.ToString() == "Buy")
                        {
                            // Only the exact headers "Buy" and "Sell" set an action. Any other
                            // header leaves OrderAction unset.
                            browserContext.OrderAction = "B";
                        }
                        else if (radMenuItem.Header.ToString() == "Sell")
                        {
                            browserContext.OrderAction = "S";
                        }

                        // "H" is always sent as the order type for this ticket.
                        browserContext.OrderType = "H";

                        OmnitureSubject omnitureSubject = new OmnitureSubject()
                        {
                            SourceViewname = (string)this.BaseContext["ContractName"],
                            Event = OmnitureEvent.LinkTracking,
                            Source = OmnitureSource.ContextMenu,
                            TargetAction = "int_trade"
                        };

                        MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);

                        // The usage event is posted before the browser is launched, so it is
                        // recorded even if the launch fails.
                        LaunchBrowser.Execute(browserContext); 
                    }));
            }
        }
            
        /// <summary>
        /// Gets the Command which is used to launch research from context menu
        /// </summary>
        public ICommand LaunchResearchLink
        {
            get
            {
                return _launchResearchLink ?? 
                    (_launchResearchLink = new RelayCommand<object>(
                    (args) =>
                    {
                        string endPoint = string.Empty;
                        // Accepts either a menu item, using its header text as the link name, or
                        // the link name directly as a string.
                        if (args is RadMenuItem)
                        {
                            CollapseContextMenu(args as RadMenuItem);
                            endPoint = (args as RadMenuItem).Header as string;
                        }
                        else if (args is string)
                        {
                            endPoint = args as string;
                        }

                        string browserEndpoint = string.Empty;
                        // Names not in the dictionary open nothing. The IsNullOrEmpty test is
                        // already covered by the IsNullOrWhiteSpace test.
                        if (!string.IsNullOrEmpty(endPoint)
                           && !string.IsNullOrWhiteSpace(endPoint)
                           && _researchLinkDictionary.ContainsKey(endPoint))
                        {
                            // The "Performance & Risk" caption serves both ETFs and mutual funds.
                            // Mutual funds are sent to their own endpoint.
                            if (endPoint == "Performance & Risk")
                            {
                                if (GetFirstContextSecurityType() == SecurityType.Mutual)
                                {
                                    browserEndpoint = "MutualFundsPerformanceRisk";
                                }
                                else
                                {
                                    browserEndpoint = _researchLinkDictionary[endPoint];
                                }
                            }
                            else
                            {
                                browserEndpoint = _researchLinkDictionary[endPoint];
                            }


                            Context browserContext = new Context();
                            // CUSIP is copied only when present, for every link and not just fund
                            // links.
                            if (this.BaseContext.ContainsKey("CUSIP"))
                            {
                                browserContext["CUSIP"] = (string)this.BaseContext["CUSIP"];
                            }

                            // IV Index is looked up on the underlying, not the option symbol.
                            if (browserEndpoint == "IVIndex")
                            {
                                //Pass the underlying symbol
                                browserContext.Symbol = GetUnderlyingFromOption(this.BaseContext.Symbol);
                                //For IVINdex link we need to record omniture as well.
                                if (this.BaseContext["ContractName"] != null)
                                {
                                    OmnitureSubject subject = new OmnitureSubject()
                                    {
                                        SourceViewname = ((string)this.BaseContext["ContractName"]).Equals("OptionAnalyticsView") && this.BaseContext["TabName"] != null ? (string)this.BaseContext["TabName"] : (string)this.BaseContext["ContractName"],
                                        Event = OmnitureEvent.LinkTracking,
                                        Source = this.BaseContext["FromGrid"] != null && (bool)this.BaseContext["FromGrid"] ? OmnitureSource.Grid : ((string)this.BaseContext["ContractName"]) == "OptionChainView" ? OmnitureSource.InlineHTMLLink : OmnitureSource.ContextMenu,
                                        TargetAction = "IV Index"
                                    };
                                    MessagingService<OmnitureSubject>.Instance.NotifyObservers(subject);
                                }
                            }
                            else
                            {
                                browserContext.Symbol = this.BaseContext.Symbol;
                            }
                            browserContext["endpoint"] = browserEndpoint;
                            LaunchBrowser.Execute(browserContext);
                        }
                    }));
            }
        }
            
        /// <summary>
        /// Gets the Command which is used to launch research from action menu
        /// </summary>
        public ICommand LaunchResearchLinkFromActionMenu
        {
            get
            {
                return _launchResearchLinkFromActionMenu ??
                    (_launchResearchLinkFromActionMenu = new RelayCommand<object>(
                    (args) =>
                    {
                        // A null or non-menu-item argument is tolerated here. CollapseContextMenu
                        // returns early on null.
                        CollapseContextMenu(args as RadMenuItem);
                        string endpoint = string.Empty;

                        Context browserContext = new Context();
                        browserContext.Symbol = this.BaseContext.Symbol;

                        SecurityType secType = GetFirstContextSecurityType();
                        // The research endpoint depends only on the first context's security type.
                        // Index, Etf, Unknown and None fall to the default "Research".
                        switch (secType)
                        {
                            case SecurityType.Eqty:
                            case SecurityType.IntlEqty:
                                endpoint = "Snapshot";
                                break;
                            case SecurityType.OptionLeg:
                                endpoint = "OptionLanding";
                                break;
                            case SecurityType.Mutual:
                            case SecurityType.MutualMoney:
                                endpoint = "MutualFundsSummary";
                                // Only fund research carries the CUSIP. Other types send the
                                // symbol alone.
                                if (this.BaseContext != null && this.BaseContext.ContainsKey("CUSIP"))
                                {
                                    browserContext["CUSIP"] = (string)this.BaseContext["CUSIP"];
                                }
                                break;
                            case SecurityType.Bond:
                                endpoint = "FixedIncomeAlert";
                                break;
                            case SecurityType.Futures:
                                endpoint = "FuturesResearch";
                                break;
                            default:
                                endpoint = "Research";
                                break;
                        }

                        browserContext["endpoint"] = endpoint;
                        OmnitureSubject subject = new OmnitureSubject()
                        {
                            SourceViewname = this.BaseContext["ContractName"] != null && ((string)this.BaseContext["ContractName"]).Equals("OptionAnalyticsView")
                        && this.BaseContext["TabName"] != null ? (string)this.BaseContext["TabName"] : (string)this.BaseContext["ContractName"],
                            Event = OmnitureEvent.LinkTracking,
                            Source = OmnitureSource.ContextMenu,
                            TargetAction = "Research"
                        };
                        MessagingService<OmnitureSubject>.Instance.NotifyObservers(subject);
                        LaunchBrowser.Execute(browserContext);
                    }));
            }
        }
            
        /// <summary>
        /// Gets the launch browser command.
        /// </summary>
        public ICommand LaunchBrowserCommand
        {
            get
            {
                return _launchBrowserCommand ??
                    (_launchBrowserCommand = new RelayCommand<object>(
                    (param) =>
                    {
                        Context context = new Context();
                        // Only the account number is carried over. The symbol and the other
                        // context values are not sent.
                        context.AccountNumber = BaseContext.AccountNumber;

                        if (param is RadMenuItem)
                        {
                            RadMenuItem radMenuItem = param as RadMenuItem;

                            // collapse context menu when esc key is pressed
                            CollapseContextMenu(radMenuItem);
                            // For menu items the endpoint comes from Tag, unlike
                            // LaunchResearchLink, which uses Header.
                            context["endpoint"] = radMenuItem.Tag;
                        }
                        else if (param is string)
                        {
                            context["endpoint"] = param as string;
                        }

                        // An argument that is neither a menu item nor a string still launches the
                        // browser, with no endpoint set.
                        LaunchBrowser.Execute(context);
                    }));
            }
        }

        /// <summary>
        /// Gets the property representing the command to launch browser with context.
        /// </summary>
        public ICommand LaunchBrowserWithContext
        {
            get
            {
                return _launchBrowserCommandWithContext ??
                    (_launchBrowserCommandWithContext = new RelayCommand<Context>(
                    (parameter) =>
                    {
                        LaunchBrowser.Execute(parameter);
                    }));
            }
        }

        /// <summary>
        /// Gets the property representing the command to Online Agreement.
        /// </summary>
        public ICommand OnlineOptionAgreementCommand
        {
            get
            {
                return _onlineOptionAgreementCommand ??
                    (_onlineOptionAgreementCommand = new RelayCommand<object>(
                    (parameter) =>
                    {
                        // Launch the Online Agreement page
                        LaunchBrowser.Execute("OPTION_AGREEMENT");
                    }));
            }
        }
        #endregion // Properties

        #region Private Methods

        private void LaunchOptionAnalytics(object viewName)
        {
            // The argument is compared to strings, so any non-string value leaves TabIndex
            // unchanged.
            if ("OptionStatistics".Equals(viewName))
            {
                this.BaseContext.TabIndex = OptionStatTabId;
            }
            else if ("Today'sBiggestTrade".Equals(viewName))
            {
                // The incoming name "Today'sBiggestTrade" differs from the view name
                // "TodaysBiggestTrades" used later. Both map through tab id 1.
                this.BaseContext.TabIndex = BiggestTradeSTabId;
            }
            else if ("ProbabilityCalculator".Equals(viewName))
            {
                this.BaseContext.TabIndex = ProbabilityTabId;
            }
            else if ("Profit/LossCalculator".Equals(viewName))
            {
                this.BaseContext.TabIndex = ProfitLossTabId;
            }

        }

        private void OnChartMenuSelectChart(object sender, ChartMenuEventArgs eventArg)
        {
            //An empty chart view name means the default behaviour: open a new chart
            if (string.IsNullOrEmpty(eventArg.ChartViewName) && this.BaseContext.ContainsKey("CurrentViewName"))
            {
                this.BaseContext.Remove("CurrentViewName");
            }
            else
            {
                // An empty name with no stored key still writes an empty CurrentViewName.
                this.BaseContext["CurrentViewName"] = eventArg.ChartViewName;
            }

            // The chart always opens through OpenTool, so it gets a new window and carries the
            // full context list.
            this.OpenTool.Execute("ChartView");
        }

        /// <summary>
        /// Requests the accounts from the account service
        /// </summary>
        private void GetAccounts()
        {
            // Create request
            var accountRequest = new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(null, accountsResponse =>
            {
                // if accounts are stored
                if (accountsResponse.Result.Status != ResponseStatusCode.None)
                {
                    // storing accounts
                    this.Accounts = accountsResponse.Result.Response;

                    //notify the margin related properties
                    base.RaisePropertyChanged("IsMarginAccountAvailable");
                    // These margin properties are not in the option list raised by the Accounts
                    // setter, so they are raised here.
                    base.RaisePropertyChanged("IsBuyToCoverSellShortEnabledInActionMenu");
                }
            });


            // invoke request
            accountRequest.Invoke(_accountService);

        }
        
        /// <summary>
        /// Requests the positions from the position service
        /// </summary>
        private void GetPositions()
        {
            // create request
            var positionsRequest = new Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>(null, positionsResponse =>
            {
                // check if positions are returned
                if (positionsResponse.Result.Status != ResponseStatusCode.None)
                {
                    // store positions
                    this.Positions = positionsResponse.Result.Response;

                    // Raised directly because the Positions setter does not include it.
                    base.RaisePropertyChanged("IsFindPosInAccountValid");
                }
            });

            // invoke request
            positionsRequest.Invoke(_positionService);
        }

        /// <summary>
        /// Custom WatchList service which fetch all Custom WatchLists
        /// </summary>
        void GetWatchLists()
        {
            // create request
            var watchListRequest = new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null, watchListsResponse =>
            {
                // check if Watch Lists are returned
                if (watchListsResponse.Result.Status != ResponseStatusCode.None)
                {
                    // save Watch List
                    _readOnlyCustomWatchList = watchListsResponse.Result.Response;

                    //call setter CustomWatchList
                    SetCustomWatchListNames(_readOnlyCustomWatchList);
                }
            }
            );

            // invoke request
            watchListRequest.Invoke(_watchListService);
        }

        /// <summary>
        /// This event fires when the watch lists are updated using the WatchList service.
        /// </summary>
        /// <param name="sender">can hold watchListData</param>
        /// <param name="e">EventArgs</param>
        private void OnWatchListsChanged(object sender, EventArgs e)
        {
            // set the WatchList view model
            if (sender != null)
            {
                // A sender that is not a watch-list collection becomes null here.
                // SetCustomWatchListNames then enumerates it.
                _readOnlyCustomWatchList = sender as ReadOnlyObservableCollection<WatchList>;
                SetCustomWatchListNames(_readOnlyCustomWatchList);
            }
        }

        /// <summary>
        /// Sends a request to add a symbol to a watch list
        /// </summary>
        /// <param name="watchListRequest">watch list request</param>
        void AddSymbolToWatchList(WatchListRequest watchListRequest)
        {
            // create request
            var request = new Request<WatchListRequest, ResponseWrapper<bool>>(watchListRequest, null);
            // invoke request
            request.Invoke(_watchListService);
        }
        
        /// <summary>
        /// Open a tool
        /// </summary>
        /// <param name="args">Tool name and/or Tag</param>
        private void OpenToolEx(object args, bool isTrade = false, bool newWindow = true, bool ignoreContext = false, bool requiredOmnitureRequest = false)
        {
            string tagname = string.Empty;
            string menuName = string.Empty;
            string viewName = string.Empty;

            //Determines if the context need to ignore while opening a tool
            Context contextItem = null;
            List<Context> contexts = null;

            // Without context, a fresh Context carries just the symbol and type. Action, quantity
            // and account from the menu source stay behind, and only one context is opened even
            // when several are selected.
            if (ignoreContext)
            {
                contextItem = new Context();
                contextItem.Symbol = this.BaseContext.Symbol;

                if (this.BaseContext["SecurityType"] != null)
                {
                    contextItem["SecurityType"] = this.BaseContext["SecurityType"];
                }

                contexts = new List<Context>();
                contexts.Add(contextItem);
            }
            else
            {
                // With context, the shared default context and the whole list are used. Changes
                // made below, such as quantity and action, are written into the live selection.
                contextItem = this.BaseContext;
                contexts = this._contextList;
            }


            if (args is RadMenuItem)
            {
                RadMenuItem radMenuItem = args as RadMenuItem;
                // collapse context menu when esc key is pressed
                CollapseContextMenu(radMenuItem);

                if (radMenuItem.Tag != null)
                {
                    tagname = radMenuItem.Tag.ToString();
                    // Tag names the view when present. Otherwise the header text is used as the
                    // view name.
                    viewName = tagname;
                }
                else
                {
                    viewName = radMenuItem.Header.ToString();
                }

                // The header is stored as the action before quantities are adjusted, because
                // AdjustQuantityBasedOnAction and the option-ticket logic read it.
                contextItem["ContextAction"] = radMenuItem.Header.ToString();

                menuName = radMenuItem.Header.ToString();
                // Trade adjusts every selected context. Other actions adjust only the default one,
                // and skip it for a simulated position.
                if (menuName == "Trade")
                {
                    foreach (Context context in contexts)
                    {
                        AdjustQuantityBasedOnAction(context, menuName);
                    }
                }
                else if (menuName != "Trade" && !Convert.ToBoolean(contextItem["IsSimulatedPosition"]))
                {
                    AdjustQuantityBasedOnAction(contextItem, menuName);
                }

                //Assume it is Actionmenu item environment if parent be Radcontextmenu control
                if (radMenuItem.Menu is RadContextMenu)
                {
                    RadContextMenu parentMenuItem = (RadContextMenu)radMenuItem.Menu;
                    // A context menu opened by left-click is the action menu. Only that menu turns
                    // on the usage event here.
                    if (parentMenuItem.EventName == "MouseLeftButtonDown")
                    {
                        requiredOmnitureRequest = true;
                    }
                }
            }
            else if (args is Button)
            {
                Button button = args as Button;
                // A button must carry its view name in Tag. A null Tag throws.
                viewName = button.Tag.ToString();
                tagname = viewName;
            }
            else if (args is string && !string.IsNullOrWhiteSpace(args as string))
            {
                viewName = args as string;
                tagname = viewName;

                // From the find-in-accounts view, quantities follow the key-style trade action (no
                // spaces) rather than a menu header.
                if (this.BaseContext.ContainsKey("ContractName") && this.BaseContext["ContractName"] != null
                    && ((string)this.BaseContext["ContractName"]).Equals("FindPosInAccountsView"))
                {
                    if (tagname == "MultiTradeView")
                    {
                        foreach (Context context in contexts)
                        {
                            // Each context uses its own TradeAction, because a multi-trade can mix
                            // buys and sells.
                            AdjustQuantityBasedOnAction(context, context.TradeAction, true);
                        }
                    }
                    else
                    {
                        AdjustQuantityBasedOnAction(contextItem, contextItem.TradeAction, true);
                    }
                }
            }

            // The default-ticket rule runs only when a default ticket is set. Without one, the
            // view named by the caller is opened.
            if (isTrade && !string.IsNullOrWhiteSpace(this.TradePreference.Value.DefaultTradeTicket))
            {
                // A missing or empty type counts as None and so routes to the plain trade view.
                SecurityType secType = SecurityType.None;
                if (contextItem["SecurityType"] != null && !string.IsNullOrEmpty(contextItem["SecurityType"].ToString()))
                {
                    secType = (SecurityType)contextItem["SecurityType"];
                }

                // Several option legs always go to the multi-leg ticket, whatever the preference.
                // The count is taken from the live list even when the context is ignored.
                if (secType == SecurityType.OptionLeg && _contextList != null && _contextList.Count > 1)
                {
                    // The menu action is saved to MLOAction before ContextAction is overwritten
                    // with the strategy. Swapping these two lines loses the action.
                    contexts[0]["MLOAction"] = contexts[0]["ContextAction"];
                    contexts[0]["ContextAction"] = contexts[0]["Strategy"];
                    tagname = "MLOTradeManagerView";
                }
                else
                {
                    // "D" and "M" choose directed or multi-trade tickets for equities and single
                    // options. Every other value, and every other type, gets TradeView.
                    switch (this.TradePreference.Value.DefaultTradeTicket)
                    {
                        case "D":
                            {
                                if (secType == SecurityType.Eqty || (SecurityType.OptionLeg == secType))
                                {
                                    tagname = "DirectedTradeView";
                                }
                                else
                                {
                                    tagname = "TradeView";
                                }

                                break;
                            }
                        case "M":
                            {
                                if (secType == SecurityType.Eqty || (SecurityType.OptionLeg == secType))
                                {
                                    tagname = "MultiTradeView";
                                }
                                else
                                {
                                    tagname = "TradeView";
                                }

                                break;
                            }
                        default:
                            {
                                tagname = "TradeView";
                                break;
                            }
                    }
                }
            }

            if (!string.IsNullOrEmpty(tagname))
            {
                // The multi-leg ticket needs a signed agreement on some account, then an account
                // whose level allows the strategy.
                if (tagname.Equals("MLOTradeManagerView"))
                {
                    if (!_isOptionAgreementSigned)
                    {
                        this.OpenOptionAgreementView();
                        // Returning here means the ticket is not opened. The agreement view is
                        // shown instead.
                        return;
                    }

                    if (this.BaseContext["ContextAction"] != null)
                    {
                        OptionStrategy action;
                        // A ContextAction that does not parse as a strategy, is Undefined, or
                        // arrives before accounts load skips the level check, and the ticket
                        // opens.
                        if (Enum.TryParse<OptionStrategy>(this.BaseContext["ContextAction"].ToString(), out action) 
                            && !action.Equals(OptionStrategy.Undefined)
                            && Accounts != null)
                        {
                            //map linked strategies to the strategy used
                            //to be checked with accounts
                            action = GetTradableStrategy(action);

                            //looping through accounts to see if we can find a match
                            bool strategyMatched = false;

                            foreach (Account account in Accounts)
                            {
                                // Called without the context-menu flag, so IronCondor and
                                // PutRatioSpread are never accepted directly. Only their mapped
                                // strategies match.
                                List<OptionStrategy> strategies = GetStrategiesBasedOnOptionLevel(account.OptionLevel, account.OptionsSpreadEnabled);
                                // A null list means level "N". That account cannot match.
                                if (strategies != null && strategies.Contains(action))
                                {
                                    strategyMatched = true;
                                    break;
                                }
                            }

                            // No account allows the strategy, so the level-request dialog replaces
                            // the ticket.
                            if (!strategyMatched)
                            {
                                //option level is not enough to launch this strategy
                                this.OpenOptionLevelRequestView();
                                return;
                            }
                        }
                    }
                }
                else if (tagname.Equals("OptionAnalyticsView"))
                {
                    // The tab index only renames the view for the usage event. The view opened is
                    // still OptionAnalyticsView.
                    switch (this.BaseContext.TabIndex)
                    {
                        case OptionStatTabId:
                            {
                                viewName = "OptionStatistics";
                                break;
                            }

                        case BiggestTradeSTabId:
                            {
                                viewName = "TodaysBiggestTrades";
                                break;
                            }

                        case ProbabilityTabId:
                            {
                                viewName = "ProbabilityCalculator";
                                break;
                            }

                        case ProfitLossTabId:
                            {
                                viewName = "ProfitLossCalculator";
                                break;
                            }

                        default:
                            {
                                viewName = tagname;
                                break;
                            }
                    }
                }
                else if ("AccountBrowserView".Equals(tagname))
                {
                    //Account Browser view is a WatchList; hence adding symbols from AccountBrowser
                    //view to current opened WatchList
                    WatchListRequest addWatchListRequest = CreateAddWatchListRequest(menuName);
                    if (addWatchListRequest != null)
                    {
                        AddSymbolToWatchList(addWatchListRequest);
                    }
                    // Always returns, whether or not the add was sent.
                    return;
                }

                List<DefrAction> steps = new List<DefrAction>();
                OmnitureSubject omnitureSubject = null;
                // A usage event is built only when requested and when the source view is known.
                if (requiredOmnitureRequest && this.BaseContext["ContractName"] != null)
                {
                    omnitureSubject = new OmnitureSubject()
                    {
                        SourceViewname = ((string)this.BaseContext["ContractName"]).Equals("OptionAnalyticsView") && this.BaseContext["TabName"] != null ? (string)this.BaseContext["TabName"] : (string)this.BaseContext["ContractName"],
                        Event = OmnitureEvent.Action,
                        Source = this.BaseContext["FromGrid"] != null && (bool)this.BaseContext["FromGrid"] ? OmnitureSource.Grid : ((string)this.BaseContext["ContractName"]) == "OptionChainView" ? OmnitureSource.InlineHTMLLink : OmnitureSource.ContextMenu,
                        TargetAction = viewName
                    };
                    //To Record if Launchdata is Process by HTML(Brower Host) on Web based Product
                    if ("BrowserHost" == omnitureSubject.SourceViewname ||
                        "SimpleBrowserHost" == omnitureSubject.SourceViewname)
                    {
                        // Browser-hosted sources report link tracking instead of an action.
                        omnitureSubject.Event = OmnitureEvent.LinkTracking;
                    }
                }
                List<Context> arguments = new List<Context>();
                foreach (Context context in contexts)
                {
                    // Each view gets its own copy of the contexts, so later menu use does not
                    // change an open view's context.
                    arguments.Add(context.Clone());
                }

                // Views are added at background dispatcher priority through the deferred action
                // state machine. The newWindow flag is not passed on from here.
                steps.CreateAddViewSteps(tagname, arguments, ControlProperties, LayoutService.Value, ViewLocator.Value, DefrDispatcherPriority.Background, null, omnitureSubject);
                DefrActionStateMachineUtils.Execute(DefrActionStateMachine.Create(steps));
            }
        }

        /// <summary>
        ///  Context Property changed event handler
        /// </summary>
        /// <param name="sender">context</param>
        /// <param name="e">event args</param>
        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A symbol change affects only position lookups here. Type-based flags wait for a
            // SecurityType change.
            if (e.PropertyName.Equals("Symbol"))
            {
                // notify control of context list change
                this.RaisePropertyChanged(PositionsCollectionBySymbolChangedEventArgs);
                this.RaisePropertyChanged(IsFindPosInAccountValidChangedEventArgs);
            }
            else if (e.PropertyName.Equals("SecurityType"))
            {
                //getting rid of unsupported security types from the symbol view
                if (BaseContext["SecurityType"] != null && !string.IsNullOrEmpty(BaseContext["SecurityType"].ToString()))
                {
                    SecurityType contextSecurityType = (SecurityType)BaseContext["SecurityType"];
                    // Types outside this list are rewritten to Unknown. That assignment raises
                    // SecurityType again, and the second pass finds Unknown allowed, so the
                    // handler does not loop.
                    if (contextSecurityType != SecurityType.Eqty &&
                        contextSecurityType != SecurityType.Index &&
                        contextSecurityType != SecurityType.IntlEqty &&
                        contextSecurityType != SecurityType.OptionLeg &&
                        contextSecurityType != SecurityType.Mutual &&
                        contextSecurityType != SecurityType.MutualMoney &&
                        contextSecurityType != SecurityType.Bond &&
                        contextSecurityType != SecurityType.Futures &&
                        contextSecurityType != SecurityType.Etf &&
                        contextSecurityType != SecurityType.Unknown)
                    {
                        BaseContext["SecurityType"] = SecurityType.Unknown;
                    }
                }

                // notify control of context list change
                this.RaisePropertyChanged(SecurityTypeChangedEventArgs);
            }
            else if (e.PropertyName.Equals("IsETF"))
            {
                this.RaisePropertyChanged(ResearchLinksEventArgs);
            }
            else if (e.PropertyName.Equals("CallPut"))
            {
                // The call/put flag affects strategies through the CallRatioSpread rule, which
                // admits only calls in the context menu.
                this.RaisePropertyChanged(OptionStrategiesAvailableChangedEventArgs);
            }
            else if (e.PropertyName.Equals("AccountNumber"))
            {
                // Account selection changes the level and margin rules, so the account-scoped
                // properties are raised again.
                this.RaisePropertyChanged(IsBuyToOpenSellToCloseEnabledChangedEventArgs);
                this.RaisePropertyChanged(IsBuyToOpenSellToCloseEnabledInContextMenuChangedEventArgs);
                this.RaisePropertyChanged(IsBuyToCoverSellShortEnabledInActionMenuChangedEventArgs);
                this.RaisePropertyChanged(IsBuyToCoverSellShortEnabledInContextMenuChangedEventArgs);
                this.RaisePropertyChanged(OptionStrategiesAvailableChangedEventArgs);
            }
        }

        /// <summary>
        /// Event Handler for property changes of user config
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        void OnUserConfigPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDTEnabled")
            {
                this.RaisePropertyChanged("IsDirectedTradeEnabled");
            }
        }

        /// <summary>
        /// Filter the option level availabe options
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">event arguments</param>
        void AvailableOptionStrategiesFilter(object sender, FilterEventArgs e)
        {
            // The source is the static strategy list, so every item is an OptionStrategy.
            OptionStrategy optionStrategyOption = (OptionStrategy)e.Item;

            // An empty level, or "N", accepts nothing.
            if (!string.IsNullOrEmpty(_optionLevel) && !_optionLevel.Equals("N"))
            {
                switch (optionStrategyOption)
                {
                    case OptionStrategy.CallRatioSpread:
                        // Call ratio spreads need level "A" or above. The context-menu list also
                        // needs the context to be a call ("C").
                        e.Accepted = (string.Compare(_optionLevel, "A") >= 0 && (!_filterForContextMenu || (_filterForContextMenu && "C".Equals(BaseContext["CallPut"]))));
                        break;
                    case OptionStrategy.Diagonal:
                        //Special case - if this is an open simulated position, dont show diagonal link
                        if (Convert.ToBoolean(BaseContext["IsSimulatedPosition"]))
                        {
                            e.Accepted = false;
                        }
                        else
                        {
                            e.Accepted = (string.Compare(_optionLevel, "A") >= 0);
                        }
                        break;
                    case OptionStrategy.BuyToOpenSellToClose:
                    case OptionStrategy.SellToOpenBuyToClose:
                        e.Accepted = (string.Compare(_optionLevel, "B") >= 0);
                        break;
                    case OptionStrategy.IronCondor:
                        // Iron condors appear only in the context-menu list, at level "B" or
                        // above.
                        e.Accepted = (string.Compare(_optionLevel, "B") >= 0 && _filterForContextMenu);
                        break;
                    case OptionStrategy.BuyToOpenSellToCloseCalendarSpread:
                    case OptionStrategy.SellToOpenBuyToCloseCalendarSpread:
                    case OptionStrategy.BuyToOpenSellToCloseLinkedVerticalSpread:
                    case OptionStrategy.SellToOpenBuyToCloseLinkedVerticalSpread:
                    case OptionStrategy.VerticalSpread:
                        // Spreads need level "B" with the spread flag, or level "C" and above. For
                        // example, "B" without the spread flag is rejected and "D" is accepted.
                        e.Accepted = ((string.Compare(_optionLevel, "B") == 0 && _spreadEnabled) || (string.Compare(_optionLevel, "C") >= 0));
                        break;
                    case OptionStrategy.PutRatioSpread:
                        // Put ratio spreads follow the spread rule and are limited to the
                        // context-menu list.
                        e.Accepted = (((string.Compare(_optionLevel, "B") == 0 && _spreadEnabled) || (string.Compare(_optionLevel, "C") >= 0)) && _filterForContextMenu);
                        break;
                    default:
                        e.Accepted = false;
                        break;
                }
            }
            else 
            {
                // No option level, no strategies
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Filter the available research links
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="e">event arguments</param>
        void AvailableResearchLinksFilter(object sender, FilterEventArgs e)
        {
            string endpoint = e.Item as string;

            // For a null or blank item, Accepted keeps the FilterEventArgs default of true.
            if (!string.IsNullOrWhiteSpace(endpoint))
            {
                SecurityType secType = GetFirstContextSecurityType();
                bool isETF = GetFirstContextIsETF();

                switch (endpoint)
                {
                    case "Analyst Opinions":
                    case "Compare":
                    case "Key Statistics":
                    case "SEC Filings":
                    case "Snapshot":
                        // "Snapshot", "Compare" and the others also apply to ETFs, which come
                        // through as Eqty with IsETF set.
                        e.Accepted = (secType == SecurityType.Eqty);
                        break;
                    case "Earnings & Dividends":
                    case "Financial Statements":
                    case "Ownership & Insiders":
                    case "Research Reports":
                        // These company-level reports are hidden for ETFs.
                        e.Accepted = (secType == SecurityType.Eqty && !isETF);
                        break;
                    case "Performance & Risk":
                        // ETFs qualify by the flag alone, whatever the security type.
                        e.Accepted = (isETF || secType == SecurityType.Mutual);
                        break;
                    case "Distributions":
                    case "Ownership":
                    case "Portfolio Composition":
                        e.Accepted = (isETF);
                        break;
                    case "Education":
                    case "Ideas & Screens":
                    case "IV Index":
                    case "Profit & Loss Calculator":
                        e.Accepted = (secType == SecurityType.OptionLeg);
                        break;
                    case "Compositions":
                    case "Fees & Features":
                    case "Ratings":
                    case "Summary":
                        e.Accepted = (secType == SecurityType.Mutual);
                        break;
                    default:
                        e.Accepted = false;
                        break;
                }
            }
        }

        /// <summary>
        ///  Gets the security type of the first context item
        /// </summary>
        /// 
        /// <returns>first symbol's security type</returns>
        private SecurityType GetFirstContextSecurityType()
        {
            // A missing key or a value of another type yields None, so callers never cast an
            // absent value.
            if (this.BaseContext != null && BaseContext.ContainsKey("SecurityType") && BaseContext["SecurityType"] is SecurityType)
            {
                return (SecurityType)this.BaseContext["SecurityType"];
            }
            else
            {
                return SecurityType.None;
            }
        }

        private bool GetFirstContextIsETF()
        {
            bool isETF = false;
            if (BaseContext != null && BaseContext.ContainsKey("IsETF"))
            {
                // The stored value must be a bool. Any other type throws here.
                isETF = (bool)BaseContext["IsETF"];
            }
            return isETF;
        }

        /// <summary>
        /// Gets a value indicating whether this is a WatchList column
        /// </summary>
        /// <returns>true if the context belongs to the current watch list account</returns>
        private bool GetFirstContextIsCurrentWatchListAccount()
        {
            bool isCurrentWatchList = false;
            if (BaseContext != null && BaseContext.ContainsKey("IsCurrentWatchListAccount"))
            {
                // The stored value must be a bool, as with IsETF.
                isCurrentWatchList = (bool)BaseContext["IsCurrentWatchListAccount"];
            }
            return isCurrentWatchList;
        }

        /// <summary>
        /// Adjust the quantity based on the action selected
        /// </summary>
        /// <param name="context">context object</param>
        /// <param name="targetAction">action selected</param>
        /// <param name="isTradeActionKey">Trade action symbol</param>
        private void AdjustQuantityBasedOnAction(Context context, string targetAction, bool isTradeActionKey = false)
        {
            // A null action leaves the quantity unchanged.
            if(targetAction == null)
            {
                return;
            }

            //If position is long
            if (context.OrderQuantity > 0)
            {
                //Context menu use case like buy/ sell etc
                if (!isTradeActionKey)
                {
                    //Any menu other than the closing sell actions, set qty to zero
                    if (!((targetAction == "Sell" && context.AccountType != "Short")
                        || (targetAction == "Sell Short" && context.AccountType == "Short")
                        || targetAction == "Sell to Close" || targetAction == "Sell Shares" || targetAction == "Exchange Shares"))
                    {
                        context.OrderQuantity = 0;
                    }
                }
                //Action menu use case like TradeActions
                else
                {
                    //Any menu other than the closing sell actions, set qty to zero
                    if (!((targetAction == "Sell" && context.AccountType != "Short")
                        || (targetAction == "SellShort" && context.AccountType == "Short")
                        || targetAction == "SellToClose" || targetAction == "Sell Shares" || targetAction == "Exchange Shares"))
                    {
                        context.OrderQuantity = 0;
                    }
                }
            }
            //If position is short
            else if (context.OrderQuantity < 0)
            {
                //Context menu use case like buy/ sell etc
                if (!isTradeActionKey)
                {
                    //Any menu other than the closing buy actions, set qty to zero
                    if ((targetAction == "Buy" && context.AccountType != "Short")
                        || (targetAction == "Buy to Cover" && context.AccountType == "Short")
                        || targetAction == "Buy to Close")
                    {
                        context.OrderQuantity = Math.Abs(context.OrderQuantity);
                    }
                    else
                    {
                        context.OrderQuantity = 0;
                    }
                }
                //Action menu use case like TradeActions
                else
                {
                    //Any menu other than the closing buy actions, set qty to zero
                    if ((targetAction == "Buy" && context.AccountType != "Short")
                        || (targetAction == "BuyToCover" && context.AccountType == "Short")
                        || targetAction == "BuyToClose")
                    {
                        context.OrderQuantity = Math.Abs(context.OrderQuantity);
                    }
                    else
                    {
                        context.OrderQuantity = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the tradable action for an option action
        /// </summary>
        /// <param name="strategy">The strategy being queried</param>
        /// <returns>The option strategy used to determine what can be traded</returns>
        private OptionStrategy GetTradableStrategy(OptionStrategy strategy)
        {
            //Default will have same filtering rule no change
            OptionStrategy filterabaleStrategy = strategy;

            //Linked and inter linked actions are checked as vertical spread
            if (OptionStrategy.BuyToOpenSellToCloseInterLinked.Equals(strategy) || OptionStrategy.SellToOpenBuyToCloseLinkedCalendarSpread.Equals(strategy)
                || OptionStrategy.BuyToOpenSellToCloseLinkedCalendarSpread.Equals(strategy) || OptionStrategy.SellToOpenBuyToCloseInterLinked.Equals(strategy))
            {
                filterabaleStrategy = OptionStrategy.VerticalSpread;
            }
            else if (OptionStrategy.IronCondor.Equals(strategy))
            {
                // An iron condor is checked as sell-to-open, which needs level "B".
                filterabaleStrategy = OptionStrategy.SellToOpenBuyToClose;
            }
            else if (OptionStrategy.PutRatioSpread.Equals(strategy))
            {
                // A put ratio spread is checked as a linked vertical, which needs "B" with the
                // spread flag or "C" and above.
                filterabaleStrategy = OptionStrategy.BuyToOpenSellToCloseLinkedVerticalSpread;
            }

            return filterabaleStrategy;
        }

        /// <summary>
        /// Handler of the option settings command
        /// </summary>
        /// <param name="endpoint">setting tool name</param>
        private void LaunchOptionSettings(string endpoint)
        {
            // The settings dialog opens on the pane named, as the Set Alert and watch list tools
            // open it.
            ATModalWindow settingsWindow = ClassFactory.CreateInstance<ATModalWindow>("SettingsContainerView");
            if (settingsWindow.DataContext is IViewModel)
            {
                Context settingsContext = new Context();
                settingsContext["ViewName"] = endpoint;
                ((IViewModel)settingsWindow.DataContext).LocalContext = new List<Context> { settingsContext };
                ((IViewModel)settingsWindow.DataContext).ActivatePane();
            }
            settingsWindow.ShowDialog();
        }
        #endregion // Private Methods

        #region Public Methods

        /// <summary>
        /// Releases the event subscriptions and commands
        /// </summary>
        public void Dispose()
        {
            // Dispose detaches handlers and drops cached commands. Initialize restores the
            // handlers, and the commands are rebuilt on the next getter call.
            if (_defaultItem != null)
            {
                _defaultItem.PropertyChanged -= OnContextPropertyChanged;
            }

            if (_userConfig != null)
            {
                _userConfig.PropertyChanged -= OnUserConfigPropertyChanged;
            }

            if (AvailableStrategies != null)
            {
                // Removing a new delegate works because delegate equality compares target and
                // method, not the instance.
                AvailableStrategies.Filter -= new FilterEventHandler(AvailableOptionStrategiesFilter);
            }

            if (_availableResearchLinks != null)
            {
                _availableResearchLinks.Filter -= new FilterEventHandler(AvailableResearchLinksFilter);
            }

            if (_watchListService != null)
            {
                _watchListService.WatchListsChangedEvent -= new EventHandler(OnWatchListsChanged);
            }

            if (ChartMenu != null)
            {
                ChartMenu.SelectChart -= new EventHandler<ChartMenuEventArgs>(OnChartMenuSelectChart);
                ChartMenu.ChartPref = null;
                // Setting ChartMenu to null raises ChartMenu change, so bindings drop the old
                // menu.
                ChartMenu = null;
            }

            // _launchOptionAnalyticsCommand and _launchOptionAnalyticsFromActionMenuCommand are
            // not cleared here.
            _openTool = null;
            _openDefaultTradeTool = null;
            _openToolWithoutContext = null;
            _openOrReuseToolWithoutContext = null;
            _openDefaultTradeToolWithoutContext = null;
            _openOrReuseDefaultTradeToolWithoutContext = null;
            _openSettings = null;
            _launchInternationlTradeTicket = null;
            _launchResearchLink = null;
            _launchResearchLinkFromActionMenu = null;
            _launchBrowserCommand = null;
            _launchBrowserCommandWithContext = null;
            _onlineOptionAgreementCommand = null;
        }

        /// <summary>
        /// Subscribes the event handlers again and recreates the chart menu when needed
        /// </summary>
        public void Initialize()
        {
            if (_defaultItem != null)
            {
                // Removing before adding keeps each handler attached once, even if Initialize runs
                // without a prior Dispose.
                _defaultItem.PropertyChanged -= OnContextPropertyChanged;
                _defaultItem.PropertyChanged += OnContextPropertyChanged;
            }

            if (_userConfig != null)
            {
                _userConfig.PropertyChanged -= OnUserConfigPropertyChanged;
                _userConfig.PropertyChanged += OnUserConfigPropertyChanged;
            }

            if (AvailableStrategies != null)
            {
                AvailableStrategies.Filter -= new FilterEventHandler(AvailableOptionStrategiesFilter);
                AvailableStrategies.Filter += new FilterEventHandler(AvailableOptionStrategiesFilter);
            }

            if (_availableResearchLinks != null)
            {
                _availableResearchLinks.Filter -= new FilterEventHandler(AvailableResearchLinksFilter);
                _availableResearchLinks.Filter += new FilterEventHandler(AvailableResearchLinksFilter);
            }

            if (_watchListService != null)
            {
                _watchListService.WatchListsChangedEvent -= new EventHandler(OnWatchListsChanged);
                _watchListService.WatchListsChangedEvent += new EventHandler(OnWatchListsChanged);
            }

            // The chart menu is recreated only if Dispose cleared it. An existing menu keeps its
            // handler.
            if (ChartMenu == null)
            {
                ChartMenu = new ChartMenuItems();
                ChartMenu.SelectChart += new EventHandler<ChartMenuEventArgs>(OnChartMenuSelectChart);
            }
        }

        /// <summary>
        /// Gets a set of option strategies based on the input option level
        /// </summary>
        /// <param name="optionLevel">Option level (max level from all account)</param>
        /// <returns>List of strategies available</returns>
        public List<OptionStrategy> GetStrategiesBasedOnOptionLevel(string optionLevel, bool spreadEnabled, bool isContextMenuList = false)
        {
            //Option level N represents user will have one account atleast with no room for any strategy trade
            if (!optionLevel.Equals("N"))
            {
                // These fields stay set after the call. Later filter refreshes and
                // IsTradeStrategy-style rules see the last values passed.
                this._filterForContextMenu = isContextMenuList;
                this._optionLevel = optionLevel;
                this._spreadEnabled = spreadEnabled;

                //This will call custom filtering logic and return only available strategies
                this.AvailableStrategies.View.Refresh();

                // The refresh runs the filter at once, so the list reflects the arguments just
                // stored.
                return this.AvailableStrategies.View.Cast<OptionStrategy>().ToList();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets underlying asset of an Option
        /// </summary>
        /// <param name="option">Option symbol</param>
        /// <returns>Underlying asset symbol</returns>
        public static string GetUnderlyingFromOption(string option)
        {
            // Strings of 7 characters or fewer are returned unchanged. Longer ones keep characters
            // 1 to 6 with non-letters removed. For example, "xAB1C2Dz" gives "AB1C2D", which
            // becomes "ABCD".
            if (!string.IsNullOrEmpty(option) && option.Length > 7)
            {
                option = Regex.Replace(option.Substring(1, 6), "[^a-zA-Z]", string.Empty);
            }
            return option;
        }

        /// <summary>
        /// Collapse the context menu
        /// </summary>
        /// <param name="menuItem">menu item in context menu</param>
        public void CollapseContextMenu(RadMenuItem menuItem)
        {
            if (menuItem == null)
            {
                return;
            }

            RadContextMenu contextMenu = menuItem.Menu as RadContextMenu;

            if (contextMenu != null)
            {
                // Collapsing through the automation peer closes the menu, which does not close by
                // itself once a command runs.
                RadContextMenuAutomationPeer automationPeer = new RadContextMenuAutomationPeer(contextMenu);

                if (automationPeer != null)
                {
                    automationPeer.Collapse();
                }
            }
        }

        /// <summary>
        /// Set the trade actions and quantity
        /// </summary>
        /// <param name="scCode">SCCode</param>
        /// <param name="isBid">IsBid value</param>
        /// <param name="quantity">order quantity</param>
        /// <param name="accountType">account type</param>
        public void SetTradeActionsAndQuantity(string scCode, bool isBid, double quantity, string accountType)
        {
            // "O" selects option wording. A positive quantity with a bid closes the long position,
            // and a negative one with an ask closes the short.
            if (scCode == "O")
            {
                if (quantity > 0)
                {
                    this.BaseContext["ContextAction"] = isBid ? "Sell to Close" : "Buy to Open";
                }
                else if (quantity < 0)
                {
                    this.BaseContext["ContextAction"] = isBid ? "Sell to Open" : "Buy to Close";
                }
                else
                {
                    this.BaseContext["ContextAction"] = isBid ? "Sell to Open" : "Buy to Open";
                }
            }
            else
            {
                if (isBid)
                {
                    this.BaseContext["ContextAction"] = (accountType == "Short") ? "Sell Short" : "Sell";
                }
                else
                {
                    this.BaseContext["ContextAction"] = (accountType == "Short") ? "Buy to Cover" : "Buy";
                }
            }

            // Quantity is prefilled only to close. Long 100 on bid gives 100 and on ask gives 0;
            // short -50 on ask gives 50. Other account types always give 0.
            if ((quantity > 0 && (accountType == "Short" || accountType == "Cash" || accountType == "Margin")))
            {
                this.BaseContext.OrderQuantity = isBid ? quantity : 0;
            }
            else if ((quantity < 0 && (accountType == "Short" || accountType == "Cash" || accountType == "Margin")))
            {
                this.BaseContext.OrderQuantity = isBid ? 0 : Math.Abs(quantity);
            }
            else
            {
                this.BaseContext.OrderQuantity = 0;
            }
        }
        #endregion

        #region custom properties

        /// <summary>
        /// Open options agreement view
        /// </summary>
        public void OpenOptionAgreementView()
        {
            ATModalWindow modalWindow = ClassFactory.CreateInstance<ATModalWindow>("OptionAgreementView");
            // The dialog binds to this view model. It blocks until closed.
            modalWindow.DataContext = this;

            //Show the Modal Window as Modaltool
            modalWindow.ShowDialog();
        }

        /// <summary>
        /// Open User Level change request View
        /// </summary>
        public void OpenOptionLevelRequestView(bool forSingleAccount = false)
        {
            ATModalWindow modalWindow = ClassFactory.CreateInstance<ATModalWindow>("OptionLevelRequestView");
            // Set before the dialog opens so its binding reads the right message mode.
            this.ShowOptLevelMessageForSinglAccount = forSingleAccount;
            modalWindow.DataContext = this;

            //Show the Modal Window as Modaltool
            modalWindow.ShowDialog();
        }

        /// <summary>
        /// Determines the Order Action to update context
        /// based on whether its a TradeOrder or Closing Trade.
        /// </summary>
        /// <param name="secType">Security Type</param>
        /// <param name="quantity">Quantity</param>
        /// <param name="isClosingTrade">IsClosingTrade</param>
        /// <param name="contextItem">[Optional]ContextItem to Update. If not specified, the base context is updated</param>
        public void SetMLOAction(SecurityType secType, long quantity, bool isClosingTrade, Context contextItem = null)
        {
            // With no item given, the shared default context is changed.
            contextItem = contextItem ?? this.BaseContext;

            if (isClosingTrade)
            {
                if (secType == SecurityType.OptionLeg)
                {
                    // For options, a positive quantity means a long position. Closing it sells and
                    // opening buys; negative is the reverse. Non-options always get plain "Sell"
                    // or "Buy".
                    contextItem["MLOAction"] = quantity > 0 ? "Sell to Close" : "Buy to Close";
                }
                else
                {
                    contextItem["MLOAction"] = "Sell";
                }
            }
            else
            {
                if (secType == SecurityType.OptionLeg)
                {
                    contextItem["MLOAction"] = quantity > 0 ? "Buy to Open" : "Sell to Open";
                }
                else
                {
                    contextItem["MLOAction"] = "Buy";
                }
            }
        }

        #endregion

        #region IWatchListService methods

        /// <summary>
        /// method to create a WatchList request on adding symbol to Custom WatchList
        /// </summary>
        /// <param name="watchListName">watchListName which to be used to created a request object</param>
        /// <returns>request</returns>
        WatchListRequest CreateAddWatchListRequest(string watchListName)
        {
            WatchListRequest watchListRequest = null;

            // Matches the watch list by its exact name, which the caller takes from the menu
            // header.
            WatchList watchList = _readOnlyCustomWatchList.Where(v => v.Name == watchListName).FirstOrDefault();

            if (watchList != null)
            {
                // A list holds at most 50 symbols. At 50, a warning is shown and null is returned,
                // so nothing is sent.
                if (watchList.WatchListItems.Count < 50)
                {
                    // create watchlist item
                    var watchListItem = new WatchListItem { Symbol = BaseContext.Symbol};
                    // The symbol is added to the service's own list object before the request is
                    // sent, so the local list shows it even if the add fails.
                    watchList.WatchListItems.Add(watchListItem);

                    // create request
                    watchListRequest = new WatchListRequest { Operation = WatchListOperationType.Add, WatchList = watchList };
                }
                else
                {
                    //Alert warning
                    ATMessageWindow messageWindow = new ATMessageWindow("", "This watch list contains the maximum allowed 50 symbols. \nPlease select another watch list.", MessageButtonType.OK, MessageIconType.None);
                    messageWindow.ShowDialog();
                }
            }

            return watchListRequest;
        }

        #endregion

        #region Setter Properties

        /// <summary>
        /// Setter callback when WatchList Request is updated back on response recived from success
        /// and delivering watchListData using WatchListService
        /// </summary>
        /// <param name="customWatchList">customWatchList comes from WatchListService</param>
        public void SetCustomWatchListNames(ReadOnlyObservableCollection<WatchList> customWatchList)
        {
            List<string> customWatchListNames = new List<string>();
            // A null collection throws here. Callers pass the service result or the event sender.
            foreach (WatchList watchList in customWatchList)
            {
                customWatchListNames.Add(watchList.Name);
            }
            // Names are sorted so menu order does not depend on service order.
            customWatchListNames.Sort();
            this.CustomWatchList = customWatchListNames;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets/Sets the CustomWatchList
        /// </summary>
        public List<string> CustomWatchList
        {
            get
            {
                return _customWatchList;
            }
            set
            {
                // Reference comparison. SetCustomWatchListNames always builds a new list, so every
                // refresh raises these events.
                if(_customWatchList != value)
                {
                    _customWatchList = value;
                    RaisePropertyChanged(CustomWatchListEventArgs);
                    RaisePropertyChanged(IsCustomWatchListAvailableEventArgs);
                    RaisePropertyChanged(IsPostionWatchListsAvailabletEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether Custom Watch List is Available or not
        /// </summary>
        public bool IsWatchListAvailable
        {
            get
            {
                SecurityType secType = this.GetFirstContextSecurityType();

                // CustomWatchList is null until the first watch-list response arrives. Until then,
                // no watch list is available.
                if (CustomWatchList != null && CustomWatchList.Count > 0 && !string.IsNullOrWhiteSpace(BaseContext.Symbol)
                    && (secType == SecurityType.Eqty || secType == SecurityType.OptionLeg
                    || secType == SecurityType.Mutual || secType == SecurityType.Index
                    || secType == SecurityType.Etf || secType == SecurityType.IntlEqty))
                {
                    // Adding to a watch list is offered only for one selected security.
                    return !IsMultipleContext; //We need add to watch list only to single context menu not for multiple context
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Position's column have any custumWatchList
        /// </summary>
        public bool IsPostionWatchListsAvailable { get { return this.GetFirstContextIsCurrentWatchListAccount() && this.IsWatchListAvailable; } }
        
        /// <summary>
        /// represents available option levels based on user accounts
        /// Value would be max of the available option levels in users all account
        /// </summary>
        private string _highestOptionLevel = string.Empty;

        /// <summary>
        /// Dependencyproperties for a propertyChange should notify UI
        /// </summary>
        private static PropertyChangedEventArgs[] OptionPropertiesRaiseEventArgs = {OptionStrategiesAvailableChangedEventArgs, IsTradeStrategyEnabledChangedEventArgs };
        /// <summary>
        /// Dependencyproperties for a symbol change should notify UI
        /// </summary>
        private static PropertyChangedEventArgs[] SecurityTypeChangedEventArgs  = { IsBuyEnabledInActionMenuChangedEventArgs, IsSellEnabledInActionMenuChangedEventArgs,
                                                                                 IsBuyToCoverSellShortEnabledInActionMenuChangedEventArgs, IsOptionChainEnableChangedEventArgs, IsFindPosInAccountValidChangedEventArgs, IsMutualFundOrMoneyMarketOnlyChangedEventArgs, IsEquityOnlyChangedEventArgs,
                                                                                 IsMutualFundOnlyChangedEventArgs, IsOptionOnlyChangedEventArgs, IsNotIndexTypeChangedEventArgs, IsDirectedTradeEnabledChangedEventArgs, IsOptionOrEquityOnlyChangedEventArgs, 
                                                                                 IsOptionOrEquityOrInternationalOnlyChangedEventArgs, IsInternationalChangedEventArgs, IsBuyEnabledChangedEventArgs, IsSellToOpenBuyToCloseEnabledChangedEventArgs, 
                                                                                 IsBuyToOpenSellToCloseEnabledChangedEventArgs, IsBuyToCoverSellShortEnabledInContextMenuChangedEventArgs, IsTradeStrategyEnabledChangedEventArgs, IsResearchAvailableInContextMenuChangedEventArgs, 
                                                                                 IsResearchAvailableInHistoryContextMenuChangedEventArgs, IsOptionAnalyticsAvailableInContextMenuChangedEventArgs, IsOptionAnalyticsAvailableChangedEventArgs,
                                                                                 IsResearchAvailableInActionMenuChangedEventArgs, IsChartingAvailableInContextMenuChangedEventArgs, AreToolsEnabledChangedEventArgs, IsMutualFundOrMoneyMarketOnlyInContextMenuChangedEventArgs,
                                                                                 IsInternationalInContextMenuChangedEventArgs, IsBuyEnabledInContextMenuChangedEventArgs, IsTradeStrategyEnabledInContextMenuChangedEventArgs, IsSetPriceAlertEnabledInContextMenuChangedEventArgs, 
                                                                                 IsSellToOpenBuyToCloseEnabledInContextMenuChangedEventArgs, IsBuyToOpenSellToCloseEnabledInContextMenuChangedEventArgs, ResearchLinksEventArgs, IsCustomWatchListAvailableEventArgs, IsPostionWatchListsAvailabletEventArgs };
        /// <summary>
        /// Dependencyproperties for Adding symbol to ContextList collection
        /// </summary>
        private static PropertyChangedEventArgs[] ContextListChangedEventArgs = { IsEquityOnlyChangedEventArgs, IsOptionOnlyChangedEventArgs, IsMutualFundOrMoneyMarketOnlyInContextMenuChangedEventArgs,
                                                                                  IsInternationalInContextMenuChangedEventArgs, IsBuyEnabledInContextMenuChangedEventArgs, IsBuyToCoverSellShortEnabledInContextMenuChangedEventArgs, IsTradeStrategyEnabledInContextMenuChangedEventArgs, IsSetPriceAlertEnabledInContextMenuChangedEventArgs,
                                                                                  IsSellToOpenBuyToCloseEnabledInContextMenuChangedEventArgs, IsBuyToOpenSellToCloseEnabledInContextMenuChangedEventArgs, IsMultipleContextChangedEventArgs, IsResearchAvailableInContextMenuChangedEventArgs, 
                                                                                  IsResearchAvailableInHistoryContextMenuChangedEventArgs, IsChartingAvailableInContextMenuChangedEventArgs, IsOptionAnalyticsAvailableInContextMenuChangedEventArgs,
                                                                                  IsOptionAnalyticsAvailableChangedEventArgs, IsCustomWatchListAvailableEventArgs, IsPostionWatchListsAvailabletEventArgs };
        /// <summary>
        /// Dependencyproperties for a positions change
        /// </summary>
        private static PropertyChangedEventArgs[] PositionPropertiesRaiseEventArgs = { PositionsCollectionBySymbolChangedEventArgs, IsFindPosInAccountValidChangedEventArgs }; 
        #endregion
    }
}
