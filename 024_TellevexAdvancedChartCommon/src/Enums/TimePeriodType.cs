/*
 * Names the time spans a chart can cover, each with a short label from EnumDescription, and adds a
 * Select entry at the end.
 */
using Tellevex.Ralrivik.Commons.Attributes;

namespace Tellevex.AdvancedChart.Common.Enums
{
    public enum TimePeriodType
    {
        [EnumDescription("TODAY")] Today,
        [EnumDescription("1D")] OneDay,
        [EnumDescription("2D")] TwoDay,
        [EnumDescription("5D")] FiveDay,
        [EnumDescription("10D")] TenDay,
        [EnumDescription("1M")] OneMonth,
        [EnumDescription("3M")] ThreeMonth,
        [EnumDescription("6M")] SixMonth,
        /// <summary>
        /// YearToDate is 8, and the YTD alias below shares that value, so both names parse to this
        /// member.
        /// </summary>
        [EnumDescription("YTD")] YearToDate,
        [EnumDescription("1Y")] OneYear,
        [EnumDescription("2Y")] TwoYear,
        [EnumDescription("5Y")] FiveYear,
        [EnumDescription("10Y")] TenYear,
        [EnumDescription("MAX")] Max,
        [EnumDescription("Select")] Select,
        // The name callers use for the member above.
        YTD = YearToDate
    }
}
