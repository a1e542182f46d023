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
    /// On Balance Volume Lab
    /// </summary>
    public class OBVHelper : IndicatorHelper
    {
        /// <summary>
        /// The three parameter arrays are parallel: index 0 is colour, 1 is thickness, 2 is line
        /// style, and PlotIndicator reads the descriptor's parameters by these same positions.
        /// </summary>
        private readonly object[] _paramDefaults =
            new object[] { ColorComboBox.LimeGreen, 1, LineStyleType.Solid };
        private readonly string[] _paramLabels =
            new string[] { "Color", "Line Thickness", "Line Style" };
        private readonly ParameterType[] _paramTypes =
            new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle };

        private LineSeriesStyle _lss;
        private ChartPane _target;

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <value>The name of the friendly.</value>
        public override string FriendlyName
        {
            get { return "On-Balance Volume - OBV"; }
        }

        /// <summary>
        /// Gets the parameter types.
        /// </summary>
        /// <value>The parameter types.</value>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Gets the parameter labels.
        /// </summary>
        /// <value>The parameter labels.</value>
        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        /// <summary>
        /// Gets the default param parameters.
        /// </summary>
        /// <value>The default param parameters.</value>
        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// Executed when this object is being created.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // OBV takes only the chart's bars, so no source series or period parameter is offered.
            var series = Obv.Series(Chart.Bars);
            descriptor.Indicators.Add(series);
        }

        /// <summary>
        /// Executed when we need to plot this indicator
        /// </summary>
        /// <param name="indDesc">The ind desc.</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var ser = indDesc.Indicators[0];
            // The indicator gets its own pane rather than sharing the price pane, because its
            // scale is unrelated to price.
            _target = CreateTargetPane("OBV");
            _lss = new LineSeriesStyle(ser, Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            // Convert.ToInt32 accepts whatever numeric type the parameter arrives as, not only a
            // boxed int.
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            _target.PlotIndicator(_lss, indDesc);
        }

        /// <summary>
        /// Both references are cleared after removal, so a second call does nothing until
        /// PlotIndicator runs again.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_lss != null && _target != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
    }
}
