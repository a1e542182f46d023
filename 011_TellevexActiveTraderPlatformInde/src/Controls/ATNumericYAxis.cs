/*
 * Extends a numeric y-axis to work out how much of the axis lies below zero and whether the range
 * spans zero at all. It exposes both as dependency properties, next to two brush properties for
 * styles and bindings. The values are recomputed when the actual minimum or maximum changes and
 * after every layout pass. The computed range is also padded so the data keeps 20 pixels of room
 * at the top and bottom.
 */
using Infragistics.Controls.Charts;
using System;
using System.Windows;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATNumericYAxis : NumericYAxis
    {
        public static readonly DependencyProperty NegativeAxisHeightProperty = DependencyProperty.Register("NegativeAxisHeight", typeof(double), typeof(ATNumericYAxis), new PropertyMetadata((double)0.0));
        public static readonly DependencyProperty ShowNegativeAxisProperty = DependencyProperty.Register("ShowNegativeAxis", typeof(bool), typeof(ATNumericYAxis), new PropertyMetadata(false));
        public static readonly DependencyProperty BreakEvenLineBrushProperty = DependencyProperty.Register("BreakEvenLineBrush", typeof(System.Windows.Media.Brush), typeof(ATNumericYAxis), new PropertyMetadata(null));
        public static readonly DependencyProperty NegativeAxisOverlayBrushProperty = DependencyProperty.Register("NegativeAxisOverlayBrush", typeof(Brush), typeof(ATNumericYAxis), new PropertyMetadata(null));

        public ATNumericYAxis()
        {
            this.DefaultStyleKey = typeof(ATNumericYAxis);
            // A layout pass can resize the viewport without changing the range, so the negative
            // height is recomputed then as well.
            LayoutUpdated += new EventHandler(OnLayoutUpdated);
        }

        protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {
            // Only changes to the actual range trigger a recomputation, and it runs before the
            // base handling.
            switch (propertyName)
            {
                case "ActualMaximumValue":
                case "ActualMinimumValue":
                    UpdateNegativeAxisHeight();
                    break;
                default:
                    break;
            }

            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            UpdateNegativeAxisHeight();
        }

        /// <summary>
        /// Needs the owning chart; without one, the current values are left unchanged.
        /// </summary>
        private void UpdateNegativeAxisHeight()
        {
            if (this.SeriesViewer == null)
            {
                return;
            }
            var zeroHeight = this.SeriesViewer.ViewportRect.Height - this.ScaleValue(0);
            // The negative area is shown only for a finite, non-empty range with its minimum below
            // zero and its maximum above it, such as -50..100. A range of 0..100 or -50..-10
            // resets the height to 0 and hides it.
            if (!double.IsInfinity(this.ActualMaximumValue) && !double.IsInfinity(this.ActualMinimumValue) && !double.IsNaN(zeroHeight)
                && this.ActualMaximumValue - this.ActualMinimumValue > 0 && this.ActualMinimumValue < 0 && this.ActualMaximumValue > 0)
            {
                this.NegativeAxisHeight = zeroHeight;
                this.ShowNegativeAxis = true;
            }
            else
            {
                this.NegativeAxisHeight = 0;
                this.ShowNegativeAxis = false;
            }
        }

        /// <summary>
        /// Only UpdateNegativeAxisHeight in this class sets this value.
        /// </summary>
        public double NegativeAxisHeight
        {
            get
            {
                return (double)GetValue(NegativeAxisHeightProperty);
            }
            private set
            {
                this.SetValue(NegativeAxisHeightProperty, value);
            }
        }

        /// <summary>
        /// The setter is public, but every recomputation overwrites whatever was set.
        /// </summary>
        public bool ShowNegativeAxis
        {
            get
            {
                return (bool)GetValue(ShowNegativeAxisProperty);
            }
            set
            {
                this.SetValue(ShowNegativeAxisProperty, value);
            }
        }

        /// <summary>
        /// This brush and NegativeAxisOverlayBrush are offered for styles and bindings, and both
        /// default to null.
        /// </summary>
        public Brush BreakEvenLineBrush
        {
            get
            {
                return (Brush)GetValue(BreakEvenLineBrushProperty);
            }
            set
            {
                this.SetValue(BreakEvenLineBrushProperty, value);
            }
        }

        public Brush NegativeAxisOverlayBrush
        {
            get
            {
                return (Brush)GetValue(NegativeAxisOverlayBrushProperty);
            }
            set
            {
                this.SetValue(NegativeAxisOverlayBrushProperty, value);
            }
        }
        protected override void CalculateRange(NumericAxisBase target, double minimumValue, double maximumValue, bool isLogarithmic, int logarithmBase, out double actualMin, out double actualMax)
        {
            base.CalculateRange(target, minimumValue, maximumValue, isLogarithmic, logarithmBase, out actualMin, out actualMax);
            NumericAxisTickmarkValues tickmarks = this.ActualTickmarkValues as NumericAxisTickmarkValues;

            // Widens a flat range the same way as the x-axis, so 5..5 becomes 5..5.5.
            if (Math.Abs(actualMax - actualMin) < double.Epsilon)
            {
                actualMax = NormalizeMaximumValue(actualMin);
            }
            // The pixel margin needs more than 40 pixels of height; at 40 or less, the
            // denominators below would be zero or negative.
            if (tickmarks != null && !double.IsInfinity(actualMin) && !double.IsInfinity(actualMax) && this.ActualHeight > 40)
            {
                // Adds 20 pixels' worth of value at each end. With height 140 and range 0..100,
                // the minimum becomes (0 - 100 × 20) / 100 = -20. Using that new minimum, the
                // maximum becomes -20 + 120 × 140 / 120 = 120, so 0..100 fills the middle 100
                // pixels.
                actualMin = (actualMin * this.ActualHeight - (actualMax + actualMin) * 20) / (this.ActualHeight - 40);
                actualMax = actualMin + (actualMax - actualMin) * this.ActualHeight / (this.ActualHeight - 20);

            }
        }

        private double NormalizeMaximumValue(double minValue)
        {
            if (Math.Abs(minValue) < double.Epsilon)
            {
                return minValue + 10;
            }
            else if (minValue < 0)
            {
                return minValue / 1.1;
            }

            return minValue * 1.1;
        }
    }
}
