/*
 * Relates chart time periods to bar scales and display labels. GetDefaultBarData picks the scale
 * and interval a period starts with. IsPrimaryAlternative tells whether a given bar scale is
 * accepted for a period, and ToName gives the label. Several checks compare BarScaleType values
 * with <= and >=, so their results depend on the enum's declared order.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;

namespace Tellevex.AdvancedChart.Common.Extensions
{
    public static class TimePeriodTypeExtensions
    {
        /// <summary>
        /// Evaluates the given chart TimePeriod to determine if the underlying BarData path is the Primary default for the given time frame.
        /// </summary>
        public static bool IsPrimaryAlternative(this TimePeriodType timePeriod, BarDataScale barData)
        {
            switch (timePeriod)
            {
                case TimePeriodType.Today:
                case TimePeriodType.OneDay:
                case TimePeriodType.TwoDay:
                    // The one- and two-day periods, including Today, accept any intraday bars
                    // whatever their interval.
                    return barData.IsIntraday; //intra days
                case TimePeriodType.FiveDay:
                    // Daily bars pass, as do intraday bars with an interval of at least 5. An
                    // interval of 1 fails, while 5 or 15 passes.
                    return barData.Scale == BarScaleType.Daily || (barData.IsIntraday && barData.BarInterval >= 5);
                case TimePeriodType.TenDay:
                    // Same rule as five days with a threshold of 10, so the default interval of 15
                    // passes and 5 fails.
                    return barData.Scale == BarScaleType.Daily || (barData.IsIntraday && barData.BarInterval >= 10);
                case TimePeriodType.OneMonth:
                    // The threshold is 30, which equals this period's default interval, so that
                    // default is accepted.
                    return barData.Scale == BarScaleType.Daily || (barData.IsIntraday && barData.BarInterval >= 30);
                case TimePeriodType.ThreeMonth:             
                    // Only non-intraday scales at or below BiWeekly in the enum's order are
                    // accepted.
                    return !barData.IsIntraday && barData.Scale <= BarScaleType.BiWeekly;
                case TimePeriodType.SixMonth:
                case TimePeriodType.YearToDate:
                case TimePeriodType.OneYear:
                case TimePeriodType.TwoYear:
                    // Only these four named scales are accepted, so any intraday scale returns
                    // false.
                    return barData.Scale == BarScaleType.Daily || barData.Scale == BarScaleType.Weekly 
                        || barData.Scale == BarScaleType.BiWeekly || barData.Scale == BarScaleType.Monthly;
                case TimePeriodType.FiveYear:
                case TimePeriodType.TenYear:
                    return !barData.IsIntraday;                                
                case TimePeriodType.Max:
                    // Only non-intraday scales at or above BiWeekly in the enum's order are
                    // accepted.
                    return !barData.IsIntraday && barData.Scale >= BarScaleType.BiWeekly;
            }

            // Any period without a case returns false.
            return false;
        }

        public static BarDataScale GetDefaultBarData(this TimePeriodType timePeriodType)
        {
            switch (timePeriodType)
            {              
                case TimePeriodType.Today:
                case TimePeriodType.OneDay:
                case TimePeriodType.TwoDay:
                    // Intraday defaults use Minutely with intervals of 1, 5, 15 and 30 as periods
                    // grow from a day to a month. Longer periods use interval 0 with a
                    // non-intraday scale.
                    return new BarDataScale(BarScaleType.Minutely, 1);
                case TimePeriodType.FiveDay:
                    return new BarDataScale(BarScaleType.Minutely, 5);
                case TimePeriodType.TenDay:
                    return new BarDataScale(BarScaleType.Minutely, 15);
                case TimePeriodType.OneMonth:
                    return new BarDataScale(BarScaleType.Minutely, 30);
                case TimePeriodType.ThreeMonth:
                case TimePeriodType.SixMonth:
                case TimePeriodType.YearToDate:
                case TimePeriodType.OneYear:
                case TimePeriodType.TwoYear:
                    return new BarDataScale(BarScaleType.Daily, 0);
                case TimePeriodType.FiveYear:
                    // Five years defaults to Weekly, while ten years and Max both default to
                    // BiWeekly.
                    return new BarDataScale(BarScaleType.Weekly, 0);
                case TimePeriodType.TenYear:
                    return new BarDataScale(BarScaleType.BiWeekly, 0);
                case TimePeriodType.Max:
                    return new BarDataScale(BarScaleType.BiWeekly, 0);
                default:
                    // Any period without a case falls back to Daily bars.
                    return new BarDataScale(BarScaleType.Daily, 0);
            }
        }

        /// <summary>
        /// Produces the display label for a period.
        /// </summary>
        public static string ToName(this TimePeriodType timePeriod)
        {
            switch (timePeriod)
            {
                case TimePeriodType.Today:
                    // Only values listed in the switch get a specific label.
                    return "Today";
                case TimePeriodType.TwoDay:
                    return "2 Days";
                case TimePeriodType.FiveDay:
                    return "5 Days";
                case TimePeriodType.TenDay:
                    return "10 Days";
                case TimePeriodType.OneMonth:
                    return "1 Month";
                case TimePeriodType.ThreeMonth:
                    return "3 Months";
                case TimePeriodType.SixMonth:
                    return "6 Months";
                case TimePeriodType.YearToDate:
                    return "Year to Date";
                case TimePeriodType.OneYear:
                    return "1 Year";
                case TimePeriodType.FiveYear:
                    return "5 Years";
                case TimePeriodType.TenYear:
                    return "10 Years";
                case TimePeriodType.Max:
                    return "Max";
            }
            // Values without a case, OneDay among them, return Default.
            return "Default";
        }
    }
}
