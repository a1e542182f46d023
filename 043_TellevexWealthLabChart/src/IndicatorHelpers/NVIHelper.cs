using System.Collections.Generic;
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
    /// Handles populating all of the available Negative Volume Index options, the calculation, and assigning the results to the chart
    /// </summary>
    public class NVIHelper : IndicatorHelper
    {
        #region Fields
        /// <summary>
        /// NVI takes no source or period, only line styling; it is computed from the chart's bars.
        /// </summary>
        private readonly object[] _paramDefaults = { ColorComboBox.Red, 1, LineStyleType.Solid };
        private readonly string[] _paramLabels = { "Color", "Line Thickness", "Line Style" };

        private readonly ParameterType[] _paramTypes = { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle };
        #endregion 
  
        #region Properties
        /// <summary>
        /// Description for NVI helper
        /// </summary>
        public override string FriendlyName
        {
            get { return "Negative Volume Index - NVI"; }
        }

        /// <summary>
        /// Return options for Parameters of NVI
        /// </summary>
        /// <remarks>Controls the UI that populates for options</remarks>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Name of options for NVI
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
        /// Gets the input from the IndicatorDescriptor and runs the calculation through NVI class
        /// </summary>
        /// <param name="descriptor"></param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            Tellevex.WealthLab.Indicators.Nvi nvi = Tellevex.WealthLab.Indicators.Nvi.Series(Chart.Bars);
            descriptor.Indicators.Add(nvi);
        }

        /// <summary>
        /// Returns two descriptors: the NVI itself and a moving average of that NVI drawn as its
        /// companion.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var descriptorList = new List<IndicatorDescriptor>();
            var descriptor = new IndicatorDescriptor(this, parameters);
            descriptorList.Add(descriptor);
            // The NVI series must exist before the SMA descriptor is built, because it refers to
            // that descriptor's output 0.
            GenerateIndicators(descriptor);
            var sha = new SMAHelper();
            sha.Chart = Chart;
            // The SMA reads NVI output 0 over 255 bars, in blue, and uses the NVI's line style
            // from parameter 2.
            var shaDescriptor = new IndicatorDescriptor(sha, new object[] { ColorComboBox.Blue, 1, parameters[2], new IndicatorReference(descriptor, 0), 255});
            descriptorList.Add(shaDescriptor);
            // Colours are adjusted across both descriptors so the NVI and its average stay
            // visually distinct.
            MakeColorUnique(descriptorList, false);
            return descriptorList;
        }

        LineSeriesStyle _lss;
        ChartPane _target; // where this indicator lives

        /// <summary>
        /// Plots data from the descriptor passed in
        /// </summary>
        /// <param name="indDesc">Contains information regarding the plot</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // Always draws in a separate pane titled "NVI".
            _target = CreateTargetPane("NVI");

            //Create a series style and populate properties with input from user
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = System.Convert.ToInt32(indDesc.Parameters[1]);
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
            // Only this helper's NVI line is removed here; the SMA descriptor has a helper of its
            // own.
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
