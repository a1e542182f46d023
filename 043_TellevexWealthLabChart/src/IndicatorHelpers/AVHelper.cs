/*
 * Draws a moving average of the chart's Volume series. GenerateIndicators always takes Volume as
 * the source and applies the period parameter. PlotIndicator places the line in the pane that
 * already shows that source series rather than creating a new pane. The style and pane are kept so
 * RemovePlot can remove the line later.
 */
using System;

using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.SeriesStyles;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    public partial class AVHelper : IndicatorHelper {
        /// <summary>
        /// The defaults, labels and types line up by position: color, thickness, style, period. The
        /// default period is 15.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Purple, 1, LineStyleType.Solid, 15 };
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Period" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };

        private LineSeriesStyle _lss = null;
        private ChartPane _target = null;

        public override string FriendlyName {
            get { return "Average Volume - AV"; }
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

        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            // The source is always the series named Volume; no parameter selects it.
            DataSeries target = FindTargetSeries("Volume");
            int period = Convert.ToInt32(descriptor.Parameters[(int)AVHelper.Params.Period]);

            // The string AV is passed to Sma.Series along with the source and the period.
            Tellevex.WealthLab.Indicators.Sma sma = Tellevex.WealthLab.Indicators.Sma.Series(target, period, "AV");

            descriptor.Indicators.Add(sma);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            Tellevex.WealthLab.Indicators.Sma sma = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.Sma;

            // Asks for the pane that already holds the source series, so the average is drawn
            // together with the volume it is computed from. If no such pane is found, nothing is
            // plotted.
            _target = FindTargetPane(sma.Source);
            if (_target != null) {
                _lss = new LineSeriesStyle(sma, Chart, _target, true);
                _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)AVHelper.Params.Color];
                _lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)AVHelper.Params.LineThickness]);
                _lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)AVHelper.Params.LineStyle];
                _target.PlotIndicator(_lss, indDesc);
            }
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
    }
}
