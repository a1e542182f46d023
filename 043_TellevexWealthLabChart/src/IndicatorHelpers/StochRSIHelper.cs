/*
 * Computes a StochRSI series over a chosen source and period and plots it as a styled line in its
 * own "stochRSI" pane. It also adds overbought and oversold levels through the OscillatorHelper
 * base. GenerateIndicators fills the descriptor, and PlotIndicator reads Indicators[0] and the
 * parameter slots by position. RemovePlot runs the base cleanup before removing the line.
 */
using System;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
  public class StochRSIHelper : OscillatorHelper
  {
    /// <summary>
    /// Slot 5 is an OscillatorSettingsDto with levels of 80 and 20; it must stay at the same index
    /// as the "Oscillator" label and the Custom parameter type.
    /// </summary>
    private readonly object[] _paramDefaults = new object[]
                                                   {
                                                     ColorComboBox.Chocolate, 2, LineStyleType.Solid, 14, "Close", 
                                                     new OscillatorSettingsDto
                                                       {
                                                         OverboughtLevel = 80,
                                                         OversoldLevel = 20,
                                                         OverboughtColor = ColorComboBox.Blue,
                                                         OversoldColor = ColorComboBox.Red
                                                       }
                                                   };

    private readonly string[] _paramLabels =
      new string[] {"Color", "Line Thickness", "Line Style", "Period", "Source", "Oscillator"};

    private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                      {
                                                        ParameterType.Color, ParameterType.Int, ParameterType.LineStyle,
                                                        ParameterType.Int, ParameterType.DataSeries, ParameterType.Custom
                                                      };
    
    private LineSeriesStyle _lss;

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

    public override void GenerateIndicators(IndicatorDescriptor descriptor)
    {
      // Slot 3 is the StochRSI period (14 by default), and slot 4 names the source (default
      // "Close").
      var period = Convert.ToInt32(descriptor.Parameters[3]);
      var source = FindTargetSeries(descriptor.Parameters[4]);

      var stochrsi = StochRSI.Series(source, period);

      descriptor.Indicators.Add(stochrsi);
    }

    public override void PlotIndicator(IndicatorDescriptor indDesc)
    {
      // Target is the base-class property, so the base's oscillator plotting and this class work
      // on the same pane.
      this.Target = CreateTargetPane("stochRSI");
      this._lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, this.Target);
      this._lss.Color = (Color)indDesc.Parameters[0];
      this._lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
      this._lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
      base.Target.PlotIndicator(this._lss, indDesc);

      // If slot 5 is not an OscillatorSettingsDto, the as-cast hands null to PlotOscillator.
      this.PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[5] as OscillatorSettingsDto);
    }

    public override void RemovePlot(IndicatorDescriptor indDesc)
    {
      // Base cleanup runs first, while Target still points at the pane; then the line is removed
      // and both fields are cleared, so repeat calls skip this block.
      base.RemovePlot(indDesc);

      if (this._lss != null && this.Target != null)
      {
        this.Target.RemovePlot(this._lss);
        this._lss = null;
        this.Target = null;
      }
    }

    public override string FriendlyName
    {
      get { return "StochRSI"; }
    }
  }
}
