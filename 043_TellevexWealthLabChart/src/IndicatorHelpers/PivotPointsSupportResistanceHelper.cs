/*
 * Draws daily pivot levels, a pivot line with three support and three resistance lines, flat
 * across the chart's first pane. GenerateIndicators works from daily bars, converting an intraday
 * chart first, and derives the seven series from the pivot, high and low. It then aligns them back
 * to the chart's bars, flattens each one to its last-bar value, caches them under fixed keys and
 * adds them in a set order. PlotIndicator relies on that order to pick colors, and RemovePlot
 * clears whichever styles are still held.
 */
using System;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Indicators;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class PivotPointsSupportResistanceHelper : IndicatorHelper
    {
        /// <summary>
        /// Parallel with the labels and types arrays. Index 0 colors the pivot, 1 the supports and
        /// 2 the resistances, while 3 and 4 give the width and style for all seven lines.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
            {
                ColorComboBox.Blue, 
                ColorComboBox.Red, 
                ColorComboBox.Green, 
                1, 
                LineStyleType.Solid
            };

        private readonly string[] _paramLabels = new string[]
            {
                "Pivot Point Color", 
                "Support Color", 
                "Resistance Color", 
                "Line Thickness", 
                "Line Style"
            };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
            {
                ParameterType.Color,
                ParameterType.Color, 
                ParameterType.Color, 
                ParameterType.Int,
                ParameterType.LineStyle
            };

        /// <summary>
        /// There is one style per plotted line, and they all share the single pane held in _target.
        /// </summary>
        private LineSeriesStyle _pivot;
        private LineSeriesStyle _r1;
        private LineSeriesStyle _r2;
        private LineSeriesStyle _r3;
        private LineSeriesStyle _s1;
        private LineSeriesStyle _s2;
        private LineSeriesStyle _s3;

        private ChartPane _target;

        public override string FriendlyName
        {
            get { return "Pivot Points (Resistance & Support) - PPResSup"; }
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

        #region Indicator implementation

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            Bars bars = Chart.Bars;
            // The levels are computed on daily bars, so an intraday chart is converted first; any
            // other scale is used as it is.
            if (bars.Scale == BarScaleType.Intraday)
                bars = BarScaleConverter.ToDaily(bars);

            DataSeries pivot = AveragePriceC.Series(bars);
            pivot.Description = "PPResSup";
            DataSeries high = bars.High;
            DataSeries low = bars.Low;
            // With pivot 100, high 110 and low 90: R3 = 110 + 2*10 = 130, R2 = 100 + 20 = 120, and
            // R1 = 200 - 90 = 110.
            DataSeries r3 = high + 2d * (pivot - low);
            r3.Description = "R3";
            DataSeries r2 = pivot + (high - low);
            r2.Description = "R2";
            DataSeries r1 = (2d * pivot) - low;
            r1.Description = "R1";

            // With the same numbers: S1 = 200 - 110 = 90, S2 = 100 - 20 = 80, and S3 = 90 - 2*10 =
            // 70.
            DataSeries s1 = (2d * pivot) - high;
            s1.Description = "S1";
            DataSeries s2 = pivot - (high - low);
            s2.Description = "S2";
            DataSeries s3 = low - 2d * (high - pivot);
            s3.Description = "S3";

            // This tests Chart.Bars, not the local bars, which may now be the daily series. Only
            // intraday charts need BarScaleConverter.Synchronize to map the daily-derived series
            // onto the chart's own bars.
            if (Chart.Bars.Scale == BarScaleType.Intraday)
            {
                // The >> 1 step is taken on the daily series before synchronizing, so it applies
                // to daily data, not to the intraday bars.
                pivot = BarScaleConverter.Synchronize(pivot >> 1, Chart.Bars);
                s1 = BarScaleConverter.Synchronize(s1 >> 1, Chart.Bars);
                s2 = BarScaleConverter.Synchronize(s2 >> 1, Chart.Bars);
                s3 = BarScaleConverter.Synchronize(s3 >> 1, Chart.Bars);
                r1 = BarScaleConverter.Synchronize(r1 >> 1, Chart.Bars);
                r2 = BarScaleConverter.Synchronize(r2 >> 1, Chart.Bars);
                r3 = BarScaleConverter.Synchronize(r3 >> 1, Chart.Bars);
            }
            else
            {
                pivot = pivot >> 1; // For showing pivot for today
                s1 = s1 >> 1;
                s2 = s2 >> 1;
                s3 = s3 >> 1;
                r1 = r1 >> 1;
                r2 = r2 >> 1;
                r3 = r3 >> 1;
            }

            // Every earlier bar is overwritten with the last bar's value, so each line is flat at
            // the latest levels. With 100 bars, indexes 98 down to 0 take the value at 99; with
            // zero or one bar the loop does not run.
            int last_bar_indx = (int)Chart.Bars.Count - 1;
            for (int i = last_bar_indx - 1; i >= 0; --i)
            {
                    pivot[i] = pivot[last_bar_indx];
                    s1[i] = s1[last_bar_indx];
                    s2[i] = s2[last_bar_indx];
                    s3[i] = s3[last_bar_indx];
                    r1[i] = r1[last_bar_indx];
                    r2[i] = r2[last_bar_indx];
                    r3[i] = r3[last_bar_indx];
            }

            // The series are cached after flattening, so the stored series hold the flat values.
            // The keys match the Description strings set above.
            Chart.Bars.Cache["PPResSup"] = pivot;
            Chart.Bars.Cache["S1"] = s1;
            Chart.Bars.Cache["S2"] = s2;
            Chart.Bars.Cache["S3"] = s3;
            Chart.Bars.Cache["R1"] = r1;
            Chart.Bars.Cache["R2"] = r2;
            Chart.Bars.Cache["R3"] = r3;

            // The pivot series is left as it is; only the six support and resistance lines have
            // their labels suppressed.
            r1.SuppressLabels = true;
            r2.SuppressLabels = true;
            r3.SuppressLabels = true;
            s1.SuppressLabels = true;
            s2.SuppressLabels = true;
            s3.SuppressLabels = true;

            // PlotIndicator reads the series by index in exactly this order: pivot, then S1 to S3,
            // then R1 to R3.
            descriptor.Indicators.Add(pivot);
            descriptor.Indicators.Add(s1);
            descriptor.Indicators.Add(s2);
            descriptor.Indicators.Add(s3);
            descriptor.Indicators.Add(r1);
            descriptor.Indicators.Add(r2);
            descriptor.Indicators.Add(r3);
        }

        public override void PlotIndicator(IndicatorDescriptor indDesc)
        {
            DataSeries ds = indDesc.Indicators[0];
            // All lines go on the chart's first pane rather than a new one, and they share the
            // width in parameter 3 and the style in parameter 4.
            _target = Chart.Panes[0];
            _pivot = new LineSeriesStyle(ds, Chart, _target, true);
            _pivot.Color = (Color)indDesc.Parameters[0];
            _pivot.Width = Convert.ToInt32(indDesc.Parameters[3]);
            _pivot.LineStyle = (LineStyleType)indDesc.Parameters[4];
            // Only the pivot is plotted through PlotIndicator with the descriptor; the other six
            // are added with Plot and no descriptor.
            _target.PlotIndicator(_pivot, indDesc, true);

            ds = indDesc.Indicators[1];
            _s1 = new LineSeriesStyle(ds, Chart, _target, true);
            // Indexes 1 to 3 are supports and take the support color in parameter 1.
            _s1.Color = (Color)indDesc.Parameters[1];
            _s1.Width = Convert.ToInt32(indDesc.Parameters[3]);
            _s1.LineStyle = (LineStyleType)indDesc.Parameters[4];
            _target.Plot(_s1);

            ds = indDesc.Indicators[2];
            _s2 = new LineSeriesStyle(ds, Chart, _target, true);
            _s2.Color = (Color)indDesc.Parameters[1];
            _s2.Width = Convert.ToInt32(indDesc.Parameters[3]);
            _s2.LineStyle = (LineStyleType)indDesc.Parameters[4];
            _target.Plot(_s2);

            ds = indDesc.Indicators[3];
            _s3 = new LineSeriesStyle(ds, Chart, _target, true);
            _s3.Color = (Color)indDesc.Parameters[1];
            _s3.Width = Convert.ToInt32(indDesc.Parameters[3]);
            _s3.LineStyle = (LineStyleType)indDesc.Parameters[4];
            _target.Plot(_s3);

            ds = indDesc.Indicators[4];
            _r1 = new LineSeriesStyle(ds, Chart, _target, true);
            // Indexes 4 to 6 are resistances and take the resistance color in parameter 2.
            _r1.Color = (Color)indDesc.Parameters[2];
            _r1.Width = Convert.ToInt32(indDesc.Parameters[3]);
            _r1.LineStyle = (LineStyleType)indDesc.Parameters[4];
            _target.Plot(_r1);

            ds = indDesc.Indicators[5];
            _r2 = new LineSeriesStyle(ds, Chart, _target, true);
            _r2.Color = (Color)indDesc.Parameters[2];
            _r2.Width = Convert.ToInt32(indDesc.Parameters[3]);
            _r2.LineStyle = (LineStyleType)indDesc.Parameters[4];
            _target.Plot(_r2);

            ds = indDesc.Indicators[6];
            _r3 = new LineSeriesStyle(ds, Chart, _target, true);
            _r3.Color = (Color)indDesc.Parameters[2];
            _r3.Width = Convert.ToInt32(indDesc.Parameters[3]);
            _r3.LineStyle = (LineStyleType)indDesc.Parameters[4];
            _target.Plot(_r3);
        }

        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            // Each style is checked on its own, so lines that were never created are skipped; the
            // pane is released only after all seven.
            if (_target != null)
            {
                if (_pivot != null)
                {
                    _target.RemovePlot(_pivot);
                    _pivot = null;
                }
                if (_s1 != null)
                {
                    _target.RemovePlot(_s1);
                    _s1 = null;
                }
                if (_s2 != null)
                {
                    _target.RemovePlot(_s2);
                    _s2 = null;
                }
                if (_s3 != null)
                {
                    _target.RemovePlot(_s3);
                    _s3 = null;
                }
                if (_r1 != null)
                {
                    _target.RemovePlot(_r1);
                    _r1 = null;
                }
                if (_r2 != null)
                {
                    _target.RemovePlot(_r2);
                    _r2 = null;
                }
                if (_r3 != null)
                {
                    _target.RemovePlot(_r3);
                    _r3 = null;
                }
                _target = null;
            }
        }
        #endregion
    }
}
