namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The titles of the option chain's P&amp;L drawer for the chosen row and side.
    /// </summary>
    public class DrawerData
    {
        public string BidAskStrategy { get; set; }

        public string DrawerTitle { get; set; }
    }
}
