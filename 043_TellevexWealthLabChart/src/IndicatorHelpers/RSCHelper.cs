/*
 * Plots a relative strength comparison of the chart's Close series against the first comparison
 * symbol's series. GenerateIndicators adds no indicator when there is no comparison entry or its
 * series is null. In that case PlotIndicator shows a prompt in the RSC pane instead of a line;
 * otherwise it draws the Rsc series and hides the prompt. RemovePlot removes the last drawn line.
 */
using System;
using System.Linq;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class RSCHelper : IndicatorHelper
    {
        #region Param Defaults

        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Purple, 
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
        #endregion

        private LineSeriesStyle _lss;

        private ChartPane _target;

        #region Indicator implementation

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            if (Chart.Indicators.ComparisonList.Count() == 0)
                return;

            // Only the first entry of the comparison list is used; any further comparison symbols
            // are ignored.
            IndicatorDescriptor iDescriptor = Chart.Indicators.ComparisonList.First();
            ComparisonIndicatorHelperBase chelper = iDescriptor.Helper as ComparisonIndicatorHelperBase;

            // Do not pass in the Primary DataSeries.
            DataSeries target = chelper.GetDataSeries(iDescriptor);
            // A null series from the comparison helper is handled like having no comparison at
            // all: the descriptor gets no indicator.
            if (target == null)
                return;

            // The chart side of the comparison is always the Close series, not a parameter; all
            // three parameters are styling.
            DataSeries source = FindTargetSeries("Close");
            Rsc rsc = Rsc.Series("RSC", source, target);
            descriptor.Indicators.Add(rsc);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            _target = CreateTargetPane("RSC");

            // An empty list means GenerateIndicators returned early. The pane is still attached to
            // the descriptor so the message has a place to appear, and no line style is created.
            if (indDesc.Indicators.Count == 0)
            {
                indDesc.Pane = _target;
                _target.ShowHideMessage(true, "Please add a comparison symbol to display this indicator.");
                return;
            }

            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
            // This clears any prompt shown by an earlier call made without a comparison symbol.
            _target.ShowHideMessage(false, string.Empty);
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

        public override string FriendlyName
        {
            get { return "Relative Strength Comparison - RSC"; }
        }

        public override string GroupName
        {
            get { return "Relative Strength Comparison - RSC"; }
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
    }
}
