namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// One day of price history placed on the chart: its x position and the y positions of open,
    /// high, low and close, with the values shown in its tooltip.
    /// </summary>
    public class OhlcPoint
    {
        public OhlcPoint(double x, double open, double high, double low, double close, HistoryTooltip tooltip)
        {
            X = x;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Tooltip = tooltip;
        }

        public double X { get; private set; }

        public double Open { get; private set; }

        public double High { get; private set; }

        public double Low { get; private set; }

        public double Close { get; private set; }

        public HistoryTooltip Tooltip { get; private set; }
    }
}
