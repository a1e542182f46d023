/*
 * Checks bar data behaviour on the seven daily bars from TestBars.Daily, which span two work weeks
 * and end on a Tuesday. The tests cover synthetic future bars, date lookup, series arithmetic and
 * shifts, and compression to weekly bars that are then synchronized back onto the daily ones.
 */
using System;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Extensions;
using Xunit;

namespace ActiveTraderPro.Tests.WealthLab
{
    public class BarsTests
    {
        [Fact]
        public void SyntheticBarsExtendTheDatesAndRepeatTheLastBar()
        {
            var bars = TestBars.Daily();

            bars.SyntheticBars = 2;

            // Count includes the synthetic bars and CountActual only the real ones: 7 + 2 = 9.
            Assert.Equal(9, bars.Count);
            Assert.Equal(7, bars.CountActual);
            // The last actual bar is Tuesday 12 March; the synthetic ones are the next workdays.
            Assert.Equal(new DateTime(2024, 3, 14), bars.Date[8]);
            // A synthetic bar repeats the last actual close, 14.
            Assert.Equal(14, bars.Close[8]);
            Assert.Equal(14, bars.LastClose);

            // Adding a real bar clears the synthetic ones, so Count drops to 8, all of them
            // actual.
            bars.Add(new DateTime(2024, 3, 13), 14, 16, 13, 15, 500);
            Assert.Equal(0, bars.SyntheticBars);
            Assert.Equal(8, bars.Count);
            Assert.Equal(15, bars.LastClose);
        }

        [Fact]
        public void DatesConvertToBarsExactlyOrToTheNextBar()
        {
            var bars = TestBars.Daily();

            // The time of day is ignored in the match, so this finds bar 5.
            Assert.Equal(5, bars.ConvertDateToBar(new DateTime(2024, 3, 11, 16, 0, 0)));
            Assert.Equal(-1, bars.ConvertDateToBar(new DateTime(2024, 3, 9)));
            // The Saturday has no bar; with exact matching off, it maps to the next bar, index 5.
            // The date after the last bar has no next bar, so it gives -1.
            Assert.Equal(5, bars.ConvertDateToBar(new DateTime(2024, 3, 9), false));
            Assert.Equal(-1, bars.ConvertDateToBar(new DateTime(2024, 3, 20), false));
        }

        [Fact]
        public void SeriesArithmeticAndShiftsWorkBarByBar()
        {
            var bars = TestBars.Daily();

            var middle = (bars.High + bars.Low) / 2;
            // >> 2 moves values two bars later, so the first two bars have no value and shifted[3]
            // holds middle[1].
            var shifted = middle >> 2;
            // << 1 moves values one bar earlier, so back[0] is Close[1] and the last bar is left
            // without a value.
            var back = bars.Close << 1;
            var spread = 2d * bars.Close - bars.High;

            Assert.Equal(11.5, middle[3]);
            Assert.Equal(2, shifted.FirstValidBar);
            Assert.Equal(middle[1], shifted[3]);
            Assert.Equal(11, back[0]);
            Assert.Equal(5, back.LastValidBar);
            // Scalars combine with every bar: 2 × Close[6] of 14, minus High[6] of 15, gives 13.
            Assert.Equal(2 * 14 - 15, spread[6]);
        }

        [Fact]
        public void DailyBarsCompressToWeeksAndSynchronizeOntoOtherBars()
        {
            var bars = TestBars.Daily();

            var weekly = bars.ConvertTo(new BarDataScale(BarScaleType.Weekly, 0)).LabelBarsAtLastDay();

            // Week of 4 March: open 10, high 14, low 9, close 13, volume 1000, labelled Friday 8th.
            Assert.Equal(2, weekly.Count);
            Assert.Equal(new[] { 10, 14, 9, 13, 1000.0 }, new[] { weekly.Open[0], weekly.High[0], weekly.Low[0], weekly.Close[0], weekly.Volume[0] });
            Assert.Equal(new DateTime(2024, 3, 8), weekly.Date[0]);
            Assert.False(new BarDataScale(BarScaleType.Weekly, 0).CanConvertTo(new BarDataScale(BarScaleType.Monthly, 0)));

            // Each daily bar takes the weekly close known at its date (the second week is labelled
            // Friday 15th), 0 before the first.
            var synchronized = BarScaleConverter.Synchronize(weekly.Close, bars);
            Assert.Equal(new[] { 0, 0, 0, 0, 13, 13, 13.0 }, new[] { synchronized[0], synchronized[1], synchronized[2], synchronized[3], synchronized[4], synchronized[5], synchronized[6] });
        }
    }
}
