/*
 * Runs an options probability calculator screen. User commands clear state and, when a symbol is
 * set, send asynchronous requests to the injected services for chart data and per-expiration
 * probabilities. Chart loading is a chain of two callbacks: the first copies the probability bands
 * into a temporary chart object and requests price history, and the second adds that history,
 * stores the result as the master chart and cuts it to the selected period and deviation band. The
 * probability callback fills the expiration table and initialises the dynamic calculator from the
 * same response. Later target or evaluation-date changes recompute locally through that
 * calculator.
 */
namespace Tellevex.OptionsCalculator.BusinessLogic.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.BusinessLogic.Services;
    using Tellevex.OptionsCalculator.Common;
    using Tellevex.OptionsCalculator.Common.Extensions;
    using Tellevex.OptionsCalculator.Common.Models;
    using Tellevex.OptionsCalculator.Common.Services;
    using Tellevex.OptionsCalculator.Services.Interface;
    using Tellevex.Ralrivik.Commons;
    using Tellevex.Ralrivik.Commons.Interactivity;
    using Tellevex.Ralrivik.Commons.Interactivity.Commanding;

    /// <summary>
    /// Represents the view model of the options calculator view.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(OptionsCalculatorAtpViewModel))]
    public class OptionsCalculatorAtpViewModel :  ViewModelValidationBase, IInteraction
    {
        #region Constants and Fields

        /// <summary>
        /// The initial evaluation date will be the current date.
        /// </summary>
        private DateTime _evaluationDate = DateTime.Today;
        private DateTime _fromDate = DateTime.Today.AddYears(-1);
        /// <summary>
        /// Set by the PerChangeInVolatility setter and cleared by OnApplyCommand. While it is set,
        /// Apply requests new chart data instead of new expiration probabilities.
        /// </summary>
        private bool _flagUpdateChart;

        /// <summary>
        /// The base volatility.
        /// </summary>
        private double _baseVolatility;
        /// <summary>
        /// Captured once from the local clock when the view model is constructed.
        /// </summary>
        private DateTime _currentDate;

        /// <summary>
        /// The custom volatility.
        /// </summary>
        private double _customVolatility;

        /// <summary>
        /// The first target.
        /// </summary>
        private double _firstTarget;

        /// <summary>
        /// The selected HistoricalDataPeriod.
        /// </summary>
        private HistoricalDataPeriod _selectedHistoricalDataPeriod;

        /// <summary>
        /// The selected StandardDeviations.
        /// </summary>
        public StandardDeviation _selectedStandardDeviations;

        /// <summary>
        /// The market data's full name.
        /// </summary>
        private string _fullName = string.Empty;

        /// <summary>
        /// Together with _open, _low and Last, this forms today's OHLC entry, which
        /// UpdateHistorySeries puts at the front of the history series.
        /// </summary>
        private double _high;
        /// <summary>
        /// Sent as HvPeriod in both the chart request and the expiration request. A null value is
        /// sent as an empty string.
        /// </summary>
        private string _hVPeriod;

        /// <summary>
        /// Sent with the expiration-probability request. GetScriptData sets it to true.
        /// </summary>
        private bool _isOptionable;
        private bool _isFirstTargetAvailable;
        private bool _isSecondTargetAvailable;
        private bool _isDraggingEvaluationDate;
        /// <summary>
        /// Current price. It becomes the first target when both targets are zero, and it supplies
        /// the close of today's OHLC entry.
        /// </summary>
        private double _last;

        /// <summary>
        /// The last QuoteTimeStamp.
        /// </summary>
        private DateTime _lastQuoteTimeStamp;

        private double _low;

        /// <summary>
        /// The market data's open.
        /// </summary>
        private double _open;

        /// <summary>
        /// The percentage change in volatility.
        /// </summary>
        private double _perChangeInVolatility;

        /// <summary>
        /// Probability to be processed.
        /// </summary>
        private List<Probability> _probabilitiesForExpirations;

        /// <summary>
        /// ProbabilityAboveTarget to be processed.
        /// </summary>
        private double _probabilityAboveTarget;

        /// <summary>
        /// ProbabilityBelowTarget to be processed.
        /// </summary>
        private double _probabilityBelowTarget;

        /// <summary>
        /// ProbabilityBetwTargets to be processed.
        /// </summary>
        private double _probabilityBetwTargets;

        /// <summary>
        /// List of data points to be processed.
        /// </summary>
        private ProbabilityChartData _probabilityDataPoints;

        /// <summary>
        /// Set to true by the expiration-probability callback once it has built a table from a
        /// parsed response.
        /// </summary>
        private bool _probabilitiesUpdated;

        /// <summary>
        /// The QuoteDateTime.
        /// </summary>
        private DateTime _quoteDateTime;

        /// <summary>
        /// The second target.
        /// </summary>
        private double _secondTarget;

        /// <summary>
        /// The SecurityType.
        /// </summary>
        private string _securityType;

        /// <summary>
        /// The ShowT2 flag.
        /// </summary>
        private bool _showT2;

        private bool _showSecondTarget;

        /// <summary>
        /// The search symbol.
        /// </summary>
        private string _symbol = string.Empty;

        private DateTime _toDate = DateTime.Today.AddDays(190);

        /// <summary>
        /// The TargetPrice1 property.
        /// </summary>
        private double _targetPrice1;

        /// <summary>
        /// The TargetPrice2 property.
        /// </summary>
        private double _targetPrice2;
        /// <summary>
        /// Starts true. Each server callback sets it to false when the response is null or cannot
        /// be parsed. ClearChartData and ClearProbabilityData set it back to true before new
        /// requests go out.
        /// </summary>
        private bool _IsProbCalcDataAvailable = true;
        /// <summary>
        /// Full chart data with the complete price history, assigned only when the history callback
        /// succeeds. UpdateChartData derives the displayed chart from it, so changing the period or
        /// the deviation band needs no new request.
        /// </summary>
        private ProbabilityChartData _masterChartData;
        /// <summary>
        /// Collects results across the two chart callbacks: the probability bands first, then the
        /// history. GetProbabilityChartData replaces it at the start of each request, so bands from
        /// an earlier request cannot mix with a new history.
        /// </summary>
        private ProbabilityChartData _tempProbabilityData = new ProbabilityChartData();

        /// <summary>
        /// The update water mark.
        /// </summary>
        private double _updateWaterMark;

        /// <summary>
        /// The volatility.
        /// </summary>
        private double _volatility;

        /// <summary>
        /// The number of month selected.
        /// </summary>
        private int _numberOfMonth;

        /// <summary>
        /// The number of deviation selected.
        /// </summary>
        private int _numberOfDeviation;
        private IEnumerable<HistoricalDataPeriod> _historicalDataPeriods = HistoricalDataPeriod.DefaultHistoricalPeriods;
        /// <summary>
        /// SetDefaults picks the first period whose NumberOfMonths equals this value. If none
        /// matches, FirstOrDefault returns null, and the SelectedHistoricalDataPeriod setter
        /// ignores null.
        /// </summary>
        private int _historicalDataPeriodUserPreference = 3;
        /// <summary>
        /// Choices for the probability band width. SetDefaults matches them by
        /// NumberOfStandardDeviations against _standardDeviationsUserPreference.
        /// </summary>
        public IEnumerable<StandardDeviation> _standardDeviations = StandardDeviation.DefaultStandardDeviations;
        /// <summary>
        /// Default band of 3 deviations. This is the widest case handled by the switch in
        /// UpdateChartData, which uses the outermost (Max) probability series for it.
        /// </summary>
        public int _standardDeviationsUserPreference = 3;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the search command.
        /// </summary>
        public DelegateCommand SearchCommand { get; set; }

        /// <summary>
        /// Gets or sets the redraw command.
        /// </summary>
        public DelegateCommand RedrawCommand { get; set; }

        /// <summary>
        /// Gets or sets the clear command.
        /// </summary>
        public DelegateCommand ClearCommand { get; set; }

        /// <summary>
        /// Gets or sets the volatility change command.
        /// </summary>
        public DelegateCommand VolatalityChangeCommand { get; set; }

        /// <summary>
        /// Gets or sets the apply command.
        /// </summary>
        public DelegateCommand ApplyCommand { get; set; }

        /// <summary>
        /// Gets or sets the price target indicator change command.
        /// </summary>
        public DelegateCommand PriceTargetIndicatorChangeCommand { get; set; }

        /// <summary>
        /// Gets or sets the price target Value change command.
        /// </summary>
        public DelegateCommand PriceTargetChangeCommand { get; set; }

        /// <summary>
        /// Gets or sets the evaluation date Value change command.
        /// </summary>
        public DelegateCommand EvaluationDateChangeCommand { get; set; }

        /// <summary>
        /// Gets or sets the QuoteDateTime.
        /// </summary>
        public DateTime QuoteDateTime
        {
            get
            {
                return this._quoteDateTime;
            }

            set
            {
                if (this._quoteDateTime != value)
                {
                    this._quoteDateTime = value;
                    this.RaisePropertyChanged("QuoteDateTime");
                }
            }
        }

        /// <summary>
        /// Gets or sets the market data's full name.
        /// </summary>
        public string FullName
        {
            get
            {
                return this._fullName;
            }

            set
            {
                // The name is upper-cased before the comparison, so assigning "abc" and then "ABC"
                // raises the notification only once.
                value = value.ToUpper();

                if (this._fullName != value)
                {
                    this._fullName = value;
                    this.RaisePropertyChanged("FullName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the market data's last.
        /// </summary>
        public double Last
        {
            get
            {
                return this._last;
            }

            set
            {
                // Any difference larger than double.Epsilon counts as a change, so in effect only
                // an identical value suppresses the notification.
                if (Math.Abs(this._last - value) > double.Epsilon)
                {
                    this._last = value;
                    this.RaisePropertyChanged("Last");
                }
            }
        }

        /// <summary>
        /// Gets or sets the is optionable flag.
        /// </summary>
        public bool IsOptionable
        {
            get
            {
                return this._isOptionable;
            }

            set
            {
                if (this._isOptionable != value)
                {
                    this._isOptionable = value;
                    this.RaisePropertyChanged("IsOptionable");
                }
            }
        }

        /// <summary>
        /// Gets or sets the market data's open.
        /// </summary>
        public double Open
        {
            get
            {
                return this._open;
            }

            set
            {
                if (this._open != value)
                {
                    this._open = value;
                    this.RaisePropertyChanged("Open");
                }
            }
        }

        /// <summary>
        /// Gets or sets the market data's HIGH.
        /// </summary>
        public double High
        {
            get
            {
                return this._high;
            }

            set
            {
                if (this._high != value)
                {
                    this._high = value;
                    this.RaisePropertyChanged("High");
                }
            }
        }

        /// <summary>
        /// Gets or sets the market data's LOW.
        /// </summary>
        public double Low
        {
            get
            {
                return this._low;
            }

            set
            {
                if (this._low != value)
                {
                    this._low = value;
                    this.RaisePropertyChanged("Low");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Configuration service.
        /// </summary>
        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Gets or sets the ActiveQuote service.
        /// </summary>
        [Import(typeof(IActiveQuoteServices))]
        public IActiveQuoteServices ActiveQuoteServices { get; set; }

        /// <summary>
        /// Sends the chart and probability requests. The results come back through
        /// UpdateProbabilityDataSeries and UpdateProbabilityDataTargetPrice.
        /// </summary>
        [Import(typeof(IDalbeBexServices))]
        public IDalbeBexServices DalbeBexServices { get; set; }

        /// <summary>
        /// Gets or sets the dynamic calculator services.
        /// </summary>
        [Import(typeof(IDynamicCalculatorServices))]
        public IDynamicCalculatorServices DynamicCalculatorServices { get; set; }

        /// <summary>
        /// Gets or sets the application logger.
        /// </summary>
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger IsolatedStorageLogger { get; set; }

        /// <summary>
        /// Gets or sets the XmlData extractor.
        /// </summary>
        [Import(typeof(IXmlDataExtractor))]
        public IXmlDataExtractor XmlDataExtractor { get; set; }

        /// <summary>
        /// Gets or sets the search symbol.
        /// </summary>
        public string Symbol
        {
            get
            {
                return this._symbol;
            }

            set
            {
                // An empty Symbol means no symbol is selected. Commands and selection setters
                // compare it with string.Empty before sending requests or redrawing.
                if (this._symbol != value)
                {
                    this._symbol = value.ToUpper();
                    this.RaisePropertyChanged("Symbol");
                }
            }
        }

        /// <summary>
        /// Gets or sets the percentage change in volatility.
        /// </summary>
        private double PerChangeInVolatility
        {
            get
            {
                return this._perChangeInVolatility;
            }

            set
            {
                // The value is a percentage. Only this setter derives Volatility from
                // BaseVolatility and raises the chart-refresh flag.
                if (Math.Abs(this._perChangeInVolatility - value) > double.Epsilon)
                {
                    // The stored percentage is rounded to a whole number, for example 12.6 becomes
                    // 13. The next line uses the unrounded value.
                    this._perChangeInVolatility = Math.Round(value, 0);
                    // Worked example: with BaseVolatility 0.30 and value 10, Volatility becomes
                    // 0.30 + 0.30 × 0.10 = 0.33. The Volatility setter then rounds the result to
                    // two decimals.
                    this.Volatility = this.BaseVolatility + (this.BaseVolatility * (value/100));
                    // Makes the next Apply fetch the chart again so the new volatility is drawn.
                    this._flagUpdateChart = true;
                    this.RaisePropertyChanged("PerChangeInVolatility");
                }
            }
        }

        /// <summary>
        /// Gets or sets the BaseVolatility.
        /// </summary>
        private double BaseVolatility
        {
            get
            {
                return this._baseVolatility;
            }

            set
            {
                if (Math.Abs(this._baseVolatility - value) > double.Epsilon)
                {
                    this._baseVolatility = value;
                    this.RaisePropertyChanged("BaseVolatility");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Volatility.
        /// </summary>
        private double Volatility
        {
            get
            {
                return this._volatility;
            }

            set
            {
                if (Math.Abs(this._volatility - value) > double.Epsilon)
                {
                    this._volatility = Math.Round(value, 2);
                    this.RaisePropertyChanged("Volatility");
                }
            }
        }

        /// <summary>
        /// Gets or sets the custom volatility.
        /// </summary>
        public double CustomVolatility
        {
            get
            {
                return this._customVolatility;
            }

            set
            {
                // The second test compares with the value rounded to two decimals. With 0.25
                // stored, assigning 0.251 passes the epsilon test but rounds back to 0.25, so
                // nothing changes and no notification is raised.
                if (Math.Abs(this._customVolatility - value) > double.Epsilon && this._customVolatility != Math.Round( value, 2))
                {
                    this._customVolatility = Math.Round(value, 2);
                    this.RaisePropertyChanged("CustomVolatility");
                }
            }
        }

        /// <summary>
        /// Gets or sets the first target.
        /// </summary>
        public double FirstTarget
        {
            get
            {
                return this._firstTarget;
            }

            set
            {
                // Targets are kept to four decimals. Assigning 101.12344 stores 101.1234, and a
                // later assignment that rounds to the same number is ignored.
                if (this._firstTarget != Math.Round( value, 4))
                {
                    this._firstTarget = Math.Round( value, 4);
                    // Zero or a negative value marks the target as unavailable. Throughout the
                    // class, a zero target means no target was entered.
                    this.IsFirstTargetAvailable = value > 0?true:false;
                    this.RaisePropertyChanged("FirstTarget");
                }
            }
        }

        /// <summary>
        /// Gets or sets the second target.
        /// </summary>
        public double SecondTarget
        {
            get
            {
                return this._secondTarget;
            }

            set
            {
                if (this._secondTarget != Math.Round( value, 4))
                {
                    this._secondTarget = Math.Round( value, 4);
                    this.IsSecondTargetAvailable = value > 0 ? true : false;
                    this.RaisePropertyChanged("SecondTarget");
                }
            }
        }

        /// <summary>
        /// Gets or sets the TargetPrice1.
        /// </summary>
        public double TargetPrice1
        {
            get
            {
                return this._targetPrice1;
            }

            set
            {
                // Rounded to four decimals like the user targets. It always holds the higher of
                // the two active targets, or the only one.
                if (this._targetPrice1 != Math.Round( value, 4))
                {
                    this._targetPrice1 = Math.Round( value, 4);
                    this.RaisePropertyChanged("TargetPrice1");
                }
            }
        }

        /// <summary>
        /// Gets or sets the TargetPrice2.
        /// </summary>
        public double TargetPrice2
        {
            get
            {
                return this._targetPrice2;
            }

            set
            {
                if (this._targetPrice2 != Math.Round( value, 4))
                {
                    this._targetPrice2 = Math.Round( value, 4);
                    this.RaisePropertyChanged("TargetPrice2");
                    // Raised after the TargetPrice2 notification. Setting TargetPrice2 to zero for
                    // single-target cases hides the second target.
                    this.ShowT2 = this._targetPrice2 > 0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the evaluation date.
        /// </summary>
        public DateTime EvaluationDate
        {
            get
            {
                return this._evaluationDate;
            }

            set
            {
                if (this._evaluationDate != value)
                {
                    this._evaluationDate = value;
                    this.RaisePropertyChanged("EvaluationDate");
                }
            }
        }

        /// <summary>
        /// Gets or sets the SecurityType.
        /// </summary>
        public string SecurityType
        {
            get
            {
                return this._securityType;
            }

            set
            {
                if (this._securityType != value)
                {
                    this._securityType = value;
                    this.RaisePropertyChanged("SecurityType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the HVPeriod.
        /// </summary>
        public string HVPeriod
        {
            get
            {
                return this._hVPeriod;
            }

            set
            {
                if (this._hVPeriod != value)
                {
                    this._hVPeriod = value;
                    this.RaisePropertyChanged("HVPeriod");
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of target prices.
        /// </summary>
        private int NoOfTargetPrices { get; set; }

        /// <summary>
        /// Gets or sets the number of month selected.
        /// </summary>
        public int NumberOfMonth
        {
            get
            {
                return this._numberOfMonth;
            }

            set
            {
                if (this._numberOfMonth !=  value)
                {
                    this._numberOfMonth = value;
                    this.RaisePropertyChanged("NumberOfMonth");
                }                
            }
        }

        /// <summary>
        /// Gets or sets the number of Deviation selected.
        /// </summary>
        public int NumberOfDeviation
        {
            get
            {
                return this._numberOfDeviation;
            }

            set
            {
                if (this._numberOfDeviation !=  value)
                {
                    this._numberOfDeviation = value;
                    this.RaisePropertyChanged("NumberOfDeviation");
                }                
            }
        }

        /// <summary>
        /// Gets or sets the HistoricalDataPeriods.
        /// </summary>
        public IEnumerable<HistoricalDataPeriod> HistoricalDataPeriods
        {
            get
            {
                return this._historicalDataPeriods;
            }

            set
            {
                if (this._historicalDataPeriods != value)
                {
                    this._historicalDataPeriods = value;
                    this.RaisePropertyChanged("HistoricalDataPeriods");
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectedHistoricalDataPeriod.
        /// </summary>
        public HistoricalDataPeriod SelectedHistoricalDataPeriod
        {
            get
            {
                return this._selectedHistoricalDataPeriod;
            }

            set
            {
                // Null is ignored, so a failed default lookup leaves the current selection as it
                // is.
                if (value != null && this._selectedHistoricalDataPeriod != value)
                {
                    this._selectedHistoricalDataPeriod = value;
                    this.RaisePropertyChanged("SelectedHistoricalDataPeriod");
                    // NumberOfMonth must be set before UpdateChartData runs, because
                    // UpdateChartData reads it to cut the history.
                    this.NumberOfMonth = this._selectedHistoricalDataPeriod.NumberOfMonths;
                    // Redraws from the cached MasterChartData only and sends no request. During
                    // construction Symbol is empty, so nothing is drawn.
                    if (this.Symbol != string.Empty)
                    {
                        this.UpdateChartData();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the HistoricalDataPeriodUserPreference.
        /// </summary>
        public int HistoricalDataPeriodUserPreference
        {
            get
            {
                return this._historicalDataPeriodUserPreference;
            }

            set
            {
                if (this._historicalDataPeriodUserPreference != value)
                {
                    this._historicalDataPeriodUserPreference = value;
                    this.RaisePropertyChanged("HistoricalDataPeriodUserPreference");
                }
            }
        }

        /// <summary>
        /// Gets or sets the StandardDeviations.
        /// </summary>
        public IEnumerable<StandardDeviation> StandardDeviations
        {
            get
            {
                return this._standardDeviations;
            }

            set
            {
                if (this._standardDeviations != value)
                {
                    this._standardDeviations = value;
                    this.RaisePropertyChanged("StandardDeviations");
                }
            }
        }

        /// <summary>
        /// Gets or sets the SelectedStandardDeviations.
        /// </summary>
        public StandardDeviation SelectedStandardDeviations
        {
            get
            {
                return this._selectedStandardDeviations;
            }

            set
            {
                if (value != null && this._selectedStandardDeviations != value)
                {
                    this._selectedStandardDeviations = value;
                    this.RaisePropertyChanged("SelectedStandardDeviations");
                    // Writes the chosen band back into the preference, so a later SetDefaults call
                    // would select it again.
                    this.StandardDeviationsUserPreference = value.NumberOfStandardDeviations;
                    // Set before UpdateChartData, whose switch picks the Min, Mid or Max
                    // probability series for 1, 2 or 3 deviations.
                    this.NumberOfDeviation = this._selectedStandardDeviations.NumberOfStandardDeviations;
                    if (this.Symbol != string.Empty)
                    {
                        this.UpdateChartData();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the StandardDeviationsUserPreference.
        /// </summary>
        public int StandardDeviationsUserPreference
        {
            get
            {
                return this._standardDeviationsUserPreference;
            }

            set
            {
                if (this._standardDeviationsUserPreference != value)
                {
                    this._standardDeviationsUserPreference = value;
                    this.RaisePropertyChanged("StandardDeviationsUserPreference");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of data points.
        /// </summary>
        public ProbabilityChartData ProbabilityDataPoints
        {
            get
            {
                return this._probabilityDataPoints;
            }

            set
            {
                if (this._probabilityDataPoints != value)
                {
                    this._probabilityDataPoints = value;
                    this.RaisePropertyChanged("ProbabilityDataPoints");
                }
            }
        }

        /// <summary>
        /// Gets or sets the master ProbabilityChartData for MainChart.
        /// </summary>
        private ProbabilityChartData MasterChartData
        {
            get
            {
                return this._masterChartData;
            }

            set
            {
                // No change notification is raised here. The view binds to ProbabilityDataPoints,
                // which UpdateChartData rebuilds from this value.
                if (this._masterChartData != value)
                {
                    this._masterChartData = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the UpdateWaterMark.
        /// </summary>
        public double UpdateWaterMark
        {
            get
            {
                return this._updateWaterMark;
            }

            set
            {
                // we adjust this value so that the bindings can be evoked even if the probability change is zero.
                if (this._updateWaterMark == value)
                {
                    // For example, if 40 is stored and 40 is assigned again, 141 is stored
                    // instead. The notification below is raised on every assignment.
                    this._updateWaterMark = value + 101;
                }
                else
                {
                    this._updateWaterMark = value;
                }

                this.RaisePropertyChanged("UpdateWaterMark");
            }
        }

        /// <summary>
        /// Gets or sets the ProbabilityAboveTarget.
        /// </summary>
        public double ProbabilityAboveTarget
        {
            get
            {
                return this._probabilityAboveTarget;
            }

            set
            {
                if (this._probabilityAboveTarget != value)
                {
                    this._probabilityAboveTarget = value;
                    // Only a change in the above-target probability moves the watermark. The
                    // watermark notification is raised before this property's own notification.
                    this.UpdateWaterMark = value;
                    this.RaisePropertyChanged("ProbabilityAboveTarget");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ProbabilityBelowTarget.
        /// </summary>
        public double ProbabilityBelowTarget
        {
            get
            {
                return this._probabilityBelowTarget;
            }

            set
            {
                if (this._probabilityBelowTarget != value)
                {
                    this._probabilityBelowTarget = value;
                    this.RaisePropertyChanged("ProbabilityBelowTarget");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ProbabilityBetwTargets.
        /// </summary>
        public double ProbabilityBetwTargets
        {
            get
            {
                return this._probabilityBetwTargets;
            }

            set
            {
                if (this._probabilityBetwTargets != value)
                {
                    this._probabilityBetwTargets = value;
                    this.RaisePropertyChanged("ProbabilityBetwTargets");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of probabilities.
        /// </summary>
        public List<Probability> ProbabilitiesForExpirations
        {
            get
            {
                return this._probabilitiesForExpirations;
            }

            set
            {
                if (this._probabilitiesForExpirations != value)
                {
                    this._probabilitiesForExpirations = value;
                    this.RaisePropertyChanged("ProbabilitiesForExpirations");
                }
            }
        }

        /// <summary>
        /// Gets or sets is ProbCalcDataAvailable flag.
        /// </summary>
        public bool IsProbCalcDataAvailable
        {
            get
            {
                return this._IsProbCalcDataAvailable;
            }

            set
            {
                if (this._IsProbCalcDataAvailable != value)
                {
                    this._IsProbCalcDataAvailable = value;
                    this.RaisePropertyChanged("IsProbCalcDataAvailable");
                }
            }
        }

        /// <summary>
        /// Gets or sets is IsFirstTargetAvailable flag.
        /// </summary>
        public bool IsFirstTargetAvailable
        {
            get
            {
                return this._isFirstTargetAvailable;
            }

            set
            {
                if (this._isFirstTargetAvailable != value)
                {
                    this._isFirstTargetAvailable = value;
                    this.RaisePropertyChanged("IsFirstTargetAvailable");
                }
            }
        }

        /// <summary>
        /// Gets or sets is IsSecondTargetAvailable flag.
        /// </summary>
        public bool IsSecondTargetAvailable
        {
            get
            {
                return this._isSecondTargetAvailable;
            }

            set
            {
                if (this._isSecondTargetAvailable != value)
                {
                    this._isSecondTargetAvailable = value;
                    this.RaisePropertyChanged("IsSecondTargetAvailable");
                }
            }
        }

        /// <summary>
        /// Gets or sets is IsDraggingEvaluationDate flag.
        /// </summary>
        public bool IsDraggingEvaluationDate
        {
            get
            {
                return this._isDraggingEvaluationDate;
            }

            set
            {
                if (this._isDraggingEvaluationDate != value)
                {
                    this._isDraggingEvaluationDate = value;
                    this.RaisePropertyChanged("IsDraggingEvaluationDate");
                }
            }
        }

        /// <summary>
        /// Gets or sets is ShowT2 flag.
        /// </summary>
        public bool ShowT2
        {
            get
            {
                return this._showT2;
            }

            set
            {
                if (this._showT2 != value)
                {
                    this._showT2 = value;
                    this.RaisePropertyChanged("ShowT2");
                }
            }
        }

        /// <summary>
        /// Gets or sets is ShowSecondTarget flag.
        /// </summary>
        public bool ShowSecondTarget
        {
            get
            {
                return this._showSecondTarget;
            }

            set
            {
                if (this._showSecondTarget != value)
                {
                    this._showSecondTarget = value;
                    this.RaisePropertyChanged("ShowSecondTarget");
                }
            }
        }

        /// <summary>
        /// Gets or sets is probabilities updated flag.
        /// </summary>
        public bool ProbabilitiesUpdated
        {
            get
            {
                return this._probabilitiesUpdated;
            }

            set
            {
                if (this._probabilitiesUpdated != value)
                {
                    this._probabilitiesUpdated = value;
                    this.RaisePropertyChanged("ProbabilitiesUpdated");
                }
            }
        }



        #endregion

        /// <summary>
        /// Initializes a new instance of the OptionsCalculatorAtpViewModel class.
        /// </summary>
        public OptionsCalculatorAtpViewModel()
        {
            // All commands bind to handlers without a can-execute check. The three commands here
            // recompute only from the local calculator.
            this.PriceTargetIndicatorChangeCommand = new DelegateCommand(OnPriceTargetIndicatorChangeCommand);
            this.PriceTargetChangeCommand = new DelegateCommand(OnPriceTargetChangeCommand);
            this.EvaluationDateChangeCommand = new DelegateCommand(OnEvaluationDateChangeCommand);

            this.SearchCommand = new DelegateCommand(OnSearchCommand);
            this.RedrawCommand = new DelegateCommand(OnRedrawCommand);
            this.ClearCommand = new DelegateCommand(OnClearCommand);
            this.VolatalityChangeCommand = new DelegateCommand(OnVolatalityChangeCommand);
            this.ApplyCommand = new DelegateCommand(OnApplyCommand);

            // Runs after the commands exist. Because Symbol is still empty, the selection setters
            // it triggers update the month and deviation counts without drawing a chart.
            this.SetDefaults();

            this._currentDate = DateTime.Now;
        }

        /// <summary>
        /// Re-fill dynamic probability table and chart.
        /// </summary>
        private void OnPriceTargetIndicatorChangeCommand()
        {
            // Local recalculation needs a table to rebuild, so nothing happens until a probability
            // response has been loaded. Passing false rebuilds both the watermark values and the
            // table.
            if (this.ProbabilitiesForExpirations != null)
            {
                this.GetProbabilitiesDynamically(false);
            }
        }

        /// <summary>
        /// Refill dynamic probability table and chart.
        /// </summary>
        private void OnPriceTargetChangeCommand()
        {
            if (this.ProbabilitiesForExpirations != null)
            {
                this.GetProbabilitiesDynamically(false);
            }
        }

        /// <summary>
        /// Refill dynamic probability table and chart.
        /// </summary>
        private void OnEvaluationDateChangeCommand()
        {
            if (this.ProbabilitiesForExpirations != null)
            {
                this.GetProbabilitiesDynamically(false);
            }
        }

        /// <summary>
        /// Clear Target values and load default chart.
        /// </summary>
        private void OnSearchCommand()
        {
            // Clearing the targets first leaves both at zero, so GetProbabilitiesForExpirations
            // falls back to Last as the single target for the new symbol.
            this.ClearTargetValues();
            this.ClearChartData();
            this.ClearProbabilityData();
            
            if (this.Symbol != string.Empty)
            {
                // Both requests are sent back to back. Their callbacks arrive separately, and the
                // chart needs a further history request before it is drawn.
                this.GetProbabilityChartData();
                this.GetProbabilitiesForExpirations();
            }         
        }

        /// <summary>
        /// Clear and load default chart.
        /// </summary>
        private void OnRedrawCommand()
        {
            // Unlike Search, this keeps the entered targets, so the new probability request uses
            // them.
            this.ClearChartData();
            this.ClearProbabilityData();

            if (this.Symbol != string.Empty)
            {
                this.GetProbabilityChartData();
                this.GetProbabilitiesForExpirations();
            }               
        }

        /// <summary>
        /// Clear Target values, Chart, probability table and water marks.
        /// </summary>
        private void OnClearCommand()
        {
            // Sends no request. MasterChartData is kept, so a later period or deviation change
            // redraws the cached chart while a symbol is set.
            this.ClearTargetValues();
            this.ClearChartData();
            this.ClearProbabilityData();
        }

        /// <summary>
        /// Clear chart, redraw if symbol is not empty.
        /// </summary>
        private void OnVolatalityChangeCommand()
        {
            // Clears only the chart and leaves the expiration table in place until the new
            // probability response replaces it.
            this.ClearChartData();
            if (this.Symbol != string.Empty)
            {
                this.GetProbabilityChartData();                
                this.GetProbabilitiesForExpirations();
            } 
        }

        /// <summary>
        /// Update dynamic data only i.e. change in target prices.
        /// </summary>
        private void OnApplyCommand()
        {
            // Puts the higher target into TargetPrice1. For First 90 and Second 110, TargetPrice1
            // is 110 and TargetPrice2 is 90. With Second 0 and First 100, TargetPrice1 is 100 and
            // TargetPrice2 is 0.
            if (this.FirstTarget > this.SecondTarget)
            {
                this.TargetPrice1 = this.FirstTarget;
                this.TargetPrice2 = this.SecondTarget;
            }
            else
            {
                this.TargetPrice2 = this.FirstTarget;
                this.TargetPrice1 = this.SecondTarget;
            }

            // When only volatility changed, just the chart is requested, and the flag is cleared
            // as soon as the request is sent. Otherwise only the expiration probabilities are
            // requested.
            if (this._flagUpdateChart)
            {
                this.GetProbabilityChartData();
                this._flagUpdateChart = false;
            }
            else
            {
                this.GetProbabilitiesForExpirations();                
            }       
        }

        /// <summary>
        /// ResetVolatility method.
        /// </summary>
        private void OnResetVolatilityCommand()
        {
            // Has an effect only when the percentage is not already zero. It then resets
            // Volatility to BaseVolatility and flags a chart refresh for the next Apply.
            this.PerChangeInVolatility = 0;
        }

        /// <summary>
        /// GetScriptData method.
        /// </summary>
        private void GetScriptData()
        {
            // Writes the field directly, so no SecurityType notification is raised. It then makes
            // the current price the only target and loads the chart alone.
            this._securityType = "Equity";
            this.IsOptionable = true;
            this.TargetPrice1 = this.Last;
            this.TargetPrice2 = 0;
            this.GetProbabilityChartData();
        }

        /// <summary>
        /// Gets the Probability Chart data from the LP service.
        /// </summary>
        private void GetProbabilityChartData()
        {
            // A fresh accumulator for this request. The history callback later stores this same
            // object as MasterChartData.
            _tempProbabilityData = new ProbabilityChartData();
            var parameters = new Parameters
            {
                Symbols        = this.Symbol,
                SymbolTypes    = "S"
            };
            // Index symbols are sent with symbol type "I" instead of "S".
            if (this._securityType == "Index")
            {
                parameters.SymbolTypes = "I";
                // A leading dot is removed before sending, so ".ABC" is sent as "ABC". A dot
                // anywhere else is kept.
                if (this.Symbol.IndexOf(".") == 0)
                {
                    parameters.Symbols = this.Symbol.Substring(1);
                }
            }

            parameters.ChartTypes = "PriceProbability";  
            parameters.ChartSeriesType = "Probability";
            // The percentage is sent as a fraction, so 10 becomes 0.1.
            parameters.VolatilityChange = this._perChangeInVolatility/100;
            // A custom volatility of zero means none was given, and it is sent as an empty string
            // rather than "0".
            if (Math.Abs(this._customVolatility - 0) > double.Epsilon)
            {
                // This uses the invariant culture, like the target prices.
                parameters.Volatility         = this._customVolatility.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                parameters.Volatility = string.Empty;
            }

            parameters.HvPeriod = this._hVPeriod ?? string.Empty;
            parameters.ChartSeriesValues = Common.Models.Constants.ChartSeriesValues;
            parameters.Days = Common.Models.Constants.Days;
            parameters.DaysIncrement = Common.Models.Constants.DaysIncrementChart;

            // Returns at once. The response arrives later in UpdateProbabilityDataSeries.
            this.DalbeBexServices.GetChartData(this.UpdateProbabilityDataSeries, parameters);           
        }

        /// <summary>
        /// Builds and sends the request for probabilities at each expiration, starting at the
        /// evaluation date, for one or two targets. It also settles which targets are active and
        /// stores how many there are for the callback.
        /// </summary>
        private void GetProbabilitiesForExpirations()
        {
            // Turns off local recalculation until the callback initialises the calculator with the
            // new response. This keeps results computed for the old symbol or targets from being
            // shown.
            this.DynamicCalculatorServices.Initialised = false;
            var parameters = new Parameters
            {
                Symbols         = this.Symbol,
                SymbolTypes     = "S"
            };
            if (this._securityType == "Index")
            {
                parameters.SymbolTypes = "I";
                if (this.Symbol.IndexOf(".") == 0)
                {
                    parameters.Symbols = this.Symbol.Substring(1);
                }
            }

            parameters.ChartTypes = "PriceProbability";  
            parameters.ChartSeriesType = "Price";
            parameters.DaysStart = this.EvaluationDate;
            parameters.DaysIncrement = Common.Models.Constants.DaysIncrementExpirations;
            parameters.IsOptionable = this.IsOptionable;
            
            // If either target is zero, only one target is used. For First 0 and Second 120, "120"
            // is sent, TargetPrice1 becomes 120 and TargetPrice2 becomes 0.
            if (Math.Abs(this.FirstTarget) < double.Epsilon ||
                            Math.Abs(this.SecondTarget) < double.Epsilon)
            {
                // The response callback reads this to choose between the single-target and
                // two-target parsers.
                this.NoOfTargetPrices = 1;
                if (Math.Abs(this.FirstTarget) < double.Epsilon &&
                            Math.Abs(this.SecondTarget) < double.Epsilon)
                {               
                    // With no target entered, the current price becomes both the visible first
                    // target and the requested target.
                    this.FirstTarget = this.Last;
                    this.TargetPrice1 = this.Last;
                    // The invariant culture always writes a dot as the decimal separator, whatever
                    // the user's locale.
                    parameters.ChartSeriesValues = this.FirstTarget.ToString(CultureInfo.InvariantCulture);
                }
                else if (Math.Abs(this.FirstTarget) < double.Epsilon)
                {
                    parameters.ChartSeriesValues = this.SecondTarget.ToString(CultureInfo.InvariantCulture);
                    this.TargetPrice1 = this.SecondTarget;
                }
                else
                {
                    parameters.ChartSeriesValues = this.FirstTarget.ToString(CultureInfo.InvariantCulture);
                    this.TargetPrice1 = this.FirstTarget;
                }
                this.TargetPrice2 = 0;
            }
            else
            {
                // Both targets are sent, higher first, separated by a semicolon. For First 95.5
                // and Second 105, "105;95.5" is sent, TargetPrice1 becomes 105 and TargetPrice2
                // becomes 95.5.
                this.NoOfTargetPrices = 2;
                if (this.FirstTarget > this.SecondTarget)
                {
                    parameters.ChartSeriesValues = string.Format(
                        "{0};{1}",
                        this.FirstTarget.ToString(CultureInfo.InvariantCulture),
                        this.SecondTarget.ToString(CultureInfo.InvariantCulture));
                    this.TargetPrice1 = this.FirstTarget;
                    this.TargetPrice2 = this.SecondTarget;
                }
                else
                {
                    parameters.ChartSeriesValues = string.Format(
                        "{0};{1}",
                        this.SecondTarget.ToString(CultureInfo.InvariantCulture),
                        this.FirstTarget.ToString(CultureInfo.InvariantCulture));
                    this.TargetPrice1 = this.SecondTarget;
                    this.TargetPrice2 = this.FirstTarget;
                }
            }

            // Volatility settings are sent the same way as in the chart request.
            parameters.VolatilityChange = this._perChangeInVolatility / 100;
            if (Math.Abs(this._customVolatility - 0) > double.Epsilon)
            {
                parameters.Volatility = this._customVolatility.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                parameters.Volatility = string.Empty;
            }
            parameters.HvPeriod = this._hVPeriod ?? string.Empty;

            // No request is sent for an evaluation date before today. The calculator then stays
            // uninitialised, so the local recalculations do nothing.
            if (parameters.DaysStart >= DateTime.Today)
            {
                this.DalbeBexServices.GetProbabilityData(this.UpdateProbabilityDataTargetPrice, parameters);
            }
        }
        
        /// <summary>
        /// Uses the same target rules as GetProbabilitiesForExpirations but sends no request and
        /// keeps the target count in a local variable. Passing true, as UpdateChartData does,
        /// refreshes only the above, below and between values. Passing false also rebuilds the
        /// expiration table.
        /// </summary>
        private void GetProbabilitiesDynamically(bool updateWaterMarksOnly)
        {
            int noOfTargetPrices;
            if (Math.Abs(this.FirstTarget) < double.Epsilon ||
                            Math.Abs(this.SecondTarget) < double.Epsilon)
            {
                noOfTargetPrices = 1;
                if (Math.Abs(this.FirstTarget) < double.Epsilon &&
                            Math.Abs(this.SecondTarget) < double.Epsilon)
                {
                    // Assigning FirstTarget also sets IsFirstTargetAvailable when Last is
                    // positive.
                    this.FirstTarget = this.Last;
                    this.TargetPrice1 = this.Last;
                }
                else if (Math.Abs(this.FirstTarget) < double.Epsilon)
                {
                    this.TargetPrice1 = this.SecondTarget;
                }
                else
                {
                    this.TargetPrice1 = this.FirstTarget;
                }
                this.TargetPrice2 = 0;
            }
            else
            {
                noOfTargetPrices = 2;
                if (this.FirstTarget > this.SecondTarget)
                {
                    this.TargetPrice1 = this.FirstTarget;
                    this.TargetPrice2 = this.SecondTarget;
                }
                else
                {
                    this.TargetPrice1 = this.SecondTarget;
                    this.TargetPrice2 = this.FirstTarget;
                }
            }

            // The watermark values must be updated first, because the table rebuild copies them
            // into the evaluation-date row.
            this.UpdateProbabilityWaterMarksDynamically(noOfTargetPrices);
            if (!updateWaterMarksOnly)
            {
                this.UpdateProbabilityTableDynamically(noOfTargetPrices);
            }
        }

        /// <summary>
        /// Second request of the chart chain, called only from the chart callback. It sends just
        /// the symbol, with no index handling.
        /// </summary>
        private void GetHistoryData()
        {
            var parameters = new Parameters { Symbols = this.Symbol };
            this.ActiveQuoteServices.GetHistoricalData(this.UpdateHistorySeries, parameters);   
        }

        /// <summary>
        /// This is the callback method for loading probabilities from server.
        /// </summary>
        /// <param name="probabilityDataXml">The server response (string type) </param>
        private void UpdateProbabilityDataTargetPrice(string probabilityDataXml)
        {
            // A null response sets the unavailable flag and leaves the table, the summary values
            // and the calculator as they were.
            if (probabilityDataXml == null)
            {
                this.IsProbCalcDataAvailable = false;
                return;
            }
            var probabilityList = new List<Probability>();

            // The parser must match the target count that was stored when the request was built.
            if (this.NoOfTargetPrices == 1)
            {
                probabilityList =
                                XmlDataExtractor.ParseLPProbabilityDataXml_SingleTargetPrice(
                                    probabilityDataXml);
            }
            else
            {
                probabilityList =
                                XmlDataExtractor.ParseLPProbabilityDataXml_TwoTargetPrices(probabilityDataXml);
            }

            // The same raw response initialises the local calculator. This happens before the
            // parsed list is checked for null.
            this.DynamicCalculatorServices.InitialiseCalculator(probabilityDataXml);
            bool newItemNeeded = false;
            int removeAt = 0;
            if (probabilityList != null)
            {
                // If no row falls on the evaluation date, the summary values come from this
                // freshly constructed Probability.
                var targetDateProbability = new Probability();
                for (int i = 0; i < probabilityList.Count; i++)
                {
                    // A row on the same day as the evaluation date is marked as the target date,
                    // and its probabilities feed the summary properties.
                    if (probabilityList[i].ExpirationDate.CompareDateByDay(this.EvaluationDate) == 0)
                    {
                        targetDateProbability = probabilityList[i];
                        probabilityList[i].IsTargetDate = true;
                    }
                    else if (!probabilityList[i].IsExpiration)
                    {
                        newItemNeeded = true;
                        removeAt = i;
                    }                     
                }

                if (newItemNeeded)
                {
                    probabilityList.RemoveAt(removeAt); 
                }
                this.ProbabilitiesForExpirations = probabilityList;
                // Setting ProbabilityAboveTarget also moves UpdateWaterMark.
                this.ProbabilityAboveTarget = targetDateProbability.ProbAboveUpperTargetPrice;
                this.ProbabilityBelowTarget = targetDateProbability.ProbBelowLowerTargetPrice;
                // In the single-target case ProbabilityBetwTargets keeps its previous value.
                if (this.NoOfTargetPrices == 2)
                {
                    this.ProbabilityBetwTargets = targetDateProbability.ProbBetweenTargetPrices;
                }
                this.ProbabilitiesUpdated = true;        
            }
            else
            {
                this.IsProbCalcDataAvailable = false;
            }
        }

        /// <summary>
        /// This is the callback method for loading chart from server.
        /// </summary>
        /// <param name="chartDataXml">The server response (string type) </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Needed to reparse server respose.")]
        private void UpdateProbabilityDataSeries(string chartDataXml)
        {
            // Any null response marks the data as unavailable, and the history request is not
            // sent.
            if (chartDataXml == null)
            {
                this.IsProbCalcDataAvailable = false;
                return;
            }

            // The parsed bands and scalar values are copied into the accumulator instead of
            // replacing it, because the history callback fills the same object.
            var probabilityChartData = this.XmlDataExtractor.ParseLPChartDataXml(chartDataXml);
            if (probabilityChartData != null)
            {
                _tempProbabilityData.DataPointSeriesMaxPositiveProbability = probabilityChartData.DataPointSeriesMaxPositiveProbability;
                _tempProbabilityData.DataPointSeriesMidPositiveProbability = probabilityChartData.DataPointSeriesMidPositiveProbability;
                _tempProbabilityData.DataPointSeriesMinPositiveProbability = probabilityChartData.DataPointSeriesMinPositiveProbability;
                _tempProbabilityData.DataPointSeriesMaxNegativeProbability = probabilityChartData.DataPointSeriesMaxNegativeProbability;
                _tempProbabilityData.DataPointSeriesMidNegativeProbability = probabilityChartData.DataPointSeriesMidNegativeProbability;
                _tempProbabilityData.DataPointSeriesMinNegativeProbability = probabilityChartData.DataPointSeriesMinNegativeProbability;
                _tempProbabilityData.ToDate = probabilityChartData.ToDate;
                _tempProbabilityData.Current = probabilityChartData.Current;
                _tempProbabilityData.MaxPrice = probabilityChartData.MaxPrice;
                _tempProbabilityData.MinPrice = probabilityChartData.MinPrice;
                _tempProbabilityData.Volatility = probabilityChartData.Volatility;
                _tempProbabilityData.BaseVolatility = probabilityChartData.BaseVolatility;
                _tempProbabilityData.PercentageChangeInVolatility = probabilityChartData.PercentageChangeInVolatility;
                _tempProbabilityData.VolatilityPeriod = probabilityChartData.VolatilityPeriod;
                // The chart is drawn only after the history arrives. A parse failure here stops
                // the chain.
                this.GetHistoryData();                
            }
            else
            {
                this.IsProbCalcDataAvailable = false;
            }
        }

        /// <summary>
        /// This is the callback method for loading history from server.
        /// </summary>
        /// <param name="historyDataXml">The server response (string type) </param>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Needed to reparse server respose.")]
        private void UpdateHistorySeries(string historyDataXml)
        {
            if (historyDataXml == null)
            {
                this.IsProbCalcDataAvailable = false;
                return;
            }

            var historyChartData = this.XmlDataExtractor.ParseAQHistoryDataXml(historyDataXml);
            if (historyChartData != null)
            {
                // Today's OHLC entry is built from the view model's own quote fields and inserted
                // at index 0, ahead of the parsed history.
                var todaysQuote = new Ohlc(this._lastQuoteTimeStamp, this._open, this._high, this._low, this.Last);
                historyChartData.DataPointSeriesHistory.Insert(0, todaysQuote);
                _tempProbabilityData.DataPointSeriesHistory = historyChartData.DataPointSeriesHistory;
                _tempProbabilityData.FromDate = historyChartData.FromDate;
                // The accumulator itself becomes the master data. GetProbabilityChartData creates
                // a new accumulator before each later request, so later fills do not change this
                // master.
                this.MasterChartData = _tempProbabilityData;
                // Draws the chart with the current period and band, and then refreshes the
                // watermark values.
                this.UpdateChartData();                
            }
            else
            {
                this.IsProbCalcDataAvailable = false;
            }
        }        
        
        /// <summary>
        /// This function updates the chart according to input params
        /// </summary>
        private void UpdateChartData()
        {
            // A new object is published on every call, so the bound chart always sees a changed
            // reference. With no master data it stays empty and gets zero price bounds.
            var probabilityData = new ProbabilityChartData();
            if (this.MasterChartData != null)
            {
                // History and FromDate use the same cutoff of NumberOfMonth months before today.
                // The price bounds set here are replaced at the end of the method.
                probabilityData = new ProbabilityChartData
                                              {
                                                  ToDate = this.MasterChartData.ToDate,
                                                  MaxPrice = this.Last,
                                                  MinPrice = this.Last,
                                                  FromDate = DateTime.Today.AddMonths(-this.NumberOfMonth),
                                                  DataPointSeriesHistory = this.GetSelectedHistory(this.NumberOfMonth)             
                                              }; 
            }

            // Only the band references are copied, not their points.
            if (this.MasterChartData != null)
            {
                probabilityData.DataPointSeriesMaxNegativeProbability = 
                    this.MasterChartData.DataPointSeriesMaxNegativeProbability;
                probabilityData.DataPointSeriesMaxPositiveProbability = 
                    this.MasterChartData.DataPointSeriesMaxPositiveProbability;
                probabilityData.DataPointSeriesMidPositiveProbability = 
                    this.MasterChartData.DataPointSeriesMidPositiveProbability;
                probabilityData.DataPointSeriesMidNegativeProbability = 
                    this.MasterChartData.DataPointSeriesMidNegativeProbability;
                probabilityData.DataPointSeriesMinPositiveProbability = 
                    this.MasterChartData.DataPointSeriesMinPositiveProbability;
                probabilityData.DataPointSeriesMinNegativeProbability = 
                    this.MasterChartData.DataPointSeriesMinNegativeProbability;
            }

            //Min max calculation of History data
            double historyMin = 0;
            double historyMax = 0;
            // The bounds span the lowest Low and the highest High in the selected history. They
            // stay at 0 when the history is empty.
            if (probabilityData.DataPointSeriesHistory != null && probabilityData.DataPointSeriesHistory.Count > 0)
            {
                historyMin = probabilityData.DataPointSeriesHistory.Min(e => e.Low);
                historyMax = probabilityData.DataPointSeriesHistory.Max(e => e.High);
            }

            double minProbabilityDP = 0;
            double maxProbabilityDP = 0;
            // 3 deviations use the Max series, 2 the Mid series and 1 the Min series. Any other
            // value leaves both probability bounds at 0.
            switch (this.NumberOfDeviation)
            {
                case 3:
                        if (probabilityData.DataPointSeriesMaxNegativeProbability != null)
                        {
                            minProbabilityDP = 
                                            probabilityData.DataPointSeriesMaxNegativeProbability.Min(e => e.Price);
                        }

                        if (probabilityData.DataPointSeriesMaxPositiveProbability != null)
                        {
                            maxProbabilityDP = 
                                            probabilityData.DataPointSeriesMaxPositiveProbability.Max(e => e.Price);
                        }

                        break;
                case 2:
                        if (probabilityData.DataPointSeriesMidNegativeProbability != null)
                        {
                            minProbabilityDP = 
                                            probabilityData.DataPointSeriesMidNegativeProbability.Min(e => e.Price);
                        }

                        if (probabilityData.DataPointSeriesMidPositiveProbability != null)
                        {
                            maxProbabilityDP = 
                                            probabilityData.DataPointSeriesMidPositiveProbability.Max(e => e.Price);
                        }

                        break;
                case 1:
                        if (probabilityData.DataPointSeriesMinNegativeProbability != null)
                        {
                            minProbabilityDP = 
                                            probabilityData.DataPointSeriesMinNegativeProbability.Min(e => e.Price); 
                        }

                        if (probabilityData.DataPointSeriesMinPositiveProbability != null)
                        {
                            maxProbabilityDP = 
                                            probabilityData.DataPointSeriesMinPositiveProbability.Max(e => e.Price);
                        }

                        break;
            }

            // The axis covers both history and band. With history from 82 to 120 and a band from
            // 70 to 130, the axis runs from 70 to 130.
            probabilityData.MinPrice = Math.Min(historyMin, minProbabilityDP);
            probabilityData.MaxPrice = Math.Max(historyMax, maxProbabilityDP);
            // Publishes the chart before the watermark values are recomputed for it.
            this.ProbabilityDataPoints = probabilityData;

            //Get Dynamic Probabilities for new Chart and WaterMark axis
            this.GetProbabilitiesDynamically(true);
        }

        /// <summary>
        /// This function get the current probabilities.
        /// </summary>
        /// <param name="noOfTargetPrices">number of target prices(1 or 2)</param>
        private void UpdateProbabilityWaterMarksDynamically(int noOfTargetPrices)
        {
            // Does nothing until a probability response has initialised the calculator, so the
            // values from the last response remain.
            if (this.DynamicCalculatorServices.Initialised)
            {
                if (noOfTargetPrices == 1)
                {
                    // The calculator result is the percentage chance of ending above the target,
                    // and below is its complement. A result of 62.5 gives 62.5 above and 37.5
                    // below.
                    double riseProb =
                        this.DynamicCalculatorServices.GetResult(this.EvaluationDate, this.TargetPrice1);
                    double fallProb = 100 - riseProb;
                    this.ProbabilityAboveTarget = riseProb;
                    this.ProbabilityBelowTarget = fallProb;
                }
                else
                {
                    // Above uses the upper target, and below is the complement of the result for
                    // the lower target. Results of 20 and 70 give 20 above, 30 below and 50
                    // between.
                    double riseAbove =
                        this.DynamicCalculatorServices.GetResult(this.EvaluationDate, this.TargetPrice1);
                    double riseAndRemain = 
                        this.DynamicCalculatorServices.GetResult(this.EvaluationDate, this.TargetPrice2);
                    this.ProbabilityAboveTarget = riseAbove;
                    this.ProbabilityBelowTarget = 100 - riseAndRemain;
                    this.ProbabilityBetwTargets = 100 - (
                                                                     this.ProbabilityAboveTarget +
                                                                     this.ProbabilityBelowTarget);
    
                }       
            }
        }

        /// <summary>
        /// This function fills the Probability Table
        /// </summary>
        /// <param name="noOfTargetPrices">number of target prices(1 or 2)</param>
        private void UpdateProbabilityTableDynamically(int noOfTargetPrices)
        {
            if (this.DynamicCalculatorServices.Initialised)
            {
                bool isTargetDateFilled = false;
                var probabilities = new List<Probability>();
                var probabilitiesPrevious = new List<Probability>();

                // The old list is read first and the property is set to null, so bindings see a
                // change even if the same rows are produced. The new list is assigned at the end.
                probabilitiesPrevious = this.ProbabilitiesForExpirations;
                this.ProbabilitiesForExpirations = null;
                if (noOfTargetPrices == 1)
                {
                    if (probabilitiesPrevious != null)
                    {
                        foreach (var probability in probabilitiesPrevious)
                        {
                            if (probability.IsExpiration)
                            {
                                // At the first expiration on or after the evaluation date, a
                                // summary row dated at the evaluation date is inserted before it,
                                // unless that expiration falls on the same day. For expirations on
                                // the 15th and 22nd and an evaluation date of the 18th, the rows
                                // are 15th, 18th and 22nd.
                                if (probability.ExpirationDate >= this.EvaluationDate && !isTargetDateFilled)
                                {
                                    if (probability.ExpirationDate.CompareDateByDay(this.EvaluationDate) != 0)
                                    {
                                        var probabilityAdd = new Probability();
                                        probabilityAdd.ExpirationDate = this.EvaluationDate;
                                        probabilityAdd.UpperTargetPrice = 
                                                                    this.TargetPrice1;
                                        probabilityAdd.LowerTargetPrice = 
                                                                    this.TargetPrice1;
                                        probabilityAdd.ProbAboveUpperTargetPrice = 
                                                                    this.ProbabilityAboveTarget;
                                        probabilityAdd.ProbBelowLowerTargetPrice = 
                                                                    this.ProbabilityBelowTarget;
                                        probabilityAdd.IsTargetDate = true;
                                        probabilityAdd.IsExpiration = false;
                                        probabilities.Add(probabilityAdd);
                                        isTargetDateFilled = true;
                                    }
                                    else
                                    {
                                        isTargetDateFilled = true;
                                    }
                                }

                                // Each expiration row is recomputed from the calculator at its own
                                // date for the current target, rather than copied from the old
                                // row.
                                double prob =
                                    this.DynamicCalculatorServices.GetResult(
                                        probability.ExpirationDate,
                                        this.TargetPrice1);
                                double probInvert = 100 - prob;
                                    
                                var probabilityUpdate = new Probability();
                                probabilityUpdate.ExpirationDate = probability.ExpirationDate;
                                probabilityUpdate.UpperTargetPrice = 
                                                            this.TargetPrice1;
                                probabilityUpdate.LowerTargetPrice = 
                                                            this.TargetPrice1;
                                probabilityUpdate.ProbAboveUpperTargetPrice = 
                                                            prob;
                                probabilityUpdate.ProbBelowLowerTargetPrice = 
                                                                probInvert;
                                probabilityUpdate.IsExpiration = true;
                                // When an expiration falls on the evaluation date, no extra row is
                                // inserted, and the expiration row itself is marked as the target
                                // date.
                                if (probability.ExpirationDate.CompareDateByDay(this.EvaluationDate) == 0)
                                {
                                    probabilityUpdate.IsTargetDate = true;
                                }

                                probabilities.Add(probabilityUpdate);
                            }
                        }
                    }

                    // Reached when the evaluation date is after every expiration or there was no
                    // previous list. The summary row is then appended at the end.
                    if (!isTargetDateFilled)
                    {
                        var probability = new Probability();
                        probability.ExpirationDate = this.EvaluationDate;
                        probability.UpperTargetPrice = this.TargetPrice1;
                        probability.LowerTargetPrice = this.TargetPrice1;
                        probability.ProbAboveUpperTargetPrice = 
                                                this.ProbabilityAboveTarget;
                        probability.ProbBelowLowerTargetPrice = this.ProbabilityBelowTarget;
                        probability.IsTargetDate = true;
                        probabilities.Add(probability);
                        isTargetDateFilled = true;
                    }
                }
                else
                {
                    // Same walk as the single-target case, but each expiration needs two
                    // calculator results.
                    foreach (var probability in probabilitiesPrevious)
                    {
                        if (probability.IsExpiration)
                        {
                            if (probability.ExpirationDate >= this.EvaluationDate && !isTargetDateFilled)
                            {
                                if (probability.ExpirationDate.CompareDateByDay(this.EvaluationDate) != 0)
                                {
                                    var probabilityAdd = new Probability();
                                    probabilityAdd.ExpirationDate = this.EvaluationDate;
                                    probabilityAdd.UpperTargetPrice =
                                                                        this.TargetPrice1;
                                    probabilityAdd.LowerTargetPrice =
                                                                        this.TargetPrice1;
                                    probabilityAdd.ProbAboveUpperTargetPrice =
                                                                        this.ProbabilityAboveTarget;
                                    probabilityAdd.ProbBelowLowerTargetPrice =
                                                                        this.ProbabilityBelowTarget;
                                    probabilityAdd.ProbBetweenTargetPrices = this.ProbabilityBetwTargets;
                                    probabilityAdd.IsTargetDate = true;
                                    probabilityAdd.IsExpiration = false;
                                    probabilities.Add(probabilityAdd);
                                    isTargetDateFilled = true;
                                }
                                else
                                {
                                    isTargetDateFilled = true;
                                }
                            }

                            double riseAbove =
                                this.DynamicCalculatorServices.GetResult(
                                    probability.ExpirationDate,
                                    this.TargetPrice1);
                            double riseAndRemain =
                                this.DynamicCalculatorServices.GetResult(
                                    probability.ExpirationDate,
                                    this.TargetPrice2);
                            // Same derivation as the watermark values. Results of 20 and 70 give
                            // 20 above, 30 below and 50 between.
                            double prob = riseAbove;
                            double probInvert = 100 - riseAndRemain;
                            double probBetweenTargetPrices = 100 - (prob + probInvert);
                                    
                            var probabilityUpdate = new Probability();
                            probabilityUpdate.ExpirationDate = probability.ExpirationDate;
                            probabilityUpdate.UpperTargetPrice =
                                                        this.TargetPrice1;
                            probabilityUpdate.LowerTargetPrice =
                                                        this.TargetPrice2;
                            probabilityUpdate.ProbAboveUpperTargetPrice =
                                                        prob;
                            probabilityUpdate.ProbBelowLowerTargetPrice =
                                                        probInvert;
                            probabilityUpdate.ProbBetweenTargetPrices =
                                                        probBetweenTargetPrices;
                            probabilityUpdate.IsExpiration = true;
                            if (probability.ExpirationDate.CompareDateByDay(this.EvaluationDate) == 0)
                            {
                                probabilityUpdate.IsTargetDate = true;
                            }

                            probabilities.Add(probabilityUpdate);
                        }
                    }

                    if (!isTargetDateFilled)
                    {
                        var probability = new Probability();
                        probability.ExpirationDate = this.EvaluationDate;
                        probability.UpperTargetPrice = this.TargetPrice1;
                        probability.LowerTargetPrice = this.TargetPrice1;
                        probability.ProbAboveUpperTargetPrice = 
                                              this.ProbabilityAboveTarget;
                        probability.ProbBelowLowerTargetPrice = this.ProbabilityBelowTarget;
                        probability.ProbBetweenTargetPrices = this.ProbabilityBetwTargets;
                        probability.IsTargetDate = true;
                        probabilities.Add(probability);
                        isTargetDateFilled = true;
                    }
                }

                // Rows that were not expirations in the old list, including an earlier summary
                // row, are dropped. A fresh summary row is added in their place.
                this.ProbabilitiesForExpirations = probabilities;                
            }
        }

        /// <summary>
        /// Keeps entries dated on or after today minus the given months, in their original order,
        /// in a new list so the master history is not shared. The caller must ensure
        /// MasterChartData is not null.
        /// </summary>
        private List<Ohlc> GetSelectedHistory(int months)
        {
            DateTime dateMin = DateTime.Today.AddMonths(-months);
            return new List<Ohlc>(this.MasterChartData.DataPointSeriesHistory.Where(cd => cd.Date >= dateMin));
        }

        /// <summary>
        /// This method clears the data in all the controls in view when need to reload the data.
        /// </summary>
        private void ClearChartData()
        {
            // A new empty chart object clears the bound chart. The availability flag is reset so a
            // new request starts without an error state.
            this.ProbabilityDataPoints = new ProbabilityChartData();
            this.IsProbCalcDataAvailable = true;
            
        }

        /// <summary>
        /// This method clears the Probability data in all the controls in view when need to reset the view.
        /// </summary>
        private void ClearProbabilityData()
        {
            // Null clears the table, and the table-dependent commands then stop recalculating
            // until a new response arrives.
            this.ProbabilitiesForExpirations = null;
            this.IsProbCalcDataAvailable = true;
        }

        /// <summary>
        /// This method assign default zeros to target values.
        /// </summary>
        private void ClearTargetValues()
        {
            // Zero targets also clear both availability flags and ShowT2 through the property
            // setters.
            this.FirstTarget = Math.Round(0.0000, 4);
            this.SecondTarget = Math.Round(0.0000, 4);
            this.TargetPrice1 = Math.Round(0.0000, 4);
            this.TargetPrice2 = Math.Round(0.0000, 4);
        }

        /// <summary>
        /// This method assign default settings.
        /// </summary>
        private void SetDefaults()
        {
            // Selects the period and band that match the stored preferences. A value with no match
            // yields null, which the setters ignore.
            this.SelectedHistoricalDataPeriod = this.HistoricalDataPeriods.FirstOrDefault(
                                                                h => 
                                                                h.NumberOfMonths == this.HistoricalDataPeriodUserPreference);
            this.SelectedStandardDeviations = this.StandardDeviations.FirstOrDefault(
                                        h => 
                                        h.NumberOfStandardDeviations == this.StandardDeviationsUserPreference);
        }            
    }
}
