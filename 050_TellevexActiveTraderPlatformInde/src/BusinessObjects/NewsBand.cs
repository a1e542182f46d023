/*
 * Turns a news band's search text into a news subscription and shows the headlines that come back.
 * The text is split into tokens, and tokens that look like symbols are sent for quotes. Once every
 * quote has arrived, ProcessSymbolValidation sends the valid symbols and the leftover keywords to
 * UpdateHeadLines as one request. _isNewsRequestInProcess keeps the many per-quote notifications
 * from sending more than one request. A modal filter dialog edits providers, news types, sectors
 * and time frame; ApplyFilter commits them into comma-joined strings and _actual* fields, and
 * closing the dialog reloads the lists from those committed values.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Util;
    using Tellevex.Kali.CommonUI.PAL;

    public class NewsBand : BaseQuoteViewModel
    {
        /// <summary>
        /// Day offsets are negative because they are passed to AddDays on SessionModel.DratefenTime
        /// to reach back from it; AllAvailable uses this 180-day reach, while LastWeek and
        /// LastMonth use the two constants below.
        /// </summary>
        private const int _defaultBackDaysCount = -180;
        /// <summary>
        /// Headline count requested at the default band height; UpdateHeadLines scales it up in
        /// proportion for taller bands.
        /// </summary>
        private const int _defaultHeadlineCount = 5;
        private const int _lastWeekBackDaysCount = -7;
        private const int _lastMonthBackDaysCount = -30;
        private string _searchKey;
        private string _selectedSearchTypeKeyName;
        private int _selectedTab;
        private bool _noResults;
        /// <summary>
        /// While true, edits to DisplaySearchText do not start a search, valid symbols are not
        /// upper-cased in the displayed text, and the base context symbol is cleared instead of
        /// following the first valid quote.
        /// </summary>
        private bool _isQuickSearch;
        private string _searchText;
        private string _displaySearchText;
        private bool _isCollapsed;
        private bool _isFilterOn;
        private bool _isLinked;
        /// <summary>
        /// Set once a news request has gone out for the current search (or CallHistoricDataCommand
        /// ran), cleared when a new search starts or the headline collection changes; it keeps one
        /// search from sending several requests as each quote reports.
        /// </summary>
        private bool _isNewsRequestInProcess;
        private NewsBandType _selectedSearchType = NewsBandType.All;

        /// <summary>
        /// Request of the live subscription; UnSubscribe sends it back to the service and nulls it,
        /// and UpdateHeadLines replaces it.
        /// </summary>
        private NewsRequest _currentNewsRequest;
        private ObservableCollection<IShuttleBoxItem> _availProviders;
        private ObservableCollection<IShuttleBoxItem> _availNewsTypes;
        private ObservableCollection<IShuttleBoxItem> _availSectorTypes;
        /// <summary>
        /// Upper-cased symbols whose quotes came back valid, sent as SymbolList; one entry shows
        /// the quick quote, more than one shows the multi-symbol view.
        /// </summary>
        private List<string> _validQuoteSymbols = new List<string>();
        /// <summary>
        /// Tokens sent as KeywordList: tokens that fail the symbol patterns plus tokens whose quote
        /// came back invalid.
        /// </summary>
        private List<string> _invalidQuoteSymbols = new List<string>();
        /// <summary>
        /// Comma and space: separators for splitting the search text and for the whole-word
        /// replacement done in the displayed text.
        /// </summary>
        private char[] _commonDelims = new char[] { ',', ' ' };
        private ReadOnlyObservableCollection<NewsHeadLine> _headlines;
        private ATModalWindow _filterControl;
        private ObservableCollection<IShuttleBoxItem> _selectedProviders = new ObservableCollection<IShuttleBoxItem>();
        private ObservableCollection<IShuttleBoxItem> _selectedNewsTypes = new ObservableCollection<IShuttleBoxItem>();
        private ObservableCollection<IShuttleBoxItem> _selectedSectorTypes = new ObservableCollection<IShuttleBoxItem>();
        /// <summary>
        /// Provider codes given at construction; ClearFilter restores the provider selection to
        /// these.
        /// </summary>
        private string _defaultProviders;
        /// <summary>
        /// Maximum headline count of the latest request, computed from BandHeight in
        /// UpdateHeadLines.
        /// </summary>
        private uint _headlineCount;
        private bool _isViewLoaded;
        // Filter command
        private ICommand _showFilterDialog;
        private ICommand _cancelFilter;
        private ICommand _clearFilter;
        private ICommand _applyFilter;
        private ICommand _callHistoricData;
        private ICommand _markViewAsLoaded;
        private ICommand _openHelpCommand;

        /// <summary>
        /// _actualFromDate, _actualToDate and _actualFilterTimeFrame hold the committed time frame;
        /// the dialog edits FromDate, ToDate and FilterTimeFrame, and closing it copies these back,
        /// so edits that were not applied are dropped.
        /// </summary>
        private DateTime _actualFromDate;
        private DateTime _actualToDate;
        private TimeFrame _actualFilterTimeFrame;
        private TimeFrame _filterTimeFrame;
        private DateTime _fromDate;
        private DateTime _toDate;
        private double _bandHeight;
        /// <summary>
        /// Baseline height; a BandHeight above it raises the requested headline count in
        /// proportion.
        /// </summary>
        private double _defaultBandHeight = 131;
        private ReadOnlyObservableCollection<NewsTopicCodes> _newsTypeList;
        private ReadOnlyObservableCollection<NewsTopicCodes> _sectorTypeList;
        /// <summary>
        /// Every token of the last parsed search, symbol-like or not; GetInvalidQuoteSymbols draws
        /// the keyword list from it.
        /// </summary>
        private List<string> _allSymbolsList = new List<string>();
        private bool _isSectorVisible = true;
        private bool _isProviderVisible = true;

        /// <summary>
        /// Cached event args so these notifications do not build a new args object each time.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsRecentlyAddedPropertyChangedArgs = new PropertyChangedEventArgs("IsRecentlyAdded");
        private static readonly PropertyChangedEventArgs IsSectorVisiblePropertyChangedArgs = new PropertyChangedEventArgs("IsSectorVisible");
        private static readonly PropertyChangedEventArgs IsProviderVisiblePropertyChangedArgs = new PropertyChangedEventArgs("IsProviderVisible");

        private bool _isRecentlyAdded;

        public NewsBand(string quickSearchName = null, string quickSearchSymbols = null, bool isQuickSearch = false, NewsBandType bandType = NewsBandType.All, int displayOrder = 0, string selectedSearchTypeKeyName = null,
                                               NewsPreferenceData newsPreferenceData = null, List<NewsWireInfo> providerList = null, ReadOnlyObservableCollection<NewsTopicCodes> newsTypeList = null,
                                               ReadOnlyObservableCollection<NewsTopicCodes> sectorTypeList = null, string providersInPreferences = null)
        {
            NewsService = ClassFactory.CreateInstance<INewsService>();
            SessionModel = ClassFactory.CreateInstance<SessionModel>();
            OpenNewsStoryCommand = ClassFactory.CreateInstance<IOpenNewsStoryCommand>();
            LocalContext = new List<Context>();
            LocalContext.Add(new Context());
            // The band listens to its own PropertyChanged so it can hook quote items when the base
            // class raises QuoteItemList.
            PropertyChanged += OnNewsBandPropertyChanged;
            _defaultProviders = providersInPreferences;

            // Preference values (filter state, time frame, Providers, NewsTypes, Sectors) must be
            // in place before the filter lists are built below, because RefineProviders and
            // ProcessNewsTopicCode read them to decide which items start selected.
            if (newsPreferenceData != null)
            {
                SetValuesFromPreferenceData(newsPreferenceData);
            }
            else
            {
                SetDefaultValues(providersInPreferences);
            }

            DisplayOrder = displayOrder;
            ScrollToTop = false;

            // _isQuickSearch and SelectedSearchType are set before DisplaySearchText and
            // SearchText because both setters read them; on a non-quick band the DisplaySearchText
            // setter forwards the text to SearchText and starts a search, while a quick search
            // only records the name and relies on SearchText below.
            _isQuickSearch = isQuickSearch;
            SelectedSearchType = bandType;
            DisplaySearchText = quickSearchName;
            SelectedSearchTypeKeyName = selectedSearchTypeKeyName;
            SearchText = quickSearchSymbols;
            _newsTypeList = newsTypeList;
            _sectorTypeList = sectorTypeList;

            // Populate filter lists
            RefineProviders(providerList);

            AvailNewsTypes = RefineNewsFilterItems(newsTypeList,TopicLookUpType.NewsType);
            AvailSectorTypes = RefineNewsFilterItems(sectorTypeList, TopicLookUpType.Sector);
            // Later additions to the source topic lists are mirrored into the available lists by
            // these handlers; the lists are kept in fields so Deactivate can detach them.
            if (newsTypeList != null)
            {
                ((INotifyCollectionChanged)newsTypeList).CollectionChanged += OnNewsTypeListCollectionChanged;
            }

            if (sectorTypeList != null)
            {
                ((INotifyCollectionChanged)sectorTypeList).CollectionChanged += OnSectorTypeListCollectionChanged;
            }
        }

        #region Command Interfaces

        public INewsService NewsService { get; set; }

        public SessionModel SessionModel { get; set; }

        public IOpenNewsStoryCommand OpenNewsStoryCommand { get; set; }

        #endregion

        #region Public Properties
        public bool IsLinked
        {
            get
            {
                return _isLinked;
            }
            set
            {
                if (_isLinked != value)
                {
                    _isLinked = value;
                    RaisePropertyChanged("IsLinked");
                }
            }
        }


        public NewsBandType SelectedSearchType
        {
            get
            {
                return _selectedSearchType;
            }
            set
            {
                if (_selectedSearchType != value)
                {
                    _selectedSearchType = value;
                    RaisePropertyChanged("SelectedSearchType");
                }
            }
        }

        public string SelectedSearchTypeKeyName
        {
            get
            {
                return _selectedSearchTypeKeyName;
            }
            private set
            {
                if (_selectedSearchTypeKeyName != value)
                {
                    _selectedSearchTypeKeyName = value;
                    RaisePropertyChanged("SelectedSearchTypeKeyName");
                }
            }
        }

        public bool NoResults
        {
            get
            {
                return _noResults;
            }
            private set
            {
                if (_noResults != value)
                {
                    _noResults = value;
                    RaisePropertyChanged("NoResults");
                }
            }
        }

        public ReadOnlyObservableCollection<NewsHeadLine> Headlines
        {
            get
            {
                return _headlines;
            }
            // The collection-changed handler moves from the old collection to the new one, so only
            // the collection being shown can clear NoResults or release the in-process flag.
            private set
            {
                if (_headlines != value)
                {
                    if (_headlines != null)
                    {
                        ((INotifyCollectionChanged)_headlines).CollectionChanged -= OnNewsHeadLinesCollectionChanged;
                    }
                    _headlines = value;
                    if (_headlines != null)
                    {
                        ((INotifyCollectionChanged)_headlines).CollectionChanged += OnNewsHeadLinesCollectionChanged;
                    }
                    RaisePropertyChanged("Headlines");
                }
            }
        }

        public string SearchKey
        {
            get
            {
                return _searchKey;
            }
            // Holds a new GUID for each request; CallHistoricDataCommand sends this key to the
            // news service.
            private set
            {
                if (_searchKey != value)
                {
                    _searchKey = value;
                    RaisePropertyChanged("SearchKey");
                }
            }
        }

        public ObservableCollection<IShuttleBoxItem> AvailProviders
        {
            get
            {
                return _availProviders;
            }
            private set
            {
                if (_availProviders != value)
                {
                    _availProviders = value;
                    RaisePropertyChanged("AvailProviders");
                }
            }
        }

        public ObservableCollection<IShuttleBoxItem> SelectedProviders
        {
            get
            {
                return _selectedProviders;
            }
            private set
            {
                if (_selectedProviders != value)
                {
                    _selectedProviders = value;
                    RaisePropertyChanged("SelectedProviders");
                }
            }
        }

        public ObservableCollection<IShuttleBoxItem> AvailNewsTypes
        {
            get
            {
                return _availNewsTypes;
            }
            private set
            {
                if (_availNewsTypes != value)
                {
                    _availNewsTypes = value;
                    RaisePropertyChanged("AvailNewsTypes");
                }
            }
        }

        public ObservableCollection<IShuttleBoxItem> SelectedNewsTypes
        {
            get
            {
                return _selectedNewsTypes;
            }
            private set
            {
                if (_selectedNewsTypes != value)
                {
                    _selectedNewsTypes = value;
                    RaisePropertyChanged("SelectedNewsTypes");
                }
            }
        }

        public ObservableCollection<IShuttleBoxItem> AvailSectorTypes
        {
            get
            {
                return _availSectorTypes;
            }
            private set
            {
                if (_availSectorTypes != value)
                {
                    _availSectorTypes = value;
                    RaisePropertyChanged("AvailSectorTypes");
                }
            }
        }

        public ObservableCollection<IShuttleBoxItem> SelectedSectorTypes
        {
            get
            {
                return _selectedSectorTypes;
            }
            private set
            {
                if (_selectedSectorTypes != value)
                {
                    _selectedSectorTypes = value;
                    RaisePropertyChanged("SelectedSectorTypes");
                }
            }
        }

        public int SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                if (_selectedTab != value)
                {
                    _selectedTab = value;
                    RaisePropertyChanged("SelectedTab");
                }
            }
        }

        public bool DisplayQuickQuote
        {
            get
            {
                // Example: on an expanded, non-quick band, 'IBM' resolving to one valid quote
                // gives true; 'IBM MSFT' with two valid quotes gives false here and true for
                // ShowMultiSymbols.
                return !_isQuickSearch && _validQuoteSymbols.Count == 1 && !IsCollapsed;
            }
        }

        public bool ShowMultiSymbols
        {
            get
            {
                return _validQuoteSymbols.Count > 1;
            }
        }

        public string SaveSearchKeyName { get; set; }
        public string DisplayName { get; set; }

        public int DisplayOrder { get; set; }

        public bool IsRecentlyAdded
        {
            get
            {
                return _isRecentlyAdded;
            }
            // Raises the change on every assignment, even when the value is unchanged.
            internal set
            {
                _isRecentlyAdded = value;
                RaisePropertyChanged(IsRecentlyAddedPropertyChangedArgs);
            }
        }

        public string DisplaySearchText
        {
            get
            {
                return _displaySearchText;
            }
            set
            {
                // Reference and ordinal inequality gets past this check, but the branches below
                // treat text differing only in case as unchanged.
                if (_displaySearchText != value)
                {
                    // clear before set
                    ClearError("DisplaySearchText");

                    // clear all symbols
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        ContextViewModel.BaseContext.Symbol = string.Empty;
                        if (ContextViewModel.BaseContext.ContainsKey("CUSIP"))
                        {
                            ContextViewModel.BaseContext.Remove("CUSIP");
                        }
                        ContextViewModel.BaseContext["SecurityType"] = string.Empty;

                        // Blank text stops the live subscription and streaming, empties both
                        // symbol lists and sets _searchText directly, so SearchText's fetch never
                        // runs for blank input.
                        UnSubscribe();
                        StopStreaming();
                        ClearHeadlines();
                        _displaySearchText = value;
                        _searchText = value;
                        _validQuoteSymbols.Clear();
                        _invalidQuoteSymbols.Clear();
                        RaisePropertyChanged("DisplaySearchText");
                        RaisePropertyChanged("DisplayQuickQuote");
                        RaisePropertyChanged("SearchText");

                        return;
                    }

                    // The comparison ignores case, so changing only the case of the text (say
                    // 'ibm' to 'IBM') neither stores the new text nor starts a search.
                    if (!value.Equals(_displaySearchText, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // reset quote list
                        if (QuoteItemList != null && QuoteItemList.Count > 0)
                        {
                            // Quote items of the old search are detached so their late quote
                            // updates cannot start validation for the new text.
                            QuoteItemList.ForEach(quoteitem => quoteitem.PropertyChanged -= OnQuoteItemPropertyChanged);
                            _validQuoteSymbols.Clear();
                            _invalidQuoteSymbols.Clear();
                        }

                        UnSubscribe();
                        StopStreaming();
                        ClearHeadlines();
                        _displaySearchText = value;
                        RaisePropertyChanged("DisplaySearchText");
                        // if the string contains | it can't be quick search (pick from quick quote)
                        if (value.Contains("|"))
                        {
                            // Text containing '|' is marked as not a quick search and an error is
                            // shown on the field; the text is still passed on to SearchText below.
                            _isQuickSearch = false;
                            SetError("DisplaySearchText", "Keyword search can't contain |");
                        }

                        // A non-null _searchText means an earlier search was shown, so typing over
                        // it turns the band into a plain All search with no saved key name.
                        if (_searchText != null)
                        {
                            ResetSearchType();
                            _isQuickSearch = false;
                        }

                        if (!_isQuickSearch)
                        {
                            SearchText = value;
                        }
                        RaisePropertyChanged("DisplayQuickQuote");
                        RaisePropertyChanged("ShowMultiSymbols");
                    }
                }
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            private set
            {
                // The backing field is never assigned here: GetNewsHeadLines stores the text (with
                // option symbols swapped for their underlying) and raises SearchText. Null, or
                // text equal ignoring case, starts nothing.
                if (value != null && !value.Equals(_searchText, StringComparison.InvariantCultureIgnoreCase))
                {
                    GetNewsHeadLines(value);
                }

                // A linked band pushes the value to the global context on every assignment, even
                // when no search starts.
                if (IsLinked)
                {
                    GlobalContext.Symbol = value;
                }
            }
        }

        public string Providers { get; set; }

        public DateTime ToDate
        {
            get
            {
                return _toDate;
            }
            set
            {
                if (_toDate != value)
                {
                    _toDate = value;
                    // Any date edit marks the time frame dirty, which ApplyFilter checks before
                    // sending a new request.
                    IsTimeFrameDirty = true;
                    RaisePropertyChanged("ToDate");
                }
            }
        }

        public DateTime FromDate
        {
            get
            {
                return _fromDate;
            }
            set
            {
                if (_fromDate != value)
                {
                    _fromDate = value;
                    IsTimeFrameDirty = true;
                    RaisePropertyChanged("FromDate");
                }
            }
        }

        public bool IsFilterOn
        {
            get
            {
                return _isFilterOn;
            }
            set
            {
                if (_isFilterOn != value)
                {
                    _isFilterOn = value;
                    RaisePropertyChanged("IsFilterOn");
                    RaisePropertyChanged("FilterHeader");
                }
            }
        }

        public string Sectors { get; set; }

        public string NewsTypes { get; set; }

        public string FilterHeader
        {
            get
            {
                if (IsFilterOn)
                {
                    return "Filters: ON";
                }
                return "Filters: OFF";
            }
        }

        public bool IsCollapsed
        {
            get
            {
                return _isCollapsed;
            }
            set
            {
                if (_isCollapsed != value)
                {
                    _isCollapsed = value;
                    RaisePropertyChanged("IsCollapsed");
                    RaisePropertyChanged("DisplayQuickQuote");
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return true;
            }
        }

        // Filter adjustments  
        /* Keeps track of dirty flags */

        public bool IsProviderDirty { get; set; }

        public bool IsNewsTypeDirty { get; set; }

        public bool IsSectorTypeDirty { get; set; }

        public bool IsTimeFrameDirty { get; set; }

        public TimeFrame FilterTimeFrame
        {
            get
            {
                return _filterTimeFrame;
            }
            set
            {
                if (_filterTimeFrame != value)
                {
                    // The four Is* flags are derived from this value, so all four are raised
                    // together whenever it changes.
                    _filterTimeFrame = value;
                    IsTimeFrameDirty = true;
                    RaisePropertyChanged("IsCustomDate");
                    RaisePropertyChanged("IsLastWeek");
                    RaisePropertyChanged("IsAllAvailable");
                    RaisePropertyChanged("IsLastMonth");
                }
            }
        }

        public bool IsCustomDate
        {
            get
            {
                if (FilterTimeFrame != TimeFrame.Custom)
                {
                    return false;
                }

                return true;
            }

            set
            {
                // Assigning false is ignored. Turning custom on when the committed frame was not
                // custom seeds both dates with SessionModel.DratefenTime, a one-day range the user
                // then edits; if the committed frame was already custom, the dates being edited
                // are kept.
                if (value)
                {
                    FilterTimeFrame = TimeFrame.Custom;
                    if (_actualFilterTimeFrame != TimeFrame.Custom)
                    {
                        if (SessionModel.DratefenTime != null)
                        {
                            FromDate = ToDate = SessionModel.DratefenTime.Value;
                        }
                    }
                }
            }
        }

        public bool IsLastWeek
        {
            get
            {
                if (FilterTimeFrame != TimeFrame.LastWeek)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (value)
                {
                    FilterTimeFrame = TimeFrame.LastWeek;
                }
            }
        }

        public bool IsAllAvailable
        {
            get
            {
                if (FilterTimeFrame != TimeFrame.AllAvailable)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (value)
                {
                    FilterTimeFrame = TimeFrame.AllAvailable;
                }
            }
        }

        public bool IsLastMonth
        {
            get
            {
                if (FilterTimeFrame != TimeFrame.LastMonth)
                {
                    return false;
                }

                return true;
            }

            set
            {
                if (value)
                {
                    FilterTimeFrame = TimeFrame.LastMonth;
                }
            }
        }

        public double BandHeight
        {
            get
            {
                return _bandHeight;
            }
            set
            {
                if (value != _bandHeight)
                {
                    _bandHeight = value;
                    RaisePropertyChanged("BandHeight");
                }
            }
        }

        /// <summary>
        /// Plain auto-property; the UpdateHeadLines callback sets it and raises its change by name.
        /// </summary>
        public bool ScrollToTop { get; set; }

        public bool IsSectorVisible
        {
            get
            {
                return _isSectorVisible;
            }
            set
            {
                if (value != _isSectorVisible)
                {
                    _isSectorVisible = value;
                    RaisePropertyChanged(IsSectorVisiblePropertyChangedArgs);
                }
            }
        }

        public bool IsProviderVisible
        {
            get
            {
                return _isProviderVisible;
            }
            set
            {
                if (value != _isProviderVisible)
                {
                    _isProviderVisible = value;
                    RaisePropertyChanged(IsProviderVisiblePropertyChangedArgs);
                }
            }
        }

        private void GetNewsHeadLines(string value)
        {
            // Web searches go straight to UpdateHeadLines; other types except QuickSearch split
            // the text, request quotes for symbol-like tokens and leave the news request to
            // ProcessSymbolValidation once the quotes arrive.
            if (value != null && SelectedSearchType != NewsBandType.Web && SelectedSearchType != NewsBandType.QuickSearch)
            {
                // Cleared so ProcessSymbolValidation can send exactly one request for this search.
                _isNewsRequestInProcess = false;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    // NoResults stays true until a response or a collection change reports
                    // headlines.
                    NoResults = true;
                    _allSymbolsList = ParseMultipleSearchKey(value);
                    // Example: if the split yields 'ibm' and 'AT&T', 'AT&T' fails every symbol
                    // pattern and is dropped here, leaving 'ibm' for the quote request; option
                    // symbols are kept even when the patterns reject them.
                    _symbolList = _allSymbolsList.Where(i => ((IsInvalidQuoteSymbol(i)) == false) || IsOption(i)).ToList();

                    // More than 20 symbol tokens on a non-quick band only sets an error: no quotes
                    // are requested and the text is not stored.
                    if (_symbolList != null && _symbolList.Count > 20 && _isQuickSearch == false)
                    {
                        _isQuickSearch = false;
                        SetError("DisplaySearchText", "Max 20 keywords");
                    }
                    else
                    {
                        // An option symbol is replaced by its upper-cased underlying, both in the
                        // text stored as _searchText and in the displayed text.
                        CheckForOptionSymbol(ref value);
                        _searchText = value;
                        // Duplicates are removed before upper-casing, then each token is converted
                        // from option to underlying and upper-cased before RequestQuote is called.
                        _symbolList = _symbolList.Distinct().Select(i =>
                                                                {
                                                                    CheckForOptionSymbol(ref i);
                                                                    return i.ToUpper();
                                                                }).ToList();
                        RequestQuote();
                        RaisePropertyChanged("SearchText");
                        RaisePropertyChanged("DisplaySearchText");
                    }
                }
                else
                {
                    // Blank input clears the display symbol and search text without sending any
                    // request.
                    DisplaySymbol = _searchText = value;
                    _isQuickSearch = false;
                    RaisePropertyChanged("SearchText");
                }
            }
            else if (SelectedSearchType == NewsBandType.Web)
            {
                _searchText = value;
                RaisePropertyChanged("SearchText");
                UpdateHeadLines();
            }

            // When every parsed token failed the patterns (only 'AT&T', say), no quote item will
            // report, so the keywords are gathered and the request is sent directly.
            if (_allSymbolsList != null && _allSymbolsList.Count > 0 && _allSymbolsList.All(i => IsInvalidQuoteSymbol(i)))
            {
                GetInvalidQuoteSymbols();
                _searchText = value;
                UpdateHeadLines();
            }
        }

        private bool IsInvalidQuoteSymbol(string value)
        {                
            // A token is a keyword when it is non-empty and either longer than 32 characters or
            // matches none of: letters, digits and - . / (like 'BRK.B'); two parts joined by ':';
            // a dot then letters; letters ending in '='. 'IBM' and 'EUR=' pass as possible
            // symbols, 'AT&T' is a keyword; null or empty gives false.
            return string.IsNullOrEmpty(value) == false && (value.Length > 32 || (
                Regex.Match(value, @"^[-./0-9a-zA-Z]+?\s*$").Success == false &&
                Regex.Match(value, @"^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\s*$").Success == false &&
                Regex.Match(value, @"^[.][a-zA-Z]+$").Success == false &&
                Regex.Match(value, @"^[a-zA-Z]+=\s*$").Success == false));
        }

        public void RefineProviders(List<NewsWireInfo> list)
        {
            // Builds the provider list once: later calls do nothing while AvailProviders is set,
            // and a null or empty list leaves it null. With no Providers string every provider
            // starts selected; otherwise a provider is selected when its code occurs in the
            // string.
            if (AvailProviders == null && list != null && list.Count > 0)
            {
                AvailProviders = new ObservableCollection<IShuttleBoxItem>();
                NewsFilterItem filterAndInfo;
                foreach (NewsWireInfo item in list)
                {
                    filterAndInfo = new NewsFilterItem
                    {
                        Code = item.Code,
                        Text = item.Text,
                        FilterItemType = TopicLookUpType.Provider,
                    };
                    if (Providers != null)
                    {
                        filterAndInfo.IsSelected = Providers.Contains(filterAndInfo.Code);
                    }
                    else
                    {
                        filterAndInfo.IsSelected = true;
                    }

                    AvailProviders.Add(filterAndInfo);
                }
            }
        }

        private ObservableCollection<IShuttleBoxItem> RefineNewsFilterItems(ReadOnlyObservableCollection<NewsTopicCodes> topicCodes,
                                                                         TopicLookUpType filterType,
                                                                         NewsFilterItem parent = null)
        {
            // A null source gives an empty list rather than null, so the collection-changed
            // handlers can add to it later.
            ObservableCollection<IShuttleBoxItem> filterItems = new ObservableCollection<IShuttleBoxItem>();
            if (topicCodes != null)
            {
                for (int index = 0; index < topicCodes.Count; index++)
                {
                    filterItems.Add(ProcessNewsTopicCode(topicCodes[index], filterType, parent));
                }
            }
            return filterItems;
        }

        private NewsFilterItem ProcessNewsTopicCode(NewsTopicCodes newsTopicCodes, TopicLookUpType filterType, NewsFilterItem parent)
        {
            // Builds one filter item and, recursively, its children. A parent starts selected only
            // when all its children are; with the filter off every item is then forced selected,
            // and with it on a leaf is selected when its code occurs in NewsTypes or Sectors, or
            // always when that string is empty.
            NewsFilterItem filterAndInfo = new NewsFilterItem
            {
                Code = newsTopicCodes.Code,
                Text = newsTopicCodes.Description,
                FilterItemType = filterType
            };

            if (newsTopicCodes.HasChildren)
            {
                filterAndInfo.Children = new ObservableCollection<IShuttleBoxItem>();
                foreach (NewsTopicCodes child in newsTopicCodes.Children)
                {
                    {
                        filterAndInfo.Children.Add(ProcessNewsTopicCode(child, filterType, filterAndInfo));
                    }
                }
                filterAndInfo.IsSelected = filterAndInfo.Children.All(child => child.IsSelected);
            }

            if (IsFilterOn == false)
            {
                filterAndInfo.IsSelected = true;
            }
            else
            {
                if (filterAndInfo.HasChildren == false)
                {
                    switch (filterType)
                    {
                        case TopicLookUpType.NewsType:
                            if (string.IsNullOrEmpty(NewsTypes) == false)
                            {
                                filterAndInfo.IsSelected = NewsTypes.Contains(filterAndInfo.Code);
                            }
                            else
                            {
                                filterAndInfo.IsSelected = true;
                            }
                            break;

                        case TopicLookUpType.Sector:
                            if (string.IsNullOrEmpty(Sectors) == false)
                            {
                                filterAndInfo.IsSelected = Sectors.Contains(filterAndInfo.Code);
                            }
                            else
                            {
                                filterAndInfo.IsSelected = true;
                            }
                            break;
                    }
                }
            }

            return filterAndInfo;
        }

        private void SetDefaultValues(string providersInPreferences)
        {
            // Used when no preferences were saved: filter off, all-available time frame, default
            // height and a new search key.
            Providers = providersInPreferences;
            SetDefautTimeFrame();
            IsFilterOn = false;
            Sectors = null;
            SearchKey = Convert.ToString(Guid.NewGuid());
            BandHeight = _defaultBandHeight;
        }

        private void ClearHeadlines()
        {
            if (Headlines != null)
            {
                Headlines = null;
            }
        }

        private void CheckForOptionSymbol(ref string value)
        {
            // The option token is replaced in place by its upper-cased underlying, and each
            // occurrence of the token in the displayed text is replaced too, so the user sees the
            // underlying symbol.
            if (IsOption(value))
            {
                var realSymbol = GetUnderlyingFromOption(value).ToUpper();
                if (_displaySearchText.Contains(value))
                {
                    _displaySearchText = _displaySearchText.Replace(value, realSymbol);
                }
                value = realSymbol;
            }
        }

        private List<string> ParseMultipleSearchKey(string value)
        {
            // Splits with the comma and space delimiters through the NewsSearchSplit string
            // extension.
            return new List<string>(value.NewsSearchSplit(_commonDelims));
        }

        private void ProcessSymbolValidation()
        {
            // Runs on each quote arrival but acts only when every quote item has a quote and no
            // request has been sent for this search; it rebuilds both lists, upper-cases valid
            // symbols in the displayed text, points the base context at the first valid security
            // and sends the request.
            if (QuoteItemList.FirstOrDefault(m => m.Quote == null) == null && _isNewsRequestInProcess == false)
            {
                // Set first so notifications raised further down cannot re-enter and send a second
                // request.
                _isNewsRequestInProcess = true;

                string ValidSymbol = string.Empty;
                bool IsSearchTextChanged = false;
                QuoteItem FirstQuoteItem = null;
                _validQuoteSymbols.Clear();
                _invalidQuoteSymbols.Clear();
                // Keywords start as the pattern-rejected tokens; symbols whose quote is invalid
                // are appended below, so both end up in KeywordList.
                GetInvalidQuoteSymbols();

                if (QuoteItemList.Count > 0)
                {
                    QuoteItemList.ForEach(quoteItem =>
                    {
                        if (quoteItem.Quote.IsValidQuote)
                        {
                            _validQuoteSymbols.Add(quoteItem.Quote.FpsSymbol.ToUpper());

                            if (_validQuoteSymbols.Count == 1)
                            {
                                ValidSymbol = _validQuoteSymbols[0];
                                FirstQuoteItem = quoteItem;
                            }

                            if (!_isQuickSearch)
                            {
                                // Whole-word, case-insensitive replacement: 'ibm news' becomes
                                // 'IBM news' when 'ibm' resolved to a valid quote, and 'news' is
                                // untouched.
                                _displaySearchText = _displaySearchText.ReplaceWord(quoteItem.Symbol, quoteItem.Symbol.ToUpper(), _commonDelims, StringComparison.InvariantCultureIgnoreCase);
                                IsSearchTextChanged = true;
                            }
                        }
                        else
                        {
                            // An invalid item is detached at once; valid items are detached by
                            // UpdateHeadLines after the request is sent.
                            quoteItem.PropertyChanged -= OnQuoteItemPropertyChanged;
                            _invalidQuoteSymbols.Add(quoteItem.Symbol);
                        }
                    });

                    if (IsSearchTextChanged)
                    {
                        RaisePropertyChanged("DisplaySearchText");
                    }

                    // The context follows the first valid security; a quick search, or a search
                    // with no valid symbol, clears it instead.
                    if (!_isQuickSearch && FirstQuoteItem != null)
                    {
                        ContextViewModel.BaseContext.Symbol = FirstQuoteItem.Quote.Security.Symbol;
                        ContextViewModel.BaseContext["CUSIP"] = FirstQuoteItem.Quote.Security.Cusip;
                        ContextViewModel.BaseContext["SecurityType"] = FirstQuoteItem.Quote.Security.Type;
                    }
                    else
                    {
                        ContextViewModel.BaseContext.Symbol = string.Empty;
                        if (ContextViewModel.BaseContext.ContainsKey("CUSIP"))
                        {
                            ContextViewModel.BaseContext.Remove("CUSIP");
                        }
                        ContextViewModel.BaseContext["SecurityType"] = string.Empty;
                    }

                    if (_validQuoteSymbols.Count == 1 && !_isQuickSearch)
                    {
                        DisplaySymbol = ValidSymbol;
                    }

                    RaisePropertyChanged("DisplayQuickQuote");
                    RaisePropertyChanged("ShowMultiSymbols");
                    UpdateHeadLines();
                }
            }
        }

        private void GetInvalidQuoteSymbols()
        {
            if (_allSymbolsList != null && _allSymbolsList.Count > 0)
            {
                // Replaces the keyword list with a new list of pattern-rejected tokens; with
                // nothing parsed the current list is kept.
                _invalidQuoteSymbols = _allSymbolsList.Where(i => IsInvalidQuoteSymbol(i)).ToList();
            }
        }

        protected override void OnQuoteChanged()
        {
            // Both names are raised so bindings to either property refresh.
            RaisePropertyChanged("Quote");
            RaisePropertyChanged("QuoteItem");
        }

        private void ResetSearchType()
        {
            // Returns the band to a plain All search with no saved key name.
            SelectedSearchType = NewsBandType.All;
            SelectedSearchTypeKeyName = null;
        }

        /// <summary>
        /// Nothing is sent until SessionModel.DratefenTime is known, because the default date range
        /// is built from it.
        /// </summary>
        private void UpdateHeadLines()
        {
            if (SessionModel.DratefenTime != null)
            {
                var RequestRange = new DateRange();
                RequestRange.SetRange(FromDate, ToDate);
                // Each request gets a new SearchKey, which CallHistoricDataCommand sends later.
                SearchKey = Convert.ToString(Guid.NewGuid());

                // The headline count grows with height: BandHeight 262 gives 5 * 262 / 131 = 10,
                // and 200 gives 7.63, cast down to 7. At or below 131 it stays 5.
                if (BandHeight > _defaultBandHeight)
                {
                    _headlineCount = (uint)(_defaultHeadlineCount * BandHeight / _defaultBandHeight);
                }
                else
                {
                    _headlineCount = _defaultHeadlineCount;
                }

                // Any earlier subscription is released before the new request replaces
                // _currentNewsRequest.
                UnSubscribe();
                // Symbols go as SymbolList and leftover tokens as KeywordList; when a Providers
                // string is set, the saved search key name is left out.
                _currentNewsRequest = new NewsRequest
                {
                    DateRange = RequestRange,
                    FilterKeywords = null,
                    IsFilterOn = IsFilterOn,
                    KeywordList = _invalidQuoteSymbols,
                    NewsTypes = NewsTypes,
                    Providers = Providers,
                    SearchKey = SearchKey,
                    SearchType = SelectedSearchType,
                    SearchTypeKeyName = Providers != null ? null : SelectedSearchTypeKeyName,
                    SymbolList = _validQuoteSymbols,
                    Sectors = Sectors,
                    PriorityType = PriorityType.Normal,
                    IsForceUpdate = true,
                    SubscribeType = SubscribeType.OnceWithDelta,
                    MaximumHeadlineCount = _headlineCount,
                    NewsHeadLineCountSource = HeadLineCountSource.PreferenceFile,
                };
                ////Subscribe to News Service
                NewsService.Subscribe(new Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>(_currentNewsRequest, response =>
                {
                    // ScrollToTop is an auto-property, so its change is raised by name before the
                    // new headlines are assigned.
                    ScrollToTop = true;
                    RaisePropertyChanged("ScrollToTop");
                    Headlines = response.Result.Response;
                    // NoResults reflects the first response; OnNewsHeadLinesCollectionChanged
                    // clears it if headlines arrive later.
                    NoResults = (Headlines.Count == 0);
                }));
                // Once the request is out, the quote items are detached so further quote updates
                // do not resend it.
                if (QuoteItemList != null && QuoteItemList.Count > 0)
                {
                    QuoteItemList.ForEach(quoteitem => quoteitem.PropertyChanged -= OnQuoteItemPropertyChanged);
                }
            }
        }

        public void UnSubscribe()
        {
            // With no live request this only nulls the field, so a second call sends no second
            // unsubscribe.
            if (_currentNewsRequest != null)
            {
                NewsService.Unsubscribe(new Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>(_currentNewsRequest));
            }
            _currentNewsRequest = null;
        }

        /// <summary>
        /// Time frame is restored only when the filter was on; otherwise the default 180-day range
        /// is used. The dates depend on DratefenTime being known at construction.
        /// </summary>
        private void SetValuesFromPreferenceData(NewsPreferenceData newsPreferenceData)
        {
            SearchKey = Convert.ToString(Guid.NewGuid());
            IsFilterOn = newsPreferenceData.IsFilterOn;
            if (IsFilterOn)
            {
                // The edited and committed frames both take the saved value; preset frames
                // recompute their dates from SessionModel.DratefenTime, while Custom restores the
                // saved dates.
                _actualFilterTimeFrame = FilterTimeFrame = newsPreferenceData.FilterTimeFrame;
                switch (FilterTimeFrame)
                {
                    case TimeFrame.AllAvailable:
                        SetTimeFrame(_defaultBackDaysCount);
                        break;

                    case TimeFrame.LastWeek:
                        SetTimeFrame(_lastWeekBackDaysCount);
                        break;

                    case TimeFrame.LastMonth:
                        SetTimeFrame(_lastMonthBackDaysCount);
                        break;

                    case TimeFrame.Custom:
                        _actualFromDate = FromDate = newsPreferenceData.FromDate;
                        _actualToDate = ToDate = newsPreferenceData.ToDate;
                        break;
                }
            }
            else
            {
                SetDefautTimeFrame();
            }

            // These strings later decide which filter items start selected, so they are set before
            // the constructor builds the lists.
            Providers = newsPreferenceData.Providers;
            Sectors = newsPreferenceData.Sectors;
            NewsTypes = newsPreferenceData.NewsTypes;
            SaveSearchKeyName = newsPreferenceData.SaveSearchKeyName;
            BandHeight = newsPreferenceData.BandHeight;
            IsCollapsed = newsPreferenceData.IsCollapsed;
            IsLinked = newsPreferenceData.IsLinked;
        }

        private void SetFilterItems(TopicLookUpType topicLookUpType, bool value)
        {
            // Sets IsSelected on the top-level items of one list only; this loop does not visit
            // children, and provider items are not handled here.
            switch (topicLookUpType)
            {
                case TopicLookUpType.NewsType:
                    if (AvailNewsTypes != null)
                    {
                        foreach (NewsFilterItem item in AvailNewsTypes)
                        {
                            item.IsSelected = value;
                        }
                    }
                    break;

                case TopicLookUpType.Sector:
                    if (AvailSectorTypes != null)
                    {
                        foreach (NewsFilterItem item in AvailSectorTypes)
                        {
                            item.IsSelected = value;
                        }
                    }
                    break;
            }
        }

        private void RefreshFilters()
        {
            // Turns dialog selections into the comma-joined strings sent with requests. Providers
            // always lists the selection; Sectors and NewsTypes do so only when some available
            // item is unselected and are otherwise empty, which the selection code reads as all
            // selected.
            Providers = GetSelectedFilterItems(SelectedProviders);

            if (AvailSectorTypes != null && AvailSectorTypes.Any(i => i.IsSelected == false))
            {
                Sectors = GetSelectedFilterItems(SelectedSectorTypes);
            }
            else
            {
                Sectors = string.Empty;
            }

            if (AvailNewsTypes != null && AvailNewsTypes.Any(i => i.IsSelected == false))
            {
                NewsTypes = GetSelectedFilterItems(SelectedNewsTypes);
            }
            else
            {
                NewsTypes = string.Empty;
            }
        }

        private string GetSelectedFilterItems(ObservableCollection<IShuttleBoxItem> items)
        {
            // Example: items with codes A, B and C give 'A,B,C'; a null or empty list gives an
            // empty string.
            StringBuilder value = new StringBuilder();
            if (items != null && items.Count > 0)
            {
                foreach (NewsFilterItem item in items)
                {
                    value.Append(string.Format("{0},", item.Code));
                }
            }

            return value.ToString().TrimEnd(',');
        }

        private void SetSelectedItemFromString(ObservableCollection<IShuttleBoxItem> itemList, string selectedItems)
        {
            // Restores selection from a comma-joined string, recursing into children; a leaf is
            // selected when its code occurs in the string, and every leaf is selected when the
            // string is null or empty.
            if (itemList != null)
            {
                foreach (NewsFilterItem item in itemList)
                {
                    if (item.HasChildren == false)
                    {
                        if (string.IsNullOrEmpty(selectedItems) == false)
                        {
                            item.IsSelected = selectedItems.Contains(item.Code);
                        }
                        else
                        {
                            item.IsSelected = true;
                        }
                    }
                    else
                    {
                        SetSelectedItemFromString(item.Children, selectedItems);
                    }
                }
            }
        }

        private void ClearDirty()
        {
            // Called after the time frame setters, since setting FromDate, ToDate or
            // FilterTimeFrame marks the time frame dirty.
            IsProviderDirty = false;
            IsNewsTypeDirty = false;
            IsSectorTypeDirty = false;
            IsTimeFrameDirty = false;
        }

        private bool ValidateTimeFrame()
        {
            // Commits the edited time frame into the _actual* fields and returns true, or returns
            // false so ApplyFilter keeps the dialog open. For example, LastWeek gives ToDate =
            // DratefenTime and a FromDate seven days earlier.
            int backDaysCount = _defaultBackDaysCount;

            switch (FilterTimeFrame)
            {
                case TimeFrame.AllAvailable:
                    backDaysCount = _defaultBackDaysCount;
                    break;

                case TimeFrame.LastWeek:
                    backDaysCount = _lastWeekBackDaysCount;
                    break;

                case TimeFrame.LastMonth:
                    backDaysCount = _lastMonthBackDaysCount;
                    break;

                case TimeFrame.Custom:
                    // CompareTo returns 1 when the left date is later, so a from or to date after
                    // today is refused; comparing Date ignores the time of day.
                    if (FromDate.Date.CompareTo(DateTime.Now.Date) == 1 || ToDate.Date.CompareTo(DateTime.Now.Date) == 1)
                    {
                        ATMessageWindow messageWindow = new ATMessageWindow("You entered a future date for your search", "Please adjust the date field.", MessageButtonType.OK, MessageIconType.None);
                        messageWindow.ShowDialog();
                        return false;
                    }
                    else if (FromDate.Date.CompareTo(ToDate.Date) == 1)
                    {
                        ATMessageWindow messageWindow = new ATMessageWindow("You Cannot Select A 'To Date' Earlier Than The 'From Date'", "Please adjust the date field.", MessageButtonType.OK, MessageIconType.None);
                        messageWindow.ShowDialog();
                        return false;
                    }

                    _actualFromDate = FromDate;
                    _actualToDate = ToDate;
                    _actualFilterTimeFrame = FilterTimeFrame;
                    return true;
            }

            // Without DratefenTime no preset range can be built, so validation fails.
            if (SessionModel.DratefenTime != null)
            {
                _actualToDate = ToDate = SessionModel.DratefenTime.Value;
                _actualFromDate = FromDate = SessionModel.DratefenTime.Value.AddDays(backDaysCount);
                _actualFilterTimeFrame = FilterTimeFrame;
                return true;
            }

            return false;
        }

        private void SetDefautTimeFrame()
        {
            // Dates stay unchanged when DratefenTime is unknown, but the frame is still set to
            // AllAvailable; ClearDirty runs last because the setters mark the time frame dirty.
            if (SessionModel.DratefenTime != null)
            {
                _actualToDate = ToDate = SessionModel.DratefenTime.Value;
                _actualFromDate = FromDate = SessionModel.DratefenTime.Value.AddDays(_defaultBackDaysCount);
            }
            _actualFilterTimeFrame = FilterTimeFrame = TimeFrame.AllAvailable;
            ClearDirty();
        }

        private void SetTimeFrame(int backDaysCount)
        {
            // Like SetDefautTimeFrame but leaves FilterTimeFrame as it is.
            if (SessionModel.DratefenTime != null)
            {
                _actualToDate = ToDate = SessionModel.DratefenTime.Value;
                _actualFromDate = FromDate = SessionModel.DratefenTime.Value.AddDays(backDaysCount);
            }
            ClearDirty();
        }

        private void GetSelectedProviders()
        {
            // Fills SelectedProviders from the selected available providers only when it is empty,
            // so a selection already in the list is kept.
            if (AvailProviders != null)
            {
                if (SelectedProviders == null || SelectedProviders.Count == 0)
                {
                    SelectedProviders = new ObservableCollection<IShuttleBoxItem>(
                                                AvailProviders.Where(
                                                    shuttleBoxItem =>
                                                    shuttleBoxItem.IsSelected));
                }
            }
        }

        private void GetSelectedItems(ObservableCollection<IShuttleBoxItem> itemList,
                                      ObservableCollection<IShuttleBoxItem> selItemList)
        {
            // Adds every selected leaf, searching children recursively, to selItemList and skips
            // items already there; it never removes anything.
            if (itemList != null && itemList.Count > 0)
            {
                foreach (IShuttleBoxItem item in itemList)
                {
                    if (item.HasChildren)
                    {
                        GetSelectedItems(item.Children, selItemList);
                    }
                    else
                    {
                        if (item.IsSelected && selItemList.Contains(item) == false)
                        {
                            selItemList.Add(item);
                        }
                    }
                }
            }
        }

        #endregion

        #region Commands

        public ICommand CallHistoricDataCommand
        {
            get
            {
                // Sends a request keyed by SearchKey to NewsService; the in-process flag blocks
                // repeats until the headline collection next changes.
                return _callHistoricData ?? (_callHistoricData = new RelayCommand<object>(obj =>
                {
                    if (_isNewsRequestInProcess == false)
                    {
                        _isNewsRequestInProcess = true;
                        new Request<string, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>(SearchKey, null).Invoke(NewsService);
                    }
                }));

            }
        }

        public ICommand ShowFilterDialog
        {
            get
            {
                // Opens the dialog only when the parameter is a UserControl whose parent is an
                // ATWindow. The dialog binds to this band, its tab follows the parent
                // NewsViewModel's SelectedTabIndex, and the selected lists are filled before it
                // shows.
                return _showFilterDialog ?? (_showFilterDialog = new RelayCommand<object>(obj =>
                {
                    UserControl userControl = obj as UserControl;
                    if (userControl != null)
                    {
                        NewsViewModel parentViewModel = userControl.DataContext as NewsViewModel;
                        ATWindow parentWindow = userControl.Parent as ATWindow;
                        if (parentWindow != null)
                        {
                            _filterControl = ClassFactory.CreateInstance<ATModalWindow>("FilterControl");
                            _filterControl.DataContext = this;

                            SelectedTab = Convert.ToInt32(parentViewModel.SelectedTabIndex);
                            GetSelectedProviders();
                            GetSelectedItems(AvailNewsTypes, SelectedNewsTypes);
                            GetSelectedItems(AvailSectorTypes, SelectedSectorTypes);
                            // However the dialog closes, selections and dates are reloaded from
                            // the committed strings and _actual* fields; applied changes were
                            // written there first, so only unapplied edits are lost. The shuttle
                            // boxes are disposed afterwards.
                            _filterControl.Closed += (sender, e) =>
                            {
                                SetSelectedItemFromString(AvailProviders, Providers);
                                SetSelectedItemFromString(AvailNewsTypes, NewsTypes);
                                SetSelectedItemFromString(AvailSectorTypes, Sectors);
                                FromDate = _actualFromDate;
                                ToDate = _actualToDate;
                                FilterTimeFrame = _actualFilterTimeFrame;
                                ClearDirty();
                                ((FilterControl)sender).ShuttleBoxProviders.Dispose();
                                ((FilterControl)sender).ShuttleBoxNewsTypes.Dispose();
                                ((FilterControl)sender).ShuttleBoxSectors.Dispose();
                            };
                            // Cleared just before the modal ShowDialog so the flags reflect only
                            // edits made while this dialog is open.
                            ClearDirty();
                            _filterControl.ShowDialog();
                        }
                    }

                }));
            }
        }

        public ICommand CancelFilter
        {
            get
            {
                // Only closes the dialog; the Closed handler undoes the unapplied edits.
                return _cancelFilter ?? (_cancelFilter = new RelayCommand<object>(obj => _filterControl.Close()));
            }
        }

        public ICommand ClearFilter
        {
            get
            {
                // Resets providers to those given at construction, selects every news type and
                // sector, turns the filter off, rewrites the strings (Sectors and NewsTypes become
                // empty), restores the all-available time frame and searches again; the dialog
                // stays open.
                return _clearFilter ?? (_clearFilter = new RelayCommand<object>(obj =>
                {
                    SetSelectedItemFromString(AvailProviders, _defaultProviders);
                    if (IsProviderVisible)
                    {
                        // The provider selection list is rebuilt from the reset available list
                        // only when providers are visible.
                        SelectedProviders.Clear();
                        GetSelectedProviders();
                    }
                    SetFilterItems(TopicLookUpType.NewsType, true);
                    SetFilterItems(TopicLookUpType.Sector, true);
                    IsFilterOn = false;
                    RefreshFilters();
                    SetDefautTimeFrame();
                    GetNewsHeadLines(SearchText);
                }));
            }
        }

        public ICommand ApplyFilter
        {
            get
            {
                // An empty provider, news type or sector selection is refused with a message.
                // Otherwise the strings are written; if anything is dirty and the time frame
                // validates, the filter turns on, the search reruns and the dialog closes. With
                // nothing dirty it just closes.
                return _applyFilter ?? (_applyFilter = new RelayCommand<object>(obj =>
                {
                    if (SelectedProviders == null || SelectedProviders.Count == 0)
                    {
                        ATMessageWindow messageWindow = new ATMessageWindow("No News Provider Selected", "Please select at least one news provider for your filter.", MessageButtonType.OK, MessageIconType.None);
                        messageWindow.ShowDialog();
                        return;
                    }
                    if (SelectedNewsTypes == null || SelectedNewsTypes.Count == 0)
                    {
                        ATMessageWindow messageWindow = new ATMessageWindow("No News Type Selected", "Please select at least one news type for your filter.", MessageButtonType.OK, MessageIconType.None);
                        messageWindow.ShowDialog();
                        return;
                    }
                    if (SelectedSectorTypes == null || SelectedSectorTypes.Count == 0)
                    {
                        ATMessageWindow messageWindow = new ATMessageWindow("No News Sector Selected", "Please select at least one news sector for your filter.", MessageButtonType.OK, MessageIconType.None);
                        messageWindow.ShowDialog();
                        return;
                    }
                    RefreshFilters();
                    // Non-short-circuit '|' on bools gives the same result as '||' here.
                    if (IsProviderDirty | IsNewsTypeDirty | IsSectorTypeDirty | IsTimeFrameDirty)
                    {
                        if (ValidateTimeFrame())
                        {
                            IsFilterOn = true;
                            GetNewsHeadLines(SearchText);
                            _filterControl.Close();
                        }
                    }
                    else
                    {
                        _filterControl.Close();
                    }
                }));

            }
        }

        public ICommand MarkViewAsLoaded
        {
            get
            {
                // Raises ContextViewModel once, on the first load, so bindings to it refresh after
                // the view exists.
                return _markViewAsLoaded ?? (_markViewAsLoaded = new RelayCommand<object>(obj =>
                {
                    if (!_isViewLoaded)
                    {
                        RaisePropertyChanged("ContextViewModel");
                        _isViewLoaded = true;
                    }
                }));
            }
        }

        public ICommand OpenHelpCommand
        {
            get
            {
                // Opens help through the context's browser command with the 'HelpNews' key; the
                // command parameter is ignored.
                return _openHelpCommand ?? (_openHelpCommand = new RelayCommand<string>(o =>
                {
                    ContextViewModel.LaunchBrowserCommand.Execute("HelpNews");
                }));
            }

        }
        #endregion

        #region Event Handler

        private void OnNewsHeadLinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Headlines arriving after an empty response clear NoResults; any change also ends the
            // in-process state, enabling CallHistoricDataCommand again.
            if (NoResults && Headlines.Count > 0)
            {
                NoResults = false;
            }
            _isNewsRequestInProcess = false;
        }

        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (QuoteItemList != null)
            {
                // Only a change of the Quote property counts; ProcessSymbolValidation then waits
                // until every item has a quote.
                if (e.PropertyName == "Quote")
                {
                    ProcessSymbolValidation();
                }
            }
        }

        private void OnNewsBandPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When QuoteItemList is raised, every new item is hooked and validation runs at once
            // in case their quotes are already present.
            if (e.PropertyName.Equals("QuoteItemList"))
            {
                if (QuoteItemList != null)
                {
                    QuoteItemList.ForEach(quoteitem => quoteitem.PropertyChanged += OnQuoteItemPropertyChanged);
                    ProcessSymbolValidation();
                }
            }
        }

        private void OnSectorTypeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors additions to the source sector list; only the first new item of each event
            // is taken, a code already present is skipped, and other actions such as Remove are
            // ignored.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (AvailSectorTypes == null)
                {
                    AvailSectorTypes = new ObservableCollection<IShuttleBoxItem>();
                }
                if (AvailSectorTypes.Any(i => ((NewsFilterItem)i).Code.Equals((e.NewItems[0] as NewsTopicCodes).Code)) == false)
                {
                    AvailSectorTypes.Add(ProcessNewsTopicCode(e.NewItems[0] as NewsTopicCodes, TopicLookUpType.Sector, null));
                }
            }
        }

        private void OnNewsTypeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same as the sector handler, for news types.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (AvailNewsTypes == null)
                {
                    AvailNewsTypes = new ObservableCollection<IShuttleBoxItem>();
                }
                if (AvailNewsTypes.Any(i => ((NewsFilterItem)i).Code.Equals((e.NewItems[0] as NewsTopicCodes).Code)) == false)
                {
                    AvailNewsTypes.Add(ProcessNewsTopicCode(e.NewItems[0] as NewsTopicCodes, TopicLookUpType.NewsType, null));
                }
            }
        }

        #endregion

        public override void Deactivate()
        {
            // Undoes every subscription this class made (its own PropertyChanged, the news
            // request, and the headline, topic list and quote item handlers), then disposes the
            // story command.
            PropertyChanged -= OnNewsBandPropertyChanged;

            UnSubscribe();
            if (_headlines != null)
            {
                ((INotifyCollectionChanged)_headlines).CollectionChanged -= OnNewsHeadLinesCollectionChanged;
            }
            if (_newsTypeList != null)
            {
                ((INotifyCollectionChanged)_newsTypeList).CollectionChanged -= OnNewsTypeListCollectionChanged;
            }
            if (_sectorTypeList != null)
            {
                ((INotifyCollectionChanged)_sectorTypeList).CollectionChanged -= OnSectorTypeListCollectionChanged;
            }
            if (QuoteItemList != null && QuoteItemList.Count > 0)
            {
                QuoteItemList.ForEach(quoteitem => quoteitem.PropertyChanged -= OnQuoteItemPropertyChanged);
            }
            if (OpenNewsStoryCommand != null)
            {
                OpenNewsStoryCommand.Dispose();
            }
            // Fields are nulled directly rather than through setters, so no change notifications
            // are raised during teardown; cached commands are rebuilt if used again.
            _headlines = null;
            _availNewsTypes = null;
            _availProviders = null;
            _availSectorTypes = null;
            _selectedSectorTypes = null;
            _selectedNewsTypes = null;
            _selectedProviders = null;
            _showFilterDialog = null;
            _cancelFilter = null;
            _clearFilter = null;
            _applyFilter = null;
            _callHistoricData = null;
            _markViewAsLoaded = null;
            _openHelpCommand = null;
            OpenNewsStoryCommand = null;
            // The base class is deactivated last, after this band's own handlers are detached.
            base.Deactivate();
        }
    }
}
