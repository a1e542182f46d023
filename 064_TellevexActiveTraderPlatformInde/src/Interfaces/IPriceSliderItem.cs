namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces
{
    /// <summary>
    /// An item (order or alert) shown at its price on Trade Armor's price slider.
    /// </summary>
    public interface IPriceSliderItem
    {
        /// <summary>The item's key on the slider (order number or trigger id).</summary>
        string Key { get; }

        double Price { get; }
    }
}
