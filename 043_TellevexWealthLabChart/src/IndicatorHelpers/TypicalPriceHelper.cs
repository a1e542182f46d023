/*
 * Draws the AveragePriceC series of the chart bars on the first chart pane as a styled line, with
 * dots of the same colour on top. PlotIndicator keeps the pane and both styles in fields.
 * RemovePlot removes whichever styles exist and then clears the pane.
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
    public class TypicalPriceHelper : IndicatorHelper
    {
      /// <summary>
      /// Only colour, width and line style: the series takes no period or source, so parameters 0-2
      /// are all that is read.
      /// </summary>
      private readonly object[] _paramDefaults = new object[]
                                                     {
                                                       ColorComboBox.Grey, 1,
                                                       LineStyleType.Solid
                                                     };

      private readonly string[] _paramLabels =
        new string[] { "Color", "Line Thickness", "Line Style" };

      private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                       {
                                                         ParameterType.Color, ParameterType.Int,
                                                         ParameterType.LineStyle
                                                       };

        public override string FriendlyName
        {
            get { return "Typical Price - TP"; }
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
          var indicator = Indicators.AveragePriceC.Series(Chart.Bars);

          descriptor.Indicators.Add(indicator);
        }

      private DotsSeriesStyle _dss;
      private LineSeriesStyle _lss;
      private ChartPane _target;

      public override void PlotIndicator(IndicatorDescriptor indDesc)
      {
          // Panes[0] is used instead of creating a pane, so the line overlays the first pane.
          this._target = this.Chart.Panes[0];
        this._lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, this._target);
        this._lss.Color = (Color)indDesc.Parameters[0];
        this._lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
        this._lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
        // The dots have no parameters of their own and reuse the colour the line took from
        // parameter 0.
        this._dss = new DotsSeriesStyle(indDesc.Indicators[0], Chart, this._target);
        this._dss.Color = this._lss.Color;

        // The line is added through PlotIndicator with the descriptor, while the dots are added
        // through Plot without it.
        this._target.PlotIndicator(this._lss, indDesc);
        this._target.Plot(this._dss);
      }

      public override void RemovePlot(IndicatorDescriptor indDesc)
      {
        // Each style is removed and nulled separately, so a partly built plot is still cleared; a
        // second call finds _target null and does nothing.
        if (this._target != null)
        {
          if (this._lss != null)
          {
            this._target.RemovePlot(this._lss);
            this._lss = null;
          }
          if (this._dss != null)
          {
            this._target.RemovePlot(this._dss);
            this._dss = null;
          }
          this._target = null;
        }
      }
    }
}
