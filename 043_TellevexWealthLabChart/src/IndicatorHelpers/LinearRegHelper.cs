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
    /// Handles populating all of the available Linear Regression options, the calculation, and assigning the results to the chart
    /// </summary>
    public class LinearRegHelper : IndicatorHelper
    {
        #region Fields
        /// <summary>
        /// The three arrays run in parallel: entry i of defaults, labels and types describes the
        /// same parameter, so GenerateIndicators and PlotIndicator read index 3 as the source and 4
        /// as the period.
        /// </summary>
        private readonly object[] _paramDefaults = { ColorComboBox.Green, 1, LineStyleType.Solid, "Close", 20 };
        private readonly string[] _paramLabels = { "Color", "Line Thickness", "Line Style", "Source", "Period" };

        private readonly ParameterType[] _paramTypes = { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int };
        #endregion 
  
        #region Properties
        /// <summary>
        /// Description for Linear Regression helper
        /// </summary>
        public override string FriendlyName
        {
            get { return "Linear Regression - LR"; }
        }

        /// <summary>
        /// Return options for Parameters of Linear Regression
        /// </summary>
        /// <remarks>Controls the UI that populates for options</remarks>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Name of Options for Linear Regression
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
        /// Gets the input from the IndicatorDescriptor and runs the calculation through LinearReg class
        /// </summary>
        /// <param name="descriptor"></param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // Parameter 3 names the input series, resolved against the chart, so the regression
            // can run on something other than the close.
            var source = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            //Calc
            Tellevex.WealthLab.Indicators.LinearReg lr = Tellevex.WealthLab.Indicators.LinearReg.Series(source, period);
            descriptor.Indicators.Add(lr);
        }

        LineSeriesStyle _lss;
        ChartPane _target; // where this indicator lives

        /// <summary>
        /// Plots data from the descriptor passed in
        /// </summary>
        /// <param name="indDesc">Contains information regarding the plot</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var lr = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.LinearReg;

            // The line is drawn over the pane that already shows its source series rather than in
            // a pane of its own.
            _target = FindTargetPane(lr.Source);

            //Create a series style and populate properties with input from user
            _lss = new LineSeriesStyle(lr, Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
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
            // Only the most recent plot is tracked, so a second call, or one made before any plot,
            // does nothing; both fields are cleared so the plot is never removed twice.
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
