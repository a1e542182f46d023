/*
 * Plots the absolute price oscillator of a chosen data series. GenerateIndicators resolves the
 * source parameter to a series and builds the Apo from it and the two periods. PlotIndicator reads
 * the source back from that Apo to name the pane it requests, then styles and draws the line
 * there.
 */
using System;

using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.SeriesStyles;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    public partial class APOHelper : IndicatorHelper {
        /// <summary>
        /// There are six positional parameters: the style triple, the source series name, then the
        /// two periods. They default to Close, 10 and 20.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Orange, 1, LineStyleType.Solid, "Close", 10, 20 };
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Source", "Period 1", "Period 2" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int, ParameterType.Int };

        private LineSeriesStyle _lss = null;
        private ChartPane _target = null;

        public override string FriendlyName {
            get { return "Absolute Price Oscillator - APO"; }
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

        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            // The Source parameter is resolved to a DataSeries by FindTargetSeries. The two
            // periods are then passed to Apo.Series in order, Period 1 before Period 2.
            DataSeries source = FindTargetSeries(descriptor.Parameters[(int)APOHelper.Params.DataSeries]);
            int period1 = Convert.ToInt32(descriptor.Parameters[(int)APOHelper.Params.Period1]);
            int period2 = Convert.ToInt32(descriptor.Parameters[(int)APOHelper.Params.Period2]);

            Tellevex.WealthLab.Indicators.Apo apo = Tellevex.WealthLab.Indicators.Apo.Series(source, period1, period2);

            descriptor.Indicators.Add(apo);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            // Reads back the Apo that GenerateIndicators placed at index 0, to reach its Source.
            Tellevex.WealthLab.Indicators.Apo apo = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.Apo;

            DataSeries source = apo.Source;
            // The pane name joins APO with the source's description. APOs on different sources ask
            // for different panes, while two APOs on one source ask for the same name.
            _target = CreateTargetPane("APO" + source.Description);
            // When no pane comes back, nothing is plotted and _target stays null, so a later
            // RemovePlot does nothing.
            if (_target != null) {
                _lss = new LineSeriesStyle(apo, Chart, _target, true);
                _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)APOHelper.Params.Color];
                _lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)APOHelper.Params.LineThickness]);
                _lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)APOHelper.Params.LineStyle];
                _target.PlotIndicator(_lss, indDesc);
            }
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
    }
}
