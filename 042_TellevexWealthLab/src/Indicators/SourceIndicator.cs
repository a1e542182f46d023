namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Base of the indicators computed from one source series. The chart plots such an
    /// indicator in the pane of its Source and names panes after the source's description.
    /// </summary>
    public abstract class SourceIndicator : DataSeries
    {
        protected SourceIndicator(DataSeries source, string description)
            : base(source, description)
        {
            this.Source = source;
        }

        public DataSeries Source { get; private set; }
    }
}
