/*
 * Adds an RSI oscillator. GenerateIndicators builds an Rsi series from the chosen source and
 * period. PlotIndicator draws it in a named pane and adds the inherited oscillator display from
 * the settings in parameter 5. RemovePlot clears the inherited part before its own line, and the
 * pane name can be overridden through TargetPaneMoniker.
 */
using System;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    // Represents the Relative Strength Index (RSI)
    public class RSIHelper : OscillatorHelper
    {
        #region Param Defaults

        /// <summary>
        /// Parallel with the labels and types arrays. The defaults are Close over 14 bars, with the
        /// overbought level at 70 and the oversold level at 30.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Blue,
                1,
                LineStyleType.Solid,
                "Close",
                14,
                new OscillatorSettingsDto()
                {
                    Opacity = 0,
                    OverboughtLevel = 70,
                    OverboughtColor = ColorComboBox.Blue,
                    OversoldLevel = 30,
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
            get { return "Relative Strength Index - RSI"; }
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

        /// <summary>
        /// When null or empty, the pane is named RSI. It must be set before PlotIndicator runs to
        /// take effect.
        /// </summary>
        public string TargetPaneMoniker
        {
            get;
            set;
        }

        #region Indicator implementation

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            DataSeries source = FindTargetSeries(descriptor.Parameters[3]);
            // Convert.ToInt32 accepts a boxed int or numeric text, so 14 and "14" both give a
            // period of 14.
            int period = Convert.ToInt32(descriptor.Parameters[4]);
            Rsi rsi = Rsi.Series(source, period);
            descriptor.Indicators.Add(rsi);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // Indicators[0] must be the Rsi added by GenerateIndicators, since the as cast gives
            // null for any other type.
            Rsi rsi = indDesc.Indicators[0] as Rsi;
            string paneName = "RSI";
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
                paneName = TargetPaneMoniker;
            // Unlike the ROC helper, the pane name leaves out the source description, so without a
            // moniker every RSI asks for a pane named RSI.
            Target = CreateTargetPane(paneName);

            _lss = new LineSeriesStyle(rsi, Chart, Target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            Target.PlotIndicator(_lss, indDesc, true);
            // The oscillator part is added only after Target has been assigned and the main line
            // plotted on it.
            PlotOscillator(rsi, indDesc.Parameters[5] as OscillatorSettingsDto);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // The base removal runs before Target is cleared here.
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
