using Infragistics.Controls.Charts;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The P&amp;L calculator's chart: a data chart whose price axis (BottomAxis) the horizontal
    /// ruler under the chart follows.
    /// </summary>
    public class ProfitLossChart : SeriesViewer
    {
        public ProfitLossChart()
        {
            HorizontalRuler = new ChartRuler();
        }

        public NumericAxisBase BottomAxis { get; set; }

        public ChartRuler HorizontalRuler { get; private set; }
    }
}
