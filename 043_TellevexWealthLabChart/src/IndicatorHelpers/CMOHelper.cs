/*
 * Computes a Chande Momentum Oscillator over a chosen source series and period. It draws the
 * result in a new "CMO" pane, with guides from OscillatorHelper. Parameters are read by position:
 * index 3 is the source, 4 the period and 5 the oscillator settings. The same CMO series feeds
 * both the main line and the shaded overbought and oversold areas. RemovePlot clears the base
 * guides before dropping the line and resetting Target.
 */
namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    using System;
    using System.Windows.Media;
    using Components;
    using Enums;
    using Indicators;
    using Models;
    using SeriesStyles;

    /// <summary>
    /// <para>CMO INDICATOR</para>
    /// <para>http://en.wikipedia.org/wiki/Chande_Momentum_Oscillator</para>
    /// </summary>
    public class CMOHelper : OscillatorHelper {

        /// <summary>
        /// The default guide levels are +50 and -50; the source defaults to "Close".
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
        {
            ColorComboBox.Blue, 1, LineStyleType.Solid, "Close", 14,
            new OscillatorSettingsDto() {
                Opacity = 0, OverboughtLevel = 50, OverboughtColor = ColorComboBox.Blue, OversoldLevel = -50, OversoldColor = ColorComboBox.Red
            }
        };

        private readonly string[] _paramLabels = new[]
        {
            "Color", "Line Thickness", "Line Style", "Source", "Period", "Oscillator"
        };

        private readonly ParameterType[] _paramTypes = new[]
        {
            ParameterType.Color,
            ParameterType.Int,
            ParameterType.LineStyle,
            ParameterType.DataSeries,
            ParameterType.Int,
            ParameterType.Custom
        };

        #region Implementation of IIndicatorHelper

        private LineSeriesStyle _lss;

        public override string FriendlyName {
            get { return "Chande Momentum Oscillator - CMO"; }
        }

        public override ParameterType[] ParameterTypes {
            get { return _paramTypes; }
        }

        public override string[] ParameterLabels {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// Parameter 3 is resolved to a series first, so any source the chart can resolve, not just
        /// the bars, can feed the oscillator.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            var series = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            var cmo = CMO.Series(series, period);
            descriptor.Indicators.Add(cmo);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            // If Indicators[0] is not a CMO, the cast gives null, and building the style and areas
            // from it fails.
            var cmo = indDesc.Indicators[0] as CMO;
            Target = CreateTargetPane("CMO");
            _lss = new LineSeriesStyle(cmo, Chart, Target, true) {
                Color = (Color) indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1]),
                LineStyle = (LineStyleType) indDesc.Parameters[2],
            };
            Target.PlotIndicator(_lss, indDesc, true);

            // Passes the CMO series so the areas shade where this line crosses the levels.
            PlotOscillator(cmo, indDesc.Parameters[5] as OscillatorSettingsDto);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // Runs before Target is nulled, because the base class removes its areas and lines
            // from Target.
            base.RemovePlot(indDesc);
            if (_lss != null && Target != null) {
                Target.RemovePlot(_lss);
                _lss = null;
                Target = null;
            }
        }

        #endregion

    }
}
