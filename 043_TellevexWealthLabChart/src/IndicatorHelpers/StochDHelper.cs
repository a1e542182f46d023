/*
 * Produces the Fast %D line, a simple moving average of a source series, and draws it as a styled
 * line in a named pane. GenerateIndicators adds the series to the descriptor. PlotIndicator then
 * reads Indicators[0] and parameter slots 0-2 to style and plot it, and RemovePlot undoes that
 * using the pane and style kept in fields. Persist and Detokenize turn the parameters into a
 * backtick-separated string and back, mapping the version-1 token layout onto the current
 * five-slot order. The helper is hidden and is created by StochasticsHelper, which passes a
 * reference to its %K series as the source.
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
    public class StochDHelper : IndicatorHelper
    {
        /// <summary>
        /// Indexes line up with _paramLabels and _paramTypes: 0 colour, 1 width, 2 line style, 3
        /// SMA period, 4 source; all methods read parameters by these fixed positions.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
                                                     {
                                                       ColorComboBox.Grey, 1, LineStyleType.Solid, 3,"Close",
                                                     };

        private readonly string[] _paramLabels =
          new string[]
            {
              "Color", "Line Thickness", "Line Style", "Period", "Source"
            };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
                                                              {
                                                                ParameterType.Color, ParameterType.Int, ParameterType.LineStyle,
                                                                ParameterType.Int, ParameterType.DataSeries
                                                              };

        private LineSeriesStyle _lss;
        /// <summary>
        /// Pane and style from the last PlotIndicator call; RemovePlot needs both and clears them.
        /// </summary>
        private ChartPane _target;

        protected internal override bool IsHidden
        {
            get { return true; }
        }

        public override string FriendlyName
        {
            get { return "Fast %D"; }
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

        public string TargetPaneMoniker { get; set; }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
          int period = Convert.ToInt32(descriptor.Parameters[3]);
          // Slot 4 holds "Close" by default, or an IndicatorReference to the %K series when
          // StochasticsHelper builds the descriptor; it goes to FindTargetSeries as it stands.
          this.source = this.FindTargetSeries(descriptor.Parameters[4]);
          var sma = Sma.Series(source, period);
            // With the default period of 3 the description reads "SF %D(3)".
            sma.Description = "SF %D(" + period + ")";

          descriptor.Indicators.Add(sma);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
          // This default matches StochasticsHelper's, so %D and %K ask for the same pane unless a
          // moniker overrides it.
          string paneName = "Stochastics";
          if (!string.IsNullOrEmpty(this.TargetPaneMoniker))
          {
              paneName = this.TargetPaneMoniker;
          }
          _target = this.CreateTargetPane(paneName);
          this._lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target);
          this._lss.Color = (Color)indDesc.Parameters[0];
          this._lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
          this._lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
          this._target.PlotIndicator(this._lss, indDesc);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Nothing happens unless a plot was made, and clearing both fields makes a repeat call
            // a no-op.
            if (this._lss != null && this._target != null)
            {
              this._target.RemovePlot(this._lss);
              this._target = null;
              this._lss = null;
            }
        }

        private int _helperVersion = 1;
        private DataSeries source;
        
        public override string Persist(List<object> parameters, string uniqueID)
        {
            object[] paraList = new object[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                paraList[i] = parameters[i];
            }
            // The string is always stamped version 2, so a version-1 string that is read and saved
            // again comes out in the current layout.
            int newVersion = 2;
            // Fields are joined with backticks, e.g. "StochDHelper`<tokens>`<id>`2".
            string specifier = string.Format("{0}`{1}`{2}`{3}",
                                              this.GetType().Name,
                                              Tokenize(paraList),
                                              uniqueID,
                                              newVersion);
            return specifier;
        }

        public override void Detokenize(string indicatorPara, int version = 1)
        {
            if (indicatorPara == null)
            {
                return;
            }
            _helperVersion = version;

            // A trailing separator would otherwise leave an empty last token after Split.
            if (indicatorPara.EndsWith(TokenSplit.ToString()))
            {
                indicatorPara = indicatorPara.Remove(indicatorPara.Length - 1, 1);
            }
            string[] tokens = indicatorPara.Split(new char[] { TokenSplit });

            switch (version)
            {
                // Version 1: tokens 0-2 stay as colour, width and style, the period comes from
                // token 4, token 3 is skipped, and the source is set to "Close" rather than read;
                // fewer than five tokens throws IndexOutOfRangeException.
                case 1:
                    _tokens = new string[ParamDefaults.Length];
                    _tokens[0] = tokens[0];
                    _tokens[1] = tokens[1];
                    _tokens[2] = tokens[2];
                    _tokens[3] = tokens[4];
                    _tokens[4] = "Close";
                    break;
                case 2:
                    // Version-2 tokens are already in ParamDefaults order and are kept as split;
                    // any other version leaves _tokens unchanged.
                    this._tokens = tokens;
                    break;
            }
        }
    }
}
