/*
 * Represents a date filter as a pair of whole-day bounds plus a tag for the kind of range. Each
 * Set method fills fromDate with the start of a day at 00:00:00 and toDate with the end of a day
 * at 23:59:59, on the local clock, and records the matching type. The public fields are the data
 * members, and the three properties are read-only views of them. SetAny changes only the type and
 * leaves the dates as they were, so RangeType decides whether the dates apply.
 */
using System;
using System.Runtime.Serialization;

namespace Solvenor.Commons.Utility
{
    /// <summary>
    /// Class for encapsulating date ranges
    /// </summary>
    [DataContract]
    public class DateRange
    {
#pragma warning disable 1591
        public enum DateRangeType
        {
            Any = 0,
            Today,
            Yesterday,
            PastXDays,
            PastXMonths,
            DateRange,
            CustomDate
        }
#pragma warning restore 1591

        //properties
        /// <summary>
        /// Date on the range
        /// </summary>
        [DataMember] public DateRangeType dateType;
        /// <summary>
        /// Both bounds stay at DateTime.MinValue until a Set method other than SetAny runs.
        /// </summary>
        [DataMember] public DateTime fromDate;
        [DataMember] public DateTime toDate;

        public DateRange()
        {
            SetAny();
        }

#pragma warning disable 1591
        public void SetAny()
        {
            this.dateType = DateRangeType.Any;
        }

        public void SetToday()
        {
            DateTime today = System.DateTime.Today;

            this.fromDate = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0);
            // Ends at 23:59:59 exactly, so a time within the final second, such as 23:59:59.500,
            // falls after toDate.
            this.toDate = new DateTime(today.Year, today.Month, today.Day, 23, 59, 59);

            this.dateType = DateRangeType.Today;
        }

        public void SetYesterday()
        {
            DateTime yesterday = System.DateTime.Today;

            // DateTime handles crossing month and year boundaries; for example, 1 March becomes
            // the last day of February.
            yesterday = (yesterday.Subtract(new TimeSpan(1, 0, 0, 0)));
            this.fromDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 0, 0, 0);
            this.toDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, 23, 59, 59);

            this.dateType = DateRangeType.Yesterday;
        }

        public void SetPastXDays(int days)
        {
            // Uses Now, but only the date parts are kept, so the result matches what Today would
            // give.
            DateTime localDate = System.DateTime.Now;

            this.toDate = new DateTime(localDate.Year, localDate.Month, localDate.Day, 23, 59, 59);

            // For example, days = 7 on the 10th gives the 3rd at 00:00:00 to the 10th at 23:59:59,
            // eight calendar days including today. A negative value puts fromDate after toDate,
            // and nothing here reorders them.
            localDate = localDate.Subtract(new TimeSpan(days, 0, 0, 0));
            this.fromDate = new DateTime(localDate.Year, localDate.Month, localDate.Day, 0, 0, 0);

            this.dateType = DateRangeType.PastXDays;
        }

        public void SetPastXMonths(int months)
        {
            DateTime localDate = System.DateTime.Now;

            this.toDate = new DateTime(localDate.Year, localDate.Month, localDate.Day, 23, 59, 59);

            // Each month counts as 30 days rather than a calendar month. For example, months = 3
            // on 31 May subtracts 90 days, giving 2 March.
            localDate = localDate.Subtract(new TimeSpan((months * 30), 0, 0, 0));
            this.fromDate = new DateTime(localDate.Year, localDate.Month, localDate.Day, 0, 0, 0);

            this.dateType = DateRangeType.PastXMonths;
        }

        public void SetCustomDate(DateTime customDate)
        {
            this.fromDate = new DateTime(customDate.Year, customDate.Month, customDate.Day, 0, 0, 0);
            this.toDate = new DateTime(customDate.Year, customDate.Month, customDate.Day, 23, 59, 59);

            this.dateType = DateRangeType.CustomDate;
        }

        public void SetRange(DateTime fromDate, DateTime toDate)
        {
            // determine valid range
            if (fromDate > toDate)
            {
                // Reversed bounds are swapped. For example, from the 12th to the 5th becomes the
                // 5th at 00:00:00 to the 12th at 23:59:59. The parameters shadow the fields, which
                // is why the fields are written through this.
                this.fromDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0);
                this.toDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 23, 59, 59);
            }
            else
            {
                this.fromDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day, 0, 0, 0);
                this.toDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, 23, 59, 59);
            }

            this.dateType = DateRangeType.DateRange;
        }

        /// <summary>
        /// Read-only view of the range type; the fields can only be changed through the Set methods
        /// or by writing the public fields directly.
        /// </summary>
        public DateRangeType RangeType
        {
            get { return dateType; }
        }

        public DateTime FromDate
        {
            get { return fromDate; }
        }

        public DateTime ToDate
        {
            get { return toDate; }
        }
#pragma warning restore 1591
    }
}
