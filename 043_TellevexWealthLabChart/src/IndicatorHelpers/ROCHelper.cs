/*
 * Adds a rate-of-change oscillator. GenerateIndicators builds a Roc series from the chosen source
 * and period. PlotIndicator draws it in a pane named after the source and then passes it to the
 * inherited PlotOscillator with the oscillator settings. RemovePlot removes the inherited part
 * before its own line, and the pane is kept in the inherited Target property.
 */
using System;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class ROCHelper : OscillatorHelper
    {
        #region Param Defaults

        /// <summary>
        /// Parameter order matches the labels and types arrays. Thickness defaults to the text "1",
        /// which Convert.ToInt32 below turns into 1. The oscillator defaults set both levels and
        /// the opacity to 0.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Grey,
                "1",
                LineStyleType.Histogram,
                "Close",
                30,
                new OscillatorSettingsDto()
                {
                    Opacity = 0,
                    OverboughtLevel = 0,
                    OverboughtColor = ColorComboBox.Blue,
                    OversoldLevel = 0,
                    OversoldColor = ColorComboBox.Red
                }
            };

        private readonly string[] _paramLabels = new string[]
            {
                "Color", 
                "Line Thickness", 
                "Line Style",
                "Source",
                "Period",
                "Oscillator"
            };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
            {
                ParameterType.Color, 
                ParameterType.Int, 
                ParameterType.LineStyle,
                ParameterType.DataSeries,
                ParameterType.Int,
                ParameterType.Custom
            };
        #endregion

        private LineSeriesStyle _lss;

        public override string FriendlyName
        {
            get { return "Rate of Change - ROC"; }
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
            int period = Convert.ToInt32(descriptor.Parameters[4]);
            Roc roc = Roc.Series(source, period);
            descriptor.Indicators.Add(roc);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            Roc roc = indDesc.Indicators[0] as Roc;
            // The pane name is "ROC" plus the source description, so ROC lines on different
            // sources ask for differently named panes.
            Target = CreateTargetPane("ROC" + roc.Source.Description);
            _lss = new LineSeriesStyle(roc, Chart, Target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            Target.PlotIndicator(_lss, indDesc, true);
            // The settings come from parameter 5 through an as cast, so a value of any other type
            // arrives as null.
            PlotOscillator(roc, indDesc.Parameters[5] as OscillatorSettingsDto);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // The base removal runs first, while Target still refers to the pane; Target is set to
            // null only after this helper's own line is removed.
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
}
