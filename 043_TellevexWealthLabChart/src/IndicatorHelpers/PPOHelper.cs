/*
 * Adds a PPO line to a chart. GenerateIndicators reads the source name and two periods from the
 * descriptor's parameters and builds one Ppo series. PlotIndicator draws that series in its own
 * pane using the color, thickness and style parameters, and RemovePlot takes it away again. The
 * last plotted style and pane are kept in fields, so one instance tracks one plot at a time.
 */
using System;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class PPOHelper : IndicatorHelper
    {
        private LineSeriesStyle _lss;

        private ChartPane _target;

        /// <summary>
        /// The defaults, labels and types arrays are parallel: entry n of each describes descriptor
        /// parameter n, so the indexes 0 to 5 used below depend on this order.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Red,
                1,
                LineStyleType.Solid,
                "Close",
                10,
                20
            };

        private readonly string[] _paramLabels = new string[]
            {
                "Color", 
                "Line Thickness", 
                "Line Style",
                "Source",
                "Period 1",
                "Period 2"
            };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
            {
                ParameterType.Color, 
                ParameterType.Int, 
                ParameterType.LineStyle,
                ParameterType.DataSeries,
                ParameterType.Int,
                ParameterType.Int
            };

        public override string FriendlyName
        {
            get { return "Percentage Price Oscillator - PPO"; }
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

        #region Indicator implementation

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            DataSeries source = FindTargetSeries(descriptor.Parameters[3]);
            // Convert.ToInt32 accepts a boxed int or numeric text, so 10 and "10" both give a
            // period of 10.
            int period1 = Convert.ToInt32(descriptor.Parameters[4]);
            int period2 = Convert.ToInt32(descriptor.Parameters[5]);

            Ppo ppo = Ppo.Series(source, period1, period2);
            descriptor.Indicators.Add(ppo);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // Indicators[0] must be the Ppo that GenerateIndicators added. The pane name joins
            // "PPO" with the source description, so a source described as Close goes to a pane
            // named PPOClose.
            Ppo ppo = indDesc.Indicators[0] as Ppo;
            DataSeries source = ppo.Source;

            _target = CreateTargetPane("PPO" + source.Description);
            // Plotting is skipped when no pane comes back; _target is then null, so a later
            // RemovePlot does nothing.
            if (_target != null)
            {
                _lss = new LineSeriesStyle(ppo, Chart, _target, true);
                _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
                _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
                _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
                _target.PlotIndicator(_lss, indDesc, true);
            }
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Both fields are cleared after removal, so a second call is a no-op.
            if (_lss != null && _target != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
        #endregion
    }
}
