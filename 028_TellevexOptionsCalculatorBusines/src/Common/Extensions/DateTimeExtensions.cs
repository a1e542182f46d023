using System;

namespace Tellevex.OptionsCalculator.Common.Extensions
{
    /// <summary>
    /// Date helpers of the options calculator.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Compares two dates by calendar day only, ignoring the time of day.
        /// </summary>
        /// <returns>less than 0, 0 or more than 0 as the day of <paramref name="date"/> is before, the same as or after that of <paramref name="other"/></returns>
        public static int CompareDateByDay(this DateTime date, DateTime other)
        {
            return date.Date.CompareTo(other.Date);
        }
    }
}
