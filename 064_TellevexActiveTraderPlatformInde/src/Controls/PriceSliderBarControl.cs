using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The vertical price scale of Trade Armor's price slider. Its range comes from the snap points
    /// (high and low price); it is cut into labelled sections of prices, and the price slider places
    /// orders, alerts and indicators on it by LogicalHeight, BottomPrice and PriceDifference. It also
    /// gives the unrealized gain or loss of the position at the last price.
    /// </summary>
    public class PriceSliderBarControl : Control
    {
        /// <summary>Number of price sections the range is cut into.</summary>
        private const int SectionCount = 10;

        public static readonly DependencyProperty LastPriceProperty =
            DependencyProperty.Register("LastPrice", typeof(decimal), typeof(PriceSliderBarControl),
                                        new PropertyMetadata(0m, OnPositionValueChanged));

        public static readonly DependencyProperty AveragePriceProperty =
            DependencyProperty.Register("AveragePrice", typeof(decimal), typeof(PriceSliderBarControl),
                                        new PropertyMetadata(0m, OnPositionValueChanged));

        public static readonly DependencyProperty PositionTypeProperty =
            DependencyProperty.Register("PositionType", typeof(string), typeof(PriceSliderBarControl),
                                        new PropertyMetadata(null, OnPositionValueChanged));

        public static readonly DependencyProperty SnapPointsProperty =
            DependencyProperty.Register("SnapPoints", typeof(PriceSliderBarSnapPoints), typeof(PriceSliderBarControl),
                                        new PropertyMetadata(null, OnSnapPointsChanged));

        public static readonly DependencyProperty UnrealizedGainLossProperty =
            DependencyProperty.Register("UnrealizedGainLoss", typeof(decimal), typeof(PriceSliderBarControl),
                                        new PropertyMetadata(0m));

        private readonly ObservableCollection<PriceSliderBarSection> _sections = new ObservableCollection<PriceSliderBarSection>();

        public PriceSliderBarControl()
        {
            DefaultHeight = 400;
        }

        public decimal LastPrice
        {
            get { return (decimal)GetValue(LastPriceProperty); }
            set { SetValue(LastPriceProperty, value); }
        }

        public decimal AveragePrice
        {
            get { return (decimal)GetValue(AveragePriceProperty); }
            set { SetValue(AveragePriceProperty, value); }
        }

        /// <summary>"Long" or "Short": the side of the position whose gain or loss the bar shows.</summary>
        public string PositionType
        {
            get { return (string)GetValue(PositionTypeProperty); }
            set { SetValue(PositionTypeProperty, value); }
        }

        public PriceSliderBarSnapPoints SnapPoints
        {
            get { return (PriceSliderBarSnapPoints)GetValue(SnapPointsProperty); }
            set { SetValue(SnapPointsProperty, value); }
        }

        /// <summary>Gain (positive) or loss per share of the position at the last price.</summary>
        public decimal UnrealizedGainLoss
        {
            get { return (decimal)GetValue(UnrealizedGainLossProperty); }
            private set { SetValue(UnrealizedGainLossProperty, value); }
        }

        public ObservableCollection<PriceSliderBarSection> Sections
        {
            get { return _sections; }
        }

        public double TopPrice { get; private set; }

        public double BottomPrice { get; private set; }

        public double PriceDifference
        {
            get { return TopPrice - BottomPrice; }
        }

        /// <summary>The height used before the bar has been laid out.</summary>
        public double DefaultHeight { get; set; }

        /// <summary>The height prices are placed on: the laid-out height, else the set one, else DefaultHeight.</summary>
        public double LogicalHeight
        {
            get
            {
                if (ActualHeight > 0)
                {
                    return ActualHeight;
                }

                return !double.IsNaN(Height) && Height > 0 ? Height : DefaultHeight;
            }
        }

        public bool PriceSliderBarSectionsExist
        {
            get { return _sections.Count > 0; }
        }

        /// <summary>
        /// Works out the gain or loss per share from the last and average price; a short position
        /// gains when the price falls.
        /// </summary>
        public void UpdateUnrealizedGainLoss()
        {
            if (AveragePrice == 0)
            {
                UnrealizedGainLoss = 0;
                return;
            }

            var difference = LastPrice - AveragePrice;
            UnrealizedGainLoss = string.Equals(PositionType, "Short", StringComparison.OrdinalIgnoreCase) ? -difference : difference;
        }

        private static void OnPositionValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PriceSliderBarControl)d).UpdateUnrealizedGainLoss();
        }

        private static void OnSnapPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PriceSliderBarControl)d).BuildSections();
        }

        /// <summary>
        /// Sets the range from the snap points and cuts it into sections, each labelled with its top price.
        /// </summary>
        private void BuildSections()
        {
            _sections.Clear();
            var snapPoints = SnapPoints;
            if (snapPoints == null || snapPoints.HighPrice <= snapPoints.LowPrice)
            {
                TopPrice = BottomPrice = 0;
                return;
            }

            TopPrice = snapPoints.HighPrice;
            BottomPrice = snapPoints.LowPrice;
            var step = PriceDifference / SectionCount;
            for (var i = 0; i < SectionCount; i++)
            {
                var sectionTop = TopPrice - (i * step);
                var section = new PriceSliderBarSection { PriceLabel = sectionTop.ToString("#,0.00") };
                section.Prices.Add(new PriceSliderBarPrice { Price = sectionTop.ToString("#,0.00") });
                section.Prices.Add(new PriceSliderBarPrice { Price = (sectionTop - (step / 2)).ToString("#,0.00") });
                _sections.Add(section);
            }
        }
    }
}
