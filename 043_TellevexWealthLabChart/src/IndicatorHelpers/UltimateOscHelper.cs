/*
 * Plots the UltimateOsc series from the chart bars in its own "UltimateOsc" pane, with two
 * horizontal reference lines at 70 and 30. PlotIndicator keeps the pane, the line style and both
 * level lines in fields. RemovePlot takes each of them off that pane and clears the fields.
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
    public class UltimateOscHelper : IndicatorHelper
    {
      /// <summary>
      /// There is no period parameter, because UltimateOsc.Series receives only Chart.Bars; only
      /// parameters 0-2 are read.
      /// </summary>
      private readonly object[] _paramDefaults = new object[]
                                                     {
                                                       ColorComboBox.Pink, 1,
                                                       LineStyleType.Solid
                                                     };

      private readonly string[] _paramLabels =
        new string[] { "Color", "Line Thickness", "Line Style" };

      private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                     {
                                                       ParameterType.Color, ParameterType.Int,
                                                       ParameterType.LineStyle
                                                     };
      private LineSeriesStyle _lss;
      /// <summary>
      /// Level lines are fixed at 70 and 30 in PlotIndicator and are not taken from parameters.
      /// </summary>
      private PlottedHorizontalLine _overbought;
      private PlottedHorizontalLine _oversold;
      private ChartPane _target;

        public override string FriendlyName
        {
            get { return "Ultimate Oscillator - UO"; }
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

      public override void GenerateIndicators(IndicatorDescriptor descriptor)
      {
        var indicator = UltimateOsc.Series(Chart.Bars);

        descriptor.Indicators.Add(indicator);
      }

      public override void PlotIndicator(IndicatorDescriptor indDesc)
      {
        // The series gets a separate pane rather than overlaying price.
        this._target = this.CreateTargetPane("UltimateOsc");
        this._lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, this._target);
        this._lss.Color = (Color) indDesc.Parameters[0];
        this._lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
        this._lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
        this._target.PlotIndicator(this._lss, indDesc);

        // The level lines take the series colour from parameter 0, and ChartHost is set before
        // each line is handed to the pane.
        this._overbought = new PlottedHorizontalLine(70, _lss.Color);
        this._overbought.ChartHost = this.Chart;
        this._target.Plot(this._overbought);

        this._oversold = new PlottedHorizontalLine(30, _lss.Color);
        this._oversold.ChartHost = this.Chart;
        this._target.Plot(this._oversold);
      }

      public override void RemovePlot(IndicatorDescriptor indDesc)
      {
        // Each piece is checked on its own, so whatever was created is removed; a second call
        // finds _target null and does nothing.
        if (this._target != null)
        {
          if (this._lss != null)
          {
            this._target.RemovePlot(this._lss);
            this._lss = null;
          }
          if (this._overbought != null)
          {
            this._target.RemovePlot(this._overbought);
            this._overbought = null;
          }
          if (this._oversold != null)
          {
            this._target.RemovePlot(this._oversold);
            this._oversold = null;
          }
          this._target = null;
        }
      }
    }
}
