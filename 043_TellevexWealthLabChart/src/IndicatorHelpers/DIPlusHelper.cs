/*
 * Builds and plots the DI+ line of a directional movement set as its own chart descriptor.
 * ProcessRestore finds an ADX descriptor with the same period and copies its Tag, which is the
 * shared DirectionalMovement. GenerateIndicators then reads DIPlus from that object instead of
 * building a new one. PlotIndicator draws the single series in a pane named from the period, and
 * RemovePlot undoes it using the style and pane kept in fields.
 */
using System;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    internal class DIPlusHelper : IndicatorHelper
    {
        /// <summary>
        /// Parameter slots by index are 0 color, 1 thickness, 2 line style and 3 period. The three
        /// arrays must stay aligned, and index 3 is the slot that period lookups and links read.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Green, 1, LineStyleType.Solid, 14 };
        private readonly string[] _paramLabels = new[] { "Color", "Line Thickness", "Line Style", "Period" };
        private readonly ParameterType[] _paramTypes = new[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };

        /// <summary>
        /// Set by PlotIndicator and cleared by RemovePlot; both this and _target must be non-null
        /// for a removal to act.
        /// </summary>
        private LineSeriesStyle _lss;
        private ChartPane _target;

        public override string FriendlyName
        {
            get
            {
                return "DI+";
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

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // Tag holds the DirectionalMovement set by InitializeHelpers or ProcessRestore; without
            // one (no ADX of this period to restore with) DI+ is computed on its own for its period.
            DirectionalMovement dm = descriptor.Tag as DirectionalMovement ?? new DirectionalMovement(null, Convert.ToInt32(descriptor.Parameters[3]));
            if (dm.Bars == null)
            {
                // Bars is filled in only when missing, so a DirectionalMovement already attached
                // to bars keeps them.
                dm.Bars = descriptor.Helper.Chart.Bars;
            }

            var dip = dm.DIPlus;
            descriptor.Indicators.Add(dip);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var period = Convert.ToInt32(indDesc.Parameters[3]);
            // Period 14 gives "DM14", the same name DirectionalMovementHelper passes for its ADX
            // line.
            var nm = "DM" + period;

            _target = CreateTargetPane(nm);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);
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

        public override void ProcessRestore(IndicatorDescriptor indDesc, IndicatorManager mgr)
        {
            // DirectionalMovementHelper descriptors are searched first, then ADXHelper ones. With
            // neither at this period, Tag stays unset and GenerateIndicators falls back to its own
            // DirectionalMovement.
            var ind = DirectionalMovementHelper.LocateADX(mgr, Convert.ToInt32(indDesc.Parameters[3]));
            if (ind == null)
            {
                ind = ADXHelper.LocateADX(mgr, Convert.ToInt32(indDesc.Parameters[3]));
                if (ind == null)
                {
                    return;
                }
            }

            indDesc.Tag = ind.Tag;
            // Period (index 3) is linked in both directions between this descriptor and the one
            // found.
            ind.LinkParameter(indDesc, 3, 3);
            indDesc.LinkParameter(ind, 3, 3);
        }
    }
}
