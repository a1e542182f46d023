/*
 * Adds a simple moving average of a chosen source series and draws it in the pane that already
 * shows that source, not in a new pane. GenerateIndicators builds the series and PlotIndicator
 * places it, keeping the pane and style so RemovePlot can undo it.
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
    public class SMAHelper : IndicatorHelper
    {
        /// <summary>
        /// Defaults, labels and types line up by index; index 3 names the source series (default
        /// "Close") and 4 is the period (default 20).
        /// </summary>
        private readonly object[] _paramDefaults = {ColorComboBox.Red, 1, LineStyleType.Solid, "Close", 20};

        private readonly string[] _paramLabels = {"Color", "Line Thickness", "Line Style", "Source", "Period"};

        private readonly ParameterType[] _paramTypes =
            {ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int};

        private LineSeriesStyle _lss;
        private ChartPane _target;
        public override string FriendlyName => "Simple Moving Average - SMA";

        public override ParameterType[] ParameterTypes => _paramTypes;

        public override string[] ParameterLabels => _paramLabels;

        public override object[] ParamDefaults => _paramDefaults;

        /// <summary>
        /// The source is resolved from the parameter at index 3 before the average is built over
        /// it.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var dataSeries = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            var sma = Sma.Series(dataSeries, period);
            descriptor.Indicators.Add(sma);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var indDesc1 = indDesc.Indicators[0] as Sma;
            // The pane is looked up from the average's source series. If no pane holds that
            // source, nothing is plotted and _lss stays unset, so RemovePlot then returns early.
            _target = FindTargetPane(indDesc1.Source);
            if (_target == null)
                return;
            _lss = new LineSeriesStyle(indDesc1, Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color) indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType) indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
        }

        /// <summary>
        /// Both fields must be set for removal; clearing them afterwards makes repeat calls do
        /// nothing.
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
