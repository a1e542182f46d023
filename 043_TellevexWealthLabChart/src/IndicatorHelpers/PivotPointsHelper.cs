/*
 * Marks pivot highs and lows on the price pane as arrow glyphs instead of a drawn line.
 * GenerateIndicators computes a pivot series from the chart bars. PlotIndicator walks that series,
 * adds one glyph at each bar where the value changes, and then hands the descriptor to the first
 * pane. Removal clears every PivotPointGlyph on the chart, whichever descriptor added it.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class PivotPointsHelper : IndicatorHelper
    {
        private readonly object[] _paramDefaults = new object[] { 5 };
        private readonly string[] _paramLabels = new string[] { "Period" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Int };

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        public override string FriendlyName
        {
            get { return "Pivot Points (High & Low) - PPHiLo"; }
        }

        /// <summary>
        /// Gets the parameter types.
        /// </summary>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Gets the parameter labels.
        /// </summary>
        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        /// <summary>
        /// Gets the default param parameters.
        /// </summary>
        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// Executed when this object is being created.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // A direct unbox cast, so the period must be a boxed int. Values below 1, such as 0 or
            // -3, are raised to 1.
            var period = (int)descriptor.Parameters[0];
            if (period < 1) period = 1;

            var series = PivotPoints.Series(Chart.Bars, period);
            descriptor.Indicators.Add(series);
        }

        /// <summary>
        /// Executed when we need to plot this indicator
        /// </summary>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // Can't reuse the same indicator, unfortunately...
            if (Chart.ChartGlyphs.ChartGlyphs.OfType<PivotPointGlyph>().Count() > 0) return;

            var series = indDesc.Indicators[0];
            // The loop starts at bar 1 because each bar is compared with the one before it; a
            // chart with 0 or 1 bars gets no glyphs.
            for (int i = 1; i < Chart.Bars.Count; i++)
            {
                // Only a change in the series value marks a pivot. For example, values 10, 10, 12
                // where bar 2's high is 12 give one Down glyph at bar 2, above the high. If 12 had
                // not equalled that high, the glyph would be an Up arrow at the low.
                if (series[i] != series[i - 1])
                {
                    var ppoint = new PivotPoint(i);
                    var pglyph = new PivotPointGlyph(ppoint);

                    if (series[i] == Chart.Bars.High[i])
                    {
                        ppoint.Direction = PivotPointDirection.Down;
                        // The negative offset moves the arrow up from the high; the positive
                        // offset at the low moves it down.
                        pglyph.Location = new GlyphLocation(i, YCoordinateType.High) { PreferredYOffset = -14 };
                    }
                    else
                    {
                        ppoint.Direction = PivotPointDirection.Up;
                        pglyph.Location = new GlyphLocation(i, YCoordinateType.Low) { PreferredYOffset = 4 };
                    }

                    Chart.ChartGlyphs.Add(pglyph);
                }
            }

            // Null is passed in place of a series style, because the glyphs already carry the
            // drawing.
            Chart.Panes[0].PlotIndicator(null, indDesc);
        }

        public override void RemoveIndicator(IndicatorDescriptor indDesc)
        {
            if (Chart != null && Chart.ChartGlyphs != null)
            {
                // Clears every pivot glyph on the chart. The next PlotIndicator can then pass its
                // early-return check and rebuild them.
                Chart.ChartGlyphs.Clear<PivotPointGlyph>();
            }
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            RemoveIndicator(indDesc);
        }

        public override Color GetColor(IndicatorDescriptor indDesc)
        {
            // The color is fixed here rather than taken from a parameter, since the only parameter
            // is the period.
            return ColorComboBox.Green;
        }
    }
}
