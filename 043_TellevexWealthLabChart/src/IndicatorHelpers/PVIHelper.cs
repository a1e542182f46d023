/*
 * Adds a PVI line plus a moving average of it. GenerateDescriptors builds the PVI descriptor and
 * generates its series straight away. It then builds an SMAHelper descriptor whose source is a
 * reference to that series, and returns both so they are handled as a pair. PlotIndicator draws
 * the PVI series in a pane named PVI with the three style parameters, and RemovePlot undoes the
 * last plot.
 */
using System.Collections.Generic;
using System.Windows;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class PVIHelper : IndicatorHelper
    {
        #region Indicators Metadata

        /// <summary>
        /// All the parameters are styling; the PVI series itself is computed from the chart's bars
        /// alone.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Red, 
                1, 
                LineStyleType.Solid
            };

        private readonly string[] _paramLabels = new string[]
            {
                "Color", 
                "Line Thickness", 
                "Line Style"
            };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
            {
                ParameterType.Color,
                ParameterType.Int, 
                ParameterType.LineStyle
            };

        public override string FriendlyName
        {
            get { return "Positive Volume Index - PVI"; }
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
        #endregion

        #region Instance variables

        private LineSeriesStyle _lss;

        private ChartPane _target;

        #endregion

        #region Indicator implementation

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            Pvi nvi = Pvi.Series(Chart.Bars);
            descriptor.Indicators.Add(nvi);
        }

        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            List<IndicatorDescriptor> desc = new List<IndicatorDescriptor>();

            // The PVI series must be generated before the SMA descriptor is made, because the
            // SMA's source is IndicatorReference(primary, 0), the first indicator of this
            // descriptor.
            IndicatorDescriptor primary = new IndicatorDescriptor(this, parameters);
            desc.Add(primary);
            this.GenerateIndicators(primary);
            DataSeries pvi = (DataSeries)primary.Indicators[0];

            SMAHelper sma = new SMAHelper();
            sma.Chart = this.Chart;
            // The SMA gets a fixed blue color and thickness 1, but it reuses this descriptor's
            // line-style parameter at index 2.
            IndicatorDescriptor smadesc =
                new IndicatorDescriptor(sma, new object[] { ColorComboBox.Blue, 1, parameters[2], new IndicatorReference(primary, 0), 255});
            desc.Add(smadesc);

            // MakeColorUnique runs only after both descriptors are in the list, with the primary
            // at index 0 and the SMA at index 1.
            MakeColorUnique(desc, false);
            return desc;
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            _target = CreateTargetPane("PVI");
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
            // This is a direct unbox, so Parameters[1] must hold a boxed int here; a numeric
            // string would throw InvalidCastException.
            _lss.Width = (int)indDesc.Parameters[1];
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_lss != null && _target != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
        #endregion
    }
}
