/*
 * Builds a Commodity Channel Index from the chart's bars over a chosen period and draws it as a
 * line in its own pane. It then adds overbought and oversold guides through OscillatorHelper. The
 * pane and the guides share the base Target property. PlotIndicator sets Target, and RemovePlot
 * clears it only after the base class has removed its guide lines and areas. If TargetPaneMoniker
 * is set, it replaces the default pane name.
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
    /// CCI Indicator
    /// </summary>
    public class CCIHelper : OscillatorHelper {

        /// <summary>
        /// Index 3 is the period (20) and index 4 the oscillator settings, with default guides at
        /// +100 and -100.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
        {
            ColorComboBox.Purple, 1, LineStyleType.Solid, 20,
            new OscillatorSettingsDto() {
                Opacity = 0, OverboughtLevel = 100, OverboughtColor = ColorComboBox.Blue, OversoldLevel = -100, OversoldColor = ColorComboBox.Red
            }
        };

        private readonly string[] _paramLabels = new[]
        {
            "Color", "Line Thickness", "Line Style", "Period", "Oscillator"
        };

        private readonly ParameterType[] _paramTypes = new[]
        {
            ParameterType.Color,
            ParameterType.Int,
            ParameterType.LineStyle,
            ParameterType.Int,
            ParameterType.Custom
        };

        #region Implementation of IIndicatorHelper

        /// <summary>
        /// The CCI line; the pane lives in the base Target, not in a field of this class.
        /// </summary>
        private LineSeriesStyle _lss;

        /// <summary>
        /// Gets or sets the name of the target pane moniker.
        /// </summary>
        /// <value>The name of the target pane moniker.</value>
        public string TargetPaneMoniker { get; set; }

        public override string FriendlyName {
            get { return "Commodity Channel Index - CCI"; }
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
        /// Parameter 3 is converted with Convert.ToInt32, so a numeric string also works as the
        /// period.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            var period = Convert.ToInt32(descriptor.Parameters[3]);
            var cci = Cci.Series(Chart.Bars, period);
            descriptor.Indicators.Add(cci);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            var color = (Color) indDesc.Parameters[0];
            var paneName = "CCI";
            // Both null and an empty string fall back to "CCI"; any other moniker is used as the
            // pane name as given.
            if (!String.IsNullOrEmpty(TargetPaneMoniker)) {
                paneName = TargetPaneMoniker;
            }

            // Target is assigned before PlotOscillator reads it.
            Target = CreateTargetPane(paneName);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, Target, true) {
                Color = color,
                Width = Convert.ToInt32(indDesc.Parameters[1]),
                LineStyle = (LineStyleType) indDesc.Parameters[2],
            };
            Target.PlotIndicator(_lss, indDesc, true);

            // Parameter 4 must be an OscillatorSettingsDto; anything else gives null, and
            // PlotOscillator then fails when it reads the levels.
            PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[4] as OscillatorSettingsDto);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // The base call needs Target to still be set, so it must run before Target is cleared
            // below.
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
