/*
 * Computes the Average True Range from the chart's own bars with a single period parameter. It
 * draws the line in a pane requested under a fixed name, styled from the color, thickness and
 * line-style parameters. RemovePlot takes back only the series drawn by this instance's last
 * PlotIndicator call.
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
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    public partial class ATRHelper : IndicatorHelper {
        /// <summary>
        /// The defaults, labels and types line up by position: color, thickness, style, period. The
        /// defaults are green, width 1, solid line and 14 bars.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Green, 1, LineStyleType.Solid, 14 };
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Period" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };

        private LineSeriesStyle _lss = null;
        private ChartPane _target = null;

        public override string FriendlyName {
            get { return "Average True Range - ATR"; }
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
            int period = Convert.ToInt32(descriptor.Parameters[(int)ATRHelper.Params.Period]);

            // The ATR is built on the full bar set rather than on a chosen series, so this helper
            // has no source parameter.
            Tellevex.WealthLab.Indicators.Atr atr = Tellevex.WealthLab.Indicators.Atr.Series(Chart.Bars, period);

            descriptor.Indicators.Add(atr);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            // The pane name is always ATR whatever the period, so every ATR descriptor asks for
            // the same pane.
            _target = CreateTargetPane("ATR");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)ATRHelper.Params.Color];
            _lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)ATRHelper.Params.LineThickness]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)ATRHelper.Params.LineStyle];
            _target.PlotIndicator(_lss, indDesc);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // Both fields are cleared after removal, so a repeated call does nothing.
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
    }
}
