using System;
using System.Linq;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Enums;
using Xunit;

namespace ActiveTraderPro.Tests.WealthLabChart
{
    /// <summary>
    /// The time axis of the bar, candle, line and mountain styles (Chart.GenerateOtherCharts sets
    /// its range to the dates of the visible bars, its width follows the plot area).
    /// </summary>
    public class TimeAxisTests
    {
        /// <summary>
        /// Daily bars on the work days from Monday 4 March 2024 (the 12th is bar 6).
        /// </summary>
        private static Bars Daily(DateTime first, int count)
        {
            var bars = new Bars("XYZ", BarScaleType.Daily, 0);
            var date = first;
            for (int bar = 0; bar < count; bar++)
            {
                bars.Add(date, 10, 11, 9, 10, 100);
                date = date.AddDays(date.DayOfWeek == DayOfWeek.Friday ? 3 : 1);
            }
            return bars;
        }

        [Fact]
        public void VisibleBarsShareTheWidthAndLaterDatesBecomePaddingBars()
        {
            var bars = Daily(new DateTime(2024, 3, 4), 7);
            var axis = new XAxis { Width = 70, Bars = bars };

            axis.SetMinMax(bars.Date[2], bars.Date[6]);

            Assert.Equal(14, axis.BarWidth);
            Assert.Equal(7, axis.ConvertToX(2));
            Assert.Equal(63, axis.ConvertToX(6));
            Assert.Equal(2, axis.ConvertToBar(13.9));
            Assert.Equal(3, axis.ConvertToBar(14));
            Assert.Equal(1, axis.ConvertToBar(-1));
            Assert.Equal(-1, axis.ConvertToBar(70));
            // A date between two bars belongs to the next bar; the day after the last bar is the
            // first padding bar, one slot right of it.
            Assert.Equal(axis.ConvertToX(5), axis.ConvertToX(new DateTime(2024, 3, 9)));
            Assert.Equal(77, axis.ConvertToX(new DateTime(2024, 3, 13)));
            Assert.Equal(new DateTime(2024, 3, 13), axis.ConvertToDateTime(77));
            Assert.Equal(new DateTime(2024, 3, 1), axis.ConvertToDateTime(-35));
        }

        [Fact]
        public void DailyLabelsMarkMonthStartsAndThinOutWhenCrowded()
        {
            // From 26 February to 10 May: the month starts are 1 March, 1 April and 1 May.
            var bars = Daily(new DateTime(2024, 2, 26), 55);
            var axis = new XAxis { Width = 1100, Bars = bars };
            axis.SetMinMax(bars.Date[0], bars.Date[54]);

            var ticks = axis.CalculateTicks(new XAxisTickCalculator());

            Assert.Equal(new[] { new DateTime(2024, 3, 1), new DateTime(2024, 4, 1), new DateTime(2024, 5, 1) },
                         ticks.Select(x => axis.ConvertToDateTime(x)).ToArray());

            // At 3 pixels a bar the month starts are about 65 pixels apart, closer than the 80 a
            // label needs: only the odd months keep a label.
            axis = new XAxis { Width = 165, Bars = bars };
            axis.SetMinMax(bars.Date[0], bars.Date[54]);
            ticks = axis.CalculateTicks(new XAxisTickCalculator());

            Assert.Equal(new[] { new DateTime(2024, 3, 1), new DateTime(2024, 5, 1) },
                         ticks.Select(x => axis.ConvertToDateTime(x)).ToArray());
        }
    }
}
