/*
 * Bit flags naming parts of the chart preferences, so that several parts can be combined in one
 * value.
 */
using System;

namespace Tellevex.AdvancedChart.Common.Enums
{
    [Flags]
    public enum ChartPreferenceType
    {
        None = 0,
        DrawingObjects = 1,
        RecentIndicators = 2,
        ChartViews = 4,
        ChartViewsCollection = ChartViews,
        LastUsedViewName = 8,
        DefaultViewName = 16,
        CurrentChartState = 32,
        /// <summary>
        /// All is 63, which is 1+2+4+8+16+32.
        /// </summary>
        All = DrawingObjects | RecentIndicators | ChartViews | LastUsedViewName | DefaultViewName | CurrentChartState
    }
}
