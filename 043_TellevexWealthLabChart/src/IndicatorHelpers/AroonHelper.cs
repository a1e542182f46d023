/*
 * Plots Aroon Up and Aroon Down as two lines of a single descriptor in one pane. Each line has its
 * own color, thickness, style and source, and both use one shared period. GenerateDescriptors
 * builds the descriptor and immediately fills its indicators, with up at index 0 and down at index
 * 1. PlotIndicator and GetSubItemColorList rely on that order. MultipleStyle reports that one
 * descriptor carries more than one styled line.
 */
using System;
using System.Collections.Generic;

using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.SeriesStyles;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    public partial class AroonHelper : IndicatorHelper {
        /// <summary>
        /// There are nine positional parameters: up color, thickness, style and source, then the
        /// same four for down, then the shared period. The defaults take up from High and down from
        /// Low over 20 bars.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] {ColorComboBox.Green, 2, LineStyleType.Solid, "High", 
            ColorComboBox.Red, 2, LineStyleType.Solid, "Low", 20 };
        private readonly string[] _paramLabels = new string[] { 
            "Aroon Up Color", 
            "Line Thickness", 
            "Line Style", 
            "Aroon Up Source", 
            "Aroon Down Color", 
            "Line Thickness", 
            "Line Style", 
            "Aroon Down Source", 
            "Period" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle,
            ParameterType.DataSeries, ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.DataSeries, ParameterType.Int };

        /// <summary>
        /// These hold one style per line, and both are drawn in _target. RemovePlot clears each one
        /// separately.
        /// </summary>
        private LineSeriesStyle arronUp_lss = null;
        private LineSeriesStyle arronDown_lss = null;
        private ChartPane _target = null;

        public override ParameterType[] ParameterTypes {
            get { return _paramTypes; }
        }

        public override string[] ParameterLabels {
            get { return _paramLabels; }
        }

        public override object[] ParamDefaults {
            get { return _paramDefaults; }
        }

        public override bool MultipleStyle {
            get {
                return true;
            }
        }

        /// <summary>
        /// The colors are returned in indicator order, up before down.
        /// </summary>
        public override List<Color> GetSubItemColorList(IndicatorDescriptor indDesc) {
            return new List<Color> { (Color)indDesc.Parameters[(int)AroonHelper.Params.AroonUpColor],
                (Color)indDesc.Parameters[(int)AroonHelper.Params.AroonDownColor]
            };
        }

        /// <summary>
        /// Unlike ADXHelper.GenerateDescriptors, this calls GenerateIndicators right away, so the
        /// descriptor already holds both series when MakeColorUnique receives the list.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters) {
            List<IndicatorDescriptor> ret = new List<IndicatorDescriptor>();

            IndicatorDescriptor descriptor = new IndicatorDescriptor(this, parameters);
            ret.Add(descriptor);

            GenerateIndicators(descriptor);

            MakeColorUnique(ret);

            return ret;
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            // The period and both sources are stored in helper properties. They reflect whichever
            // descriptor this instance generated last.
            Period = Convert.ToInt32(descriptor.Parameters[(int)AroonHelper.Params.Period]);
            AroonUpSource = FindTargetSeries(descriptor.Parameters[(int)AroonHelper.Params.AroonUpDataSeries]);
            AroonDownSource = FindTargetSeries(descriptor.Parameters[(int)AroonHelper.Params.AroonDownDataSeries]);

            Tellevex.WealthLab.Indicators.AroonUp aroonUp = Tellevex.WealthLab.Indicators.AroonUp.Series(AroonUpSource, Period);
            descriptor.Indicators.Add(aroonUp);

            Tellevex.WealthLab.Indicators.AroonDown aroonDown = Tellevex.WealthLab.Indicators.AroonDown.Series(AroonDownSource, Period);
            // Only the down series has SuppressLabels set; the up series keeps its default.
            aroonDown.SuppressLabels = true;
            descriptor.Indicators.Add(aroonDown);
        }


        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            // Both lines go in the pane named Aroon. Index 0 is the up series and index 1 the down
            // series, in the order GenerateIndicators added them.
            _target = CreateTargetPane("Aroon");

            // Plot the Arron Up
            arronUp_lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            arronUp_lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)AroonHelper.Params.AroonUpColor];
            arronUp_lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)AroonHelper.Params.AroonUpLineThickness]);
            arronUp_lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)AroonHelper.Params.AroonUpLineStyle];
            _target.PlotIndicator(arronUp_lss, indDesc);

            arronDown_lss = new LineSeriesStyle(indDesc.Indicators[1], Chart, _target, true);
            arronDown_lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)AroonHelper.Params.AroonDownColor];
            arronDown_lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)AroonHelper.Params.AroonDownLineThickness]);
            arronDown_lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)AroonHelper.Params.AroonDownLineStyle];
            _target.PlotIndicator(arronDown_lss, indDesc);
        }

        public override string FriendlyName {
            get { return "Aroon"; }
        }

        /// <summary>
        /// These are set by GenerateIndicators and keep the values from its most recent call.
        /// </summary>
        internal DataSeries AroonUpSource { get; private set; }
        internal DataSeries AroonDownSource { get; private set; }
        internal int Period { get; private set; }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // Each style is removed only if it exists, and the pane reference is cleared whenever
            // one was set.
            if (_target != null) {
                if (arronUp_lss != null) {
                    _target.RemovePlot(arronUp_lss);
                    arronUp_lss = null;
                }

                if (arronDown_lss != null) {
                    _target.RemovePlot(arronDown_lss);
                    arronDown_lss = null;
                }

                _target = null;
            }
        }
    }
}
