/*
 * Adds a weighted moving average to the chart: GenerateIndicators computes it from a user-chosen
 * source series and period, PlotIndicator draws it as a line in whichever pane already shows that
 * source, and RemovePlot takes it off again. PlotIndicator and RemovePlot share the last line
 * style and pane through fields, and GenerateIndicators must fill Indicators[0] before plotting.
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
	public class WMAHelper : IndicatorHelper
	{
      /// <summary>
      /// Types, labels and defaults are parallel arrays indexed like descriptor.Parameters: 0
      /// color, 1 thickness, 2 line style, 3 source, 4 period.
      /// </summary>
      private readonly ParameterType[] _paramTypes =

         new[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int };

      private readonly string[] _paramLabels =
         new[] { "Color", "Line Thickness", "Line Style", "Source", "Period" };

      private readonly object[] _paramDefaults =
         new object[] { Tellevex.Components.ColorComboBox.Green, 1, LineStyleType.Solid, "Close", 5 };

      private LineSeriesStyle _lss;
      private ChartPane _target;

      public override string FriendlyName
      {
         get
         {
            return "Weighted Moving Average - WMA";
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
			// Parameters[3] names the input series, "Close" by default, so the average can follow
			// any plotted series.
			var ser = FindTargetSeries(descriptor.Parameters[3]);
			var period = Convert.ToInt32(descriptor.Parameters[4]);
			var ind = Tellevex.WealthLab.Indicators.Wma.Series(ser, period);
			descriptor.Indicators.Add(ind);
		}

      public override void PlotIndicator(IndicatorDescriptor indDesc)
      {
         var ind = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.Wma;
         _target = FindTargetPane(ind.Source);

         // When no pane shows the source series, nothing is drawn.
         if (_target != null)
         {
            _lss = new LineSeriesStyle(ind, Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
         }
      }

      public override void RemovePlot(IndicatorDescriptor indDesc)
      {
         // Both fields are cleared, so a second call does nothing.
         if (_lss != null && _target != null)
         {
            _target.RemovePlot(_lss);
            _target = null;
            _lss = null;
         }
      }
	}
}
