/*
 * Computes %B from a chosen source, period and standard-deviation multiple, and plots it as a line
 * in its own pane. Two horizontal reference lines at 0 and 100 are drawn in the same color.
 * GenerateIndicators appends the series, and PlotIndicator reads it back at Indicators[0].
 * PlotIndicator stores the pane, the line style and both reference lines, and RemovePlot takes
 * each of them off the stored pane.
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
    /// Percent B Lab
    /// </summary>
    public class PercentBHelper : IndicatorHelper
    {
        /// <summary>
        /// Position matters: the period default 20 is a boxed int and the deviation default 2.0 is
        /// a boxed double, which matches how GenerateIndicators reads them.
        /// </summary>
        private readonly object[] _paramDefaults =
            new object[] { ColorComboBox.Blue, 1, LineStyleType.Solid, "Close", 20, 2.0 };
        private readonly string[] _paramLabels =
            new string[] { "Color", "Line Thickness", "Line Style", "Source", "Period", "Standard Deviations" };
        private readonly ParameterType[] _paramTypes =
            new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int, ParameterType.Double };

        private LineSeriesStyle _lss;
        private PlottedHorizontalLine _overbought;
        private PlottedHorizontalLine _oversold;
        private ChartPane _target;

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        public override string FriendlyName
        {
            get { return "Percent B - %B"; }
        }

        /// <summary>
        /// Gets the parameter types.
        /// </summary>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Gets the parameter labels.
        /// </summary>
        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        /// <summary>
        /// Gets the default param parameters.
        /// </summary>
        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// Executed when this object is being created.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var source = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            // A direct cast unboxes, so parameter 5 must be a boxed double; a boxed int such as 2
            // throws InvalidCastException. The period at index 4 goes through Convert and
            // tolerates either type.
            var stdv = (double)descriptor.Parameters[5];

            var series = PercentB.Series(source, period, stdv);
            descriptor.Indicators.Add(series);
        }

        /// <summary>
        /// Executed when we need to plot this indicator
        /// </summary>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var percentB = indDesc.Indicators[0] as PercentB;
            _target = CreateTargetPane("PercentB");
            // The pane and line style are kept in fields because RemovePlot needs the same objects
            // to take them off again.
            _lss = new LineSeriesStyle(percentB, Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc);

            // Each reference line reuses the indicator's color and gets the chart as its host
            // before it is plotted on the pane.
            _overbought = new PlottedHorizontalLine(0, _lss.Color);
            _overbought.ChartHost = Chart;
            _target.Plot(_overbought);

            _oversold = new PlottedHorizontalLine(100, _lss.Color);
            _oversold.ChartHost = Chart;
            _target.Plot(_oversold);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Everything depends on the stored pane, so with no pane nothing is removed. Each
            // element is checked on its own, so a partly plotted state can still be cleared.
            if (_target != null)
            {
                if (_lss != null)
                {
                    _target.RemovePlot(_lss);
                    _lss = null;
                }

                if (_overbought != null)
                {
                    _target.RemovePlot(_overbought);
                    _overbought = null;
                }

                if (_oversold != null)
                {
                    _target.RemovePlot(_oversold);
                    _oversold = null;
                }

                // The pane is cleared last, which makes a repeat call a no-op.
                _target = null;
            }
        }
    }
}
