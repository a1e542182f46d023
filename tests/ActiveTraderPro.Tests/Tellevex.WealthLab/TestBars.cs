using System;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;

namespace ActiveTraderPro.Tests.WealthLab
{
    /// <summary>
    /// Seven daily bars from Monday 4 March 2024 (O, H, L, C, V), small enough to work the
    /// indicators out by hand.
    /// </summary>
    internal static class TestBars
    {
        internal static readonly double[,] Prices =
        {
            { 10, 11, 9, 10, 100 },
            { 10, 12, 10, 11, 200 },
            { 11, 11, 9, 10, 150 },
            { 10, 13, 10, 12, 300 },
            { 12, 14, 12, 13, 250 },
            { 13, 13, 11, 12, 100 },
            { 12, 15, 12, 14, 400 }
        };

        internal static Bars Daily()
        {
            var bars = new Bars("XYZ", BarScaleType.Daily, 0);
            var date = new DateTime(2024, 3, 4);
            for (int bar = 0; bar < Prices.GetLength(0); bar++)
            {
                bars.Add(date, Prices[bar, 0], Prices[bar, 1], Prices[bar, 2], Prices[bar, 3], Prices[bar, 4]);
                date = date.AddDays(date.DayOfWeek == DayOfWeek.Friday ? 3 : 1);
            }
            return bars;
        }
    }
}
