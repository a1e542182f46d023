/*
 * Backs a news tool pane. It keeps an ordered collection of at most ten news bands, each a
 * free-text search, a topic search or a search over symbols gathered from watch lists, positions,
 * open orders or account groups. It builds the matching menus from asynchronous service responses
 * and keeps the open bands and named saved searches in news preferences. The first ActivatePane
 * restores bands from preferences and starts the requests; each completion rebuilds its menu and
 * restores that type's bands again with real symbols. Changes to Bands rewrite the stored band
 * list, a linked band follows the global symbol, and Deactivate unhooks handlers and closes every
 * band.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Exported through MEF as INewsViewModel; the NonShared policy gives each import its own
    /// instance, with its own bands, menus and subscriptions.
    /// </summary>
    [Export(typeof (INewsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NewsViewModel : ValidatingObservableObject, INewsViewModel
    {
        #region Contants

        /// <summary>
        /// These three texts are both menu captions and sentinel search texts: CreateNewBand
        /// compares them case-insensitively with the incoming search text to mean "gather symbols
        /// from every list or account".
        /// </summary>
        private const string _allWatchListNews = "Watch List News (All Lists)";
        private const string _allPositionsNews = "Position News (All Accounts)";
        private const string _allOpenOrdersNews = "Open Order News (All Lists)";
        /// <summary>
        /// Added once to the display text of per-account position and open-order bands. When a band
        /// is saved to preferences the prefix is removed again, so the stored text is the bare
        /// account name.
        /// </summary>
        private const string _positionPrefix = "Position News: ";
        private const string _openOrdersPrefix = "Open Order News: ";
        private static string ItemNotSelectedToDelete = "Please select an item from the saved search list to delete.";
        private static string SearchNameAlreadyExists = "A saved search named \"{0}\" already exists. Do you want to replace it?";
        /// <summary>
        /// ValidateCurrentSaveSearch compares this with _savedSearches.Count, and that collection
        /// also holds the separator and the delete item. A save is allowed at 49 entries (47
        /// searches), so at most 48 named searches can be stored.
        /// </summary>
        private const int _maxSavedSearchesCount = 50;
        /// <summary>
        /// AddNewNewsBand refuses a band once Bands holds this many; the refusal message states the
        /// same number.
        /// </summary>
        private const int _maxBandRecords = 10;

        // The below constants represent the search strings for the news request
        private const string HeadlineNews = "FI/Markets.US FI/Top";
        private const string Sectors = "Sectors";
        private const string AnalystRatings = "FI/Ratings";
        private const string CorporateEvents = "FI/Corp";
        private const string EarningsRelease = "FI/Earn.Release";
        private const string ExtendedHoursTrading = "FI/Movers";
        private const string InitialPublicOfferings = "FI/IPO";
        private const string InternationalMarkets = "FI/Markets.Int";
        private const string InsiderTrading = "FI/Insider";
        private const string Bonds = "FI/Bonds";
        private const string Commodities = "FI/Commod";
        private const string CurrencyNews = "FI/Currency";
        private const string EconomicNews = "FI/Economy";
        private const string Futures = "FI/Futures";
        private const string RealEstate = "FI/RealEstate";
        private const string InvestingIdeas = "FI/Ideas";
        private const string PersonalFinance = "FI/PF";

        /// <summary>
        /// Matches a whole string that holds none of &lt;, &gt; , &amp; or a double quote, so
        /// IsMatch returning true means the name is allowed; for example "Tech &amp; Energy" fails.
        /// An empty string also matches, which is why ValidateUserSearchName checks for empty
        /// first.
        /// </summary>
        private Regex _charsNotAllowed = new Regex("^[^<>&\"]*$");

        #endregion

        #region Constructor

        /// <summary>
        /// _isBusy is set on the field, so no change is raised until CreateDefaultBands clears it.
        /// IsSavedSearchAvailable starts true and is turned off by InitializeSavedSearchMenuItem
        /// only when preferences hold no saved searches. ToolLayoutProperties must exist before
        /// ActivatePane subscribes to it.
        /// </summary>
        public NewsViewModel()
        {
            IsReuseable = true;
            Bands = new ObservableCollection<NewsBand>();
            UseExplicitValidation = true;
            _userSearchName = string.Empty;
            _isBusy = true;
            ToolLayoutProperties = new ToolProperties();
            IsSavedSearchAvailable = true;
        }

        #endregion

        #region Imports

        /// <summary>
        /// GlobalPreferences is imported directly; the AccountGroup branch of CreateNewBand reads
        /// its DefaultAccountNumber.
        /// </summary>
        [Import] public IGlobalPreferences GlobalPreferences { get; set; }

        /// <summary>
        /// The Lazy imports are created on the first read of Value. The Get methods below check
        /// Value for null and log through Logger in place of sending a request.
        /// </summary>
        [Import] public Lazy<IAccountService> AccountService { get; set; }

        [Import] public Lazy<INewsPreferences> NewsPreferences { get; set; }

        [Import] public Lazy<IPreferenceService> PreferenceService { get; set; }

        [Import] public Lazy<Context> GlobalContext { get; set; }

        [Import] public Lazy<IWatchListService> WatchlistService { get; set; }

        [Import] public Lazy<IOrderService> OrderService { get; set; }

        [Import] public Lazy<INewsService> NewsService { get; set; }

        [Import] public Lazy<IContextViewModel> ContextViewModel { get; set; }

        [Import] public Lazy<ILog> Logger { get; set; }

        #endregion

        #region Properties

        private string _myNewsSelectedItem;
        private string _newSearchSelectedItem;
        private ObservableCollection<NewsBand> _bands;
        /// <summary>
        /// Backs NewSearchMenuItemCommand, even though its name differs.
        /// </summary>
        private ICommand _executeCustomTicker;
        private ICommand _newNewsSearchMenuItemCommand;
        private ICommand _savedNewSearchMenuItemCommand;
        private ICommand _closeCurrentBand;
        private ICommand _openSaveNewsSearches;
        private ICommand _saveNewsSearchBand;
        /// <summary>
        /// Backs DeleteSavedSearchCommand.
        /// </summary>
        private ICommand _deleteNewsBand;
        private ICommand _myNewsMenuItem;
        /// <summary>
        /// Raises no change notification, so the view only writes this value.
        /// </summary>
        public string MyNewsSelectedItem
        {
            get { return _myNewsSelectedItem; }
            set
            {
                if (_myNewsSelectedItem != value)
                {
                    _myNewsSelectedItem = value;
                }
            }
        }

        public string NewSearchSelectedItem
        {
            get { return _newSearchSelectedItem; }
            set
            {
                if (_newSearchSelectedItem != value)
                {
                    _newSearchSelectedItem = value;
                }
            }
        }

        private string _userSearchName;

        /// <summary>
        /// Every change is validated before the notification is raised, so the view reads an error
        /// state that already matches the new name.
        /// </summary>
        public string UserSearchName
        {
            get { return _userSearchName; }
            set
            {
                if (_userSearchName != value)
                {
                    _userSearchName = value;
                    ValidateUserSearchName();
                    RaisePropertyChanged("UserSearchName");
                }
            }
        }

        private NewsSearchMenuItem _selectedItemFromSavedSearchList;

        public NewsSearchMenuItem SelectedItemFromSavedSearchList
        {
            get { return _selectedItemFromSavedSearchList; }
            set
            {
                if (_selectedItemFromSavedSearchList != value)
                {
                    _selectedItemFromSavedSearchList = value;
                    // Selecting a saved search copies its display name into the name box; clearing
                    // the selection leaves the name as it is.
                    if (_selectedItemFromSavedSearchList != null)
                    {
                        UserSearchName = _selectedItemFromSavedSearchList.PreferenceData.DisplayName;
                    }
                    RaisePropertyChanged("SelectedItemFromSavedSearchList");
                }
            }
        }

        private bool _isSavedSearchAvailable;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value does not change.
        /// </summary>
        public bool IsSavedSearchAvailable
        {
            get { return _isSavedSearchAvailable; }
            set
            {
                _isSavedSearchAvailable = value;
                RaisePropertyChanged("IsSavedSearchAvailable");
            }
        }

        /// <summary>
        /// The setter raises no notification. ActivatePane and Deactivate hook
        /// Bands.CollectionChanged on the instance made in the constructor, so a replaced
        /// collection would not drive preference saves.
        /// </summary>
        public ObservableCollection<NewsBand> Bands
        {
            get { return _bands; }
            set
            {
                if (_bands != value)
                {
                    _bands = value;
                }
            }
        }

        ObservableCollection<NewsSearchMenuItem> _savedSearches;

        /// <summary>
        /// User searches are always inserted at index 0, so the separator and the "Delete Saved
        /// Search" item stay at the end of this menu.
        /// </summary>
        public ObservableCollection<NewsSearchMenuItem> SavedSearches
        {
            get { return _savedSearches; }
            set
            {
                _savedSearches = value;
                RaisePropertyChanged("SavedSearches");
            }
        }

        /// <summary>
        /// Filters out the separator and delete items, giving only real saved searches. It returns
        /// null, not an empty sequence, before InitializeSavedSearchMenuItem builds SavedSearches.
        /// It is recomputed on each read and raises no notification of its own.
        /// </summary>
        public IEnumerable<NewsSearchMenuItem> SavedSearchList
        {
            get
            {
                if (SavedSearches != null)
                {
                    return SavedSearches.Where(m => !m.IsSeparator && !m.IsDeleteMenuItem);
                }
                return null;
            }
        }

        /// <summary>
        /// Set by SaveNews when the save dialog opens, and cleared after a successful save, so
        /// SaveCurrentNewsSearch does nothing without a band.
        /// </summary>
        public NewsBand NewsBandBeingSaved { get; set; }

        public string SelectedTabIndex { get; set; }

        private ObservableCollection<NewsSearchMenuItem> _watchListMenuItem;

        /// <summary>
        /// Set to null to start a rebuild; AddWatchListMenuItem then creates a new collection whose
        /// first entry is the all-lists item.
        /// </summary>
        public ObservableCollection<NewsSearchMenuItem> WatchListMenuItem
        {
            get { return _watchListMenuItem; }
            set
            {
                if (_watchListMenuItem != value)
                {
                    _watchListMenuItem = value;
                    RaisePropertyChanged("WatchListMenuItem");
                }
            }
        }

        private ObservableCollection<NewsSearchMenuItem> _positionsMenuItem;

        /// <summary>
        /// Rebuilt by LoadAccounts each time the account view changes.
        /// </summary>
        public ObservableCollection<NewsSearchMenuItem> PositionsMenuItem
        {
            get { return _positionsMenuItem; }
            set
            {
                if (_positionsMenuItem != value)
                {
                    _positionsMenuItem = value;
                    RaisePropertyChanged("PositionsMenuItem");
                }
            }
        }

        private ObservableCollection<NewsSearchMenuItem> _openOrdersMenuItem;

        /// <summary>
        /// Replaced with a new collection by OnOrdersComplete once at least one account is loaded.
        /// </summary>
        public ObservableCollection<NewsSearchMenuItem> OpenOrdersMenuItem
        {
            get { return _openOrdersMenuItem; }
            set
            {
                if (_openOrdersMenuItem != value)
                {
                    _openOrdersMenuItem = value;
                    RaisePropertyChanged("OpenOrdersMenuItem");
                }
            }
        }

        private ObservableCollection<NewsSearchMenuItem> _accountGroupMenuItem;

        /// <summary>
        /// Raises through a cached PropertyChangedEventArgs. IsAccountGroupAvailable depends on
        /// this collection, but that change is raised separately in OnAccountGroupRequestComplete.
        /// </summary>
        public ObservableCollection<NewsSearchMenuItem> AccountGroupMenuItem
        {
            get { return _accountGroupMenuItem; }
            set
            {
                if (_accountGroupMenuItem != value)
                {
                    _accountGroupMenuItem = value;
                    RaisePropertyChanged(AccountGroupMenuItemPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Set by OnWatchListRequestComplete. Its lists and their Name changes are watched for menu
        /// rebuilds, and it is read when a watch-list band gathers symbols.
        /// </summary>
        public ReadOnlyObservableCollection<WatchList> CustomWatchList { get; set; }

        /// <summary>
        /// Set from the account-group response; the AccountGroup branch of CreateNewBand finds a
        /// group here by GroupId.
        /// </summary>
        public ReadOnlyObservableCollection<AccountGroup> AccountGroupList { get; set; }

        /// <summary>
        /// Set by OnOrdersComplete; the OpenOrder branch of CreateNewBand filters it by status and
        /// account number.
        /// </summary>
        public ReadOnlyObservableCollection<OrderStatus> Orders { get; set; }

        /// <summary>
        /// Keyed by account number: position bands look an account up with TryGetValue, and group
        /// bands match keys against a group's AccountNumbers. It is filled from the context view
        /// model's Positions.
        /// </summary>
        public IDictionary<string, ReadOnlyObservableCollection<Position>> PositionsList { get; set; }

        private ICollectionView _accounts;

        /// <summary>
        /// Copies the account view into a new list on every read, so each call in LoadAccounts and
        /// OnOrdersComplete enumerates the view again. It returns null until GetAccounts has
        /// completed.
        /// </summary>
        public IEnumerable<Account> AccountsList
        {
            get
            {
                return (_accounts != null) ? _accounts.Cast<Account>().ToList() : null;
            }
        }

        /// <summary>
        /// List of Newstypes to be passed to child news bands.
        /// </summary>
        private ReadOnlyObservableCollection<NewsTopicCodes> _newsTypeList;

        /// <summary>
        /// Turned on by AddWatchListMenuItem when the menu is first created, and off by
        /// RemoveWatchListMenuItem when only the all-lists entry remains.
        /// </summary>
        private bool _isWatchListAvailable;

        public bool IsWatchListAvailable
        {
            get { return _isWatchListAvailable; }
            set
            {
                _isWatchListAvailable = value;
                RaisePropertyChanged("IsWatchListAvailable");
            }
        }

        /// <summary>
        /// Derived from the menu and not stored; it is true once at least one eligible account
        /// group has been added.
        /// </summary>
        public bool IsAccountGroupAvailable
        {
            get { return AccountGroupMenuItem != null && AccountGroupMenuItem.Count > 0; }
        }

        private bool _isPositionsAvailable;

        public bool IsPositionsAvailable
        {
            get { return _isPositionsAvailable; }
            set
            {
                _isPositionsAvailable = value;
                RaisePropertyChanged("IsPositionsAvailable");
            }
        }

        private bool _isOpenOrdersAvailable;

        public bool IsOpenOrdersAvailable
        {
            get { return _isOpenOrdersAvailable; }
            set
            {
                _isOpenOrdersAvailable = value;
                RaisePropertyChanged("IsOpenOrdersAvailable");
            }
        }

        /// <summary>
        /// List of Sectors to be passed to child news bands.
        /// </summary>
        private ReadOnlyObservableCollection<NewsTopicCodes> _sectorTypeList;

        /// <summary>
        /// Filled by GetSectorTypes. Each band gets the value held at the moment it is built, so a
        /// band built before the response gets whatever value that is. GetSectorByName and
        /// GetSearchKeyName also look sectors up here by Description.
        /// </summary>
        public ReadOnlyObservableCollection<NewsTopicCodes> SectorTypes
        {
            get { return _sectorTypeList; }
            set
            {
                if (_sectorTypeList != value)
                {
                    _sectorTypeList = value;
                    RaisePropertyChanged("SectorTypes");
                }
            }
        }

        /// <summary>
        /// The news wires returned by GetProviders. GetProviderByName matches their Text, and every
        /// open band is refined with them when they arrive.
        /// </summary>
        private List<NewsWireInfo> _providers;

        /// <summary>
        /// Both event-args objects are created once and reused for every raise of their property.
        /// </summary>
        private readonly static PropertyChangedEventArgs AccountGroupMenuItemPropertyChangedEventArg =
                                                   new PropertyChangedEventArgs("AccountGroupMenuItem");

        private readonly static PropertyChangedEventArgs IsAccountGroupAvailablePropertyChangedEventArg =
                                                    new PropertyChangedEventArgs("IsAccountGroupAvailable");

        public List<NewsWireInfo> Providers
        {
            get
            {
                return _providers;
            }
            set
            {
                if (_providers != value)
                {
                    _providers = value;
                    RaisePropertyChanged(ProvidersPropertyChangedEventArg);
                }
            }
        }

        #endregion

        #region Methods

        #region NewsBand Methods

        /// <summary>
        /// Free-text search band with no save key. It is used for the seeded symbol, the linked
        /// global symbol and an empty new search.
        /// </summary>
        public NewsBand CreateAndAddNewBand(string SearchText)
        {
            return CreateAndAddNewBand(NewsBandType.Search, SearchText, string.Empty);
        }

        /// <summary>
        /// Creates the band, then adds it. It returns null when CreateNewBand returns null, or when
        /// AddNewNewsBand refuses at the ten-band cap. In that second case the band is unhooked and
        /// deactivated so the refused band keeps no handler or subscription. The save key is also
        /// written onto the band after construction.
        /// </summary>
        public NewsBand CreateAndAddNewBand(NewsBandType type,
                                            string searchText,
                                            string saveSearchKeyName,
                                            NewsPreferenceData preferenceData = null,
                                            int displayOrder = 0)
        {
            var newsband = CreateNewBand(type, searchText, saveSearchKeyName, preferenceData, displayOrder);
            if (newsband != null)
            {
                newsband.SaveSearchKeyName = saveSearchKeyName;
            }

            if (newsband != null && !AddNewNewsBand(newsband))
            {
                newsband.PropertyChanged -= OnNewsBandPropertyChanged;
                newsband.Deactivate();

                newsband = null;
            }

            return newsband;
        }

        /// <summary>
        /// Places a band by its DisplayOrder and reports whether it was added. For example, with
        /// three bands and a DisplayOrder of 5, the count 3 is below 6, so the band is appended and
        /// keeps order 5 until the next renumbering. With three bands, a linked first band and a
        /// DisplayOrder of 0, it goes to index 1 and the bands are renumbered 0 to 3.
        /// </summary>
        private bool AddNewNewsBand(NewsBand newsBand)
        {
            if (Bands.Count < _maxBandRecords)
            {
                if (Bands.Count < (newsBand.DisplayOrder + 1))
                {
                    Bands.Add(newsBand);
                }
                else
                {
                    // Keeps a linked band in first place: a new band asking for the top slot goes
                    // just below it.
                    if (Bands.Count > 0 && Bands[0].IsLinked && newsBand.DisplayOrder == 0)
                    {
                        Bands.Insert(1, newsBand);
                    }
                    else
                    {
                        Bands.Insert(newsBand.DisplayOrder, newsBand);
                    }

                    // Renumbering only after an insert makes every DisplayOrder match its index
                    // again; an append leaves the numbers unchanged.
                    UpdateNewsBandsDisplayOrderBasedOnSequence();
                }

                // Clears the recently-added flag on every other band, so exactly the new band
                // carries it.
                UpdateRecentlyAddedFlag(newsBand);

                return true;
            }
            else
            {
                // Shown modally. Returning false lets CreateAndAddNewBand deactivate the refused
                // band.
                ATMessageWindow messageWindow = new ATMessageWindow("",
                                                                    "Only 10 news searches may be open simultaneously.\r\nPlease close one news search before adding another.",
                                                                    MessageButtonType.Ok,
                                                                    MessageIconType.None);
                messageWindow.ShowDialog();
                return false;
            }
        }

        private void UpdateRecentlyAddedFlag(NewsBand newsBand)
        {
            foreach (var band in Bands)
            {
                band.IsRecentlyAdded = object.ReferenceEquals(band, newsBand);
            }
        }

        /// <summary>
        /// Builds a band without adding it to Bands. It returns null when searchText is null or
        /// when type has no case in the switch (NewSearch, for example). When preference data is
        /// given, its DisplayOrder wins over the displayOrder argument. Any band built here is
        /// subscribed to OnNewsBandPropertyChanged and must leave through CloseBand or the refusal
        /// path, which unhook it.
        /// </summary>
        public NewsBand CreateNewBand(NewsBandType type,
                                      string searchText,
                                      string saveSearchKeyName,
                                      NewsPreferenceData preferenceData = null,
                                      int displayOrder = 0)
        {
            var searchTypeKeyName = string.Empty;
            string displaySearchTypeKeyName = String.Empty;
            NewsBand newsBand = null;
            if (searchText == null)
            {
                return null;
            }

            if (preferenceData != null)
            {
                displayOrder = preferenceData.DisplayOrder;
            }

            switch (type)
            {
                // For the all-lists text it collects the symbols of every item in every watch
                // list, keeping duplicates, under the key "All Watchlists". Otherwise it takes the
                // first list whose Name equals searchText exactly and keys the band by that list's
                // SequenceId. With no match, or no lists loaded, the key stays null and the symbol
                // list is empty.
                case NewsBandType.Watchlist:
                    var symbolList = new List<string>();
                    searchTypeKeyName = null;
                    if (CustomWatchList != null)
                    {
                        if (searchText.ToUpper() == _allWatchListNews.ToUpper())
                        {
                            foreach (var watchlist in CustomWatchList)
                            {
                                foreach (var watchListItem in watchlist.WatchListItems)
                                {
                                    symbolList.Add(watchListItem.Symbol);
                                }
                            }
                            searchTypeKeyName = "All Watchlists";
                        }
                        else
                        {
                            var searhedWatchList = CustomWatchList.Where(w => w.Name == searchText).FirstOrDefault();
                            if (searhedWatchList != null)
                            {
                                foreach (var watchListItem in searhedWatchList.WatchListItems)
                                {
                                    symbolList.Add(watchListItem.Symbol);
                                }
                                searchTypeKeyName = searhedWatchList.SequenceId;
                            }
                        }
                    }

                    // The gathered symbols become the band's search text, while the watch-list
                    // name passed in stays its display text.
                    var watchListSymbols = symbolList.ToCommaSeperated();

                    newsBand = new NewsBand(searchText, watchListSymbols, true,
                                                type, displayOrder, searchTypeKeyName, preferenceData,
                                                Providers, this._newsTypeList, this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);
                    break;
                // For the all-accounts text it gathers positions from every account under the key
                // "All Accounts". Otherwise saveSearchKeyName is the account number to look up,
                // and the prefix is added to the display text only once: "IRA" becomes "Position
                // News: IRA", and "Position News: IRA" is kept as it is.
                case NewsBandType.Position:
                    var positionSymbolList = new List<string>();
                    if (searchText.ToUpper() == _allPositionsNews.ToUpper())
                    {
                        
                        if (PositionsList != null && PositionsList.Values != null)
                        {
                            foreach (var positions in PositionsList.Values)
                            {
                                foreach (var position in positions)
                                {
                                    positionSymbolList.Add(position.Symbol);
                                }
                            }
                        }
                        searchTypeKeyName = "All Accounts";
                        displaySearchTypeKeyName = _allPositionsNews;
                    }
                    else
                    {
                        ReadOnlyObservableCollection<Position> positions = null;
                        // A blank account key or positions that are not yet loaded give an empty
                        // symbol list. CreateDefaultBands later rebuilds the band once positions
                        // arrive.
                        if (PositionsList != null && !string.IsNullOrWhiteSpace(saveSearchKeyName))
                        {
                            if (PositionsList.TryGetValue(saveSearchKeyName, out positions))
                            {
                                foreach (var position in positions)
                                {
                                    positionSymbolList.Add(position.Symbol);
                                }
                            }
                        }
                        searchTypeKeyName = saveSearchKeyName;

                        if (!searchText.StartsWith(_positionPrefix))
                        {
                            displaySearchTypeKeyName = _positionPrefix + searchText;
                        }
                        else
                        {
                            displaySearchTypeKeyName = searchText;
                        }
                    }
                    // From here searchText holds the symbols, not the name; the display text was
                    // settled above.
                    searchText = positionSymbolList.ToCommaSeperated();
                    newsBand = new NewsBand(displaySearchTypeKeyName, searchText, true,
                                            type, displayOrder, searchTypeKeyName, preferenceData,
                                            Providers, this._newsTypeList, this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);
                    break;
                // Open orders are those whose Status equals OrderConstants.OrderStatusOpen.
                // Without the all-accounts text, only orders whose AccountNumber equals
                // saveSearchKeyName count. The display text gets the same single prefix rule as
                // positions.
                case NewsBandType.OpenOrder:
                    var openOrderSymbolList = new List<string>();
                    if (searchText.ToUpper() == _allOpenOrdersNews.ToUpper())
                    { 
                        if (Orders != null)
                        {
                            var allOpenOrders = Orders.Where(o => o.Status == OrderConstants.OrderStatusOpen);
                            foreach (var openOrder in allOpenOrders)
                            {
                                openOrderSymbolList.Add(openOrder.Symbol);
                            }
                        }
                        searchTypeKeyName = "All Accounts";
                        displaySearchTypeKeyName = _allOpenOrdersNews;
                    }
                    else
                    {
                        if (Orders != null)
                        {
                            var openOrders = Orders.Where(o => o.AccountNumber == saveSearchKeyName && o.Status == OrderConstants.OrderStatusOpen);
                            foreach (var openOrder in openOrders)
                            {
                                openOrderSymbolList.Add(openOrder.Symbol);
                            }
                        }
                        searchTypeKeyName = saveSearchKeyName;
                        if (!searchText.StartsWith(_openOrdersPrefix))
                        {
                            displaySearchTypeKeyName = _openOrdersPrefix + searchText;
                        }
                        else
                        {
                            displaySearchTypeKeyName = searchText;
                        }
                    }

                    searchText = openOrderSymbolList.ToCommaSeperated();
                    newsBand = new NewsBand(displaySearchTypeKeyName, searchText, true,
                                             type, displayOrder, searchTypeKeyName, preferenceData,
                                             Providers, this._newsTypeList, this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);
                    break;
                // saveSearchKeyName holds a GroupId. A group with accounts takes the group name as
                // its display text and the positions of its member accounts as symbols. A group
                // that is not found, or has no accounts, falls back to the default account's
                // positions and turns the band into a Position band keyed by that account number.
                // If positions or groups are not loaded, the band keeps the incoming text with no
                // symbols.
                case NewsBandType.AccountGroup:
                    var positionSymbolOfSelectedAccounts = new List<string>();
                    if (PositionsList != null && PositionsList.Values !=null && AccountGroupList != null)
                    {
                        Func<KeyValuePair<string, ReadOnlyObservableCollection<Position>>, bool> filter_position = null;

                        {
                            var selectedGroup = AccountGroupList.FirstOrDefault(grp => grp.GroupId == saveSearchKeyName);
                            if (selectedGroup != null && selectedGroup.AccountNumbers.Any())
                            {
                                searchText = selectedGroup.GroupName;
                                filter_position =
                                       pair => selectedGroup.AccountNumbers.Contains(pair.Key);

                                foreach (var position in PositionsList.Where(filter_position).Select(pair => pair.Value))
                                {
                                    var positionsByGroup = position.ToList();
                                    positionsByGroup.ForEach(p => positionSymbolOfSelectedAccounts.Add(p.Symbol));
                                }
                            }
                            else
                            {
                                filter_position =
                                        pair => pair.Key.Equals(GlobalPreferences.DefaultAccountNumber);
                                foreach (var position in PositionsList.Where(filter_position).Select(pair => pair.Value))
                                {
                                    var positionsByGroup = position.ToList();
                                    positionsByGroup.ForEach(p => positionSymbolOfSelectedAccounts.Add(p.Symbol));
                                }

                                searchText = GlobalPreferences.DefaultAccountNumber;
                                type = NewsBandType.Position;
                            }
                        }
                    }
                    // A group band keys on its group id, which a saved search stores and reopens by.
                    searchTypeKeyName = type == NewsBandType.AccountGroup ? saveSearchKeyName : searchText;
                    // searchText holds the group name, the default account number or the text
                    // passed in, depending on which path ran above.
                    displaySearchTypeKeyName = searchText;
                    searchText = positionSymbolOfSelectedAccounts.ToCommaSeperated();
                    newsBand = new NewsBand(displaySearchTypeKeyName, searchText, true,
                                            type, displayOrder, searchTypeKeyName, preferenceData,
                                            Providers, this._newsTypeList, this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);
                    break;
                // Free-text bands search for the text itself. This case and the new-search command
                // are the only places that pass false as the third constructor argument.
                case NewsBandType.None:
                case NewsBandType.Search:
                    newsBand = new NewsBand(searchText, searchText, false,
                                            type, displayOrder, saveSearchKeyName, preferenceData,
                                            Providers, this._newsTypeList, this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);
                    break;
                // A predefined band has no search text of its own; saveSearchKeyName carries its
                // topic code, such as the HeadlineNews constant passed by GetDefaultNewsBands.
                case NewsBandType.Predefined:
                    newsBand = new NewsBand(searchText, string.Empty, true,
                                        type, displayOrder, saveSearchKeyName, preferenceData,
                                        Providers, this._newsTypeList, this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);
                    break;
            }
            if (newsBand != null)
            {
                // Copies the tool's contract name into the band's context. The handler makes band
                // edits rewrite the open-band preferences.
                newsBand.ContextViewModel.BaseContext["ContractName"] = ToolLayoutProperties.ContractName;
                newsBand.PropertyChanged += OnNewsBandPropertyChanged;
            }

            return newsBand;
        }

        /// <summary>
        /// Used when preferences hold no open bands. It opens headline, all-position and
        /// investing-ideas bands at orders 0, 1 and 2. It saves explicitly because, during first
        /// activation, Bands.CollectionChanged is not yet hooked, so these adds would not be stored
        /// otherwise.
        /// </summary>
        public void GetDefaultNewsBands()
        {
            CreateAndAddNewBand(NewsBandType.Predefined, "Headline News", HeadlineNews);
            CreateAndAddNewBand(NewsBandType.Position, _allPositionsNews, _allPositionsNews, null, 1);
            CreateAndAddNewBand(NewsBandType.Predefined, "Investing Ideas", InvestingIdeas, null, 2);
            SaveOpenBandsToPreferences();
        }

        /// <summary>
        /// Sets each DisplayOrder to its index, so the orders become 0 to n-1 with no gaps.
        /// </summary>
        private void UpdateNewsBandsDisplayOrderBasedOnSequence()
        {
            int displayOrder = 0;
            foreach (NewsBand newsBand in Bands)
            {
                newsBand.DisplayOrder = displayOrder;
                displayOrder++;
            }
        }

        /// <summary>
        /// Unhooks and deactivates before removing. The removal raises Bands.CollectionChanged,
        /// which rewrites preferences while that handler is attached. Setting the parameter to null
        /// affects only this method.
        /// </summary>
        private void CloseBand(NewsBand newsBand)
        {
            newsBand.PropertyChanged -= OnNewsBandPropertyChanged;
            newsBand.Deactivate();
            Bands.Remove(newsBand);
            newsBand = null;
        }

        #endregion

        #region Save News Search dialog methods

        /// <summary>
        /// Clears the old error first so a corrected name becomes valid. Only the first failing
        /// rule is reported, and an empty name is checked before the characters. Raising the change
        /// makes the view query the error state again.
        /// </summary>
        private void ValidateUserSearchName()
        {
            string propertyName = "UserSearchName";
            ClearError(propertyName);

            if (string.IsNullOrEmpty(UserSearchName))
            {
                SetError(propertyName, "Enter a name to save your search");
                RaisePropertyChanged(propertyName);
                return;
            }

            if (!_charsNotAllowed.IsMatch(UserSearchName))
            {
                SetError(propertyName, "Save search name can't contain <, >, & or \"");
                RaisePropertyChanged(propertyName);
                return;
            }
        }

        private ATModalWindow _saveNewsWnd;
        private ATModalWindow _deleteNewsWnd;

        /// <summary>
        /// The dialog is created from the "SaveNewsSearchView" name and bound to this view model.
        /// It is shown only when obj is a NewsBand. The band's display text pre-fills the name,
        /// which runs validation straight away.
        /// </summary>
        private void SaveNews(object obj)
        {
            _saveNewsWnd = ClassFactory.CreateInstance<ATModalWindow>("SaveNewsSearchView");
            _saveNewsWnd.DataContext = this;

            NewsBandBeingSaved = null;
            if (obj != null && obj is NewsBand)
            {
                NewsBandBeingSaved = (NewsBand)obj;
                UserSearchName = NewsBandBeingSaved.DisplaySearchText;

                _saveNewsWnd.ShowDialog();
            }
        }

        /// <summary>
        /// Runs only with an open dialog's band, a built menu and a name that passes
        /// ValidateCurrentSaveSearch. It stores the band's filters and layout under the chosen
        /// name, adds the entry to preferences and to the top of the menu, and invokes a
        /// parameterless request on the preference service. Then it clears the band's save key and
        /// closes the dialog.
        /// </summary>
        private void SaveCurrentNewsSearch()
        {
            if (_savedSearches != null && NewsBandBeingSaved != null && ValidateCurrentSaveSearch())
            {
                var newspereferences = new NewsPreferenceData
                {
                    SaveSearchKeyName = NewsBandBeingSaved.SelectedSearchTypeKeyName,
                    FromDate = NewsBandBeingSaved.FromDate,
                    ToDate = NewsBandBeingSaved.ToDate,
                    Providers = NewsBandBeingSaved.Providers,
                    Sectors = NewsBandBeingSaved.Sectors,
                    NewsTypes = NewsBandBeingSaved.NewsTypes,
                    IsFilterOn = NewsBandBeingSaved.IsFilterOn,
                    Type = NewsBandBeingSaved.SelectedSearchType.ToString(),
                    DisplaySearchText = NewsBandBeingSaved.DisplaySearchText,
                    DisplayName = UserSearchName,
                    FilterTimeFrame = NewsBandBeingSaved.FilterTimeFrame,
                    BandHeight = NewsBandBeingSaved.BandHeight,
                    IsCollapsed = NewsBandBeingSaved.IsCollapsed,
                    IsLinked = NewsBandBeingSaved.IsLinked
                };

                // Watch-list entries store the list name as SearchText, because CreateNewBand
                // finds the list again by name.
                if (NewsBandBeingSaved.SelectedSearchType == NewsBandType.Watchlist)
                {
                    newspereferences.SearchText = NewsBandBeingSaved.DisplaySearchText;
                }
                else if (NewsBandBeingSaved.SelectedSearchType == NewsBandType.Position)
                {
                    // Position and open-order entries drop the prefix from both texts. For
                    // example, "Position News: IRA" is stored as "IRA", and CreateNewBand adds the
                    // prefix back when the search is reopened. Replace removes every occurrence,
                    // not only a leading one.
                    newspereferences.DisplaySearchText = newspereferences.SearchText = NewsBandBeingSaved.DisplaySearchText.Replace(_positionPrefix, string.Empty);
                }
                else if (NewsBandBeingSaved.SelectedSearchType ==
                         NewsBandType.OpenOrder)
                {
                    newspereferences.DisplaySearchText = newspereferences.SearchText = NewsBandBeingSaved.DisplaySearchText.Replace(_openOrdersPrefix, string.Empty);
                }
                else
                {
                    newspereferences.SearchText = NewsBandBeingSaved.SearchText;
                }

                NewsPreferences.Value.SavedSearches.Add(newspereferences);
                // Inserting at index 0 keeps the new search above the separator and delete items.
                SavedSearches.Insert(0, new NewsSearchMenuItem
                                            {
                                                SaveSearchKeyName = newspereferences.SaveSearchKeyName,
                                                SearchText = newspereferences.DisplaySearchText,
                                                PreferenceData = newspereferences,
                                                Type = NewsBandBeingSaved.SelectedSearchType
                                            });
                Request<object, ResponseWrapper<bool>> request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(PreferenceService.Value);
                NewsBandBeingSaved.SaveSearchKeyName = string.Empty;
                
                NewsBandBeingSaved = null;
                _saveNewsWnd.Close();
            }
        }

        /// <summary>
        /// Returns true only when the name has no validation error, is not null, the menu is below
        /// the cap and no saved search already has this DisplayName (case-insensitive, current
        /// culture). On a duplicate it shows a Yes dialog and returns false. If the user confirms,
        /// the Closed handler removes the old entry from preferences and the menu and calls
        /// SaveCurrentNewsSearch again, which then finds no duplicate.
        /// </summary>
        private bool ValidateCurrentSaveSearch()
        {
            if (!HasErrors && UserSearchName != null && _savedSearches.Count < _maxSavedSearchesCount)
            {
                var savedSearch = _savedSearches.Where(m => m.PreferenceData != null).FirstOrDefault(m => UserSearchName.Equals(m.PreferenceData.DisplayName, StringComparison.CurrentCultureIgnoreCase));
                if (savedSearch != null)
                {
                    ATMessageWindow duplicateSearchNameDialog = new ATMessageWindow("SAVED NEWS SEARCH", string.Format(SearchNameAlreadyExists, UserSearchName), MessageButtonType.Yes, MessageIconType.None);
                    duplicateSearchNameDialog.Closed += (s, arg) =>
                        {
                            if (duplicateSearchNameDialog.DialogResult.HasValue && duplicateSearchNameDialog.DialogResult.Value)
                            {

                                var newsearchPreferenceData = NewsPreferences.Value.SavedSearches.FirstOrDefault(m => UserSearchName.Equals(m.DisplayName, StringComparison.CurrentCultureIgnoreCase));
                                NewsPreferences.Value.SavedSearches.Remove(newsearchPreferenceData);
                                SavedSearches.Remove(savedSearch);
                                SaveCurrentNewsSearch();
                            }
                        };
                    duplicateSearchNameDialog.ShowDialog();
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Delete Saved News Search dialog methods
        /// <summary>
        /// Opens the "DeleteSavedSearchView" dialog bound to this view model; DeleteSavedNewsSearch
        /// works on whatever item the dialog selected in SelectedSavedSearchItem.
        /// </summary>
        private void DeleteNews()
        {
            _deleteNewsWnd = ClassFactory.CreateInstance<ATModalWindow>("DeleteSavedSearchView");
            _deleteNewsWnd.DataContext = this;
            _deleteNewsWnd.ShowDialog();
        }

        /// <summary>
        /// Removes the selected entry's preference data, invokes the preference request, then
        /// removes the menu item and closes the dialog. With no selection it shows a message and
        /// leaves the dialog open.
        /// </summary>
        private void DeleteSavedNewsSearch()
        {
            if (_savedSearches != null)
            {
                if (SelectedSavedSearchItem != null)
                {
                    var newspereferences = SelectedSavedSearchItem.PreferenceData;

                    NewsPreferences.Value.SavedSearches.Remove(newspereferences);

                    Request<object, ResponseWrapper<bool>> request = new Request<object, ResponseWrapper<bool>>();
                    request.Invoke(PreferenceService.Value);

                    SavedSearches.Remove(SelectedSavedSearchItem);
                    _deleteNewsWnd.Close();
                }
                else
                {
                    ATMessageWindow messageWindow = new ATMessageWindow("DELETE SAVED SEARCH",
                                                                   ItemNotSelectedToDelete,
                                                                   MessageButtonType.Ok,
                                                                   MessageIconType.None);
                    messageWindow.ShowDialog();
                }
            }
        }
        #endregion

        #region Saved Search MenuItem

        private NewsSearchMenuItem _selectedSavedSearchItem;

        /// <summary>
        /// Raises no notification; it is only read by DeleteSavedNewsSearch.
        /// </summary>
        public NewsSearchMenuItem SelectedSavedSearchItem
        {
            get { return _selectedSavedSearchItem; }
            set { _selectedSavedSearchItem = value; }
        }

        /// <summary>
        /// Rebuilds the saved-search menu from preferences. Each stored search is inserted at index
        /// 0, so the menu lists them in reverse stored order: stored [A, B] gives B, A, separator,
        /// Delete. A Type that does not parse as a NewsBandType opens as a free-text search.
        /// </summary>
        private void InitializeSavedSearchMenuItem()
        {
            SavedSearches = new ObservableCollection<NewsSearchMenuItem>();
            SavedSearches.Add(new NewsSearchMenuItem
            {
                SaveSearchKeyName = "",
                SearchText = "",
                IsSeparator = true
            });
            SavedSearches.Add(new NewsSearchMenuItem
            {
                PreferenceData = new NewsPreferenceData() { DisplayName = "Delete Saved Search" },
                SearchText = "",
                IsSeparator = false,
                IsDeleteMenuItem = true
            });
            NewsBandType searchMenuType;
            // Reading Value creates the preferences object on first activation, so the stored
            // saved searches are read; with none the menu holds just the separator and the delete item.
            if (NewsPreferences.Value != null)
            {
                if (NewsPreferences.Value.SavedSearches != null && NewsPreferences.Value.SavedSearches.Count > 0)
                {
                    foreach (var newsPrefData in NewsPreferences.Value.SavedSearches)
                    {
                        if (!Enum.TryParse(newsPrefData.Type, out searchMenuType))
                        {
                            searchMenuType = NewsBandType.Search;
                        }

                        SavedSearches.Insert(0, new NewsSearchMenuItem
                            {
                                SaveSearchKeyName = newsPrefData.SaveSearchKeyName,
                                SearchText = newsPrefData.DisplaySearchText,
                                PreferenceData = newsPrefData,
                                IsSeparator = false,
                                Type = searchMenuType
                            });
                    }
                }
                else
                {
                    IsSavedSearchAvailable = false;
                }
            }
        }

        /// <summary>
        /// Maps a predefined search name to the topic code used to pull its news. Names that are not
        /// predefined are looked up among the sectors by description and map to the sector code.
        /// </summary>
        /// <param name="selecteditem"></param>
        /// <returns>SearchKeyName</returns>
        private string GetSearchKeyName(string selecteditem)
        {
            string searchKeyName;
            switch (selecteditem)
            {
                case "Headline News":
                    searchKeyName = HeadlineNews;
                    break;
                case "Sectors":
                    searchKeyName = Sectors;
                    break;
                case "Analyst Ratings":
                    searchKeyName = AnalystRatings;
                    break;
                case "Corporate Events":
                    searchKeyName = CorporateEvents;
                    break;
                case "Earnings Release":
                    searchKeyName = EarningsRelease;
                    break;
                case "Extended Hours Trading":
                    searchKeyName = ExtendedHoursTrading;
                    break;
                case "Initial Public Offerings":
                    searchKeyName = InitialPublicOfferings;
                    break;
                case "International Markets":
                    searchKeyName = InternationalMarkets;
                    break;
                case "Insider Trading":
                    searchKeyName = InsiderTrading;
                    break;
                case "Bonds":
                    searchKeyName = Bonds;
                    break;
                case "Commodities":
                    searchKeyName = Commodities;
                    break;
                case "Currency News":
                    searchKeyName = CurrencyNews;
                    break;
                case "Economic News":
                    searchKeyName = EconomicNews;
                    break;
                case "Futures":
                    searchKeyName = Futures;
                    break;
                case "Real Estate":
                    searchKeyName = RealEstate;
                    break;
                case "Investing Ideas":
                    searchKeyName = InvestingIdeas;
                    break;
                case "Personal Finance":
                    searchKeyName = PersonalFinance;
                    break;
                default:
                    var selectedSector = SectorTypes.Where(s => s.Description == selecteditem).FirstOrDefault();
                    if (selectedSector != null)
                    {
                        searchKeyName = selectedSector.Code;
                    }
                    else
                    {
                        // An unknown name gives an empty key. GetOpenBandsPreferences stores that
                        // empty key for a predefined band whose display text is neither a topic
                        // nor a sector.
                        searchKeyName = string.Empty;
                    }
                    break;
            }
            return searchKeyName;
        }

        #endregion

        #region Service Calls

        /// <summary>
        /// Asks the news service for the sector list. The callback replaces SectorTypes and raises
        /// its change; bands already open keep the list they were given.
        /// </summary>
        private void GetSectorTypes()
        {
            if (NewsService.Value != null)
            {
                MasterListRequest masterrequest = new MasterListRequest
                {
                    LookUpType = TopicLookUpType.Sectors
                };

                Action<Response<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>>> request_complete = response =>
                {
                    SectorTypes = response.Result.Response;
                };

                Request<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>> request = new Request<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>>(masterrequest, request_complete);
                NewsService.Value.Execute(request);
            }
            else
            {
                Logger.Value.Error(string.Format("The news service has not been imported. The call to {0} will return nothing.", MethodBase.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// Asks for the predefined topic list. The callback writes the field directly without
        /// notification, and only bands created afterwards receive it.
        /// </summary>
        private void GetNewsTypes()
        {
            if (NewsService.Value != null)
            {
                MasterListRequest masterrequest = new MasterListRequest
                {
                    LookUpType = TopicLookUpType.PredefinedTopics
                };

                Action<Response<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>>> request_complete = response =>
                {
                    _newsTypeList = response.Result.Response;
                };

                Request<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>> request = new Request<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>>(masterrequest, request_complete);
                NewsService.Value.Execute(request);
            }
            else
            {
                Logger.Value.Error(string.Format("The news service has not been imported. The call to {0} will return nothing.", MethodBase.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// Fetches the news wires. When they arrive, every open band is refined with them, so bands
        /// built before the response get the full provider list. ActivatePane calls this again
        /// after a news connection if Providers is still empty.
        /// </summary>
        private void GetProviders()
        {
            if (NewsService.Value != null)
            {
                Request<object, List<NewsWireInfo>> request = new Request<object, List<NewsWireInfo>>(null, (response) =>
                    {
                        Providers = response.Result;
                        // Reverse() buffers the bands before the loop, so the loop sees a fixed
                        // list of bands.
                        foreach (NewsBand newsBand in Bands.Reverse())
                        {
                            newsBand.RefineProviders(Providers);
                        }
                    });
                NewsService.Value.Execute(request);
            }
            else
            {
                Logger.Value.Error(string.Format("The news service has not been imported. The call to {0} will return nothing.", MethodBase.GetCurrentMethod()));
            }

        }

        /// <summary>
        /// The completion handler replaces CustomWatchList, rebuilds the watch-list menu and
        /// restores watch-list bands.
        /// </summary>
        private void GetWatchLists()
        {
            if (WatchlistService.Value != null)
            {
                Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> request =
                    new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null,
                        new Action<Response<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>>(
                            OnWatchListRequestComplete));
                request.Invoke(WatchlistService.Value);
            }
            else
            {
                Logger.Value.Error(string.Format("The watch list service has not been imported. The call to {0} will return nothing.", MethodBase.GetCurrentMethod()));
            }
        }

        private void GetAccountGroups()
        {
            if (AccountService.Value != null)
            {
                var request = new Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>>(null, OnAccountGroupRequestComplete);
                request.Invoke(AccountService.Value);
            }
            else
            {
                Logger.Value.Error(string.Format("The account group service has not been imported. The call to {0} will return nothing.", MethodBase.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// Requests every account. The completion handler then loads the position menu, requests
        /// orders and requests account groups, in that order.
        /// </summary>
        private void GetAccounts()
        {
            if (AccountService.Value != null)
            {
                var request = new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(AccountFilterRequest.All, OnFilteredAccountRequestComplete);
                request.Invoke(AccountService.Value);
            }
            else
            {
                Logger.Value.Error(string.Format("The account service has not been imported. The call to {0} will return nothing.", MethodBase.GetCurrentMethod()));
            }
        }

        /// <summary>
        /// Restores stored bands of one type, or of every type when Type is None, in DisplayOrder
        /// order. A band already at the same display order is closed and replaced. The first call
        /// therefore builds bands whose data may not have arrived, and each later call, made when
        /// positions, orders, watch lists or groups arrive, rebuilds those bands with real symbols.
        /// With no stored bands the defaults are created.
        /// </summary>
        private void CreateDefaultBands(NewsBandType Type = NewsBandType.None)
        {
            IsBusy = false;
            if (NewsPreferences.Value.OpenBands != null && NewsPreferences.Value.OpenBands.Count > 0)
            {
                var bands = NewsPreferences.Value.OpenBands.Where(b => (Type == NewsBandType.None)
                                                                                || (b.Type == Type.ToString())).OrderBy(b => b.DisplayOrder);

                foreach (var band in bands)
                {
                    NewsBandType bandType;
                    // If the stored type does not parse, TryParse leaves bandType at the enum's
                    // default value.
                    Enum.TryParse(band.Type, out bandType);
                    NewsBand newsBand = CreateNewBand(bandType, band.DisplaySearchText, band.SaveSearchKeyName, band);

                    if (newsBand != null)
                    {
                        var defaultBand = Bands.Where(b => b.DisplayOrder == newsBand.DisplayOrder).FirstOrDefault();
                        if (defaultBand != null)
                        {
                            CloseBand(defaultBand);
                        }

                        // Hides the sector or provider chooser when the display text names a
                        // sector or provider, the same lock the new-search command applies.
                        UpdateSectorOrProviderSelection(newsBand.DisplaySearchText, newsBand);

                        AddNewNewsBand(newsBand);

                        // A linked band re-subscribes to the global symbol only when the tool
                        // itself is linked, once it is in Bands so that it is the band retargeted.
                        if (newsBand.IsLinked && ToolLayoutProperties.IsLinked)
                        {
                            SubscribeGlobalContextChanges();
                        }
                    }
                }
            }
            else
            {
                GetDefaultNewsBands();
            }
        }

        /// <summary>
        /// Renumbers first, so the stored orders match the current band order with no gaps. Each
        /// band's filters and layout are copied, then its key and text are adjusted by type:
        /// prefixes are removed, predefined keys are recomputed from the display text, and
        /// free-text bands store no SearchText and clear _isQuickSearch. Their text survives in
        /// DisplaySearchText.
        /// </summary>
        private ObservableCollection<NewsPreferenceData> GetOpenBandsPreferences()
        {
            UpdateNewsBandsDisplayOrderBasedOnSequence();

            var openBands = new ObservableCollection<NewsPreferenceData>();

            if (Bands != null)
            {
                foreach (
                    var band in Bands.OrderBy(b => b.DisplayOrder))
                {
                    var openBand = new NewsPreferenceData
                    {
                        // Saving a band as a search clears its SaveSearchKeyName, so a group band
                        // keeps its group id from the selected search type key.
                        SaveSearchKeyName = band.SelectedSearchType == NewsBandType.AccountGroup ? band.SelectedSearchTypeKeyName : band.SaveSearchKeyName,
                        Type = band.SelectedSearchType.ToString(),
                        DisplaySearchText = band.DisplaySearchText,
                        FromDate = band.FromDate,
                        ToDate = band.ToDate,
                        Providers = band.Providers,
                        Sectors = band.Sectors,
                        NewsTypes = band.NewsTypes,
                        IsFilterOn = band.IsFilterOn,
                        DisplayName = band.DisplayName,
                        DisplayOrder = band.DisplayOrder,
                        FilterTimeFrame = band.FilterTimeFrame,
                        _isQuickSearch = true,
                        BandHeight = band.BandHeight,
                        IsCollapsed = band.IsCollapsed,
                        IsLinked = band.IsLinked
                    };

                    if (band.SelectedSearchType == NewsBandType.Watchlist)
                    {
                        openBand.SearchText = band.SearchText;
                    }
                    else if (band.SelectedSearchType == NewsBandType.Position)
                    {
                        openBand.DisplaySearchText = openBand.SearchText = band.DisplaySearchText.Replace(_positionPrefix, string.Empty);
                        // Position and open-order bands store the account number or all-accounts
                        // key kept in SelectedSearchTypeKeyName, which CreateNewBand needs to find
                        // the symbols again.
                        openBand.SaveSearchKeyName = band.SelectedSearchTypeKeyName;
                    }
                    else if (band.SelectedSearchType == NewsBandType.OpenOrder)
                    {
                        openBand.DisplaySearchText = openBand.SearchText = band.DisplaySearchText.Replace(_openOrdersPrefix, string.Empty);
                        openBand.SaveSearchKeyName = band.SelectedSearchTypeKeyName;
                    }
                    else if (band.SelectedSearchType == NewsBandType.Predefined)
                    {
                        // The topic code is derived again from the display name; for example
                        // "Bonds" maps to the Bonds constant.
                        openBand.SaveSearchKeyName = GetSearchKeyName(band.DisplaySearchText);
                        openBand.SearchText = string.Empty;
                    }
                    else
                    {
                        openBand._isQuickSearch = false;
                        openBand.SearchText = string.Empty;
                    }
                    openBands.Add(openBand);
                }
            }
            return openBands;
        }

        /// <summary>
        /// Replaces the whole stored list on every call; nothing is merged.
        /// </summary>
        private void SaveOpenBandsToPreferences()
        {
            NewsPreferences.Value.OpenBands = GetOpenBandsPreferences();
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// Opens an empty band typed NewSearch with the given text. It is built here instead of
        /// through CreateNewBand because that method has no NewSearch case. The handler setup
        /// copies what CreateNewBand does for its bands.
        /// </summary>
        public ICommand NewNewsSearchMenuItemCommand
        {
            get
            {
                return _newNewsSearchMenuItemCommand
                       ??
                       (_newNewsSearchMenuItemCommand = new RelayCommand<string>((newsSearchText) =>
                       {
                           var newsband = new NewsBand(null, null, false,
                                                                       NewsBandType.Search, 0,
                                                                       null, null, Providers, 
                                                                       this._newsTypeList, this.SectorTypes, 
                                                                       NewsPreferences.Value.ProvidersInPreferences)
                           {
                               DisplaySearchText = newsSearchText,
                               SelectedSearchType = NewsBandType.NewSearch
                           };
                           newsband.ContextViewModel.BaseContext["ContractName"] = ToolLayoutProperties.ContractName;
                           newsband.PropertyChanged += OnNewsBandPropertyChanged;
                           AddNewNewsBand(newsband);
                       }
                       ));
            }
        }

        /// <summary>
        /// The delete item opens the delete dialog. Symbol-list searches and predefined searches
        /// reopen with their stored key. Other searches reopen as free text keyed by their
        /// DisplayName. The stored preference data supplies the band's display order and filters.
        /// </summary>
        public ICommand SavedNewSearchMenuItemCommand
        {
            get
            {
                return _savedNewSearchMenuItemCommand
                       ??
                       (_savedNewSearchMenuItemCommand = new RelayCommand<NewsSearchMenuItem>((NewsSearchMenuItem newsMenuItem) =>
                       {
                           if (newsMenuItem != null)
                           {
                               if (newsMenuItem.IsDeleteMenuItem)
                               {
                                   DeleteNews();
                               }
                               else
                               {
                                   if (newsMenuItem.Type == NewsBandType.Position || newsMenuItem.Type == NewsBandType.Watchlist || newsMenuItem.Type == NewsBandType.OpenOrder || newsMenuItem.Type == NewsBandType.AccountGroup)
                                   {
                                       CreateAndAddNewBand(newsMenuItem.Type, newsMenuItem.SearchText, newsMenuItem.SaveSearchKeyName, newsMenuItem.PreferenceData);
                                   }
                                   else if (newsMenuItem.Type == NewsBandType.Predefined)
                                   {
                                       CreateAndAddNewBand(NewsBandType.Predefined, newsMenuItem.SearchText, newsMenuItem.SaveSearchKeyName, newsMenuItem.PreferenceData);
                                   }
                                   else
                                   {
                                       CreateAndAddNewBand(NewsBandType.Search, newsMenuItem.SearchText, newsMenuItem.PreferenceData.DisplayName, newsMenuItem.PreferenceData);
                                   }
                               }
                           }
                       }
                       ));
            }
        }

        /// <summary>
        /// An empty selection opens a blank free-text band; a null one opens nothing, since
        /// CreateNewBand returns null for null text. A name is tried first as a sector description,
        /// then as a provider name. A match builds a predefined band filtered by that code and
        /// hides the matched chooser. Anything else is looked up as a predefined topic, for example
        /// "Bonds".
        /// </summary>
        public ICommand NewSearchMenuItemCommand
        {
            get
            {
                return _executeCustomTicker
                       ??
                       (_executeCustomTicker = new RelayCommand<string>((newSearchSelectedRadMenuItem) =>
                           {
                               var searchKeyName = newSearchSelectedRadMenuItem;

                               if (string.IsNullOrEmpty(searchKeyName))
                               {
                                   CreateAndAddNewBand(searchKeyName);
                               }
                               else
                               {
                                   NewsBand newsBand = null;
                                   NewsTopicCodes sector = null;
                                   NewsWireInfo provider = null;
                                   var filterPreferenceData = new NewsPreferenceData();
                                   var filterByName = string.Empty;

                                   sector = GetSectorByName(searchKeyName);
                                   if (null != sector)
                                   {
                                       filterByName = sector.Code;
                                       filterPreferenceData.Sectors = filterByName;
                                   }
                                   else
                                   {
                                       provider = GetProviderByName(searchKeyName);
                                       if (null != provider)
                                       {
                                           filterByName = provider.Code;
                                           filterPreferenceData.Providers = filterByName;
                                       }
                                   }

                                   if (null != sector || null != provider)
                                   {
                                       newsBand = new NewsBand(searchKeyName, string.Empty, true,
                                               NewsBandType.Predefined, 0,
                                               filterByName, filterPreferenceData, 
                                               Providers, this._newsTypeList, 
                                               this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);

                                       // Exactly one of these is false: a sector match hides the
                                       // sector chooser and a provider match hides the provider
                                       // chooser.
                                       newsBand.IsSectorVisible = (null == sector);
                                       newsBand.IsProviderVisible = (null == provider);
                                   }
                                   else
                                   {
                                       newsBand = new NewsBand(searchKeyName, string.Empty, true,
                                                    NewsBandType.Predefined, 0,
                                                    GetSearchKeyName(searchKeyName), null, 
                                                    Providers, this._newsTypeList, 
                                                    this.SectorTypes, NewsPreferences.Value.ProvidersInPreferences);
                                   }

                                   newsBand.ContextViewModel.BaseContext["ContractName"] = ToolLayoutProperties.ContractName;
                                   newsBand.PropertyChanged += OnNewsBandPropertyChanged;
                                   AddNewNewsBand(newsBand);
                               }
                           }
                           ));
            }
        }

        /// <summary>
        /// A sector name wins: the provider check runs only when no sector matches.
        /// </summary>
        private void UpdateSectorOrProviderSelection(string searchText, NewsBand newsBand)
        {
            if (null != GetSectorByName(searchText))
            {
                // if sector, lock down sectors
                newsBand.IsSectorVisible = false;
            }
            else
            {
                if (null != GetProviderByName(searchText))
                {
                    // if provider, lock down providers
                    newsBand.IsProviderVisible = false;
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on Description; it returns null while sectors are still
        /// loading.
        /// </summary>
        private NewsTopicCodes GetSectorByName(string sectorName)
        {
            NewsTopicCodes sector = null;

            if (null != SectorTypes)
            {
                var sectors = from s in SectorTypes where sectorName.Equals(s.Description) select s;
                sector = sectors.FirstOrDefault();
            }
            return sector;
        }

        /// <summary>
        /// Exact, case-sensitive match on the provider's Text; it returns null while providers are
        /// still loading.
        /// </summary>
        private NewsWireInfo GetProviderByName(string providerName)
        {
            NewsWireInfo provider = null;

            if (null != Providers)
            {
                var providers = from p in Providers where providerName.Equals(p.Text) select p;
                provider = providers.FirstOrDefault();
            }

            return provider;
        }

        /// <summary>
        /// Opens a band from a My News menu entry with no preference data, so it asks for display
        /// order 0 and lands at the top, or just below a linked band.
        /// </summary>
        public ICommand MyNewsMenuItemCommand
        {
            get
            {
                return _myNewsMenuItem
                       ??
                       (_myNewsMenuItem = new RelayCommand<object>((object obj) =>
                       {
                           var newsSearchMenuItem = obj as NewsSearchMenuItem;
                           CreateAndAddNewBand(newsSearchMenuItem.Type, newsSearchMenuItem.SearchText, newsSearchMenuItem.SaveSearchKeyName);
                       }
                       ));
            }
        }

        /// <summary>
        /// The last remaining band cannot be closed: a close is ignored unless at least two bands
        /// are open.
        /// </summary>
        public ICommand CloseCurrentBand
        {
            get
            {
                return _closeCurrentBand
                       ??
                       (_closeCurrentBand = new RelayCommand<object>((object obj) =>
                       {
                           var newsband = obj as NewsBand;
                           if (newsband != null && Bands.Count > 1)
                           {
                               CloseBand(newsband);
                           }
                       }
                       ));
            }
        }

        public ICommand OpenSaveNewsSearchCommand
        {
            get
            {
                return _openSaveNewsSearches
                       ??
                       (_openSaveNewsSearches = new RelayCommand<object>((object obj) =>
                       {
                           SaveNews(obj);
                       }
                       ));
            }
        }

        /// <summary>
        /// After each save attempt, availability is recomputed from the stored count, so the
        /// saved-search menu turns on after the first save.
        /// </summary>
        public ICommand SaveNewsSearchBandCommand
        {
            get
            {
                return _saveNewsSearchBand
                       ??
                       (_saveNewsSearchBand = new RelayCommand<object>((object obj) =>
                       {
                           SaveCurrentNewsSearch();
                           if (NewsPreferences.Value.SavedSearches != null && NewsPreferences.Value.SavedSearches.Count > 0)
                           {
                               IsSavedSearchAvailable = true;
                           }
                           else
                           {
                               IsSavedSearchAvailable = false;

                           }
                       }
                       ));
            }
        }

        /// <summary>
        /// After each delete, availability is recomputed from the stored count, so deleting the
        /// last saved search turns the menu off.
        /// </summary>
        public ICommand DeleteSavedSearchCommand
        {
            get
            {
                return _deleteNewsBand
                       ??
                       (_deleteNewsBand = new RelayCommand<object>((object obj) =>
                       {
                           DeleteSavedNewsSearch();
                           if (NewsPreferences.Value.SavedSearches != null && NewsPreferences.Value.SavedSearches.Count > 0)
                           {
                               IsSavedSearchAvailable = true;
                           }
                           else
                           {
                               IsSavedSearchAvailable = false;

                           }
                       }
                       ));
            }
        }
        #endregion

        #endregion

        #region Layout Properties

        public ToolProperties ToolLayoutProperties { get; set; }

        private bool _isBusy;
        /// <summary>
        /// True from construction until CreateDefaultBands first runs.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        #endregion

        #region IActivate Members

        /// <summary>
        /// Held so Deactivate can dispose the connection-state subscription made in ActivatePane.
        /// </summary>
        IDisposable _connectStateSubscription;

        /// <summary>
        /// While news is disconnected, this listens for the news source to connect and then fetches
        /// providers if none are loaded. An empty Bands marks a first activation: menus are set up,
        /// the data requests are sent, stored bands are restored, and the seeded symbol is opened.
        /// Bands.CollectionChanged is hooked last, so those initial adds do not each rewrite
        /// preferences. A later activation only opens a seeded symbol.
        /// </summary>
        public void ActivatePane()
        {
            if (!NewsService.Value.IsConnected)
            {
                var subject = MessagingService<ConnectionStateSubject>.Instance;
                this._connectStateSubscription = subject.Subscribe(
                    (subj) =>
                        {
                            if (subj.Source == ConnectionSource.News
                                && subj.State == ConnectionState.Connected)
                            {
                                if (Providers == null || Providers.Count == 0)
                                {
                                    GetProviders();
                                }
                            }
                        });
            }
            if (Bands.Count <= 0)
            {
                ContextViewModel.Value.PropertyChanged += OnContextViewModelPropertyChanged;
                InitializeSavedSearchMenuItem();
                GetWatchLists();
                GetNewsTypes();
                GetSectorTypes();
                GetProviders();
                GetAccounts();
                CreateDefaultBands();
                LoadSeededBand();
                Bands.CollectionChanged += OnNewsBandsCollectionChanged;
            }
            else
            {
                LoadSeededBand();
            }

            ToolLayoutProperties.PropertyChanged += OnToolLayoutPropertyChanged;
        }

        /// <summary>
        /// Bands.CollectionChanged is unhooked before the bands are closed, so closing them all
        /// does not overwrite the stored open bands with an empty list. Watch-list, context, layout
        /// and connection handlers are released as well, and the context view model is disposed.
        /// </summary>
        public void Deactivate()
        {
            if (AccountGroupMenuItem != null)
            {
                AccountGroupMenuItem.Clear();
            }
            UnsubscribeGlobalContextChanges();

            Bands.CollectionChanged -= OnNewsBandsCollectionChanged;
            ContextViewModel.Value.PropertyChanged -= OnContextViewModelPropertyChanged;
            ContextViewModel.Value.Dispose();

            if (CustomWatchList != null)
            {
                foreach (var wlist in CustomWatchList)
                {
                    wlist.PropertyChanged -= OnWatchlistPropertyChanged;
                }

                ((INotifyCollectionChanged)CustomWatchList).CollectionChanged -= OnCustomWatchListCollectionChanged;
            }

            ToolLayoutProperties.PropertyChanged -= OnToolLayoutPropertyChanged;
            // Reverse() buffers the bands first, so CloseBand can remove each one from Bands
            // inside the loop.
            foreach (NewsBand newsBand in Bands.Reverse())
            {
                CloseBand(newsBand);
            }

            if (_connectStateSubscription != null)
            {
                _connectStateSubscription.Dispose();
            }
        }

        #endregion

        #region IActivatable Members

        /// <summary>
        /// Only the first entry is read, by LoadSeededBand, for a symbol to open on activation.
        /// </summary>
        public List<Context> LocalContext { get; set; }

        #endregion

        #region IMasterTool Members

        public string ToolsInUseName
        {
            get { return "News"; }
        }

        /// <summary>
        /// Always allows deactivation.
        /// </summary>
        public virtual bool CanDeactivate()
        {
            return true;
        }

        public ViewAction NeedViewAction { get; private set; }

        public bool IsReuseable { get; set; }

        public void SavingToolInLayout()
        {

        }
        #endregion

        #region Private Methods

        #region Context ViewModel Methods

        /// <summary>
        /// Reacts only to a non-empty Positions change. It takes the positions map and rebuilds
        /// stored position and account-group bands, both of which gather symbols from it.
        /// </summary>
        void OnContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Positions" && ContextViewModel.Value.Positions != null && ContextViewModel.Value.Positions.Count > 0)
            {
                this.PositionsList = ContextViewModel.Value.Positions;
                CreateDefaultBands(NewsBandType.Position);
                CreateDefaultBands(NewsBandType.AccountGroup);
            }
        }

        /// <summary>
        /// Builds the open-order menu: the all-accounts entry is added with the first account, then
        /// one entry per account. An account with at least one open order is enabled; the others
        /// are shown disabled. For example, orders [A open, B filled] give All, A enabled, B
        /// disabled. With no orders at all, only the all-accounts entry appears. Stored open-order
        /// bands are rebuilt afterwards.
        /// </summary>
        private void OnOrdersComplete(Response<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> response)
        {
            Orders = response.Result.Response;
            bool isAccountInclusive = false;
            foreach (var account in AccountsList)
            {
                // Select yields one bool per order, not a filter. Count() > 0 means any orders
                // exist, and Contains(true) means this account has an open one.
                var isOpenOrderAuthorized = Orders.Select(o => o.AccountNumber == account.Number && o.Status == OrderConstants.OrderStatusOpen);
                if (!isAccountInclusive)
                {
                    OpenOrdersMenuItem = new ObservableCollection<NewsSearchMenuItem>();
                    OpenOrdersMenuItem.Add(new NewsSearchMenuItem()
                    {
                        SearchText = _allOpenOrdersNews,
                        SaveSearchKeyName = _allOpenOrdersNews,
                        Type = NewsBandType.OpenOrder,
                        IsEnable = true
                    });
                    isAccountInclusive = true;
                }

                if (isOpenOrderAuthorized != null && isOpenOrderAuthorized.Count() > 0)
                {
                    if (isOpenOrderAuthorized.Contains(true))
                    {
                        OpenOrdersMenuItem.Add(new NewsSearchMenuItem()
                            {
                                SearchText = account.Name,
                                SaveSearchKeyName = account.Number,
                                Type = NewsBandType.OpenOrder,
                                IsEnable = true
                            });
                        // Only ever set to true here, once any account has an open order.
                        IsOpenOrdersAvailable = true;
                    }
                    else
                    {
                        OpenOrdersMenuItem.Add(new NewsSearchMenuItem()
                            {
                                SearchText = account.Name,
                                SaveSearchKeyName = account.Number,
                                Type = NewsBandType.OpenOrder,
                                IsEnable = false
                            });
                    }
                }
            }

            CreateDefaultBands(NewsBandType.OpenOrder);
        }

        #endregion

        #region News Switch User Services

        /// <summary>
        /// Unhooks the previous lists before taking the new ones, so handlers do not pile up across
        /// reloads. The menu is cleared and rebuilt sorted by name on the UI thread, posting when
        /// called from elsewhere, and each list is watched for renames. With an empty response the
        /// menu stays null. Stored watch-list bands are rebuilt afterwards.
        /// </summary>
        private void OnWatchListRequestComplete(Response<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> response)
        {
            if (CustomWatchList != null)
            {
                foreach (var wlist in CustomWatchList)
                {
                    wlist.PropertyChanged -= OnWatchlistPropertyChanged;
                }

                ((INotifyCollectionChanged)CustomWatchList).CollectionChanged -= OnCustomWatchListCollectionChanged;
            }
            this.CustomWatchList = response.Result.Response;
            this.WatchListMenuItem = null;
            if (CustomWatchList != null)
            {
                if (CustomWatchList.Count > 0)
                {
                    UISync.SimpleSendOrPostDelegate simpleDelegate = null;

                    Action addWatchListItemsAction = () =>
                    {
                        foreach (var list in CustomWatchList.OrderBy(item => item.Name))
                        {
                            list.PropertyChanged += OnWatchlistPropertyChanged;
                            AddWatchListMenuItem(list);
                        }
                    };

                    if (UISync.IsUIThread)
                    {
                        addWatchListItemsAction();
                    }
                    else
                    {
                        if (simpleDelegate == null)
                        {
                            simpleDelegate = () =>
                            {
                                addWatchListItemsAction();
                            };
                        }

                        UISync.Post(simpleDelegate);
                    }
                }

                ((INotifyCollectionChanged)CustomWatchList).CollectionChanged += OnCustomWatchListCollectionChanged;
            }
            CreateDefaultBands(NewsBandType.Watchlist);
        }

        /// <summary>
        /// A rename changes the menu text and its sort order, so the whole menu is rebuilt on the
        /// UI thread.
        /// </summary>
        private void OnWatchlistPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Name"))
            {
                if (UISync.IsUIThread)
                {
                    RePopulateWatchListItems();
                }
                else
                {
                    UISync.Post(RePopulateWatchListItems);
                }
            }
        }

        /// <summary>
        /// Adds an entry to the existing menu for each eligible group, then raises
        /// IsAccountGroupAvailable, since that property has no setter to raise it. Stored group
        /// bands are rebuilt afterwards, whether or not any groups came back.
        /// </summary>
        private void OnAccountGroupRequestComplete(Response<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> response)
        {
            AccountGroupList = response.Result.Response;
            if (AccountGroupList != null && AccountGroupList.Count > 0)
            {
                if (AccountGroupMenuItem == null)
                {
                    AccountGroupMenuItem = new ObservableCollection<NewsSearchMenuItem>();
                }
                foreach (var accountgroup in AccountGroupList)
                {
                    AddAccountGroupMenuItem(accountgroup);
                }

                RaisePropertyChanged(IsAccountGroupAvailablePropertyChangedEventArg);
            }
            CreateDefaultBands(NewsBandType.AccountGroup);
        }

        private void OnFilteredAccountRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            // An error status ends the chain here: no account menu, order request or group request
            // follows.
            if (response.Result.Status != ResponseStatusCode.Error)
            {
                SetAccountListInternal(response.Result.Response);
                GetAccountGroups();
            }
        }

        /// <summary>
        /// Moves the change handler from the old account view to the new one before loading, so
        /// only the current view triggers reloads.
        /// </summary>
        private void SetAccountListInternal(ICollectionView collectionView)
        {
            if (_accounts != null)
            {
                _accounts.CollectionChanged -= OnAccountCollectionViewChanged;
            }

            _accounts = collectionView;

            if (_accounts != null)
            {
                _accounts.CollectionChanged += OnAccountCollectionViewChanged;
            }
            LoadAccounts();
        }

        /// <summary>
        /// Any change in the account view rebuilds the position menu and requests orders again.
        /// </summary>
        private void OnAccountCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadAccounts();
        }

        /// <summary>
        /// The all-accounts entry and the per-account entries appear only when some account has
        /// NetWorth above 0, and each account is enabled only when its own NetWorth is above 0. For
        /// example, accounts A (100) and B (0) give All, A enabled, B disabled; if both are 0 the
        /// menu is empty and IsPositionsAvailable is false. Orders are then requested with an empty
        /// account number.
        /// </summary>
        private void LoadAccounts()
        {
            if (AccountsList != null && AccountsList.Count() > 0)
            {
                if (this.PositionsMenuItem == null)
                {
                    this.PositionsMenuItem = new ObservableCollection<NewsSearchMenuItem>();
                }
                this.PositionsMenuItem.Clear();
                var isPositionAvailable = AccountsList.FirstOrDefault(a => a.NetWorth > 0);
                if (null != isPositionAvailable)
                {
                    this.IsPositionsAvailable = true;
                    this.PositionsMenuItem.Add(new NewsSearchMenuItem()
                               {
                                   SearchText = _allPositionsNews,
                                   SaveSearchKeyName = _allPositionsNews,
                                   Type = NewsBandType.Position,
                                   IsEnable = true
                               });
                }
                else
                {
                    this.IsPositionsAvailable = false;
                }
                if (IsPositionsAvailable)
                {
                    foreach (var account in AccountsList)
                    {
                        this.PositionsMenuItem.Add(new NewsSearchMenuItem()
                            {
                                SearchText = account.Name,
                                SaveSearchKeyName = account.Number,
                                Type = NewsBandType.Position,
                                IsEnable = (account.NetWorth > 0) ? true : false
                            });
                    }
                }
                else
                {
                    this.PositionsMenuItem.Clear();
                }
                var openOrderRequest = new OrderRequest()
                                               {
                                                   AccountNumber = string.Empty,
                                                   OrderRequestType = RequestType.Full
                                               };

                var request = new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(openOrderRequest, response =>
                {
                    OnOrdersComplete(response);
                });
                request.Invoke(OrderService.Value);
            }
        }

        /// <summary>
        /// Only the first added or removed item is handled. Other actions leave watchList null, and
        /// AddRemoveWatchListMenuItem then does nothing. On the UI thread the change is applied at
        /// once and the method returns; otherwise it is posted.
        /// </summary>
        private void OnCustomWatchListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UISync.SimpleSendOrPostDelegate simpleDelegate = null;
            {
                WatchList watchList = null;

                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    watchList = (WatchList)e.NewItems[0];
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    watchList = (WatchList)e.OldItems[0];
                }

                if (UISync.IsUIThread)
                {
                    AddRemoveWatchListMenuItem(e.Action, watchList);
                    return;
                }
                else
                {
                    if (simpleDelegate == null)
                    {
                        simpleDelegate = () => { AddRemoveWatchListMenuItem(e.Action, watchList); };
                    }
                }
            }

            UISync.Post(simpleDelegate);
        }

        /// <summary>
        /// An added list is watched for renames and the whole menu is rebuilt sorted; a removed
        /// list is unwatched and its single menu entry is removed.
        /// </summary>
        private void AddRemoveWatchListMenuItem(NotifyCollectionChangedAction action, WatchList watchList)
        {
            if (watchList != null)
            {
                if (action == NotifyCollectionChangedAction.Add)
                {
                    watchList.PropertyChanged += OnWatchlistPropertyChanged;
                    RePopulateWatchListItems();
                }
                else if (action == NotifyCollectionChangedAction.Remove)
                {
                    watchList.PropertyChanged -= OnWatchlistPropertyChanged;
                    RemoveWatchListMenuItem(watchList);
                }
            }
        }

        /// <summary>
        /// Setting the menu to null makes AddWatchListMenuItem create a fresh collection with the
        /// all-lists entry first. When no lists exist, the menu stays null.
        /// </summary>
        private void RePopulateWatchListItems()
        {
            if (this.CustomWatchList != null)
            {
                this.WatchListMenuItem = null;
                foreach (var list in CustomWatchList.OrderBy(item => item.Name))
                {
                    AddWatchListMenuItem(list);
                }
            }
        }

        #endregion

        #region ToolLayout services

        /// <summary>
        /// Focus changes are pushed down to every band. Toggling IsLinked subscribes to or drops
        /// the global symbol and unlinks the linked band.
        /// </summary>
        private void OnToolLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FocusState" && Bands != null)
            {
                foreach (NewsBand newsBand in Bands)
                {
                    newsBand.ToolLayoutProperties.FocusState = ToolLayoutProperties.FocusState;
                }
            }
            else if (e.PropertyName.Equals("IsLinked"))
            {
                if (ToolLayoutProperties.IsLinked)
                {
                    SubscribeGlobalContextChanges();
                }
                else
                {
                    UnsubscribeGlobalContextChanges();
                }
            }
        }

        #endregion

        #region Bands services

        /// <summary>
        /// Any add, remove or move of a band rewrites the stored open bands.
        /// </summary>
        private void OnNewsBandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SaveOpenBandsToPreferences();
        }

        /// <summary>
        /// Only these four band properties trigger a save; other band changes, such as
        /// DisplaySearchText, are stored only when one of these or Bands itself changes.
        /// </summary>
        private void OnNewsBandPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SearchText" || e.PropertyName == "IsFilterOn" || e.PropertyName == "IsCollapsed" || e.PropertyName == "BandHeight")
            {
                SaveOpenBandsToPreferences();
            }
        }

        #endregion

        #region Link services

        /// <summary>
        /// Syncs immediately after subscribing, so linking opens or retargets the linked band
        /// without waiting for the next symbol change.
        /// </summary>
        private void SubscribeGlobalContextChanges()
        {
            if (GlobalContext != null)
            {
                GlobalContext.Value.PropertyChanged += OnGlobalContextPropertyChanged;
                GlobalSymbolChanged();
            }
        }

        /// <summary>
        /// Only the first linked band is unlinked; it stays open as an ordinary search band.
        /// </summary>
        private void UnsubscribeGlobalContextChanges()
        {
            if (GlobalContext != null)
            {
                GlobalContext.Value.PropertyChanged -= OnGlobalContextPropertyChanged;
                var linkedBand = (from newsBand in Bands
                                   where newsBand.IsLinked
                                   select newsBand).FirstOrDefault();
                if (linkedBand != null)
                {
                    linkedBand.IsLinked = false;
                }
            }
        }

        /// <summary>
        /// Keeps one linked band on the global symbol. With none, a free-text band for the symbol
        /// is added; since no band is linked yet, it goes to index 0. Marking it linked after the
        /// add makes later top-slot bands go below it. An existing linked band only has its display
        /// text replaced. A blank symbol opens nothing.
        /// </summary>
        private void GlobalSymbolChanged()
        {
            var linkedBand = (from newsBand in Bands
                              where newsBand.IsLinked
                              select newsBand).FirstOrDefault();
            if (linkedBand == null)
            {
                if (!string.IsNullOrWhiteSpace(GlobalContext.Value.Symbol))
                {
                    linkedBand = CreateAndAddNewBand(GlobalContext.Value.Symbol);
                    if (linkedBand != null)
                    {
                        linkedBand.IsLinked = true;
                    }
                }
            }
            else
            {
                linkedBand.DisplaySearchText = GlobalContext.Value.Symbol;
            }
        }

        /// <summary>
        /// Acts only while the tool itself is linked, and only on Symbol changes.
        /// </summary>
        private void OnGlobalContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ToolLayoutProperties.IsLinked && GlobalContext != null)
            {
                if (e.PropertyName.Equals("Symbol"))
                {
                    GlobalSymbolChanged();
                }
            }
        }

        #endregion

        #region MyNews services

        /// <summary>
        /// The first call creates the menu with the all-lists entry and turns availability on. Each
        /// list's entry uses its name as both text and key, because CreateNewBand finds watch lists
        /// by name.
        /// </summary>
        private void AddWatchListMenuItem(WatchList watchlist)
        {
            if (WatchListMenuItem == null)
            {
                WatchListMenuItem = new ObservableCollection<NewsSearchMenuItem>();
                IsWatchListAvailable = true;
                WatchListMenuItem.Add(new NewsSearchMenuItem()
                                          {
                                              SearchText = _allWatchListNews,
                                              SaveSearchKeyName = _allWatchListNews,
                                              Type = NewsBandType.Watchlist,
                                              IsEnable = true
                                          });
            }
            WatchListMenuItem.Add(new NewsSearchMenuItem()
                                      {
                                          SearchText = watchlist.Name,
                                          SaveSearchKeyName = watchlist.Name,
                                          Type = NewsBandType.Watchlist,
                                          IsEnable = true
                                      });
        }

        /// <summary>
        /// Only groups that pass VerifyAccountGroupForEligibleAccount get an entry, and every added
        /// entry is enabled. Ineligible or null groups are skipped.
        /// </summary>
        private void AddAccountGroupMenuItem(AccountGroup accountgroup)
        {
            var IsMenuEnabled = VerifyAccountGroupForEligibleAccount(accountgroup);

            if (null != accountgroup)
            {
                if (IsMenuEnabled)
                {
                    AccountGroupMenuItem.Add(new NewsSearchMenuItem()
                    {
                        SearchText = accountgroup.GroupName,
                        SaveSearchKeyName = accountgroup.GroupId,
                        Type = NewsBandType.AccountGroup,
                        IsEnable = true
                    });
                }
            }
        }

        /// <summary>
        /// True when at least one of the group's account numbers matches a loaded account whose
        /// AccountType is "0" or "6". Numbers that match no loaded account are ignored, and a group
        /// with no accounts, or no loaded accounts, gives false.
        /// </summary>
        private bool VerifyAccountGroupForEligibleAccount(AccountGroup accountgroup)
        {
            var IsMenuEnabled = false;
            if (null != accountgroup)
            {
                if (AccountsList != null && accountgroup.AccountNumbers.Any())
                {
                    var selectedAccountList =
                        accountgroup.AccountNumbers.Select(
                            accountNumber =>
                            AccountsList.FirstOrDefault(x => x.Number.Equals(accountNumber)))
                                    .ToList();

                    IsMenuEnabled = selectedAccountList.Any(account => null != account && (account.AccountType.Equals("0") || account.AccountType.Equals("6")));
                }
            }
            return IsMenuEnabled;
        }

        private void RemoveWatchListMenuItem(WatchList watchlist)
        {
            if (WatchListMenuItem != null)
            {
                var selectedWatchListMenuItem =  WatchListMenuItem.Where(m => m.SearchText == watchlist.Name && m.Type == NewsBandType.Watchlist).FirstOrDefault();
                if (selectedWatchListMenuItem != null)
                {
                    WatchListMenuItem.Remove(selectedWatchListMenuItem);
                }
                // The all-lists entry is always first, so more than one entry means at least one
                // real list remains; removing the last list turns availability off.
                IsWatchListAvailable = WatchListMenuItem.Count > 1;
            }
        }

        #endregion

        #region LoadSeededBands

        /// <summary>
        /// Opens a free-text band for the symbol in the first LocalContext entry, then clears that
        /// entry. The entry is cleared even when the band is refused at the ten-band cap.
        /// </summary>
        private void LoadSeededBand()
        {
            if (LocalContext != null && LocalContext.Count > 0)
            {
                var symbol = LocalContext[0].Symbol;
                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    var newsband = CreateAndAddNewBand(symbol);
                    LocalContext[0].Clear();
                }
            }
        }
        #endregion

        #region Providers attributes search

        /// <summary>
        /// Created once and reused whenever Providers changes.
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs ProvidersPropertyChangedEventArg =
                                                    new System.ComponentModel.PropertyChangedEventArgs("Providers");

        #endregion

        #endregion
    }
}
