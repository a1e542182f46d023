/*
 * Builds and draws a two-line indicator, the RVI series and a signal line derived from it, in one
 * pane of its own. GenerateDescriptors makes one descriptor and fills it through
 * GenerateIndicators. PlotIndicator then styles both series from that descriptor's parameters and
 * keeps the pane and the two styles in fields. RemovePlot later uses those fields to take the
 * lines off the pane, so it must follow a PlotIndicator call to have any effect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class RVIHelper : IndicatorHelper
    {
        /// <summary>
        /// The defaults, labels and types arrays line up by index: 0–2 style the RVI line, 3–5
        /// style the signal line, and 6 is the period shared by both series.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {ColorComboBox.LimeGreen, 2, LineStyleType.Solid, ColorComboBox.Red, 1, LineStyleType.Solid, 20};

        private readonly string[] _paramLabels = new[]
            {"RVI Color", "Line Thickness", "Line Style", "Signal Line Color", "Line Thickness", "Line Style", "Period"};

        private readonly ParameterType[] _paramTypes = new[]
            {
                ParameterType.Color, ParameterType.Int, ParameterType.LineStyle,
                ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int
            };

        private LineSeriesStyle _lss;
        private LineSeriesStyle _signalLss;
        private ChartPane _target;
        public override ParameterType[] ParameterTypes => _paramTypes;

        public override string[] ParameterLabels => _paramLabels;

        public override object[] ParamDefaults => _paramDefaults;

        public override bool MultipleStyle => true;

        /// <summary>
        /// Returns the two line colours in the same order as the series in Indicators, RVI first
        /// and signal second.
        /// </summary>
        public override List<Color> GetSubItemColorList(IndicatorDescriptor indDesc)
        {
            return new List<Color> {(Color) indDesc.Parameters[0], (Color) indDesc.Parameters[3]};
        }

        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var list = new List<IndicatorDescriptor>();
            var indDesc1 = new IndicatorDescriptor(this, parameters);
            list.Add(indDesc1);
            GenerateIndicators(indDesc1);
            MakeColorUnique(list, false);
            return list;
        }

        /// <summary>
        /// Index order is a contract with PlotIndicator: the RVI series goes in at 0 and the signal
        /// line at 1. The signal line is computed from the RVI series itself with the same period,
        /// so a period of 20 drives both.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var period = Convert.ToInt32(descriptor.Parameters[6]);
            var series = RVI.Series(Chart.Bars, period);
            descriptor.Indicators.Add(series);
            var rviSignalLine = RVISignalLine.Series(series, period);
            descriptor.Indicators.Add(rviSignalLine);
            // The signal line's labels are suppressed, so only the RVI series carries labels in
            // the pane.
            rviSignalLine.SuppressLabels = true;
        }

        /// <summary>
        /// Both lines go to the same "RVI" pane. The fields keep only the most recent plot, so
        /// RemovePlot removes what the last call here added.
        /// </summary>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            _target = CreateTargetPane("RVI");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (Color) indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType) indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
            var series = indDesc.Indicators[1];
            _signalLss = new LineSeriesStyle(series, Chart, _target, true);
            _signalLss.Color = (Color) indDesc.Parameters[3];
            _signalLss.Width = Convert.ToInt32(indDesc.Parameters[4]);
            _signalLss.LineStyle = (LineStyleType) indDesc.Parameters[5];
            _target.PlotIndicator(_signalLss, indDesc, true);
        }

        public override string FriendlyName => "Relative Vigor Index - RVI";

        /// <summary>
        /// Each style is removed only if present and then set to null, so a second call, or a call
        /// before any plot, does nothing.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_target != null)
            {
                if (_lss != null)
                {
                    _target.RemovePlot(_lss);
                    _lss = null;
                }
                if (_signalLss != null)
                {
                    _target.RemovePlot(_signalLss);
                    _signalLss = null;
                }
                _target = null;
            }
        }
    }
}
