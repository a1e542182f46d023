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
    /// Handles populating all of the available Momentum oscillator options, the calculation, and assigning the results to the chart
    /// </summary>
    public class MomentumHelper : OscillatorHelper
    {
        #region Fields
        /// <summary>
        /// Overbought and oversold both default to 100, so there is a single reference line at the
        /// level where the percentage momentum is unchanged.
        /// </summary>
        private readonly object[] _paramDefaults = {
            ColorComboBox.Grey, 1, LineStyleType.Solid, "Close", 14, 
            new OscillatorSettingsDto
            {
                Opacity = 0,
                OverboughtLevel = 100,
                OverboughtColor = ColorComboBox.Blue,
                OversoldLevel = 100,
                OversoldColor = ColorComboBox.Red
            } };

        private readonly string[] _paramLabels = { "Color", "Line Thickness", "Line Style", "Source", "Period", "Oscillator" };

        private readonly ParameterType[] _paramTypes = { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int, ParameterType.Custom };
        #endregion 

        #region Properties
        /// <summary>
        /// Description for Momentum helper
        /// </summary>
        public override string FriendlyName
        {
            get { return "Momentum Oscillator - MO"; }
        }

        /// <summary>
        /// Return options for Parameters of Momentum Indicator
        /// </summary>
        /// <remarks>Controls the UI that populates for options</remarks>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Name of Options for Momentum Indicator
        /// </summary>
        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        /// <summary>
        /// Options for parameters
        /// </summary>
        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// When set, this replaces the generated pane title, so several instances can share or name
        /// a pane.
        /// </summary>
        public string TargetPaneMoniker { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Gets the input from the IndicatorDescriptor and runs the calculation through MomentumPct class
        /// </summary>
        /// <param name="descriptor"></param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var source = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);

            // The output is percentage momentum of the chosen source over the period, 14 bars by
            // default.
            Tellevex.WealthLab.Indicators.MomentumPct mr = Tellevex.WealthLab.Indicators.MomentumPct.Series(source, period);
            descriptor.Indicators.Add(mr);
        }

        LineSeriesStyle _lss;

        /// <summary>
        /// Plots data from the descriptor passed in
        /// </summary>
        /// <param name="indDesc">Contains information regarding the plot</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var mom = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.MomentumPct;

            // The pane title includes the source's description, for example "Momentum
            // OscillatorClose", so each source gets its own pane.
            var title = "Momentum Oscillator" + mom.Source.Description;
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
            {
                title = TargetPaneMoniker;
            }
            Target = CreateTargetPane(title);

            //Create a series style and populate properties with input from user
            _lss = new LineSeriesStyle(mom, Chart, Target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            //Plot 
            Target.PlotIndicator(_lss, indDesc, true);
            // Parameter 5 holds the band settings; the cast yields null if the slot holds another
            // type.
            PlotOscillator(mom, indDesc.Parameters[5] as OscillatorSettingsDto);
        }

        /// <summary>
        /// Removes indicator from chart
        /// </summary>
        /// <param name="indDesc"></param>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // The base class removes the band plots before this helper clears its own line and
            // Target.
            base.RemovePlot(indDesc);
            if (_lss != null && Target != null)
            {
                Target.RemovePlot(_lss);
                _lss = null;
                Target = null;
            }
        }
        #endregion
    }
    #endregion
}
