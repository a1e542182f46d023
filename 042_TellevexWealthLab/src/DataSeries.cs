using System;
using System.Collections.Generic;

namespace Tellevex.WealthLab
{
    /// <summary>
    /// One double value per bar of the Bars it belongs to, read and written by bar index. The
    /// dates are the bars' own list, so a series and its bars always agree on them. Values before
    /// FirstValidBar are 0 and carry no meaning; indicators start their own FirstValidBar from
    /// their source's.
    /// </summary>
    public class DataSeries
    {
        private readonly List<double> _values;
        private readonly Bars _bars;
        private int _lastValidBar;
        private bool _lastValidBarSet;

        /// <summary>
        /// A series of zeros, one per bar (synthetic bars included).
        /// </summary>
        public DataSeries(Bars bars, string description)
        {
            _bars = bars;
            _values = new List<double>();
            this.Description = description;
            int count = bars == null ? 0 : bars.Count;
            for (int bar = 0; bar < count; bar++)
            {
                _values.Add(0.0);
            }
        }

        /// <summary>
        /// A series of zeros as long as the source, on the same bars, starting where the source
        /// starts and ending where an explicitly limited source ends.
        /// </summary>
        public DataSeries(DataSeries source, string description)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            _bars = source._bars;
            _values = new List<double>(source.Count);
            this.Description = description;
            for (int bar = 0; bar < source.Count; bar++)
            {
                _values.Add(0.0);
            }
            this.FirstValidBar = source.FirstValidBar;
            if (source._lastValidBarSet)
            {
                this.LastValidBar = source._lastValidBar;
            }
        }

        internal Bars Bars
        {
            get { return _bars; }
        }

        /// <summary>
        /// Type, source and parameters of an indicator, checked before a cached one is reused.
        /// </summary>
        internal string CacheSignature { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Description with the name of the indicator it belongs to, set by the chart for its
        /// legend.
        /// </summary>
        public string FullDescription { get; set; }

        public int Count
        {
            get { return _values.Count; }
        }

        public double this[int bar]
        {
            get { return _values[bar]; }
            set { _values[bar] = value; }
        }

        public IList<DateTime> Date
        {
            get { return _bars != null ? _bars.Date : (IList<DateTime>)new DateTime[0]; }
        }

        public BarDataScale DataScale
        {
            get { return _bars != null ? _bars.DataScale : default(BarDataScale); }
        }

        /// <summary>
        /// First bar holding a meaningful value; bars before it are not drawn.
        /// </summary>
        public int FirstValidBar { get; set; }

        /// <summary>
        /// Last bar to draw. Unless set, it is the last bar that is not NaN, and -1 for an empty or
        /// all-NaN series.
        /// </summary>
        public int LastValidBar
        {
            get
            {
                if (_lastValidBarSet)
                {
                    return _lastValidBar;
                }
                for (int bar = _values.Count - 1; bar >= 0; bar--)
                {
                    if (!double.IsNaN(_values[bar]))
                    {
                        return bar;
                    }
                }
                return -1;
            }
            set
            {
                _lastValidBar = value;
                _lastValidBarSet = true;
            }
        }

        /// <summary>
        /// Set on companion lines (signal, histogram) that the chart draws without a value label.
        /// </summary>
        public bool SuppressLabels { get; set; }

        /// <summary>
        /// Largest value from FirstValidBar on, NaN ignored; 0 when there is none.
        /// </summary>
        public double MaxValue
        {
            get
            {
                double max = double.NaN;
                for (int bar = Math.Max(FirstValidBar, 0); bar < _values.Count; bar++)
                {
                    if (!double.IsNaN(_values[bar]) && (double.IsNaN(max) || _values[bar] > max))
                    {
                        max = _values[bar];
                    }
                }
                return double.IsNaN(max) ? 0.0 : max;
            }
        }

        /// <summary>
        /// Smallest value from FirstValidBar on, NaN ignored; 0 when there is none.
        /// </summary>
        public double MinValue
        {
            get
            {
                double min = double.NaN;
                for (int bar = Math.Max(FirstValidBar, 0); bar < _values.Count; bar++)
                {
                    if (!double.IsNaN(_values[bar]) && (double.IsNaN(min) || _values[bar] < min))
                    {
                        min = _values[bar];
                    }
                }
                return double.IsNaN(min) ? 0.0 : min;
            }
        }

        public void SetDescription(string description)
        {
            this.Description = description;
        }

        /// <summary>
        /// The description as it appears inside another series' description, e.g. "Close," for
        /// "EMA(Close,20,Modern)".
        /// </summary>
        public string GetDescriptionAsSource(bool appendSeparator)
        {
            return (Description ?? string.Empty) + (appendSeparator ? "," : string.Empty);
        }

        /// <summary>
        /// Appends a copy of the last value (0 for an empty series), keeping the series as long as
        /// bars that just grew by one.
        /// </summary>
        public void DuplicateLast()
        {
            _values.Add(_values.Count > 0 ? _values[_values.Count - 1] : 0.0);
        }

        /// <summary>
        /// Removes the value at the bar; later values move one bar back.
        /// </summary>
        public void Delete(int bar)
        {
            _values.RemoveAt(bar);
        }

        internal void Add(double value)
        {
            _values.Add(value);
        }

        internal void RemoveLast(int count)
        {
            _values.RemoveRange(_values.Count - count, count);
        }

        public override string ToString()
        {
            return Description;
        }

        #region Operators

        /// <summary>
        /// Applies the operation bar by bar over the shorter of the two series. The result starts
        /// at the later FirstValidBar and ends at the earlier explicit LastValidBar.
        /// </summary>
        private static DataSeries Combine(DataSeries left, DataSeries right, string op, Func<double, double, double> func)
        {
            if (left == null || right == null)
            {
                throw new ArgumentNullException(left == null ? "left" : "right");
            }
            var result = new DataSeries(left._bars, "(" + left.Description + op + right.Description + ")");
            int count = Math.Min(left.Count, right.Count);
            result.Resize(count);
            for (int bar = 0; bar < count; bar++)
            {
                result[bar] = func(left[bar], right[bar]);
            }
            result.FirstValidBar = Math.Max(left.FirstValidBar, right.FirstValidBar);
            if (left._lastValidBarSet || right._lastValidBarSet)
            {
                result.LastValidBar = Math.Min(left._lastValidBarSet ? left._lastValidBar : count - 1,
                                               right._lastValidBarSet ? right._lastValidBar : count - 1);
            }
            return result;
        }

        private static DataSeries Combine(DataSeries source, string description, Func<double, double> func)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            var result = new DataSeries(source, description);
            for (int bar = 0; bar < source.Count; bar++)
            {
                result[bar] = func(source[bar]);
            }
            return result;
        }

        private void Resize(int count)
        {
            if (_values.Count > count)
            {
                _values.RemoveRange(count, _values.Count - count);
            }
            while (_values.Count < count)
            {
                _values.Add(0.0);
            }
        }

        private static double Divide(double numerator, double denominator)
        {
            // A zero denominator gives 0 rather than an infinity that would break the scaling.
            return denominator == 0.0 ? 0.0 : numerator / denominator;
        }

        public static DataSeries operator +(DataSeries left, DataSeries right)
        {
            return Combine(left, right, "+", (a, b) => a + b);
        }

        public static DataSeries operator -(DataSeries left, DataSeries right)
        {
            return Combine(left, right, "-", (a, b) => a - b);
        }

        public static DataSeries operator *(DataSeries left, DataSeries right)
        {
            return Combine(left, right, "*", (a, b) => a * b);
        }

        public static DataSeries operator /(DataSeries left, DataSeries right)
        {
            return Combine(left, right, "/", Divide);
        }

        public static DataSeries operator +(DataSeries source, double value)
        {
            return Combine(source, "(" + source.Description + "+" + value + ")", a => a + value);
        }

        public static DataSeries operator +(double value, DataSeries source)
        {
            return Combine(source, "(" + value + "+" + source.Description + ")", a => value + a);
        }

        public static DataSeries operator -(DataSeries source, double value)
        {
            return Combine(source, "(" + source.Description + "-" + value + ")", a => a - value);
        }

        public static DataSeries operator -(double value, DataSeries source)
        {
            return Combine(source, "(" + value + "-" + source.Description + ")", a => value - a);
        }

        public static DataSeries operator *(DataSeries source, double value)
        {
            return Combine(source, "(" + source.Description + "*" + value + ")", a => a * value);
        }

        public static DataSeries operator *(double value, DataSeries source)
        {
            return Combine(source, "(" + value + "*" + source.Description + ")", a => value * a);
        }

        public static DataSeries operator /(DataSeries source, double value)
        {
            return Combine(source, "(" + source.Description + "/" + value + ")", a => Divide(a, value));
        }

        public static DataSeries operator /(double value, DataSeries source)
        {
            return Combine(source, "(" + value + "/" + source.Description + ")", a => Divide(value, a));
        }

        /// <summary>
        /// Shifts the values forward (later) by the given number of bars: bar i gets the value of
        /// bar i - bars. Used to project a line into the synthetic bars, e.g. the Ichimoku cloud.
        /// </summary>
        public static DataSeries operator >>(DataSeries source, int bars)
        {
            var result = new DataSeries(source, source.Description + ">>" + bars);
            for (int bar = bars; bar < source.Count; bar++)
            {
                result[bar] = source[bar - bars];
            }
            result.FirstValidBar = Math.Min(source.FirstValidBar + bars, source.Count);
            if (source._lastValidBarSet)
            {
                result.LastValidBar = Math.Min(source._lastValidBar + bars, source.Count - 1);
            }
            return result;
        }

        /// <summary>
        /// Shifts the values back (earlier) by the given number of bars: bar i gets the value of
        /// bar i + bars; the last bars, which have no source value, end the valid range.
        /// </summary>
        public static DataSeries operator <<(DataSeries source, int bars)
        {
            var result = new DataSeries(source, source.Description + "<<" + bars);
            for (int bar = 0; bar + bars < source.Count; bar++)
            {
                result[bar] = source[bar + bars];
            }
            result.FirstValidBar = Math.Max(source.FirstValidBar - bars, 0);
            int last = (source._lastValidBarSet ? source._lastValidBar : source.Count - 1) - bars;
            if (last < 0)
            {
                // Shifted past the start: no bar keeps a value.
                result.FirstValidBar = source.Count;
                last = -1;
            }
            result.LastValidBar = last;
            return result;
        }

        #endregion
    }
}
