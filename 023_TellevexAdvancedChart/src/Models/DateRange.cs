/*
 * Pairs a start and end date; nothing checks that the start comes before the end.
 */
using System;

namespace Tellevex.AdvancedChart.Models
{
    public class DateRange
    {
        public DateRange(DateTime startDate, DateTime endDate)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
