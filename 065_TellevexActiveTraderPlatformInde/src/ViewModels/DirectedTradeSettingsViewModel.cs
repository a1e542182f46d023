/*
 * Loads the tradable accounts, requests stock and option marketplace route lists for the first
 * account, and turns each reply into combo-box lists for directed-trade settings. The account
 * reply triggers two route requests through the trade service, and each route reply is handled by
 * OnMarketPlaceDataReceived. That handler removes duplicates, sorts the routes and adds
 * placeholder and AUTO entries, then hands the lists to the stock or option preset objects. Once
 * both replies have succeeded, the stored preferences are matched against those lists to restore
 * the selections. UpdatePreference writes the current selections back into the same preferences
 * object and then sends a request to the preference service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DirectedTradeSettingsViewModel:ValidatingObservableObject, ISettingsViewModel
    {
        /// <summary>
        /// Name of the synthetic route appended to the stock list. When it is chosen as the stock
        /// default route, the per-exchange default routes are used and saved; otherwise they are
        /// not.
        /// </summary>
        private const string ROUTEBYEXCHANGES = "By Exchange";
        /// <summary>
        /// The three values below are compared with MarketplaceData.ExchangeName to sort stock
        /// routes into the NASDAQ, NYSE and AMEX lists. An unmatched exchange name puts the route
        /// in none of them.
        /// </summary>
        private const string NASDAQEXCHANGESYMBOL = "#NASD#";
        private const string NYSEEXCHANGESYMBOL = "#NYSE#";
        private const string AMEXEXCHANGESYMBOL = "#OTHER#";
        /// <summary>
        /// Marketplace name that every route list is made to contain, with IsMarketAccepted forced
        /// to true.
        /// </summary>
        private const string AUTO_MARKETPLACE = "AUTO";
        private const int MAX_PRESETS = 6;

        #region Public Members
            
        #region Import

        /// <summary>
        /// Set by property import. It is used only at the end of UpdatePreference.
        /// </summary>
        [Import]
        public IPreferenceService PreferenceService { get; set; }
        /// <summary>
        /// Also assigned in the constructor, so route requests made during construction can reach
        /// it.
        /// </summary>
        [Import]
        public Lazy<ITradeService> TradeService { get; set; }

        #endregion Import
        #region ViewModel Members

        private BookColorSchemesItem _selectedColorScheme;
        /// <summary>
        /// Raises a change only when the reference differs. The constructor sets the backing field
        /// directly without notification, and preference loading can set it to null when no scheme
        /// key matches the stored string.
        /// </summary>
        public BookColorSchemesItem SelectedColorScheme
        {
            get { return _selectedColorScheme; }
            set
            {
                if (_selectedColorScheme != value)
                {
                    _selectedColorScheme = value;
                    RaisePropertyChanged(SelectedColorSchemeChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Holds the selected stock routes, book quantity and click action.
        /// InitializeDirectedTradePreferences fills it, and UpdatePreference reads it back.
        /// </summary>
        public DepthOfBookSettings StockDefaults { get; set; }
        public DepthOfBookSettings OptionDefaults { get; set; }

        /// <summary>
        /// These lists stay null until the matching route reply succeeds. Their setters raise
        /// nothing; notification comes from the grouped RaisePropertyChanged calls in
        /// OnMarketPlaceDataReceived.
        /// </summary>
        public List<MarketplaceData> DefaultRouteList { get; set; }
        public List<MarketplaceData> OptionRouteList { get; set; }
        public List<MarketplaceData> NASDAQRouteList { get; set; }
        public List<MarketplaceData> NYSERouteList { get; set; }
        public List<MarketplaceData> AMEXRouteList { get; set; }

        private List<Account> _accounts;
        public List<Account> Accounts
        {
            get { return _accounts; }
            set
            {
                if (_accounts != value)
                {
                    _accounts = value;
                    RaisePropertyChanged(AccountsChangedEventArgs);
                }
            }
        }

        public List<BookColorSchemesItem> DepthOfBookColorSchemes
        {
            get { return Trade.DepthOfBookColorSchemes; }
        }

        public List<BookActionsItem> BookClickActions
        {
            get { return Trade.BookClickActions; }
        }

        public List<string> BookSortOrders { get { return _bookSortOrder; } }

        /// <summary>
        /// A fixed pair of sort choices. The second string has the same text as ROUTEBYEXCHANGES
        /// but is a separate literal.
        /// </summary>
        List<string> _bookSortOrder = new List<string>() { "By Price", "By Exchange" };

        public List<BookActionsItem> OptionsBookClickActions
        {
            get { return Trade.OptionsBookClickActions; }
        }

        /// <summary>
        /// Raises a change only on a real change. The shown code sets it only to true, when some
        /// loaded account has IsOptionAgree.
        /// </summary>
        public bool CanCustomerTradeOption
        {
            get { return _canCustomerTradeOption; }
            set
            {
                if (_canCustomerTradeOption != value)
                {
                    _canCustomerTradeOption = value;
                    RaisePropertyChanged("CanCustomerTradeOption");
                }
            }
        }

        private bool _reserveEnabled;
        /// <summary>
        /// Unlike the reference-typed properties above, the four order-type flags below raise a
        /// change on every set, even when the value is the same.
        /// </summary>
        public bool IsReserveOrderEnabled
        {
            get { return _reserveEnabled; }
            set
            {
                _reserveEnabled = value;
                RaisePropertyChanged(IsReserveOrderEnabledChangedEventArgs);
            }
        }

        private bool _discretionaryEnabled;
        public bool IsDiscretionaryOrderEnabled
        {
            get { return _discretionaryEnabled; }
            set
            {
                _discretionaryEnabled = value;
                RaisePropertyChanged(IsDiscretionaryOrderEnabledChangedEventArgs);
            }
        }

        private bool _peggedEnabled;
        public bool IsPeggedOrderEnabled
        {
            get { return _peggedEnabled; }
            set
            {
                _peggedEnabled = value;
                RaisePropertyChanged(IsPeggedOrderEnabledChangedEventArgs);
            }
        }

        private bool _nonDisplayEnabled;
        public bool IsNonDisplayOrderEnabled
        {
            get { return _nonDisplayEnabled; }
            set
            {
                _nonDisplayEnabled = value;
                RaisePropertyChanged(IsNonDisplayOrderEnabledChangedEventArgs);
            }
        }

        private Trade _directedTrade;
        public Trade DirectedTrade
        {
            get { return _directedTrade; }
            set
            {
                if (_directedTrade != value)
                {
                    _directedTrade = value;
                    RaisePropertyChanged(DirectedTradeChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Built in the constructor. It receives the stock route lists and is initialized from
        /// InitializeDirectedTradePreferences once both replies are in.
        /// </summary>
        private DTShortcutSettings _stockPresets;
        public DTShortcutSettings StockPresets
        {
            get { return _stockPresets; }
            set
            {
                if (_stockPresets != value)
                {
                    _stockPresets = value;
                    RaisePropertyChanged(StockPresetsChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Built in the constructor. It receives the option route list and is initialized as soon
        /// as the option reply succeeds.
        /// </summary>
        private DTShortcutSettings _optionPresets;
        public DTShortcutSettings OptionPresets
        {
            get { return _optionPresets; }
            set
            {
                if (_optionPresets != value)
                {
                    _optionPresets = value;
                    RaisePropertyChanged(OptionPresetsChangedEventArgs);
                }
            }
        }
 
        #endregion ViewModel Members

        #endregion Public Members

        #region Private Member Variables
            
        /// <summary>
        /// Source of the stored selections at load time and target of the writes in
        /// UpdatePreference. When it is null, both of those do nothing.
        /// </summary>
        IDirectedTradePreferences _directedTradePreferences;
        IAccountService _accountService;
        private bool _canCustomerTradeOption;
        #endregion Private Member Variables

        #region CTOR
        [ImportingConstructor]
        public DirectedTradeSettingsViewModel(IAccountService accountService,
                                               IDirectedTradePreferences directedTradePreference,
                                               Lazy<ITradeService> tradeService)
        {
            // The account service may answer from its cache within LoadAccounts, whose route
            // requests go through the trade service before MEF sets the property import.
            TradeService = tradeService;
            // Both preset objects share the same preferences instance. The flag is false for the
            // one stored as StockPresets and true for the one stored as OptionPresets.
            _stockPresets = new DTShortcutSettings(directedTradePreference, false);
            _optionPresets = new DTShortcutSettings(directedTradePreference,true);
            _accountService = accountService;
            _directedTradePreferences = directedTradePreference;
            // Needs at least one color scheme. The default is the first entry, set without a
            // change notification.
            _selectedColorScheme = Trade.DepthOfBookColorSchemes[0];
            StockDefaults = new DepthOfBookSettings();
            OptionDefaults = new DepthOfBookSettings();
            // Starts the whole chain: the accounts callback sends the route requests, and those
            // replies fill the lists.
            LoadAccounts();
            // One shared placeholder instance that OnMarketPlaceDataReceived puts at index 0 of
            // every route list, so the same object appears in several lists.
            _noneSelectedMarket = new MarketplaceData(){Marketplace = "None Selected",MarketplaceFullName = "None Selected"};
            UseExplicitValidation = true;
        }

        #endregion CTOR

        #region Private Methods

        /// <summary>
        /// A null account sends nothing. In that case no route list ever arrives and the stored
        /// preferences are never applied. The request carries the option flag so the reply handler
        /// can tell the two replies apart.
        /// </summary>
        private void RequestMarketData(Account account, bool isDirectedOption = false)
        {
            if (account != null)
            {
                var request = new MarketplaceDataRequest { AccountNumber = account.Number, Symbol = string.Empty, IsOptionRequest = isDirectedOption };
                new Request<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>>(request,
                                                                                                 OnMarketPlaceDataReceived).
                    Invoke(TradeService.Value);
            }
        }
        
        /// <summary>
        /// Any status other than Success is ignored, which leaves the previous lists and selections
        /// as they were.
        /// </summary>
        private void OnMarketPlaceDataReceived(Response<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>> response)
        {
            if (response.Result.Status == ResponseStatusCode.Success)
            {
                // Synthetic "By Exchange" route. It accepts only limit orders, with AON, DNR and
                // short selling allowed. It is added only to the stock list, at the very end.
                var directedRouteListAUTO = new MarketplaceData()
                    {
                        Marketplace = ROUTEBYEXCHANGES,
                        MarketplaceFullName = ROUTEBYEXCHANGES,
                        IsMarketAccepted = false,
                        IsStopLimitAccepted = false,
                        IsTrailingStopAccepted = false,
                        IsTrailingLimitAccepted = false,
                        IsReserveAccepted = false,
                        IsDiscretionaryAccepted = false,
                        IsShownAfterHours = false,
                        IsShownPremarket = false,
                        IsIocAvailable = false,
                        IsLimitAccepted = true,
                        IsAonAvailable = true,
                        IsDnrAvailable = true,
                        CanSellShort = true
                    };

                List<MarketplaceData> finaltrades = response.Result.Response;
                // Duplicates are matched by Marketplace name, and Distinct keeps the first
                // occurrence. For example, [ARCA, AUTO, ARCA] becomes [ARCA, AUTO] before sorting.
                var tradesdistinct = finaltrades.Distinct(new MarketPlaceEqualityComparer()).ToList();
                Trade.SortRoutes(tradesdistinct);
                // An existing AUTO entry keeps its sorted position and is changed in place, and
                // that object is also in the raw reply list. A missing AUTO is created and put
                // first. After the insert below, the order is None Selected, AUTO, then the sorted
                // routes.
                var autoMarket = tradesdistinct.Where(r => r.Marketplace == AUTO_MARKETPLACE).FirstOrDefault();
                if (autoMarket != null)
                    autoMarket.IsMarketAccepted = true;
                else
                {
                    autoMarket = new MarketplaceData()
                    {
                        Marketplace = AUTO_MARKETPLACE,
                        MarketplaceFullName = AUTO_MARKETPLACE,
                        IsMarketAccepted = true
                    };
                    tradesdistinct.Insert(0, autoMarket);
                }

                // Index 0 is always the placeholder, in this list and in the per-exchange lists
                // below.
                tradesdistinct.Insert(0, _noneSelectedMarket);

                var nasdaqTrades = new List<MarketplaceData>();
                var nyseTrades = new List<MarketplaceData>();
                var amexTrades = new List<MarketplaceData>();

                // Walks the raw reply rather than the deduplicated list, so an exchange list can
                // hold two entries with the same name. These lists are built for option replies
                // too but are used only in the stock branch.
                foreach (var item in finaltrades)
                {
                    switch (item.ExchangeName)
                    {
                        case NASDAQEXCHANGESYMBOL:
                            nasdaqTrades.Add(item);
                            break;
                        case NYSEEXCHANGESYMBOL:
                            nyseTrades.Add(item);
                            break;
                        case AMEXEXCHANGESYMBOL:
                            amexTrades.Add(item);
                            break;
                    }
                }
                
                // Each list is sorted first and only then given the placeholder, so index 0 stays
                // "None Selected". InitializeDirectedTradePreferences relies on this when no
                // exchange routing is chosen.
                Trade.SortRoutes(nasdaqTrades);
                nasdaqTrades.Insert(0, _noneSelectedMarket);
                Trade.SortRoutes(nyseTrades);
                nyseTrades.Insert(0, _noneSelectedMarket);
                Trade.SortRoutes(amexTrades);
                amexTrades.Insert(0, _noneSelectedMarket);

                // The option list gets each entry passed through Trade.SetMarketPlaceData and has
                // no "By Exchange" entry. The same list instance is shared by OptionRouteList and
                // both option preset fields.
                if (response.Params.IsOptionRequest)
                {
                    foreach (MarketplaceData marketplace in tradesdistinct)
                    {
                        Trade.SetMarketPlaceData(marketplace);
                    }

                    OptionRouteList = tradesdistinct;
                    OptionPresets.DirectedTrade.CurrentMarketplaceData = tradesdistinct;
                    OptionPresets.DefaultRouteList = tradesdistinct;
                    // Option presets are initialized here, once their lists are set. Stock presets
                    // wait for InitializeDirectedTradePreferences.
                    OptionPresets.InitializePresets();
                    RaisePropertyChanged(OptionRouteListChangedEventArgs);
                }
                else
                {
                    // Appended after the sort and the inserts, so "By Exchange" is always the last
                    // stock route.
                    tradesdistinct.Add(directedRouteListAUTO);
                    DefaultRouteList = tradesdistinct;

                    // The stock preset's DirectedTrade data and DefaultRouteList share this same
                    // list instance with DefaultRouteList.
                    StockPresets.DirectedTrade.CurrentMarketplaceData = tradesdistinct;
                    StockPresets.DefaultRouteList = DefaultRouteList;

                    NASDAQRouteList = nasdaqTrades;
                    StockPresets.NASDAQRouteList = NASDAQRouteList;

                    NYSERouteList = nyseTrades;
                    StockPresets.NYSERouteList = NYSERouteList;

                    AMEXRouteList = amexTrades;
                    StockPresets.AMEXRouteList = AMEXRouteList;

                    // Raises all six names grouped in RoutesPropertyChangedEventArgs at once,
                    // including both preset properties.
                    RaisePropertyChanged(RoutesPropertyChangedEventArgs);
                }

                // Initialize it after marketplacedata is filled.
                if (OptionRouteList != null && DefaultRouteList != null)
                {
                    // Runs when the second of the two replies succeeds, in either order. A later
                    // successful reply runs it again and re-applies the stored preferences over
                    // the current selections.
                    InitializeDirectedTradePreferences();
                }

            }
        }

        private MarketplaceData _noneSelectedMarket;

        /// <summary>
        /// Sends a parameterless account request, with OnAccoutRequestComplete as the callback.
        /// </summary>
        private void LoadAccounts()
        {
            var request = new Request<object, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<Account>>>(null, OnAccoutRequestComplete);
            request.Invoke(_accountService);           
        }

        /// <summary>
        /// A null or empty reply is ignored. Accounts that are not tradable or are hidden are
        /// dropped. Initialize runs even if that filter leaves no accounts, and then no route
        /// request is sent.
        /// </summary>
        void OnAccoutRequestComplete(Response<object, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<Account>>> response)
        {
            if (response.Result != null && response.Result.Response != null && response.Result.Response.Count > 0)
            {
                Accounts = response.Result.Response.Where(a => a.IsTradable && !a.Indicators.IsHidden).ToList();               
                Initialize();
                if (Accounts != null && Accounts.Count > 0)
                {
                    // A single option-agreed account is enough to enable option trading in the
                    // view.
                    if (Accounts.Any(acct => acct.Indicators.IsOptionAgree))
                    {
                        CanCustomerTradeOption = true;
                    }
                }
            }
        }


        /// <summary>
        /// Initializes the combo boxes and the corresponding collections for book coloring ,general
        /// depth of book settings and option depth of book settings 
        /// </summary>
        private void InitializeDirectedTradePreferences()
        {
            // Each stored string is matched against Key.ToString() or Marketplace. An unmatched
            // color scheme or route becomes null, while an unmatched click action falls back to
            // the first one. For example, stored stock route "By Exchange" with stored NYSE route
            // "X" absent from the list gives NYSEDefaultRoute null.
            if (_directedTradePreferences != null)
            {
                SelectedColorScheme = Trade.DepthOfBookColorSchemes.FirstOrDefault(c => (c.Key).ToString() == _directedTradePreferences.BookColorScheme);
                StockDefaults.MaxBookQuantity = _directedTradePreferences.StockMaxBookQuantity;
                StockDefaults.DefaultRoute = DefaultRouteList.FirstOrDefault(r => r.Marketplace == _directedTradePreferences.StockDefaultRoute);
                StockDefaults.SelectedBookClickAction = Trade.BookClickActions.FirstOrDefault(a => (a.Key).ToString() == _directedTradePreferences.StockBookClickAction) ?? Trade.BookClickActions.First();
                if (StockDefaults.DefaultRoute != null && StockDefaults.DefaultRoute.Marketplace.Equals(ROUTEBYEXCHANGES))
                {
                    StockDefaults.NASDAQDefaultRoute = NASDAQRouteList.FirstOrDefault(r => r.Marketplace == _directedTradePreferences.StockNASDAQDefaultRoute);
                    StockDefaults.NYSEDefaultRoute = NYSERouteList.FirstOrDefault(r => r.Marketplace == _directedTradePreferences.StockNYSEDefaultRoute);
                    StockDefaults.AmexDefaultRoute = AMEXRouteList.FirstOrDefault(r => r.Marketplace == _directedTradePreferences.StockAmexDefaultRoute);
                }
                else
                {
                    // When the stock default route is not "By Exchange", or was not found, each
                    // exchange route is reset to the placeholder at index 0 and the stored
                    // exchange routes are ignored.
                    StockDefaults.NASDAQDefaultRoute = NASDAQRouteList[0];
                    StockDefaults.NYSEDefaultRoute = NYSERouteList[0];
                    StockDefaults.AmexDefaultRoute = AMEXRouteList[0];
                }
                OptionDefaults.MaxBookQuantity = _directedTradePreferences.OptionMaxBookQuantity;
                OptionDefaults.SelectedBookClickAction = Trade.OptionsBookClickActions.FirstOrDefault(a => (a.Key).ToString() == _directedTradePreferences.OptionBookClickAction) ?? Trade.OptionsBookClickActions.First(); ;
                OptionDefaults.SelectedBookSortBy = _directedTradePreferences.BookSortBy;
                OptionDefaults.DefaultRoute = OptionRouteList.FirstOrDefault(r => r.Marketplace == _directedTradePreferences.OptionsDefaultRoute);
                IsDiscretionaryOrderEnabled = _directedTradePreferences.IsDiscretionaryEnabled;
                IsNonDisplayOrderEnabled = _directedTradePreferences.IsNonDisplayEnabled;
                IsPeggedOrderEnabled = _directedTradePreferences.IsPeggedEnabled;
                IsReserveOrderEnabled = _directedTradePreferences.IsReserveEnabled;
                // Only the stock presets are initialized here; the option presets were initialized
                // in the option reply.
                StockPresets.InitializePresets();
                // Runs last, after every selection above has been assigned.
                ClearAllErrors();
            }
        }

        #endregion Private Methods

        #region Protected Methods

        /// <summary>
        /// Both requests go to the same first account. The stock request is sent first, but the
        /// replies are handled in whatever order they come back.
        /// </summary>
        protected void Initialize()
        {
            RequestMarketData(Accounts.FirstOrDefault());
            RequestMarketData(Accounts.FirstOrDefault(), true);
        }

        #endregion Protected Methods

        #region ISettingsViewModel Members

        /// <summary>
        /// Returns false only when there is no preferences object. Null selections are stored as
        /// empty strings. If the stock default route is null, the stock route fields keep their old
        /// values. If it is anything other than "By Exchange", the three exchange routes are
        /// cleared.
        /// </summary>
        public bool UpdatePreference()
        {
            if (_directedTradePreferences != null)
            {
                _directedTradePreferences.BookColorScheme = (SelectedColorScheme != null) ? SelectedColorScheme.Key.ToString() : string.Empty;
                _directedTradePreferences.StockMaxBookQuantity = StockDefaults.MaxBookQuantity;
                _directedTradePreferences.StockBookClickAction = (StockDefaults.SelectedBookClickAction != null) ? (StockDefaults.SelectedBookClickAction.Key).ToString() : string.Empty;
                if (StockDefaults.DefaultRoute != null)
                {
                    _directedTradePreferences.StockDefaultRoute = StockDefaults.DefaultRoute.Marketplace;
                    if (StockDefaults.DefaultRoute.Marketplace.Equals(ROUTEBYEXCHANGES))
                    {
                        _directedTradePreferences.StockNASDAQDefaultRoute = StockDefaults.NASDAQDefaultRoute != null ? StockDefaults.NASDAQDefaultRoute.Marketplace : string.Empty;
                        _directedTradePreferences.StockNYSEDefaultRoute = StockDefaults.NYSEDefaultRoute != null ? StockDefaults.NYSEDefaultRoute.Marketplace : string.Empty;
                        _directedTradePreferences.StockAmexDefaultRoute = StockDefaults.AmexDefaultRoute != null ? StockDefaults.AmexDefaultRoute.Marketplace : string.Empty;
                    }
                    else
                    {
                        _directedTradePreferences.StockNASDAQDefaultRoute = string.Empty;
                        _directedTradePreferences.StockNYSEDefaultRoute = string.Empty;
                        _directedTradePreferences.StockAmexDefaultRoute = string.Empty;
                    }
                }
                _directedTradePreferences.OptionMaxBookQuantity = OptionDefaults.MaxBookQuantity;
                _directedTradePreferences.OptionBookClickAction = (OptionDefaults.SelectedBookClickAction != null) ? (OptionDefaults.SelectedBookClickAction.Key).ToString() : string.Empty;
                _directedTradePreferences.BookSortBy = OptionDefaults.SelectedBookSortBy;
                _directedTradePreferences.OptionsDefaultRoute = OptionDefaults.DefaultRoute != null ? OptionDefaults.DefaultRoute.Marketplace : string.Empty;
                _directedTradePreferences.IsDiscretionaryEnabled = IsDiscretionaryOrderEnabled;
                _directedTradePreferences.IsNonDisplayEnabled = IsNonDisplayOrderEnabled;
                _directedTradePreferences.IsPeggedEnabled = IsPeggedOrderEnabled;
                _directedTradePreferences.IsReserveEnabled = IsReserveOrderEnabled;
                // Each preset object writes its own part into the shared preferences object before
                // the save request is sent.
                StockPresets.UpdatePreferences();
                OptionPresets.UpdatePreferences(); 
                // A parameterless request with no callback. The method returns true without
                // waiting for its result.
                var stockrequest = new Request<object, ResponseWrapper<bool>>();
                stockrequest.Invoke(PreferenceService);
                return true;
            }
            return false;
        }


        /// <summary>
        /// No validation gates applying these settings.
        /// </summary>
        public bool CanApply()
        {
            return true;
        }

        #endregion ISettingsViewModel Members

        /// <summary>
        /// Compares routes only by Marketplace name. Entries must have a non-null Marketplace,
        /// because GetHashCode calls into it.
        /// </summary>
        private class MarketPlaceEqualityComparer : IEqualityComparer<MarketplaceData>
        {
            public bool Equals(MarketplaceData x, MarketplaceData y)
            {
                return (x.Marketplace == y.Marketplace);
            }
            public int GetHashCode(MarketplaceData obj)
            {
                return (obj.Marketplace.GetHashCode());
            }
        }


        /// <summary>
        /// Cached event-args instances, reused on every notification instead of being allocated
        /// each time.
        /// </summary>
        private static PropertyChangedEventArgs DefaultRouteListChangedEventArgs = new PropertyChangedEventArgs("DefaultRouteList");
        private static PropertyChangedEventArgs NASDAQRouteListChangedEventArgs = new PropertyChangedEventArgs("NASDAQRouteList");
        private static PropertyChangedEventArgs NYSERouteListChangedEventArgs = new PropertyChangedEventArgs("NYSERouteList");
        private static PropertyChangedEventArgs AMEXRouteListChangedEventArgs = new PropertyChangedEventArgs("AMEXRouteList");
        private static PropertyChangedEventArgs StockPresetsChangedEventArgs = new PropertyChangedEventArgs("StockPresets");
        private static PropertyChangedEventArgs OptionPresetsChangedEventArgs = new PropertyChangedEventArgs("OptionPresets");
        /// <summary>
        /// The set raised together after a stock reply. OptionRouteList is raised on its own after
        /// an option reply.
        /// </summary>
        private static PropertyChangedEventArgs[] RoutesPropertyChangedEventArgs = new[] { DefaultRouteListChangedEventArgs, NASDAQRouteListChangedEventArgs, NYSERouteListChangedEventArgs, AMEXRouteListChangedEventArgs, StockPresetsChangedEventArgs, OptionPresetsChangedEventArgs };

        private static PropertyChangedEventArgs SelectedColorSchemeChangedEventArgs = new PropertyChangedEventArgs("SelectedColorScheme");
        private static PropertyChangedEventArgs AccountsChangedEventArgs = new PropertyChangedEventArgs("Accounts");

        private static PropertyChangedEventArgs IsReserveOrderEnabledChangedEventArgs = new PropertyChangedEventArgs("IsReserveOrderEnabled");
        private static PropertyChangedEventArgs IsDiscretionaryOrderEnabledChangedEventArgs = new PropertyChangedEventArgs("IsDiscretionaryOrderEnabled");
        private static PropertyChangedEventArgs IsPeggedOrderEnabledChangedEventArgs = new PropertyChangedEventArgs("IsPeggedOrderEnabled");
        private static PropertyChangedEventArgs IsNonDisplayOrderEnabledChangedEventArgs = new PropertyChangedEventArgs("IsNonDisplayOrderEnabled");

        private static PropertyChangedEventArgs DirectedTradeChangedEventArgs = new PropertyChangedEventArgs("DirectedTrade");

        private static PropertyChangedEventArgs OptionRouteListChangedEventArgs = new PropertyChangedEventArgs("OptionRouteList");

        private void OnDirectedTradePreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
