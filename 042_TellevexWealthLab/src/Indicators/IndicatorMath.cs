using System;
using System.Runtime.CompilerServices;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Shared steps of the indicator calculations: parameter checks, the bars cache, and the
    /// moving sums the formulas are built from.
    /// </summary>
    internal static class IndicatorMath
    {
        internal static void CheckPeriod(int period, string name)
        {
            if (period < 1)
            {
                throw new ArgumentOutOfRangeException(name, period, "The period must be at least 1.");
            }
        }

        internal static void CheckSource(object source, string name)
        {
            if (source == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Returns the series cached in the bars under the description when it was made by the
        /// same indicator from the same inputs; otherwise creates it and caches it there. The
        /// chart removes entries by description when it recalculates.
        /// </summary>
        internal static T Cached<T>(Bars bars, string description, string signature, Func<T> create) where T : DataSeries
        {
            DataSeries cached;
            if (bars != null && bars.Cache.TryGetValue(description, out cached) && cached is T &&
                cached.CacheSignature == signature)
            {
                return (T)cached;
            }
            var series = create();
            series.CacheSignature = signature;
            if (bars != null)
            {
                bars.Cache[description] = series;
            }
            return series;
        }

        private static readonly ConditionalWeakTable<object, object> Ids = new ConditionalWeakTable<object, object>();
        private static long _lastId;

        /// <summary>
        /// Identifies one input object inside a cache signature: each object gets its own number
        /// for as long as it lives.
        /// </summary>
        internal static string Id(object value)
        {
            if (value == null)
            {
                return "null";
            }
            return "#" + Ids.GetValue(value, key => System.Threading.Interlocked.Increment(ref _lastId));
        }

        /// <summary>
        /// Simple moving average of values[from..] over period; result bars before
        /// from + period - 1 stay 0. Returns the first valid bar.
        /// </summary>
        internal static int Sma(Func<int, double> value, int count, int from, int period, Action<int, double> set)
        {
            int first = from + period - 1;
            double sum = 0.0;
            for (int bar = from; bar < count; bar++)
            {
                sum += value(bar);
                if (bar - period >= from)
                {
                    sum -= value(bar - period);
                }
                if (bar >= first)
                {
                    set(bar, sum / period);
                }
            }
            return first;
        }

        /// <summary>
        /// Wilder's smoothing: seeded with the mean of the first period values from "from", then
        /// avg = (avg * (period - 1) + value) / period. Returns the first valid bar.
        /// </summary>
        internal static int Wilder(Func<int, double> value, int count, int from, int period, Action<int, double> set)
        {
            int first = from + period - 1;
            if (first >= count)
            {
                return first;
            }
            double sum = 0.0;
            for (int bar = from; bar <= first; bar++)
            {
                sum += value(bar);
            }
            double average = sum / period;
            set(first, average);
            for (int bar = first + 1; bar < count; bar++)
            {
                average = (average * (period - 1) + value(bar)) / period;
                set(bar, average);
            }
            return first;
        }

        /// <summary>
        /// Exponential moving average with k = 2 / (period + 1), seeded with the simple average of
        /// the first period values. Returns the first valid bar.
        /// </summary>
        internal static int Ema(Func<int, double> value, int count, int from, int period, Action<int, double> set)
        {
            int first = from + period - 1;
            if (first >= count)
            {
                return first;
            }
            double k = 2.0 / (period + 1);
            double sum = 0.0;
            for (int bar = from; bar <= first; bar++)
            {
                sum += value(bar);
            }
            double average = sum / period;
            set(first, average);
            for (int bar = first + 1; bar < count; bar++)
            {
                average += k * (value(bar) - average);
                set(bar, average);
            }
            return first;
        }

        internal static double TrueRange(Bars bars, int bar)
        {
            double high = bars.High[bar], low = bars.Low[bar];
            if (bar == 0)
            {
                return high - low;
            }
            double previousClose = bars.Close[bar - 1];
            return Math.Max(high, previousClose) - Math.Min(low, previousClose);
        }

        internal static double TypicalPrice(Bars bars, int bar)
        {
            return (bars.High[bar] + bars.Low[bar] + bars.Close[bar]) / 3.0;
        }

        internal static double Divide(double numerator, double denominator)
        {
            return denominator == 0.0 ? 0.0 : numerator / denominator;
        }
    }
}
