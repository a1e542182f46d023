/*
 * Chart and probability-bar models for option analytics, plus the request that asks for chart
 * data. OptionAnalyticsChartRequest turns securities and settings into an argument dictionary
 * whose chartSeriesValues parts (today "_part", evaluation date "_part", "exp") are the same keys
 * OptionAnalyticsChart later uses to pick series out of ChartSeries. The chart keeps its axis
 * ranges in step with its series collection. It also keeps its lower and upper price-target bounds
 * in step with PriceTargetCollection, which relays both membership changes and per-item Value
 * changes. GainLossValue, PriceTarget and OptionAnalyticsChartSeries are the value holders these
 * pieces pass around.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows;
using Infragistics.Controls.Charts;
using Tellevex.Kali.Common.PAL;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Apart from XAxisRange and YAxisRange, the notifying setters here raise on every assignment,
    /// even when the value is unchanged.
    /// </summary>
    public class OptionAnalyticsChart : ObservableObject
    {
        private ObservableCollection<OptionAnalyticsChartSeries> _chartSeries;
        private string _underlyingSymbol;
        private double _vol180Day;
        private double _vol90Day;
        private double _vol60Day;
        private double _vol30Day;
        private AxisRange _xAxisRange;
        private AxisRange _yAxisRange;

        /// <summary>
        /// Static, so one args instance per property name serves every raise from every chart, and
        /// no new args object is built per notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs ChartSeriesPropertyChangedEventArgs
            = new PropertyChangedEventArgs("ChartSeries");

        private static readonly PropertyChangedEventArgs UnderlyingSymbolPropertyChangedEventArgs
            = new PropertyChangedEventArgs("UnderlyingSymbol");

        private static readonly PropertyChangedEventArgs Volatility180DayPropertyChangedEventArgs
            = new PropertyChangedEventArgs("Volatility180Day");

        private static readonly PropertyChangedEventArgs Volatility90DayPropertyChangedEventArgs
            = new PropertyChangedEventArgs("Volatility90Day");

        private static readonly PropertyChangedEventArgs Volatility60DayPropertyChangedEventArgs
            = new PropertyChangedEventArgs("Volatility60Day");

        private static readonly PropertyChangedEventArgs Volatility30DayPropertyChangedEventArgs
            = new PropertyChangedEventArgs("Volatility30Day");

        private static readonly PropertyChangedEventArgs MaxGainEventArges
            = new PropertyChangedEventArgs("MaxGain");

        private static readonly PropertyChangedEventArgs MaxLossEventArges
            = new PropertyChangedEventArgs("MaxLoss");

        private static readonly PropertyChangedEventArgs XAxisRangePropertyChangedArgs
            = new PropertyChangedEventArgs("XAxisRange");

        private static readonly PropertyChangedEventArgs YAxisRangePropertyChangedArgs
            = new PropertyChangedEventArgs("YAxisRange");

        private static readonly PropertyChangedEventArgs LowerBoundPropertyChangedArgs
            = new PropertyChangedEventArgs("LowerBound");

        private static readonly PropertyChangedEventArgs UpperBoundPropertyChangedArgs
            = new PropertyChangedEventArgs("UpperBound");
       
        private GainLossValue _maxGain;
        private GainLossValue _maxLoss;
        
        /// <summary>
        /// Series key of the expiration curve; OptionAnalyticsChartRequest asks for it as the last
        /// chartSeriesValues part.
        /// </summary>
        private const string Expiration = "exp";

        private PriceTarget _lowerBound;
        private PriceTarget _upperBound;

        public DalbeBex.Calculator.Calculator Data { get; set; }

        public GainLossValue MaxGain
        {
            get { return _maxGain; }
            set 
            { 
                _maxGain = value;
                RaisePropertyChanged(MaxGainEventArges);
            }
        }
        public GainLossValue MaxLoss
        {
            get { return _maxLoss; }
            set 
            { 
                _maxLoss = value;
                RaisePropertyChanged(MaxLossEventArges);
            }
        }
        public ObservableCollection<OptionAnalyticsChartSeries> ChartSeries
        {
            get { return _chartSeries; }
            set 
            {
                _chartSeries = value;
                RaisePropertyChanged(ChartSeriesPropertyChangedEventArgs);
            }
        }
        public string UnderlyingSymbol
        {
            get { return _underlyingSymbol; }
            set 
            { 
                _underlyingSymbol = value;
                RaisePropertyChanged(UnderlyingSymbolPropertyChangedEventArgs);
            }
        }
        public double Volatility180Day
        {
            get { return _vol180Day; }
            set 
            { 
                _vol180Day = value;
                RaisePropertyChanged(Volatility180DayPropertyChangedEventArgs);
            }
        }
        public double Volatility90Day
        {
            get { return _vol90Day; }
            set 
            { 
                _vol90Day = value;
                RaisePropertyChanged(Volatility90DayPropertyChangedEventArgs);
            }
        }
        public double Volatility60Day
        {
            get { return _vol60Day; }
            set 
            { 
                _vol60Day = value;
                RaisePropertyChanged(Volatility60DayPropertyChangedEventArgs);
            }
        }
        public double Volatility30Day
        {
            get { return _vol30Day; }
            set 
            { 
                _vol30Day = value;
                RaisePropertyChanged(Volatility30DayPropertyChangedEventArgs);
            }
        }
        public string TodaysDate { get; set; }
        public string EvalDate { get; set; }

        /// <summary>
        /// These lookups by SeriesValue return null when the collection is null or no series
        /// matches. They have no change notification of their own.
        /// </summary>
        public OptionAnalyticsChartSeries ExpirationSeries
        {
            get
            {
                if (_chartSeries == null) return null;
                return _chartSeries.FirstOrDefault(series => series.SeriesValue == Expiration);
            }
        }
        public OptionAnalyticsChartSeries EvalDateSeries
        {
            get
            {
                if (_chartSeries == null) return null;
                // The key is EvalDate followed by "_part", so EvalDate must hold the same text
                // that was sent as EvalDate in the chart request. With EvalDate null, the key is
                // just "_part".
                return _chartSeries.FirstOrDefault(series => series.SeriesValue == EvalDate + "_part");
            }
        }
        public OptionAnalyticsChartSeries TodaysDateSeries
        {
            get
            {
                if (_chartSeries == null) return null;
                return _chartSeries.FirstOrDefault(series => series.SeriesValue == TodaysDate + "_part");
            }
        }

        // A collection of explicit price targets.
        public PriceTargetCollection PriceTargets
        {
            get;
            private set;
        }

        // The lowest of the price targets.
        public PriceTarget LowerBound
        {
            get { return _lowerBound; }
            private set
            {
                _lowerBound = value;
                RaisePropertyChanged(LowerBoundPropertyChangedArgs);
            }
        }

        // The highest of the price targets.
        public PriceTarget UpperBound
        {
            get { return _upperBound; }
            private set
            {
                _upperBound = value;
                RaisePropertyChanged(UpperBoundPropertyChangedArgs);
            }
        }

        public AxisRange XAxisRange
        {
            get { return _xAxisRange; }
            set
            {
                // Compared with the default comparer for AxisRange, so a recomputed range equal to
                // the current one raises nothing.
                if (EqualityComparer<AxisRange>.Default.Equals(_xAxisRange, value))
                {
                    return;
                }
                _xAxisRange = value;
                RaisePropertyChanged(XAxisRangePropertyChangedArgs);
            }
        }
        public AxisRange YAxisRange
        {
            get { return _yAxisRange; }
            set
            {
                if (EqualityComparer<AxisRange>.Default.Equals(_yAxisRange, value))
                {
                    return;
                }
                _yAxisRange = value;
                RaisePropertyChanged(YAxisRangePropertyChangedArgs);
            }
        }

        /// <summary>
        /// X takes each point's X value and Y each point's Y value, across all series.
        /// </summary>
        private void UpdateAxisRanges()
        {
            XAxisRange = GetAxisRange(ChartSeries, x => x.X);
            YAxisRange = GetAxisRange(ChartSeries, x => x.Y);
        }

        public OptionAnalyticsChart()
        {
            _chartSeries = new ObservableCollection<OptionAnalyticsChartSeries>();
            // Attached only to the collection created here. Any CollectionChanged event on it
            // recomputes both axis ranges, while edits to an existing series' Points do not.
            _chartSeries.CollectionChanged += (sender, args) => UpdateAxisRanges();

            PriceTargets = new PriceTargetCollection();
            // Both events lead to UpdatePriceTargetBounds, so the bounds follow added and removed
            // targets as well as Value edits on any held target.
            PriceTargets.CollectionChanged += OnPriceTargetsCollectionChanged;
            PriceTargets.ItemsUpdated += OnPriceTargetItemUpdated;
        }

        #region Price Target
        private void OnPriceTargetItemUpdated(object sender, EventArgs e)
        {
            UpdatePriceTargetBounds();
        }

        private void OnPriceTargetsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdatePriceTargetBounds();
        }

        // Search the sorted sequence of price targets for a lower and upper bound.
        private void UpdatePriceTargetBounds()
        {
            // Example: targets valued 5, 2 and 8 give LowerBound 2 and UpperBound 8. A single
            // target is both bounds, and an empty collection sets both to null. Each call raises
            // both notifications even when a bound is unchanged.
            var orderedTargets = PriceTargets.OrderBy(x => x.Value);
            LowerBound = orderedTargets.FirstOrDefault();
            UpperBound = (PriceTargets.Count == 0) ? orderedTargets.FirstOrDefault() : orderedTargets.LastOrDefault();
        }
        #endregion
        /// <summary>
        /// Empty series list: the infinity sentinels survive and both ends become NaN. Series
        /// values {1,5} and {3,9} give range 1 to 9. A series with no points is skipped.
        /// </summary>
        private static AxisRange GetAxisRange(ObservableCollection<OptionAnalyticsChartSeries> chartSeries, Func<Point, double> selector)
        {
            // The appended infinity lets Min and Max run on an otherwise empty sequence without
            // throwing; the check below turns an infinite result into NaN.
            var min = chartSeries.Where(series => series.Points.Count > 0).Select(series => series.Points.Min(selector)).Concat(new double[] { double.PositiveInfinity }).Min();
            var max = chartSeries.Where(series => series.Points.Count > 0).Select(series => series.Points.Max(selector)).Concat(new double[] { double.NegativeInfinity }).Max();

            return new AxisRange(double.IsInfinity(min) ? double.NaN : min,
                                 double.IsInfinity(max) ? double.NaN : max);
        }
    }
    /// <summary>
    /// Immutable pair of a GainLossType and an optional value. The one-argument constructor stores
    /// NaN, while default(GainLossValue) holds a null Value, so "no value" can appear in either
    /// form.
    /// </summary>
    public struct GainLossValue
    {
        public GainLossValue(GainLossType type)
        {
            this._type = type;
            this._value = Double.NaN;
        }

        public GainLossValue(GainLossType type, double value)
        {
            this._type = type;
            this._value = value;
        }

        readonly private GainLossType _type;
        public GainLossType Type
        {
            get { return this._type; }
        }

        private readonly double? _value;
        public double? Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Joins type and value with a colon; a null Value prints nothing after the colon.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}", _type, Value);
        }
    }

    // This type is a helper for the way the Infragistics chart control will 
    // determine what portion of the data set it displays - axis ranges. 
    // By having a type specifically for the purpose of setting the bounds of 
    // the axis range, we can point a XYMarker at a price target to visualize gains and losses.
    public class PriceTarget : ObservableObject
    {
        private double _value;

        public PriceTarget(double value)
        {
            _value = value;
        }

        public double Value
        {
            get { return _value; }
            set
            {
                // double.Epsilon is the smallest positive double, so nearly any different value
                // counts as a change. If either value is NaN the comparison is false, and the new
                // value is neither stored nor announced.
                if (Math.Abs(_value - value) > double.Epsilon)
                {
                    _value = value;
                    RaisePropertyChanged(ValueChangedEventArgs);
                }
            }
        }

        private static readonly PropertyChangedEventArgs ValueChangedEventArgs = new PropertyChangedEventArgs("Value");
    }

    /// <summary>
    /// ObservableCollection with an extra ItemsUpdated event, raised when targets are attached and
    /// whenever a held target raises PropertyChanged.
    /// </summary>
    public class PriceTargetCollection : ObservableCollection<PriceTarget>
    {
        public event EventHandler ItemsUpdated;

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Move is left out, so reordering neither rewires handlers nor raises ItemsUpdated
            // from here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Remove property change listeners from the items no longer in the collection.
                if (e.OldItems != null)
                {
                    foreach (INotifyPropertyChanged item in e.OldItems)
                    {
                        item.PropertyChanged -= OnPropertyChanged;
                    }
                }

                // Add property change listeners from the items now in the collection.
                AttachPropertyChangeListeners(e.NewItems);
            }

            // The base call comes after the listener work, so subscribers get ItemsUpdated before
            // CollectionChanged. The chart therefore recomputes its bounds for each attached item
            // and once more for the change itself.
            base.OnCollectionChanged(e);
        }

        private void AttachPropertyChangeListeners(System.Collections.IEnumerable items)
        {
            if (items == null)
            {
                return;
            }

            // Each item is cast to INotifyPropertyChanged. ItemsUpdated is raised once per
            // attached item, so adding one target raises it once.
            foreach (INotifyPropertyChanged item in items)
            {
                item.PropertyChanged += OnPropertyChanged;
                RaiseOnItemsUpdated();
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseOnItemsUpdated();
        }

        private void RaiseOnItemsUpdated()
        {
            if (ItemsUpdated != null)
            {
                ItemsUpdated(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// One curve of the chart: its Points feed GetAxisRange, and SeriesValue is the key the chart's
    /// series lookups match on.
    /// </summary>
    public class OptionAnalyticsChartSeries : ObservableObject
    {
        private int _id;
        private ObservableCollection<Point> _points;
        private int _volatilityShift;
        private DateTime _date;
        private int _rateShift;
        private int _daysToExp;
        private bool _byPosition;

        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        public ObservableCollection<Point> Points
        {
            get { return _points; }
            set
            {
                _points = value;
                RaisePropertyChanged("Points");
            }
        }
        public int VolatilityShift
        {
            get { return _volatilityShift; }
            set
            {
                _volatilityShift = value;
                RaisePropertyChanged("VolatilityShift");
            }
        }
        public DateTime SeriesDate
        {
            get { return _date; }
            set
            {
                _date = value;
                RaisePropertyChanged("SeriesDate");
            }
        }
        public int RateShift
        {
            get { return _rateShift; }
            set
            {
                _rateShift = value;
                RaisePropertyChanged("RateShift");
            }
        }
        public int DaysToExpiration
        {
            get { return _daysToExp; }
            set
            {
                _daysToExp = value;
                RaisePropertyChanged("DaysToExpiration");
            }
        }
        public bool ByPosition
        {
            get { return _byPosition; }
            set
            {
                _byPosition = value;
                RaisePropertyChanged("ByPosition");
            }
        }

        /// <summary>
        /// Plain auto-property without notification; the chart matches it against "exp" and against
        /// date text followed by "_part".
        /// </summary>
        public string SeriesValue { get; set; }

        public OptionAnalyticsChartSeries()
        {
            // Starts with an empty point list, so GetAxisRange can read Points.Count on a new
            // series and skip it.
            _points = new ObservableCollection<Point>();
        }
    }

    /// <summary>
    /// Builds the argument dictionary for a chart call. SYM, SYMTYPE and CHTTYPE are added as
    /// properties are set, and OPTIONAL is added when GetArgument runs, all via Dictionary.Add.
    /// Each key can therefore be written once per instance: set Securities and ChartType once each,
    /// and call GetArgument once.
    /// </summary>
    public class OptionAnalyticsChartRequest
    {
        private Dictionary<string, object> _arguments; 

        private List<Security> _securities;
        private OptionAnalyticsChartType _chartType;
        public List<Security> Securities 
        {
            get { return _securities; }
            set 
            {
                _securities = value;   
                // The list is read right away, so securities added to it afterwards do not reach
                // the recorded arguments.
                LoadSecurities();
            }
        }
        public OptionAnalyticsChartType ChartType
        {
            get { return _chartType; }
            set 
            { 
                _chartType = value;
                // Stores the enum value itself as the object, not its text.
                _arguments.Add("CHTTYPE", _chartType);
            }
        }
        public OptionAnalyticsChartSeriesType SeriesType { get; set; }
        public string Quantity { get; set; }
        public string Prices { get; set; }
        public string EvalDate { get; set; } // eg. 03/03/2011
        public string TodaysDate { get; set; }
        public string Volatility { get; set; }
        public string VolPercent { get; set; } // eg. 0 for current.  NOTE: without the '%' sign
        public bool ExcludeExpiredOption { get; set; }

        public OptionAnalyticsChartRequest()
        {
            _securities = new List<Security>();
            _arguments = new Dictionary<string, object>();
        }

        public Dictionary<string, object> GetArgument()
        {
            StringBuilder strBldr = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(Quantity))
            {
                strBldr.AppendFormat("&quantities={0}", Quantity);
            }
            if (!string.IsNullOrWhiteSpace(EvalDate) && !string.IsNullOrWhiteSpace(TodaysDate))
            {
                // Written only when both dates are set. With TodaysDate "T" and EvalDate "E" this
                // appends "&chartSeriesValues=T_part;E_part;exp&chartSeriesType=Date", which are
                // the keys TodaysDateSeries, EvalDateSeries and ExpirationSeries search for.
                strBldr.AppendFormat("&chartSeriesValues={0}_part;{1}_part;exp&chartSeriesType=Date", TodaysDate, EvalDate);
            }
            if (!string.IsNullOrWhiteSpace(Prices))
            {
                strBldr.AppendFormat("&prices={0}", Prices);
            }
            if (!string.IsNullOrWhiteSpace(Volatility))
            {
                strBldr.AppendFormat("&volatility={0}", Volatility);
            }
            if (!string.IsNullOrWhiteSpace(VolPercent))
            {
                strBldr.AppendFormat("&volatilityChange={0}", VolPercent);
            }
            // ensure excludeExpired=False for todays date / excludeExpired=[user prefs]
            strBldr.AppendFormat("&excludeExpired=False;{0};False", this.ExcludeExpiredOption);            
            // The excludeExpired part is always written, with one value per series in the same
            // order and the user flag only in the middle; ExcludeExpiredOption true gives
            // "&excludeExpired=False;True;False". The extRsp part is likewise unconditional.
            strBldr.Append("&extRsp=true");
            
            // Every part starts with "&", so the OPTIONAL text can follow other query parameters
            // directly. With no optional property set, it still holds the excludeExpired and
            // extRsp parts.
            _arguments.Add("OPTIONAL", strBldr.ToString());
            
            return _arguments;
        }

        private void LoadSecurities()
        {
            List<string> symbols = new List<string>();
            List<string> symbolTypes = new List<string>();
            // Securities of any other type are skipped, so the two lists stay aligned by index.
            foreach (Security security in _securities)
            {
                switch (security.Type)
                {
                    case SecurityType.Stock:
                        symbols.Add(security.Symbol);
                        symbolTypes.Add("S");
                        break;
                    case SecurityType.Index:
                        symbols.Add(security.Symbol);
                        symbolTypes.Add("I");
                        break;
                    case SecurityType.Option:
                        symbols.Add(security.Symbol);
                        symbolTypes.Add("O");
                        break;
                }
            }
            // Example: a stock "X" followed by an option "Y" gives SYM "X,Y" and SYMTYPE "S,O". If
            // no security matched, neither key is added.
            if (symbols.Count > 0)
            {
                string syms = string.Join(",", symbols.ToArray());
                string symtypes = string.Join(",", symbolTypes.ToArray());
                _arguments.Add("SYM", syms);
                _arguments.Add("SYMTYPE", symtypes);
            }
        }
    }

	/// <summary>
	/// Only the three percentages raise notifications; the price stops, the value list and Data are
	/// plain properties.
	/// </summary>
	public class OptionAnalyticsProbabilityBarData : ObservableObject
	{
        private double _abovePct;
        private double _betweenPct;
        private double _belowPct;

        public DalbeBex.Calculator.Calculator Data { get; set; }

        public double AbovePct
        {
            get { return _abovePct; }
            set 
            {
                // Exact comparison, so only a real change raises; NaN never equals NaN, so
                // assigning NaN again raises each time.
                if (_abovePct != value)
                {
                    _abovePct = value;
                    RaisePropertyChanged(AbovePctChangedEventArgs);
                }
            }
        }
        public double BetweenPct
        {
            get { return _betweenPct; }
            set
            {
                if (_betweenPct != value)
                {
                    _betweenPct = value;
                    RaisePropertyChanged(BetweenPctChangedEventArgs);
                }
            }
        }
        public double BelowPct
        {
            get { return _belowPct; }
            set 
            {
                if (_belowPct != value)
                {
                    _belowPct = value;
                    RaisePropertyChanged(BelowPctChangedEventArgs);
                }
            }
        }

        public List<double> ProbPercentValues { get; set; }
        public double PriceStopA { get; set; }
        public double PriceStopB { get; set; }
        public double PriceStopC { get; set; }
        public double PriceStopD { get; set; }
        public double PriceStopE { get; set; }
        public double PriceStopF { get; set; }
        
        private static readonly PropertyChangedEventArgs AbovePctChangedEventArgs
            = new PropertyChangedEventArgs("AbovePct");

        private static readonly PropertyChangedEventArgs BetweenPctChangedEventArgs
            = new PropertyChangedEventArgs("BetweenPct");

        private static readonly PropertyChangedEventArgs BelowPctChangedEventArgs
            = new PropertyChangedEventArgs("BelowPct");
	}
}
