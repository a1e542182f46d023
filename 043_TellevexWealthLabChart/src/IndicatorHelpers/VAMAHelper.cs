/*
 * Computes a Vama series from a chosen source series and period, then overlays it on the pane that
 * shows that source. GenerateIndicators builds the series. PlotIndicator finds the pane through
 * the series' Source property and plots only if a pane is found. RemovePlot undoes the plot only
 * when both the pane and the style were set.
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
    public class VAMAHelper : IndicatorHelper
    {
      /// <summary>
      /// Here the source comes before the period: slot 3 is the source name (default "Close") and
      /// slot 4 is the period (default 15).
      /// </summary>
      private readonly object[] _paramDefaults = new object[]
                                                         {
                                                           ColorComboBox.Green, 1,
                                                           LineStyleType.Solid, "Close",
                                                           15
                                                         };

      private readonly string[] _paramLabels = new string[]
        {
          "Color", "Line Thickness", "Line Style", "Source", "Period"
        };

      private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                              {
                                                                ParameterType.Color, ParameterType.Int,
                                                                ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int
                                                              };

        private LineSeriesStyle _lss;
        private ChartPane _target;
        
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
          var period = System.Convert.ToInt32(descriptor.Parameters[4]);
          // Parameter 3 is cast to string, so it must hold a series name; any other object there
          // throws InvalidCastException.
          var vama = Vama.Series(this.FindTargetSeries((string)descriptor.Parameters[3]), period);

          descriptor.Indicators.Add(vama);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
          // Indicators[0] is the Vama added in GenerateIndicators, and its Source decides which
          // pane the line lands on.
          var vama = indDesc.Indicators[0] as Vama;
          this._target = FindTargetPane(vama.Source);
          // When no pane matches, nothing is plotted and _target stays null, so a later RemovePlot
          // does nothing.
          if (this._target != null)
          {
            this._lss = new LineSeriesStyle(indDesc.Indicators[0], base.Chart, this._target);
            this._lss.Color = ((Color)indDesc.Parameters[0]);
            this._lss.Width = System.Convert.ToInt32(indDesc.Parameters[1]);
            this._lss.LineStyle = ((LineStyleType)indDesc.Parameters[2]);
            this._target.PlotIndicator(this._lss, indDesc);
          }
        }

        public override string FriendlyName
        {
            get { return "Volume Adjusted Moving Average - VAMA"; }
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

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Both fields are set only after a successful plot; clearing them makes repeat calls
            // do nothing.
            if (this._lss != null && this._target != null)
            {
                this._target.RemovePlot(this._lss);
                this._target = null;
                this._lss = null;
            }
        }
    }
}
