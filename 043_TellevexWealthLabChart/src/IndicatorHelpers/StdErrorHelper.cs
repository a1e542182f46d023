/*
 * Computes the standard error of a chosen source series over a period and draws it in a pane named
 * "StdError". GenerateIndicators builds the series, and PlotIndicator styles it and keeps the pane
 * and style for RemovePlot.
 */
using System;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class StdErrorHelper : IndicatorHelper
    {
        /// <summary>
        /// Index 3 is the source (default "Close") and 4 the period (default 14).
        /// </summary>
        private readonly object[] _paramDefaults = {ColorComboBox.Grey, 1, LineStyleType.Solid, "Close", 14};

        private readonly string[] _paramLabels = {"Color", "Line Thickness", "Line Style", "Source", "Period"};

        private readonly ParameterType[] _paramTypes =
            {ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int};

        private LineSeriesStyle _lss;
        private ChartPane _target;
        public override string FriendlyName => "Standard Error - SE";

        public override ParameterType[] ParameterTypes => _paramTypes;

        public override string[] ParameterLabels => _paramLabels;

        public override object[] ParamDefaults => _paramDefaults;

        /// <summary>
        /// Parameter 3 is resolved to an actual series before the period is read and the series is
        /// built.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var dataSeries = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            var series = StdError.Series(dataSeries, period);
            descriptor.Indicators.Add(series);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // If no pane comes back, nothing is plotted and _lss keeps its earlier value. _target
            // stays null, though, so RemovePlot does nothing.
            _target = CreateTargetPane("StdError");
            if (_target == null)
                return;
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color) indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType) indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
        }

        /// <summary>
        /// Both fields must be set before removal, and both are cleared afterwards so a repeat call
        /// does nothing.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_lss == null || _target == null)
                return;
            _target.RemovePlot(_lss);
            _target = null;
            _lss = null;
        }
    }
}
