/*
 * Builds the directional movement group, in which one DirectionalMovement object is shared by four
 * descriptors. This helper supplies the ADX line, and the ADXR, DI+ and DI- lines come from their
 * own helpers. GenerateDescriptors creates the object, and InitializeHelpers tags every descriptor
 * with it and links their periods; each helper then pulls its series from that shared object. On
 * restore, ProcessRestore gives this descriptor a new DirectionalMovement, and the other helpers
 * find it by period through LocateADX. GetGroupedIndicators uses the shared Tag to treat the four
 * as one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.Components;
using Tellevex.WealthLab.Indicators;
using WLLineStyle = Tellevex.WealthLab.Chart.Enums.LineStyleType;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class DirectionalMovementHelper : IndicatorHelper
    {
        /// <summary>
        /// Slots are 0 color, 1 thickness, 2 line style and 3 period. The companion helpers read
        /// the period from the same index 3.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
        {
            ColorComboBox.Orange,
            1,
            WLLineStyle.Solid,
            14,
        };

        private readonly string[] _paramLabels = new[]
        {
            "Color",
            "Line Thickness",
            "Line Style",
            "Period"
        };

        private readonly ParameterType[] _paramTypes = new[]
        {
            ParameterType.Color,
            ParameterType.Int,
            ParameterType.LineStyle,
            ParameterType.Int,
        };

        private LineSeriesStyle _lss;
        private ChartPane _target;

        public override string FriendlyName
        {
            get { return "ADX"; }
        }

        public override string GroupName
        {
            get { return "Directional Movement"; }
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

        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters)
        {
            var period = Convert.ToInt32(parameters[3]);
            var dm = new DirectionalMovement(Chart.Bars, period);
            // The returned list is ordered ADX, ADXR, DI+, DI-, and MakeColorUnique runs over the
            // whole list.
            var descList = InitializeHelpers(this, parameters, dm);
            MakeColorUnique(descList, false);
            return descList;
        }

        public static List<IndicatorDescriptor> InitializeHelpers(
            IndicatorHelper helper,
            object[] parameters,
            DirectionalMovement dm)
        {
            var list = new List<IndicatorDescriptor>();
            IndicatorDescriptor descriptor = new IndicatorDescriptor(helper, parameters);
            descriptor.Tag = dm;
            list.Add(descriptor);
                
            // Each companion helper is given the caller's Chart explicitly;
            // DIPlusHelper.GenerateIndicators reads descriptor.Helper.Chart.Bars.
            var descADX = new IndicatorDescriptor(new ADXRHelper { Chart = helper.Chart }, parameters);
            descADX.Tag = dm;
            // Slots 0 and 1 are set per descriptor: grey for ADXR, green for DI+ and red for DI-,
            // each with thickness 1.
            descADX.Parameters[0] = ColorComboBox.Grey;
            descADX.Parameters[1] = 1;
            list.Add(descADX);
                
            var descDiP = new IndicatorDescriptor(new DIPlusHelper { Chart = helper.Chart }, parameters);
            descDiP.Tag = dm;
            descDiP.Parameters[0] = ColorComboBox.Green;
            descDiP.Parameters[1] = 1;
            list.Add(descDiP);
                
            var descDiM = new IndicatorDescriptor(new DIMinusHelper { Chart = helper.Chart }, parameters);
            descDiM.Tag = dm;
            descDiM.Parameters[0] = ColorComboBox.Red;
            descDiM.Parameters[1] = 1;
            list.Add(descDiM);
                
            // With four descriptors this makes 12 ordered links, each pairing index 3 of one with
            // index 3 of another, so the period is tied across the group.
            foreach (var d1 in list)
            {
                foreach (var d2 in list)
                {
                    if (d1 != d2)
                    {
                        d1.LinkParameter(d2, 3, 3);
                    }
                }
            }
            return list;
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            var dm = descriptor.Tag as DirectionalMovement;
            // Bars and Period are reassigned from the chart and the descriptor on each call, so a
            // period changed after creation reaches the shared object. Tag must hold a
            // DirectionalMovement here.
            dm.Bars = Chart.Bars;
            dm.Period = Convert.ToInt32(descriptor.Parameters[3]);
            var ind = dm.ADX;
            descriptor.Indicators.Add(ind);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            var period = Convert.ToInt32(indDesc.Parameters[3]);
            // The pane name depends only on the period, and DIPlusHelper builds the same "DM" +
            // period name.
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

        public override void InjectHelpers(IndicatorManager mgr)
        {
            mgr.InjectHelper(new ADXRHelper());
            mgr.InjectHelper(new DIPlusHelper());
            mgr.InjectHelper(new DIMinusHelper());
        }

        public override void ProcessRestore(IndicatorDescriptor indDesc, IndicatorManager mgr)
        {
            var period = Convert.ToInt32(indDesc.Parameters[3]);
            // With no chart the bars stay null; GenerateIndicators sets them from Chart later.
            var dm = new DirectionalMovement(mgr.Chart == null ? null : mgr.Chart.Bars, period);
            indDesc.Tag = dm;
        }

        protected override List<IndicatorDescriptor> GetGroupedIndicators(IndicatorDescriptor desc)
        {
            if (Chart == null || Chart.Indicators == null || !(desc.Tag is DirectionalMovement))
            {
                return base.GetGroupedIndicators(desc);
            }

            // Tags are compared with ==, which selects every descriptor tied to this
            // DirectionalMovement, desc itself included.
            return Chart.Indicators.Descriptors.Where(ind => ind.Tag == desc.Tag).ToList();
        }

        internal static IndicatorDescriptor LocateADX(IndicatorManager mgr, int period)
        {
            // Returns the first DirectionalMovementHelper descriptor whose index-3 period equals
            // period, or null. DIPlusHelper calls this during restore.
            foreach (var desc in mgr.Descriptors)
            {
                if (desc.Helper is DirectionalMovementHelper)
                {
                    if (Convert.ToInt32(desc.Parameters[3]) == period)
                    {
                        return desc;
                    }
                }
            }

            return null;
        }
    }
}
