/*
 * Drives an options probability calculator screen. A symbol search loads a quote, then the
 * probability chart, the price history, the per-expiration probabilities and the per-account
 * position summaries from injected services, each through a callback. Control runs in a fixed
 * chain: OnSearchCommand resets state and calls GetScriptData. UpdateScriptData then calls
 * GetProbabilityChartData and GetAccountList. The chart callback requests history, and the history
 * callback requests the expiration probabilities, so each step needs the one before it to have
 * filled the shared _tempProbabilityData. Setters for targets, date and volatility raise dirty
 * flags, which decide what Apply reloads and what it reports to tracking. Simulated stock and
 * option legs are added to, edited in and removed from the account pairings.
 */
namespace Tellevex.OptionsCalculator.BusinessLogic.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Xml.Linq;

    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.BusinessLogic.Services;
    using Tellevex.OptionsCalculator.BusinessLogic.Subjects;
    using Tellevex.OptionsCalculator.Common.Models;
    using Tellevex.OptionsCalculator.Common.Services;
    using Tellevex.OptionsCalculator.Services.Interface;
    using Tellevex.Ralrivik.Commons;
    using Tellevex.Ralrivik.Commons.Extensions;
    using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
    using Tellevex.Ralrivik.Commons.Reactive;
    using Tellevex.Ralrivik.Commons.Services.Cookie;

    using Tellevex.Ralrivik.Commons.Services.Logging;
    using Tellevex.Ralrivik.Commons.Services.Omniture;

    using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
    using Tellevex.Ralrivik.Commons.Interactivity;

    /// <summary>
    /// Exported by concrete type for composition. The imported service properties below are filled
    /// after construction, so the constructor uses none of them and OnLoad is the first place they
    /// are needed.
    /// </summary>
    [Export(typeof(OptionsCalculatorViewModel))]
    public class OptionsCalculatorViewModel : ViewModelValidationBase, IInteraction
    {
        /// <summary>
        /// The price-target message is used by both target validators. The date message is used by
        /// both evaluation-date checks, and the volatility message matches the -100 to 10,000
        /// inclusive range enforced in ValidateChangeInVolatility.
        /// </summary>
        private const string _errorMsgInvalidTargetPrice = "The price target you’ve entered is outside the chart’s viewable range.";
        private const string _errorMsgInvalidEvalDate = "The Target date you've entered is outside the chart's viewable range.";
        private const string _errorMsginvalidVolatility = "The change to volatility must be between -100% and 10,000%.";
        /// <summary>
        /// Both paths are relative. OnOpenSearchCommand and OnPdfCommand join each one to a base
        /// URL read from the "Option" configuration container, with a single slash between them.
        /// </summary>
        private const string _symbolSearchLink = "webxpress/popup_lookup.phtml";
        private const string _helpPdfLink = "research/options/12.01/pdf/User_Guide_Options_Probability_Calculator.pdf";

        /// <summary>
        /// Account numbers whose portfolio rows are open. GetAnalyticsForExpanded recomputes
        /// analytics only for these, expand and collapse add and remove entries, and UpdateAccounts
        /// seeds the list with the first account. Each search replaces it with an empty list.
        /// </summary>
        private List<string> _expandedAccounts = new List<string>();

        private DateTime _evaluationDate = DateTime.Today;
        private ObservableCollection<DateTime> _expirationsForUnderlying = new ObservableCollection<DateTime>();
        private ObservableCollection<string> _expirationsForUnderlyingString = new ObservableCollection<string>();
        /// <summary>
        /// The default chart window runs from 60 days before today to 190 days after.
        /// UpdateHistorySeries replaces both ends with the dates carried by the chart and history
        /// data.
        /// </summary>
        private DateTime _fromDate = DateTime.Today.AddDays(-60);
        private string _fullName = string.Empty;
        private ObservableCollection<OptionChainElement> _listOfStrikePrices = new ObservableCollection<OptionChainElement>();
        private List<OptionLayerElement> _optionsChain = new List<OptionLayerElement>();
        private bool _sortOptionChainDataAsc = true;
        private string _symbol = string.Empty;
        private DateTime _toDate = DateTime.Today.AddDays(190);

        /// <summary>
        /// Guards UpdateAccounts, so that one callback's sorted insert and its check of whether
        /// every pending account has replied run as a single step.
        /// </summary>
        private object _lockThis = new object();
        private ObservableCollection<Account> _accountCollection;
        /// <summary>
        /// Accounts parsed from the account list reply. Each one is asked for its options summary,
        /// and UpdateAccounts reads their Processed flags to learn when the last reply has arrived.
        /// </summary>
        private ObservableCollection<Account> _accountCollectionTemp;
        /// <summary>
        /// Account number chosen by OnAddFromOptionChain. OnAddOrderFromOptionChain reads it to
        /// know where the picked contract goes, then clears it.
        /// </summary>
        private string _accountToAddOrderfromChain;
        private double _ask;
        private string _askDisplay;
        private int _askSize;
        private string _askSizeDisplay;
        /// <summary>
        /// Unadjusted volatility from the chart data. PerChangeInVolatility scales this value to
        /// produce Volatility.
        /// </summary>
        private double _baseVolatility;
        private double _bid;
        private string _bidDisplay;
        private int _bidSize;
        private string _bidSizeDisplay;
        private DateTime _currentDate;
        /// <summary>
        /// Set by the EvaluationDate setter. It is one of three dirty flags, along with
        /// _pricesUpdated and _volatilityUpdated, that OnApplyCommand turns into its tracking
        /// description. Apply, Reset and Search clear all three.
        /// </summary>
        private bool _evaluationDateUpdated;
        private double _firstTarget;
        /// <summary>
        /// Set whenever the volatility percent changes. It tells OnApplyCommand to reload the whole
        /// chart chain rather than only the expiration probabilities.
        /// </summary>
        private bool _flagUpdateChart;
        private string _generalError;
        /// <summary>
        /// _open, _high and _low, like _lastQuoteTimeStamp, are kept from the quote only to build
        /// the newest bar prepended to the history series in UpdateHistorySeries.
        /// </summary>
        private double _high;
        private bool _isOptionable;
        private double _last;
        private DateTime _lastQuoteTimeStamp;
        private double _low;
        /// <summary>
        /// Uppercased symbol of the last search that ran. Reset and Apply copy it back into Symbol,
        /// so text typed into the search field without a new search is discarded.
        /// </summary>
        private string _currentSymbol;
        private double _maxPrice;
        private double _minPrice;
        private double _netChange;
        private double _open;
        /// <summary>
        /// Stays null until the optionable-symbol reply is parsed. While it is null,
        /// UpdateScriptData treats every symbol as optionable.
        /// </summary>
        private List<string> _optionableSymbolList;
        private OptionChainSortField _optionWindowSortField;
        private double _perChangeInVolatility;
        private double _percentageChange;
        private PointCollection _pointSeriesForMaxProbability;
        private PointCollection _pointSeriesForMidProbability;
        private PointCollection _pointSeriesForMinProbability;
        private List<OhlcPoint> _pointSeriesHistory;
        private List<Probability> _probabilitiesForExpirations;
        private double _probabilityAboveTarget;
        private double _probabilityBelowTarget;
        private double _probabilityBetwTargets;
        private ProbabilityChartData _probabilityDataPoints;
        private bool _pricesUpdated;
        private bool _probabilitiesUpdated;
        private string _quoteDate;
        private string _symbolError;
        private double _secondTarget;
        /// <summary>
        /// Security type from the quote. "Index" switches requests to symbol type "I" and strips a
        /// leading dot. Only "Index" or "Equity" go on to load the chart and accounts.
        /// </summary>
        private string _securityType;
        private HistoryTooltip _selectedPoint;
        private bool _showGreeks;
        private bool _showMask;
        private bool _showAlert;
        private bool _showSearchBox;
        private bool _showScriptGrid;
        private bool _showT2;
        private bool _showTooltip;
        private bool _showSecondTarget;
        /// <summary>
        /// Becomes true once any account summary comes back without its Delete flag set.
        /// UpdateAccounts uses it to choose between adding a placeholder account and expanding the
        /// first real one.
        /// </summary>
        private bool _hasUnderlyingTraded;
        /// <summary>
        /// Throttles hover tracking. While this 500 ms timer runs, further hovers over help icons
        /// are not reported.
        /// </summary>
        private DispatcherTimer _timerMouseOverHelpIcons;
        private double _targetPrice1;
        private double _targetPrice2;
        private double _totalXPoints;
        private double _totalYPoints;
        private string _underlying;
        private double _updateWaterMark;
        private double _volatility;
        private int _volume;
        private bool _volatilityUpdated;
        private int _noOfTargetPrices;

        public DelegateCommand PdfCommand { get; set; }
        public DelegateCommand ShowTableCommand { get; set; }
        public DelegateCommand ShowGreekCommand { get; set; }
        public DelegateCommand ShowChartCommand { get; set; }
        public DelegateCommand<Account> ExpandPortfolioCommand { get; set; }
        public DelegateCommand<Account> CollapsedPortfolioCommand { get; set; }
        public DelegateCommand<string> MouseHoverCommand { get; set; }
        public DelegateCommand<string> SearchCommand { get; set; }
        public DelegateCommand ResetCommand { get; set; }
        public DelegateCommand ApplyCommand { get; set; }
        public DelegateCommand<string> AddStockCommand { get; set; }
        public DelegateCommand<string> AddOptionCommand { get; set; }
        public DelegateCommand<HistoryTooltip> SetTooltipCommand { get; set; }
        public DelegateCommand<string> AddFromOptionChain { get; set; }
        public DelegateCommand<string> AddOrderFromOptionChain { get; set; }
        public DelegateCommand<Order> RecalculateOrderCommand { get; set; }
        public DelegateCommand<Order> CostModifiedCommand { get; set; }
        public DelegateCommand<Order> BuySellCommand { get; set; }
        public DelegateCommand ResetVolatilityCommand { get; set; }
        public DelegateCommand OpenSearchCommand { get; set; }
        public DelegateCommand<Order> DeleteOrderCommand { get; set; }
        public DelegateCommand CancelVolatilityAdjustmentCommand { get; set; }

        public string Underlying
        {
            get
            {
                return _underlying;
            }

            set
            {
                if (_underlying != value)
                {
                    _underlying = value;
                    this.RaisePropertyChanged("Underlying");
                }
            }
        }

        public DateTime CurrentDate
        {
            get
            {
                return _currentDate;
            }

            set
            {
                if (_currentDate != value)
                {
                    _currentDate = value;

                    this.RaisePropertyChanged("CurrentDate");
                }
            }
        }

        public string QuoteDate
        {
            get
            {
                return _quoteDate;
            }

            set
            {
                if (_quoteDate != value)
                {
                    _quoteDate = value;
                    this.RaisePropertyChanged("QuoteDate");
                }
            }
        }

        public string FullName
        {
            get
            {
                return _fullName;
            }

            set
            {
                if (_fullName != value)
                {
                    _fullName = value;
                    this.RaisePropertyChanged("FullName");
                }
            }
        }

        /// <summary>
        /// Last is compared with a tolerance of double.Epsilon, the smallest positive double, so
        /// any real difference counts as a change and an identical value raises nothing. The same
        /// check appears in every double setter here.
        /// </summary>
        public double Last
        {
            get
            {
                return _last;
            }

            set
            {
                if (Math.Abs(_last - value) > double.Epsilon)
                {
                    _last = value;
                    this.RaisePropertyChanged("Last");

                    // A new price while the search box is visible reveals the quote grid. OnLoad
                    // covers the opposite order, where the price was already set before the search
                    // box's visibility was known.
                    if (ShowSearchBox)
                    {
                        ShowScriptGrid = true;
                    }
                }
            }
        }

        public double NetChange
        {
            get
            {
                return _netChange;
            }

            set
            {
                if (Math.Abs(_netChange - value) > double.Epsilon)
                {
                    _netChange = value;
                    this.RaisePropertyChanged("NetChange");
                }
            }
        }

        public double PercentageChange
        {
            get
            {
                return _percentageChange;
            }

            set
            {
                if (Math.Abs(_percentageChange - value) > double.Epsilon)
                {
                    _percentageChange = value;
                    this.RaisePropertyChanged("PercentageChange");
                }
            }
        }

        /// <summary>
        /// Text shown for the bid. Unlike Bid it always notifies, and UpdateScriptData puts "--"
        /// here for indexes.
        /// </summary>
        public string BidDisplay
        {
            get
            {
                return _bidDisplay;
            }

            set
            {
                _bidDisplay = value;
                this.RaisePropertyChanged("BidDisplay");
            }
        }

        public double Bid
        {
            get
            {
                return _bid;
            }

            set
            {
                if (Math.Abs(_bid - value) > double.Epsilon)
                {
                    _bid = value;
                    this.RaisePropertyChanged("Bid");
                }
            }
        }

        public string BidSizeDisplay
        {
            get
            {
                return _bidSizeDisplay;
            }

            set
            {
                if (_bidSizeDisplay != value)
                {
                    _bidSizeDisplay = value;
                    this.RaisePropertyChanged("BidSizeDisplay");
                }
            }
        }

        public int BidSize
        {
            get
            {
                return _bidSize;
            }

            set
            {
                if (_bidSize != value)
                {
                    _bidSize = value;
                    this.RaisePropertyChanged("BidSize");
                }
            }
        }

        public string AskDisplay
        {
            get
            {
                return _askDisplay;
            }

            set
            {
                _askDisplay = value;
                this.RaisePropertyChanged("AskDisplay");
            }
        }

        public double Ask
        {
            get
            {
                return _ask;
            }

            set
            {
                if (Math.Abs(_ask - value) > double.Epsilon)
                {
                    _ask = value;
                    this.RaisePropertyChanged("Ask");
                }
            }
        }

        public string AskSizeDisplay
        {
            get
            {
                return _askSizeDisplay;
            }

            set
            {
                if (_askSizeDisplay != value)
                {
                    _askSizeDisplay = value;
                    this.RaisePropertyChanged("AskSizeDisplay");
                }
            }
        }

        public int AskSize
        {
            get
            {
                return _askSize;
            }

            set
            {
                if (_askSize != value)
                {
                    _askSize = value;
                    this.RaisePropertyChanged("AskSize");
                }
            }
        }

        public int Volume
        {
            get
            {
                return _volume;
            }

            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    this.RaisePropertyChanged("Volume");
                }
            }
        }

        public bool IsOptionable
        {
            get
            {
                return _isOptionable;
            }

            set
            {
                if (_isOptionable != value)
                {
                    _isOptionable = value;
                    RaisePropertyChanged("IsOptionable");
                }
            }
        }

        /// <summary>
        /// AllowDefault lets composition leave this null when no configuration export exists. That
        /// is why every use in this class checks it for null first.
        /// </summary>
        [Import(AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        [Import]
        public IActiveQuoteServices ActiveQuoteServices { get; set; }

        [Import]
        public IOltxServices OltxServices { get; set; }

        [Import]
        public IMloServices MloServices { get; set; }

        [Import]
        public IDalbeBexServices DalbeBexServices { get; set; }

        [Import]
        public IApplicationLogger IsolatedStorageLogger { get; set; }

        [Import]
        public IXmlDataExtractor XmlDataExtractor { get; set; }

        [Import]
        public IJavaScriptService JavaScriptService { get; set; }

        [Import]
        public ICookieService CookieService { get; set; }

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
                    _symbol = value;
                    this.RaisePropertyChanged("Symbol");
                }
            }
        }

        public double PerChangeInVolatility
        {
            get
            {
                return _perChangeInVolatility;
            }

            // Only the stored percent is rounded to a whole number; Volatility is computed from
            // the unrounded input. For example, with BaseVolatility 30, setting 12.6 stores 13 but
            // gives Volatility 30 + 30 × 0.126 = 33.78.
            set
            {
                if (Math.Abs(_perChangeInVolatility - value) > double.Epsilon)
                {
                    _perChangeInVolatility = Math.Round(value, 0);
                    Volatility = BaseVolatility + (BaseVolatility * (value / 100));
                    // Changing volatility reshapes the probability cone, so the next Apply must
                    // fetch chart data again, not only probabilities.
                    _flagUpdateChart = true;

                    RaisePropertyChanged("PerChangeInVolatility");

                    // Validation runs after notification, so the bound field shows the -100 to
                    // 10,000 error against the value it just received.
                    ValidateChangeInVolatility();
                }
            }
        }

        public double BaseVolatility
        {
            get
            {
                return _baseVolatility;
            }

            set
            {
                if (Math.Abs(_baseVolatility - value) > double.Epsilon)
                {
                    _baseVolatility = value;
                    this.RaisePropertyChanged("BaseVolatility");
                }
            }
        }

        public double Volatility
        {
            get
            {
                return _volatility;
            }

            set
            {
                if (Math.Abs(_volatility - value) > double.Epsilon)
                {
                    // Stored to two decimals. Marking it updated adds "Volatility" to the next
                    // Apply's tracking description.
                    _volatility = Math.Round(value, 2);
                    _volatilityUpdated = true;
                    RaisePropertyChanged("Volatility");
                }
            }
        }

        public double FirstTarget
        {
            get
            {
                return _firstTarget;
            }

            set
            {
                if (Math.Abs(_firstTarget - value) > double.Epsilon)
                {
                    // Rounded to cents and checked against the MinPrice and MaxPrice currently
                    // held, so a target typed before chart data arrives is judged against whatever
                    // range is already loaded.
                    _firstTarget = Math.Round(value, 2);
                    _pricesUpdated = true;
                    this.RaisePropertyChanged("FirstTarget");
                    ValidateFirstTarget();
                }
            }
        }

        public double SecondTarget
        {
            get
            {
                return _secondTarget;
            }

            set
            {
                if (Math.Abs(_secondTarget - value) > double.Epsilon)
                {
                    _secondTarget = Math.Round(value, 2);
                    _pricesUpdated = true;
                    this.RaisePropertyChanged("SecondTarget");
                    ValidateSecondTarget();

                    // The second target is shown only while it is positive; zero or a negative
                    // value hides it.
                    if (_secondTarget > double.Epsilon)
                    {
                        ShowSecondTarget = true;
                    }
                    else
                    {
                        ShowSecondTarget = false;
                    }
                }
            }
        }

        /// <summary>
        /// TargetPrice1 and TargetPrice2 are the applied targets that reach the accounts.
        /// FirstTarget and SecondTarget are the edited inputs, and Apply copies them across with
        /// the larger value going into TargetPrice1.
        /// </summary>
        public double TargetPrice1
        {
            get
            {
                return _targetPrice1;
            }

            set
            {
                if (Math.Abs(_targetPrice1 - value) > double.Epsilon)
                {
                    _targetPrice1 = Math.Round(value, 2);

                    this.RaisePropertyChanged("TargetPrice1");
                }
            }
        }

        public double TargetPrice2
        {
            get
            {
                return _targetPrice2;
            }

            set
            {
                if (Math.Abs(_targetPrice2 - value) > double.Epsilon)
                {
                    _targetPrice2 = Math.Round(value, 2);

                    this.RaisePropertyChanged("TargetPrice2");
                    // Hides the second applied target whenever it is zero or negative.
                    ShowT2 = _targetPrice2 > 0;
                }
            }
        }

        public DateTime EvaluationDate
        {
            get
            {
                return _evaluationDate;
            }

            set
            {
                if (_evaluationDate != value)
                {
                    _evaluationDate = value;
                    _evaluationDateUpdated = true;
                    this.RaisePropertyChanged("EvaluationDate");
                    // Every change revalidates the date against today and the chart's ToDate.
                    ValidateDate();
                }
            }
        }

        /// <summary>
        /// Set to 1 or 2 by GetProbabilitiesForExpirations, and used there to pick which parser
        /// callback handles the reply.
        /// </summary>
        private int NoOfTargetPrices { get; set; }

        /// <summary>
        /// ChartWidth and ChartHeight are passed to Scale in UpdateHistorySeries as the chart's
        /// pixel size. This class only reads them.
        /// </summary>
        public double ChartWidth { get; set; }

        public double ChartHeight { get; set; }

        /// <summary>
        /// Number of whole days between the chart's FromDate and ToDate, computed in
        /// UpdateHistorySeries.
        /// </summary>
        public double TotalXPoints
        {
            get
            {
                return _totalXPoints;
            }

            set
            {
                if (Math.Abs(_totalXPoints - value) > double.Epsilon)
                {
                    _totalXPoints = value;
                    this.RaisePropertyChanged("TotalXPoints");
                }
            }
        }

        /// <summary>
        /// Price span of the chart, MaxPrice minus MinPrice.
        /// </summary>
        public double TotalYPoints
        {
            get
            {
                return _totalYPoints;
            }

            set
            {
                if (Math.Abs(_totalYPoints - value) > double.Epsilon)
                {
                    _totalYPoints = value;
                    this.RaisePropertyChanged("TotalYPoints");
                }
            }
        }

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
                    this.RaisePropertyChanged("ToDate");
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
                    this.RaisePropertyChanged("FromDate");
                }
            }
        }

        public double MinPrice
        {
            get
            {
                return _minPrice;
            }

            set
            {
                if (Math.Abs(_minPrice - value) > double.Epsilon)
                {
                    _minPrice = value;
                    this.RaisePropertyChanged("MinPrice");
                }
            }
        }

        public double MaxPrice
        {
            get
            {
                return _maxPrice;
            }

            set
            {
                if (Math.Abs(_maxPrice - value) > double.Epsilon)
                {
                    _maxPrice = value;
                    this.RaisePropertyChanged("MaxPrice");
                }
            }
        }

        public PointCollection PointSeriesForMaxProbability
        {
            get
            {
                return _pointSeriesForMaxProbability;
            }

            set
            {
                if (_pointSeriesForMaxProbability != value)
                {
                    _pointSeriesForMaxProbability = value;
                    this.RaisePropertyChanged("PointSeriesForMaxProbability");
                }
            }
        }

        public PointCollection PointSeriesForMidProbability
        {
            get
            {
                return _pointSeriesForMidProbability;
            }

            set
            {
                if (_pointSeriesForMidProbability != value)
                {
                    _pointSeriesForMidProbability = value;
                    this.RaisePropertyChanged("PointSeriesForMidProbability");
                }
            }
        }

        public PointCollection PointSeriesForMinProbability
        {
            get
            {
                return _pointSeriesForMinProbability;
            }

            set
            {
                if (_pointSeriesForMinProbability != value)
                {
                    _pointSeriesForMinProbability = value;
                    this.RaisePropertyChanged("PointSeriesForMinProbability");
                }
            }
        }

        public List<OhlcPoint> PointSeriesHistory
        {
            get
            {
                return _pointSeriesHistory;
            }

            set
            {
                if (_pointSeriesHistory != value)
                {
                    _pointSeriesHistory = value;
                    this.RaisePropertyChanged("PointSeriesHistory");
                }
            }
        }

        public ProbabilityChartData ProbabilityDataPoints
        {
            get
            {
                return _probabilityDataPoints;
            }

            set
            {
                if (_probabilityDataPoints != value)
                {
                    _probabilityDataPoints = value;
                    this.RaisePropertyChanged("ProbabilityDataPoints");
                }
            }
        }

        public HistoryTooltip SelectedPoint
        {
            get
            {
                return _selectedPoint;
            }

            set
            {
                if (_selectedPoint != value)
                {
                    _selectedPoint = value;
                    this.RaisePropertyChanged("SelectedPoint");
                }
            }
        }

        public double UpdateWaterMark
        {
            get
            {
                return _updateWaterMark;
            }

            set
            {
                // Repeating the same value stores it plus 101, so every assignment produces a
                // changed number for bindings. For example, setting 0.35 twice stores 0.35 and
                // then 101.35, and a third 0.35 stores 0.35 again because it differs from 101.35.
                if (_updateWaterMark == value)
                {
                    _updateWaterMark = value + 101;
                }
                else
                {
                    _updateWaterMark = value;
                }

                RaisePropertyChanged("UpdateWaterMark");
            }
        }

        public double ProbabilityAboveTarget
        {
            get
            {
                return _probabilityAboveTarget;
            }

            set
            {
                _probabilityAboveTarget = value;
                // Every new above-target probability also goes through UpdateWaterMark, so the
                // bound watermark changes even when the probability repeats.
                UpdateWaterMark = value;

                this.RaisePropertyChanged("ProbabilityAboveTarget");
            }
        }

        public double ProbabilityBelowTarget
        {
            get
            {
                return _probabilityBelowTarget;
            }

            set
            {
                _probabilityBelowTarget = value;

                this.RaisePropertyChanged("ProbabilityBelowTarget");
            }
        }

        public double ProbabilityBetwTargets
        {
            get
            {
                return _probabilityBetwTargets;
            }

            set
            {
                _probabilityBetwTargets = value;

                this.RaisePropertyChanged("ProbabilityBetwTargets");
            }
        }

        /// <summary>
        /// After a probability reply, element 0 is the entry for the evaluation date, followed by
        /// the other expirations in the order they were returned.
        /// </summary>
        public List<Probability> ProbabilitiesForExpirations
        {
            get
            {
                return _probabilitiesForExpirations;
            }

            set
            {
                if (_probabilitiesForExpirations != value)
                {
                    _probabilitiesForExpirations = value;
                    this.RaisePropertyChanged("ProbabilitiesForExpirations");
                }
            }
        }

        public ObservableCollection<DateTime> ExpirationsForUnderlying
        {
            get
            {
                return _expirationsForUnderlying;
            }

            set
            {
                if (_expirationsForUnderlying != value)
                {
                    _expirationsForUnderlying = value;
                    this.RaisePropertyChanged("ExpirationsForUnderlying");
                }
            }
        }

        public ObservableCollection<string> ExpirationsForUnderlyingString
        {
            get
            {
                return _expirationsForUnderlyingString;
            }

            set
            {
                if (_expirationsForUnderlyingString != value)
                {
                    _expirationsForUnderlyingString = value;
                    this.RaisePropertyChanged("ExpirationsForUnderlyingString");
                }
            }
        }

        public ObservableCollection<OptionChainElement> ExpirationsStrikePricesList
        {
            get
            {
                return _listOfStrikePrices;
            }

            set
            {
                if (_listOfStrikePrices != value)
                {
                    _listOfStrikePrices = value;
                    this.RaisePropertyChanged("ListOfStrikePrices");
                }
            }
        }

        public List<OptionLayerElement> OptionChain
        {
            get
            {
                return _optionsChain;
            }

            set
            {
                if (_optionsChain != value)
                {
                    _optionsChain = value;
                    this.RaisePropertyChanged("OptionChain");
                }
            }
        }

        /// <summary>
        /// The setter always notifies. UpdateAccounts changes the collection in place and raises
        /// this name itself.
        /// </summary>
        public ObservableCollection<Account> AccountCollection
        {
            get
            {
                return _accountCollection;
            }

            set
            {
                _accountCollection = value;
                this.RaisePropertyChanged("AccountCollection");
            }
        }

        public bool ShowGreeks
        {
            get
            {
                return _showGreeks;
            }

            set
            {
                if (_showGreeks != value)
                {
                    _showGreeks = value;
                    RaisePropertyChanged("ShowGreeks");
                }
            }
        }

        public bool ShowT2
        {
            get
            {
                return _showT2;
            }

            set
            {
                if (_showT2 != value)
                {
                    _showT2 = value;
                    RaisePropertyChanged("ShowT2");
                }
            }
        }

        public bool ShowSecondTarget
        {
            get
            {
                return _showSecondTarget;
            }

            set
            {
                if (_showSecondTarget != value)
                {
                    _showSecondTarget = value;
                    RaisePropertyChanged("ShowSecondTarget");
                }
            }
        }

        public bool ProbabilitiesUpdated
        {
            get
            {
                return _probabilitiesUpdated;
            }

            set
            {
                if (_probabilitiesUpdated != value)
                {
                    _probabilitiesUpdated = value;
                    this.RaisePropertyChanged("ProbabilitiesUpdated");
                }
            }
        }

        public bool ShowSearchBox
        {
            get
            {
                return _showSearchBox;
            }

            set
            {
                if (_showSearchBox != value)
                {
                    _showSearchBox = value;
                    RaisePropertyChanged("ShowSearchBox");
                }

                // ShowAlert is recomputed on every assignment, even an unchanged one, so it always
                // equals mask AND search box. The ShowMask setter repeats the same rule so the two
                // stay in step whichever one changes.
                if (_showMask && _showSearchBox)
                {
                    ShowAlert = true;
                }
                else
                {
                    ShowAlert = false;
                }
            }
        }

        public bool ShowScriptGrid
        {
            get
            {
                return _showScriptGrid;
            }

            set
            {
                if (_showScriptGrid != value)
                {
                    _showScriptGrid = value;
                    this.RaisePropertyChanged("ShowScriptGrid");
                }
            }
        }

        public bool ShowMask
        {
            get
            {
                return _showMask;
            }

            set
            {
                if (_showMask != value)
                {
                    _showMask = value;
                    this.RaisePropertyChanged("ShowMask");
                }

                if (_showMask && _showSearchBox)
                {
                    ShowAlert = true;
                }
                else
                {
                    ShowAlert = false;
                }
            }
        }

        public bool ShowAlert
        {
            get
            {
                return _showAlert;
            }

            set
            {
                if (_showAlert != value)
                {
                    _showAlert = value;
                    RaisePropertyChanged("ShowAlert");
                }
            }
        }

        public string GeneralError
        {
            get
            {
                return _generalError;
            }

            set
            {
                if (_generalError != value)
                {
                    _generalError = value;
                    this.RaisePropertyChanged("GeneralError");
                }
            }
        }

        public string SymbolError
        {
            get
            {
                return _symbolError;
            }

            set
            {
                if (_symbolError != value)
                {
                    _symbolError = value;
                    this.RaisePropertyChanged("SymbolError");
                }
            }
        }

        /// <summary>
        /// Wires every command; all the can-execute checks return true. It also sets up the hover
        /// throttle and starts with the mask on, which OnSearchCommand clears once a search has
        /// reset the screen.
        /// </summary>
        public OptionsCalculatorViewModel()
        {
            PdfCommand = new DelegateCommand(() => OnPdfCommand());
            ShowTableCommand = new DelegateCommand(() => LogOmniture("Table", "ROP Chart Interaction"));
            ShowChartCommand = new DelegateCommand(() => LogOmniture("Chart", "ROP Chart Interaction"));
            ShowGreekCommand = new DelegateCommand(() => LogOmniture("Greeks", "ROP Portfolio Summary Interaction"));
            ExpandPortfolioCommand = new DelegateCommand<Account>(
                OnExpandPortfolioCommand, (account) => true);
            CollapsedPortfolioCommand = new DelegateCommand<Account>(
                OnCollapsedPortfolioCommand, (account) => true);
            MouseHoverCommand = new DelegateCommand<string>(
                OnMouseHoverCommand, (item) => true);
            SearchCommand = new DelegateCommand<string>(
                OnSearchCommand, (symbol) => true);
            ResetCommand = new DelegateCommand(() => OnResetCommand());
            ApplyCommand = new DelegateCommand(() => OnApplyCommand());
            AddStockCommand = new DelegateCommand<string>(
                OnAddStockCommand, (account) => true);
            AddOptionCommand = new DelegateCommand<string>(
                OnAddOptionCommand, (account) => true);
            SetTooltipCommand = new DelegateCommand<HistoryTooltip>(
                OnSetTooltipCommand, (item) => true);
            AddFromOptionChain = new DelegateCommand<string>(
                OnAddFromOptionChain, (account) => true);
            AddOrderFromOptionChain = new DelegateCommand<string>(
                OnAddOrderFromOptionChain, (details) => true);
            RecalculateOrderCommand = new DelegateCommand<Order>(
              OnRecalculateOrderCommand, (item) => true);
            CostModifiedCommand = new DelegateCommand<Order>(
              OnCostModifiedCommand, (item) => true);
            BuySellCommand = new DelegateCommand<Order>(
                OnBuySellCommand, (item) => true);
            ResetVolatilityCommand = new DelegateCommand(() => OnResetVolatilityCommand());
            OpenSearchCommand = new DelegateCommand(() => OnOpenSearchCommand());
            DeleteOrderCommand = new DelegateCommand<Order>(
                OnDeleteOrderCommand, (item) => true);
            CancelVolatilityAdjustmentCommand = new DelegateCommand(() => OnCancelVolatilityAdjustmentCommand());
            // Writes the backing field directly, so no change notification goes out before any
            // binding exists.
            _currentDate = DateTime.Now;
            _timerMouseOverHelpIcons = new DispatcherTimer();
            _timerMouseOverHelpIcons.Interval = new TimeSpan(0, 0, 0, 0, 500);
            // ShowSearchBox is still false here, so this leaves ShowAlert false.
            ShowMask = true;
            ShowMessageBox = new InteractionTrigger();
        }

        /// <summary>
        /// Must run after imports are satisfied. JavaScriptService is used without a null check,
        /// while ConfigurationService is checked.
        /// </summary>
        public void OnLoad()
        {
            ShowSearchBox = JavaScriptService.SearchBoxVisibility();

            if (ShowSearchBox && Last > 0)
            {
                ShowScriptGrid = true;
            }

            if (ConfigurationService != null)
            {
                // A symbol from the "CommandLine" container wins. The "Option" container is only
                // read when that one yields an empty value, and a found symbol starts a search at
                // once.
                Symbol = ConfigurationService.GetContainer("CommandLine").GetValue<string>("symbol", string.Empty);
                if (string.IsNullOrEmpty(Symbol))
                {
                    Symbol = ConfigurationService.GetContainer("Option").GetValue<string>("symbol", string.Empty);
                }

                if (!string.IsNullOrEmpty(Symbol))
                {
                    OnSearchCommand(Symbol.ToUpper());
                }
            }
        }

        public void OnSearchCommand(string symbol)
        {
            // IsNullOrWhiteSpace alone already covers empty input; either way, blank or space-only
            // text shows the invalid-symbol message and stops here.
            if (string.IsNullOrEmpty(symbol) || string.IsNullOrWhiteSpace(symbol))
            {
                SymbolError = "The symbol you entered is invalid.\n Please try again, or use Symbol Lookup to find the underlying security.";
                MessageBox.Show(SymbolError, "Error", MessageBoxButton.OK);
                return;
            }

            symbol = symbol.ToUpper();
            _currentSymbol = symbol;

            // The optionable list is requested only while none has been parsed, so later searches
            // reuse the first reply.
            if (_optionableSymbolList == null)
            {
                MloServices.GetOptionable(UpdateOptionableList);
            }

            LogOmniture("Go", "ROP General", OmnitureEventType.StandardClick);

            FirstTarget = Math.Round(0d, 4);
            SecondTarget = Math.Round(0d, 4);
            TargetPrice1 = Math.Round(0d, 4);
            TargetPrice2 = Math.Round(0d, 4);
            MinPrice = 0;
            MaxPrice = 0;
            PointSeriesHistory = new List<OhlcPoint>();
            ProbabilityDataPoints = new ProbabilityChartData();
            PointSeriesForMaxProbability = null;
            PointSeriesForMidProbability = null;
            PointSeriesForMinProbability = null;
            AccountCollection = new ObservableCollection<Account>();
            ProbabilitiesForExpirations = new List<Probability>();
            // Volatility and BaseVolatility are zeroed before the percent. When the percent setter
            // fires, it then recomputes Volatility as 0 + 0 × change, which stays 0.
            Volatility = 0;
            BaseVolatility = 0;
            PerChangeInVolatility = 0;
            EvaluationDate = DateTime.Today;
            _expandedAccounts = new List<string>();
            _hasUnderlyingTraded = false;
            // The resets above run the target, date and volatility validators; this clears
            // whatever messages they left.
            resetErrors();
            // Starts the load chain. The quote callback goes on to request the chart, history,
            // probabilities and accounts.
            GetScriptData();

            // The resets above raised the dirty flags, so they are cleared here. The next Apply
            // then reports only what the user changes.
            _flagUpdateChart = false;
            ShowMask = false;
            _pricesUpdated = false;
            _evaluationDateUpdated = false;
            _volatilityUpdated = false;
        }

        /// <summary>
        /// Puts targets back at the last price, zeroes the volatility change and resets the date to
        /// today. It then reloads the chart, the expiration probabilities and the analytics of
        /// expanded accounts.
        /// </summary>
        public void OnResetCommand()
        {
            Symbol = _currentSymbol;

            FirstTarget = Last;
            SecondTarget = Math.Round(0d, 4);
            TargetPrice1 = Last;
            TargetPrice2 = Math.Round(0d, 4);
            MinPrice = 0;
            MaxPrice = 0;
            PerChangeInVolatility = 0;
            EvaluationDate = DateTime.Today;
            resetErrors();

            GetProbabilityChartData();
            GetProbabilitiesForExpirations();
            GetAnalyticsForExpanded();

            ShowMask = false;
            _flagUpdateChart = false;
            _pricesUpdated = false;
            _evaluationDateUpdated = false;
            _volatilityUpdated = false;
        }

        public void OnApplyCommand()
        {
            var eventDescription = "Apply";

            // The description grows with each dirty flag. For example, changed targets and
            // volatility give "Apply|Price Target|Volatility", and no changes leave just "Apply".
            if (_pricesUpdated)
            {
                eventDescription = string.Format("{0}|{1}", eventDescription, "Price Target");
            }

            if (_evaluationDateUpdated)
            {
                eventDescription = string.Format("{0}|{1}", eventDescription, "Target Date");
            }

            if (_volatilityUpdated)
            {
                eventDescription = string.Format("{0}|{1}", eventDescription, "Volatility");
            }

            LogOmniture(eventDescription, "ROP Chart Interaction");

            Symbol = _currentSymbol;

            // The larger input becomes TargetPrice1. For example, FirstTarget 40 and SecondTarget
            // 50 give TargetPrice1 50 and TargetPrice2 40, and a single target of 40 gives 40 and
            // 0.
            if (FirstTarget > SecondTarget)
            {
                TargetPrice1 = FirstTarget;
                TargetPrice2 = SecondTarget;
            }
            else
            {
                TargetPrice2 = FirstTarget;
                TargetPrice1 = SecondTarget;
            }

            // A volatility change reloads the whole chart. That chain ends in
            // GetProbabilitiesForExpirations, so both branches refresh the probability table.
            if (_flagUpdateChart)
            {
                GetProbabilityChartData();
                _flagUpdateChart = false;
            }
            else
            {
                GetProbabilitiesForExpirations();
            }

            // Pushes the new targets, date and volatility to the accounts, recomputing only the
            // expanded ones.
            GetAnalyticsForExpanded();

            ShowMask = false;
            _pricesUpdated = false;
            _evaluationDateUpdated = false;
            _volatilityUpdated = false;
        }

        /// <summary>
        /// Inserts a one-share buy of the underlying at the top of the legs of every row-header
        /// pairing in the matching account, then recomputes that account. Unmatched account numbers
        /// change nothing.
        /// </summary>
        public void OnAddStockCommand(string accountNumber)
        {
            LogOmniture("Add Stock", "ROP Simulated Positions", OmnitureEventType.StandardClick);
            foreach (var account in AccountCollection)
            {
                if (account.AccountNumber == accountNumber)
                {
                    foreach (var order in account.Pairings)
                    {
                        if (order.RowType == StrategyRowType.RowHeader)
                        {
                            // UniqueKey is the account number, "Simulated" and the current leg
                            // count. For example, account "123" with 2 legs gets
                            // "123_Simulated_2", built before the insert raises the count.
                            var newOrder = new Order
                            {
                                RowType = StrategyRowType.Stock,
                                IsPaired = false,
                                EvaluationDate = EvaluationDate,
                                Quantity = "1",
                                Symbol = Symbol,
                                StrategyFullName = "Shares",
                                StrategyName = "Stock",
                                Menu = TradeTicket.getMenu("Stock"),
                                UniqueKey = string.Format("{0}_{1}_{2}", account.AccountNumber, "Simulated", order.StrategyLegs.Count),
                                AccountNumber = account.AccountNumber,
                                UlBid = Bid,
                                UlAsk = Ask,
                                UlLast = Last,
                                Bid = Bid,
                                Ask = Ask,
                                UlSymbol = Symbol,
                                BuyOrSell = "Buy"
                            };

                            order.StrategyLegs.Insert(0, newOrder);

                            account.GetAnalytics();
                            account.GetAnalyticsForAccount();
                            account.ReCalculateCost();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a call leg with strike 0 and no real contract yet. No analytics run here; the
        /// leg gets its contract symbol and numbers in OnRecalculateOrderCommand once the user
        /// fills in expiration, strike and type.
        /// </summary>
        public void OnAddOptionCommand(string accountNumber)
        {
            LogOmniture("Add Option", "ROP Simulated Positions", OmnitureEventType.StandardClick);

            foreach (var account in AccountCollection)
            {
                if (account.AccountNumber == accountNumber)
                {
                    foreach (var order in account.Pairings)
                    {
                        if (order.RowType == StrategyRowType.RowHeader)
                        {
                            var newOrder = new Order
                            {
                                RowType = StrategyRowType.Option,
                                IsPaired = false,
                                EvaluationDate = EvaluationDate,
                                Quantity = "1",
                                Expiration = DateTime.Now,
                                Strike = 0,
                                OptionType = "C",
                                StrategyFullName = "option",
                                StrategyName = "Op",
                                Symbol = "symb",
                                ExpirationsForUnderlying = ExpirationsForUnderlying,
                                ExpirationsStrikePricesList = ExpirationsStrikePricesList,
                                Menu = TradeTicket.getMenu("Stock"),
                                UniqueKey = string.Format("{0}_{1}_{2}", account.AccountNumber, "Simulated", order.StrategyLegs.Count),
                                AccountNumber = account.AccountNumber,
                                UlBid = Bid,
                                UlAsk = Ask,
                                UlLast = Last,
                                UlSymbol = Symbol,
                                BuyOrSell = "Buy"
                            };

                            order.StrategyLegs.Insert(0, newOrder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First of two steps: remembers which account the next contract picked from the chain
        /// should join.
        /// </summary>
        private void OnAddFromOptionChain(string accountNumber)
        {
            LogOmniture("Add From Chain", "ROP Simulated Positions", OmnitureEventType.StandardClick);
            _accountToAddOrderfromChain = accountNumber;
        }

        private void OnAddOrderFromOptionChain(string optionSymbol)
        {
            OpChainRow optionsMarket = null;
            DateTime expiration = default(DateTime);
            // Scans expiration layers in order and stops at the first row whose call or put symbol
            // matches. The inner break ends the row scan, and the check below ends the layer scan.
            foreach (var optionLayer in OptionChain)
            {
                foreach (var chainRow in optionLayer.OpChainRowElement)
                {
                    if (chainRow.CallSymbol == optionSymbol)
                    {
                        optionsMarket = chainRow;
                        expiration = optionLayer.Expiration;
                        break;
                    }

                    if (chainRow.PutSymbol == optionSymbol)
                    {
                        optionsMarket = chainRow;
                        expiration = optionLayer.Expiration;
                        break;
                    }
                }

                if (optionsMarket != null)
                {
                    break;
                }
            }

            if (optionsMarket != null)
            {
                foreach (var account in AccountCollection)
                {
                    if (account.AccountNumber == _accountToAddOrderfromChain)
                    {
                        foreach (var order in account.Pairings)
                        {
                            if (order.RowType == StrategyRowType.RowHeader)
                            {
                                // A match on the call symbol builds a call with the call quotes;
                                // any other match was on the put side and builds a put with the
                                // put quotes.
                                if (optionSymbol == optionsMarket.CallSymbol)
                                {
                                    Order newOrder = new Order
                                    {
                                        RowType = StrategyRowType.Option,
                                        IsPaired = false,
                                        EvaluationDate = EvaluationDate,
                                        Quantity = "1",
                                        Expiration = expiration,
                                        Strike = optionsMarket.Strike,
                                        OptionType = "C",
                                        StrategyFullName = "option",
                                        StrategyName = "FromOpChain",
                                        Symbol = optionSymbol,
                                        Menu = TradeTicket.getMenu("Stock"),
                                        Bid = optionsMarket.CallBid,
                                        Ask = optionsMarket.CallAsk,
                                        UniqueKey = string.Format("{0}_{1}_{2}", account.AccountNumber, "Simulated", order.StrategyLegs.Count),
                                        AccountNumber = account.AccountNumber,
                                        UlBid = Bid,
                                        UlAsk = Ask,
                                        UlLast = Last,
                                        UlSymbol = Symbol,
                                        BuyOrSell = "Buy"
                                    };
                                    order.StrategyLegs.Insert(0, newOrder);
                                }
                                else
                                {
                                    Order newOrder = new Order
                                    {
                                        RowType = StrategyRowType.Option,
                                        IsPaired = false,
                                        EvaluationDate = EvaluationDate,
                                        Quantity = "1",
                                        Expiration = expiration,
                                        Strike = optionsMarket.Strike,
                                        OptionType = "P",
                                        StrategyFullName = "option",
                                        StrategyName = "FromOpChain",
                                        Symbol = optionSymbol,
                                        Menu = TradeTicket.getMenu("Stock"),
                                        Bid = optionsMarket.PutBid,
                                        Ask = optionsMarket.PutAsk,
                                        UniqueKey = string.Format("{0}_{1}_{2}", account.AccountNumber, "Simulated", order.StrategyLegs.Count),
                                        AccountNumber = account.AccountNumber,
                                        UlBid = Bid,
                                        UlAsk = Ask,
                                        UlLast = Last,
                                        UlSymbol = Symbol,
                                        BuyOrSell = "Buy"
                                    };
                                    order.StrategyLegs.Insert(0, newOrder);
                                }
                            }
                        }
                    }
                }
            }

            // Cleared even when no chain row matched, so a later pick needs a new add-from-chain
            // step.
            _accountToAddOrderfromChain = string.Empty;
        }

        private void OnCostModifiedCommand(Order order)
        {
        }

        private void OnBuySellCommand(Order order)
        {
        }

        /// <summary>
        /// Rebuilds an option leg's contract symbol from its fields, then requotes the leg and
        /// recomputes analytics and cost for the owning account. Stock legs skip the symbol and
        /// quote steps.
        /// </summary>
        private void OnRecalculateOrderCommand(Order order)
        {
            bool recalculateQuote = false;

            if (order.RowType == StrategyRowType.Option)
            {
                if (order.BuyOrSell != null && order.Expiration != null && order.Strike != double.NaN && order.OptionType != null)
                {
                    // The symbol is "-", the underlying, the expiration as yy, MM and dd digits,
                    // the option type, and the strike in invariant culture. For example,
                    // underlying XYZ, type C and strike 42.5 give "-XYZ" + yyMMdd + "C42.5".
                    order.Symbol = string.Format("-{0}{1}{2}{3}{4}{5}", Symbol, order.Expiration.ToString("yy"), order.Expiration.ToString("MM"), order.Expiration.ToString("dd"), order.OptionType, order.Strike.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    recalculateQuote = true;
                }
            }

            if (order.RowType == StrategyRowType.Stock)
            {
                recalculateQuote = true;
            }

            if (recalculateQuote)
            {
                foreach (var account in AccountCollection)
                {
                    if (account.AccountNumber == order.AccountNumber)
                    {
                        try
                        {
                            if (order.RowType == StrategyRowType.Option)
                            {
                                // Only options need a new quote, since their contract symbol may
                                // just have changed.
                                account.GetQuote();
                            }

                            account.GetAnalytics();
                            account.GetAnalyticsForAccount();
                            account.ReCalculateCost();
                        }
                        catch (Exception ex)
                        {
                            // Failures are logged, not shown, and the loop goes on to any other
                            // account with the same number.
                            IsolatedStorageLogger.Log(LogSeverity.Error, "OptionsCalculatorViewModel.OnRecalculateOrderCommand", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zeroing the percent recomputes Volatility as BaseVolatility and marks the chart for
        /// reload on the next Apply.
        /// </summary>
        private void OnResetVolatilityCommand()
        {
            PerChangeInVolatility = 0;
        }

        private void OnOpenSearchCommand()
        {
            // Window features for the lookup popup: fixed size and position, resizable, with
            // scrollbars and status bar.
            string winparam = string.Format(
                "directories=no,fullscreen=no,menubar=no,resizable=yes,scrollbars=yes,status=yes,titlebar=yes,toolbar=no,width={0},height={1},left={2},top={3}",
                 491, 454, 478, 133);

            if (ConfigurationService != null)
            {
                var homeurl = ConfigurationService.GetContainer("Option").GetValue<string>("symbolsearch", null);
                // Joins the configured base and the lookup path with one slash. A missing setting
                // leaves a string that starts with "/", which new Uri rejects with
                // UriFormatException.
                var urlstring = string.Format("{0}/{1}", homeurl, _symbolSearchLink);
                var url = new Uri(urlstring);
            }
        }

        private void OnPdfCommand()
        {
            LogOmniture("Pay", "ROP General");

            if (ConfigurationService != null)
            {
                var homeurl = ConfigurationService.GetContainer("Option").GetValue<string>("helppdf", null);
                var urlstring = string.Format("{0}/{1}", homeurl, _helpPdfLink);
                var url = new Uri(urlstring);
            }
        }

        public void OnMouseHoverCommand(string item)
        {
            // Reports at most one help hover per 500 ms window: the hover is logged only while the
            // timer is idle, and the timer stops itself on its first tick.
            if (!_timerMouseOverHelpIcons.IsEnabled)
            {
                switch (item)
                {
                    case "Price":
                        LogOmniture("Help Price Target", "ROP Chart Interaction");
                        break;
                    case "Evaluation Date":
                        LogOmniture("Help Target Date", "ROP Chart Interaction");
                        break;
                    case "Volatility":
                        LogOmniture("Help Volatility", "ROP Chart Interaction");
                        break;
                }

                _timerMouseOverHelpIcons.Tick += delegate
                {
                    _timerMouseOverHelpIcons.Stop();
                };
                _timerMouseOverHelpIcons.Start();
            }
        }

        /// <summary>
        /// Records the account as expanded. Analytics are computed only when they are stale, which
        /// is the case for accounts GetAnalyticsForExpanded skipped while they were collapsed.
        /// </summary>
        public void OnExpandPortfolioCommand(Account account)
        {
            LogOmniture("Expand", "ROP Portfolio Summary Interaction");

            if (!_expandedAccounts.Contains(account.AccountNumber))
            {
                _expandedAccounts.Add(account.AccountNumber);
            }

            if (!account.IsUpdatedAnalytics)
            {
                account.GetAnalytics();
                account.GetAnalyticsForAccount();
            }
        }

        /// <summary>
        /// Only forgets the expansion. Current analytics stay on the account until the next Apply
        /// or Reset marks them stale.
        /// </summary>
        public void OnCollapsedPortfolioCommand(Account account)
        {
            if (_expandedAccounts.Contains(account.AccountNumber))
            {
                _expandedAccounts.Remove(account.AccountNumber);
            }
        }

        /// <summary>
        /// Removes the leg from every row-header pairing of its account. No analytics or cost
        /// recalculation follows here.
        /// </summary>
        private void OnDeleteOrderCommand(Order orderToDelete)
        {
            foreach (Account account in AccountCollection)
            {
                if (account.AccountNumber == orderToDelete.AccountNumber)
                {
                    foreach (Order pairing in account.Pairings)
                    {
                        if (pairing.RowType == StrategyRowType.RowHeader)
                        {
                            pairing.StrategyLegs.Remove(orderToDelete);
                        }
                    }
                }
            }
        }

        private void OnCancelVolatilityAdjustmentCommand()
        {
            PerChangeInVolatility = 0;
        }

        /// <summary>
        /// Starts the chart chain with a fresh accumulator, which this callback fills and the
        /// history callback completes. Indexes use type "I" and drop a leading dot, so ".ABC" is
        /// sent as "ABC". A 10 percent volatility change is sent as 0.1.
        /// </summary>
        public void GetProbabilityChartData()
        {
            _tempProbabilityData = new ProbabilityChartData();
            Parameters parameters = new Parameters();

            parameters.Symbols = Symbol;
            parameters.SymbolTypes = "S";

            if (_securityType == "Index")
            {
                parameters.SymbolTypes = "I";
                if (Symbol.IndexOf(".") == 0)
                {
                    parameters.Symbols = Symbol.Substring(1);
                }
            }

            parameters.ChartTypes = "PriceProbability";
            parameters.ChartSeriesType = "Probability";
            parameters.VolatilityChange = PerChangeInVolatility / 100;
            parameters.ChartSeriesValues = Tellevex.OptionsCalculator.Common.Models.Constants.ChartSeriesValues;
            parameters.Days = Tellevex.OptionsCalculator.Common.Models.Constants.Days;
            parameters.DaysIncrement = Tellevex.OptionsCalculator.Common.Models.Constants.DaysIncrementChart;
            DalbeBexServices.GetChartData(UpdateProbabilityDataSeries, parameters);
        }

        /// <summary>
        /// Requests probabilities from the evaluation date onward, for one or two target prices,
        /// and routes the reply to the matching parser.
        /// </summary>
        public void GetProbabilitiesForExpirations()
        {
            Parameters parameters = new Parameters();

            parameters.Symbols = Symbol;
            parameters.SymbolTypes = "S";

            if (_securityType == "Index")
            {
                parameters.SymbolTypes = "I";
                if (Symbol.IndexOf(".") == 0)
                {
                    parameters.Symbols = Symbol.Substring(1);
                }
            }

            parameters.ChartTypes = "PriceProbability";
            parameters.ChartSeriesType = "Price";

            parameters.DaysStart = EvaluationDate;
            parameters.DaysIncrement = Tellevex.OptionsCalculator.Common.Models.Constants.DaysIncrementExpirations;
            parameters.IsOptionable = IsOptionable;

            // Zero counts as "no target". When both are zero, the last price becomes FirstTarget
            // and TargetPrice1; when only one is zero, the other is sent alone; in every
            // single-target case TargetPrice2 is zeroed.
            if (Math.Abs(FirstTarget) < double.Epsilon || Math.Abs(SecondTarget) < double.Epsilon)
            {
                NoOfTargetPrices = 1;
                if (Math.Abs(FirstTarget) < double.Epsilon && Math.Abs(SecondTarget) < double.Epsilon)
                {
                    FirstTarget = Last;
                    TargetPrice1 = Last;
                    parameters.ChartSeriesValues = FirstTarget.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    parameters.ChartSeriesValues = Math.Abs(FirstTarget) < double.Epsilon ? SecondTarget.ToString(System.Globalization.CultureInfo.InvariantCulture) : FirstTarget.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                TargetPrice2 = 0;
            }
            else
            {
                NoOfTargetPrices = 2;

                // With two targets the larger goes first, separated by a semicolon, in invariant
                // culture. For example, 40 and 50 are sent as "50;40".
                parameters.ChartSeriesValues = FirstTarget > SecondTarget ?
                     string.Format("{0};{1}", FirstTarget.ToString(System.Globalization.CultureInfo.InvariantCulture), SecondTarget.ToString(System.Globalization.CultureInfo.InvariantCulture)) :
                     string.Format("{0};{1}", SecondTarget.ToString(System.Globalization.CultureInfo.InvariantCulture), FirstTarget.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            parameters.VolatilityChange = PerChangeInVolatility / 100;

            if (NoOfTargetPrices == 2)
            {
                DalbeBexServices.GetProbabilityData(UpdateProbabilityDataTwoTargetPrices, parameters);
            }
            else
            {
                DalbeBexServices.GetProbabilityData(UpdateProbabilityDataSingleTargetPrice, parameters);
            }
        }

        public void GetScriptData()
        {
            Parameters parameters = new Parameters();

            parameters.Symbols = Symbol;
            ActiveQuoteServices.GetScriptData(UpdateScriptData, parameters);
        }

        public void GetAccountList()
        {
            OltxServices.GetAccountList(UpdateAccountList);
        }

        /// <summary>
        /// Pushes the applied targets, date and volatility change to every real account and
        /// recomputes all of them, expanded or not. Accounts with no type, or the placeholder type,
        /// are skipped.
        /// </summary>
        public void GetAnalytics()
        {
            if (AccountCollection != null)
            {
                foreach (var account in AccountCollection)
                {
                    if (account.Type != null && account.Type != "Dummy Account")
                    {
                        account.Target1 = TargetPrice1;
                        account.Target2 = TargetPrice2;
                        account.EvaluationDate = EvaluationDate;
                        account.PercentageChangeInVolatility = PerChangeInVolatility;

                        account.GetAnalytics();
                        account.GetAnalyticsForAccount();
                    }
                }
            }
        }

        /// <summary>
        /// Marks every real account as freshly analysed and resets its analytics, but recomputes
        /// only expanded accounts. Collapsed ones are flagged stale, so OnExpandPortfolioCommand
        /// computes them when they are opened.
        /// </summary>
        public void GetAnalyticsForExpanded()
        {
            if (AccountCollection != null)
            {
                foreach (var account in AccountCollection)
                {
                    if (account.Type != null && account.Type != "Dummy Account")
                    {
                        account.IsUpdatedAnalytics = true;
                        account.Target1 = TargetPrice1;
                        account.Target2 = TargetPrice2;
                        account.EvaluationDate = EvaluationDate;
                        account.PercentageChangeInVolatility = PerChangeInVolatility;

                        account.ResetAnalytics();
                        if (_expandedAccounts.Contains(account.AccountNumber))
                        {
                            account.GetAnalytics();
                            account.GetAnalyticsForAccount();
                        }
                        else
                        {
                            account.IsUpdatedAnalytics = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the current quote, targets, date and volatility change onto each pending account,
        /// then asks each for its options summary. Every reply comes back through UpdateAccounts.
        /// </summary>
        public void GetOptionsSummary()
        {
            foreach (var account in _accountCollectionTemp)
            {
                account.Underlying = Symbol;

                // Indexes pass their symbol to accounts without a leading dot, the same as in the
                // chart and probability requests.
                if (_securityType == "Index" && Symbol.IndexOf(".") == 0)
                {
                    account.Underlying = Symbol.Substring(1);
                }

                account.SecurityType = _securityType;
                account.Target1 = TargetPrice1;
                account.Target2 = TargetPrice2;
                account.EvaluationDate = EvaluationDate;
                account.Bid = Bid;
                account.Ask = Ask;
                account.Last = Last;
                account.PercentageChangeInVolatility = PerChangeInVolatility;
                account.GetOptionsSummury(UpdateAccounts);
            }
        }

        public void UpdateAccounts(Account account)
        {
            // Each reply marks its account processed. Accounts not flagged Delete are kept in
            // OrderNumber order, and the work after the last reply runs once all pending accounts
            // are processed.
            lock (_lockThis)
            {
                account.Processed = true;

                if (!account.Delete)
                {
                    _hasUnderlyingTraded = true;

                    if (AccountCollection.Count == 0)
                    {
                        AccountCollection.Add(account);
                    }
                    else
                    {
                        bool inserted = false;
                        // The account goes in before the first one with a larger OrderNumber, so
                        // equal numbers keep arrival order. For example, orders 1 and 3 plus a new
                        // 2 give 1, 2, 3.
                        for (int i = 0; i < AccountCollection.Count; i++)
                        {
                            if (AccountCollection[i].OrderNumber > account.OrderNumber)
                            {
                                AccountCollection.Insert(i, account);
                                inserted = true;
                                break;
                            }
                        }

                        if (!inserted)
                        {
                            AccountCollection.Add(account);
                        }
                    }
                }

                // Raised by name after each reply, so bindings to the property itself refresh as
                // well as bindings to the collection.
                RaisePropertyChanged("AccountCollection");

                bool anyUnprocessed = false;
                foreach (var pendingAccount in _accountCollectionTemp)
                {
                    if (!pendingAccount.Processed)
                    {
                        anyUnprocessed = true;
                    }
                }

                // Runs only when no pending account is still unprocessed.
                if (!anyUnprocessed)
                {
                    if (!_hasUnderlyingTraded)
                    {
                        // When no account was kept, a placeholder with blank greeks and portfolio
                        // rows fills the list. GetAnalytics and GetAnalyticsForExpanded skip it by
                        // its type.
                        Account placeholderAccount = new Account();
                        placeholderAccount.Type = "Dummy Account";
                        Order greeksRow = new Order
                        {
                            RowType = StrategyRowType.RowForOneByOneGreeks,
                            Delta = string.Empty,
                            Gamma = string.Empty,
                            Theta = string.Empty,
                            Rho = string.Empty,
                            Vega = string.Empty,
                            ProfitProbability = string.Empty,
                            TheroticalProfitForTarget1 = string.Empty,
                            TheroticalProfitForTarget2 = string.Empty,
                            Iv = string.Empty,
                            Cost = string.Empty
                        };
                        Order portfolioRow = new Order
                        {
                            RowType = StrategyRowType.RowForPortflio,
                            Delta = string.Empty,
                            Gamma = string.Empty,
                            Theta = string.Empty,
                            Rho = string.Empty,
                            Vega = string.Empty,
                            ProfitProbability = string.Empty,
                            TheroticalProfitForTarget1 = string.Empty,
                            TheroticalProfitForTarget2 = string.Empty,
                            Iv = string.Empty,
                            Cost = string.Empty
                        };

                        placeholderAccount.Pairings.Add(greeksRow);
                        placeholderAccount.Pairings.Add(portfolioRow);
                        AccountCollection.Add(placeholderAccount);
                        RaisePropertyChanged("AccountCollection");
                    }
                    else
                    {
                        // With real accounts present, the first one in OrderNumber order starts
                        // expanded, so Apply and Reset recompute it.
                        _expandedAccounts.Add(AccountCollection[0].AccountNumber);
                    }

                    // Index 0 always exists here, since either the placeholder or at least one
                    // kept account was added.
                    AccountCollection[0].IsExpandedInitially = true;
                }
            }
        }

        public void GetHistoryData()
        {
            Parameters parameters = new Parameters();
            parameters.Symbols = Symbol;

            ActiveQuoteServices.GetHistoricalData(UpdateHistorySeries, parameters);
        }

        public bool ShowTooltip
        {
            get
            {
                return _showTooltip;
            }

            set
            {
                if (_showTooltip != value)
                {
                    _showTooltip = value;
                    this.RaisePropertyChanged("ShowTooltip");
                }
            }
        }

        /// <summary>
        /// Parses the two-target reply. The entry for the evaluation date supplies the above, below
        /// and between probabilities; the other expirations follow it in the table.
        /// </summary>
        private void UpdateProbabilityDataTwoTargetPrices(string probabilityDataXml)
        {
            if (probabilityDataXml == null)
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                return;
            }

            List<Probability> probabilityData = XmlDataExtractor.ParseLPProbabilityDataXml_TwoTargetPrices(probabilityDataXml);

            if (probabilityData != null)
            {
                Probability probability = new Probability();
                List<Probability> probabilites = new List<Probability>();

                foreach (var prob in probabilityData)
                {
                    // Dates are compared as MM/dd/yyyy text, so only the calendar day matters.
                    // When several entries match the last one wins, and when none does a default
                    // Probability is used.
                    if (prob.ExpirationDate.ToString("MM/dd/yyyy") == EvaluationDate.ToString("MM/dd/yyyy"))
                    {
                        probability = prob;
                    }
                    else
                    {
                        probabilites.Add(prob);
                    }
                }

                this.ProbabilityAboveTarget = probability.ProbAboveUpperTargetPrice;
                this.ProbabilityBelowTarget = probability.ProbBelowLowerTargetPrice;
                this.ProbabilityBetwTargets = probability.ProbBetweenTargetPrices;
                // The evaluation-date entry goes first so the table leads with the chosen date.
                probabilites.Insert(0, probability);
                ProbabilitiesForExpirations = probabilites;

                FirstTarget = FirstTarget;
                SecondTarget = SecondTarget;
                ProbabilitiesUpdated = true;
                _pricesUpdated = false;
            }
            else
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Same flow as the two-target parser, but no between-targets probability is set, so
        /// ProbabilityBetwTargets keeps its previous value.
        /// </summary>
        private void UpdateProbabilityDataSingleTargetPrice(string probabilityDataXml)
        {
            if (probabilityDataXml == null)
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                return;
            }

            List<Probability> probabilityData = XmlDataExtractor.ParseLPProbabilityDataXml_SingleTargetPrice(probabilityDataXml);

            if (probabilityData != null)
            {
                Probability probability = new Probability();
                List<Probability> probabilites = new List<Probability>();

                foreach (var prob in probabilityData)
                {
                    if (prob.ExpirationDate.ToString("MM/dd/yyyy") == EvaluationDate.ToString("MM/dd/yyyy"))
                    {
                        probability = prob;
                    }
                    else
                    {
                        probabilites.Add(prob);
                    }
                }

                this.ProbabilityAboveTarget = probability.ProbAboveUpperTargetPrice;
                this.ProbabilityBelowTarget = probability.ProbBelowLowerTargetPrice;
                probabilites.Insert(0, probability);
                ProbabilitiesForExpirations = probabilites;

                FirstTarget = FirstTarget;
                SecondTarget = SecondTarget;
                ProbabilitiesUpdated = true;
                _pricesUpdated = false;
            }
            else
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Static, so one accumulator is shared by every instance. GetProbabilityChartData replaces
        /// it before each chart request; the chart callback fills it and the history callback
        /// completes it and publishes it.
        /// </summary>
        private static ProbabilityChartData _tempProbabilityData = new ProbabilityChartData();

        private void UpdateProbabilityDataSeries(string chartDataXml)
        {
            if (chartDataXml == null)
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                return;
            }

            ProbabilityChartData chartData = XmlDataExtractor.ParseLPChartDataXml(chartDataXml);

            // Copies the cone series, date range, price range and volatility figures into the
            // accumulator, then requests history, whose callback finishes the chart.
            if (chartData != null)
            {
                _tempProbabilityData.DataPointSeriesMaxPositiveProbability = chartData.DataPointSeriesMaxPositiveProbability;
                _tempProbabilityData.DataPointSeriesMidPositiveProbability = chartData.DataPointSeriesMidPositiveProbability;
                _tempProbabilityData.DataPointSeriesMaxNegativeProbability = chartData.DataPointSeriesMaxNegativeProbability;
                _tempProbabilityData.DataPointSeriesMidNegativeProbability = chartData.DataPointSeriesMidNegativeProbability;
                _tempProbabilityData.ToDate = chartData.ToDate;
                _tempProbabilityData.Current = chartData.Current;
                _tempProbabilityData.MaxPrice = chartData.MaxPrice;
                _tempProbabilityData.MinPrice = chartData.MinPrice;
                _tempProbabilityData.Volatility = chartData.Volatility;
                _tempProbabilityData.BaseVolatility = chartData.BaseVolatility;
                _tempProbabilityData.PercentageChangeInVolatility = chartData.PercentageChangeInVolatility;
                _tempProbabilityData.VolatilityPeriod = chartData.VolatilityPeriod;

                GetHistoryData();
            }
            else
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                // On a parse failure the history step is skipped, but probabilities are still
                // requested so the table can fill.
                GetProbabilitiesForExpirations();
            }
        }

        private void UpdateHistorySeries(string historyDataXml)
        {
            if (historyDataXml == null)
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                return;
            }

            ProbabilityChartData historyData = XmlDataExtractor.ParseAQHistoryDataXml(historyDataXml);

            if (historyData != null)
            {
                // The current quote becomes the newest bar, using the quote timestamp, the stored
                // open, high and low, and the last price.
                Ohlc lastPoint = new Ohlc(_lastQuoteTimeStamp, _open, _high, _low, Last);

                historyData.DataPointSeriesHistory.Insert(0, lastPoint);

                _tempProbabilityData.DataPointSeriesHistory = historyData.DataPointSeriesHistory;
                _tempProbabilityData.FromDate = historyData.FromDate;

                // The chart's price range is widened to cover the history unless either history
                // bound is NaN. For example, a chart range of 40–60 and history of 35–58 give
                // 35–60.
                if (!double.IsNaN(historyData.MinPrice) && !double.IsNaN(historyData.MaxPrice))
                {
                    if (_tempProbabilityData.MinPrice > historyData.MinPrice)
                    {
                        _tempProbabilityData.MinPrice = historyData.MinPrice;
                    }

                    if (_tempProbabilityData.MaxPrice < historyData.MaxPrice)
                    {
                        _tempProbabilityData.MaxPrice = historyData.MaxPrice;
                    }
                }

                ProbabilityDataPoints = _tempProbabilityData;
                // For example, a window from 60 days back to 190 days ahead gives 250 days across,
                // and a price range of 35–60 gives 25 up.
                TotalXPoints = (ProbabilityDataPoints.ToDate - ProbabilityDataPoints.FromDate).Days;
                TotalYPoints = ProbabilityDataPoints.MaxPrice - ProbabilityDataPoints.MinPrice;

                FromDate = ProbabilityDataPoints.FromDate;
                ToDate = ProbabilityDataPoints.ToDate;
                MaxPrice = ProbabilityDataPoints.MaxPrice;
                MinPrice = ProbabilityDataPoints.MinPrice;
                Volatility = ProbabilityDataPoints.Volatility;
                BaseVolatility = ProbabilityDataPoints.BaseVolatility;
                PerChangeInVolatility = ProbabilityDataPoints.PercentageChangeInVolatility;

                // Scale converts prices and dates into chart coordinates from the published data
                // and the chart's pixel size; the maximum and middle cones and the history each
                // get their own series.
                Scale scale = new Scale(ProbabilityDataPoints, ChartHeight, ChartWidth);
                PointSeriesForMaxProbability = scale.GetRelativeProbabilityPointSeries(ProbabilityDataPoints.DataPointSeriesMaxPositiveProbability, ProbabilityDataPoints.DataPointSeriesMaxNegativeProbability);
                PointSeriesForMidProbability = scale.GetRelativeProbabilityPointSeries(ProbabilityDataPoints.DataPointSeriesMidPositiveProbability, ProbabilityDataPoints.DataPointSeriesMidNegativeProbability);
                PointSeriesHistory = scale.GetRelativeHistoryPointSeries(ProbabilityDataPoints.DataPointSeriesHistory);
            }
            else
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
            }

            // Reached after both a successful and a failed parse, so the chart chain always ends
            // by requesting the expiration probabilities.
            _volatilityUpdated = false;
            GetProbabilitiesForExpirations();
        }

        private void UpdateScriptData(string scriptDataXml)
        {
            if (scriptDataXml == null)
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                return;
            }

            Script scriptData = XmlDataExtractor.ParseAQScriptDataXml(scriptDataXml);

            if (scriptData != null)
            {
                // Only status "0" is treated as a valid quote; any other status shows the
                // invalid-symbol message and stops the chain.
                if (scriptData.Status == "0")
                {
                    Underlying = scriptData.Symbol;
                    FullName = scriptData.FullName;
                    Last = Math.Round(scriptData.Last, 4);
                    _open = Math.Round(scriptData.Open, 4);
                    _high = Math.Round(scriptData.High, 4);
                    _low = Math.Round(scriptData.Low, 4);
                    NetChange = scriptData.Change;
                    PercentageChange = scriptData.PercentageChange;
                    Bid = scriptData.Bid;
                    BidSize = scriptData.BidSize;
                    Ask = scriptData.Ask;
                    AskSize = scriptData.AskSize;

                    // Indexes show "--" for bid, ask and their sizes instead of the numbers.
                    if (scriptData.SecurityType != "Index")
                    {
                        BidDisplay = Bid.ToString();
                        BidSizeDisplay = BidSize.ToString();
                        AskDisplay = Ask.ToString();
                        AskSizeDisplay = AskSize.ToString();
                    }
                    else
                    {
                        BidDisplay = "--";
                        BidSizeDisplay = "--";
                        AskDisplay = "--";
                        AskSizeDisplay = "--";
                    }

                    Volume = scriptData.Volume;
                    _securityType = scriptData.SecurityType;
                    _lastQuoteTimeStamp = scriptData.QuoteDate;

                    // A quote date equal to DateTime's default day counts as "no timestamp" and
                    // shows "--". When the configuration service is absent, QuoteDate is left
                    // unchanged.
                    if (scriptData.QuoteDate.Date != new DateTime().Date)
                    {
                        if (ConfigurationService != null)
                        {
                            // A "D" quote type in the "Option" settings, in any case, appends a
                            // dagger marker to the timestamp text.
                            if (ConfigurationService.GetContainer("Option").GetValue<string>("quotetype", string.Empty).ToUpper() == "D")
                            {
                                QuoteDate = "AS OF " + scriptData.QuoteDate.ToString("hh:mm:ss tt ET MM/dd/yyyy") + " †";
                            }
                            else
                            {
                                QuoteDate = "AS OF " + scriptData.QuoteDate.ToString("hh:mm:ss tt ET MM/dd/yyyy");
                            }
                        }
                    }
                    else
                    {
                        QuoteDate = "--";
                    }

                    if (_optionableSymbolList != null)
                    {
                        string symbol = this.Underlying;
                        // The optionable list holds indexes with a leading dot, so an index
                        // without one is prefixed before the lookup.
                        if (this._securityType == "Index" && symbol.IndexOf(".") != 0)
                        {
                            symbol = String.Format(".{0}", this.Underlying);
                        }

                        IsOptionable = _optionableSymbolList.Contains(symbol);
                    }
                    else
                    {
                        IsOptionable = true;
                    }

                    // A new quote resets the applied targets to the last price alone and clears
                    // any target errors left from the previous symbol.
                    TargetPrice1 = this.Last;
                    TargetPrice2 = 0;
                    ValidationHandler.ValidateRule("FirstTarget", string.Empty, () => { return true; });
                    ValidationHandler.ValidateRule("SecondTarget", string.Empty, () => { return true; });

                    // Other security types stop here, with the quote shown but no chart or
                    // accounts loaded.
                    if (_securityType == "Index" || _securityType == "Equity")
                    {
                        GetProbabilityChartData();
                        GetAccountList();
                    }
                }
                else
                {
                    SymbolError = "The symbol you entered is invalid.\n Please try again, or use Symbol Lookup to find the underlying security.";
                    MessageBox.Show(SymbolError, "Error", MessageBoxButton.OK);
                }
            }
            else
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
            }
        }

        private void UpdateExpirationsForUnderlying(string expirationsForUnderlyingDataXml)
        {
            var expirationsForUnderlying = XmlDataExtractor.ParseLPExpirationsByUnderlyings(expirationsForUnderlyingDataXml);

            if (expirationsForUnderlying != null)
            {
                // The backing fields are written first so the strike-price parser, which reads
                // ExpirationsForUnderlying, sees the new dates. Bindings are only notified later
                // in UpdateStrikePrices.
                _expirationsForUnderlying = expirationsForUnderlying;
                _expirationsForUnderlyingString = new ObservableCollection<string>();

                foreach (DateTime date in _expirationsForUnderlying)
                {
                    // The text copies use day-first dd/MM/yyyy order.
                    _expirationsForUnderlyingString.Add(date.ToString("dd/MM/yyyy"));
                }

                ActiveQuoteServices.GetStrikePrices(UpdateStrikePrices, Symbol);
            }
            else
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "OptionsCalculatorViewModel.UpdateExpirationsForUnderlying", "Service didn't return expirations For Underlying");
            }
        }

        private void UpdateStrikePrices(string strikePricesDataXml)
        {
            // Parses strikes against the expirations just stored, passing "PUT" to the parser. A
            // null result only logs, leaving the previous lists in place.
            var expirationsStrikePricesList = XmlDataExtractor.ParseAQStrikePricesDataXML(strikePricesDataXml, ExpirationsForUnderlying, "PUT");

            if (expirationsStrikePricesList != null)
            {
                ExpirationsForUnderlying = _expirationsForUnderlying;
                ExpirationsStrikePricesList = expirationsStrikePricesList;
            }
            else
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "OptionsCalculatorViewModel.UpdateStrikePrices", "Service didn't return strike Prices available");
            }
        }

        private void UpdateOptionChain(string optionsChainDataString)
        {
            // The chain arrives as text and is parsed by the text extractor; a null result logs
            // and keeps the previous chain.
            var optionsChain = TextDataExtractor.ParseMloOptionChainDataTxt(optionsChainDataString);

            if (optionsChain != null)
            {
                OptionChain = optionsChain;
            }
            else
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "OptionsCalculatorViewModel.UpdateOptionChain", "Service didn't return Option chain");
            }
        }

        private void UpdateOptionableList(string optionableTxt)
        {
            if (optionableTxt == null)
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                return;
            }

            // A successful parse enables the optionable check in later quote callbacks. A null
            // reply or failed parse shows the load error and leaves the list null.
            var optionableList = TextDataExtractor.ParseMloOptionableDataTxt(optionableTxt);

            if (optionableList != null)
            {
                _optionableSymbolList = optionableList;
            }
            else
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
            }
        }

        private void UpdateAnalyticsData(string analyticsDataXml)
        {
        }

        /// <summary>
        /// A null reply or failed parse shows the load error, and no account summaries are
        /// requested.
        /// </summary>
        private void UpdateAccountList(string accountSummaryDataXml)
        {
            if (accountSummaryDataXml == null)
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
                return;
            }

            var accountSummaryData = XmlDataExtractor.ParseOltxAccountListDataXML(accountSummaryDataXml);

            if (accountSummaryData != null)
            {
                // Becomes the pending set whose Processed flags UpdateAccounts watches.
                _accountCollectionTemp = accountSummaryData;
                GetOptionsSummary();
            }
            else
            {
                GeneralError = "The data has failed to load.  Please try again.";
                MessageBox.Show(GeneralError, "Error", MessageBoxButton.OK);
            }
        }

        public void OnSetTooltipCommand(HistoryTooltip tooltip)
        {
            // A null tooltip clears the selection and hides the tooltip; anything else selects it
            // and shows it.
            if (tooltip != null)
            {
                SelectedPoint = tooltip;
                ShowTooltip = true;
            }
            else
            {
                SelectedPoint = null;
                ShowTooltip = false;
            }
        }

        public bool SortOptionChainDataAsc
        {
            get
            {
                return _sortOptionChainDataAsc;
            }

            set
            {
                if (_sortOptionChainDataAsc != value)
                {
                    _sortOptionChainDataAsc = value;
                    RaisePropertyChanged("SortOptionChainDataASC");
                }
            }
        }

        public OptionChainSortField OptionWindowSortField
        {
            get
            {
                return _optionWindowSortField;
            }

            set
            {
                if (_optionWindowSortField != value)
                {
                    _optionWindowSortField = value;
                    RaisePropertyChanged("OptionWindowSortColumnIndex");
                }
            }
        }

        private bool ValidateSymbol()
        {
            // Clears the previous symbol message, then fails when Symbol is blank after trimming.
            ValidationHandler.ValidateRule("Symbol", string.Empty, () => { return true; });

            return ValidationHandler.ValidateRule("Symbol", "Symbol cannot be null.", () => { return Symbol.Trim().Length > 0; });
        }

        private void ValidateFirstTarget()
        {
            ValidationHandler.ValidateRule("FirstTarget", string.Empty, () => { return true; });

            // Valid when strictly between MinPrice and MaxPrice, or when below double.Epsilon,
            // which admits zero and negatives as "no target". For example, with a range of 40–60,
            // 50 passes, 60 fails and 0 passes.
            ValidationHandler.ValidateRule("FirstTarget", _errorMsgInvalidTargetPrice, () => { return (FirstTarget < MaxPrice && FirstTarget > MinPrice) || FirstTarget < double.Epsilon; });
        }

        private void ValidateSecondTarget()
        {
            ValidationHandler.ValidateRule("SecondTarget", string.Empty, () => { return true; });

            ValidationHandler.ValidateRule("SecondTarget", _errorMsgInvalidTargetPrice, () => { return (SecondTarget < MaxPrice && SecondTarget > MinPrice) || SecondTarget < double.Epsilon; });
        }

        private void ValidateDate()
        {
            ValidationHandler.ValidateRule("EvaluationDate", string.Empty, () => { return true; });

            // The upper bound is checked only when the date is not before today, so each failure
            // leaves a single message.
            if (ValidationHandler.ValidateRule("EvaluationDate", _errorMsgInvalidEvalDate, () => { return EvaluationDate >= DateTime.Today; }))
            {
                ValidationHandler.ValidateRule("EvaluationDate", _errorMsgInvalidEvalDate, () => { return EvaluationDate <= ToDate; });
            }
        }

        private void ValidateChangeInVolatility()
        {
            ValidationHandler.ValidateRule("PerChangeInVolatility", string.Empty, () => { return true; });

            // Both ends are inclusive, so -100 and 10,000 pass.
            ValidationHandler.ValidateRule("PerChangeInVolatility", _errorMsginvalidVolatility, () => { return PerChangeInVolatility <= 10000 && PerChangeInVolatility >= -100; });
        }

        /// <summary>
        /// Clears the error of every validated field, then raises each property so bound fields
        /// redraw without their error state.
        /// </summary>
        private void resetErrors()
        {
            ValidationHandler.ValidateRule("FirstTarget", string.Empty, () => { return true; });
            ValidationHandler.ValidateRule("Symbol", string.Empty, () => { return true; });
            ValidationHandler.ValidateRule("SecondTarget", string.Empty, () => { return true; });
            ValidationHandler.ValidateRule("EvaluationDate", string.Empty, () => { return true; });
            ValidationHandler.ValidateRule("PerChangeInVolatility", string.Empty, () => { return true; });
            RaisePropertyChanged("FirstTarget");
            RaisePropertyChanged("Symbol");
            RaisePropertyChanged("SecondTarget");
            RaisePropertyChanged("EvaluationDate");
            RaisePropertyChanged("PerChangeInVolatility");
        }

        #region IInteraction Members

        /// <summary>
        /// Created once in the constructor; the setter is private, so callers can only use the
        /// trigger.
        /// </summary>
        public InteractionTrigger ShowMessageBox
        {
            get;
            private set;
        }
        #endregion

        [Import]
        public ISubjectSubscriptionService SubjectSubscriptionService { get; set; }

        /// <summary>
        /// Publishes a tracking record only when both the subscription service and the
        /// configuration service are present. The record carries a URL from the "Option" settings,
        /// a fixed page name, the module, the event and the description.
        /// </summary>
        private void LogOmniture(string description, string module, OmnitureEventType omnitureEvent = OmnitureEventType.StandardClick)
        {
            if (SubjectSubscriptionService != null && ConfigurationService != null)
            {
                var url = ConfigurationService.GetContainer("Option").GetValue<string>("omniture", null);
                var subjectOmniture = new OmnitureSubject
                {
                    OmnitureRecord = new OmnitureRecord
                    {
                        Url = url,
                        Page = "rop_probability_calculator",
                        Module = module,
                        Event = omnitureEvent,
                        Description = description,
                        Channel = Tellevex.OptionsCalculator.Common.Models.Constants.ApplicationName
                    }
                };
                SubjectSubscriptionService.Publish(subjectOmniture);
            }
        }
    }
}
