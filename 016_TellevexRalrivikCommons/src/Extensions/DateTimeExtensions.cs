using System;

namespace Tellevex.Ralrivik.Commons.Extensions
{
    /// <summary>
    /// useful extension methods for dates on the US stock market calendar. Work days are Monday to
    /// Friday; the regular session runs 9:30 to 16:00 and the extended session 8:00 to 20:00,
    /// Eastern time. Methods that name a day (MondayOfWeek, LastDayOfMonth ...) return its date at
    /// midnight; methods that move by days keep the time of day.
    /// </summary>
    public static class DateTimeExtensions
    {
        private static readonly TimeSpan RegularOpen = new TimeSpan(9, 30, 0);
        private static readonly TimeSpan RegularClose = new TimeSpan(16, 0, 0);
        private static readonly TimeSpan ExtendedOpen = new TimeSpan(8, 0, 0);
        private static readonly TimeSpan ExtendedClose = new TimeSpan(20, 0, 0);

        /// <summary>
        /// Tells whether the date is a work day (Monday to Friday).
        /// </summary>
        public static bool IsWorkday(this DateTime date)
        {
            return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
        }

        /// <summary>
        /// Gets the opening time of the market on the date's day.
        /// </summary>
        /// <param name="date">the day</param>
        /// <param name="extendedHours">true for the extended session</param>
        public static DateTime MarketOpenTime(this DateTime date, bool extendedHours = false)
        {
            return date.Date + (extendedHours ? ExtendedOpen : RegularOpen);
        }

        /// <summary>
        /// Gets the closing time of the market on the date's day.
        /// </summary>
        /// <param name="date">the day</param>
        /// <param name="extendedHours">true for the extended session</param>
        public static DateTime MarketCloseTime(this DateTime date, bool extendedHours = false)
        {
            return date.Date + (extendedHours ? ExtendedClose : RegularClose);
        }

        /// <summary>
        /// Gets the last moment the (regular) market was open at or before the time: the time
        /// itself during a session, else the close of the latest session that has ended.
        /// </summary>
        public static DateTime LastMarketTime(this DateTime date)
        {
            if (date.IsWorkday())
            {
                if (date > date.MarketCloseTime())
                {
                    return date.MarketCloseTime();
                }

                if (date >= date.MarketOpenTime())
                {
                    return date;
                }
            }

            DateTime day = date.AddDays(-1);
            while (!day.IsWorkday())
            {
                day = day.AddDays(-1);
            }

            return day.MarketCloseTime();
        }

        /// <summary>
        /// Moves the date by a number of work days (back for a negative number), skipping
        /// weekends. A weekend date moved by one lands on the next (or previous) work day.
        /// </summary>
        public static DateTime AddWorkDays(this DateTime date, int workDays)
        {
            int step = workDays < 0 ? -1 : 1;
            int remaining = Math.Abs(workDays);
            while (remaining > 0)
            {
                date = date.AddDays(step);
                if (date.IsWorkday())
                {
                    remaining--;
                }
            }

            return date;
        }

        /// <summary>
        /// Gets the date itself when it is a work day, else the first work day after it.
        /// </summary>
        public static DateTime NextWorkdDay(this DateTime date)
        {
            while (!date.IsWorkday())
            {
                date = date.AddDays(1);
            }

            return date;
        }

        /// <summary>
        /// Gets the date itself when it is a work day, else the last work day before it.
        /// </summary>
        public static DateTime LatestWorkDay(this DateTime date)
        {
            while (!date.IsWorkday())
            {
                date = date.AddDays(-1);
            }

            return date;
        }

        /// <summary>
        /// Gets the Monday of the date's week (weeks run Monday to Sunday).
        /// </summary>
        public static DateTime MondayOfWeek(this DateTime date)
        {
            return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }

        /// <summary>
        /// Gets the Friday of the date's week (weeks run Monday to Sunday).
        /// </summary>
        public static DateTime FridayOfWeek(this DateTime date)
        {
            return date.MondayOfWeek().AddDays(4);
        }

        /// <summary>
        /// Gets the first day of the date's quarter.
        /// </summary>
        public static DateTime FirstDayOfQuarter(this DateTime date)
        {
            return new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1);
        }

        /// <summary>
        /// Gets the last day of the date's month.
        /// </summary>
        public static DateTime LastDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }

        /// <summary>
        /// Gets the last day of the date's quarter.
        /// </summary>
        public static DateTime LastDayOfQuarter(this DateTime date)
        {
            return date.FirstDayOfQuarter().AddMonths(3).AddDays(-1);
        }

        /// <summary>
        /// Gets the last work day of the date's month.
        /// </summary>
        public static DateTime LastWorkDayOfMonth(this DateTime date)
        {
            return date.LastDayOfMonth().LatestWorkDay();
        }

        /// <summary>
        /// Gets the last work day of the date's quarter.
        /// </summary>
        public static DateTime LastWorkDayOfQuarter(this DateTime date)
        {
            return date.LastDayOfQuarter().LatestWorkDay();
        }

        /// <summary>
        /// Gets the last work day of the date's year.
        /// </summary>
        public static DateTime LastWorkDayOfYear(this DateTime date)
        {
            return new DateTime(date.Year, 12, 31).LatestWorkDay();
        }

        /// <summary>
        /// Tells whether the date lies between start and end, both included.
        /// </summary>
        public static bool IsInRange(this DateTime date, DateTime start, DateTime end)
        {
            return date >= start && date <= end;
        }

        /// <summary>
        /// Converts a UTC time to US Eastern time, daylight saving included.
        /// </summary>
        public static DateTime UTCToESTTime(this DateTime utcTime)
        {
            return new DateTime(utcTime.Ticks, DateTimeKind.Unspecified).AddHours(-5).ToDLSTime();
        }

        /// <summary>
        /// Moves an Eastern standard time one hour ahead while US daylight saving time is in
        /// force (from 2:00 on the second Sunday of March to 2:00 on the first Sunday of November).
        /// </summary>
        public static DateTime ToDLSTime(this DateTime standardTime)
        {
            DateTime start = NthSunday(standardTime.Year, 3, 2).AddHours(2);
            DateTime end = NthSunday(standardTime.Year, 11, 1).AddHours(1);
            return standardTime >= start && standardTime < end ? standardTime.AddHours(1) : standardTime;
        }

        private static DateTime NthSunday(int year, int month, int n)
        {
            var first = new DateTime(year, month, 1);
            return first.AddDays((7 - (int)first.DayOfWeek) % 7 + 7 * (n - 1));
        }
    }
}
