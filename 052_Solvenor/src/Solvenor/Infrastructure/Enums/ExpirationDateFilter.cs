/*
 * Lists expiration date filter choices from Undefined = 0 to All = 4, each tagged with StringValue
 * display text.
 */
using Solvenor.Commons.Attributes;

namespace Solvenor.Infrastructure.Enums
{
    public enum ExpirationDateFilter
    {
        [StringValue("Undefined")]
        Undefined = 0,

        [StringValue("Next 3 Months")]
        Next3Months,

        [StringValue("Next 9 Months")]
        Next9Months,

        [StringValue("After 9 Months")]
        After9Months,

        [StringValue("All")]
        All
    }
}
