/*
 * Computes a standard deviation of a chosen source series over a period, using a selectable
 * calculation type, and draws it in a pane of its own. The pane, style and token parsing follow
 * the same plot/remove pattern as the other helpers, with an added parser for the stored enum
 * token.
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
    public class StdDevHelper : IndicatorHelper
    {
        /// <summary>
        /// Index 3 is the source, 4 the period (default 5), and 5 the calculation type, which
        /// defaults to Sample.
        /// </summary>
        private readonly object[] _defaults = {ColorComboBox.Blue, 1, LineStyleType.Solid, "Close", 5, StdDevCalculationType.Sample};

        private readonly string[] _paramLabels = {"Color", "Line Thickness", "Line Style", "Source", "Period", "Calculation Type"};

        private readonly ParameterType[] _paramTypes =
            {ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int, ParameterType.Enum};

        private LineSeriesStyle _lss;
        private ChartPane _target;
        public override string FriendlyName => "Standard Deviation - SD";

        public override ParameterType[] ParameterTypes => _paramTypes;

        public override string[] ParameterLabels => _paramLabels;

        public override object[] ParamDefaults => _defaults;

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var dataSeries = FindTargetSeries(descriptor.Parameters[3]);
            var num = Convert.ToInt32(descriptor.Parameters[4]);
            // The calculation type is cast directly, so this parameter must already hold a
            // StdDevCalculationType value.
            var calculationType = (StdDevCalculationType) descriptor.Parameters[5];
            var stdDev = StdDev.Series(dataSeries, num, calculationType);
            descriptor.Indicators.Add(stdDev);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // The pane name is "StdDev" followed by the value at index 1; with the default 1 that
            // gives "StdDev1". Lines with the same value there share a pane.
            _target = CreateTargetPane("StdDev" + indDesc.Parameters[1]);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color) indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType) indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_lss == null || _target == null)
                return;
            _target.RemovePlot(_lss);
            _target = null;
            _lss = null;
        }

        /// <summary>
        /// Parses the stored token as a StdDevCalculationType, ignoring case, so "sample" gives
        /// Sample. Enum.Parse throws on a name the enum does not have.
        /// </summary>
        public override Enum GetTokenEnum(int idx)
        {
            return (Enum) Enum.Parse(typeof(StdDevCalculationType), _tokens[idx], true);
        }
    }
}
