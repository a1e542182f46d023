/*
 * Merges streamed bars into a Bars series in place, either extending its last actual bar or
 * appending a new one, depending on which bar period the tick's time falls in. Process is the
 * single entry point. It rejects ticks for another symbol, out-of-order ticks and, unless extended
 * hours apply, ticks outside market hours. Incoming volume is treated as a running daily total,
 * and only the increase since the previous tick is added. Timestamp and volume state reset
 * whenever a different Bars instance is passed in.
 */
using System;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Models;
using System.Linq;
using Tellevex.WealthLab.Chart.Extensions;
using Math = System.Math;

namespace Tellevex.AdvancedChart
{
    public class StreamingDataProcessor
    {
        /// <summary>
        /// A value of -1 marks that no tick has been seen since the last reset. The next tick sets
        /// the baseline and contributes zero volume.
        /// </summary>
        private double _totalDailyVolume = -1;
        private DateTime _lastTimeStamp = DateTime.MinValue;
        private const int IndexSymbolVolumeDividedBy = 100;
        private Bars _lastBars;

        public DateTime LastTimestamp
        {
            get { return _lastTimeStamp; }
        }

        public bool Process(string symbol, Bar bar, Bars bars, bool isExtendedHourEnabled)
        {
            // The symbol comparison is case-sensitive.
            if (bars == null || bars.Symbol != symbol)
            {
                return false;
            }

            if (_lastBars != bars)
            {
                Reset();
            }
            _lastBars = bars;

            var timestamp = bar.TimeStamp;

            // Ticks older than the last accepted one are dropped; equal timestamps pass.
            if (timestamp < _lastTimeStamp)
            {
                return false;
            }

            bool isIndex = bars.SymbolInfo.SecurityType == SecurityType.Index;
            // Volume is computed and _lastTimeStamp advanced before the market-hours check.
            // Skipped ticks therefore still move the running total, and later ticks do not count
            // that volume again.
            double deltaVolume = CalculateVolume(bar, timestamp, isIndex);
            _lastTimeStamp = timestamp;
            if (IsSkippedExtendedHourTick(bars, isExtendedHourEnabled, timestamp))
            {
                return false;
            }

            // Rounds up to the next whole minute unless the time is already on one. For example,
            // 10:04:20 becomes 10:05, while 10:05:00 stays as it is.
            timestamp = ConvertToMinuteBarTimestamp(timestamp);
            if (IsNewBar(bars, timestamp))
            {
                AddNewBar(bar, bars, timestamp, deltaVolume);
            }
            else
            {
                UpdateLastBar(bars, bar, deltaVolume);
                UpdateSyntheticBars(bars);
            }

            return true;
        }

        private static void AddNewBar(Bar bar, Bars bars, DateTime timestamp, double newVolume)
        {
            timestamp = ConvertToBarTimestamp(bars.Scale, bars.BarInterval, timestamp);
            // SyntheticBars is zeroed around Add. It is then set from the gap between the new
            // timestamp and the last stored date, synthetic bars included, minus one.
            if (bars.SyntheticBars > 0)
            {
                var lastTimestamp = bars.Date[bars.Count - 1];

                bars.SyntheticBars = 0;
                bars.Add(timestamp, bar.Open, bar.High, bar.Low, bar.Close, newVolume);
                bars.SyntheticBars =
                    timestamp.CalculateSyntheticBarsCount(lastTimestamp, bars.Scale, bars.BarInterval) - 1;
            }
            else
            {
                bars.Add(timestamp, bar.Open, bar.High, bar.Low, bar.Close, newVolume);
            }
        }

        private void Reset()
        {
            _lastTimeStamp = DateTime.MinValue;
            _totalDailyVolume = -1;
        }

        /// <summary>
        /// Copies the last actual bar's prices and volume into every synthetic bar after it, so the
        /// trailing placeholders mirror the live bar.
        /// </summary>
        private static void UpdateSyntheticBars(Bars bars)
        {
            if (bars.SyntheticBars > 0)
            {
                var actualCount = bars.CountActual;
                var lastActualIndex = actualCount - 1;
                var open = bars.Open[lastActualIndex];
                var close = bars.Close[lastActualIndex];
                var high = bars.High[lastActualIndex];
                var low = bars.Low[lastActualIndex];
                var volume = bars.Volume[lastActualIndex];
                for (int count = bars.Count, i = lastActualIndex + 1; i < count; i++)
                {
                    bars.Open[i] = open;
                    bars.Close[i] = close;
                    bars.High[i] = high;
                    bars.Low[i] = low;
                    bars.Volume[i] = volume;
                }
            }
        }

        private static bool IsSkippedExtendedHourTick(Bars bars, bool isExtendedHourEnabled, DateTime timestamp)
        {
            // Market-hours filtering applies when extended hours are off or the series is not
            // intraday. A tick exactly at the open is skipped, while one exactly at the close is
            // kept.
            if (!isExtendedHourEnabled || !bars.IsIntraday)
            {
                if (timestamp <= timestamp.MarketOpenTime(false))
                {
                    return true;
                }

                if (timestamp > timestamp.MarketCloseTime(false))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Open is never changed. High and low widen, close takes the new value, the date moves
        /// forward to the bar's bucket, and the volume delta is added.
        /// </summary>
        private static void UpdateLastBar(Bars bars, Bar bar, double newVolume)
        {
            var lastTimestamp = ConvertToBarTimestamp(bars.Scale, bars.BarInterval, bar.TimeStamp);
            var lastIndex = bars.CountActual - 1;
            if (bars.Low[lastIndex] > bar.Low)
            {
                bars.Low[lastIndex] = bar.Low;
            }
            if (bars.High[lastIndex] < bar.High)
            {
                bars.High[lastIndex] = bar.High;
            }

            if(bars.Date[lastIndex] < lastTimestamp)
            {
                bars.Date[lastIndex] = lastTimestamp;
            }

            bars.Close[lastIndex] = bar.Close;
            bars.Volume[lastIndex] += newVolume;
        }

        /// <summary>
        /// Example: a previous total of 1,000 and a new volume of 1,250 give a delta of 250. A tick
        /// on a new calendar day resets the total to 0, so its full volume counts. For an index, a
        /// volume of 125,000 is first divided by 100 to give 1,250.
        /// </summary>
        private double CalculateVolume(Bar bar, DateTime timestamp, bool isIndex)
        {
            if (_lastTimeStamp != DateTime.MinValue && timestamp.Date != _lastTimeStamp.Date)
            {
                _totalDailyVolume = 0;
            }

            double adjustedVolume = bar.Volume;
            if (isIndex)
            {
                // in Sim3.0, volume is divided by 100 for index symbol.
                adjustedVolume = adjustedVolume / IndexSymbolVolumeDividedBy;
            }

            if (_totalDailyVolume == -1)
            {
                _totalDailyVolume = adjustedVolume;
            }

            double deltaVolume = adjustedVolume - _totalDailyVolume;
            _totalDailyVolume = adjustedVolume;

            return deltaVolume;
        }

        private void UpdateLastBarVolume(Bars bars, double deltaVolume)
        {
        }

        /// <summary>
        /// True when there is no actual bar yet, or when the minute timestamp falls after the end
        /// of the last actual bar's period.
        /// </summary>
        private bool IsNewBar(Bars bars, DateTime dt)
        {
            if (bars.CountActual <= 0)
            {
                return true;
            }

            return dt > GetLastBarEndTimestamp(bars);
        }

        /// <summary>
        /// Seconds are stripped from the last actual bar's date. Minute bars end at their interval
        /// boundary. Daily to yearly bars end at market close on the period's last day: Friday for
        /// weeks, and the last working day for months, quarters and years.
        /// </summary>
        private DateTime GetLastBarEndTimestamp(Bars bars)
        {
            var timestamp = RemoveSecondAndMillisecond(bars.Date[bars.CountActual - 1]);
            switch (bars.Scale)
            {
                case BarScaleType.Minute:
                    return AdjustToBarInterval(bars.BarInterval, timestamp);

                case BarScaleType.Daily:
                    return timestamp.MarketCloseTime(false);

                case BarScaleType.Weekly:
                    timestamp = timestamp.FridayOfWeek();
                    return timestamp.MarketCloseTime(false);

                case BarScaleType.Monthly:
                    timestamp = timestamp.LastWorkDayOfMonth();
                    return timestamp.MarketCloseTime(false);

                case BarScaleType.Quarterly:
                    timestamp = timestamp.LastWorkDayOfQuarter();
                    return timestamp.MarketCloseTime(false);

                default:
                    // For yearly bar.
                    timestamp = timestamp.LastWorkDayOfYear();
                    return timestamp.MarketCloseTime(false);
            }
        }

        private static DateTime RemoveSecondAndMillisecond(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
        }

        /// <summary>
        /// Non-minute scales are keyed by date alone, at midnight.
        /// </summary>
        private static DateTime ConvertToBarTimestamp(BarScaleType scale, int barInterval, DateTime dt)
        {
            switch (scale)
            {
                case BarScaleType.Minute:
                    return AdjustToBarInterval(barInterval, dt);
                default:
                    return dt.Date;
            }
        }

        private DateTime ConvertToMinuteBarTimestamp(DateTime dt)
        {
            var timestampRemoveSecond = RemoveSecondAndMillisecond(dt);
            return dt == timestampRemoveSecond ? dt : timestampRemoveSecond.AddMinutes(1.0);
        }

        /// <summary>
        /// Rounds up to a multiple of barInterval counted from the market open, capped at the
        /// close. Times past the close are counted from the close instead.
        /// </summary>
        private static DateTime AdjustToBarInterval(int barInterval, DateTime dt)
        {
            var marketClose = dt.MarketCloseTime(false);
            if (dt > marketClose)
            {
                return AdjustToBarInterval(barInterval, dt, marketClose);
            }

            var marketOpen = dt.MarketOpenTime(false);
            dt = AdjustToBarInterval(barInterval, dt, marketOpen);
            return dt > marketClose ? marketClose : dt;
        }

        /// <summary>
        /// Example: with a benchmark of 09:30 and an interval of 5, dt 09:31 gives ceil(1/5) = 1,
        /// so the result is 09:35. dt 09:30 gives 0 and stays at 09:30.
        /// </summary>
        private static DateTime AdjustToBarInterval(int barInterval, DateTime dt, DateTime benchmarkTime)
        {
            var totalMinutes = (int)Math.Ceiling((dt - benchmarkTime).TotalMinutes / barInterval);
            totalMinutes = totalMinutes * barInterval;
            return benchmarkTime.AddMinutes(totalMinutes);
        }
    }
}
