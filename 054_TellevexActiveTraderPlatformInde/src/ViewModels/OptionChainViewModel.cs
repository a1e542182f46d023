/*
 * Holds the state and commands behind an option chain pane, exported through MEF as
 * IOptionChainViewModel with a new instance created for each import. A static constructor builds
 * the column lists for each strategy and docked layout, plus the expiration-date predicates, once
 * for the whole type. All instances share these mappings. When the pane is activated, ActivatePane
 * seeds the strategy, strike filter, volume and open interest filters, symbol, histogram and
 * adjusted-options flags. It takes these from the first local context entry, falling back to saved
 * preferences and then to fixed defaults. A later change to the layout's Location rebuilds the
 * columns, resets the offset and closes the drawer when docked. DeactivateLayout detaches that
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// OptionChainViewModel
    /// </summary>
    [Export(typeof(IOptionChainViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OptionChainViewModel : BaseQuoteViewModel, IOptionChainViewModel
    {
        #region "Member Vars"

        /// <summary>
        /// Tooltip and message text. Each toggle pair gives the text for its two states. For
        /// example, when the histogram is on, the tooltip offers to hide it.
        /// </summary>
        private const string _showAdjustedOptionsTooltip = "Show Adjusted Options";
        private const string _hideAdjustedOptionsTooltip = "Hide Adjusted Options";
        private const string _histogramOnTooltip = "Hide Volume/Open Interest Histograms";
        private const string _histrogramOffTooltip = "Show Volume/Open Interest Histograms";
        private const string _expirationDateErrorMessage = "Please select expiration date(s) to view results";
        private const string _noOptionsErrorMessage = "No options returned";
        private const string _internationalsNotSupported = "International symbols not supported";
        /// <summary>
        /// This column name is reused in every column list and in the default sort, so changing it
        /// here changes all of them together.
        /// </summary>
        private const string _strikePriceColumnName = "StrikePrice";
        private const string _quoteItemQuotePropertyName = "Quote";

        /// <summary>
        /// These static mappings are filled once by the static constructor and read by every
        /// instance, so instances must not modify the lists they return.
        /// </summary>
        private static Dictionary<OptionStrategy, List<string>> _dockedSingleLegColumnMappings;
        /// <summary>
        /// Under the true key, the strike column comes first, followed by primary-side columns
        /// only. Under the false key, the primary columns come first, then the strike, then the
        /// secondary columns.
        /// </summary>
        private static Dictionary<Boolean, List<string>> _dockedMultiLegColumnMappings;
        /// <summary>
        /// Each filter maps to a predicate over an expiration date. The predicate is evaluated
        /// against DateTime.Today at the moment it runs, not when the mapping was built.
        /// </summary>
        private static Dictionary<ExpirationDateFilter, Func<DateTime, Boolean>> _expirationFilterMappings;
        private static Dictionary<Boolean, List<string>> _multiLegColumnMappings;
        /// <summary>
        /// Undocked grids sort by strike price ascending by default. Docked grids sort ascending by
        /// the DockedStrike member instead.
        /// </summary>
        private static SortDescription _defaultSortDescription = new SortDescription(_strikePriceColumnName, ListSortDirection.Ascending);
        private static SortDescription _defaultDockedSortDescription = new SortDescription("DockedStrike", ListSortDirection.Ascending);

        /// <summary>
        /// A cached copy of the error text to be displayed (if any)
        /// </summary>
        private string _errorText;
        /// <summary>
        /// Collection of expiration dates
        /// </summary>
        private ObservableCollection<ExpirationData> _expirationDates;
        private ObservableCollection<BaseOptionChainItemData> _optionChainDisplay;
        private List<BaseOptionChainItemData> _optionChain;
        private List<BaseOptionChainItemData> _multiLegOptionChain;
        private Boolean _isAdjustedOptionsFilterEnabled;
        /// <summary>
        /// A new instance starts with a single-leg strategy and standard option types until
        /// ActivatePane seeds other values.
        /// </summary>
        private OptionStrategy _currentStrategy = OptionStrategy.SingleLeg;
        private OptionTypes _currentOptionType = OptionTypes.Standard;
        private bool _isDocked;
        /// <summary>
        /// The complete list of columns displayed on the option chain
        /// </summary>
        private List<string> _displayColumns;
        /// <summary>
        /// The list of columns in the same order and format of the preferences file
        /// </summary>
        private List<string> _columnPreferences;
        private List<string> _exportColumnPreferences;
        private List<DateTime> _datesToFilterBy;
        private PLDiagramAndGreeksData _plDiagramAndGreeksData;
        private TimeDecayDiagramData _timeDecayDiagramData;
        private DrawerData _drawerData;
        private SortDescription _currentSort;
        private string _exchangeCode;
        private Request<SpreadDataRequest, ResponseWrapper<SpreadData>> _optionSpreadRequest;
        private Request<OptionChainRequest, List<OptionLeg>> _optionChainRequest;
        private NearFarDates _nearFarDates;
        private Dictionary<string, OptionLeg> _optionLegs;
        private Dictionary<DateTime, List<BaseOptionChainItemData>> _itemsByDate;
        private Boolean _updatingDates;
        private Boolean _initGrid;
        private Int32? _volumeFilter;
        private Int32? _openInterestFilter;
        private Boolean _isDrawerOpen;
        /// <summary>
        /// Horizontal offset of the chain. It is reset to zero whenever the pane's location
        /// changes.
        /// </summary>
        private Double _currentOffset = 0.0d;
        private Boolean _drawerRequestIsBid;
        private Boolean _drawerRequestIsCall;
        private String _drawerRequestBuyRatio = null;
        private BaseOptionChainItemData _selectedItem;
        private Boolean _changedSingleLegOptionStrategy;
        private OptionChainItemSideData _selectedSide;
        private Boolean _isOptionChainLoading;
        private Boolean _isPLDiagramDataLoading;
        private List<OptionTypes> _standardOptionTypeList;
        private SpreadData _optionSpreads;
        private List<string> _streamingSymbolList;
        private IOptionChainPreferences _optionChainPreferences;
        private ICommand _exportCommand;
        private ICommand _expirationDatesChangedCommand;
        private ICommand _savePreferencesCommand;
        private ICommand _columnsReorderedCommand;
        private ICommand _columnResizedCommand;
        private ICommand _columnReorderingCommand;
        private ICommand _groupRowIsExpandedChangedCommand;
        private ICommand _symbolGotFocusCommand;
        private ICommand _symbolRestoreFocusCommand;
        private ICommand _gridViewSortingCommand;
        private ICommand _closeMenuCommand;
        private ICommand _getPLDiagramCommand;
        private ICommand _shiftFocusToControlCommand;
        private ICommand _closeDrawerCommand;
        private ICommand _selectItemCommand;
        private ICommand _viewBidAnalyticsCommand;
        private ICommand _viewAskAnalyticsCommand;
        private ICommand _goCommand;
        private ICommand _loadOptionChainCommand;
        private ICommand _optionSideBidClickCommand;
        private ICommand _optionSecondSideBidClickCommand;
        private ICommand _optionSideAskClickCommand;
        private ICommand _optionSecondSideAskClickCommand;
        private ICommand _optionSideNetBidClickCommand;
        private ICommand _optionSecondSideNetBidClickCommand;
        private ICommand _optionSideNetAskClickCommand;
        private ICommand _optionSecondSideNetAskClickCommand;
        private ICommand _setSymbolContextCommand;
        private ICommand _removeColumnCommand;
        private ICommand _updateColumnPreferencesCommand;
        private ICommand _openHelpCommand;
        private ICommand _expandCollapseDateCommand;
        private ICommand _launchOptionAnalyticsCommand;
        private Boolean _isGridSelected;
        private Boolean _isHeaderSelected;
        private Boolean _isRowSelected;
        private String _selectedColumnName;
        private Boolean _seedingInProgress;
        private ICommand _addColumnCommand;
        private Boolean _isHistogramOn;
        private BaseOptionChainItemData _optionChainItemInFocus;
        private ExpirationData _changedDate;
        private Boolean _requestInFlight;
        private String _selectionSymbol;
        private Request<OptionStatisticsRequest, ResponseWrapper<OptionStatisticsContainer>> _optionStatsRequest;
        private OptionStatisticsContainer _optionStatisticsItem;

        /// <summary>
        /// Event argument objects are cached statically, so raising these notifications does not
        /// allocate a new object each time.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsTradeStrategyEnabledPropertyChangedEventArgs = new PropertyChangedEventArgs("IsTradeStrategyEnabled");
        private static readonly PropertyChangedEventArgs ShowOptionTypeFilterMenuPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowOptionTypeFilterMenu");
        private static readonly PropertyChangedEventArgs IsOptionTypeFilterEnabledPropertyChangedEventArgs = new PropertyChangedEventArgs("IsOptionTypeFilterEnabled");
        private static readonly PropertyChangedEventArgs CurrentOptionTypePropertyChangedEventArgs = new PropertyChangedEventArgs("CurrentOptionType");
        private static readonly PropertyChangedEventArgs IsAddToWatchListVisibleEventArgs = new PropertyChangedEventArgs("IsAddToWatchListVisible");

        #endregion

        #region "Constructors / Initialize"
        /// <summary>
        /// OptionChainViewModel static constructor
        /// </summary>
        static OptionChainViewModel()
        {
            // Runs once before the type is first used, so every mapping is ready before any
            // instance selects columns or filters dates.
            InitializeSingleLegColumnLists();
            InitializeMultiLegColumnLists();
            InitializeExpirationFilterMappings();
            InitializeMultiLegColumnLists();
            InitializeDockedMultiLegColumnLists();
        }

        #endregion

        #region "Functions"

        /// <summary>
        ///  Activates the PaneUI and performs layout persistence with default settings
        /// </summary>
        public override void ActivatePane()
        {
            // The base activation runs only on the first call. Later calls still re-seed the
            // filters and flags below from the current context.
            if (!IsActivated)
            {
                base.ActivatePane();
            }

            // Seed the strategy used when launching the option chain
            if (LocalContext[0]["Strategy"] != null)
            {
                // The seeding flag is raised before the strategy is selected in both branches.
                // This method does not reset it.
                _seedingInProgress = true;
                // A strategy stored in the context takes precedence over preferences. In this
                // branch, the strike filter is changed only if the context also carries a
                // StrikeFilter entry below.
                StrategyFilters.SelectStrategy((OptionStrategy)LocalContext[0]["Strategy"]);
            }
            else
            {
                _seedingInProgress = true;
                if (_optionChainPreferences != null)
                {
                    // Stored preference values are cast to the enum only when Enum.IsDefined
                    // confirms them. Any undefined stored number falls back to SingleLeg, and
                    // likewise to MarketOpen for the strike filter.
                    StrategyFilters.SelectStrategy(Enum.IsDefined(typeof(OptionStrategy), _optionChainPreferences.DefaultStrategy) ? (OptionStrategy)_optionChainPreferences.DefaultStrategy : OptionStrategy.SingleLeg);
                    StrikeFilters.SelectStrikeFilter(Enum.IsDefined(typeof(StrikeFilter), _optionChainPreferences.DefaultStrikeFilter) ? (StrikeFilter)_optionChainPreferences.DefaultStrikeFilter : StrikeFilter.MarketOpen);
                }
                else
                {
                    StrategyFilters.SelectStrategy(OptionStrategy.SingleLeg);
                    StrikeFilters.SelectStrikeFilter(StrikeFilter.MarketOpen);
                }
            }

            // A missing or null context entry casts to an empty Nullable<Int32>, which leaves that
            // filter unset.
            Nullable<Int32> volumeFilter = (Nullable<Int32>)LocalContext[0]["Volume"];
            Nullable<Int32> openInterestFilter = (Nullable<Int32>)LocalContext[0]["OpenInterest"];

            if (volumeFilter.HasValue)
            {
                // The menu item's text is set to match the seeded value, so the menu shows the
                // filter that is actually applied.
                VolumeFilterMenuItem item = VolAndOIFilters.RootItem.Items.OfType<VolumeFilterMenuItem>().FirstOrDefault();
                item.VolumeStr = volumeFilter.Value.ToString();
            }

            if (openInterestFilter.HasValue)
            {
                OpenInterestFilterMenuItem item = VolAndOIFilters.RootItem.Items.OfType<OpenInterestFilterMenuItem>().FirstOrDefault();
                item.OpenInterestStr = openInterestFilter.Value.ToString();
            }
            // This call is made even when both values are empty, so absent filters are passed
            // through as null rather than skipped.
            VolAndOIFilters.SetVolAndOIFilter(volumeFilter, openInterestFilter);

            if (LocalContext[0]["StrikeFilter"] != null)
            {
                StrikeFilter filter = (StrikeFilter)LocalContext[0]["StrikeFilter"];
                // A custom range needs its bounds copied into the menu item as text before the
                // filter is selected, because the other filter types carry no bounds.
                if (filter == StrikeFilter.CustomRange)
                {
                    StrikeFilterMenuItem item = StrikeFilters.RootItem.Items.OfType<StrikeFilterMenuItem>().FirstOrDefault(x => x.FilterType == StrikeFilter.CustomRange);
                    item.FromStrikeStr = LocalContext[0]["FromStrikeFilter"].ToString();
                    item.ToStrikeStr = LocalContext[0]["ToStrikeFilter"].ToString();
                    StrikeFilters.SelectStrikeFilter(StrikeFilter.CustomRange);
                }
                else
                {
                    StrikeFilters.SelectStrikeFilter(filter);
                }
            }

            // The selection symbol is replaced only when the context holds a non-blank symbol.
            // Otherwise the current value stays.
            if (!string.IsNullOrWhiteSpace(LocalContext[0].Symbol))
            {
                SelectionSymbol = LocalContext[0].Symbol;
            }
            
            // Convert.ToBoolean accepts a stored bool or text such as "True". When the entry is
            // missing, histograms default to on.
            if(LocalContext[0]["IsHistorgramOn"] != null)
            {
                IsHistogramOn = Convert.ToBoolean(LocalContext[0]["IsHistorgramOn"]);
            }
            else
            {
                IsHistogramOn = true;
            }

            if(LocalContext[0]["IsAdjustedOn"] != null)
            {
                IsAdjustedOn = Convert.ToBoolean(LocalContext[0]["IsAdjustedOn"]);
            }
            else
            {
                // Adjusted options stay hidden unless the context explicitly turns them on.
                IsAdjustedOn = false;
            }

            // The option type menu is built last, after the strategy and filters have been seeded.
            InitializeOptionTypesMenu(OptionTypeList);
        }

        /// <summary>
        /// Deactivates the pane UI
        /// </summary>
        /// <returns>Whether the pane can successfully deactivate</returns>
        public Boolean DeactivateLayout()
        {
            // Detaching the handler stops further layout changes from reaching this instance. The
            // method always reports that deactivation succeeded.
            if (ToolLayoutProperties != null)
            {
                ToolLayoutProperties.PropertyChanged -= ToolLayoutProperties_PropertyChanged;
            }
            return true;
        }

        #endregion

        #region "Event Handlers"
        private static void InitializeMultiLegColumnLists()
        {
            // Each key gets its own new list. For true, the strike comes first and only primary
            // net bid and ask follow. For false, the strike sits between the primary and secondary
            // net columns.
            _multiLegColumnMappings = new Dictionary<bool, List<string>>();
            _multiLegColumnMappings.Add(true, new List<string> { _strikePriceColumnName, "PrimaryOption.CMenu", "PrimaryOption.NetBid", "PrimaryOption.NetAsk" });
            _multiLegColumnMappings.Add(false, new List<string> { "PrimaryOption.CMenu", "PrimaryOption.NetBid", "PrimaryOption.NetAsk", _strikePriceColumnName, "SecondaryOption.CMenu", "SecondaryOption.NetBid", "SecondaryOption.NetAsk" });
        }

        private static void InitializeExpirationFilterMappings()
        {
            _expirationFilterMappings = new Dictionary<ExpirationDateFilter, Func<DateTime, Boolean>>();
            // The comparisons are inclusive. A date exactly three months from today has a
            // CompareTo result of 0, so it passes Next3Months.
            _expirationFilterMappings.Add(ExpirationDateFilter.Next3Months, (date) => { return date.CompareTo(DateTime.Today.AddMonths(3)) <= 0; });
            _expirationFilterMappings.Add(ExpirationDateFilter.Next9Months, (date) => { return date.CompareTo(DateTime.Today.AddMonths(9)) <= 0; });
            // Next9Months and After9Months split the dates at exactly nine months from today. A
            // date on that boundary matches Next9Months only.
            _expirationFilterMappings.Add(ExpirationDateFilter.After9Months, (date) => { return date.CompareTo(DateTime.Today.AddMonths(9)) > 0; });
            // All accepts every date and Undefined accepts none, so an undefined filter shows no
            // expirations.
            _expirationFilterMappings.Add(ExpirationDateFilter.All, (date) => { return true; });
            _expirationFilterMappings.Add(ExpirationDateFilter.Undefined, (date) => { return false; });
        }

        private static void InitializeSingleLegColumnLists()
        {
            // SingleLeg shows both sides with the strike in the middle. CallsOnly and PutsOnly put
            // the strike first, followed by primary columns only.
            _dockedSingleLegColumnMappings = new Dictionary<OptionStrategy, List<string>>();
            List<string> columns = new List<string> { "PrimaryOption.CMenu", 
                "PrimaryOption.BidPrice", 
                "PrimaryOption.AskPrice", 
                _strikePriceColumnName,
                "SecondaryOption.CMenu", 
                "SecondaryOption.BidPrice", 
                "SecondaryOption.AskPrice"};

            _dockedSingleLegColumnMappings.Add(OptionStrategy.SingleLeg, columns);

            columns = new List<string> { _strikePriceColumnName,
                "PrimaryOption.CMenu", 
                "PrimaryOption.BidPrice", 
                "PrimaryOption.AskPrice"};
            // Calls and puts each get a separate list instance, so changing one list does not
            // change the other.
            _dockedSingleLegColumnMappings.Add(OptionStrategy.CallsOnly, columns);

            columns = new List<string> { _strikePriceColumnName,
                "PrimaryOption.CMenu", 
                "PrimaryOption.BidPrice", 
                "PrimaryOption.AskPrice"};
            _dockedSingleLegColumnMappings.Add(OptionStrategy.PutsOnly, columns);
        }

        private static void InitializeDockedMultiLegColumnLists()
        {
            // These docked multi-leg lists have the same contents as the undocked multi-leg ones
            // but are separate instances.
            _dockedMultiLegColumnMappings = new Dictionary<bool, List<string>>();
            List<string> columns = new List<string> { _strikePriceColumnName, "PrimaryOption.CMenu", "PrimaryOption.NetBid", "PrimaryOption.NetAsk" };
            _dockedMultiLegColumnMappings.Add(true, columns);
            columns = new List<string> { "PrimaryOption.CMenu", "PrimaryOption.NetBid", "PrimaryOption.NetAsk", _strikePriceColumnName, "SecondaryOption.CMenu", "SecondaryOption.NetBid", "SecondaryOption.NetAsk" };
            _dockedMultiLegColumnMappings.Add(false, columns);
        }

        private void ToolLayoutProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Location changes are handled here. All other layout property changes are
            // ignored.
            if (e.PropertyName == "Location")
            {
                // The IsDocked binding is notified before the display columns are rebuilt, and the
                // offset goes back to zero for the new location.
                RaisePropertyChanged("IsDocked");
                SetDisplayColumns();
                _currentOffset = 0.0d;
                if (IsDocked)
                {
                    // Docking closes the drawer through its command. The command field must
                    // therefore be assigned before any Location change arrives.
                    _closeDrawerCommand.Execute(null);
                }
                // Both offset filter visibility bindings are re-raised, because they are read
                // again after every location change.
                RaisePropertyChanged("IsOffsetFilterVisible");
                RaisePropertyChanged("IsOverflowOffsetFilterVisible");
            }
        }
        #endregion
    }
}
