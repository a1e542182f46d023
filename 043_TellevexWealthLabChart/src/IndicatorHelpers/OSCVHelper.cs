/*
 * Builds a volume oscillator from a chosen source series and draws it as one line in its own pane.
 * Parameters arrive as one positional array: line settings at indexes 0 to 2, the source name at
 * 3, and the short and long periods at 4 and 5. GenerateIndicators must run first, because
 * PlotIndicator reads the series it appended at Indicators[0]. RemovePlot undoes only the pane and
 * line style kept by the last PlotIndicator.
 */
using System;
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
    /// Volume Oscillator Lab
    /// </summary>
    public class OSCVHelper : IndicatorHelper
    {
        /// <summary>
        /// The order here must match _paramLabels and _paramTypes, since every method reads
        /// parameters by index.
        /// </summary>
        private readonly object[] _paramDefaults =
            new object[] { ColorComboBox.Red, 1, LineStyleType.Solid, "Volume", 5, 10 };
        private readonly string[] _paramLabels =
            new string[] { "Color", "Line Thickness", "Line Style", "Source", "Short Period", "Long Period" };
        private readonly ParameterType[] _paramTypes =
            new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int, ParameterType.Int };

        private ChartPane _target;
        private LineSeriesStyle _lss;

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // Convert.ToInt32 accepts any boxed numeric value, so a period stored as a long or a
            // double still converts.
            var shortPeriod = Convert.ToInt32(descriptor.Parameters[4]);
            var longPeriod = Convert.ToInt32(descriptor.Parameters[5]);
            // The source name ("Volume" by default) is resolved to a data series, and the
            // oscillator is computed over 5 and 10 bars unless edited.
            var series = OSCV.Series(FindTargetSeries(descriptor.Parameters[3]), shortPeriod, longPeriod);
            descriptor.Indicators.Add(series);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // The pane and line style are kept in fields so that RemovePlot can later take this
            // line off that pane.
            _target = CreateTargetPane("VO");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            _target.PlotIndicator(_lss, indDesc);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Both references must be set; clearing them afterwards makes a second call do
            // nothing.
            if (_lss != null && _target != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }

        public override string FriendlyName
        {
            get
            {
                return "Volume Oscillator - VO";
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
