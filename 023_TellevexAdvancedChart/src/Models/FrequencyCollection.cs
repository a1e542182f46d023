/*
 * Builds, at construction, a fixed list of fourteen PrimaryFrequencies, one for each
 * TimePeriodType from Today to Max. Each entry marks which bar intervals count as primary for that
 * period. Entries are added from the shortest period to the longest, and the list keeps that
 * order. Flags not named in an initializer keep whatever PrimaryFrequencies sets by default, and
 * every entry sets HasSecondaryOptions to true. As the period grows, the finest intraday intervals
 * drop out and coarser intervals are added.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.ViewModels;
using System.Collections.Generic;

namespace Tellevex.AdvancedChart.Models
{
    /// <summary>
    /// Because the class derives from List, callers can still add, remove or reorder entries after
    /// construction.
    /// </summary>
    public class FrequencyCollection : List<PrimaryFrequencies>
    {
        public FrequencyCollection()
        {
            // Today marks all six intraday intervals, from one minute to sixty minutes, and no
            // daily or longer interval.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.Today,
                    IsOneMinutePrimary = true,
                    IsFiveMinutePrimary = true,
                    IsTenMinutePrimary = true,
                    IsFifteenMinutePrimary = true,
                    IsThirtyMinutePrimary = true,
                    IsSixtyMinutePrimary = true,
                    HasSecondaryOptions = true
                });
            // Same flags as Today: all six intraday intervals only.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.OneDay,
                    IsOneMinutePrimary = true,
                    IsFiveMinutePrimary = true,
                    IsTenMinutePrimary = true,
                    IsFifteenMinutePrimary = true,
                    IsThirtyMinutePrimary = true,
                    IsSixtyMinutePrimary = true,
                    HasSecondaryOptions = true
                });
            // Two days repeats the Today set as well.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.TwoDay,
                    IsOneMinutePrimary = true,
                    IsFiveMinutePrimary = true,
                    IsTenMinutePrimary = true,
                    IsFifteenMinutePrimary = true,
                    IsThirtyMinutePrimary = true,
                    IsSixtyMinutePrimary = true,
                    HasSecondaryOptions = true
                });
            // Five days drops the one-minute interval and adds daily as primary.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.FiveDay,
                    IsFiveMinutePrimary = true,
                    IsTenMinutePrimary = true,
                    IsFifteenMinutePrimary = true,
                    IsThirtyMinutePrimary = true,
                    IsSixtyMinutePrimary = true,
                    IsDailyPrimary = true,
                    HasSecondaryOptions = true
                });
            // Ten days also drops five minutes, leaving ten minutes through daily.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.TenDay,
                    IsTenMinutePrimary = true,
                    IsFifteenMinutePrimary = true,
                    IsThirtyMinutePrimary = true,
                    IsSixtyMinutePrimary = true,
                    IsDailyPrimary = true,
                    HasSecondaryOptions = true
                });
            // One month keeps only the thirty- and sixty-minute intraday intervals, plus daily.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.OneMonth,
                    IsThirtyMinutePrimary = true,
                    IsSixtyMinutePrimary = true,
                    IsDailyPrimary = true,
                    HasSecondaryOptions = true
                });
            // Three months is the first period with no intraday interval: daily, weekly and
            // monthly.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.ThreeMonth,
                    IsDailyPrimary = true,
                    IsWeeklyPrimary = true,
                    IsMonthlyPrimary = true,
                    HasSecondaryOptions = true
                });
            // Six months adds quarterly, giving daily through quarterly.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.SixMonth,
                    IsDailyPrimary = true,
                    IsWeeklyPrimary = true,
                    IsMonthlyPrimary = true,
                    IsQuarterlyPrimary = true,
                    HasSecondaryOptions = true
                });
            // Year-to-date, one year and two years repeat the six-month set exactly.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.YearToDate,
                    IsDailyPrimary = true,
                    IsWeeklyPrimary = true,
                    IsMonthlyPrimary = true,
                    IsQuarterlyPrimary = true,
                    HasSecondaryOptions = true
                });
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.OneYear,
                    IsDailyPrimary = true,
                    IsWeeklyPrimary = true,
                    IsMonthlyPrimary = true,
                    IsQuarterlyPrimary = true,
                    HasSecondaryOptions = true
                });
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.TwoYear,
                    IsDailyPrimary = true,
                    IsWeeklyPrimary = true,
                    IsMonthlyPrimary = true,
                    IsQuarterlyPrimary = true,
                    HasSecondaryOptions = true
                });
            // Five years adds yearly, giving daily through yearly, and ten years repeats this set.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.FiveYear,
                    IsDailyPrimary = true,
                    IsWeeklyPrimary = true,
                    IsMonthlyPrimary = true,
                    IsQuarterlyPrimary = true,
                    IsYearlyPrimary = true,
                    HasSecondaryOptions = true
                });
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.TenYear,
                    IsDailyPrimary = true,
                    IsWeeklyPrimary = true,
                    IsMonthlyPrimary = true,
                    IsQuarterlyPrimary = true,
                    IsYearlyPrimary = true,
                    HasSecondaryOptions = true
                });
            // Max drops daily and weekly and keeps monthly, quarterly and yearly only.
            this.Add(new PrimaryFrequencies() 
                { 
                    Frequency = TimePeriodType.Max,
                    IsMonthlyPrimary = true,
                    IsQuarterlyPrimary = true,
                    IsYearlyPrimary = true,
                    HasSecondaryOptions = true
                });
        }
    }
}
