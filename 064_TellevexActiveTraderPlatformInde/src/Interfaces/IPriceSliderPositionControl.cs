namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces
{
    /// <summary>
    /// An order or alert control placed on the price slider at its price.
    /// </summary>
    public interface IPriceSliderPositionControl
    {
        double Price { get; }

        /// <summary>The vertical shift that moves the control to its price on the slider.</summary>
        double TransformOffset { get; set; }
    }
}
