/*
 * Lists strike filter choices numbered 0 to 8, each tagged with StringValue display text; Five,
 * Ten and Twenty display as the digits 5, 10 and 20.
 */
using Solvenor.Commons.Attributes;

namespace Solvenor.Infrastructure.Enums
{
    public enum StrikeFilter
    {
        [StringValue("Undefined")]
        Undefined = 0,

        [StringValue("All")]
        All,

        [StringValue("At the Money")]
        AtTheMoney,

        [StringValue("Above the Money")]
        AboveTheMoney,

        [StringValue("Below the Money")]
        BelowTheMoney,

        [StringValue("5")]
        Five,

        [StringValue("10")]
        Ten,

        [StringValue("20")]
        Twenty,

        [StringValue("Custom")]
        Custom
    }
}
