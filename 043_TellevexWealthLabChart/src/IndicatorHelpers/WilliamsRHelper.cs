/*
 * Adds Williams %R to the chart: GenerateIndicators computes it from the chart's own bars over the
 * chosen period, and PlotIndicator puts it in a pane found by moniker together with two horizontal
 * reference lines in the indicator's colour. The series style, both lines and the pane are kept in
 * fields so RemovePlot can take each of them away. PlotIndicator expects GenerateIndicators to
 * have filled Indicators[0].
 */
using System;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;
using Point = System.Windows.Point;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
	public class WilliamsRHelper : IndicatorHelper
	{
      /// <summary>
      /// Parallel to the labels and defaults and indexed like descriptor.Parameters: 0 color, 1
      /// thickness, 2 line style, 3 period.
      /// </summary>
      private readonly ParameterType[] _paramTypes =

         new[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };

      private readonly string[] _paramLabels =
         new[] { "Color", "Line Thickness", "Line Style", "Period" };

      private readonly object[] _paramDefaults =

         new object[] { Tellevex.Components.ColorComboBox.Green, 1, LineStyleType.Solid, 14 };

      private LineSeriesStyle _lss;
      private PlottedHorizontalLine _overbought;
      private PlottedHorizontalLine _oversold;
      private ChartPane _target;

      public override string FriendlyName
      {
         get
         {
            return "Williams %R - W%R";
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

      /// <summary>
      /// Optional pane name; when null or empty, PlotIndicator uses "WilliamsR".
      /// </summary>
      public string TargetPaneMoniker { get; set; }
		
		public override void GenerateIndicators(IndicatorDescriptor descriptor)
		{
			var period = Convert.ToInt32(descriptor.Parameters[3]);
			// There is no source parameter: the series always comes from Chart.Bars.
			var ind = Tellevex.WealthLab.Indicators.WilliamsR.Series(Chart.Bars, period);
			descriptor.Indicators.Add(ind);
		}

      public override void PlotIndicator(IndicatorDescriptor indDesc)
      {
         var ind = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.WilliamsR;

         var moniker = "WilliamsR";
         if (!string.IsNullOrEmpty(TargetPaneMoniker))
         {
            moniker = TargetPaneMoniker;
         }
         // The pane is obtained by moniker, so a caller can set TargetPaneMoniker to choose it.
         _target = CreateTargetPane(moniker);

         _lss = new LineSeriesStyle(ind, Chart, _target, true);
         _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
         _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
         _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
         _target.PlotIndicator(_lss, indDesc, true);

         // The reference lines sit at -80 and -20 and reuse the line's colour at width 1.
         // ChartHost is set on each line before it is plotted.
         _overbought = new PlottedHorizontalLine(-80, _lss.Color, 1);
         _overbought.ChartHost = Chart;
         _target.Plot(_overbought);

         _oversold = new PlottedHorizontalLine(-20, _lss.Color, 1);
         _oversold.ChartHost = Chart;
         _target.Plot(_oversold);
      }

      public override void RemovePlot(IndicatorDescriptor indDesc)
      {
         // Each part is removed only if present, and every field is cleared, so repeated calls are
         // harmless.
         if (_target != null)
         {
            if (_lss != null)
            {
               _target.RemovePlot(_lss);
               _lss = null;
            }
            if (_overbought != null)
            {
               _target.RemovePlot(_overbought);
               _overbought = null;
            }
            if (_oversold != null)
            {
               _target.RemovePlot(_oversold);
               _oversold = null;
            }
            _target = null;
         }
      }
	}
}
