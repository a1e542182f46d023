/*
 * Adds a Double Smoothed Stochastics line computed from the chart's bars in a "DSS" pane, plus the
 * overbought and oversold display from OscillatorHelper. The descriptor carries three periods that
 * go straight into DSS.Series. PlotIndicator draws the result and hands it, with the settings at
 * index 6, to PlotOscillator, and RemovePlot reverses both steps.
 */
using System;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class DSSHelper : OscillatorHelper
    {
        /// <summary>
        /// Slots are 0 color, 1 thickness, 2 line style, 3 Period 1 (10), 4 Period 2 (20), 5 Stoch
        /// Period (5) and 6 oscillator settings with levels 80 and 20.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Red, 2, LineStyleType.Solid, 10, 20, 5,
                new OscillatorSettingsDto {
                                              OverboughtLevel = 80,
                                              OversoldLevel = 20,
                                              OverboughtColor = ColorComboBox.Blue,
                                              OversoldColor = ColorComboBox.Red
                                          }
            };

        private readonly string[] _paramLabels = new[] { "Color", "Line Thickness", "Line Style", "Period 1", "Period 2", "Stoch Period", "Oscillator" };

        private readonly ParameterType[] _paramTypes = new[]
            {
                ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int, ParameterType.Int, ParameterType.Int,
                ParameterType.Custom
            };

        private LineSeriesStyle _lss;

        public override ParameterType[] ParameterTypes
        {
            get
            {
                return _paramTypes;
            }
        }

        public override string[] ParameterLabels
        {
            get
            {
                return _paramLabels;
            }
        }

        public override object[] ParamDefaults
        {
            get
            {
                return _paramDefaults;
            }
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var period1 = Convert.ToInt32(descriptor.Parameters[3]);
            var period2 = Convert.ToInt32(descriptor.Parameters[4]);
            var stoPeriod = Convert.ToInt32(descriptor.Parameters[5]);
            // Computed from the whole Chart.Bars, so unlike DPO there is no source parameter to
            // choose.
            DataSeries signal = Tellevex.WealthLab.Indicators.DSS.Series(Chart.Bars, period1, period2, stoPeriod);
            descriptor.Indicators.Add(signal);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            Target = CreateTargetPane("DSS");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, Target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            Target.PlotIndicator(_lss, indDesc, true);
            // Settings are read from index 6 rather than 5 as in DPO, because three periods come
            // before them. The as cast gives null for any other type.
            PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[6] as OscillatorSettingsDto);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // The base part is removed first; then the line and Target are released, so a repeated
            // call removes nothing more here.
            base.RemovePlot(indDesc);
            if (_lss != null && Target != null)
            {
                Target.RemovePlot(_lss);
                _lss = null;
                Target = null;
            }
        }

        public override string FriendlyName
        {
            get { return "Double Smoothed Stochastics - DSS"; }
        }
    }
}
