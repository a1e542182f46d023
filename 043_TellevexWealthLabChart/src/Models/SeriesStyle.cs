/*
 * Abstract base for plotting a DataSeries on a chart pane, completed by subclasses. It supplies
 * the series' valid bar range, per-bar values for scaling, hit testing near the plotted value and
 * a tooltip built on first use. It holds the series, pane, host, colour and brush for its
 * subclasses.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Models
{
    public abstract class SeriesStyle : PlottedObject
    {
        private Brush _brush;
 
        private SeriesToolTip _seriesTip;
        public SeriesStyle() { }
        public SeriesStyle(DataSeries series, IChartHost host, ChartPane pane,  bool hasMarginMaker = true)
        {
            ChartHost = host;
            Series = series;
            Pane = pane;
            HasMarginMaker = hasMarginMaker;
        }

        public DataSeries Series { get; internal set; }
        public Color Color { get; set; }

        public virtual Brush Brush
        {
            get
            {
                if (_brush == null)
                {
                    // Built from Color on first read and then cached, so later changes to Color
                    // don't affect the brush unless Brush is set back to null.
                    _brush = new SolidColorBrush(Color);
                }
                return _brush;
            }
            set { _brush = value; }
        }

        public override int FirstValidBar
        {
            get { return Series.FirstValidBar; }
        }
        public override int LastValidBar
        {
            get
            {
                // A negative LastValidBar falls back to the series' last index.
                if (Series.LastValidBar < 0)
                    return Series.Count - 1;
                 
                return Series.LastValidBar; 
                
            }
        }

        /// <summary>
        /// The highest and lowest values are the same single series value; bars outside the series
        /// give NaN.
        /// </summary>
        public override double GetHighestValue(int bar)
        {
            if (bar < 0 || bar >= Series.Count)
                return double.NaN;

            return Series[bar];
        }

        public override double GetLowestValue(int bar)
        {
            if (bar < 0 || bar >= Series.Count)
                return double.NaN;

            return Series[bar];
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            // A hit is a pointer within 4 pixels above or below the series value at that bar;
            // adding Pane.Top moves the pane-relative Y into the pointer's coordinates. bar is not
            // range-checked here.
            double value = Pane.ConvertValueToY(Series[bar]) + Pane.Top;
            return (y >= value - 4 && y <= value + 4);
            
        }

        public override ChartToolTip GetToolTip()
        {
            if (_seriesTip == null)
            {
                // One tooltip per style, created once and reused.
                _seriesTip = new SeriesToolTip(this);
            }
            return _seriesTip;
        }
        public bool HasMarginMaker { get; set; }
    }
}
