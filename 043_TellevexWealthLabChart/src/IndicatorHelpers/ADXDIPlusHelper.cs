using System;
using System.Windows.Media;
using Tellevex.WealthLab.Chart;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.Components;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    /// <summary>
    /// Produces the DI+ line of a directional movement calculation, drawn green by default, in the
    /// pane keyed "DM" plus the period. GenerateIndicators pulls DIPlus from the
    /// DirectionalMovement held in the descriptor's Tag, or from a fresh one bound to the chart's
    /// bars. PlotIndicator applies parameters 0–2 as line color, width and style. ProcessRestore
    /// copies an ADX descriptor's Tag onto this descriptor when one with the same period is found,
    /// and links both period parameters. Since only GenerateIndicators reads Tag, the sharing holds
    /// only when restore has run before it.
    /// </summary>
    class ADXDIPlusHelper : IndicatorHelper
    {
        private LineSeriesStyle _lss;
        private ChartPane _target;

        /// <summary>
        /// Other methods index parameters by position: 0 color, 1 thickness, 2 line style, 3
        /// period. These arrays must keep that order and equal length.
        /// </summary>
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "Line Style", "Period" };
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Green, 1, LineStyleType.Solid, 14 };

        public override string FriendlyName
        {
            get { return "ADXDI+"; }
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
            // Tag holds the DirectionalMovement shared with the ADX; without one (no ADX of this
            // period to restore with) DI+ is computed on its own for its period.
            DirectionalMovement dm = descriptor.Tag as DirectionalMovement ?? new DirectionalMovement(null, Convert.ToInt32(descriptor.Parameters[3]));
            // Bars already set on a shared instance are left untouched. Only an instance created
            // here needs them.
            if (dm.Bars == null)
                dm.Bars = descriptor.Helper.Chart.Bars;
            DIPlus dip = dm.DIPlus;
            descriptor.Indicators.Add(dip);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            int periodDi = Convert.ToInt32(indDesc.Parameters[3]);
            // The key matches the DI- helper's, so period 20 puts both DI lines into the one
            // "DM20" pane.
            string monikor = "DM" + periodDi;

            _target = CreateTargetPane(monikor);

            // Indicators[0] is the DIPlus series that GenerateIndicators added.
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
            _lss.Color = (Color)indDesc.Parameters[0];
            _lss.Width = Convert.ToInt32(indDesc.Parameters[1]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[2];
            _target.PlotIndicator(_lss, indDesc, true);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // The guard makes repeat calls harmless, because both fields are cleared after the
            // first removal.
            if (_lss != null && _target != null)
            {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }

        public override void ProcessRestore(IndicatorDescriptor indDesc, IndicatorManager mgr)
        {
            //locate the ADX desc
            IndicatorDescriptor adxDesc = ADXHelper.LocateADX(mgr, Convert.ToInt32(indDesc.Parameters[3]));
            // No matching ADX leaves this descriptor unlinked, with its own calculation.
            if (adxDesc == null)
                return;
            
            //copy the ADX desc's Bars tag to statve off "cannot be freezed" error;
            //essentially reconnect DM with ADX
            indDesc.Tag = adxDesc.Tag;

            //reconnnect parameters
            adxDesc.LinkParameter(indDesc, 3, 3);
            indDesc.LinkParameter(adxDesc, 3, 3);
        }

    }
}
