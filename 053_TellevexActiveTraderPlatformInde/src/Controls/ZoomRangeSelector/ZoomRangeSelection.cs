namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ZoomRangeSelector
{
    /// <summary>
    /// The price range the user drags on the P&amp;L chart; ZoomRangeSelectedCommand repopulates the
    /// P&amp;L table between Start and End.
    /// </summary>
    public class ZoomRangeSelection
    {
        public ZoomRangeSelection(double start, double end)
        {
            Start = start;
            End = end;
        }

        public double Start { get; private set; }

        public double End { get; private set; }
    }
}
