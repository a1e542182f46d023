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
    /// Helper for Keltner bands; it makes upper and lower band series from the chart bars and draws
    /// them as one filled pair.
    /// </summary>
    public class KeltnerBandHelper : IndicatorHelper
    {
        /// <summary>
        /// Two periods are passed to both bands in the same order: index 3 as the first and index 4
        /// as the second.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Pink
            , 1, LineStyleType.Solid, 10, 10 };

        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Period 1", "Period 2" };

        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color
            , ParameterType.Int, ParameterType.LineStyle, ParameterType.Int, ParameterType.Int };

        private DualSeriesStyle _dss;

        private ChartPane _target;

        /// <summary>
        /// Returns the friendly name. This name is typically used in the GUI
        /// when showing the list of available indicators for the user to select.
        /// </summary>
        public override string FriendlyName => "Keltner Bands - KB";

        public override bool DualStyle => true;

        /// <summary>
        /// This read-only string should return the abbrevation for the indicator/overlay DualStyle actually
        /// composed of two indicators/overlays.
        /// </summary>
        public override string DualAbbreviation => "KB";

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
            int length1 = Convert.ToInt32(descriptor.Parameters[3]);
            int length2 = Convert.ToInt32(descriptor.Parameters[4]);
            // The bands take the whole bar set rather than one chosen series, so this helper has
            // no Source parameter.
            var upper = KeltnerUpper.Series(this.Chart.Bars, length1, length2);
            descriptor.Indicators.Add(upper);

            var lower = KeltnerLower.Series(this.Chart.Bars, length1, length2);
            descriptor.Indicators.Add(lower);
        }

        /// <summary>
        /// Plots KeltnerBand.
        /// </summary>
        /// <param name="indDesc">IndicatorDescriptor containing all settings of indicator.</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // The casts need the series order from GenerateIndicators, upper then lower; with any
            // other order they give null.
            var ind1 = indDesc.Indicators[0] as KeltnerUpper;
            var ind2 = indDesc.Indicators[1] as KeltnerLower;
            // The bands always go on the first pane, which is where the price bars are.
            _target = this.Chart.Panes[0];
            _dss = new DualSeriesStyle(ind1, ind2, this.Chart, _target)
            {
                Color = (Color)indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1]),
            };
            _dss.LineSeriesStyle1.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _dss.LineSeriesStyle2.LineStyle = (LineStyleType)indDesc.Parameters[2];
            // The fill uses the line color at alpha 64 of 255, so the area between the bands is
            // about one quarter opaque.
            _dss.FillBrush = new SolidColorBrush(Color.FromArgb(64, _dss.Color.R, _dss.Color.G, _dss.Color.B));
            _target.PlotIndicator(_dss, indDesc);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_dss == null || _target == null)
            {
                return;
            }

            _target.RemovePlot(_dss);
            _dss = null;
            _target = null;
        }
    }
}
