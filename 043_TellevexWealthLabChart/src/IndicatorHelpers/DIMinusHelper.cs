/*
 * Produces the DI- line of directional movement and draws it in a pane named after its period.
 * When restoring, ProcessRestore looks for an ADX descriptor with the same period. It tries
 * DirectionalMovementHelper first and then ADXHelper. If it finds one, it copies that descriptor's
 * Tag and links the period parameters both ways. GenerateIndicators then reuses that shared
 * DirectionalMovement object, and makes its own only when Tag holds none. So ProcessRestore has to
 * run before GenerateIndicators for the DI- line to share its data with the ADX.
 */
namespace Tellevex.WealthLab.Chart.IndicatorHelpers {
    using System;
    using System.Windows.Media;
    using Components;
    using Enums;
    using Indicators;
    using Models;
    using SeriesStyles;
    using UserControls;

    /// <summary>
    /// DI- Indicator
    /// </summary>
    internal class DIMinusHelper : IndicatorHelper {

        /// <summary>
        /// The period sits at index 3 (default 14); ProcessRestore, GenerateIndicators and the pane
        /// name all read it from there.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
                                                   {
                                                       ColorComboBox.Red, 1, LineStyleType.Solid,
                                                       14
                                                   };

        private readonly string[] _paramLabels = new[]
                                                 {
                                                     "Color", "Line Thickness", "Line Style",
                                                     "Period"
                                                 };

        private readonly ParameterType[] _paramTypes = new[]
                                                       {
                                                           ParameterType.Color,
                                                           ParameterType.Int,
                                                           ParameterType.LineStyle,
                                                           ParameterType.Int
                                                       };

        #region Implementation of IIndicatorHelper

        private LineSeriesStyle _lss;

        private ChartPane _target;

        public override string FriendlyName {
            get { return "DI-"; }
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
            // The shared movement object comes from Tag, set in ProcessRestore from the linked
            // ADX; if none was found Tag is null and DI- is computed on its own for its period.
            var dm = descriptor.Tag as DirectionalMovement ?? new DirectionalMovement(null, Convert.ToInt32(descriptor.Parameters[3]));
            // Fills in bars both for a newly made object and for a shared one that has none yet;
            // bars already set on a shared object are kept.
            if (dm.Bars == null) {
                dm.Bars = descriptor.Helper.Chart.Bars;
            }

            // Adds the DIMinus series from the movement object, which may be shared with the ADX,
            // as Indicators[0].
            var ddi = dm.DIMinus;
            descriptor.Indicators.Add(ddi);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc) {
            var period = Convert.ToInt32(indDesc.Parameters[3]);
            // The pane name depends only on the period, e.g. period 14 gives "DM14", so DI- lines
            // with equal periods ask for the same pane name.
            var paneName = "DM" + period;

            _target = CreateTargetPane(paneName);
            _lss = new LineSeriesStyle(indDesc.Indicators[0], Chart, _target, true) {
                Color = (Color) indDesc.Parameters[0],
                Width = Convert.ToInt32(indDesc.Parameters[1]),
                LineStyle = (LineStyleType) indDesc.Parameters[2],
            };
            _target.PlotIndicator(_lss, indDesc, true);
        }

        /// <summary>
        /// Removes only this line; a shared DirectionalMovement in Tag is left untouched.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc) {
            if (_lss != null && _target != null) {
                _target.RemovePlot(_lss);
                _lss = null;
                _target = null;
            }
        }

        /// <summary>
        /// Runs on restore; it returns early, leaving Tag as it was, when neither helper finds an
        /// ADX with this period.
        /// </summary>
        public override void ProcessRestore(IndicatorDescriptor indDesc, IndicatorManager mgr) {
            var adxDesc = DirectionalMovementHelper.LocateADX(mgr, Convert.ToInt32(indDesc.Parameters[3]));

            if (adxDesc == null) {
                adxDesc = ADXHelper.LocateADX(mgr, Convert.ToInt32(indDesc.Parameters[3]));
                if (adxDesc == null) {
                    return;
                }
            }

            // Copying Tag makes GenerateIndicators reuse the ADX's movement object instead of
            // building a separate one.
            indDesc.Tag = adxDesc.Tag;
            adxDesc.LinkParameter(indDesc, 3, 3); //Period i.e. ADX also changes DIMinus.
            // The same link in the other direction, so the two descriptors stay tied whichever one
            // has its period changed.
            indDesc.LinkParameter(adxDesc, 3, 3);
        }


        #endregion

    }
}
