using System;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Extensions
{
    public static class BarsExtensions
    {
        /// <summary>
        /// True when any actual bar is a domestic intraday bar outside the regular session.
        /// </summary>
        public static bool ContainsExtendedHours(this Bars bars)
        {
            if (bars == null)
            {
                return false;
            }
            for (int bar = 0; bar < bars.CountActual; bar++)
            {
                if (bars.IsExtendedHoursBar(bar))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Labels weekly, two-week, monthly, quarterly and yearly bars with the last workday of
        /// the period they cover (e.g. a week's bar with its Friday). The last bar keeps its own
        /// date while its period has not ended yet. Other scales are left as they are. Returns the
        /// same bars.
        /// </summary>
        public static Bars LabelBarsAtLastDay(this Bars bars)
        {
            if (bars == null)
            {
                return null;
            }
            for (int bar = 0; bar < bars.CountActual; bar++)
            {
                var date = bars.Date[bar];
                DateTime periodEnd;
                switch (bars.Scale)
                {
                    case BarScaleType.Weekly:
                    case BarScaleType.BiWeekly:
                        // The Friday of the bar's week; a two-week bar is stamped in its second week.
                        periodEnd = date.Date.AddDays((5 - (int)date.DayOfWeek + 7) % 7);
                        break;
                    case BarScaleType.Monthly:
                        periodEnd = new DateTime(date.Year, date.Month, 1).AddMonths(1).AddDays(-1);
                        break;
                    case BarScaleType.Quarterly:
                        periodEnd = new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1).AddMonths(3).AddDays(-1);
                        break;
                    case BarScaleType.Yearly:
                        periodEnd = new DateTime(date.Year, 12, 31);
                        break;
                    default:
                        return bars;
                }
                while (periodEnd.DayOfWeek == DayOfWeek.Saturday || periodEnd.DayOfWeek == DayOfWeek.Sunday)
                {
                    periodEnd = periodEnd.AddDays(-1);
                }
                if (bar == bars.CountActual - 1 && periodEnd > DateTime.Today)
                {
                    continue;
                }
                bars.Date[bar] = periodEnd;
            }
            return bars;
        }
    }
}
