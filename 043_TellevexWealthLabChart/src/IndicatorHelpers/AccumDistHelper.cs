/*
 * Computes accumulation/distribution over the chart's bars and draws it as a histogram in a pane
 * keyed "AccumDist". Its single parameter sets the color, and RemovePlot takes down the last
 * histogram plotted.
 */
using System.Windows.Media;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class AccumDistHelper : IndicatorHelper
    {
        /// <summary>
        /// Single parameter: index 0 is the histogram color that PlotIndicator reads.
        /// </summary>
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color };
        private readonly string[] _paramLabels = new string[] { "Color" };
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Green };

        private HistogramSeriesStyle _hss;
        private ChartPane _targetPane;

        public override string FriendlyName
        {
            get { return "Accumulation/Distribution - A/D"; }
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
            // The series is computed from this helper's Chart bars at generation time. It is the
            // only series added, read back later as Indicators[0].
            AccumDist a = AccumDist.Series(Chart.Bars);
            descriptor.Indicators.Add(a);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            DataSeries ds = indDesc.Indicators[0];
            // The fixed key makes every A/D plot share one pane, reusing it if it already exists.
            _targetPane = CreateTargetPane("AccumDist");

            _hss = new HistogramSeriesStyle(ds, Chart, _targetPane);
            _hss.Color = (Color)indDesc.Parameters[0];
            _targetPane.PlotIndicator(_hss, indDesc, true);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Both fields are cleared together, so calls after the first removal do nothing.
            if (_hss != null && _targetPane != null)
            {
                _targetPane.RemovePlot(_hss);
                _hss = null;
                _targetPane = null;
            }
        }
    }
}
