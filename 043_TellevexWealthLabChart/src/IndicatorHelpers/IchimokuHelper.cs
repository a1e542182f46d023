/*
 * Builds an Ichimoku Cloud and draws it on the pane that holds its price series.
 * GenerateIndicators first raises the chart's synthetic bars to at least 26 and caps each price
 * series at the real bar count. It then adds five series in a fixed order: tenkan, kijun, chiku
 * span, Senkou A and Senkou B. PlotIndicator reads them back by those indexes, drawing the first
 * three as lines and the last two as one filled band. The style fields and TargetPane are set by
 * PlotIndicator and cleared by RemovePlot, while RemoveIndicator undoes the synthetic bars.
 */
using System;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
    public class IchimokuHelper : IndicatorHelper
    {
        /// <summary>
        /// Defaults line up by index with the labels and types below: six colors (0 tenkan, 1
        /// kijun, 2 chiku, 3 Senkou A, 4 Senkou B, 5 cloud fill), then a thickness and a line style
        /// that every line shares.
        /// </summary>
        private readonly object[] _paramDefaults = new object[]
        {
            ColorComboBox.Blue, ColorComboBox.Red, ColorComboBox.Yellow, ColorComboBox.Pink
            , ColorComboBox.DarkGray, ColorComboBox.DarkGray, 1, LineStyleType.Solid
        };

        private readonly string[] _paramLabels = new string[]
        {
            "Tenkan Line", "Kijun Line", "Chiku Span", "Senkou A", "Senkou B", "Cloud"
            , "Line Thickness", "Line Style"
        };

        private readonly ParameterType[] _paramTypes = new ParameterType[]
        {
            ParameterType.Color, ParameterType.Color , ParameterType.Color, ParameterType.Color, ParameterType.Color, ParameterType.Color
            , ParameterType.Int, ParameterType.LineStyle
        };

        /// <summary>
        /// Styles are created by PlotIndicator and kept so RemovePlot can take each one off
        /// TargetPane; each is null while nothing is plotted.
        /// </summary>
        private LineSeriesStyle _tenKanLine;
        private LineSeriesStyle _kiJunLine;
        private LineSeriesStyle _chiKuLine;
        private DualSeriesStyle _cloud;

        /// <summary>
        /// Pane found from the tenkan series; every style is plotted on it and later removed from
        /// it.
        /// </summary>
        private ChartPane TargetPane { get; set; }

        public override void GenerateIndicators(IndicatorDescriptor descriptor)
        {
            // Raises the synthetic bar count to at least 26, the same count as the 26-bar shift
            // used below, so 10 becomes 26 while 40 stays 40.
            int shift = this.Chart.Bars.SyntheticBars < 26 ? 26 : this.Chart.Bars.SyntheticBars;

            this.Chart.Bars.SyntheticBars = shift;
            var bars = this.Chart.Bars;
            // Each price series stops at the last index counted by CountActual, so the synthetic
            // bars are not read as price data.
            bars.Open.LastValidBar = this.Chart.Bars.CountActual - 1;
            bars.High.LastValidBar = this.Chart.Bars.CountActual - 1;
            bars.Low.LastValidBar = this.Chart.Bars.CountActual - 1;
            bars.Close.LastValidBar = this.Chart.Bars.CountActual - 1;

            // Lengths are fixed here; the descriptor's parameters hold only colors, thickness and
            // style.
            var tenkanLength = 9;
            var kijunLength = 26;
            var senkouBLength = 52;

            // tenkan line = (highest[9 periods] + lowest[9 periods]) / 2
            var htenkan = Highest.Series(bars.High, tenkanLength);
            // Midpoint of the 9-bar range: with a highest high of 110 and a lowest low of 100,
            // tenkan is 105.
            var ltenkan = Lowest.Series(bars.Low, tenkanLength);
            DataSeries tenkan = (htenkan + ltenkan) / 2;
            // Only this first series gets a description, and its valid-bar range is copied from
            // the 9-bar highest series.
            tenkan.Description = "Ichimoku Cloud";
            tenkan.FirstValidBar = htenkan.FirstValidBar;
            tenkan.LastValidBar = htenkan.LastValidBar;
            descriptor.Indicators.Add(tenkan);

            // kijun line = (highest[26 periods] + lowest[26 periods]) / 2
            var hkijun = Highest.Series(bars.High, kijunLength);
            var lkijun = Lowest.Series(bars.Low, kijunLength);
            DataSeries kijun = (hkijun + lkijun) / 2;
            kijun.FirstValidBar = hkijun.FirstValidBar;
            kijun.LastValidBar = hkijun.LastValidBar;
            descriptor.Indicators.Add(kijun);

            // chiku span = close[0] moment forward 26 bars
            DataSeries chikuSpan = Sma.Series(bars.Close, 1) << kijunLength;
            descriptor.Indicators.Add(chikuSpan);

            // senkou a = (kijun line + tenkan line) / 2 moment forward 26 bars
            DataSeries senkouA = (tenkan + kijun) / 2 >> kijunLength;
            descriptor.Indicators.Add(senkouA);

            // senkou b = (highest[52 periods] + lowest[52 periods]) / 2 moment forward 26 bars
            var hsenkouB = Highest.Series(bars.High, senkouBLength);
            var lsenkouB = Lowest.Series(bars.Low, senkouBLength);
            // Same midpoint formula over 52 bars, shifted by 26 bars like Senkou A, and added last
            // at index 4.
            DataSeries senkouB = (hsenkouB + lsenkouB) / 2 >> kijunLength;
            descriptor.Indicators.Add(senkouB);
        }

        public override void PlotIndicator(IndicatorDescriptor descriptor)
        {
            // Indicator indexes follow the order in which GenerateIndicators added the series;
            // parameters 6 (thickness) and 7 (style) apply to every line.
            var tenkan = descriptor.Indicators[0];
            TargetPane = FindTargetPane(tenkan);
            _tenKanLine = new LineSeriesStyle(tenkan, this.Chart, TargetPane);
            _tenKanLine.Color = (Color)descriptor.Parameters[0];
            _tenKanLine.Width = Convert.ToInt32(descriptor.Parameters[6]);
            _tenKanLine.LineStyle = (LineStyleType)descriptor.Parameters[7];
            TargetPane.PlotIndicator(_tenKanLine, descriptor);

            var kiJun = descriptor.Indicators[1];
            _kiJunLine = new LineSeriesStyle(kiJun, this.Chart, TargetPane);
            _kiJunLine.Color = (Color)descriptor.Parameters[1];
            _kiJunLine.Width = Convert.ToInt32(descriptor.Parameters[6]);
            _kiJunLine.LineStyle = (LineStyleType)descriptor.Parameters[7];
            TargetPane.PlotIndicator(_kiJunLine, descriptor);

            var chiKu = descriptor.Indicators[2];
            _chiKuLine = new LineSeriesStyle(chiKu, this.Chart, TargetPane);
            _chiKuLine.Color = (Color)descriptor.Parameters[2];
            _chiKuLine.Width = Convert.ToInt32(descriptor.Parameters[6]);
            _chiKuLine.LineStyle = (LineStyleType)descriptor.Parameters[7];
            TargetPane.PlotIndicator(_chiKuLine, descriptor);

            var senkouA = descriptor.Indicators[3];
            var senkouB = descriptor.Indicators[4];

            // Senkou A and Senkou B become the two edges of one filled style; parameter 5 sets the
            // fill color, and parameters 3 and 4 set the edge colors.
            _cloud = new DualSeriesStyle(senkouA, senkouB, this.Chart, TargetPane);
            _cloud.Color = (Color)descriptor.Parameters[5];
            _cloud.LineSeriesStyle1.Color = (Color)descriptor.Parameters[3];
            _cloud.LineSeriesStyle2.Color = (Color)descriptor.Parameters[4];
            _cloud.Width = Convert.ToInt32(descriptor.Parameters[6]);
            _cloud.LineSeriesStyle1.LineStyle = (LineStyleType)descriptor.Parameters[7];
            _cloud.LineSeriesStyle2.LineStyle = (LineStyleType)descriptor.Parameters[7];
            // The fill uses the cloud color at alpha 64 of 255, about a quarter opaque; brush
            // Opacity is 1, so only that alpha controls the shading.
            _cloud.FillBrush = new SolidColorBrush(Color.FromArgb(64, _cloud.Color.R, _cloud.Color.G, _cloud.Color.B));
            _cloud.FillBrush.Opacity = 1;
            TargetPane.PlotIndicator(_cloud, descriptor);
        }

        /// <summary>
        /// Removes the synthetic bars that GenerateIndicators added before the base class removes
        /// the indicator.
        /// </summary>
        public override void RemoveIndicator(IndicatorDescriptor indDesc)
        {
            RemoveSyntheticBars();
            base.RemoveIndicator(indDesc);
        }

        /// <summary>
        /// Base cleanup runs first; each style is removed only if present and then nulled, so a
        /// second call finds TargetPane null and returns at once.
        /// </summary>
        public override void RemovePlot(IndicatorDescriptor indDesc)
        {
            base.RemovePlot(indDesc);
            if (TargetPane == null)
            {
                return;
            }

            if (_chiKuLine != null)
            {
                TargetPane.RemovePlot(_chiKuLine);
                _chiKuLine = null;
            }

            if (_cloud != null)
            {
                TargetPane.RemovePlot(_cloud);
                _cloud = null;
            }

            if (_kiJunLine != null)
            {
                TargetPane.RemovePlot(_kiJunLine);
                _kiJunLine = null;
            }

            if (_tenKanLine != null)
            {
                TargetPane.RemovePlot(_tenKanLine);
                _tenKanLine = null;
            }

            TargetPane = null;
        }

        /// <summary>
        /// Returns the friendly name. This name is typically used in the GUI
        /// when showing the list of available indicators for the user to select.
        /// </summary>
        /// <value>A display-able string..</value>
        public override string FriendlyName => "Ichimoku Cloud - IC";

        /// <summary>
        /// This read-only Boolean should return true if the indicator is of the DualStyle type.
        /// </summary>
        public override bool DualStyle => true;

        /// <summary>
        /// Names for the two parts of this dual-style indicator, matching the first two series
        /// GenerateIndicators adds.
        /// </summary>
        public override string DualFirstName => @"tenkan";

        public override string DualSecondName => @"kijun";

        /// <summary>
        /// Returns the list of ParameterType for each member variable that makes up the indicator/overlay expression.
        /// </summary>
        /// <value>Type ParameterType[].</value>
        public override ParameterType[] ParameterTypes => _paramTypes;

        /// <summary>
        /// Overriding this method to define labels that are more about the actual meaning of the parameter and
        /// less about the data type of the parameter (we still have the ParameterType enum for that purpose)
        /// </summary>
        /// <value>Type string[].</value>
        public override string[] ParameterLabels => _paramLabels;

        /// <summary>
        /// Returns an object array defining the default values for Parameters
        /// </summary>
        /// <value>Type object[].</value>
        public override object[] ParamDefaults => _paramDefaults;
    }
}
