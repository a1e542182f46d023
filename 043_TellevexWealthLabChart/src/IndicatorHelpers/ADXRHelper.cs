/*
 * Draws the ADXR line without computing its own directional data: it reads the ADXR series from
 * the DirectionalMovement object held in the descriptor's Tag. On restore, ProcessRestore looks up
 * the ADX descriptor with the same period, copies its Tag and links the two Period parameters both
 * ways. The line is drawn into the pane name ADXHelper uses for that period.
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

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    partial class ADXRHelper : IndicatorHelper {
        /// <summary>
        /// The defaults, labels and types line up by position: color, thickness, style, period.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Grey, 1, LineStyleType.Solid, 14 };
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Period" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };
        private LineSeriesStyle _lss = null;
        private ChartPane _target = null;

        public override string FriendlyName {
            get { return "ADXR"; }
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
            Tellevex.WealthLab.Indicators.DirectionalMovement dm = descriptor.Tag as Tellevex.WealthLab.Indicators.DirectionalMovement;
            // Without a DirectionalMovement in Tag, nothing is added to Indicators.
            if (dm == null) return;
            if (dm.Bars == null) // Used for restoring
                dm.Bars = descriptor.Helper.Chart.Bars;
            Tellevex.WealthLab.Indicators.Adxr adxr = dm.ADXR;
            descriptor.Indicators.Add(adxr);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            int period = Convert.ToInt32(indDesc.Parameters[(int)ADXRHelper.Params.Period]);
            // This is the same DM-plus-period name that ADXHelper builds: period 14 gives DM14.
            string targetName = "DM" + period;

            _target = CreateTargetPane(targetName);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)ADXRHelper.Params.Color];
            _lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)ADXRHelper.Params.LineThickness]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)ADXRHelper.Params.LineStyle];
            _target.PlotIndicator(_lss, indDesc);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }

        public override void ProcessRestore(IndicatorDescriptor indDesc, IndicatorManager mgr) {
            // Finds the descriptor with the same period. If none exists, the method returns and
            // the ADXR descriptor keeps whatever Tag it had.
            var desc = DirectionalMovementHelper.LocateADX(mgr, Convert.ToInt32(indDesc.Parameters[(int)ADXRHelper.Params.Period]));
            if (desc == null) return;

            // Sharing the Tag means ADXR reads from the same DirectionalMovement object as the
            // matching ADX set.
            indDesc.Tag = desc.Tag;

            // Link the parameter to the period
            desc.LinkParameter(indDesc, (int)ADXRHelper.Params.Period, (int)ADXRHelper.Params.Period);
            // The reverse link makes the tie run both ways, so a period change on either
            // descriptor reaches the other.
            indDesc.LinkParameter(desc, (int)ADXRHelper.Params.Period, (int)ADXRHelper.Params.Period);
        }
    }
}
