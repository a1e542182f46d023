/*
 * Holds a chart's time window (period, start and end dates) and bar frequency, and converts
 * between the chart's own frequency enum and BarDataScale. Assigning a preset TimePeriod
 * recomputes the dates from the current clock and keeps the frequency only if IsPrimaryAlternative
 * accepts it for that period; otherwise GetFrequencyScale picks the period's default. Once bars
 * are loaded, SetDateSpan(Bars) re-anchors the window on the last bar, walking back over actual
 * trading days for day-based periods. An explicit span set through SetDateSpan(start, end)
 * switches the period to Select, which both the setter and the bar-based recalculation leave
 * alone.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Extensions;
using System;

namespace Tellevex.AdvancedChart.Common.Models
{
    public class TimeScale
    {
        /// <summary>
        /// Minute interval used only when the frequency is Customized; the constructor starts it at
        /// 3.
        /// </summary>
        private int _customFrequency;
        private DateTime _endDate;
        private FrequencyScaleType _frequencyScale;
        private DateTime _startDate;
        private TimePeriodType _timePeriod;

        public TimeScale()
        {
            // Goes through the TimePeriod setter, not the field, so dates and frequency are
            // computed for Today at construction; _frequencyScale still holds its enum default
            // when GetFrequencyScale inspects it.
            TimePeriod = TimePeriodType.Today;
            _customFrequency = 3;
        }

        public TimePeriodType TimePeriod
        {
            get { return _timePeriod; }
            set
            {
                // Select means the dates were set explicitly, so they and the frequency are left
                // untouched and only the period is recorded.
                if (value != TimePeriodType.Select)
                {
                    // End is computed first because the start is derived from it. Example: with
                    // frequency FiveMinute and new period OneYear, FiveMinute is not accepted for
                    // OneYear, so the frequency becomes Daily; with Daily and a switch to FiveDay,
                    // Daily is accepted and kept.
                    _endDate = CalculateEndDate(value);
                    _startDate = CalculateStartDate(value, _endDate);
                    _frequencyScale = GetFrequencyScale(value, _frequencyScale);
                }
                _timePeriod = value;
            }
        }

        /// <summary>
        /// These raw setters do no validation and do not change TimePeriod, unlike
        /// SetDateSpan(start, end).
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public FrequencyScaleType FrequencyScale
        {
            get { return _frequencyScale; }
            set { _frequencyScale = value; }
        }

        public int CustomFrequency
        {
            get { return _customFrequency; }
            set { _customFrequency = value; }
        }

        /// <summary>
        /// Plain stored text; nothing in this class reads it, and CopyFrom does not copy it.
        /// </summary>
        public string StateString { get; set; }

        /// <summary>
        /// Recomputed on every read; CustomFrequency only affects the result when FrequencyScale is
        /// Customized.
        /// </summary>
        internal BarDataScale BarDataScale
        {
            get
            {
                return GetBarDataScale(this.FrequencyScale, this.CustomFrequency);
            }
        }

        /// <summary>
        /// Re-anchors the window on loaded bars. It does nothing for null or empty bars or when the
        /// period is Select, so an explicit span survives reloads; the frequency is never changed
        /// here.
        /// </summary>
        public void SetDateSpan(Bars bars)
        {
            if (bars != null && bars.Count > 0 && _timePeriod!=TimePeriodType.Select)
            {
                // End becomes the market close of the last bar's day, using the extended-hours
                // variant when the bars contain extended hours.
                _endDate = bars.Date[bars.Count - 1].MarketCloseTime(bars.ContainsExtendedHours());

                // Number of trading days to step back from the last bar's day; Today and OneDay
                // stay on that day.
                int daysBack = 0;
                switch (_timePeriod)
                {
                    case TimePeriodType.Today:
                    case TimePeriodType.OneDay:
                        daysBack = 0;
                        break;

                    case TimePeriodType.TwoDay:
                        daysBack = 1;
                        break;

                    case TimePeriodType.FiveDay:
                        daysBack = 4;
                        break;

                    case TimePeriodType.TenDay:
                        daysBack = 9;
                        break;

                    // Month and year periods use calendar arithmetic and return early, so their
                    // start keeps the end's time of day instead of being truncated to midnight.
                    case TimePeriodType.OneMonth:
                        _startDate = _endDate.AddMonths(-1);
                        return;

                    case TimePeriodType.ThreeMonth:
                        _startDate = _endDate.AddMonths(-3);
                        return;

                    case TimePeriodType.SixMonth:
                        _startDate = _endDate.AddMonths(-6);
                        return;

                    // Starts at the market open of January 1 of the end year, whereas
                    // CalculateStartDate uses plain midnight.
                    case TimePeriodType.YearToDate:
                        _startDate = new DateTime(_endDate.Year, 1, 1).MarketOpenTime(bars.ContainsExtendedHours());
                        return;

                    case TimePeriodType.OneYear:
                        _startDate = _endDate.AddYears(-1);
                        return;

                    case TimePeriodType.TwoYear:
                        _startDate = _endDate.AddYears(-2);
                        return;

                    case TimePeriodType.FiveYear:
                        _startDate = _endDate.AddYears(-5);
                        return;

                    case TimePeriodType.TenYear:
                        _startDate = _endDate.AddYears(-10);
                        return;

                    // Max and any unlisted period take all history.
                    case TimePeriodType.Max:
                    default:
                        _startDate = DateTime.MinValue;
                        return;
                }

                // Use the bar dates instead of DateTime.AddDays to account for work holidays, in case for example if endDate is 4/1/13 and we want to get start date for 5-day chart,
                // the chart would only display four days' worth of data since 3/30/13 is Hoiday (Good Friday).
                var startDate = _endDate;
                // barIndex starts at the second-to-last bar; each pass skips bars on startDate's
                // day, then moves startDate to the latest bar of the previous trading day.
                // Example: FiveDay (daysBack 4) with bars Monday to Friday lands on Thursday,
                // Wednesday, Tuesday, then Monday, giving Monday's date.
                for (int barIndex = bars.Count - 2; daysBack > 0; daysBack--)
                {
                    // Find the next matching work day in history
                    while (barIndex >= 0 && startDate.Date == bars.Date[barIndex].Date)
                    {
                        barIndex--;
                    }

                    // Out of history, the remaining count is subtracted as calendar days. Example:
                    // two days of bars with daysBack 4 leaves 3 after the first pass, so the start
                    // is the first bar's day minus 3 calendar days.
                    if (barIndex < 0)
                    {
                        startDate = startDate.AddDays(-daysBack);
                        break;
                    }

                    startDate = bars.Date[barIndex];
                }

                // Truncated to midnight so the whole first day is included; for Today and OneDay
                // this is midnight of the end day.
                _startDate = startDate.Date;
            }
        }

        /// <summary>
        /// Equal dates are accepted, and a start after the end throws ArgumentException. The period
        /// switches to Select only when either date actually changes, so passing the current span
        /// keeps a preset period; the frequency is not touched.
        /// </summary>
        public void SetDateSpan(DateTime start, DateTime end)
        {
            if (start > end)
            {
                throw new ArgumentException("Start date should not be greater than end date.");
            }

            if (StartDate != start || EndDate != end)
            {
                _startDate = start;
                _endDate = end;
                _timePeriod = TimePeriodType.Select;
            }
        }

        /// <summary>
        /// Copies the backing fields directly, bypassing the TimePeriod setter, so no dates are
        /// recomputed from the clock.
        /// </summary>
        public void CopyFrom(TimeScale source)
        {
            _timePeriod = source.TimePeriod;
            _frequencyScale = source.FrequencyScale;
            _startDate = source.StartDate;
            _endDate = source.EndDate;
            _customFrequency = source.CustomFrequency;
        }

        /// <summary>
        /// Keeps the caller's frequency when it is accepted for the period, otherwise returns the
        /// period's default. Each default below is itself in that period's accepted set, so
        /// applying this twice gives the same result. Select accepts any frequency and returns the
        /// input unchanged; periods not listed fall to Customized.
        /// </summary>
        public static FrequencyScaleType GetFrequencyScale(TimePeriodType timePeriod, FrequencyScaleType frequency)
        {
            if (TimeScale.IsPrimaryAlternative(timePeriod, frequency))
            {
                return frequency;
            }

            switch (timePeriod)
            {
                case TimePeriodType.Today:
                case TimePeriodType.OneDay:
                case TimePeriodType.TwoDay:
                    return FrequencyScaleType.OneMinute;

                case TimePeriodType.FiveDay:
                    return FrequencyScaleType.FiveMinute;

                case TimePeriodType.TenDay:
                    return FrequencyScaleType.FifteenMinute;

                case TimePeriodType.OneMonth:
                    return FrequencyScaleType.ThirtyMinute;

                case TimePeriodType.ThreeMonth:
                case TimePeriodType.SixMonth:
                case TimePeriodType.YearToDate:
                case TimePeriodType.OneYear:
                case TimePeriodType.TwoYear:
                    return FrequencyScaleType.Daily;

                case TimePeriodType.FiveYear:
                    return FrequencyScaleType.Weekly;

                case TimePeriodType.TenYear:
                case TimePeriodType.Max:
                    return FrequencyScaleType.Monthly;

                default:
                    return FrequencyScaleType.Customized;
            }
        }

        /// <summary>
        /// Frequencies accepted for each period: intraday values only up to OneMonth, Daily from
        /// FiveDay through TenYear, Weekly from ThreeMonth, Quarterly from SixMonth and Yearly from
        /// FiveYear. Max drops Daily and Weekly, Select accepts everything, and any other period
        /// accepts nothing.
        /// </summary>
        public static bool IsPrimaryAlternative(TimePeriodType timePeriod, FrequencyScaleType frequency)
        {
            // Today, OneDay and TwoDay accept the same intraday frequencies.
            if (timePeriod == TimePeriodType.Today || timePeriod == TimePeriodType.OneDay || timePeriod == TimePeriodType.TwoDay)
            {
                return frequency == FrequencyScaleType.OneMinute ||
                    frequency == FrequencyScaleType.FiveMinute ||
                    frequency == FrequencyScaleType.TenMinute ||
                    frequency == FrequencyScaleType.FifteenMinute ||
                    frequency == FrequencyScaleType.ThirtyMinute ||
                    frequency == FrequencyScaleType.Hourly ||
                    frequency == FrequencyScaleType.Customized;
            }

            if (timePeriod == TimePeriodType.FiveDay)
            {
                return frequency == FrequencyScaleType.FiveMinute ||
                    frequency == FrequencyScaleType.TenMinute ||
                    frequency == FrequencyScaleType.FifteenMinute ||
                    frequency == FrequencyScaleType.ThirtyMinute ||
                    frequency == FrequencyScaleType.Hourly ||
                    frequency == FrequencyScaleType.Daily ||
                    frequency == FrequencyScaleType.Customized;
            }

            if (timePeriod == TimePeriodType.TenDay)
            {
                return frequency == FrequencyScaleType.TenMinute ||
                    frequency == FrequencyScaleType.FifteenMinute ||
                    frequency == FrequencyScaleType.ThirtyMinute ||
                    frequency == FrequencyScaleType.Hourly ||
                    frequency == FrequencyScaleType.Customized ||
                    frequency == FrequencyScaleType.Daily;
            }

            if (timePeriod == TimePeriodType.OneMonth)
            {
                return frequency == FrequencyScaleType.ThirtyMinute ||
                    frequency == FrequencyScaleType.Customized ||
                    frequency == FrequencyScaleType.Hourly ||
                    frequency == FrequencyScaleType.Daily;
            }

            if (timePeriod == TimePeriodType.ThreeMonth)
            {
                return frequency == FrequencyScaleType.Daily ||
                    frequency == FrequencyScaleType.Weekly ||
                    frequency == FrequencyScaleType.Monthly;
            }

            if (timePeriod == TimePeriodType.SixMonth ||
                timePeriod == TimePeriodType.YearToDate ||
                timePeriod == TimePeriodType.OneYear ||
                timePeriod == TimePeriodType.TwoYear)
            {
                return frequency == FrequencyScaleType.Daily ||
                    frequency == FrequencyScaleType.Weekly ||
                    frequency == FrequencyScaleType.Monthly ||
                    frequency == FrequencyScaleType.Quarterly;
            }

            if (timePeriod == TimePeriodType.FiveYear ||
                timePeriod == TimePeriodType.TenYear)
            {
                return frequency == FrequencyScaleType.Daily ||
                    frequency == FrequencyScaleType.Weekly ||
                    frequency == FrequencyScaleType.Monthly ||
                    frequency == FrequencyScaleType.Quarterly ||
                    frequency == FrequencyScaleType.Yearly;
            }

            if (timePeriod == TimePeriodType.Max)
            {
                return frequency == FrequencyScaleType.Monthly ||
                    frequency == FrequencyScaleType.Quarterly ||
                    frequency == FrequencyScaleType.Yearly;
            }

            if (timePeriod == TimePeriodType.Select)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Derives the start from a given end without reading the clock. OneDay and TwoDay both
        /// step back one work day via AddWorkDays; YearToDate gives midnight of January 1; Max and
        /// unlisted periods give DateTime.MinValue.
        /// </summary>
        private static DateTime CalculateStartDate(TimePeriodType timePeriod, DateTime endDate)
        {
            switch (timePeriod)
            {
                case TimePeriodType.Today:
                    return endDate.Date;

                case TimePeriodType.OneDay:
                case TimePeriodType.TwoDay:
                    return endDate.AddWorkDays(-1);

                case TimePeriodType.FiveDay:
                    return endDate.AddWorkDays(-4);

                case TimePeriodType.TenDay:
                    return endDate.AddWorkDays(-9);

                case TimePeriodType.OneMonth:
                    return endDate.AddMonths(-1);

                case TimePeriodType.ThreeMonth:
                    return endDate.AddMonths(-3);

                case TimePeriodType.SixMonth:
                    return endDate.AddMonths(-6);

                case TimePeriodType.YearToDate:
                    return new DateTime(endDate.Year, 1, 1);

                case TimePeriodType.OneYear:
                    return endDate.AddYears(-1);

                case TimePeriodType.TwoYear:
                    return endDate.AddYears(-2);

                case TimePeriodType.FiveYear:
                    return endDate.AddYears(-5);

                case TimePeriodType.TenYear:
                    return endDate.AddYears(-10);

                case TimePeriodType.Max:
                    return DateTime.MinValue;

                default:
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads DateTime.Now on every call, so the result depends on the local clock. Periods up
        /// to OneMonth end at LastMarketTime of now, keeping a time of day; longer periods end at
        /// today's midnight.
        /// </summary>
        public static DateTime CalculateEndDate(TimePeriodType timePeriod)
        {
            switch (timePeriod)
            {
                case TimePeriodType.Today:
                case TimePeriodType.OneDay:
                case TimePeriodType.TwoDay:
                case TimePeriodType.FiveDay:
                case TimePeriodType.TenDay:
                case TimePeriodType.OneMonth:
                    return DateTime.Now.LastMarketTime();

                case TimePeriodType.ThreeMonth:
                case TimePeriodType.SixMonth:
                case TimePeriodType.YearToDate:
                case TimePeriodType.OneYear:
                case TimePeriodType.TwoYear:
                case TimePeriodType.FiveYear:
                case TimePeriodType.TenYear:
                case TimePeriodType.Max:
                    return DateTime.Now.Date;

                default:
                    return DateTime.Now.Date;
            }
        }

        /// <summary>
        /// Intraday values map to fixed minute counts (Hourly as 60 minutes), Daily and coarser use
        /// interval 0, and only Customized uses barInterval; anything unlisted becomes 1 minute.
        /// Example: Customized with 3 gives Minute and 3.
        /// </summary>
        public static BarDataScale GetBarDataScale(FrequencyScaleType sourceFrequency, int barInterval)
        {
            switch (sourceFrequency)
            {
                case FrequencyScaleType.OneMinute:
                    {
                        return new BarDataScale(BarScaleType.Minute, 1);
                    }

                case FrequencyScaleType.FiveMinute:
                    {
                        return new BarDataScale(BarScaleType.Minute, 5);
                    }

                case FrequencyScaleType.TenMinute:
                    {
                        return new BarDataScale(BarScaleType.Minute, 10);
                    }

                case FrequencyScaleType.FifteenMinute:
                    {
                        return new BarDataScale(BarScaleType.Minute, 15);
                    }

                case FrequencyScaleType.ThirtyMinute:
                    {
                        return new BarDataScale(BarScaleType.Minute, 30);
                    }

                case FrequencyScaleType.Hourly:
                    {
                        return new BarDataScale(BarScaleType.Minute, 60);
                    }

                case FrequencyScaleType.Daily:
                    {
                        return new BarDataScale(BarScaleType.Daily, 0);
                    }

                case FrequencyScaleType.Weekly:
                    {
                        return new BarDataScale(BarScaleType.Weekly, 0);
                    }

                case FrequencyScaleType.Monthly:
                    {
                        return new BarDataScale(BarScaleType.Monthly, 0);
                    }

                case FrequencyScaleType.Quarterly:
                    {
                        return new BarDataScale(BarScaleType.Quarterly, 0);
                    }

                case FrequencyScaleType.Yearly:
                    {
                        return new BarDataScale(BarScaleType.Yearly, 0);
                    }

                case FrequencyScaleType.Customized:
                    {
                        return new BarDataScale(BarScaleType.Minute, barInterval);
                    }

                default:
                    {
                        return new BarDataScale(BarScaleType.Minute, 1);
                    }
            }
        }

        /// <summary>
        /// Inverse of GetBarDataScale. Minute intervals 1, 5, 10, 15, 30 and 60 map to named
        /// frequencies, and any other minute interval becomes Customized with that interval, e.g.
        /// Minute and 7 gives Customized and 7. Non-minute scales keep the default interval 3, and
        /// an unlisted scale stays Customized with 3.
        /// </summary>
        public static TimeScale FromBarDataScale(BarDataScale dataScale)
        {
            int barInterval = 3;
            FrequencyScaleType frequencyPeriod = FrequencyScaleType.Customized;

            switch (dataScale.Scale)
            {
                case BarScaleType.Minute:
                    if (dataScale.BarInterval == 60)
                    {
                        frequencyPeriod = FrequencyScaleType.Hourly;
                    }
                    else if (dataScale.BarInterval == 30)
                    {
                        frequencyPeriod = FrequencyScaleType.ThirtyMinute;
                    }
                    else if (dataScale.BarInterval == 15)
                    {
                        frequencyPeriod = FrequencyScaleType.FifteenMinute;
                    }
                    else if (dataScale.BarInterval == 10)
                    {
                        frequencyPeriod = FrequencyScaleType.TenMinute;
                    }
                    else if (dataScale.BarInterval == 5)
                    {
                        frequencyPeriod = FrequencyScaleType.FiveMinute;
                    }
                    else if (dataScale.BarInterval == 1)
                    {
                        frequencyPeriod = FrequencyScaleType.OneMinute;
                    }
                    else
                    {
                        frequencyPeriod = FrequencyScaleType.Customized;
                        barInterval = dataScale.BarInterval;
                    }

                    break;

                case BarScaleType.Yearly:
                    frequencyPeriod = FrequencyScaleType.Yearly;
                    break;

                case BarScaleType.Quarterly:
                    frequencyPeriod = FrequencyScaleType.Quarterly;
                    break;

                case BarScaleType.Monthly:
                    frequencyPeriod = FrequencyScaleType.Monthly;
                    break;

                case BarScaleType.Weekly:
                    frequencyPeriod = FrequencyScaleType.Weekly;
                    break;

                case BarScaleType.Daily:
                    frequencyPeriod = FrequencyScaleType.Daily;
                    break;
            }

            // The constructor has already filled Today's dates. Assigning Select leaves them in
            // place and marks the span as explicit, so SetDateSpan(Bars) will not move it;
            // FrequencyScale and CustomFrequency then overwrite what the constructor chose.
            return new TimeScale()
            {
                TimePeriod = TimePeriodType.Select,
                FrequencyScale = frequencyPeriod,
                CustomFrequency = barInterval
            };
        }
    }
}
