/*
 * Lists option strategies, each tagged with a StringValue holding its display text; for example,
 * CallsAndPuts is shown as Calls & Puts.
 */
using Solvenor.Commons.Attributes;

namespace Solvenor.Commons.Enums
{
    public enum OptionStrategy
    {
        [StringValue("Undefined")]
        Undefined = 0,

        [StringValue("Calls & Puts")]
        CallsAndPuts = 1,

        /// <summary>
        /// Members after CallsAndPuts = 1 count up by one, so Calls is 2 and Spread is 18;
        /// inserting a member shifts every later number.
        /// </summary>
        [StringValue("Calls")]
        Calls,

        [StringValue("Puts")]
        Puts,

        [StringValue("Butterfly")]
        Butterfly,

        [StringValue("Buy Write")]
        BuyWrite,

        [StringValue("Calendar")]
        Calendar,

        [StringValue("Collar")]
        Collar,

        [StringValue("Combo")]
        Combo,

        [StringValue("Condor")]
        Condor,

        [StringValue("Diagonal")]
        Diagonal,

        [StringValue("Iron Condor")]
        IronCondor,

        [StringValue("Ratio")]
        Ratio,

        [StringValue("Straddle")]
        Straddle,

        [StringValue("Strangle")]
        Strangle,

        [StringValue("Vertical")]
        Vertical,

        [StringValue("Roll")]
        Roll,

        [StringValue("Custom")]
        Custom,

        [StringValue("Spread")]
    
        Spread

    }
}
