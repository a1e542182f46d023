namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// An item of a LiquidQuoteOrderedCollection: its place in the collection and whether the user
    /// fixed it there.
    /// </summary>
    public interface ILiquidQuoteOrderedItem
    {
        int Position { get; set; }

        bool IsFixed { get; set; }
    }
}
