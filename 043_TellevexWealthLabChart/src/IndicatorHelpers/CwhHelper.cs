/*
 * Finds a cup-with-handle pattern in the chart's bars and draws it on the pane that holds the
 * bars' High series. GenerateIndicators always builds from Chart.Bars. PlotIndicator looks up the
 * pane first, then returns without drawing when the pattern's MaxValue is zero. RemovePlot acts
 * only when both the pane and the drawn series are set. So after a skipped plot, removal does
 * nothing.
 */
using System;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers {

    public class CwhHelper : IndicatorHelper {
        /// <summary>
        /// Four parameters; PlotIndicator reads only the first three, for color, width and line
        /// style.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
                                       {
                                               ColorComboBox.Yellow, 1, LineStyleType.Solid,
                                               "Close"
                                       };

        private readonly string[] _paramLabels = new[]
                                      {
                                              "Color", "Line Thickness", "Line Style", "Source"
                                      };

        private readonly ParameterType[] _paramTypes = new[]
                                        {
                                                ParameterType.Color,
                                                ParameterType.Int,
                                                ParameterType.LineStyle,
                                                ParameterType.DataSeries
                                        };
        #region Implementation of IIndicatorHelper

        /// <summary>
        /// Assigned on every PlotIndicator call, even when nothing ends up drawn.
        /// </summary>
        private ChartPane _target;
        /// <summary>
        /// Stays null when the pattern is skipped, which makes RemovePlot a no-op.
        /// </summary>
        private CupWithHandlerSeries _lss;

        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            // The pattern is computed from the full bar set; parameters do not affect which bars
            // are scanned.
            var cwh = Cwh.Series(Chart.Bars);
            descriptor.Indicators.Add(cwh);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            var cwh = indDesc.Indicators[0] as Cwh;
            // The pane is looked up through Chart.Bars.High, so the pattern overlays the pane
            // showing the price highs.
            _target = FindTargetPane(Chart.Bars.High);
            // An exact 0.0 MaxValue is taken as no pattern, so nothing is added to the pane and
            // the descriptor shows no plot.
            if (cwh.MaxValue == 0.0)
                return;

            _lss = new CupWithHandlerSeries(cwh, Chart, _target, false) {
                Color = (Color) indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1]),
                LineStyle = (LineStyleType) indDesc.Parameters[2],
            };
            _target.PlotIndicator(_lss, indDesc, true);
        }

        #endregion

        public override string FriendlyName {
            get { return "Cup with Handle - CWH"; }
        }

        public override ParameterType[] ParameterTypes {
            get { return _paramTypes; }
        }

        public override string[] ParameterLabels {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults {
            get { return _paramDefaults; }
        }

        /// <summary>
        /// Clears both fields so that a later PlotIndicator starts fresh.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc) {
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
    }
}
