/*
 * Names the bar frequencies a chart can use, and attaches a description text to each one through
 * EnumDescription.
 */
using Tellevex.Ralrivik.Commons.Attributes;

namespace Tellevex.AdvancedChart.Common.Enums
{
    public enum FrequencyScaleType
    {
        [EnumDescription("1 MINUTE")] OneMinute,
        [EnumDescription("5 MINUTE")] FiveMinute,
        [EnumDescription("10 MINUTE")] TenMinute,
        [EnumDescription("15 MINUTE")] FifteenMinute,
        [EnumDescription("30 MINUTE")] ThirtyMinute,
        /// <summary>
        /// Hourly's description is written in minutes, like the shorter frequencies above it.
        /// </summary>
        [EnumDescription("60 MINUTE")] Hourly,
        [EnumDescription("DAILY")] Daily,
        [EnumDescription("WEEKLY")] Weekly,
        [EnumDescription("MONTHLY")] Monthly,
        [EnumDescription("QUARTERLY")] Quarterly,
        [EnumDescription("YEARLY")] Yearly,
        [EnumDescription("Custom Frequency")] Customized,
        [EnumDescription("Not Available")] NotAvailable,
        // The names callers use for the members above.
        Minute = OneMinute,
        /// <summary>
        /// HalfHour shares ThirtyMinute's value of 4, so turning 4 into a name may give either
        /// name.
        /// </summary>
        HalfHour = ThirtyMinute
    }
}
