using Tellevex.WealthLab.Chart.ChartStyles;

namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// Chart-wide defaults. The default chart style is the OHLC bar style, the style the chart
    /// hosts fall back to as well.
    /// </summary>
    public static class ChartsFacade
    {
        private static readonly ChartStyle _defaultStyle = new BarChartStyle();

        public static ChartStyle DefaultStyle
        {
            get { return _defaultStyle; }
        }
    }
}
