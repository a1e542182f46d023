/*
 * Computes Chaikin Money Flow from the chart's bars over a period and draws it, as a histogram by
 * default, in a new "CMF" pane. Overbought and oversold guides come from OscillatorHelper. The
 * shared Target is set during plotting. On removal, the base class clears its guides first, and
 * then the CMF line is removed and Target reset.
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
    /// CMF Indicator
    /// </summary>
    public class CMFHelper : OscillatorHelper {

        /// <summary>
        /// Line thickness defaults to the string "1"; Convert.ToInt32 parses it, so it gives the
        /// same width as the number 1.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
        {
            ColorComboBox.Tan, "1", LineStyleType.Histogram, 15,
            new OscillatorSettingsDto() {
                Opacity = 0, OverboughtLevel = 0, OverboughtColor = ColorComboBox.Blue, OversoldLevel = 0, OversoldColor = ColorComboBox.Red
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

        private LineSeriesStyle _lss;

        public override string FriendlyName {
            get { return "Chaikin Money Flow - CMF"; }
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
        /// Uses Chart.Bars directly; the only input read is the period at index 3.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            var period = Convert.ToInt32(descriptor.Parameters[3]);
            var f = Cmf.Series(Chart.Bars, period);
            descriptor.Indicators.Add(f);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            // Sets the base Target here, because PlotOscillator below draws on it.
            Target = CreateTargetPane("CMF");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, Target, true) {
                Color = (Color) indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1]),
                LineStyle = (LineStyleType) indDesc.Parameters[2],
            };
            Target.PlotIndicator(_lss, indDesc, true);

            // The settings at index 4 start with both levels at 0, which puts both guide lines on
            // the zero line.
            PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[4] as OscillatorSettingsDto);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // Must run while Target is still set, or the base class skips removing the guide lines
            // and areas.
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
