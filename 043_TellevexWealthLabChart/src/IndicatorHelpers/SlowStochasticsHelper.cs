/*
 * Builds the slow %K line and, in the same call, a companion slow %D line that averages it. Both
 * are drawn in one shared pane. GenerateDescriptors returns two descriptors, %K first and then %D.
 * The %D descriptor belongs to a SlowStochDHelper whose source points back at the %K series.
 * PlotIndicator draws %K and its overbought/oversold settings through the OscillatorHelper base,
 * which also holds the Target pane.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class SlowStochasticsHelper : OscillatorHelper
    {
        /// <summary>
        /// Index 3 is the period, 4 the smoothing, and 5 the oscillator band settings, which
        /// default to levels 80 and 20 with zero opacity.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Red, 1, LineStyleType.Solid, 14, 3,
                new OscillatorSettingsDto {Opacity = 0, OverboughtLevel = 80, OverboughtColor = ColorComboBox.Blue, OversoldLevel = 20, OversoldColor = ColorComboBox.Red}
            };

        private readonly string[] _paramLabels = new[] {"Color", "Line Thickness", "Line Style", "Period", "Smoothing", "Oscillator"};

        private readonly ParameterType[] _paramTypes = new[]
            {ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int, ParameterType.Int, ParameterType.Custom};

        private LineSeriesStyle _lss;
        public override string GroupName => "Stochastics Slow - SS";

        public override string FriendlyName => "Slow %K";

        public override ParameterType[] ParameterTypes => _paramTypes;

        public override string[] ParameterLabels => _paramLabels;

        public override object[] ParamDefaults => _paramDefaults;

        public string TargetPaneMoniker { get; set; }

        /// <summary>
        /// The %D helper gets this helper's Chart and pane moniker, so both lines come from the
        /// same bars and end up in the same pane.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var list = new List<IndicatorDescriptor>();
            var indDesc1 = new IndicatorDescriptor(this, parameters);
            list.Add(indDesc1);
            GenerateIndicators(indDesc1);
            var stochDHelper = new SlowStochDHelper();
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
                stochDHelper.TargetPaneMoniker = TargetPaneMoniker;
            stochDHelper.Chart = Chart;
            // The %D parameters fix a period of 3 and use as source an IndicatorReference to
            // series 0 of the %K descriptor, so %D is a 3-bar average of %K.
            var descriptor = new IndicatorDescriptor(stochDHelper, new object[] {ColorComboBox.Grey, 1, LineStyleType.Solid, 3, new IndicatorReference(indDesc1, 0)});
            list.Add(descriptor);
            MakeColorUnique(list, false);
            return list;
        }

        /// <summary>
        /// With period 14 and smoothing 3 the series is described as "SS %K(14,3)".
        /// </summary>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var period = Convert.ToInt32(descriptor.Parameters[3]);
            var num = Convert.ToInt32(descriptor.Parameters[4]);
            var series = StochD.Series(Chart.Bars, period, num);
            series.Description = "SS %K(" + period + "," + num + ")";
            descriptor.Indicators.Add(series);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var moniker = "StochasticsSlow";
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
                moniker = TargetPaneMoniker;
            // Target is the pane field inherited from the base, which PlotOscillator and
            // base.RemovePlot also use.
            Target = CreateTargetPane(moniker);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, Target, true);
            _lss.Color = (Color) indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType) indDesc.Parameters[2];
            Target.PlotIndicator(_lss, indDesc, true);
            // The band settings are read with "as", so a parameter of another type reaches
            // PlotOscillator as null.
            PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[5] as OscillatorSettingsDto);
        }

        /// <summary>
        /// base.RemovePlot runs first on every call, even when this helper's own line was never
        /// plotted; the line itself is removed only if both the style and Target are set.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            base.RemovePlot(indDesc);
            if (_lss == null || Target == null)
                return;
            Target.RemovePlot(_lss);
            _lss = null;
            Target = null;
        }
    }
}
