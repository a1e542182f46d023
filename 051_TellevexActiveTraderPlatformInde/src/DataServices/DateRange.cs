using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The dates a news search covers: all history (the default), today, or a range of days.
    /// </summary>
    public class DateRange
    {
        public enum DateRangeType
        {
            All,
            Today,
            Range
        }

        public DateRange()
        {
            RangeType = DateRangeType.All;
        }

        public DateRangeType RangeType { get; private set; }

        public DateTime FromDate { get; private set; }

        public DateTime ToDate { get; private set; }

        /// <summary>
        /// Today from 00:00:00 to 23:59:59.
        /// </summary>
        public void SetToday()
        {
            FromDate = DateTime.Today;
            ToDate = DateTime.Today.AddDays(1).AddSeconds(-1);
            RangeType = DateRangeType.Today;
        }

        /// <summary>
        /// From the start of the earlier day to the end of the later one.
        /// </summary>
        public void SetRange(DateTime fromDate, DateTime toDate)
        {
            if (toDate < fromDate)
            {
                DateTime swap = fromDate;
                fromDate = toDate;
                toDate = swap;
            }
            FromDate = fromDate.Date;
            ToDate = toDate.Date.AddDays(1).AddSeconds(-1);
            RangeType = DateRangeType.Range;
        }

        /// <summary>
        /// The given number of whole days back from today, up to the end of today; 0 is today.
        /// </summary>
        public void SetPastXDays(int days)
        {
            SetRange(DateTime.Today.AddDays(-days), DateTime.Today);
        }
    }
}
