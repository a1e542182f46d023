/*
 * Defines two states for a time-and-sales cache item, Completed being zero.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public enum TimeAndSalesCacheItemStatus
    {
        Completed = 0,
        Updated
    }
}
