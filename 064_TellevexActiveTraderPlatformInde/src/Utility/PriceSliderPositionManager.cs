/*
 * Computes the vertical offset for a price slider's position indicator from the height of the
 * control that implements IPriceSliderPosition.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using System;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public static class PriceSliderPositionManager
    {
        public static double CalculatePositionIndicatorOffset(IPriceSliderPosition priceSliderPosition)
        {
            if (priceSliderPosition is Control)
            {
                Control control = priceSliderPosition as Control;
                // Holds the full Height, which is halved further down; an unset (NaN) or zero
                // height returns a fixed 9 instead.
                double halfControlHeight = control.Height;
                if (double.IsNaN(halfControlHeight) || (Math.Abs(halfControlHeight - 0.0) < double.Epsilon))
                {
                    return 9;
                }
                // For example, a height of 25 gives 12.5, which is passed to RoundUp with 0
                // decimal places before converting back to double.
                var halfValue = Convert.ToDecimal(halfControlHeight / 2).RoundUp(0);
                return Convert.ToDouble(halfValue);
            }
            // Implementers that are not Controls get no offset.
            return 0.0;
        }
    }
}
