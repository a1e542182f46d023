/*
 * A chart view model that MEF composes as a non-shared part, so each importer gets its own
 * instance. The constructor builds the indicator, drawing and glyph managers, the comparison and
 * Recognia event helpers, and every command, and hooks change handlers onto the chart state.
 * Imported services arrive afterwards through property setters, and several setters react at once:
 * the bars provider is given a cache, and the configuration decides whether TLA is enabled.
 * PostChartDataContextSet then wires the view to its history and marks the model loaded. The
 * simple properties raise PropertyChanged only when their value actually changes.
 */
namespace Tellevex.AdvancedChart.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using AdvancedChart.Common.Contracts;
    using AdvancedChart.Common.Enums;
    using AdvancedChart.Common.Models;
    using AdvancedChart.Models;
    using Tellevex.Ralrivik.Commons;
    using Tellevex.Ralrivik.Commons.Composition;
    using Tellevex.Ralrivik.Commons.Composition.Attributes;
    using Tellevex.Ralrivik.Commons.Extensions;
    using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
    using Tellevex.Ralrivik.Commons.Reactive;
    using Tellevex.Ralrivik.Commons.Recognia.Interfaces;
    using Tellevex.Ralrivik.Commons.Services;
    using Tellevex.Ralrivik.Commons.Services.Account;
    using Tellevex.Ralrivik.Commons.Services.Logging;
    using Tellevex.Ralrivik.Commons.Services.Recognia;
    using Tellevex.Ralrivik.Commons.Services.TLA;
    using Tellevex.WealthLab;
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using Tellevex.WealthLab.Contracts;
    using Tellevex.WealthLab.Indicators;
    using TimeScale = AdvancedChart.Common.Models.TimeScale;
    using WealthLab.Exceptions;
    using Tellevex.WealthLab.Chart;
    using System.Windows.Markup;
    
    [ExportViewModel(typeof(AdvancedChartViewModel))]
    [Export(typeof(IAdvancedChartViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AdvancedChartViewModel : ViewModelValidationBase, IAdvancedChartViewModel, IPartImportsSatisfiedNotification
    {
        #region constants

        /// <summary>
        /// User-facing message texts for the technical event feature. Because they are const
        /// strings, their values are compiled directly into any code that uses them.
        /// </summary>
        private const string ErrorMessageRecogniaEventNotAvailable =
            "Technical Event data is currently not available. Please try again later.";

        private const string ErrorMessageRecogniaEventNotSuppportedFrequency =
            "The technical event you’ve selected is available for daily and weekly timeframes only.";

        private const string MessageRecogniaEventLoadingData = "Requesting event data......";
        private const string ErrorMessageNoPatternsSelected = "No technical events have been selected.";
        private const string ErrorMessageNotSupportedSecurity = "No events are available for this security.";

        #endregion

        #region Backing variables

        /// <summary>
        /// Static, so one lock object is shared by every instance of this view model. Code that
        /// locks on it blocks all charts at once, not only this one.
        /// </summary>
        private static readonly object LockCompare = new object();

        /// <summary>
        /// Set once to 25 for every instance; being readonly, it cannot change after construction.
        /// </summary>
        private readonly int MaxComparisons = 25;
        private bool _failedToLoadRecogniaEvent;

        /// <summary>
        /// An auto-property with no change notification, unlike the other bound properties here, so
        /// bindings are not told when it changes.
        /// </summary>
        public bool IsNoPatternsSelected { get; set; }
        private bool _drawExpand;

        /// <summary>
        /// Readonly and assigned 0 in the constructor, so it stays 0 for the life of the instance.
        /// </summary>
        private readonly int _drawOffset;
        private DateTime _drawExpandStartDate;
        /// <summary>
        /// Readonly at DateTime.MaxValue, so this end date never moves.
        /// </summary>
        private readonly DateTime _drawExpandEndDate = DateTime.MaxValue;

        private int _drawStartBar;
        private int _endBar;
        private int _lastPaneCount;
        private int _offset;
        private int _startBar;
        private int _syntheticBars;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _symbol = String.Empty;
        private string _lastSymbol;
        private string _lastRequestSymbol;
        private DateTime _lastRequest;
        private string _compareSymbols;
        private string _indicatorInputValue;

        private string _tabHeader = "Default";
        private int _trackBallBar;

        private RecogniaTrendLines RecogniaTrendLines { get; set; }

        private Bars _bars;
        private ComparisonIndicatorHelper ComparisonIndicatorHelper { get; set; }
        private RecogniaEventsHelper RecogniaEventsHelper { get; set; }
        private List<string> InvalidComparisonCache { get; set; }
        private List<string> ComparisonsInAir { get; set; }
        private Bars CachedBars { get; set; }

        /// <summary>
        /// Reads through CurrentChartState on each access, so it always reflects the preference
        /// object currently held, with no cached copy.
        /// </summary>
        private TimeScale CurrentTimeScale
        {
            get { return CurrentChartState.TimeScale; }
        }

        private Queue<string> CompareQueue { get; set; }
        private List<TaxLot> TaxLots { get; set; }

        private List<IndicatorDescriptor> _currentIndicators = new List<IndicatorDescriptor>();
        private List<DataSeries> _plottedIndicators;

        /// <summary>
        /// Null whenever no Recognia provider has been assigned, so callers must check for null
        /// before use.
        /// </summary>
        private RecogniaEventTypes RecogniaEventTypes
        {
            get { return (_recogniaDataProvider == null) ? null : _recogniaDataProvider.RecogniaEventTypes; }
        }

        /// <summary>
        /// True when at least one indicator descriptor carries a RecogniaEventsHelper, and false
        /// when Indicators is null. The descriptors are scanned again on every read.
        /// </summary>
        private bool IsTechnicalAnalysisOpened
        {
            get
            {
                return
                    (Indicators != null) &&
                    (Indicators.Descriptors.Where(desc => (desc.Helper != null) &&
                                                          (desc.Helper is RecogniaEventsHelper)).FirstOrDefault() !=
                     null);
            }
        }


        private List<RecogniaEventModel> RecogniaTechnicalEvents { get; set; }
        private List<RecogniaEventModel> RecogniaAnticipatedEvents { get; set; }
        private IDisposable RecogniaTooltipSubscription { get; set; }
        /// <summary>
        /// Starts true for a new chart instance.
        /// </summary>
        private bool _technicalAnalysisNeverOpened = true;
        //Streaming
        private IDisposable _streaming;
        private IStreamingDataProvider _streamingDataProvder;

        /// <summary>
        /// False when UserInfo or its EntitlementInfo is missing; otherwise it takes the
        /// DirectedTrading entitlement flag.
        /// </summary>
        private bool IsActiveTrader
        {
            get
            {
                return (UserInfo !=null && UserInfo.EntitlementInfo != null) && UserInfo.EntitlementInfo.DirectedTrading;
            }
        }

        /// <summary>
        /// Assigning the provider it already holds does nothing, so streaming is not interrupted. A
        /// different provider first triggers StopStreaming, so the old provider's streaming is
        /// stopped before the swap.
        /// </summary>
        public IStreamingDataProvider StreamingDataProvder
        {
            get { return _streamingDataProvder; }
            set
            {
                if (_streamingDataProvder != value)
                {
                    StopStreaming();
                    _streamingDataProvder = value;
                }
            }
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// AllowDefault means Logger can stay null when nothing exports ILogger, and
        /// AllowRecomposition lets MEF replace it later.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public ILogger Logger { get; set; }

        /// <summary>
        /// Without AllowDefault, composition needs a matching export for this import.
        /// </summary>
        [Import(typeof(ISecurityTypeService))]
        public ISecurityTypeService SecurityTypeService { get; set; }

        [Import(typeof(ISubjectSubscriptionService))]
        public ISubjectSubscriptionService SubjectSubscriptionService { get; set; }

        private IConfigurationService _configurationService;
        /// <summary>
        /// Imports are set after the constructor has run, so the chart state this setter writes to
        /// already exists. Assigning null keeps the last TLA setting.
        /// </summary>
        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService
        {
            get
            {
                return _configurationService;
            }
            set
            {
                _configurationService = value;
                if(_configurationService!=null)
                {
                    // Reads "TLAEnabled" from the "Chart" container and defaults to true, so TLA
                    // stays enabled when the key is absent.
                    _isTLAEnabled = _configurationService.GetContainer("Chart").GetValue<bool>("TLAEnabled", true);
                    this.RaisePropertyChanged("IsTLAServiceAvailable");
                    CurrentChartState.CanShowTLA = _isTLAEnabled;
                }
            }
        }


        /// <summary>
        /// May be null, because AllowDefault is set and nothing requires an export.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public IHistoricalDataService HistoricalDataProvider { get; set; }

        private IBarsDataProvider _barsDataProvider;

        /// <summary>
        /// The chart's own bars provider. An existing cache on it is kept; a SingleSymbolBarsCache
        /// is attached only when none is present.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public IBarsDataProvider BarsDataProvider
        {
            get
            {
                return _barsDataProvider;
            }
            set
            {
                // Reference comparison, so assigning the same provider again skips the cache
                // check.
                if (_barsDataProvider != value)
                {
                    _barsDataProvider = value;

                    if ((_barsDataProvider != null) && (_barsDataProvider.BarsCache == null))
                    {
                        _barsDataProvider.BarsCache = new SingleSymbolBarsCache();
                    }
                }
            }
        }

        private ITLAService _tlaService;
        /// <summary>
        /// A change raises IsTLAServiceAvailable, which also depends on the configuration flag set
        /// above.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public ITLAService TLAService
        {
            get
            {
                return _tlaService;
            }
            set
            {
                if (_tlaService != value)
                {
                    _tlaService = value;
                    this.RaisePropertyChanged("IsTLAServiceAvailable");
                }
            }
        }

        private IRecogniaDataProvider _recogniaDataProvider;

        /// <summary>
        /// This is not an MEF import; it can only be assigned inside the assembly.
        /// </summary>
        public IRecogniaDataProvider RecogniaDataProvider
        {
            get
            {
                return _recogniaDataProvider;
            }
            internal set
            {
                // Relies on AdvancedChartOptions, which the constructor creates.
                _recogniaDataProvider = value;
                // Recomputed on every assignment. It is false when either the provider or its
                // RecogniaService is null, so the feature can be turned off by assigning null.
                AdvancedChartOptions.Visibilities.IsRecogniaServiceAvailable = (RecogniaDataProvider != null && RecogniaDataProvider.RecogniaService != null);
            }
        }

        /// <summary>
        /// With the Shared policy, every importer receives the same IUserInfo instance.
        /// AllowDefault means it may be null, which IsActiveTrader allows for.
        /// </summary>
        [Import(RequiredCreationPolicy = CreationPolicy.Shared, AllowRecomposition = true, AllowDefault = true)]
        public IUserInfo UserInfo { get; set; }
        #endregion

        #region Instance Fields
        private TimePeriodType _selectedTimePeriod;
        private FrequencyScaleType _selectedTimeFrequency;
        private Preference _currentChartState;
        private List<ChartPane> _chartPanes;
        private bool _customFreqCanExecute;
        private bool _customFrequencyEnable;
        private int _customFrequency;
        private bool _isSelected;
        private bool _isDistributions;
        private bool _deletable;
        private bool _isChartSettingsActive;
        private ChartMode _chartMode;
        private Cursor _chartCursor;
        private DateTime _chartEndDate;
        private DateTime _chartStartDate;
        private DateTime? _chartStart;
        private DateTime? _chartEnd;
        private double _barSpacing;
        private double _chartActualWidth;
        private double _chartActualHeight;
        private double _menuWidth;
        private double _watermarkScale;
        private double _rootActualHeight;
        private double _minPrice;
        private double _maxPrice;
        private DrawingObjectManager _drawingObjectManager;
        private IndicatorManager _indicatorManager;

        private PrimaryFrequencies _frequencyInfoObject;
        /// <summary>
        /// These readonly collections are created once in the constructor and are never replaced,
        /// only changed.
        /// </summary>
        private readonly Dictionary<string, GridLength> _oldPaneHeights;
        private readonly Dictionary<string, object> _compareItemDescriptors;
        private readonly FrequencyCollection _freqInformations;
        /// <summary>
        /// Zoom history is kept as stacks, so the most recently pushed range or offset comes out
        /// first.
        /// </summary>
        private readonly Stack<DateRange> _zoomRanges;
        private readonly Stack<int> _zoomOffsets;
        private List<String> _streamingSymbols;
        private Dictionary<string, IDisposable> _streamingSubscriptions;
        private bool _isMessageVisiable;
        private string _errorMessage;
        private bool _isBusy;
        private bool _isLoaded;
        private bool _isTLAEnabled;
        #endregion
        private bool _isDualAxisComparisonChecked;

        private bool _addedAnEmptyBarForOptionIntraday = false;


        private ChartSettingsViewModel _chartSettingsViewModel;

        private bool _isPnFChartStyle = false;
        private bool _lastStyleIsPnf = false;
        /// <summary>
        /// Starts at 1000.
        /// </summary>
        private double _lastWidth = 1000;
        private bool _isShowPriceVolumeDistributionTemp;
        private bool _isShowVolumeTemp;
        private bool _isShowExtendedHoursTemp;
        private ObservableCollection<IndicatorInfo> _indicatorListForPaging;
        private Popup _symbolPopup;

        /// <summary>
        /// The order matters here. Each manager is created before handlers or helpers are attached
        /// to it, and AdvancedChartOptions is built before any imported setter can touch it.
        /// </summary>
        public AdvancedChartViewModel()
        {
            _failedToLoadRecogniaEvent = false;
            RecogniaTechnicalEvents = new List<RecogniaEventModel>();
            RecogniaAnticipatedEvents = new List<RecogniaEventModel>();
            RecogniaTrendLines = new RecogniaTrendLines();
            IsLoaded = false;
            TaxLots = new List<TaxLot>();
            _currentChartState = new Preference();
            ChartGlyphs = new ChartGlyphManager();
            Indicators = new IndicatorManager();
            DrawingObjects = new DrawingObjectManager();
            _streamingSymbols = new List<string>();
            _streamingSubscriptions = new Dictionary<string, IDisposable>();
            RegisterExternalSymbolHelpers();
            // The handler is attached to the DrawingObjectManager created just above.
            DrawingObjects.DrawingObjectsChanged += DrawingObjectChanged;

            ComparisonIndicatorHelper = new ComparisonIndicatorHelper();
            // Fills the helper's own imports right away. Its BarsDataProvider can still be null
            // afterwards, which is why the next line checks it.
            ServiceManager.SatisfyImportsOnce(ComparisonIndicatorHelper);
            if (ComparisonIndicatorHelper.BarsDataProvider != null)
            {
                // Unlike the chart's own provider, the helper's cache is replaced unconditionally,
                // with a MultipleSymbolsBarsCache.
                ComparisonIndicatorHelper.BarsDataProvider.BarsCache = new MultipleSymbolsBarsCache();
            }
            // The completion and error callbacks are set before the helper is injected into
            // Indicators.
            ComparisonIndicatorHelper.OnCompletedCallback = OnComparisonAdded;
            ComparisonIndicatorHelper.OnErrorCallback = OnAddComparisonFailed;
            Indicators.InjectHelper(ComparisonIndicatorHelper);

            RecogniaEventsHelper = new RecogniaEventsHelper();
            ServiceManager.SatisfyImportsOnce(RecogniaEventsHelper);
            Indicators.InjectHelper(RecogniaEventsHelper);
            // The events helper and its markup helper are injected separately, so both are
            // registered with the indicator manager.
            Indicators.InjectHelper(RecogniaEventsHelper.RecogniaEventMarkupHelper);

            CompareQueue = new Queue<string>();
            _compareItemDescriptors = new Dictionary<string, object>();
            _zoomRanges = new Stack<DateRange>();
            _zoomOffsets = new Stack<int>();
            _freqInformations = new FrequencyCollection();
            _drawOffset = 0;
            _lastPaneCount = 2;
            _lastRequestSymbol = string.Empty;
            _lastSymbol = string.Empty;
            _lastRequest = DateTime.MinValue;
            _indicatorInputValue = string.Empty;
            _drawExpandStartDate = DateTime.MinValue;
            // Set through the property rather than the field.
            BarSpacing = 12;

            // The handlers are bound to this particular Preference object and its ChartSettings
            // instance.
            _currentChartState.ChartSettings.PropertyChanged += OnChartSettingsPropertyChanged;
            _currentChartState.PropertyChanged += OnCurrentChartStatePropertyChanged;

            _selectedTimePeriod = default(TimePeriodType);
            _selectedTimeFrequency = default(FrequencyScaleType);

            // Commands built with a second delegate take their enabled state from that predicate;
            // the rest have no predicate of their own.
            CompareAddCommand = new DelegateCommand<string>(OnCompare);
            CompareRemoveCommand = new DelegateCommand<string>(OnRemoveCompare);
            CursorCommand = new DelegateCommand<string>(OnCursor);
            ZoomInCommand = new DelegateCommand<string>(OnZoomIn, CanZoomIn);
            ZoomOutCommand = new DelegateCommand(OnZoomOut, CanZoomOut);
            DrawingObjectCommand = new DelegateCommand<string>(OnDrawingObject);
            SortIndicatorsBySelectionCommand = new DelegateCommand<string>(OnSortIndicatorsBySelection);
            CustomFrequencyCommand = new DelegateCommand(OnCustomFrequency, CustomFreqCanExecute);
            FrequencyCommand = new DelegateCommand<string>(OnFrequency);
            ChartSettingsCommand = new DelegateCommand(OnChartSettings);
            PatternsAndEventsCommand = new DelegateCommand(OnPatternsAndEvents, CanExecutePatternsAndEvents);
            ShowStopsCommand = new DelegateCommand(OnShowStops, CanShowStops);
            ShowSupportResistanceCommand = new DelegateCommand(OnShowSupportResistance, CanShowSupportResistance);
            ModifyStopsCommand = new DelegateCommand(OnModifyStops, CanModifyStops);
            ModifySupportResistanceCommand = new DelegateCommand(OnModifySupportResistance, CanModifySupportResistance);
            DeleteStopsCommand = new DelegateCommand(OnDeleteStops, CanDeleteStops);
            DeleteSupportResistanceCommand = new DelegateCommand(OnDeleteSupportResistance, CanDeleteSupportResistance);
            ShowTaxLotsCommand = new DelegateCommand(OnShowTaxLots, CanShowTaxLots);
            ShowAllEventsCommand = new DelegateCommand(OnShowAllEvents);
            ChangeChartStyleCommand = new DelegateCommand<string>(OnChangeChartStyle, CanChangeChartStyle);
            RestoreSettingsCommand = new DelegateCommand(OnRestoreSettings, CanRestoreSettings);
            ChangePriceAxisCommand = new DelegateCommand<string>(OnChangePriceAxis, CanChangePriceAxis);
            RestoreTechnicalAnalysisCommand = new DelegateCommand(OnRestoreTechnicalAnalysis, CanRestoreTechnicalAnalysis);

            IndicatorList = new ObservableCollection<IndicatorInfo>();
            TimePeriodList = new TimePeriodCollection();
            PrimaryFrequencies = new PrimaryFrequencies();
            // Runs after TimePeriodList and PrimaryFrequencies are created in the lines above.
            SelectTimePeriod(default(TimePeriodType));
            ChartMode = default(ChartMode);
            // TrackBallBar, EndBar and StartBar all start at -1 before any bars exist.
            TrackBallBar = -1;
            WatermarkScale = 1;
            EndBar = -1;
            StartBar = -1;
            PlottedIndicators = new List<DataSeries>();
            CustomFrequency = 3;
            _customFrequencyEnable = true;
            ChartViewInteractions = new ChartViewInteractions();
            ChartViewExpandedState = new ChartViewExpandedState();
            // Must exist before the RecogniaDataProvider setter can run, because that setter
            // writes into its Visibilities.
            AdvancedChartOptions = new AdvancedChartOptions();
            PeriodFrequencyChangedByUser = false;
            RecentIndicators = new ObservableCollection<IndicatorDescriptor>();
            _chartPanes = new List<ChartPane>();
            _oldPaneHeights = new Dictionary<string, GridLength>();
            _isChartSettingsActive = false;
            _deletable = false;
            // A new chart starts with its message visible and set to "No Data".
            _isMessageVisiable = true;
            _errorMessage = "No Data";
            _isBusy = false;
            InvalidComparisonCache = new List<string>();
            ComparisonsInAir = new List<string>();
            // Stays true unless the ConfigurationService setter reads false.
            _isTLAEnabled = true;
            _isDualAxisComparisonChecked = false;
            _chartSettingsViewModel = null;
        }

        #region API intergation
        /// <summary>
        /// Clearing is raised before regeneration, so the chart is rebuilt from an empty state
        /// rather than drawn over the old one.
        /// </summary>
        private void RefreshView()
        {
            ChartViewInteractions._clearChart.Raise();

            ChartViewInteractions._regenerateChart.Raise();
        }

        /// <summary>
        /// Runs in this order: indicator list, time scale panel, connecting the chart to history
        /// and then refreshing it. IsLoaded becomes true last, so bindings on it see true only
        /// after the chart is wired.
        /// </summary>
        internal void PostChartDataContextSet()
        {
            UpdateIndicatorlist();

            EnableTimeScalePanel(true);

            ChartViewInteractions._connectChartToHistory.Raise();

            ChartViewInteractions._refreshHistory.Raise();

            IsLoaded = true;
        }

        /// <summary>
        /// Writes the manager's persisted drawing objects into the chart state. When
        /// _drawingObjectManager is null, nothing is written and the state keeps its previous
        /// drawings.
        /// </summary>
        private void UpdateDrawings()
        {
            if (_drawingObjectManager != null)
            {
                _currentChartState.DrawingObjects = _drawingObjectManager.Persist();
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Uses an exact double comparison, so only a value that is bit-different raises MinPrice;
        /// MaxPrice below works the same way.
        /// </summary>
        public double MinPrice
        {
            get { return _minPrice; }
            set
            {
                if (_minPrice != value)
                {
                    _minPrice = value;
                    RaisePropertyChanged("MinPrice");
                }
            }
        }

        public double MaxPrice
        {
            get { return _maxPrice; }
            set
            {
                if (_maxPrice != value)
                {
                    _maxPrice = value;
                    RaisePropertyChanged("MaxPrice");
                }
            }
        }

        /// <summary>
        /// Computed from ChartSettings.IsPnFChart on each read. Its getter raises no notification
        /// of its own.
        /// </summary>
        public bool IsPnFChartStyle
        {
            get { return ChartSettings.IsPnFChart; }
        }

        #endregion

        /// <summary>
        /// Raises IsBusy only when the flag actually changes, so setting the same value twice
        /// notifies once.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// Only this class can set it; PostChartDataContextSet sets it true once the view is wired.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            private set
            {
                if (_isLoaded != value)
                {
                    _isLoaded = value;
                    RaisePropertyChanged("IsLoaded");
                }
            }
        }

        /// <summary>
        /// Notifies under the property's own name, so bindings must use that same name.
        /// </summary>
        public bool IsMessageVisiable
        {
            get { return _isMessageVisiable; }
            set
            {
                if (_isMessageVisiable != value)
                {
                    _isMessageVisiable = value;
                    RaisePropertyChanged("IsMessageVisiable");
                }
            }
        }

        /// <summary>
        /// True when Indicators holds at least one comparison. It is false when Indicators is null,
        /// and it is recomputed on each read with no change notification here.
        /// </summary>
        public bool IsComparisonActive
        {
            get { return (Indicators != null && Indicators.ComparisonList.Count() > 0); }
        }
    }
}
