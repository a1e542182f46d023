/*
 * Draws upper and lower Bollinger Bands as one two-line style with a shaded fill between them. The
 * fill goes on the pane of the source series, not on a new pane. GenerateIndicators adds the two
 * band series in a fixed order. PlotIndicator reads them back by that order and styles both lines
 * from the same color, width and line style. The opacity parameter sets how see-through the fill
 * is. The style and pane are kept in fields so that RemovePlot can undo the plot.
 */
namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    using System;
    using Components;
    using Enums;
    using Models;
    using SeriesStyles;
    using System.Windows.Media;
    using Indicators;
    using UserControls;

    public class BollingerBandHelper : IndicatorHelper {

        /// <summary>
        /// Seven positions matching labels and types; index 6 is the fill opacity (0.5 by default),
        /// and index 5 must be a boxed double because it is unboxed directly.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
                                                   {
                                                       ColorComboBox.LightBlue, 1, LineStyleType.Solid,
                                                       "Close", 20, 2.0, 0.5
                                                   };

        private readonly string[] _paramLabels = new[]
                                                 {
                                                     "Color", "Line Thickness", "Line Style", "Source",
                                                     "Period", "Standard Deviations", "Opacity"
                                                 };

        private readonly ParameterType[] _paramTypes = new[]
                                                       {
                                                           ParameterType.Color,
                                                           ParameterType.Int,
                                                           ParameterType.LineStyle,
                                                           ParameterType.DataSeries,
                                                           ParameterType.Int,
                                                           ParameterType.Double,
                                                           ParameterType.Double
                                                       };

        #region Implementation of IIndicatorHelper

        /// <summary>
        /// Holds both band lines and their fill; null whenever nothing is plotted.
        /// </summary>
        private DualSeriesStyle _dss;

        private ChartPane _targetPane;

        public override string FriendlyName {
            get { return "Bollinger Band - BB"; }
        }

        /// <summary>
        /// Marks this helper as drawing two series as one style, shown under the DualAbbreviation
        /// "BB".
        /// </summary>
        public override bool DualStyle {
            get { return true; }
        }

        public override string DualAbbreviation {
            get { return "BB"; }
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
        /// The order of the two Add calls matters: PlotIndicator reads [0] as BBandUpper and [1] as
        /// BBandLower, and swapping them makes both 'as' casts yield null, so ubb.Source throws.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            var sourceSeries = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            var stdDeviations = (double) descriptor.Parameters[5];

            var ubb = BBandUpper.Series(sourceSeries, period, stdDeviations);
            descriptor.Indicators.Add(ubb);

            BBandLower lbb = BBandLower.Series(sourceSeries, period, stdDeviations);
            descriptor.Indicators.Add(lbb);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            var ubb = indDesc.Indicators[0] as BBandUpper;
            var lbb = indDesc.Indicators[1] as BBandLower;

            // Uses the pane that already shows the source series, so with the default "Close" the
            // bands sit over the price data instead of in a separate pane.
            _targetPane = FindTargetPane(ubb.Source);

            // Color and width are set once on the dual style, but line style has to be set on each
            // inner line separately.
            _dss = new DualSeriesStyle(ubb, lbb, Chart, _targetPane) {
                Color = (Color) indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1])
            };
            _dss.LineSeriesStyle1.LineStyle = (LineStyleType) indDesc.Parameters[2];
            _dss.LineSeriesStyle2.LineStyle = (LineStyleType) indDesc.Parameters[2];

            // Built from _dss.Color after the initializer, so the fill always takes the same color
            // as the band lines.
            _dss.FillBrush = new SolidColorBrush(_dss.Color);
            // Parameter 6 is unboxed as a double; for example, the default 0.5 makes the fill half
            // transparent.
            _dss.FillBrush.Opacity = (double) indDesc.Parameters[6];

            _targetPane.PlotIndicator(_dss, indDesc, true);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            if (_dss != null && _targetPane != null) {
                _targetPane.RemovePlot(_dss);
                _dss = null;
                _targetPane = null;
            }
        }

        #endregion

    }
}
