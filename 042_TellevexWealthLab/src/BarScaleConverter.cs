using System;
using System.Collections.Generic;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab
{
    /// <summary>
    /// Compresses bars to a coarser scale and lines a series of one symbol up with the bars of
    /// another. Compressed bars take the first open, the highest high, the lowest low, the last
    /// close and the summed volume of the bars they cover, and are stamped with the last covered
    /// bar's date (intraday: the end of their interval). Synthetic bars are not compressed.
    /// </summary>
    public static class BarScaleConverter
    {
        private static readonly TimeSpan MarketOpen = new TimeSpan(9, 30, 0);
        private static readonly DateTime FirstMonday = new DateTime(1900, 1, 1);

        /// <summary>
        /// Compresses intraday bars to a multiple of their interval, e.g. 15-minute bars to
        /// 45-minute bars. Intervals are counted from the 9:30 open of each day.
        /// </summary>
        public static Bars ToIntradayCompressed(Bars bars, BarScaleType scale, int barInterval)
        {
            if (bars == null)
            {
                throw new ArgumentNullException("bars");
            }
            if (barInterval <= 0)
            {
                throw new ArgumentOutOfRangeException("barInterval", "The bar interval must be positive.");
            }
            int minutes = BarDataScale.MinutesPerBar(new BarDataScale(scale, barInterval));
            return Compress(bars, bars.CreateEmptyCopy(scale, barInterval), date =>
            {
                var sinceOpen = (date - date.Date.Add(MarketOpen)).TotalMinutes;
                var end = Math.Ceiling(sinceOpen / minutes) * minutes;
                return date.Date.Add(MarketOpen).AddMinutes(end);
            }, true);
        }

        /// <summary>
        /// One bar per day, stamped with the day (midnight).
        /// </summary>
        public static Bars ToDaily(Bars bars)
        {
            if (bars == null)
            {
                throw new ArgumentNullException("bars");
            }
            return Compress(bars, bars.CreateEmptyCopy(BarScaleType.Daily, 0), date => date.Date, true);
        }

        /// <summary>
        /// The bars at the target scale, or the same bars when they already have it. Throws when
        /// the scale cannot be reached (see BarDataScale.CanConvertTo).
        /// </summary>
        public static Bars ConvertTo(Bars bars, BarDataScale scale)
        {
            if (bars == null)
            {
                throw new ArgumentNullException("bars");
            }
            if (bars.DataScale == scale)
            {
                return bars;
            }
            if (!bars.DataScale.CanConvertTo(scale))
            {
                throw new ArgumentException(string.Format("Bars at {0} cannot be converted to {1}.", bars.DataScale, scale));
            }
            if (scale.IsIntraday)
            {
                return ToIntradayCompressed(bars, scale.Scale, scale.BarInterval);
            }
            var source = bars.IsIntraday ? ToDaily(bars) : bars;
            Func<DateTime, DateTime> period;
            switch (scale.Scale)
            {
                case BarScaleType.Weekly:
                    period = date => MondayOf(date);
                    break;
                case BarScaleType.BiWeekly:
                    period = date => FirstMonday.AddDays(((int)(MondayOf(date) - FirstMonday).TotalDays / 14) * 14);
                    break;
                case BarScaleType.Monthly:
                    period = date => new DateTime(date.Year, date.Month, 1);
                    break;
                case BarScaleType.Quarterly:
                    period = date => new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1);
                    break;
                case BarScaleType.Yearly:
                    period = date => new DateTime(date.Year, 1, 1);
                    break;
                default:
                    period = date => date.Date;
                    break;
            }
            return Compress(source, source.CreateEmptyCopy(scale.Scale, scale.BarInterval), period, false);
        }

        private static DateTime MondayOf(DateTime date)
        {
            return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }

        /// <summary>
        /// Groups consecutive actual bars by their period key. With stampWithKey the compressed bar
        /// gets the key as its date; otherwise the date of the last bar in the group.
        /// </summary>
        private static Bars Compress(Bars source, Bars target, Func<DateTime, DateTime> periodOf, bool stampWithKey)
        {
            int count = source.CountActual;
            int bar = 0;
            while (bar < count)
            {
                var key = periodOf(source.Date[bar]);
                double open = source.Open[bar], high = source.High[bar], low = source.Low[bar];
                double close = source.Close[bar], volume = source.Volume[bar];
                var date = source.Date[bar];
                bar++;
                while (bar < count && periodOf(source.Date[bar]) == key)
                {
                    high = Math.Max(high, source.High[bar]);
                    low = Math.Min(low, source.Low[bar]);
                    close = source.Close[bar];
                    volume += source.Volume[bar];
                    date = source.Date[bar];
                    bar++;
                }
                target.Add(stampWithKey ? key : date, open, high, low, close, volume);
            }
            return target;
        }

        /// <summary>
        /// The series on the target bars: each target bar takes the value of the last source bar
        /// at or before its date, and 0 before the source begins. When either side is daily or
        /// coarser, only the days are compared.
        /// </summary>
        public static DataSeries Synchronize(DataSeries source, Bars target)
        {
            if (source == null || target == null)
            {
                throw new ArgumentNullException(source == null ? "source" : "target");
            }
            var result = new DataSeries(target, source.Description);
            var sourceDates = source.Date;
            bool byDay = !target.IsIntraday || !source.DataScale.IsIntraday;
            int sourceCount = Math.Min(source.Count, sourceDates.Count);
            int sourceBar = -1;
            for (int bar = 0; bar < target.Count; bar++)
            {
                var date = byDay ? target.Date[bar].Date : target.Date[bar];
                while (sourceBar + 1 < sourceCount &&
                       (byDay ? sourceDates[sourceBar + 1].Date : sourceDates[sourceBar + 1]) <= date)
                {
                    sourceBar++;
                }
                result[bar] = sourceBar >= 0 ? source[sourceBar] : 0.0;
            }
            return result;
        }

        /// <summary>
        /// The bars of another symbol lined up with the target bars, series by series (see the
        /// DataSeries overload); the dates are the target's.
        /// </summary>
        public static Bars Synchronize(Bars source, Bars target)
        {
            if (source == null || target == null)
            {
                throw new ArgumentNullException(source == null ? "source" : "target");
            }
            var result = source.CreateEmptyCopy(target.Scale, target.BarInterval);
            var open = Synchronize(source.Open, target);
            var high = Synchronize(source.High, target);
            var low = Synchronize(source.Low, target);
            var close = Synchronize(source.Close, target);
            var volume = Synchronize(source.Volume, target);
            for (int bar = 0; bar < target.Count; bar++)
            {
                result.Add(target.Date[bar], open[bar], high[bar], low[bar], close[bar], volume[bar]);
            }
            return result;
        }
    }
}
