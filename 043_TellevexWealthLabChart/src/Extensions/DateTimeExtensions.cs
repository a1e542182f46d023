/*
 * Steps a date forward or back by one synthetic bar for a bar scale, and counts the bars between
 * two dates by stepping forward from the start. Minute bars move by barInterval and roll over to
 * another work day at the market open or close times. Daily bars move with AddWorkDays. Weekly
 * bars add or subtract 7 days, then pass through NextWorkdDay. Monthly, quarterly and yearly bars
 * snap to the first day of the new period, then pass through NextWorkdDay.
 * CalculateSyntheticBarsCount advances only through GetNextSyntheticBarDate, so any change to the
 * bar boundaries there changes the counts too. Each of the three methods throws ArgumentException
 * for any scale outside Minute through Yearly.
 */
using System;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Chart.Extensions
{
	public static class DateTimeExtensions
	{
		/// <summary>
        /// Get the next full DateTime value of the synthetic bar calculated using the bar datetime and scale.
		/// </summary>
		public static DateTime GetNextSyntheticBarDate(this DateTime dt, BarScaleType scale, int barInterval = 0)
		{
		    // barInterval is used only by the Minute case. With its default of 0 a minute step
		    // moves the time only when it is already past the close.
		    switch (scale)
		    {
                case BarScaleType.Minute:
		            dt = dt.AddMinutes(barInterval);

		            DateTime marketOpenTime = dt.MarketOpenTime();
		            DateTime marketCloseTime = dt.MarketCloseTime();

		            // The roll-over happens only strictly after the close minute. For example,
		            // with open 9:30, close 16:00 and interval 5, a time of 15:58 becomes 16:03
		            // and rolls to the next work day at 9:35.
		            if (dt.Hour > marketCloseTime.Hour || (dt.Hour == marketCloseTime.Hour && dt.Minute > marketCloseTime.Minute))
		            {
		                dt = dt.AddWorkDays(1).Date;
                        // Seconds are reset to zero, and the day comes from AddWorkDays(1) with
                        // its time of day removed.
                        dt = new DateTime(dt.Year, dt.Month, dt.Day, marketOpenTime.Hour, marketOpenTime.Minute, 0);
		                dt = dt.AddMinutes(barInterval);
		            }

		            break;
                case BarScaleType.Daily:
                    dt = dt.AddWorkDays(1);
		            break;
                case BarScaleType.Weekly:
                    dt = dt.AddDays(7).NextWorkdDay();
                    break;
                case BarScaleType.Monthly:
                    dt = dt.AddMonths(1);
                    // The day of the month is thrown away. For a 31st followed by a shorter month,
                    // AddMonths clamps to that month's last day, and the result is then reset to
                    // the 1st.
                    dt = new DateTime(dt.Year, dt.Month, 1).NextWorkdDay();
                    break;
                case BarScaleType.Quarterly:
                    dt = dt.AddMonths(3);
                    dt = new DateTime(dt.Year, dt.Month, 1).NextWorkdDay();                                        
                    break;
                case BarScaleType.Yearly:
                    // The yearly step ignores month and day and always starts from the first day
                    // of the next year.
                    dt = new DateTime(dt.Year + 1, 1, 1).NextWorkdDay();                    
                    break;
                default:
                    throw new ArgumentException("Unsupported Scale in Synthetic Bars operation: " + scale);                    
		    }
		    return dt;
		}

        /// <summary>
        /// Get the previous full DateTime value of the synthetic bar calculated using the bar datetime and scale.
        /// </summary>
        public static DateTime GetPreviousSyntheticBarDate(this DateTime dt, BarScaleType scale, int barInterval = 0)
        {
            switch (scale)
            {
                case BarScaleType.Minute:
                    dt = dt.AddMinutes(-barInterval);

                    DateTime marketOpenTime = dt.MarketOpenTime();
                    DateTime marketCloseTime = dt.MarketCloseTime();

                    // Backward roll-over triggers at or before the open minute. For example, with
                    // open 9:30, close 16:00 and interval 5, a time of 9:35 becomes 9:30 and lands
                    // on the previous work day at 16:00. Unlike the forward step, no interval is
                    // subtracted after the jump.
                    if (dt.Hour < marketOpenTime.Hour || (dt.Hour == marketOpenTime.Hour && dt.Minute <= marketOpenTime.Minute))
                    {
                        dt = dt.AddWorkDays(-1).Date;
                        dt = new DateTime(dt.Year, dt.Month, dt.Day, marketCloseTime.Hour, marketCloseTime.Minute, 0);
                    }

                    break;
                case BarScaleType.Daily:
                    dt = dt.AddWorkDays(-1);
                    break;
                case BarScaleType.Weekly:
                    // Even when stepping backward, the adjustment after subtracting 7 days goes
                    // through NextWorkdDay.
                    dt = dt.AddDays(-7).NextWorkdDay();
                    break;
                case BarScaleType.Monthly:
                    dt = dt.AddMonths(-1);
                    dt = new DateTime(dt.Year, dt.Month, 1).NextWorkdDay();
                    break;
                case BarScaleType.Quarterly:
                    dt = dt.AddMonths(-3);
                    dt = new DateTime(dt.Year, dt.Month, 1).NextWorkdDay();
                    break;
                case BarScaleType.Yearly:
                    dt = new DateTime(dt.Year - 1, 1, 1).NextWorkdDay();
                    break;
                default:
                    throw new ArgumentException("Unsupported Scale in Synthetic Bars operation: " + scale);                    
            }
            return dt;
        }

		/// <summary>
		/// Calculate the number of bars the specified datetimes cover.
		/// </summary>
		public static int CalculateSyntheticBarsCount(this DateTime dateFrom, DateTime dateTo, BarScaleType scale, int barInterval)
		{
		    // The count starts at 1, so two dates inside the same bar give 1. The walk starts from
		    // dateFrom after NextWorkdDay, not from dateFrom itself.
		    var dtCurrent = dateFrom.NextWorkdDay();
		    var barCount = 1;

			switch (scale)
			{
                case BarScaleType.Minute:
		            // Minute positions are compared by year, then day of year, then hour and
		            // minute. Seconds are ignored, so a dateTo differing only in seconds adds no
		            // bar.
		            while (dtCurrent.Year < dateTo.Year
		                   || dtCurrent.DayOfYear < dateTo.DayOfYear
		                   || (dtCurrent.DayOfYear == dateTo.DayOfYear
		                       && (dtCurrent.Hour < dateTo.Hour
		                           || (dtCurrent.Hour == dateTo.Hour && dtCurrent.Minute < dateTo.Minute))))
		            {
		                dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale, barInterval);
                        barCount++;
		            }
		            break;
                case BarScaleType.Daily:
                    // The walk steps one work day at a time through the earlier years first, then
                    // through the days of dateTo's year.
                    while (dtCurrent.Year < dateTo.Year)
		            {
		                dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale);
                        barCount++;
		            }

                    // If the year loop ends past dateTo's year, the day loop is skipped.
                    if (dtCurrent.Year == dateTo.Year)
                    {
                        while (dtCurrent.DayOfYear < dateTo.DayOfYear)
                        {
                            dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale);
                            barCount++;
                        }
                    }
		            break;
                case BarScaleType.Weekly:
		            while (dtCurrent.Year < dateTo.Year)
		            {
		                dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale);
                        barCount++;
		            }

                    if (dtCurrent.Year == dateTo.Year)
                    {
                        while (dtCurrent.DayOfYear < dateTo.DayOfYear)
                        {

                            // The walk stops once dtCurrent is in the same week as dateTo by
                            // MondayOfWeek, so a dateTo later in that week adds no extra bar.
                            if (dtCurrent.MondayOfWeek() != dateTo.MondayOfWeek())
                            {                                 
                                dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale);
                                barCount++;
                            }
                            else
                            {                                
                                break;
                            }
                        }
                    }
                    break;
                case BarScaleType.Monthly:
		            // The walk stops when both dates give the same LastDayOfMonth. Starting
		            // mid-month and ending two months later gives 1 (start), then 2 (start of next
		            // month), then 3 (start of the month after). The Year guard ends the loop if
		            // the walk passes dateTo's year.
		            while (dtCurrent.Year <= dateTo.Year)
		            {                             
                        if (dtCurrent.LastDayOfMonth() == dateTo.LastDayOfMonth())
                            break;
                        
                        dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale);
                        barCount++;
		            }
                    break;
                case BarScaleType.Quarterly:
                    while (dtCurrent.Year <= dateTo.Year)
                    {
                        // This works like the monthly case, with the two dates matched by
                        // FirstDayOfQuarter.
                        if (dtCurrent.FirstDayOfQuarter() == dateTo.FirstDayOfQuarter())
                            break;
                        
                        dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale);
                        barCount++;
                    }
                    break;
                case BarScaleType.Yearly:
                    // The walk counts one bar per calendar year, so dates in year Y and year Y+2
                    // give 3.
                    while (dtCurrent.Year < dateTo.Year)
		            {                        
                        dtCurrent = dtCurrent.GetNextSyntheticBarDate(scale);
                        barCount++;
		            }
                    break;
                default:
                    throw new ArgumentException("Unsupported Scale in Synthetic Bars operation: " + scale);                    
				
			}
		    return barCount;
		}
	}
}
