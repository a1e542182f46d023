/*
 * Draws a price channel made of the highest high and the lowest low over one period, as two lines
 * in the pane that shows the high series. GenerateIndicators adds the two series in a fixed order,
 * high then low. PlotIndicator relies on that order when it reads Indicators[0] and [1]. Both
 * lines share one pane field, thickness and style, and differ only in color. The Dual properties
 * describe the pair as one indicator with a high part and a low part.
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
    public class HighLowChannelHelper : IndicatorHelper
    {
        /// <summary>
        /// Slots are 0 high color, 1 low color, 2 thickness, 3 line style and 4 period. Thickness
        /// and style apply to both lines.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Green, ColorComboBox.Red, 1, LineStyleType.Solid, 20
            };

        private readonly string[] _paramLabels = new[] { "Channel High Color", "Channel Low Color", "Line Thickness", "Line Style", "Period" };

        private readonly ParameterType[] _paramTypes = new[]
            {
                ParameterType.Color, ParameterType.Color, ParameterType.Int, ParameterType.LineStyle, ParameterType.Int
            };

        /// <summary>
        /// Each line has its own style field, so RemovePlot can take off either one independently.
        /// </summary>
        private LineSeriesStyle _lssHigh;
        private LineSeriesStyle _lssLow;
        private ChartPane _target;
        public override string FriendlyName
        {
            get
            {
                return "High/Low Channel - HC/LC";
            }
        }
        /// <summary>
        /// Reports this helper as producing a pair of series; the abbreviation and the first and
        /// second names below label that pair.
        /// </summary>
        public override bool DualStyle
        {
            get
            {
                return true;
            }
        }

        public override string DualAbbreviation
        {
            get
            {
                return "HLC";
            }
        }

        public override string DualFirstName
        {
            get
            {
                return "high";
            }
        }

        public override string DualSecondName
        {
            get
            {
                return "low";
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
            int period = Convert.ToInt32(descriptor.Parameters[4]);
            Tellevex.WealthLab.Indicators.Highest indHighest = Tellevex.WealthLab.Indicators.Highest.Series(Chart.Bars.High, period);
            // Period 20 gives the descriptions "HC(20)" and "LC(20)".
            indHighest.Description = "HC(" + period + ")";
            descriptor.Indicators.Add(indHighest);

            Tellevex.WealthLab.Indicators.Lowest indLowest = Tellevex.WealthLab.Indicators.Lowest.Series(Chart.Bars.Low, period);
            indLowest.Description = "LC(" + period + ")";
            descriptor.Indicators.Add(indLowest);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            //Highest
            Tellevex.WealthLab.Indicators.Highest wlIndicatorHighest = indDesc.Indicators[0] as Tellevex.WealthLab.Indicators.Highest;
            // The pane is chosen from the high series' source only, and the low line is placed in
            // the same _target with no separate lookup. The as cast yields null if index 0 is not
            // a Highest.
            _target = FindTargetPane(wlIndicatorHighest.Source);
            _lssHigh = new LineSeriesStyle(wlIndicatorHighest, Chart, _target, true);
            _lssHigh.Color = (System.Windows.Media.Color)indDesc.Parameters[0];
            _lssHigh.Width = Convert.ToInt32(indDesc.Parameters[2]);
            _lssHigh.LineStyle = (LineStyleType)indDesc.Parameters[3];

            _target.PlotIndicator(_lssHigh, indDesc, true);

            //Lowest
            Tellevex.WealthLab.Indicators.Lowest wlIndicatorLowest = indDesc.Indicators[1] as Tellevex.WealthLab.Indicators.Lowest;
            _lssLow = new LineSeriesStyle(wlIndicatorLowest, Chart, _target, true);
            _lssLow.Color = (System.Windows.Media.Color)indDesc.Parameters[1];
            _lssLow.Width = Convert.ToInt32(indDesc.Parameters[2]);
            _lssLow.LineStyle = (LineStyleType)indDesc.Parameters[3];

            _target.PlotIndicator(_lssLow, indDesc, true);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // With _target set, each line is removed only if present, and the pane reference is
            // released either way. With _target null, nothing is removed.
            if (_target != null)
            {
                if (_lssHigh != null)
                {
                    _target.RemovePlot(_lssHigh);
                    _lssHigh = null;
                }

                if (_lssLow != null)
                {
                    _target.RemovePlot(_lssLow);
                    _lssLow = null;
                }

                _target = null;
            }
        }
    }
}
