/*
 * Maps ChartPreferenceType values to upper-case key strings and splits a flags combination into
 * its single members. ToName handles the six single values listed in its switch. ToList walks
 * every declared value except None and All and keeps the ones whose bits are set.
 */
using System;
using System.Collections.Generic;
using Tellevex.AdvancedChart.Common.Enums;

namespace Tellevex.AdvancedChart.Common.Extensions
{
    public static class ChartPreferenceTypeExtensions
    {
        public static string ToName(this ChartPreferenceType preference)
        {
            switch (preference)
            {
                case ChartPreferenceType.ChartViews:
                    return "CHART_VIEWS";
                case ChartPreferenceType.CurrentChartState:
                    return "CURRENT_CHART_STATE";
                case ChartPreferenceType.DefaultViewName:
                    return "DEFAULT_VIEW_NAME";
                case ChartPreferenceType.DrawingObjects:
                    return "DRAWING_OBJECTS";
                case ChartPreferenceType.LastUsedViewName:
                    return "LAST_USED_VIEW_NAME";
                case ChartPreferenceType.RecentIndicators:
                    return "RECENT_INDICATORS";
            }
            // None, All and any combined value have no case, so they return null.
            return null;
        }

        public static List<ChartPreferenceType> ToList(this ChartPreferenceType preferences)
        {
            var singleTypes = new List<ChartPreferenceType>();
            // Enum.GetValues returns values sorted by magnitude, which makes the result list the
            // flags lowest first.
            var types = Enum.GetValues(typeof(ChartPreferenceType));
            // Adding enums into list from lowest to highest to keep things in right order.
            foreach (ChartPreferenceType type in types)
            {
                switch (type)
                {
                    // None is skipped because HasFlag of a zero value is true for every input. All
                    // is skipped so that only single members are returned.
                    case ChartPreferenceType.None:
                    case ChartPreferenceType.All:
                        break;
                    default:
                        // HasFlag is true when all bits of type are set in preferences. For
                        // example, ChartViews combined with DrawingObjects yields exactly those
                        // two.
                        if (preferences.HasFlag(type))
                        {
                            singleTypes.Add(type);
                        }
                        break;
                }
            }
            return singleTypes;
        }
    }
}
