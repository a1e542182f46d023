/*
 * Computes a momentum series from a chosen source and period and draws it with oscillator bands in
 * a pane chosen by the source. The OscillatorHelper base supplies the Target pane and the band
 * plotting that PlotIndicator and RemovePlot rely on.
 */
using System;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class StdMomentumHelper : OscillatorHelper
    {
        /// <summary>
        /// Index 3 is the source, 4 the period (default 14), and 5 the band settings, which default
        /// to both levels at 0 with zero opacity.
        /// </summary>
        private readonly object[] _paramDefaults = {ColorComboBox.Grey, 1, LineStyleType.Solid, "Close", 14, new OscillatorSettingsDto {Opacity = 0, OverboughtLevel = 0, OverboughtColor = ColorComboBox.Blue, OversoldLevel = 0, OversoldColor = ColorComboBox.Red}};

        private readonly string[] _paramLabels = {"Color", "Line Thickness", "Line Style", "Source", "Period", "Oscillator"};

        private readonly ParameterType[] _paramTypes =
            {ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int, ParameterType.Custom};

        private LineSeriesStyle _lss;
        public override string FriendlyName => "Momentum - M";

        public override ParameterType[] ParameterTypes => _paramTypes;

        public override string[] ParameterLabels => _paramLabels;

        public override object[] ParamDefaults => _paramDefaults;

        public string TargetPaneMoniker { get; set; }

        /// <summary>
        /// The source is resolved from parameter 3 before the period is read and the series is
        /// built.
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var dataSeries = FindTargetSeries(descriptor.Parameters[3]);
            var period = Convert.ToInt32(descriptor.Parameters[4]);
            var momentum = Momentum.Series(dataSeries, period);
            descriptor.Indicators.Add(momentum);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var indDesc1 = indDesc.Indicators[0] as Momentum;
            // The pane name joins "Momentum" with the source's description, so momentum of one
            // source shares a pane and another source gets its own. A set TargetPaneMoniker
            // replaces this name.
            var moniker = "Momentum" + indDesc1.Source.Description;
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
                moniker = TargetPaneMoniker;
            Target = CreateTargetPane(moniker);
            _lss = new LineSeriesStyle(indDesc1, Chart, Target, true);
            _lss.Color = (System.Windows.Media.Color) indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType) indDesc.Parameters[2];
            Target.PlotIndicator(_lss, indDesc, true);
            // The band settings are read with "as", so a parameter of another type reaches
            // PlotOscillator as null.
            PlotOscillator(indDesc1, indDesc.Parameters[5] as OscillatorSettingsDto);
        }

        /// <summary>
        /// base.RemovePlot runs on every call, and this helper's own line is removed only when both
        /// the style and Target are set.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            base.RemovePlot(indDesc);
            if (_lss == null || Target == null) return;
            Target.RemovePlot(_lss);
            Target = null;
            _lss = null;
        }
    }
}
