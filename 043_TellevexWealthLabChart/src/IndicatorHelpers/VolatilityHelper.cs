/*
 * Computes a Volatility series from the chart bars using an EMA period and a ROC period, and plots
 * it as a styled line in its own "Volatility" pane. PlotIndicator keeps the pane and style in
 * fields so that RemovePlot can take the line off and clear them.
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
  public class VolatilityHelper : IndicatorHelper
  {
    /// <summary>
    /// Slots 3 and 4 are the EMA period and the ROC period, both 10 by default, matching the labels
    /// at the same indexes.
    /// </summary>
    private readonly object[] _paramDefaults = new object[]
                                                   {
                                                     ColorComboBox.Purple, 1,
                                                     LineStyleType.Solid, 10, 10
                                                   };

    private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "EMA Period", "ROC Period" };

    private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                     {
                                                       ParameterType.Color, ParameterType.Int,
                                                       ParameterType.LineStyle, ParameterType.Int, ParameterType.Int
                                                     };
        private LineSeriesStyle _lss;
        private ChartPane _target;

        public override string FriendlyName
        {
            get { return "Volatility - VT"; }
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
          var emaPeriod = System.Convert.ToInt32(descriptor.Parameters[3]);
          var rocPeriod = System.Convert.ToInt32(descriptor.Parameters[4]);
          // The series is computed from Chart.Bars, because there is no source parameter;
          // emaPeriod and rocPeriod are passed in that order.
          var volatility = Indicators.Volatility.Series(this.Chart.Bars, emaPeriod, rocPeriod);

          descriptor.Indicators.Add(volatility);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // A separate "Volatility" pane is requested rather than overlaying price.
            this._target = this.CreateTargetPane("Volatility");
            this._lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, this._target);
            this._lss.Color = (Color)indDesc.Parameters[0];
            this._lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            this._lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            this._target.PlotIndicator(this._lss, indDesc);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Nothing happens unless a plot was made; clearing both fields makes repeat calls do
            // nothing.
            if (this._lss != null && this._target != null)
            {
                this._target.RemovePlot(this._lss);
                this._target = null;
                this._lss = null;
            }
        }
    }
}
