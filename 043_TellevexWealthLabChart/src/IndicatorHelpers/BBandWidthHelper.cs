/*
 * Builds and draws a Bollinger Band Width line in a pane of its own. The three parameter arrays
 * run in parallel, so the same index gives one parameter's label, type and default.
 * GenerateIndicators and PlotIndicator read the descriptor's Parameters by those fixed positions.
 * GenerateIndicators adds one BBandWidth series to the descriptor, and PlotIndicator later reads
 * it back as Indicators[0]. The style and pane it creates are kept in fields so that RemovePlot
 * can take that plot off again.
 */
namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    using System;
    using System.Windows.Media;
    using Components;
    using Enums;
    using Models;
    using SeriesStyles;
    using Indicators;
    using UserControls;

    public class BBandWidthHelper : IndicatorHelper {

        /// <summary>
        /// Positions here must match _paramLabels and _paramTypes: 0 color, 1 thickness, 2 line
        /// style, 3 source, 4 period, 5 standard deviations.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
                                                   {
                                                       ColorComboBox.Teal, 1, LineStyleType.Solid,
                                                       "Close", 20, 2.0
                                                   };

        private readonly string[] _paramLabels = new[]
                                                 {
                                                     "Color", "Line Thickness", "Line Style", "Source",
                                                     "Period", "Standard Deviations"
                                                 };

        private readonly ParameterType[] _paramTypes = new[]
                                                       {
                                                           ParameterType.Color,
                                                           ParameterType.Int,
                                                           ParameterType.LineStyle,
                                                           ParameterType.DataSeries,
                                                           ParameterType.Int,
                                                           ParameterType.Double
                                                       };

        #region Implementation of IIndicatorHelper

        /// <summary>
        /// Set by PlotIndicator and cleared by RemovePlot; null means nothing is plotted.
        /// </summary>
        private LineSeriesStyle _lss;

        private ChartPane _target;

        public override string FriendlyName {
            get { return "Bollinger Band Width - BBW"; }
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
        /// Reads parameters by position: 3 is resolved to the source series, 4 is the period and 5
        /// the deviation multiplier; the result becomes Indicators[0].
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            var sourceSeries = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            // An unboxing cast, so the stored value must be a boxed double such as the default
            // 2.0; a boxed int here throws InvalidCastException.
            var stdDeviations = (double) descriptor.Parameters[5];
            var ulb = BBandWidth.Series(sourceSeries, period, stdDeviations);
            descriptor.Indicators.Add(ulb);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            var bbw = indDesc.Indicators[0] as BBandWidth;
            // The pane name joins the fixed prefix with the source's Description, so with a
            // "Close" source the name differs from one built on another series.
            _target = CreateTargetPane("BBandWidth" + bbw.Source.Description);

            _lss = new LineSeriesStyle(bbw, Chart, _target, true) {
                Color = (Color) indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1]),
                LineStyle = (LineStyleType) indDesc.Parameters[2],
            };

            _target.PlotIndicator(_lss, indDesc, true);
        }

        /// <summary>
        /// Does nothing unless PlotIndicator has run since the last removal, so calling it twice is
        /// harmless.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc) {
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }

        #endregion

    }
}
