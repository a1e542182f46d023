/*
 * Builds a MACD line from a chosen source series, derives a signal line and a histogram from it,
 * and draws all three in a pane of their own. GenerateDescriptors wraps the parameters in one
 * descriptor and calls GenerateIndicators, which fills descriptor.Indicators in the order MACD,
 * histogram, signal line. PlotIndicator reads them back by those indices and keeps the three
 * styles and the pane in fields that RemovePlot later detaches. Persist writes the parameters as a
 * backtick-joined token marked version 2, and Detokenize turns version 1 or 2 tokens into the
 * current eleven-slot parameter layout in _tokens.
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
using DataSeries = Tellevex.WealthLab.DataSeries;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    #region Helpers
    public class MACDHelper : IndicatorHelper
    {
        #region Fields
        /// <summary>
        /// Starts at 1 and is overwritten by Detokenize with the version of the token being read;
        /// HelperVersion reports this value.
        /// </summary>
        private int _helperVersion = 1;

        /// <summary>
        /// Slot layout: 0–2 MACD line color, width and style; 3 source series name; 4–6 signal line
        /// color, width and style; 7 histogram color; 8 and 9 the two MACD periods; 10 the signal
        /// period. Several methods here read these fixed indices, so a reorder must change them all
        /// together.
        /// </summary>
        private readonly object[] _paramDefaults = {
            ColorComboBox.Burgundy, 1, LineStyleType.Solid, "Close", ColorComboBox.Green, 1, LineStyleType.Dashed, ColorComboBox.Blue, 12, 26, 9
        };
        private readonly string[] _paramLabels = {
            "MACD Color", "Line Thickness", "Line Style", "Source", "Signal Line Color", "Line Thickness", "Line Style", "Histogram Color", "Period 1", "Period 2", "Signal Line"
        };

        /// <summary>
        /// Lines up one-to-one with _paramDefaults and _paramLabels, so all three arrays must keep
        /// the same eleven entries in the same order.
        /// </summary>
        private readonly ParameterType[] _paramTypes = { 
            ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries,
            ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, 
            ParameterType.Color, ParameterType.Int, ParameterType.Int, ParameterType.Int
        };
        #endregion 

        #region Properties
        /// <summary>
        /// Description for MACD helper
        /// </summary>
        public override string FriendlyName
        {
            get { return "MACD"; }
        }

        /// <summary>
        /// Return options for Parameters of MACD
        /// </summary>
        /// <remarks>Controls the UI that populates for options</remarks>
        public override ParameterType[] ParameterTypes
        {
            get { return _paramTypes; }
        }

        /// <summary>
        /// Options for parameters
        /// </summary>
        public override object[] ParamDefaults
        {
            get { return _paramDefaults; }
        }

        public override string[] ParameterLabels
        {
            get { return _paramLabels; }
        }

        public override int HelperVersion
        {
            get { return _helperVersion; }
        }

        /// <summary>
        /// When non-empty, PlotIndicator uses this as the pane title instead of the generated
        /// "MACD" plus source name.
        /// </summary>
        public string TargetPaneMoniker { get; set; }

        public override bool MultipleStyle
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Colors come back in the order MACD line, signal line, histogram, taken from slots 0, 4
        /// and 7.
        /// </summary>
        public override List<Color> GetSubItemColorList(IndicatorDescriptor indDesc)
        {
            return new List<Color> { (Color)indDesc.Parameters[0], (Color)indDesc.Parameters[4], (Color)indDesc.Parameters[7] };
        }

        /// <summary>
        /// Only one descriptor is produced; its indicators are computed before MakeColorUnique runs
        /// on the list, so the list returned is ready to plot.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var descriptorList = new List<IndicatorDescriptor>();
            var descriptor = new IndicatorDescriptor(this, parameters);
            descriptorList.Add(descriptor);
            GenerateIndicators(descriptor);
            MakeColorUnique(descriptorList, false);
            return descriptorList;
        }

        /// <summary>
        /// Gets the input from the IndicatorDescriptor and runs the calculation through Macd class
        /// Calculates separate values for histogram also
        /// </summary>
        /// <param name="descriptor"></param>
        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var source = FindTargetSeries(descriptor.Parameters[3]);
            var period1 = Convert.ToInt32(descriptor.Parameters[8]);
            var period2 = Convert.ToInt32(descriptor.Parameters[9]);
            var signal = Convert.ToInt32(descriptor.Parameters[10]);

            // With the defaults this is MACD(Close, 12, 26, 9).
            Tellevex.WealthLab.Indicators.Macd macd = Tellevex.WealthLab.Indicators.Macd.Series(source, period1, period2, signal);
            descriptor.Indicators.Add(macd);

            if (_signalLine != null)
            {
                _signalLine.Parameters[3] = descriptor.Parameters[10];
            }

            // The signal line is an EMA of the MACD series over the signal period (slot 10),
            // computed with the Modern calculation type.
            var macdEma = Tellevex.WealthLab.Indicators.EMA.Series(macd, signal, Tellevex.WealthLab.Indicators.EmaCalculationType.Modern);

            var histogram = macd - macdEma;
            // The histogram starts at the later of its two inputs' first valid bars; for example,
            // if MACD is valid from bar 25 and the EMA from bar 33, the histogram starts at bar
            // 33.
            histogram.FirstValidBar = Math.Max(macd.FirstValidBar, macdEma.FirstValidBar);
            histogram.Description = "Histogram";
            histogram.SuppressLabels = true;
            // Adding the histogram before the EMA puts it at index 1 and the signal line at index
            // 2, the positions PlotIndicator reads.
            descriptor.Indicators.Add(histogram);

            macdEma.SuppressLabels = true;
            descriptor.Indicators.Add(macdEma);
        }

        LineSeriesStyle _lss;
        HistogramSeriesStyle _hssHistogram;
        LineSeriesStyle _lssSignalLine;
        IndicatorDescriptor _signalLine;
        ChartPane _target; // where this indicator lives

        /// <summary>
        /// Plots data from the descriptor passed in
        /// </summary>
        /// <param name="indDesc">Contains information regarding the plot</param>
        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            // With the default source this gives the title "MACDClose".
            var title = string.Format("MACD{0}", indDesc.Parameters[3]);
            if (!string.IsNullOrEmpty(TargetPaneMoniker))
            {
                title = TargetPaneMoniker;
            }
            // MACD always gets a new pane of its own instead of being overlaid on the pane that
            // holds its source.
            _target = CreateTargetPane(title);
            
            var lineSeries = indDesc.Indicators[0];

            //Create a series style and populate properties with input from user
            _lss = new LineSeriesStyle(lineSeries, Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];

            //Plot 
            _target.PlotIndicator(_lss, indDesc, true);

            // The histogram takes only a color, from slot 7; no width or line style is applied to
            // it.
            var histogram = indDesc.Indicators[1];

            //Create a series style and populate properties with input from user
            _hssHistogram = new HistogramSeriesStyle(histogram, Chart, _target);
            _hssHistogram.Color = (Color)indDesc.Parameters[7];

            //Plot 
            _target.PlotIndicator(_hssHistogram, indDesc, true);

            // The signal line is styled from slots 4–6.
            var lineSeries2 = indDesc.Indicators[2];

            //Create a series style and populate properties with input from user
            _lssSignalLine = new LineSeriesStyle(lineSeries2, Chart, _target, true);
            _lssSignalLine.Color = (Color)indDesc.Parameters[4];
            _lssSignalLine.Width = Convert.ToInt32(indDesc.Parameters[5]);
            _lssSignalLine.LineStyle = (LineStyleType)indDesc.Parameters[6];

            //Plot 
            _target.PlotIndicator(_lssSignalLine, indDesc, true);
        }

        /// <summary>
        /// Removes indicator from chart
        /// </summary>
        /// <param name="indDesc"></param>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Each style is removed only while it is still held, so a second call, or a call
            // before PlotIndicator, does nothing; the pane reference is cleared last.
            if (_target != null)
            {
                if (_lss != null)
                {
                    _target.RemovePlot(_lss);
                    _lss = null;
                }

                if (_hssHistogram != null)
                {
                    _target.RemovePlot(_hssHistogram);
                    _hssHistogram = null;
                }

                if (_lssSignalLine != null)
                {
                    _target.RemovePlot(_lssSignalLine);
                    _lssSignalLine = null;
                }
                _target = null;
            }
        }

        public override string Persist(List<object> parameters, string uniqueID)
        {
            var tokensParams = new object[parameters.Count];
            for (var i = 0; i < parameters.Count; i++)
            {
                tokensParams[i] = parameters[i];
            }

            string helperName = GetType().Name;
            int helperVersion = 2;
            // For example "MACDHelper`<tokenized parameters>`<uniqueID>`2"; the version written is
            // 2 whatever _helperVersion holds.
            var token = helperName + "`" + HelperBase.Tokenize(tokensParams) + "`" + uniqueID + "`" + helperVersion;
            return token;
        }

        public override void Detokenize(string indicatorPara, int version = 1)
        {
            // A null token returns before the version is recorded, leaving _helperVersion and
            // _tokens unchanged.
            if (indicatorPara == null) return;

            _helperVersion = version;
            // Stripping one trailing separator stops Split from producing an empty last element.
            if (indicatorPara.EndsWith(TokenSplit.ToString()))
            {
                indicatorPara = indicatorPara.Remove(indicatorPara.Length - 1, 1);
            }
            var parameters = indicatorPara.Split(TokenSplit);


            switch (version)
            {
                // Versions other than 1 and 2 leave _tokens unset, although _helperVersion already
                // holds the version passed in.
                default:
                    return;

                // Version-1 tokens carry eight fields: MACD color, histogram color, width, style,
                // source, period 1, period 2, signal. They are remapped here into the current
                // slots, so at least eight fields are required.
                case 1:
                    {
                        var paramValues = new string[ParamDefaults.Length];
                        paramValues[0] = parameters[0];
                        paramValues[1] = parameters[2];
                        paramValues[2] = parameters[3];
                        paramValues[3] = parameters[4];

                        // Version-1 tokens have no signal line settings, so its color is built
                        // from the slot 4 default as "A,R,G,B" decimal bytes; the value stays
                        // empty if that default is not a Color.
                        var paramValue = "";
                        if (ParamDefaults[4] is Color)
                        {
                            var color = (Color)ParamDefaults[4];
                            paramValue += color.A.ToString();
                            paramValue += ",";
                            paramValue += color.R.ToString();
                            paramValue += ",";
                            paramValue += color.G.ToString();
                            paramValue += ",";
                            paramValue += color.B.ToString();
                        }
                        paramValues[4] = paramValue;
                        // The width and style defaults are stored as text, "1" and "Dashed".
                        paramValues[5] = ParamDefaults[5].ToString();
                        paramValues[6] = ParamDefaults[6].ToString();
                        paramValues[7] = parameters[1];
                        paramValues[8] = parameters[5];
                        paramValues[9] = parameters[6];
                        paramValues[10] = parameters[7];
                        _tokens = paramValues;
                    }
                    break;

                case 2:
                    {
                        // Version-2 tokens already follow the current eleven-slot order and are
                        // used as they are.
                        _tokens = parameters;
                    }
                    break;
            }
        }
        #endregion
    }
    #endregion
}
