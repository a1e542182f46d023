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
    /// Parabolic SAR
    /// </summary>
    public class ParabolicHelper : IndicatorHelper
    {
        /// <summary>
        /// The three doubles are the acceleration up, acceleration down and maximum acceleration,
        /// defaulting to 0.02, 0.02 and 0.2.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Burgundy, 0.02, 0.02, 0.2 };
        private readonly string[] _paramLabels = new string[] { "Color", "Acceleration Up", "Acceleration Down", "Max Acceleration" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Double, ParameterType.Double, ParameterType.Double };

        /// <summary>
        /// Only colour is configurable here, because dots have no thickness or line style
        /// parameters.
        /// </summary>
        public DotsSeriesStyle _dss;

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <value>The name of the friendly.</value>
        public override string FriendlyName
        {
            get { return "Parabolic SAR - PSAR"; }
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
            // These are direct unboxing casts, so the parameters must arrive as boxed doubles; a
            // boxed int would throw InvalidCastException.
            var accelerationUp = (double)descriptor.Parameters[1];
            var accelerationDown = (double)descriptor.Parameters[2];
            var maxAcceleration = (double)descriptor.Parameters[3];

            var series = Parabolic2.Series(Chart.Bars, accelerationUp, accelerationDown, maxAcceleration);
            descriptor.Indicators.Add(series);
        }

        /// <summary>
        /// Executed when we need to plot this indicator
        /// </summary>
        /// <param name="indDesc">The ind desc.</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // The SAR is drawn as dots on pane 0, the price pane, since its values are in price
            // units.
            _dss = new DotsSeriesStyle(indDesc.Indicators[0], Chart, Chart.Panes[0]);
            _dss.Color = (Color)indDesc.Parameters[0];
            Chart.Panes[0].PlotIndicator(_dss, indDesc);
        }

        /// <summary>
        /// Pane 0 is not owned by this helper, so only the dots style is removed and no pane
        /// reference is cleared.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_dss != null)
            {
                Chart.Panes[0].RemovePlot(_dss);
                _dss = null;
            }
        }
    }
}
