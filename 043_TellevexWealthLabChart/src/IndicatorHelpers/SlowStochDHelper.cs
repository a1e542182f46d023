/*
 * Draws a moving average, labelled as slow %D, of a source series in a shared stochastics pane.
 * Its IsHidden override marks it as a helper that is not offered on its own; another helper can
 * build its descriptor and set its source. Persist writes the parameters with format version 2,
 * and Detokenize reads both version 1 and version 2 strings into _tokens.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class SlowStochDHelper : IndicatorHelper
    {
        /// <summary>
        /// Defaults, labels and types line up by index; 3 is the period and 4 the source, the
        /// reverse of the order in older version 1 strings.
        /// </summary>
        private readonly object[] _paramDefaults = {ColorComboBox.Grey, 1, LineStyleType.Solid, 20, "Close"};

        private readonly string[] _paramLabels = {"Color", "Line Thickness", "Line Style", "Period", "Source"};

        private readonly ParameterType[] _paramTypes =
            {ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int, ParameterType.DataSeries};

        private LineSeriesStyle _lss;
        private ChartPane _target;

        private int _helperVersion;
        protected internal override bool IsHidden => true;

        public override string FriendlyName => "Slow %D";

        public override ParameterType[] ParameterTypes => _paramTypes;

        public override string[] ParameterLabels => _paramLabels;

        public override object[] ParamDefaults => _paramDefaults;

        /// <summary>
        /// When set, replaces the default "StochasticsSlow" pane name so this line lands in the
        /// caller's pane.
        /// </summary>
        public string TargetPaneMoniker { get; set; }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var period = Convert.ToInt32(descriptor.Parameters[3]);
            var dataSeries = FindTargetSeries(descriptor.Parameters[4]);
            var series = Sma.Series(dataSeries, period);
            // With a period of 3 the description reads "SS %D(3)".
            series.Description = "SS %D(" + period + ")";
            descriptor.Indicators.Add(series);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // The default pane name is the same one the slow %K helper uses, so both lines share a
            // pane unless a moniker is set.
            var moniker = "StochasticsSlow";
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
                moniker = TargetPaneMoniker;
            _target = CreateTargetPane(moniker);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (Color) indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType) indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            if (_lss == null || _target == null)
                return;
            _target.RemovePlot(_lss);
            _target = null;
            _lss = null;
        }

        /// <summary>
        /// The parameters are copied into an array for Tokenize, then joined with backticks as type
        /// name, tokens, unique ID and version, giving
        /// "SlowStochDHelper`&lt;tokens&gt;`&lt;id&gt;`2".
        /// </summary>
        public override string Persist(List<object> parameters, string uniqueID)
        {
            var list = new object[parameters.Count];
            for (var index = 0; index < parameters.Count; ++index)
                list[index] = parameters[index];
            const int version = 2;
            return GetType().Name + '`' + Tokenize(list) + '`' + uniqueID + '`' + version;
        }

        /// <summary>
        /// A null string leaves _tokens untouched. A trailing separator is cut before splitting so
        /// it does not yield an empty last token.
        /// </summary>
        public override void Detokenize(string indicatorPara, int version = 1)
        {
            if (indicatorPara == null)
                return;
            _helperVersion = version;
            if (indicatorPara.EndsWith(TokenSplit.ToString()))
                indicatorPara = indicatorPara.Remove(indicatorPara.Length - 1, 1);
            var strArray1 = indicatorPara.Split(TokenSplit);
            switch (version)
            {
                // Version 1 is remapped into the current layout. Tokens 0–2 carry over, old token
                // 4 becomes the period at slot 3, old token 3 is dropped, and the source is fixed
                // to "Close". A version other than 1 or 2 leaves _tokens unchanged.
                case 1:
                    var strArray2 = new string[ParamDefaults.Length];
                    strArray2[0] = strArray1[0];
                    strArray2[1] = strArray1[1];
                    strArray2[2] = strArray1[2];
                    strArray2[3] = strArray1[4];
                    strArray2[4] = "Close";
                    _tokens = strArray2;
                    break;
                case 2:
                    _tokens = strArray1;
                    break;
            }
        }
    }
}
