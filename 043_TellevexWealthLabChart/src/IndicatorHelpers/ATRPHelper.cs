/*
 * Computes the Average True Range Percentage from the chart's bars with one period parameter. It
 * plots the line in a pane requested under a fixed name, using the color, thickness and line-style
 * parameters. The style and pane from the last plot are kept so RemovePlot can take that series
 * off again.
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
    public partial class ATRPHelper : IndicatorHelper {
        /// <summary>
        /// The defaults, labels and types line up by position: color, thickness, style, period.
        /// Unlike ATRHelper, the default thickness here is 2.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Green, 2, LineStyleType.Solid, 14 };
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Period" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };

        private LineSeriesStyle _lss = null;
        private ChartPane _target = null;

        public override string FriendlyName {
            get { return "Average True Range Percentage - ATRP"; }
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
            int period = Convert.ToInt32(descriptor.Parameters[(int)ATRPHelper.Params.Period]);

            // Built from the chart's bars directly, so there is no source parameter to resolve.
            Tellevex.WealthLab.Indicators.Atrp atrp = Tellevex.WealthLab.Indicators.Atrp.Series(Chart.Bars, period);

            descriptor.Indicators.Add(atrp);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            // The pane name is always ATRP whatever the period, so every ATRP descriptor asks for
            // the same pane.
            _target = CreateTargetPane("ATRP");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)ATRPHelper.Params.Color];
            _lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)ATRPHelper.Params.LineThickness]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)ATRPHelper.Params.LineStyle];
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
