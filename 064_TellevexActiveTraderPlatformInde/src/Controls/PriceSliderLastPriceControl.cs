/*
 * Defines a templated WPF control that holds a LastPrice dependency property defaulting to 0. It
 * gets its position offset from PriceSliderPositionManager, the same way the indicator control
 * does.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class PriceSliderLastPriceControl : Control, IPriceSliderPosition
    {
        public static readonly DependencyProperty LastPriceProperty = DependencyProperty.Register("LastPrice",
            typeof (double),
            typeof (PriceSliderLastPriceControl), new PropertyMetadata(0.0));

        static PriceSliderLastPriceControl()
        {
            // Makes WPF resolve this type's own theme style and template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (PriceSliderLastPriceControl),
                new FrameworkPropertyMetadata(typeof (PriceSliderLastPriceControl)));
        }

        
        public double LastPrice
        {
            get { return (double) GetValue(LastPriceProperty); }
            set { SetValue(LastPriceProperty, value); }
        }

        public double PositionIndicatorOffset
        {
            // Recomputed on each read by passing this control to the shared position manager.
            get { return PriceSliderPositionManager.CalculatePositionIndicatorOffset(this); }
        }
    }
}
