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
    /// Handles populating all of the available Money Flow Helper options, the calculation, and assigning the results to the chart
    /// </summary>
    public class MoneyFlowHelper : IndicatorHelper
    {
        #region Fields
        /// <summary>
        /// The thickness default is the string "1" rather than an int; Convert.ToInt32 in
        /// PlotIndicator accepts either form.
        /// </summary>
        private readonly object[] _paramDefaults = { ColorComboBox.LightBlue, "1", LineStyleType.Histogram };
        private readonly string[] _paramLabels = { "Color", "Line Thickness", "Line Style" };

        /// <summary>
        /// There is no period or source: money flow is computed directly from the chart's bars.
        /// </summary>
        private readonly ParameterType[] _paramTypes = { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle };
        #endregion 
  
        #region Properties
        /// <summary>
        /// Description for Mny Flow helper
        /// </summary>
        public override string FriendlyName
        {
            get { return "Money Flow - MF"; }
        }

        /// <summary>
        /// Return options for Parameters of Money Flow
        /// </summary>
        /// <remarks>Controls the UI that populates for options</remarks>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Name of Options for money flow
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
        /// Gets the input from the IndicatorDescriptor and runs the calculation through MoneyFlow class
        /// </summary>
        /// <param name="descriptor"></param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            Tellevex.WealthLab.Indicators.MoneyFlow mf = Tellevex.WealthLab.Indicators.MoneyFlow.Series(Chart.Bars);
            descriptor.Indicators.Add(mf);
        }

        LineSeriesStyle _lss;
        ChartPane _target; // where this indicator lives

        /// <summary>
        /// Plots data from the descriptor passed in
        /// </summary>
        /// <param name="indDesc">Contains information regarding the plot</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // Always draws in a pane titled "MoneyFlow", separate from price.
            _target = CreateTargetPane("MoneyFlow");

            //Create a series style and populate properties with input from user
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            // The default style is Histogram, so the series is drawn as bars through a line series
            // style.
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            //Plot 
            _target.PlotIndicator(_lss, indDesc, true);
        }

        /// <summary>
        /// Removes indicator from chart
        /// </summary>
        /// <param name="indDesc"></param>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Removal acts only on the last plot this instance made, and clears its state so a
            // repeat call does nothing.
            if (_lss != null && _target != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
        #endregion
    }
    #endregion
}
