/*
 * Computes the Chaikin oscillator straight from the chart's bars and draws it as a line in a new
 * "CADO" pane. It then adds the overbought and oversold guide lines and shaded areas from
 * OscillatorHelper. The class keeps its own _target field but copies it into the base Target,
 * because the base class draws and removes its guide lines and areas there. Removal clears the
 * base's additions first and then this class's own line.
 */
namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    using System;
    using System.Windows.Media;
    using Components;
    using Enums;
    using Indicators;
    using Models;
    using SeriesStyles;
    using UserControls;

    /// <summary>
    /// CADO Indicator
    /// </summary>
    internal class CADOHelper : OscillatorHelper {

        /// <summary>
        /// Index 3 holds the oscillator settings; both levels default to 0, so the overbought and
        /// oversold lines start out at the same height.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
        {
            ColorComboBox.Blue, 2, LineStyleType.Solid,
            new OscillatorSettingsDto() {
                Opacity = 0, OverboughtLevel = 0, OverboughtColor = ColorComboBox.Blue, OversoldLevel = 0, OversoldColor = ColorComboBox.Red
            }
        };

        private readonly string[] _paramLabels = new[]
        {
            "Color", "Line Thickness", "Line Style", "Oscillator"
        };

        private readonly ParameterType[] _paramTypes = new[]
        {
            ParameterType.Color,
            ParameterType.Int,
            ParameterType.LineStyle,
            ParameterType.Custom
        };

        #region Implementation of IIndicatorHelper

        private LineSeriesStyle _lss;

        private ChartPane _target;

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
        /// Takes no source or period parameter; the series is always built from Chart.Bars.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            var cado = CADO.Series(Chart.Bars);
            descriptor.Indicators.Add(cado);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            _target = CreateTargetPane("CADO");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true) {
                Color = (Color) indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1]),
                LineStyle = (LineStyleType) indDesc.Parameters[2],
            };
            _target.PlotIndicator(_lss, indDesc, true);

            // Must come before PlotOscillator, which draws its lines and areas on Target; if
            // Target were still null, that call would fail.
            Target = _target;
            PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[3] as OscillatorSettingsDto);
        }

        public override string FriendlyName {
            get { return "Chaikin Advance Decline Oscillator - CADO"; }
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // Removes the guide lines and areas from Target first, then the oscillator line itself
            // below.
            base.RemovePlot(indDesc);

            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }

        #endregion
    }
}
