/*
 * Draws a moving-average envelope: an upper and a lower band set a fixed percentage above and
 * below an SMA of a chosen source. The bands are laid over the pane that holds that source, and
 * the area between them is filled. GenerateIndicators stores the two band series and puts the
 * source series in descriptor.Tag. PlotIndicator reads both back to find the pane and builds one
 * DualSeriesStyle, which RemovePlot detaches.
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
using DataSeries = Tellevex.WealthLab.DataSeries;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    #region Helpers
    /// <summary>
    /// Handles populating all of the available Moving Average Envelope options, the calculation, and assigning the results to the chart
    /// </summary>
    public class MovingAverageEnvelopeHelper : IndicatorHelper
    {
        #region Fields
        /// <summary>
        /// Slot 5 must be the double literal 5.0: GenerateIndicators unboxes it with a direct
        /// (double) cast, which throws InvalidCastException on a boxed int.
        /// </summary>
        private readonly object[] _paramDefaults = { ColorComboBox.Red, 1, LineStyleType.Solid, "Close", 20, 5.0 };
        private readonly string[] _paramLabels = { "Color", "Line Thickness", "Line Style", "Source", "Period", "Envelope Percentage" };

        private readonly ParameterType[] _paramTypes = { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int, ParameterType.Double };
        #endregion 

        #region Properties
        /// <summary>
        /// Description for Moving Average Envelope helper
        /// </summary>
        public override string FriendlyName
        {
            get { return "Moving Average Envelope - MAE"; }
        }

        #region Properties
        /// <summary>
        /// Together with DualAbbreviation, this marks the helper as producing a pair of series that
        /// one DualSeriesStyle draws.
        /// </summary>
        public override bool DualStyle
        {
            get
            {
                return true;
            }
        }

        public override string DualAbbreviation
        {
            get { return "MAE"; }
        }

        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }
        #endregion

        /// <summary>
        /// Gets the input from the IndicatorDescriptor and runs the calculation through Sma class
        /// </summary>
        /// <param name="descriptor"></param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            // Unlike the period, which goes through Convert.ToInt32, the percentage is unboxed
            // directly and must arrive as a double.
            double envelope = (double)descriptor.Parameters[5];
            var source = FindTargetSeries(descriptor.Parameters[3]);

            Tellevex.WealthLab.Indicators.Sma sma = Tellevex.WealthLab.Indicators.Sma.Series(source, period);
            // With an envelope of 5, pct1 is 1.05 and pct2 is 0.95, so an SMA value of 100 gives
            // bands at 105 and 95.
            double pct1 = 1.0 + (envelope / 100.0);
            var upper = sma * pct1;

            // With the defaults the descriptions read "MAE(20)*1.05" and "MAE(20)*0.95"; the
            // decimal is formatted with the current culture.
            upper.Description = String.Format("MAE({0})*{1}", period, pct1);

            double pct2 = 1 - (envelope / 100.0);
            var lower = sma * pct2;

            lower.Description = String.Format("MAE({0})*{1}", period, pct2);

            // Upper goes in first and lower second, matching indices 0 and 1 in PlotIndicator. Tag
            // keeps the source so PlotIndicator can find the pane that holds it.
            descriptor.Indicators.Add(upper);
            descriptor.Indicators.Add(lower);
            descriptor.Tag = source;  
        }

        DualSeriesStyle _dss;
        ChartPane _target; // where this indicator lives

        /// <summary>
        /// Plots data from the descriptor passed in
        /// </summary>
        /// <param name="indDesc">Contains information regarding the plot</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            DataSeries upper = indDesc.Indicators[0];
            DataSeries lower = indDesc.Indicators[1];

            var targetSeries = (DataSeries)indDesc.Tag;

            // The bands overlay whichever pane already displays the source series rather than
            // getting a new pane.
            _target = FindTargetPane(targetSeries);

            //Create a series style and populate properties with input from user
            _dss = new DualSeriesStyle(upper, lower, Chart, _target);
            _dss.Color = (Color)indDesc.Parameters[0];
            // One width and one line style, from slots 1 and 2, apply to both bands.
            _dss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _dss.LineSeriesStyle1.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _dss.LineSeriesStyle2.LineStyle = (LineStyleType)indDesc.Parameters[2];
            // The fill reuses the line color at alpha 0x40, 64 of 255 or about 25% opacity.
            _dss.FillBrush = new SolidColorBrush(Color.FromArgb(0x40, _dss.Color.R, _dss.Color.G, _dss.Color.B));

            //Plot 
            _target.PlotIndicator(_dss, indDesc, true);
        }

        /// <summary>
        /// Removes indicator from chart
        /// </summary>
        /// <param name="indDesc"></param>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Nothing happens unless PlotIndicator has run since the last removal; both fields are
            // cleared so a repeat call does nothing.
            if (_dss != null && _target != null)
            {
                _target.RemovePlot(_dss);
                _dss = null;
                _target = null;
            }
        }
        #endregion
    }
    #endregion
}
