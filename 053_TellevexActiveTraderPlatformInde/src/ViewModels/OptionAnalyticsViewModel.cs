/*
 * Holds the constants and per-instance state of an option analytics view model that MEF exports as
 * IOptionAnalyticsViewModel. Because the creation policy is NonShared, each import gets its own
 * instance, so two views never see the same positions, zoom or selection. It extends
 * BaseQuoteViewModel and groups its data as message and label text, grid and legend positions,
 * column keys, command slots, and data-service handles. The rest is request handles, flags and
 * collections that describe positions, charts and profit/loss tables.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ZoomRangeSelector;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;
    using Tellevex.OptionsCalculator.Common;
    using Tellevex.OptionsCalculator.UI;
    using System.Reactive.Disposables;
    using Colt = Tellevex.Kali.Common.Abstractions;

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IOptionAnalyticsViewModel))]
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        /// <summary>
        /// Fixed user-facing messages. Each is a compile-time constant, so changing the wording
        /// only takes a rebuild of this assembly.
        /// </summary>
        private const string InternationalsNotSupported = "International symbols not supported";
        private const string MFsNotSupported = "Mutual funds not supported";
        /// <summary>
        /// The {0} is a composite-format placeholder. The text must go through string.Format with
        /// one argument before it is shown, or the braces appear as they are.
        /// </summary>
        private const string NoPositionsErrorMessage = "You do not currently have {0} positions in this account.";
        /// <summary>
        /// The lower bound of -100 percent is the smallest change that keeps volatility at or above
        /// zero: an IV of 30 changed by -100 percent gives 30 × (1 − 1.00) = 0. That lines up with
        /// the floor of 0 in the value message below.
        /// </summary>
        private const string VolatilityPercentError = "Enter a volatility percentage from -100 to 10,000";
        /// <summary>
        /// The MM/DD/YYYY hint in this text matches MonthDateYearDateFormat, so the two should be
        /// changed together.
        /// </summary>
        private const string PastDateError = "Valid dates are from today through the furthest expiration of selected strategy (MM/DD/YYYY)";
        private const string MultiplePositionsMessage = "Multiple Positions";
        private const string DefaultPositionsMessage = "Select strategy to graph";
        private const string InvalidIVPercentChangeMessage = "Enter a volatility percentage from -100 to 10,000";
        private const string InvalidIVValueMessage = "Enter a volatility value from 0 to 10,000";

        /// <summary>
        /// Header prefixes for the Greek and profit/loss grids. Each ends in "at" with no trailing
        /// space, so any text joined after them needs its own separator.
        /// </summary>
        private const string DeltaGridHeader = "Delta at";
        private const string PLGridHeader = "Profit/Loss at";
        private const string GammaGridHeader = "Gamma at";
        private const string ThetaGridHeader = "Theta at";
        private const string VegaGridHeader = "Vega at";
        private const string RhoGridHeader = "Rho at";

        private const string UnpairedStrategy = "Unpaired";

        /// <summary>
        /// Default slots for the eval-date and expiration columns in the chart legend and rows in
        /// the P/L grid. The mutable counterparts are _evalDateColumnNumberInChartLegend and the
        /// three fields after it. In both pairs, expiration sits directly after eval date: column 3
        /// then 4, row 2 then 3.
        /// </summary>
        private const int DefaultEvalDateColumnNumberInLegend = 3;
        private const int DefaultExpDateColumnNumberInLegend = 4;
        private const int DefaultEvalDateRowNumberInPLGrid = 2;
        private const int DefaultExpDateRowNumberInPLGrid = 3;

        /// <summary>
        /// Display labels for the strike, today, eval-date and expiration series.
        /// </summary>
        private const string StrikePrice = "Strike Price";
        private const string TodaysProfitLoss = "Todays Profit/Loss";
        private const string EvalDateProfitLoss = "EvalDate Profit/Loss";
        private const string ExpirationProfitLoss = "Expiration Profit/Loss";
        private const string PnLCalculator = "P/L Calculator";
        private const string TodaysDate = "Today";
        private const string EvalDate = "Eval date";
        private const string ExpDate = "Expiration";

        /// <summary>
        /// Captions and option names for the date and IV columns, the view selector, expired-option
        /// inclusion and the two export formats.
        /// </summary>
        private const string DateColumn = "Date";
        private const string IVColumn = "IV % Change/IV Value";
        private const string ViewColumn = "View";
        private const string IncludeExcludeExpiredOptions = "Include Expired Options";
        private const string ExcelExport = "ExportToExcel";
        private const string CsvExport = "ExportToCSV";

        /// <summary>
        /// Column keys for the positions grid. They are plain strings compared at run time, so a
        /// misspelled key still compiles but matches no column.
        /// </summary>
        private const string StrategyColumnId = "Strategy";
        private const string IsSimulatedColumnId = "IsSimulatedPosition";
        private const string BidColumnId = "Bid";
        private const string AskColumnId = "Ask";
        private const string QuantityColumnId = "Quantity";
        private const string EvalPriceColumnId = "EvalPrice";
        private const string BasisColumnId = "Basis";
        private const string TheoPriceColumnId = "TheoPrice";
        private const string TheoPLColumnId = "TheoPL";
        private const string ProbProfitColumnId = "ProbProfit";
        private const string UnrealizedGainLossColumnId = "UnrealizedGainLoss";
        private const string ImpliedVolatilityColumnId = "ImpliedVolatility";
        private const string DeltaColumnId = "Delta";
        private const string GammaColumnId = "Gamma";
        private const string ThetaColumnId = "Theta";
        private const string RhoColumnId = "Rho";
        private const string VegaColumnId = "Vega";

        /// <summary>
        /// Custom format string: "MM" is the zero-padded month, "dd" the zero-padded day and "yyyy"
        /// the four-digit year. Lowercase "mm" would mean minutes, so the case matters.
        /// </summary>
        private const string MonthDateYearDateFormat = "MM/dd/yyyy";

        private BusinessObjects.OptionTrade _selectedOptionTrade;
        private string _exchangeCode;
        private string _errorText;
        private string _positionsErrorMessage;
        private string _targetPrice1;
        private string _targetPrice2;
        private bool _isPCReset;
        private string _underlyingPrice;
        private string _positionEmptyText;
        private string _selectedColumnName;
        private string _currentSortedColumn;
        /// <summary>
        /// Telerik GridView sorting state, kept alongside the name of the column it applies to.
        /// </summary>
        private SortingState _currentSortingState;
        private ICommand _zoomRangeSelectedCommand;
        private ICommand _zoomOutClickCommand;
        private bool _canZoomIn;
        private bool _canZoomOut;
        private bool _isZooming;
        private DateTime? _expirationDate;
        private OptionAnalyticsTab _selectedTab;
        /// <summary>
        /// Holds price targets in a separate collection from the live ones, so they can be kept
        /// apart from the current target text fields.
        /// </summary>
        private bool _shouldZoomPersist;
        private PriceTargetCollection _persistedPriceTargets;
        private ICommand _goCommand;
        private ICommand _probCalcResetCommand;
        private ICommand _plCalcResetCommand;
        private ICommand _openSimulatedPositionsCommand;
        private TBTDefaultSortCommand _tbtDefaultSortCommand;
        private PositionsDefaultSortCommand _positionsDefaultSortCommand;
        private ICommand _sortPositionsCommand;
        private ICommand _positionsSortedCommand;
        private ICommand _exportCommand;
        private ICommand _addColumnCommand;
        private ICommand _removeColumnCommand;
        private ICommand _deleteSimulatedPositions;
        private ICommand _duplicatePositionsCommand;
        private ICommand _editSimulatedPosition;
        private ICommand _positionsColumnReorderingCommand;
        private ICommand _launchTradeFromBidCommand;
        private ICommand _launchTradeFromAskCommand;
        private ICommand _underlyingAskBidCommand;
        private ICommand _closeStrategyCommand;
        private ICommand _clearContextCommand;
        private ICommand _tradeStrategyCommand;
        private ICommand _refreshDataCommand;
        private ICommand _positionsSelectionCompleteCommand;
        private ICommand _openHelpCommand;
        private bool _isOptionAnalyticsLoading;
        private bool _isNonOptionable;
        private bool _isActivDown;
        private bool _isSettingsAvailable;
        private bool _isExportAvailable;
        private bool _isProfitLossAvailable;
        private bool _isGridSelected;
        private bool _isHeaderSelected;
        private bool _isRowSelected;
        private bool _isBuyToOpenEnabled;
        private bool _isSellToOpenEnabled;
        private bool _isSellToCloseEnabled;
        private bool _isTradeCloseStrategy;
        private bool _isTradeSingleStrategy;
        private bool _isTradeCustomStrategy;
        private bool _isMultiple;
        private bool _isBuyToCloseEnabled;
        private bool _isPinkSheets;
        private bool _needToResortPositions;
        private string _optionSymbol;

        /// <summary>
        /// Three independent flags, for the summary response, the chain response and the end of
        /// seeding. Each must be reset on its own, since none is derived from the others.
        /// </summary>
        private bool _isOptionSummaryReceived;
        private bool _isOptionChainReceived;
        private bool _isSeedingOver;

        private bool _isBuyToCloseEnabledInActionMenu;
        private bool _isSellToCloseEnabledInActionMenu;
        private bool _selectedPosUsingGrid;
        private bool _arePriceTargetsChanged;
        private bool _isExpirationDateVisible;
        private bool _isEvalDateVisible;
        private bool _isTodayDateVisible;
        /// <summary>
        /// Current legend and grid positions, which start from the Default…Number constants above.
        /// </summary>
        private int _evalDateColumnNumberInChartLegend;
        private int _expDateColumnNumberInChartLegend;
        private int _expDateRowNumberInPLGrid;
        private int _evalDateRowNumberInPLGrid;
        private bool _canGraphPositions;
        private bool _isSymbolPersisted;
        private bool _isUnderlyingPricePersisted;
        private OptionAnalyticsChart _optionChart;
        private OptionAnalyticsProbabilityBarData _pBarData;

        /// <summary>
        /// Statistics keyed by OptionTradeStatisticKeys. The field is readonly, so the collection
        /// reference is fixed at construction while its contents can still change.
        /// </summary>
        private readonly Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections.FunctionKeyedCollection
            <OptionTradeStatisticKeys, OptionTradeStatisticViewModel> _innerTradeStatistics;

        /// <summary>
        /// A readonly enumerable view of trade statistics, kept as its own reference next to the
        /// keyed collection.
        /// </summary>
        private readonly IEnumerable<OptionTradeStatisticViewModel> _tradeStatistics;

        // DATA SERVICES
        private IOptionAnalyticsService _oaService;
        private OptionStatisticsContainer _optionStatisticsItem;
        private ICollectionView _accounts;
        private Account _selectedAccount;
        private IPositionsService _positionsService;
        private IGlobalPreferences _globalPreferences;

        private ObservableCollection<StrategyPositionItemData> _optionPositions;
        private ObservableCollection<ProfitLossTableBaseItem> _profitLossItems;
        private ObservableCollection<BaseOptionPositionItemData> _selectedOptionPositions;
        private ObservableCollection<BaseOptionPositionItemData> _flattenedList;
        private QuoteResponse _strategyLegsQuoteResponse;
        /// <summary>
        /// Request handles from the aliased Colt abstractions pair a request type with its response
        /// type. Statistics and the position summary arrive wrapped in ResponseWrapper, while the
        /// chain request yields a bare List&lt;OptionLeg&gt;.
        /// </summary>
        private Colt.Request<OptionStatisticsRequest, 
                             ResponseWrapper<OptionStatisticsContainer>> _optionStatsRequest;
        private Colt.Request<OptionChainRequest, List<OptionLeg>> _optionChainRequest;
        private VolatilityPeriod _selectedVolatilityPreset;
        /// <summary>
        /// Keeping the subscription as an IDisposable lets connection-state notifications be ended
        /// with a single Dispose call.
        /// </summary>
        private IDisposable _connectionStateSubscription;
        private List<VolatilityPeriod> _volatilityPresets;
        private IEnumerable<DateTime> _monthlyExpirationDates;
        /// <summary>
        /// Read-only lists of selectable chart types, modes and expired-option choices. Each has a
        /// matching field that holds the current pick.
        /// </summary>
        private ReadOnlyCollection<SelectableItem<OptionAnalyticsChartType>> _pLChartTypes;
        private ReadOnlyCollection<SelectableItem<PLChartMode>> _plChartModes;
        private ReadOnlyCollection<SelectableItem<PLChartExpiredOption>> _plChartExpiredOptions;
        private OptionAnalyticsChartType _selectedPLChartType;
        private PLChartMode _selectedPLChartMode;
        private PLChartExpiredOption _selectedPLChartExpiredOption;
        /// <summary>
        /// A strike row held outside the observable profit/loss collection.
        /// </summary>
        private ProfitLossTableStrikeItem _hiddenStrikeItem;
        private StrategyPositionItemData _selectedPosition;
        /// <summary>
        /// The positions panel height, plus a flag that records whether the user resized it. The
        /// flag tells a user-chosen height apart from one set by code.
        /// </summary>
        private double _positionsHeight;
        private bool _hasUserModifiedPositionsHeight;
        private Colt.Request<OptionSummaryRequest, ResponseWrapper<List<Strategy>>> _positionListRequest;
        private List<IVItem> _ivItems;
        private IVItem _selectedIVItem;
        /// <summary>
        /// Nullable, so "no value entered" is distinct from 0, which is a valid IV value under the
        /// 0 to 10,000 range in InvalidIVValueMessage.
        /// </summary>
        private double? _ivValue;
        /// <summary>
        /// The current zoom selection for the chart, next to the _canZoomIn, _canZoomOut and
        /// _isZooming flags.
        /// </summary>
        private ZoomRangeSelection _zoomRange;
        private ISimulatedPositionViewModel _simPosViewModel;
    }
}
