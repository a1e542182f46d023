/*
 * Computes a VMA series over a chosen source and period, then overlays it on the pane that
 * displays that source. GenerateIndicators adds the series to the descriptor. PlotIndicator looks
 * up the pane from the series' Source and plots only when a pane is found. RemovePlot removes the
 * line and clears the stored pane and style.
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
    internal class VMAHelper : IndicatorHelper
    {
      /// <summary>
      /// Slot 3 is the period (default 60) and slot 4 is the source (default "Close"), the reverse
      /// of VAMAHelper's order.
      /// </summary>
      private readonly object[] _paramDefaults = new object[]
                                                   {
                                                     ColorComboBox.Chocolate, 2,
                                                     LineStyleType.Solid, 60, "Close"
                                                   };

      private readonly string[] _paramLabels =
        new string[] { "Color", "Line Thickness", "Line Style", "Period", "Source" };

      private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                   {
                                                     ParameterType.Color, ParameterType.Int,
                                                     ParameterType.LineStyle, ParameterType.Int, ParameterType.DataSeries
                                                   };
        private LineSeriesStyle _lss;
        private ChartPane _target;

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
          // The source parameter is passed to FindTargetSeries as it stands, without a string
          // cast.
          var source = FindTargetSeries(descriptor.Parameters[4]);
          var period = Convert.ToInt32(descriptor.Parameters[3]);

          var indicator = Indicators.VMA.Series(source, period);

          descriptor.Indicators.Add(indicator);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
          // Indicators[0] is the VMA built in GenerateIndicators; its Source picks the pane to
          // draw on.
          var vma = indDesc.Indicators[0] as Indicators.VMA;
          this._target = FindTargetPane(vma.Source);
          // If no pane matches the source, nothing is drawn and _target is left null.
          if (this._target != null)
          {
            this._lss = new LineSeriesStyle(indDesc.Indicators[0], base.Chart, this._target);
            this._lss.Color = (Color)indDesc.Parameters[0];
            this._lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            this._lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            this._target.PlotIndicator(this._lss, indDesc);
          }
        }

        public override string FriendlyName
        {
            get { return "Volume Weighted Moving Average - VMA"; }
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Nothing happens unless a plot succeeded; both fields are cleared so a second call is
            // a no-op.
            if (this._lss != null && this._target != null)
            {
                this._target.RemovePlot(this._lss);
                this._lss = null;
                this._target = null;
            }
        }
    }
}
