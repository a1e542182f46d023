/*
 * Widens the range a numeric x-axis computes so both ends fall on whole tick increments. It then
 * sets the chart's window so only the range first computed is shown, which lines the grid up with
 * the plot edges. A zero-width range is first stretched by NormalizeMaximumValue. After each
 * viewport change, the axis raises ViewportRectChanged.
 */
using System;
using Infragistics.Controls.Charts;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATNumericXAxis : NumericXAxis
    {
        /// <summary>
        /// Raised with empty event args, after the base class has handled a viewport change.
        /// </summary>
        public event EventHandler ViewportRectChanged;

        protected override void CalculateRange(NumericAxisBase target, double minimumValue, double maximumValue, bool isLogarithmic, int logarithmBase, out double actualMinimumValue, out double actualMaximumValue)
        {
            double calculatedMinimumValue;
            double calculatedMaximumValue;
            base.CalculateRange(target, minimumValue, maximumValue, isLogarithmic, logarithmBase, out calculatedMinimumValue, out calculatedMaximumValue);  
            if (Math.Abs(calculatedMaximumValue - calculatedMinimumValue) < double.Epsilon)             
            {
                calculatedMaximumValue = NormalizeMaximumValue(calculatedMinimumValue);
            }
            actualMaximumValue = calculatedMaximumValue;
            actualMinimumValue = calculatedMinimumValue;
            if (base.ActualTickmarkValues is NumericAxisTickmarkValues values)
            {
                double increment = values.CalculateIncrement(calculatedMinimumValue, calculatedMaximumValue, this.ActualWidth);
                if (increment > double.Epsilon)
                {
                    // Rounds the maximum up to the next increment unless it already sits on one.
                    // Example: with min 3, max 17 and increment 5, 17 % 5 is 2, so the maximum
                    // becomes (3 + 1) × 5 = 20 and the minimum becomes floor(0.6) × 5 = 0.
                    int modPlus = Math.Abs(calculatedMaximumValue % increment) < double.Epsilon ? 0 : 1;
                    actualMaximumValue = (Math.Floor(calculatedMaximumValue / increment) + modPlus) * increment;
                    actualMinimumValue = Math.Floor(calculatedMinimumValue / increment) * increment;

                    if (!double.IsNaN(calculatedMinimumValue) && !double.IsNaN(calculatedMaximumValue))
                    {
                        this.UpdateViewport(actualMinimumValue, actualMaximumValue, calculatedMinimumValue, calculatedMaximumValue);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a maximum above minValue: 0 becomes 10 and 5 becomes 5.5. A negative value is
        /// divided rather than multiplied, so -5 becomes about -4.55, which is still greater.
        /// </summary>
        private double NormalizeMaximumValue(double minValue)
        {
            if (Math.Abs(minValue)< double.Epsilon)
            {
                return minValue + 10;
            }
            else if (minValue < 0)
            {
                return minValue / 1.1;
            }

            return minValue * 1.1;
        }

        protected override void ViewportChangedOverride(Rect oldRect, Rect newRect)
        {
            base.ViewportChangedOverride(oldRect, newRect);
            if (this.ViewportRectChanged != null)
            {
                this.ViewportRectChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Maps the original range into the widened one as a fractional window. For 3..17 inside
        /// 0..20, the width is 20, the scale is 14 / 20 = 0.7 and the offset is 3 / 20 = 0.15,
        /// giving the window (0.15, 0, 0.7, 1) with the full height kept.
        /// </summary>
        private void UpdateViewport(double actualMin, double actualMax, double min, double max)
        {
            var width = actualMax - actualMin;
            if (width > double.Epsilon)
            {
                var scale = (max - min) / width;
                var offset = (min - actualMin) / width;
                this.SeriesViewer.WindowRect = new Rect(offset, 0, scale, 1);
            }
        }
    }
}
