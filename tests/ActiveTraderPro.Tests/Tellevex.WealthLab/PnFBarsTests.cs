using System;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;
using Xunit;

namespace ActiveTraderPro.Tests.WealthLab
{
    public class PnFBarsTests
    {
        private static Bars Closes(params double[] closes)
        {
            var bars = new Bars("XYZ", BarScaleType.Daily, 0);
            for (int bar = 0; bar < closes.Length; bar++)
                bars.Add(new DateTime(2024, 1, 1).AddDays(bar), closes[bar], closes[bar], closes[bar], closes[bar], 0);
            return bars;
        }

        [Fact]
        public void ClosesBuildAlternatingXAndOColumns()
        {
            // Box 1, reversal 3: the X column tops at box 14 after the close of 13 and reverses at
            // 14 - 4 = 10 or lower (the 9); the O column reaches 8 and reverses at 8 + 3 = 11 or
            // higher (the 12), which opens an X column one box above the O column's bottom.
            var bars = Closes(10, 11, 12, 13, 12, 11, 9, 8, 9, 10, 12);

            var columns = PnFBars.GeneratePnFBars(bars, 0, bars.CountActual - 1, 1, 3);

            Assert.Equal(3, columns.Count);
            Assert.Equal(new object[] { PnFDirection.Up, 14.0, 10.0, 4 }, new object[] { columns[0].PnFDirection, columns[0].High, columns[0].Low, columns[0].BoxCount });
            Assert.Equal(new object[] { PnFDirection.Down, 13.0, 8.0, 5 }, new object[] { columns[1].PnFDirection, columns[1].High, columns[1].Low, columns[1].BoxCount });
            Assert.Equal(new object[] { PnFDirection.Up, 13.0, 9.0, 4 }, new object[] { columns[2].PnFDirection, columns[2].High, columns[2].Low, columns[2].BoxCount });
            Assert.Equal(bars.Date[6], columns[1].StartDate);
            Assert.Equal(1, columns.IndexOf(bars.Date[8]));
        }

        [Fact]
        public void InvalidSizesOrWindowsGiveNoColumns()
        {
            var bars = Closes(10, 11, 12);
            Assert.Null(PnFBars.GeneratePnFBars(bars, 0, 2, 0, 3));
            Assert.Null(PnFBars.GeneratePnFBars(bars, 0, 3, 1, 3));
            Assert.Null(PnFBars.GeneratePnFBars(new Bars("XYZ", BarScaleType.Daily, 0), 0, 0, 1, 3));
        }
    }
}
