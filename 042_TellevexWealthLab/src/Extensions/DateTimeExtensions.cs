using System;

namespace Tellevex.WealthLab.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Moves a standard-time stamp to daylight saving time: one hour later when the local time
        /// zone observes daylight saving time at that moment, unchanged otherwise.
        /// </summary>
        public static DateTime ToDLSTime(this DateTime dateTime)
        {
            return TimeZoneInfo.Local.IsDaylightSavingTime(dateTime) ? dateTime.AddHours(1) : dateTime;
        }
    }
}
