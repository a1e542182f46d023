/*
 * Adds a Detrended Price Oscillator for a chosen source series in its own "DPO" pane, with
 * overbought and oversold display from OscillatorHelper. GenerateIndicators builds the series and
 * stores it in the descriptor. PlotIndicator draws descriptor.Indicators[0], then passes it with
 * the settings object to PlotOscillator. RemovePlot lets the base clear its part before removing
 * the line.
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
    public class DPOHelper : OscillatorHelper
    {
        /// <summary>
        /// Slots are 0 color, 1 thickness, 2 line style, 3 period, 4 source name and 5 oscillator
        /// settings. The default settings give only the two colors, not levels.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Grey, 2, LineStyleType.Solid, 20, "Close",
                new OscillatorSettingsDto { OverboughtColor = ColorComboBox.Blue, OversoldColor = ColorComboBox.Red }
            };

        private readonly string[] _paramLabels = new[] { "Color", "Line Thickness", "Line Style", "Period", "Source", "Oscillator" };

        private readonly ParameterType[] _paramTypes = new[]
            {
                ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int, ParameterType.DataSeries,
                ParameterType.Custom
            };

        private LineSeriesStyle _lss;

        public override string FriendlyName
        {
            get
            {
                return "Detrended Price Oscillator - DPO";
            }
        }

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
            // Each of the four price series is marked valid through the last actual bar before DPO
            // is built. With 250 actual bars, LastValidBar becomes 249.
            Chart.Bars.Open.LastValidBar = Chart.Bars.CountActual - 1;
            Chart.Bars.High.LastValidBar = Chart.Bars.CountActual - 1;
            Chart.Bars.Low.LastValidBar = Chart.Bars.CountActual - 1;
            Chart.Bars.Close.LastValidBar = Chart.Bars.CountActual - 1;
            int period = Convert.ToInt32(descriptor.Parameters[3]);
            // Index 4 holds the source, which is "Close" by default.
            DataSeries ds = FindTargetSeries(descriptor.Parameters[4]);
            DataSeries signal = Tellevex.WealthLab.Indicators.DPO.Series(ds, period);
            descriptor.Indicators.Add(signal);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            Target = CreateTargetPane("DPO");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, Target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            Target.PlotIndicator(_lss, indDesc, true);
            // The as cast yields null if slot 5 holds anything other than an
            // OscillatorSettingsDto.
            PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[5] as OscillatorSettingsDto);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Base cleanup runs first, while Target is still set; Target is cleared only
            // afterwards, so a second call skips the line removal.
            base.RemovePlot(indDesc);
            if (_lss != null && Target != null)
            {
                Target.RemovePlot(_lss);
                _lss = null;
                Target = null;
            }
        }
    }
}
