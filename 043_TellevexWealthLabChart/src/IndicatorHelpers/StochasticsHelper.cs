/*
 * Builds the Fast %K line from the chart bars and pairs it with a hidden Fast %D line in a shared
 * pane. GenerateDescriptors returns two descriptors: this one first, then a StochDHelper
 * descriptor whose source refers to indicator 0 of this descriptor, so %D averages %K. Each helper
 * then generates and plots its own series, and this one also draws oscillator levels through the
 * OscillatorHelper base. When TargetPaneMoniker is set, it renames the pane for both helpers.
 */
using System;
using System.Collections.Generic;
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
    public class StochasticsHelper : OscillatorHelper
    {
        /// <summary>
        /// There is no source slot, because %K is always computed from Chart.Bars; as a result the
        /// Oscillator settings sit at index 4, not 5 as in StochRSIHelper.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
                                                     {
                                                       ColorComboBox.Red, 1, LineStyleType.Solid, 14,
                                                       new OscillatorSettingsDto
                                                         {
                                                           Opacity = 0,
                                                           OverboughtLevel = 80,
                                                           OverboughtColor = ColorComboBox.Blue,
                                                           OversoldLevel = 20,
                                                           OversoldColor = ColorComboBox.Red
                                                         }
                                                     };

        private readonly string[] _paramLabels =
          new string[]
            {
              "Color", "Line Thickness", "Line Style", "Period", "Oscillator"
            };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                              {
                                                                ParameterType.Color, ParameterType.Int, ParameterType.LineStyle,
                                                                ParameterType.Int, ParameterType.Custom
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

        public override string GroupName
        {
            get { return "Stochastics Fast - SF"; }
        }

        public override string FriendlyName
        {
            get { return "Fast %K"; }
        }

        public string TargetPaneMoniker { get; set; }

        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var descriptors = new List<IndicatorDescriptor>();
            var thisDesc = new IndicatorDescriptor(this, parameters);
            descriptors.Add(thisDesc);

            // A new StochDHelper is created on each call. It gets the moniker only when one is
            // set; otherwise it keeps its own "Stochastics" default, which matches this class's
            // default.
            var stochD = new StochDHelper();
            if (!string.IsNullOrEmpty(this.TargetPaneMoniker))
            {
                stochD.TargetPaneMoniker = this.TargetPaneMoniker;
            }
            stochD.Chart = this.Chart;
            // The values match StochDHelper's defaults (period 3), except slot 4, which refers to
            // indicator 0 of the %K descriptor instead of naming a price series.
            var stochDDesc = new IndicatorDescriptor(stochD,
                                                     new object[]
                                                     {
                                                       ColorComboBox.Grey, 1, LineStyleType.Solid, 3,
                                                       new IndicatorReference(thisDesc, 0)
                                                     });
            descriptors.Add(stochDDesc);

            // Colours are adjusted only after both descriptors are in the list, so the call sees
            // the %K and %D pair together.
            MakeColorUnique(descriptors, false);
            return descriptors;
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
          int period = Convert.ToInt32(descriptor.Parameters[3]);

          // Period 14 by default; because there is no source parameter, the bars are used
          // directly.
          StochK stochK = StochK.Series(Chart.Bars, period);

          descriptor.Indicators.Add(stochK);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
          string paneName = "Stochastics";
          if (!string.IsNullOrEmpty(this.TargetPaneMoniker))
          {
              paneName = this.TargetPaneMoniker;
          }
          // The pane name defaults to "Stochastics" unless a moniker is set, the same rule the %D
          // helper follows.
          this.Target = this.CreateTargetPane(paneName);
          this._lss = new LineSeriesStyle(indDesc.Indicators[0], Chart,
                                         this.Target);
          this._lss.Color = (Color)indDesc.Parameters[0];
          this._lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
          this._lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
          this.Target.PlotIndicator(this._lss, indDesc);

          // Oscillator settings come from slot 4; any other object there reaches PlotOscillator as
          // null.
          this.PlotOscillator(indDesc.Indicators[0], indDesc.Parameters[4] as OscillatorSettingsDto);
        }
      
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Base cleanup runs while Target is still set; then the %K line is removed and both
            // fields are cleared.
            base.RemovePlot(indDesc);

            if (this._lss != null && this.Target != null)
            {
              this.Target.RemovePlot(this._lss);
              this.Target = null;
              this._lss = null;
            }
        }
    }
}
