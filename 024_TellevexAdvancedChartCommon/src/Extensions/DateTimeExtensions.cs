/*
 * Computes market timestamps on top of IsWorkday, MarketOpenTime and MarketCloseTime from a shared
 * extensions library. MarketTimeStamp returns the input itself during a session. Otherwise it
 * returns MostRecentMarketEndTime, which steps back to a work day and takes its close.
 */
using System;
using Tellevex.Ralrivik.Commons.Extensions;

namespace Tellevex.AdvancedChart.Common.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime LastWorkDay(this DateTime dateTime)
        {
            // The date always moves back at least one day, even when the input is already a work
            // day. The time of day is carried along unchanged.
            do
            {
                dateTime = dateTime.AddDays(-1);
            } while (!dateTime.IsWorkday());

            return dateTime;
        }

        public static bool IsMarketTime(this DateTime dateTime, bool extendedHours)
        {
            if (!dateTime.IsWorkday()) 
                return false;

            // Both bounds are inclusive, so a time exactly at the open or at the close counts as
            // market time.
            return dateTime >= dateTime.MarketOpenTime(extendedHours) && dateTime <= dateTime.MarketCloseTime(extendedHours);
        }

        public static DateTime MostRecentMarketEndTime(this DateTime dateTime, bool extendedHours)
        {
            // On a non-work day, the method steps back to the nearest earlier work day and returns
            // its close.
            if (!dateTime.IsWorkday())
            {
                do
                {
                    dateTime = dateTime.AddDays(-1);
                } while (!dateTime.IsWorkday());
                    
                return dateTime.MarketCloseTime(extendedHours);
            }

            // On a work day at or before the close, which includes times before the open, the
            // previous work day's close is returned. After the close, today's close is returned.
            if (dateTime <= dateTime.MarketCloseTime(extendedHours))
            {
                return dateTime.LastWorkDay().MarketCloseTime(extendedHours);
            }
            return dateTime.MarketCloseTime(extendedHours);
        }

        public static DateTime MarketTimeStamp(this DateTime dateTime, bool extendedHours)
        {
            // During a session the exact time is kept. Outside one, the timestamp snaps to a
            // session close.
            if (dateTime.IsMarketTime(extendedHours)) 
                return dateTime;

            return dateTime.MostRecentMarketEndTime(extendedHours);
        }
    }
}
