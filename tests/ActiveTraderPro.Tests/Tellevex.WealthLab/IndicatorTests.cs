/*
 * Checks the WealthLab indicator series against values worked out by hand on small fixed bar sets.
 * The tests cover moving averages, oscillators, bands and channels, volume-based and directional
 * indicators, plus argument checks. Each test builds bars from TestBars.Daily or inline values and
 * calls a static Series factory, or constructs DirectionalMovement. It then compares single bars,
 * so every expected number can be traced from the prices given in the comments. Doubles are
 * compared to Places decimals.
 */
using System;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Indicators;
using Xunit;

namespace ActiveTraderPro.Tests.WealthLab
{
    /// <summary>
    /// Each family checked on TestBars (closes 10, 11, 10, 12, 13, 12, 14) against values worked
    /// out by hand.
    /// </summary>
    public class IndicatorTests
    {
        /// <summary>
        /// Decimal places handed to Assert.Equal for doubles, so thirds such as 31/3 match after
        /// rounding at the third decimal.
        /// </summary>
        private const int Places = 3;

        [Fact]
        public void MovingAverages()
        {
            var close = TestBars.Daily().Close;

            var sma = Sma.Series(close, 3);
            // With period 3 the first full window ends at bar 2: (10 + 11 + 10) / 3 = 31/3, and
            // bar 3 averages 11, 10, 12 to 11.
            Assert.Equal(2, sma.FirstValidBar);
            Assert.Equal(31 / 3.0, sma[2], Places);
            Assert.Equal(11, sma[3], Places);

            // k = 2 / (3 + 1) = 0.5. Modern starts from the SMA, 31/3; Legacy from the first close.
            var modern = EMA.Series(close, 3, EmaCalculationType.Modern);
            Assert.Equal(31 / 3.0 + 0.5 * (12 - 31 / 3.0), modern[3], Places);
            var legacy = EMA.Series(close, 3, EmaCalculationType.Legacy);
            // Legacy traced: 10, then 10 + 0.5 * (11 - 10) = 10.5, then 10.5 + 0.5 * (10 - 10.5) =
            // 10.25, then 10.25 + 0.5 * (12 - 10.25) = 11.125.
            Assert.Equal(new[] { 10, 10.5, 10.25, 11.125 }, new[] { legacy[0], legacy[1], legacy[2], legacy[3] });

            // (11 * 1 + 10 * 2 + 12 * 3) / 6
            Assert.Equal(67 / 6.0, Wma.Series(close, 3)[3], Places);
            // A second call with the same source and period must return the very same instance, so
            // repeated requests reuse the cached series.
            Assert.Same(sma, Sma.Series(close, 3));
        }

        [Fact]
        public void Oscillators()
        {
            var bars = TestBars.Daily();

            // Period 2 compares bar 3's close of 12 with bar 1's close of 11: difference 1, rate
            // of change 1/11 * 100, ratio 12/11 * 100.
            Assert.Equal(1, Momentum.Series(bars.Close, 2)[3]);
            Assert.Equal(100.0 / 11, Roc.Series(bars.Close, 2)[3], Places);
            Assert.Equal(12 / 11.0 * 100, MomentumPct.Series(bars.Close, 2)[3], Places);

            // Changes +1, -1 seed gain and loss at 0.5 (RSI 50); then +2: gain 1.25, loss 0.25.
            var rsi = Rsi.Series(bars.Close, 2);
            Assert.Equal(2, rsi.FirstValidBar);
            Assert.Equal(50, rsi[2], Places);
            // RS = 1.25 / 0.25 = 5, so RSI = 100 - 100 / (1 + 5).
            Assert.Equal(100 - 100 / 6.0, rsi[3], Places);

            // Changes -1, +2 over the last two bars: 100 * (2 - 1) / (2 + 1).
            Assert.Equal(100 / 3.0, CMO.Series(bars.Close, 2)[3], Places);

            // Highs 12, 11, 13 and lows 10, 9, 10 around the close of 12: 100 * (12 - 9) / (13 - 9).
            Assert.Equal(75, StochK.Series(bars, 3)[3], Places);
            // Williams %R is the stochastic position shifted down by 100: 75 - 100.
            Assert.Equal(-25, WilliamsR.Series(bars, 3)[3], Places);
        }

        [Fact]
        public void Bands()
        {
            // 2, 4, 4, 4, 5, 5, 7, 9: mean 5, population standard deviation 2.
            var bars = new Bars("XYZ", BarScaleType.Daily, 0);
            // Each value becomes a flat bar with open, high, low and close all equal and zero
            // volume, dated one day after the previous one by using the current count.
            foreach (var value in new double[] { 2, 4, 4, 4, 5, 5, 7, 9 })
                bars.Add(new DateTime(2024, 1, 1).AddDays(bars.Count), value, value, value, value, 0);

            Assert.Equal(9, BBandUpper.Series(bars.Close, 8, 2)[7], Places);
            Assert.Equal(1, BBandLower.Series(bars.Close, 8, 2)[7], Places);
            // Width is the band span over the middle band, (9 - 1) / 5 * 100; %B is 100 because
            // the last close, 9, sits on the upper band.
            Assert.Equal(160, BBandWidth.Series(bars.Close, 8, 2)[7], Places);
            Assert.Equal(100, PercentB.Series(bars.Close, 8, 2)[7], Places);

            var daily = TestBars.Daily();
            // Same window as the stochastic test, bars 1 to 3.
            Assert.Equal(13, Highest.Series(daily.High, 3)[3]);
            Assert.Equal(9, Lowest.Series(daily.Low, 3)[3]);
            // Typical prices 10 and 11, ranges 2 and 2: 10.5 +/- 2.
            Assert.Equal(12.5, KeltnerUpper.Series(daily, 2, 2)[1], Places);
            Assert.Equal(8.5, KeltnerLower.Series(daily, 2, 2)[1], Places);
        }

        [Fact]
        public void VolumeBased()
        {
            var bars = TestBars.Daily();

            var obv = Obv.Series(bars);
            // Volume is added when the close rises and subtracted when it falls: +200, -150, +300.
            Assert.Equal(new[] { 0, 200, 50, 350.0 }, new[] { obv[0], obv[1], obv[2], obv[3] });

            // Only bar 3 closes off the middle of its range: ((12 - 10) - (13 - 12)) / 3 * 300.
            Assert.Equal(100, AccumDist.Series(bars)[3], Places);

            // Typical price 10 -> 11 (flow +11 * 200) -> 10 (flow -10 * 150): ratio 2200 / 1500.
            Assert.Equal(100 - 100 / (1 + 2200 / 1500.0), Mfi.Series(bars, 2)[2], Places);
        }

        [Fact]
        public void Directional()
        {
            var bars = TestBars.Daily();
            var dm = new DirectionalMovement(bars, 2);

            // +DM 1, 0, 2 and -DM 0, 1, 0 over true ranges 2, 2, 3 (Wilder sums, period 2).
            Assert.Equal(25, dm.DIPlus[2], Places);
            Assert.Equal(25, dm.DIMinus[2], Places);
            Assert.Equal(50, dm.DIPlus[3], Places);
            Assert.Equal(10, dm.DIMinus[3], Places);
            // DX 0 and 66.67 average to the first ADX; DX 80 follows.
            Assert.Equal(3, dm.ADX.FirstValidBar);
            // ADX first needs two DX values starting at bar 2, so it becomes valid at bar 3; bar 4
            // is Wilder-smoothed: (33.33 * 1 + 80) / 2.
            Assert.Equal(100 / 3.0, dm.ADX[3], Places);
            Assert.Equal((100 / 3.0 + 80) / 2, dm.ADX[4], Places);
            // True ranges 2, 2, 2, 3 smoothed over 2 bars.
            Assert.Equal(2.5, Atr.Series(bars, 2)[3], Places);
        }

        [Fact]
        public void BadPeriodsThrowAndShortSeriesStayInvalid()
        {
            var bars = TestBars.Daily();

            Assert.Throws<ArgumentOutOfRangeException>(() => Sma.Series(bars.Close, 0));
            // ADX is read inside the lambda, so the range check passes whether it fires at
            // construction or on first access.
            Assert.Throws<ArgumentOutOfRangeException>(() => new DirectionalMovement(bars, -1).ADX);
            Assert.Throws<ArgumentNullException>(() => Rsi.Series(null, 14));

            var rsi = Rsi.Series(bars.Close, 14);
            Assert.Equal(bars.Count, rsi.Count);
            // Period 14 exceeds the seven bars, so the series still has one slot per bar but no
            // bar is valid and the maximum stays 0.
            Assert.True(rsi.FirstValidBar >= rsi.Count);
            Assert.Equal(0, rsi.MaxValue);
        }
    }
}
