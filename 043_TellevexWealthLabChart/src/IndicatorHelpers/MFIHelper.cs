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
    /// Money Flow Index from the chart's bars in its own pane, with the overbought and oversold
    /// bands drawn by the oscillator base class.
    /// </summary>
    public class MFIHelper : OscillatorHelper
    {
        #region Fields
        /// <summary>
        /// The defaults put the bands at 80 and 20 with no fill opacity; parameter 4 carries these
        /// as a single custom object.
        /// </summary>
        private readonly object[] _paramDefaults = {
            ColorComboBox.Purple, 1, LineStyleType.Solid, 15, 
            new OscillatorSettingsDto
            {
                Opacity = 0,
                OverboughtLevel = 80,
                OverboughtColor = ColorComboBox.Blue,
                OversoldLevel = 20,
                OversoldColor = ColorComboBox.Red
            } };

        private readonly string[] _paramLabels = { "Color", "Line Thickness", "Line Style", "Period", "Oscillator" };

        private readonly ParameterType[] _paramTypes = { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int, ParameterType.Custom };
        #endregion 

        #region Properties
        /// <summary>
        /// Description for MFI helper
        /// </summary>
        public override string FriendlyName
        {
            get { return "Money Flow Index - MFI"; }
        }

        /// <summary>
        /// Return options for Parameters of MFI
        /// </summary>
        /// <remarks>Controls the UI that populates for options</remarks>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Name of Options for MFI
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
        #endregion

        #region Methods
        /// <summary>
        /// Gets the input from the IndicatorDescriptor and runs the calculation through MFI class
        /// </summary>
        /// <param name="descriptor"></param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var period = Convert.ToInt32(descriptor.Parameters[3]);

            // MFI is computed from the full bars, not from a chosen series, which is why there is
            // no Source parameter.
            Tellevex.WealthLab.Indicators.Mfi mfi = Tellevex.WealthLab.Indicators.Mfi.Series(Chart.Bars, period);
            descriptor.Indicators.Add(mfi);
        }

        LineSeriesStyle _lss;

        /// <summary>
        /// Plots data from the descriptor passed in
        /// </summary>
        /// <param name="indDesc">Contains information regarding the plot</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var rsi = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.Mfi;

            Target = CreateTargetPane("MFI");

            //Create a series style and populate properties with input from user
            _lss = new LineSeriesStyle(rsi, Chart, Target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            //Plot 
            Target.PlotIndicator(_lss, indDesc, true);
            // This runs after the line is plotted because PlotOscillator draws into Target, which
            // CreateTargetPane has just set.
            PlotOscillator(rsi, indDesc.Parameters[4] as OscillatorSettingsDto);
        }

        /// <summary>
        /// Removes indicator from chart
        /// </summary>
        /// <param name="indDesc"></param>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // The base class removes the bands first; the line and Target are cleared only when a
            // line exists.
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
