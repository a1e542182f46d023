namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Market timer states.
    /// </summary>
    public enum DTMarketTimerStates
    {
        /// <summary>
        /// The numeric values may be stored or compared elsewhere, so keep each value fixed when
        /// reordering or adding members.
        /// </summary>
        OC915 = 0,
        OC345 = 1,
        OC415 = 2,
    }
}
