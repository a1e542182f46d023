/*
 * Holds the chart-facing state of the option analytics view model and sets it up. The constructor
 * stores injected services and preferences, builds the column and preference commands, hooks
 * property-changed handlers, and fills the chart type, mode and expired-option choices and the
 * trade statistics. Most setters compare with the backing field, store the value, raise a
 * notification and, for layout values, write it into ToolLayoutProperties.ToolContext under a
 * string key; FillVolatilityRanges reads the same store. Zooming is a two-command cycle: a range
 * selection recomputes profit/loss items and sets IsZooming, which blocks further selections until
 * zoom-out reprocesses the selected positions and clears the zoom state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ZoomRangeSelector;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;

using Tellevex.Kali.Common;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;

using Tellevex.OptionsCalculator.BusinessLogic.ViewModels;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Kali.CommonUI.PAL;
using OptionsCalculatorAtpViewModel = Tellevex.OptionsCalculator.BusinessLogic.ViewModels.OptionsCalculatorAtpViewModel;
using ObservableObject = Tellevex.Ralrivik.Commons.ObservableObject;
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.OAPositionsColumnNames;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel

    {
        #region Private Variables

        private string _selectionSymbol = string.Empty;
        private string _volatility = string.Empty;
        /// <summary>
        /// Stays null until the EvaluationDate setter runs; that setter stores null only when both
        /// the given value and the session date are null.
        /// </summary>
        private DateTime? _evaluationDate = null;

        private bool _isblankSymbol = true;
        private bool _isOADataAvailable = true;
        private bool _isLiveVolDataAvailable = true;

        #endregion Private Variables

        #region Properties

        /// <summary>
        /// Filled by MEF property injection; Lazy defers creation until Value is read, and the
        /// EvaluationDate setter reads SessionModel.Value when given null.
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModel { get; set; }

        [Import]
        public Lazy<IPreferenceService> PreferenceService { get; set; }
        
        [Import]
        public Lazy<IAccountService> AccountService { get; set; }

        [Import]
        public Lazy<IExportManager> ExportManager { get; set; }

        /// <summary>
        /// A repeated value is ignored, so neither the notification nor the ToolContext write
        /// happens; a real change is mirrored into ToolContext under the property's own name.
        /// </summary>
        public bool IsPositionsGridExpanded
        {
            get { return _isPositionsGridExpanded; }
            set
            {
                if (_isPositionsGridExpanded != value)
                {
                    _isPositionsGridExpanded = value;
                    RaisePropertyChanged(IsPositionsGridExpandedPropertyChangedEventArgs);
                    ToolLayoutProperties.ToolContext["IsPositionsGridExpanded"] = _isPositionsGridExpanded;
                }
            }
        }

        /// <summary>
        /// Starts expanded until the setter is given false.
        /// </summary>
        private bool _isPositionsGridExpanded = true;

        /// <summary>
        /// Same pattern as IsPositionsGridExpanded: notify and record in ToolContext only on an
        /// actual change.
        /// </summary>
        public bool IsSecondaryToolBarExpanded
        {
            get { return _isSecondaryToolBarExpanded; }
            set
            {
                if (_isSecondaryToolBarExpanded != value)
                {
                    _isSecondaryToolBarExpanded = value;
                    RaisePropertyChanged(IsSecondaryToolBarExpandedPropertyChangedEventArgs);
                    ToolLayoutProperties.ToolContext["IsSecondaryToolBarExpanded"] = _isSecondaryToolBarExpanded;
                }
            }
        }

        private bool _isSecondaryToolBarExpanded = true;

        public ICommand ZoomRangeSelectedCommand
        {
            get
            {
                // Created once on first read. Every selection, including null or empty ones,
                // overwrites _zoomRange. CanExecute is !IsZooming, so after one zoom the command
                // stays disabled until ZoomOutClickCommand clears IsZooming.
                return _zoomRangeSelectedCommand ?? (_zoomRangeSelectedCommand = new RelayCommand<ZoomRangeSelection>(range =>
                                                                                         {
                                                                                             _zoomRange = range;
                                                                                             // A range is applied only when no zoom is active and
                                                                                             // Start differs from End; a zero-width selection
                                                                                             // such as Start = End = 50 is recorded but
                                                                                             // recomputes nothing.
                                                                                             if(!IsZooming && range != null && !Equals(range.Start,range.End))
                                                                                             {
                                                                                                 PopulateProfitLossItemsWithUserSelectedDataPoints(range.Start, range.End);
                                                                                                 IsZooming = true;
                                                                                             }
                                                                                         },
                                                                                         x => !IsZooming));
            }
        }

        public ICommand ZoomOutClickCommand
        {
            get
            {
                // Has no CanExecute predicate, so it can always run, even when no zoom is active.
                return _zoomOutClickCommand ?? (_zoomOutClickCommand = new RelayCommand<object>(range =>
                {
                    // Positions are reprocessed only when leaving a real zoom; the price-target
                    // flag is set before the call so it is already in place when
                    // ProcessSelectedOptionPositions runs.
                    if (IsZooming)
                    {
                        _arePriceTargetsChanged = true;
                        ProcessSelectedOptionPositions();
                    }
                    

                    // The reset runs whether or not a zoom was active, so every click leaves
                    // CanZoomOut and IsZooming false and _zoomRange null.
                    CanZoomOut = false;
                    IsZooming = false;
                    _zoomRange = null;
                }));
            }
        }

        public bool CanZoomIn
        {
            get { return _canZoomIn; }
            set
            {
                if(_canZoomIn != value)
                {
                    _canZoomIn = value;
                    RaisePropertyChanged(CanZoomInEventArgs);
                }
            }
        }

       
        /// <summary>
        /// Read by the CanExecute of ZoomRangeSelectedCommand, so this flag decides whether a new
        /// range selection is accepted.
        /// </summary>
        public bool IsZooming
        {
            get { return _isZooming; }
            set
            {
                if (_isZooming != value)
                {
                    _isZooming = value;
                    RaisePropertyChanged(IsZoomingEventArgs);
                }
            }
        }

        public bool CanZoomOut 
        {
            get { return _canZoomOut; }
            set 
            {
                if(_canZoomOut != value)
                {
                    _canZoomOut = value;
                    RaisePropertyChanged(CanZoomOutEventArgs);
                }
            }
        }

        public OptionsCalculatorAtpViewModel OCViewModel { get; set; }

        /// <summary>
        /// Compared by reference; a different trade rebuilds the context through BuildTBTContext,
        /// but no property-changed notification is raised here.
        /// </summary>
        public OptionTrade SelectedOptionTrade
        {
            get { return _selectedOptionTrade; }
            set
            {
                if (!ReferenceEquals(_selectedOptionTrade, value))
                {
                    _selectedOptionTrade = value;
                    BuildTBTContext();
                }
            }
        }

        /// <summary>
        /// An empty or null value is replaced by the quote's last price while a quote exists; for
        /// example, "" with LastPrice 101.5 stores "101.5". The inequality check runs before that
        /// replacement, so assigning the same empty string twice does nothing.
        /// </summary>
        public string TargetPrice1
        {
            get { return _targetPrice1; }
            set
            {
                if (_targetPrice1 != value)
                {
                    if (String.IsNullOrEmpty(value) && QuoteItem != null && QuoteItem.Quote != null)
                    {
                        _targetPrice1 = Quote.LastPrice.ToString();
                    }
                    else {
                        _targetPrice1 = value;
                    }
                    RaisePropertyChanged(TargetPrice1PropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Unlike TargetPrice1, an empty value is stored as is with no fallback to the last price.
        /// </summary>
        public string TargetPrice2
        {
            get { return _targetPrice2; }
            set
            {
                if (_targetPrice2 != value)
                {
                    _targetPrice2 = value;
                    RaisePropertyChanged(TargetPrice2PropertyChangedEventArgs);
                }
            }
        }

        public bool IsPCReset
        {
            get { return _isPCReset; }
            set
            {
                if (_isPCReset != value)
                {
                    _isPCReset = value;
                    // Uses a property-name string rather than a cached event-args instance like
                    // the other setters.
                    RaisePropertyChanged("IsPCReset");
                }
            }
        }

        public string UnderlyingPrice
        {
            get
            {
                return _underlyingPrice;
            }
            set
            {
                double newPrice = 0;
                double existingPrice = 0;
                // The first assignment, or any assignment while Quote is null, is stored unparsed,
                // marked as persisted and notified, but is not written to ToolContext.
                if (_underlyingPrice == null || Quote == null)
                {
                    _underlyingPrice = value;
                    _isUnderlyingPricePersisted = true;
                    RaisePropertyChanged(UnderlyingPriceChangedEventArgs);
                }
                else if (Double.TryParse(value, out newPrice) && Double.TryParse(_underlyingPrice, out existingPrice))
                {
                    // Both strings parsed, so they are compared numerically: "100" replacing
                    // "100.00" counts as no change and is dropped.
                    if (existingPrice != newPrice)
                    {
                        _underlyingPrice = value;
                        // Only a price that differs from the live last price is recorded in
                        // ToolContext. This is a string comparison, so "100.0" against a LastPrice
                        // printing as "100" counts as different and is stored.
                        if (_underlyingPrice != Quote.LastPrice.ToString())
                        {
                            ToolLayoutProperties.ToolContext["UnderlyingPrice"] = _underlyingPrice;
                        }
                        RaisePropertyChanged(UnderlyingPriceChangedEventArgs);
                    }
                }
                else
                {
                    // Either string failed to parse, for example "abc", so the field falls back to
                    // the current last price instead of keeping the bad text.
                    _underlyingPrice = Quote.LastPrice.ToString();
                    RaisePropertyChanged(UnderlyingPriceChangedEventArgs);
                }
            }
        }

        public ObservableCollection<ProfitLossTableBaseItem> ProfitLossItems
        {
            get
            {
                return _profitLossItems;
            }
        }

        public DateTime? EvaluationDate
        {
            get { return _evaluationDate; }
            set
            {
                // Null means "use the session date" from DratefenTime; either way the time of day
                // is stripped, so only the date is kept.
                var currentDate = !value.HasValue ? SessionModel.Value.DratefenTime?.Date : value?.Date;
                // Compared after normalising, so two times on the same day raise no change.
                if (_evaluationDate != currentDate)
                {
                    _evaluationDate = currentDate;
                    // Any earlier error is cleared first so a corrected date removes it. A past
                    // date, such as the 9th when CurrentDate is the 10th, is still stored and
                    // notified, but it gets PastDateError and is not written to ToolContext.
                    ClearError("EvaluationDate");
                    if (_evaluationDate.HasValue && _evaluationDate.Value < CurrentDate.Date) 
                    {
                        SetError("EvaluationDate", PastDateError);
                    }
                    else
                    {
                         // If both the value and the session date are null, Nullable.ToString
                         // writes an empty string here.
                         ToolLayoutProperties.ToolContext["EvaluationDate"] = _evaluationDate.ToString();
                    }
                    RaisePropertyChanged(EvaluationDateChangedEventArgs);
                }
            }
        }

        public OptionAnalyticsChart OptionChart
        {
            get { return _optionChart; }
            set
            {
                if (!ReferenceEquals(_optionChart, value))
                {
                    _optionChart = value;
                    RaisePropertyChanged(OptionChartChangedEventArgs);
                }
            }
        }

        public IEnumerable<SelectableItem<OptionAnalyticsChartType>> PLChartTypes
        {
            get { return _pLChartTypes; }
        }

        public IEnumerable<SelectableItem<PLChartMode>> PLChartModes
        {
            get { return _plChartModes; }
        }
        public IEnumerable<SelectableItem<PLChartExpiredOption>> PLChartExpiredOptions
        {
            get { return _plChartExpiredOptions; }
        }
        /// <summary>
        /// Order matters here: the value is stored and recorded, then the chart is rebuilt with the
        /// new type, and only then are the type and the chart grid header text announced.
        /// </summary>
        public OptionAnalyticsChartType SelectedPLChartType
        {
            get { return _selectedPLChartType; }
            set
            {

                if (_selectedPLChartType != value)
                {
                    _selectedPLChartType = value;
                    ToolLayoutProperties.ToolContext["SelectedPLChartType"] = _selectedPLChartType.ToString();
                    PopulateChart();
                    RaisePropertyChanged(SelectedPLChartTypeChangedArgs);
                    RaisePropertyChanged(ChartGridHeaderTextChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment raises a notification; the chart is not
        /// repopulated here.
        /// </summary>
        public PLChartMode SelectedPLChartMode
        {
            get
            {
                return _selectedPLChartMode;
            }
            set
            {
                _selectedPLChartMode = value;
                RaisePropertyChanged(SelectedPLChartModeChangedArgs);
            }
        }
        /// <summary>
        /// Unlike SelectedPLChartType, the notification is raised before the chart is rebuilt.
        /// </summary>
        public PLChartExpiredOption SelectedPLChartExpiredOption
        {
            get
            {
                return _selectedPLChartExpiredOption;
            }
            set
            {
                if (_selectedPLChartExpiredOption != value)
                {
                    _selectedPLChartExpiredOption = value;
                    ToolLayoutProperties.ToolContext["SelectedPLChartExpiredOption"] = _selectedPLChartExpiredOption.ToString();

                    RaisePropertyChanged(SelectedPLChartExpiredOptionChangedArgs);
                    PopulateChart();
                }
            }
        }

        /// <summary>
        /// Converts between int and OptionAnalyticsTab by casting, with no range check, so the
        /// constructor's -1 becomes an enum value of -1.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return (int)SelectedTab;
            }
            set
            {
                SelectedTab = (OptionAnalyticsTab)value;
            }
        }

        #endregion Properties

        #region Volatility Ranges

        /// <summary>
        /// A null chart leaves everything untouched. Otherwise Volatility is cleared and the
        /// presets are rebuilt from the chart's historical values, plus a Custom entry with NaN. A
        /// preset saved in ToolContext is matched by Key.ToString(); if none matches,
        /// SelectedVolatilityPreset becomes null. Only Custom restores a saved Volatility text, so
        /// a saved HV preset leaves Volatility empty here. With no saved preset, Volatility
        /// defaults to the 90-day value and the preset is not set.
        /// </summary>
        private void FillVolatilityRanges(OptionAnalyticsChart chartData)
        {
            if (chartData != null)
            {
                Volatility = String.Empty;
                VolatilityPresets = new List<VolatilityPeriod>
                                            {
                                                new VolatilityPeriod(VolatilityPeriodKeys.HV30Day, chartData.Volatility30Day, "HV 30 Day"),
                                                new VolatilityPeriod(VolatilityPeriodKeys.HV60Day, chartData.Volatility60Day, "HV 60 Day"),
                                                new VolatilityPeriod(VolatilityPeriodKeys.HV90Day, chartData.Volatility90Day, "HV 90 Day"),
                                                new VolatilityPeriod(VolatilityPeriodKeys.HV180Day, chartData.Volatility180Day, "HV 180 Day"),
                                                new VolatilityPeriod(VolatilityPeriodKeys.Custom, Double.NaN, "Custom")
                                            };
                if (ToolLayoutProperties.ToolContext["SelectedVolatilityPreset"] != null)
                {
                    SelectedVolatilityPreset = VolatilityPresets.FirstOrDefault(p => p.Key.ToString() == ToolLayoutProperties.ToolContext["SelectedVolatilityPreset"].ToString());
                    if (SelectedVolatilityPreset != null && SelectedVolatilityPreset.Key == VolatilityPeriodKeys.Custom)
                    {
                        if (ToolLayoutProperties.ToolContext["Volatility"] != null)
                            Volatility = ToolLayoutProperties.ToolContext["Volatility"].ToString();
                    }
                }
                else
                {
                    Volatility = chartData.Volatility90Day.ToString();
                }
            }
        }

        /// <summary>
        /// Compared by reference, and FillVolatilityRanges always builds a new list, so each refill
        /// raises a notification.
        /// </summary>
        public List<VolatilityPeriod> VolatilityPresets
        {
            get { return _volatilityPresets; }
            set
            {
                if (_volatilityPresets != value)
                {
                    _volatilityPresets = value;
                    RaisePropertyChanged(VolatilityPresetsChangedEventArgs);
                }
            }
        }

        #endregion Volatility Ranges

        /// <summary>
        /// Subscriptions are forwarded to the delegate field el.
        /// </summary>
        public event EventHandler ProbabilityDataChanged
        {
            add { el += value; }
            remove { el -= value; }
        }

        /// <summary>
        /// Subscriptions are forwarded to the delegate field em.
        /// </summary>
        public event EventHandler ZoomedIn
        {
            add { em += value; }
            remove { em -= value; }
        }

        private List<OptionLeg> _optionChain = new List<OptionLeg>();
        private List<Context> _context = new List<Context>();
        /// <summary>
        /// MEF builds the instance through this constructor. Services and preferences are assigned
        /// first because the commands below are created from PLCalcPreferences and
        /// ProbCalcPreferences.
        /// </summary>
        [ImportingConstructor]
        public OptionAnalyticsViewModel(ILog logger, IOptionAnalyticsService oaService, IPositionsService positionsService,
                                        IContextViewModel contextViewModel,IGlobalPreferences globalPreferences,
                                        IPLCalculatorPreferences plCalcPreferences, IProbCalculatorPreferences probCalcPreferences)
        {
            UseExplicitValidation = true;
            Logger = logger;
            ToolsInUseName = "Option Analytics";
            _oaService = oaService;
            _positionsService = positionsService;
            ContextViewModel = contextViewModel;
            _globalPreferences = globalPreferences;
            PLCalcPreferences = plCalcPreferences;
            ProbCalcPreferences = probCalcPreferences;
            // -1 is cast straight to OptionAnalyticsTab through SelectedTabIndex, which has no
            // range check.
            SelectedTabIndex = -1;

            LoadPLColumnsCommand = new LoadPLCalcColumnsCommand(PLCalcPreferences);
            LoadProbColumnsCommand = new LoadProbCalcColumnsCommand(ProbCalcPreferences);
            SavePLPreferencesCommand = new SavePLCalcPreferencesCommand(PLCalcPreferences);
            SaveProbPreferencesCommand = new SaveProbCalcPreferencesCommand(ProbCalcPreferences);

            // Resolved from ServiceManager before the handlers below, because its PropertyChanged
            // is subscribed a few lines later.
            OCViewModel = ServiceManager.GetInstance<OptionsCalculatorAtpViewModel>();
            
            // NaN is the same value ResetPositionsHeight assigns.
            _positionsHeight = Double.NaN;
            ((Tellevex.Kali.Common.PAL.ObservableObject)ToolLayoutProperties).PropertyChanged += OnToolLayoutPropertyChanged;
            // The view model listens to its own notifications as well as those of the layout
            // properties, the context view model and the options calculator.
            PropertyChanged += OnOptionAnalyticsViewModelPropertyChanged;
            ((INotifyPropertyChanged)ContextViewModel).PropertyChanged += OnContextViewModelPropertyChanged;
            ((ObservableObject)OCViewModel).PropertyChanged += OnOCViewModelPropertyChanged;

            AddColumnNameList = new ObservableCollection<IOAPositionsColumnInfo>();
            _optionPositions = new ObservableCollection<StrategyPositionItemData>();
            // The handler is attached before any position is added, so every later change to the
            // collection passes through OnOptionPositionsChanged.
            _optionPositions.CollectionChanged += OnOptionPositionsChanged;
            // Statistics are keyed by their Key. _tradeStatistics is a read-only wrapper over this
            // same collection, so entries added later by BuildTradeStatistics show through it.
            _innerTradeStatistics = new FunctionKeyedCollection<OptionTradeStatisticKeys, OptionTradeStatisticViewModel>(i => i.Key);
            _tradeStatistics = new ReadOnlyCollection<OptionTradeStatisticViewModel>(_innerTradeStatistics);
            _profitLossItems = new ObservableCollection<ProfitLossTableBaseItem>();
            SelectedOptionPositions = new ObservableCollection<BaseOptionPositionItemData>();

            // The selectable chart type, mode and expired-option lists are filled before any chart
            // data exists.
            PopulatePLChartViewTypes();
            PopulatePLChartModes();
            PopulatePLChartExpiredOptions();

            BuildTradeStatistics();
            PopulateIVItems();
            CanGraphPositions = true;
            // The subscription is kept in a field. Only messages from the Activ source matter:
            // Disconnected sets IsActivDown, any other state clears it, and other sources are
            // ignored.
            _connectionStateSubscription = MessagingService<ConnectionStateSubject>
                .Instance.Subscribe(subject =>
                                    {
                                        if (subject.Source == ConnectionSource.Activ)
                                        {
                                            IsActivDown = subject.State == ConnectionState.Disconnected;
                                        }
                                    });

            IsReuseable = true;
        

        }

        private void OnOptionPositionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset of positions returns the height to NaN, but only while the
            // user has not set a height.
            if (!HasUserModifiedPositionsHeight)
            {
                ResetPositionsHeight();
            }
        }

        /// <summary>
        /// By default the user-modified flag is kept. Passing true also clears it, so later
        /// position changes resume resetting the height automatically.
        /// </summary>
        private void ResetPositionsHeight(bool resetFlag = false)
        {
            PositionsHeight = Double.NaN;
            if (resetFlag)
            {
                HasUserModifiedPositionsHeight = false;
            }
        }
    }
}
