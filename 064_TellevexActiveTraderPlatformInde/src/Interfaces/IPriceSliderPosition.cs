namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces
{
    /// <summary>
    /// A control placed on the price slider at a price.
    /// </summary>
    public interface IPriceSliderPosition
    {
        /// <summary>The distance from the control's top to the point that marks its price.</summary>
        double PositionIndicatorOffset { get; }
    }
}
