namespace Tellevex.WealthLab.Events
{
    /// <summary>
    /// Completed historical data request: the bars that were loaded.
    /// </summary>
    public class HistoricalDataResponse
    {
        public HistoricalDataResponse(Bars bars)
        {
            this.Bars = bars;
        }

        public Bars Bars { get; private set; }
    }
}
