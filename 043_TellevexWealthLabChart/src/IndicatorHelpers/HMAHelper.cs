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
    /// Helper for the Hull moving average; it draws on the pane that already holds its source
    /// series instead of making a pane of its own.
    /// </summary>
    public class HMAHelper : IndicatorHelper
    {
        /// <summary>
        /// Defaults line up by index with _paramLabels and _paramTypes, so all three arrays must be
        /// reordered together.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Red, 1, LineStyleType.Solid, @"Close", 14 };

        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Source", "Period" };

        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int };

        private LineSeriesStyle _lss;
        private ChartPane _target;

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // The period sits at index 4 and the source at index 3, matching the order of
            // _paramTypes.
            var length = Convert.ToInt32(descriptor.Parameters[4]);

            var hma = Hma.Series(FindTargetSeries(descriptor.Parameters[3]), length);
            descriptor.Indicators.Add(hma);
        }

        /// <summary>
        /// Plots HMA.
        /// </summary>
        /// <param name="indDesc">IndicatorDescriptor containing all settings of indicator.</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var color = (Color)indDesc.Parameters[0];

            // The plot goes onto whichever pane shows the source series, so an HMA of Close is
            // drawn over the price bars.
            _target = FindTargetPane((indDesc.Indicators[0] as Hma).Source);

            // With no pane holding the source, nothing is plotted and _lss stays null, so
            // RemovePlot later does nothing.
            if (_target == null)
            {
                return;
            }

            _lss = new LineSeriesStyle(indDesc.Indicators[0], this.Chart, _target);
            _lss.Color = color;
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            _target.PlotIndicator(_lss, indDesc);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // One instance keeps only one plot, so a second call after removal, or a call before
            // any plot, returns at once.
            if (_lss == null || _target == null)
            {
                return;
            }

            _target.RemovePlot(_lss);
            _lss = null;
            _target = null;
        }

        /// <summary>
        /// Returns the friendly name. This name is typically used in the GUI
        /// when showing the list of available indicators for the user to select.
        /// </summary>
        /// <value>A display-able string..</value>
        public override string FriendlyName => "Hull Moving Average - HMA";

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

        /// <summary>
        /// Returns the min and max possibles values for Int parameter types
        /// </summary>
        /// <param name="n">Parameter number (this also corresponds to the same index in the ParameterTypes property)</param>
        /// <param name="max">Set the maxumum value for that parameter</param>
        /// <param name="min">Sets the minimum value for that parameter</param>
        /// <seealso cref="IndicatorHelper.ParameterTypes" />
        public override void GetIntParameterRange(int n, out int max, out int min)
        {
            base.GetIntParameterRange(n, out max, out min);

            // Index 4 is the Hma Length Parameter
            if (n == 4)
            {
                // Only the lower bound of the period changes; the upper bound and the other Int
                // parameters keep the base range.
                min = 2;
            }
        }
    }
}
