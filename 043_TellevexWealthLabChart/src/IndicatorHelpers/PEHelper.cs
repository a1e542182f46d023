/*
 * Computes a P/E ratio series from a chosen source and plots it in its own pane. When the series
 * holds nothing but zeros, the pane shows a message instead of a meaningful line.
 * GenerateIndicators appends the series that PlotIndicator reads back at Indicators[0].
 * PlotIndicator keeps the pane and line style so that RemovePlot can take them off again.
 */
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
    /// <summary>
    /// P/E Lab
    /// </summary>
    public class PEHelper : IndicatorHelper
    {
        private readonly object[] _paramDefaults =
            new object[] { ColorComboBox.Red, 1, LineStyleType.Solid, "Close" };
        private readonly string[] _paramLabels =
            new string[] { "Color", "Line Thickness", "Line Style", "Source" };
        private readonly ParameterType[] _paramTypes =
            new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries };

        private ChartPane _target;
        private LineSeriesStyle _lss;

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // Parameter 3 holds the source name, "Close" by default, which is resolved to a data
            // series before the ratio is computed.
            var series = PE.Series(FindTargetSeries(descriptor.Parameters[3]));
            descriptor.Indicators.Add(series);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            _target = CreateTargetPane("PE");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            // A direct cast unboxes, so parameter 1 must be stored as a boxed int; a boxed long or
            // double throws InvalidCastException.
            _lss.Width = (int)indDesc.Parameters[1];
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            // A series whose maximum and minimum are both 0 (every bar 0) is taken as no data. If
            // even one bar is nonzero, the maximum and minimum differ and the normal branch runs.
            if (indDesc.Indicators[0].MaxValue == indDesc.Indicators[0].MinValue && indDesc.Indicators[0].MinValue == 0)
            {
                // The line is still handed to the pane, with false as the extra argument, and the
                // message tells the user the ratio is missing.
                _target.PlotIndicator(_lss, indDesc, false);
                _target.ShowHideMessage(true, "P/E Ratio data is currently unavailable.");
            }
            else
            {
                _target.PlotIndicator(_lss, indDesc);
                // The message is hidden so that none shows beside a real line.
                _target.ShowHideMessage(false, string.Empty);
            }
        }
        
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_lss != null && _target != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
                // Clearing both fields makes a repeat call a no-op.
                _target = null;
            }
        }

        public override string FriendlyName
        {
            get
            {
                return "P/E Ratio - PE";
            }
        }

        public override ParameterType[] ParameterTypes
        {
            get
            {
                return _paramTypes;
            }
        }

        public override string[] ParameterLabels
        {
            get
            {
                return _paramLabels;
            }
        }

        public override object[] ParamDefaults
        {
            get
            {
                return _paramDefaults;
            }
        }
    }
}
