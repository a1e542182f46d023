using System;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    /// <summary>
    /// Represents a pivot point glyph.
    /// </summary>
    public class PivotPointGlyph : ChartGlyph<PivotPoint>
    {
        private ChartToolTip _toolTip;
        private GlyphElement _glyph;

        /// <summary>
        /// Ctors a new instance of the <see cref="PivotPointGlyph" /> class and
        /// initializes it to the given data value.
        /// </summary>
        /// <param name="data">The data.</param>
        public PivotPointGlyph(PivotPoint data)
            : base(data)
        {

        }

        /// <summary>
        /// Gets the glyph.
        /// </summary>
        /// <value>The glyph.</value>
        public override GlyphElement Glyph
        {
            get
            {
                // The element is created once and cached. Changing Data.Direction after the first
                // access does not change the arrow.
                if (_glyph == null)
                {
                    switch (Data.Direction)
                    {
                        case PivotPointDirection.Up:
                            _glyph = new PivotUpArrow();
                            break;
                        case PivotPointDirection.Down:
                            _glyph = new PivotDownArrow();
                            break;
                        default:
                            // A direction other than Up or Down has no arrow, so this throws.
                            throw new InvalidOperationException();
                    }
                }

                return _glyph;
            }
        }

        public override bool HasToolTip
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <returns></returns>
        public override ChartToolTip GetToolTip()
        {
            // The tooltip is built lazily and reused for later hovers.
            if (_toolTip == null)
            {
                _toolTip = new PivotPointToolTip(Data);
            }

            return _toolTip;
        }

        /// <summary>
        /// Gets the highest value for the Y axis.
        /// </summary>
        /// <param name="bar">The bar.</param>
        /// <returns></returns>
        public override double GetHighestValue(int bar)
        {
            // A value is reported only for the pivot's own bar; every other bar returns NaN so
            // that it does not affect the axis range.
            if (ChartHost != null && ChartHost.BaseBars != null)
            {
                var bars = ChartHost.BaseBars;
                if (bar == Data.Bar)
                {
                    // The top of the glyph in pixels, including its offset, is converted back to a
                    // value on the Y axis.
                    var y = Pane.ConvertToY(bar, Location.Y) + Location.YOffset;
                    return Pane.ConvertYToValue(y);
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the lowest value for the Y axis.
        /// </summary>
        /// <param name="bar">The bar.</param>
        /// <returns></returns>
        public override double GetLowestValue(int bar)
        {
            if (ChartHost != null && ChartHost.BaseBars != null)
            {
                var bars = ChartHost.BaseBars;
                // This also checks that the bar lies within the loaded bars, which GetHighestValue
                // does not.
                if (bar >= 0 && bars.Count > bar && bar == Data.Bar)
                {
                    var element = Glyph;
                    // The glyph's rendered height is added because the bottom edge lies below the
                    // top in pixel coordinates.
                    var y = Pane.ConvertToY(bar, Location.Y) + Location.YOffset + (element == null ? 0 : element.ActualHeight);
                    return Pane.ConvertYToValue(y);
                }
            }

            return double.NaN;
        }
    }
}
