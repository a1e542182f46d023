/*
 * Base class for price chart styles. It holds the Bars series and supplies default per-bar value
 * ranges, hit testing, a single reused price tooltip, bar width, and the
 * close-versus-previous-close brush that the bar and line styles use for colour. Subclasses only
 * have to implement Render.
 */
using System.Windows.Media;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Models
{
    public abstract class ChartStyle : PlottedObject
    {
        public ChartStyle() { }

        public ChartStyle(Bars bars, Contracts.IChartHost host, ChartPane pane)
        {
            Bars = bars;
            ChartHost = host;
            Pane = pane;
        }


        public Bars Bars { get; internal set; }

        public virtual double MeasureBar(int bar)
        {
            return ChartHost.BarSpacing;
        }

        public override double GetHighestValue(int bar)
        {
            // Gives NaN for bars outside 0..Count-1 rather than indexing past the series.
            if (bar < 0 || bar >= Bars.Count)
                return double.NaN;
            return Bars.High[bar];
        }

        public override double GetLowestValue(int bar)
        {
            if (bar < 0 || bar >= Bars.Count)
                return double.NaN;
            return Bars.Low[bar];
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            // y arrives measured including the menu strip at the top of the pane, so it is shifted
            // first. A bar counts as hit when y lies within 4 pixels above its high or 4 pixels
            // below its low.
            y -= Pane.MenuPaneHeight;
            double yHigh = Pane.ConvertValueToY(Bars.High[bar]);
            double yLow = Pane.ConvertValueToY(Bars.Low[bar]);
            return y >= yHigh - 4 && y <= yLow + 4;
        }


        private PriceToolTip _priceTip;
        public override ChartToolTip GetToolTip()
        {
            // The tooltip is created on the first request and the same instance is returned
            // afterwards.
            if (_priceTip == null)
                _priceTip = new PriceToolTip(this);
            return _priceTip;
        }

        public virtual Brush GetVolumeBarBrush(int bar)
        {
            if (bar < 0 || Bars.Count == 0 || ChartHost == null)
                return null;
            // The first bar has no previous close, so its close is compared with its own open
            // instead; a tie counts as up in both branches.
            if (bar == 0)
            {
                if (Bars.Close[bar] >= Bars.Open[bar])
                    return ChartHost.UpBarsBrush;
                else
                    return ChartHost.DownBarsBrush;
            }
            else
            {
                if (Bars.Close[bar] >= Bars.Close[bar - 1])
                    return ChartHost.UpBarsBrush;
                else
                    return ChartHost.DownBarsBrush;
            }
        }
    }

}
