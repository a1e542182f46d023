/*
 * Turns the visible bar range of an X axis into pixel positions for date labels. CalculateTicks
 * checks the range and picks a boundary rule by bar scale. Each rule yields candidate dates, which
 * are converted to x through the axis and thinned so that kept labels sit more than labelSpacing
 * pixels apart. Daily ticks first try sparser sets of months, and minute ticks that open a new day
 * are kept however crowded they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Chart.Models
{
    public class XAxisTickCalculator : IXAxisTickCalculator
    {
        /// <summary>
        /// Minimum pixel gap between kept labels.
        /// </summary>
        const double labelSpacing = 80;

        public IList<double> CalculateTicks(IXAxis axis)
        {
            // Requires the concrete XAxis; any other IXAxis implementation gives null here.
            var xAxis = axis as XAxis;
            var xFrom = xAxis.AxisMinBarIndex;
            var xTo = xAxis.AxisMaxBarIndex;

            Bars bars = xAxis.Bars;
            // Returns an empty list when there are no bars, when either index is outside
            // 0..Count-1, or when the range is reversed.
            if (bars == null ||
                xFrom < 0 || xFrom >= bars.Count ||
                xTo < 0 || xTo >= bars.Count ||
                xFrom > xTo)
                return new List<double>();

            var barsType = bars.Scale;
            List<DateTime> dateTicks = new List<DateTime>();
            switch (barsType)
            {
            case BarScaleType.Daily:
                dateTicks = CalculateTicksForDaily(bars, xFrom, xTo);
                return CalculateLabelPositionsForDaily(axis, dateTicks);
            case BarScaleType.Weekly:
                dateTicks = CalculateTicksForWeekly(bars, xFrom, xTo);
                return CalculateLabelPositions(axis, dateTicks);
            case BarScaleType.Monthly:
            case BarScaleType.Quarterly:
            case BarScaleType.Annual:
                dateTicks = CalculateTicksForMonthly(bars, xFrom, xTo);
                return CalculateLabelPositions(axis, dateTicks);
            case BarScaleType.Minute:
                var dateTicksDic = CalculateTicksForMinute(bars, xFrom, xTo);
                dateTicks = dateTicksDic.Keys.ToList();
                var isNewDate = dateTicksDic.Values.ToList();
                // Keys and Values enumerate in matching order, so isNewDate[i] pairs with
                // dateTicks[i].
                return CalculateLabelPositions(axis, dateTicks, isNewDate);
            }
            return new List<double>();
        }

        private List<DateTime> CalculateTicksForDaily(Bars bars, int startBar, int endBar)
        {
            var datetimeTicks = new List<DateTime>();
            // endBar is exclusive here, so the last visible bar can never become a tick. Bar 0 is
            // skipped because it has no previous bar to compare with.
            for (int i = startBar; i < endBar; i++)
            {
                var curDate = bars.Date[i];
                if (i <= 0)
                    continue;

                // month changed
                if (curDate.Month != bars.Date[i - 1].Month)
                {
                    datetimeTicks.Add(curDate);
                }
            }
            return datetimeTicks;
        }

        private List<DateTime> CalculateTicksForWeekly(Bars bars, int startBar, int endBar)
        {
            var datetimeTicks = new List<DateTime>();
            for (int i = startBar; i < endBar; i++)
            {
                var curDate = bars.Date[i];
                if (i <= 0)
                    continue;
                // first month of a quarter
                if (curDate.Month != bars.Date[i - 1].Month && ((curDate.Month + 2) % 3) == 0)
                {
                    // Only reached for months 1, 4, 7 and 10, where (m + 2) % 3 is zero; for
                    // example, April gives 6 % 3 = 0 and May gives 7 % 3 = 1.
                    datetimeTicks.Add(curDate);
                }
            }
            return datetimeTicks;
        }

        private List<DateTime> CalculateTicksForMonthly(Bars bars, int startBar, int endBar)
        {
            var datetimeTicks = new List<DateTime>();
            for (int i = startBar; i < endBar; i++)
            {
                var curDate = bars.Date[i];
                if (i <= 0)
                    continue;

                // year changed
                if (curDate.Year != bars.Date[i - 1].Year)
                {
                    datetimeTicks.Add(curDate);
                }
            }

            return datetimeTicks;
        }

        /// <summary>
        /// True marks a tick that opens a new calendar day and false marks a round-hour tick. Add
        /// throws if two bars in the range share a timestamp.
        /// </summary>
        private Dictionary<DateTime, bool> CalculateTicksForMinute(Bars bars, int startBar, int endBar)
        {
            var datetimeTicks = new Dictionary<DateTime, bool>();
            for (int i = startBar; i < endBar; i++)
            {
                var curDate = bars.Date[i];
                // Bar 0 is not skipped here: it cannot be a day change, but it can still be an
                // hour tick.
                if (i > 0 && curDate.Date != bars.Date[i - 1].Date)
                {
                    datetimeTicks.Add(curDate, true);
                    // continue stops a day-opening bar from being added again as an hour tick,
                    // which would repeat the key.
                    continue;
                }

                if (bars.BarInterval < 10 && curDate.Minute == 0 && curDate.Hour != 16)
                {
                    datetimeTicks.Add(curDate, false);
                }
            }

            return datetimeTicks;
        }

        /// <summary>
        /// Tries sparser month sets until consecutive ticks clear labelSpacing. It starts with
        /// every month change, then odd months (1, 3, ..., 11), then months 1, 4, 7 and 10. Last
        /// come months 1 and 7, which are kept without a further check. Whichever set is chosen
        /// still goes through the greedy thinning.
        /// </summary>
        private List<double> CalculateLabelPositionsForDaily(IXAxis axis, List<DateTime> labelDates) // Daily
        {
            var positions = new List<double>();
            var xPositions = ConvertDatesToXPositions(axis, labelDates);

            // A single tick has no neighbour to crowd, so it skips the spacing pass. An empty list
            // passes CompareTickSpacing trivially and yields an empty result.
            if (labelDates.Count == 1)
            {
                positions.Add(xPositions[0]);
                return positions;
            }

            var compareResult = CompareTickSpacing(labelDates, xPositions);
            if (compareResult)
                return CalculateLabelPositions(axis, labelDates);

            var monthFilterDates = new List<DateTime>();
            if (!compareResult)
            {
                compareResult = true;
                xPositions.Clear();
                foreach (var date in labelDates)
                {
                    if (date.Month % 2 == 1)
                        monthFilterDates.Add(date);
                }
                xPositions = ConvertDatesToXPositions(axis, monthFilterDates);
                compareResult = CompareTickSpacing(monthFilterDates, xPositions);
                if (compareResult)
                    return CalculateLabelPositions(axis, monthFilterDates);
            }

            if (!compareResult)
            {
                compareResult = true;
                monthFilterDates.Clear();
                xPositions.Clear();
                foreach (var date in labelDates)
                {
                    if (date.Month % 3 == 1)
                        monthFilterDates.Add(date);
                }
                xPositions = ConvertDatesToXPositions(axis, monthFilterDates);
                compareResult = CompareTickSpacing(monthFilterDates, xPositions);
                if (compareResult)
                    return CalculateLabelPositions(axis, monthFilterDates);
            }

            if (!compareResult)
            {
                monthFilterDates.Clear();
                foreach (var date in labelDates)
                {
                    if (date.Month % 6 == 1)
                        monthFilterDates.Add(date);
                }
                return CalculateLabelPositions(axis, monthFilterDates);
            }

            return positions;
        }

        private List<double> ConvertDatesToXPositions(IXAxis axis, List<DateTime> dates)
        {
            List<double> xPositions = new List<double>();
            foreach (var date in dates)
            {
                xPositions.Add(axis.ConvertToX(date));
            }
            return xPositions;
        }

        /// <summary>
        /// True when every tick lies at least labelSpacing to the right of the previous one; for
        /// example, 0, 80, 160 passes while 0, 70 fails. Lists of different lengths count as a
        /// failure.
        /// </summary>
        private bool CompareTickSpacing(List<DateTime> dates, List<double> xPositions)
        {
            if (dates.Count != xPositions.Count)
            {
                return false;
            }

            bool result = true;
            for (int i = 1; i < dates.Count; ++i)
            {
                if (xPositions[i] < xPositions[i - 1] + labelSpacing)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Greedy left-to-right thinning keeps a tick if it lies strictly more than labelSpacing
        /// past the last kept tick, or if newDates marks it as a new day. A kept new-day tick also
        /// resets the reference point. Because the test is strict, ticks at 0, 80 and 170 keep only
        /// 0 and 170, even though CompareTickSpacing accepts them.
        /// </summary>
        private List<double> CalculateLabelPositions(IXAxis axis, List<DateTime> labelDates, List<bool> newDates = null)
        {
            List<double> positions = new List<double>();
            // Starting at -100 admits a first tick only if its x is above -20, so ticks far off
            // the left edge are dropped unless they open a new day.
            double lastX = -100;
            double x = 0;
            bool isNewDateTicks = false;
            for (int i = 0; i < labelDates.Count; ++i)
            {
                x = axis.ConvertToX(labelDates[i]);
                bool isNotTooCrowded = x > lastX + labelSpacing;
                if (newDates != null)
                    isNewDateTicks = newDates[i];
                if (isNotTooCrowded || isNewDateTicks)
                {
                    lastX = x;
                    positions.Add(x);
                }
            }
            return positions;
        }
    }
}
