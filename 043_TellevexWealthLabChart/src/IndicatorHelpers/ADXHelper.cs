/*
 * Builds and draws the Average Directional Index and its two directional lines, DI+ and DI-, which
 * all read from one shared DirectionalMovement object. GenerateDescriptors creates that object and
 * InitializeHelpers puts the same instance in the Tag of three descriptors. It also links their
 * Period parameters. GenerateIndicators later reads Tag, so Tag has to be set first, either there
 * or by ProcessRestore when a saved chart is loaded. GetGroupedIndicators treats every descriptor
 * holding that same object as one group. PlotIndicator draws into a pane named after the period.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.IndicatorHelpers;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.SeriesStyles;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    public partial class ADXHelper : IndicatorHelper {
        /// <summary>
        /// The defaults, labels and types line up by position: color, line thickness, line style,
        /// period. The properties below hand these arrays out directly, so a change to one array
        /// must be matched in the other two.
        /// </summary>
        private readonly object[] _paramDefaults = new object[] { ColorComboBox.Orange, 1, LineStyleType.Solid, 14 };
        private readonly string[] _paramLabels = new string[] { "Color", "Line Thickness", "LineStyle", "Period" };
        private readonly ParameterType[] _paramTypes = new ParameterType[] { ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int };
        /// <summary>
        /// Holds the style and pane from the last PlotIndicator call. RemovePlot uses them, so one
        /// helper instance can remove only the series it plotted most recently.
        /// </summary>
        private LineSeriesStyle _lss = null;
        private ChartPane _target = null;

        /// <summary>
        /// Reads the period straight from slot 3 of the raw array and builds one
        /// DirectionalMovement on the chart's bars. InitializeHelpers then turns it into the ADX,
        /// DI+ and DI- descriptors, which go to MakeColorUnique before being returned.
        /// </summary>
        public override List<IndicatorDescriptor> GenerateDescriptors(object[] parameters) {
            int period = Convert.ToInt32(parameters[3]);
            Tellevex.WealthLab.Indicators.DirectionalMovement dm = new Tellevex.WealthLab.Indicators.DirectionalMovement(Chart.Bars, period);
            var desc = InitializeHelpers(this, parameters, dm);

            MakeColorUnique(desc);

            return desc;
        }

        /// <summary>
        /// Every descriptor built here carries the same dm in Tag, and both GenerateIndicators and
        /// GetGroupedIndicators depend on that shared reference.
        /// </summary>
        public static List<IndicatorDescriptor> InitializeHelpers(IndicatorHelper helper, object[] parameters, Tellevex.WealthLab.Indicators.DirectionalMovement dm) {
            List<IndicatorDescriptor> ret = new List<IndicatorDescriptor>();

            // ADX
            IndicatorDescriptor descriptor = new IndicatorDescriptor(helper, parameters);
            descriptor.Tag = dm;
            ret.Add(descriptor);

            // DI+
            IndicatorDescriptor descriptor1 =
            new IndicatorDescriptor(new ADXDIPlusHelper { Chart = helper.Chart },
                                     parameters);
            descriptor1.Tag = dm;
            // DI+ is set to green and width 1 whatever color or thickness the caller passed; DI-
            // below is set to red and width 1 in the same way.
            descriptor1.Parameters[(int)ADXHelper.Params.Color] = ColorComboBox.Green;
            descriptor1.Parameters[(int)ADXHelper.Params.LineThickness] = 1;
            ret.Add(descriptor1);

            // DI-
            IndicatorDescriptor descriptor2 =
            new IndicatorDescriptor(new ADXDIMinusHelper { Chart = helper.Chart },
                                     parameters);
            descriptor2.Tag = dm;
            descriptor2.Parameters[(int)ADXHelper.Params.Color] = ColorComboBox.Red;
            descriptor2.Parameters[(int)ADXHelper.Params.LineThickness] = 1;
            ret.Add(descriptor2);

            // Establish links
            foreach (var desc1 in ret) {
                foreach (var desc2 in ret) {
                    if (desc1 != desc2) {
                        desc1.LinkParameter(desc2, (int)ADXHelper.Params.Period, (int)ADXHelper.Params.Period);
                    }
                }
            }

            return ret;
        }

        public override void GenerateIndicators(IndicatorDescriptor descriptor) {
            // Tag must already hold a DirectionalMovement. Bars and period are written into that
            // shared object before its ADX series is read, so a period change reaches the DI lines
            // built on the same object.
            Tellevex.WealthLab.Indicators.DirectionalMovement dm = descriptor.Tag as Tellevex.WealthLab.Indicators.DirectionalMovement;
            dm.Bars = Chart.Bars;
            dm.Period = Convert.ToInt32(descriptor.Parameters[(int)ADXHelper.Params.Period]);
            Tellevex.WealthLab.Indicators.Adx adx = dm.ADX;
            descriptor.Indicators.Add(adx);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            int period = Convert.ToInt32(indDesc.Parameters[(int)ADXHelper.Params.Period]);
            // The pane name depends only on the period: 14 gives DM14. ADXRHelper builds the same
            // name for the same period.
            string targetName = "DM" + period;

            _target = CreateTargetPane(targetName);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true);

            _lss.Color = (System.Windows.Media.Color)indDesc.Parameters[(int)ADXHelper.Params.Color];
            _lss.Width = System.Convert.ToInt32(indDesc.Parameters[(int)ADXHelper.Params.LineThickness]);
            _lss.LineStyle = (LineStyleType)indDesc.Parameters[(int)ADXHelper.Params.LineStyle];
            _target.PlotIndicator(_lss, indDesc);
        }

        protected override List<IndicatorDescriptor> GetGroupedIndicators(IndicatorDescriptor desc)
        {
            // When there is no chart or indicator list, or Tag is not a DirectionalMovement,
            // grouping falls back to the base rule.
            if (Chart == null || Chart.Indicators == null || ! (desc.Tag is Tellevex.WealthLab.Indicators.DirectionalMovement))
                return base.GetGroupedIndicators(desc);

            // Comparing object Tags with == compares references. The group is therefore every
            // descriptor sharing this exact DirectionalMovement, including an ADXR whose restore
            // copied this Tag.
            var descs = Chart.Indicators.Descriptors.Where(ind => ind.Tag == desc.Tag).ToList();
            return descs;
        }

        public override string FriendlyName {
            get { return "Average Directional Index - ADX"; }
        }

        public override string GroupName {
            get { return "Average Directional Index - ADX"; }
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

        /// <summary>
        /// Returns the first descriptor whose helper is an ADXHelper and whose period equals the
        /// one requested, or null when none matches.
        /// </summary>
        internal static IndicatorDescriptor LocateADX(IndicatorManager mgr, int period) {
            foreach (var ind in mgr.Descriptors) {
                if (ind.Helper is ADXHelper)
                    if (Convert.ToInt32(ind.Parameters[(int)ADXHelper.Params.Period]) == period)
                        return ind;
            }

            return null;
        }

        /// <summary>
        /// Registers the DI- and DI+ helpers with the manager.
        /// </summary>
        public override void InjectHelpers(IndicatorManager mgr) {
            mgr.InjectHelper(new ADXDIMinusHelper());
            mgr.InjectHelper(new ADXDIPlusHelper());
        }

        public override void ProcessRestore(IndicatorDescriptor indDesc, IndicatorManager mgr) {
            int period = Convert.ToInt32(indDesc.Parameters[(int)ADXHelper.Params.Period]);
            // A restored descriptor gets a new DirectionalMovement. Bars is null when the manager
            // has no chart; GenerateIndicators later reassigns Bars from Chart.
            Tellevex.WealthLab.Indicators.DirectionalMovement dm = new Tellevex.WealthLab.Indicators.DirectionalMovement(mgr.Chart == null ? null : mgr.Chart.Bars, period);
            indDesc.Tag = dm;
        }

        public override void RemovePlot(IndicatorDescriptor indDesc) {
            // Clearing both fields after removal makes a second call do nothing.
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }
    }
}
