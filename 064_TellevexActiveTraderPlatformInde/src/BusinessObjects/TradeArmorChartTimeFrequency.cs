/*
 * Pairs a chart time period and a frequency scale, both enum values from the advanced-chart
 * library, with a display description for each.
 */
using Tellevex.AdvancedChart.Common.Enums;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class TradeArmorChartTimeFrequency
    {
        /// <summary>
        /// Arguments map one to one onto the four settable properties with no checks, so null
        /// descriptions are kept as given.
        /// </summary>
        public TradeArmorChartTimeFrequency(TimePeriodType inTimePeriod, FrequencyScaleType inFrequencyScale, string inTimePeriodDescription, string inFrequencyDescription)
        {
            TimePeriod = inTimePeriod;
            FrequencyScale = inFrequencyScale;
            TimePeriodDescription = inTimePeriodDescription;
            FrequencyDescription = inFrequencyDescription;
        }
        public TimePeriodType TimePeriod { get; set; }
        public FrequencyScaleType FrequencyScale { get; set; }
        public string TimePeriodDescription { get; set; }
        public string FrequencyDescription { get; set; }
    }
}
