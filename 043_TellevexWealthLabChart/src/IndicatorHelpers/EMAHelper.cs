/*
 * Adds an exponential moving average of a chosen source series, drawn in the pane of that source.
 * GenerateDescriptors wraps the parameters in one descriptor and builds the EMA right away.
 * PlotIndicator casts Indicators[0] back to EMA to find its source pane, and RemovePlot drops the
 * line kept in fields. GetTokenEnum turns a stored text token back into a calculation type value.
 */
using System;
using System.Collections.Generic;
using WLEmaCalculationType = Tellevex.WealthLab.Indicators.EmaCalculationType;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class EMAHelper : IndicatorHelper
    {
        /// <summary>
        /// Slots are 0 color, 1 thickness, 2 line style, 3 source, 4 period and 5 calculation type.
        /// Unlike most helpers here, the source comes before the period.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.LightBlue, 1, LineStyleType.Solid, "Close", 20, default(WLEmaCalculationType)
            };

        private readonly string[] _paramLabels = new[] { "Color", "Line Thickness", "Line Style", "Source", "Period", "Calculation Type" };

        private readonly ParameterType[] _paramTypes = new[]
            {
                ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int,
                ParameterType.Enum
            };

        private LineSeriesStyle _lss;
        private ChartPane _target;

        public override string FriendlyName
        {
            get
            {
                return "Exponential Moving Average - EMA";
            }
        }

        public override ParameterType[] ParameterTypes
        {
            get
            {
                return _paramTypes;
            }
        }

        public override string[] ParameterLabels
        {
            get
            {
                return _paramLabels;
            }
        }

        public override object[] ParamDefaults
        {
            get
            {
                return _paramDefaults;
            }
        }

        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var descList = new List<IndicatorDescriptor>();
            IndicatorDescriptor descriptor = new IndicatorDescriptor(this, parameters);
            descList.Add(descriptor);
            // Indicators are filled here, before MakeColorUnique sees the list.
            GenerateIndicators(descriptor);
            MakeColorUnique(descList, false);
            return descList;
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            DataSeries ds = FindTargetSeries(descriptor.Parameters[3]);
            int period = Convert.ToInt32(descriptor.Parameters[4]);
            // Slot 5 must hold a boxed WLEmaCalculationType; an unboxing cast of any other type
            // throws InvalidCastException.
            WLEmaCalculationType type = (WLEmaCalculationType)descriptor.Parameters[5];
            Tellevex.WealthLab.Indicators.EMA signal = Tellevex.WealthLab.Indicators.EMA.Series(ds, period, type);
            // Period 20 gives "EMA(" + source text + "20," + type name + ")", where the source
            // text comes from GetDescriptionAsSource(true).
            signal.Description = "EMA(" + ds.GetDescriptionAsSource(true) + period + "," + type + ")";
            descriptor.Indicators.Add(signal);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            Tellevex.WealthLab.Indicators.EMA wlIndicator = (Tellevex.WealthLab.Indicators.EMA)indDesc.Indicators[0];
            // The line goes in whichever pane shows the source. If none is found, nothing is
            // plotted and _lss keeps its earlier value.
            _target = FindTargetPane(wlIndicator.Source);
            if (_target == null)
                return;
            _lss = new LineSeriesStyle(wlIndicator, Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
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

        public override Enum GetTokenEnum(int idx)
        {
            // The token at idx is parsed case-insensitively as a WLEmaCalculationType; Enum.Parse
            // throws ArgumentException for text it cannot parse.
            return (Enum)Enum.Parse(typeof(WLEmaCalculationType), _tokens[idx], true);
        }
    }
}
