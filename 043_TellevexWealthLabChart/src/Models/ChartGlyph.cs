using System;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// Provides a base class for all types of chart glyphs.
    /// </summary>
    public abstract class ChartGlyph : PlottedObject, IComparable
    {
        /// <summary>
        /// Glyphs are plottable by default.
        /// </summary>
        private bool _canPlot = true;
        private Size _desiredSize;

        /// <summary>
        /// Gets the glyph object associated with this chart glyph.
        /// </summary>
        public abstract GlyphElement Glyph { get; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public GlyphLocation Location { get; set; }

        /// <summary>
        /// Gets the desired size.
        /// </summary>
        public virtual Size DesiredSize
        {
            get
            {
                // The size is measured once and cached. If either dimension is 0 it is measured
                // again on the next read.
                if (_desiredSize.Width == 0 || _desiredSize.Height == 0)
                {
                    var element = Glyph;
                    if (element != null && Pane != null)
                    {
                        // The element must sit in the pane's visual tree to get its template and
                        // be measured, and it is removed again right after.
                        Pane.AddElement(element, true);
                        element.ApplyTemplate();
                        element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                        // If one dimension measures 0, the other one is used in its place, giving
                        // a square size.
                        _desiredSize.Height = element.DesiredSize.Height > 0 ? element.DesiredSize.Height : element.DesiredSize.Width;
                        _desiredSize.Width = element.DesiredSize.Width > 0 ? element.DesiredSize.Width : element.DesiredSize.Height;

                        Pane.RemoveElement(element);
                    }
                }

                return _desiredSize;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can plot.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can plot; otherwise, <c>false</c>.
        /// </value>
        public virtual bool CanPlot
        {
            get { return _canPlot; }
            set { _canPlot = value; }
        }

        /// <summary>
        /// Determines whether the specified mouse coordinates over the plotted object.
        /// </summary>
        /// <param name="x">The x mouse coordinate.</param>
        /// <param name="y">The y mouse coordinate.</param>
        /// <param name="bar">The bar.</param>
        /// <returns>
        ///  <c>true</c> if the mouse is over the plotted object; otherwise <c>false</c>.
        /// </returns>
        public override bool IsMouseOver(double x, double y, int bar)
        {
            var element = Glyph;
            if (CanPlot && element != null)
            {
                var left = Canvas.GetLeft(element);
                // Canvas coordinates do not include the pane's menu strip, so its height is added
                // to match the mouse y.
                var top = Canvas.GetTop(element) + Pane.MenuPaneHeight;

                if (x >= left && y >= top && x <= left + element.ActualWidth && y <= top + element.ActualHeight)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Renders the indicators attached to this glyph.
        /// </summary>
        public override void Render(int startBar, int endBar, UserControls.ChartPane pane)
        {
            var element = Glyph;
            if (element != null && Location != null && CanPlot)
            {
                var bars = pane.Chart.Bars;
                var xval = Location.X;
                int bar = xval.Bar;

                // A date coordinate is turned into a bar through its x position, so that it can be
                // checked against the visible range.
                if (xval.Type == XCoordinateType.Date)
                {
                    var dateHost = ChartHost ?? pane.Chart;
                    var x = dateHost.ConvertDateToX(xval.Date);
                    bar = dateHost.ConvertXToBar(x);
                }

                var isBarType = xval.Type == XCoordinateType.Bar || xval.Type == XCoordinateType.Date;
                var isBarInBounds = (bar >= startBar && bar <= endBar);

                // Bar and date glyphs are drawn only inside startBar..endBar, while chart-type
                // coordinates are always drawn.
                if ((isBarType && isBarInBounds) || xval.Type == XCoordinateType.Chart)
                {
                    var host = ChartHost ?? pane.Chart;
                    var x = host.ConvertToX(Location.X);
                    var y = pane.ConvertToY(bar, Location.Y);

                    Canvas.SetLeft(element, x + Location.XOffset);
                    Canvas.SetTop(element, y + Location.YOffset);
                    // A z-index of 30 keeps the glyph above elements with a lower z-index.
                    Panel.SetZIndex(element, 30);
                    pane.AddElement(element);
                }
            }
        }

        virtual public int CompareTo(object obj)
        {
            // Ordering is by the hash code of the runtime type, which groups glyphs of the same
            // type together but gives no meaningful order. A null obj throws here.
            return this.GetType().GetHashCode().CompareTo(obj.GetType().GetHashCode());
        }
    }
}
