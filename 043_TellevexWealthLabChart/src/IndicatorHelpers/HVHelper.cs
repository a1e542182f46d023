using System;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    /// <summary>
    /// Helper for historical volatility; it always draws in its own pane named "HV" rather than
    /// over the price.
    /// </summary>
    public class HVHelper : IndicatorHelper
    {
        /// <summary>
        /// The source is the last parameter here (index 5), unlike HMA, so the indexes used in
        /// GenerateIndicators depend on this order.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Red, 2, LineStyleType.Solid, 20, 251, @"Close" };

        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Period", "Bars Per Year Span", "Source" };

        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int, ParameterType.Int, ParameterType.DataSeries };
        private LineSeriesStyle _lss;

        private ChartPane _target;

        /// <summary>
        /// Returns the list of ParameterType for each member variable that makes up the indicator/overlay expression.
        /// </summary>
        public override ParameterType[] ParameterTypes => _paramTypes;

        /// <summary>
        /// Overriding this method to define labels that are more about the actual meaning of the parameter and
        /// less about the data type of the parameter (we still have the ParameterType enum for that purpose)
        /// </summary>
        public override string[] ParameterLabels => _paramLabels;

        /// <summary>
        /// Returns an object array defining the default values for Parameters
        /// </summary>
        public override object[] ParamDefaults => _paramDefaults;

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var length = Convert.ToInt32(descriptor.Parameters[3]);
            // Bars per year scales the volatility to a yearly figure; the default of 251 stands
            // for daily bars.
            var barsPerYear = Convert.ToInt32(descriptor.Parameters[4]);
            var source = FindTargetSeries(descriptor.Parameters[5]);
            var hv = HV.Series(source, length, barsPerYear);
            descriptor.Indicators.Add(hv);
        }

        /// <summary>
        /// Plots HV.
        /// </summary>
        /// <param name="indDesc">IndicatorDescriptor containing all settings of indicator.</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var color = (Color)indDesc.Parameters[0];
            // The pane is asked for by name each time, so the line is drawn in a separate pane
            // under the price chart.
            _target = CreateTargetPane(@"HV");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], this.Chart, _target);
            _lss.Color = color;
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc);
        }

        /// <summary>
        /// Returns the friendly name. This name is typically used in the GUI
        /// when showing the list of available indicators for the user to select.
        /// </summary>
        public override string FriendlyName => "Historical Volatility - HV";

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // _target is cleared even when _lss is null, so the helper is always left with no pane
            // afterwards.
            if (_target == null)
            {
                return;
            }

            if (_lss != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
            }

            _target = null;
        }
    }
}
