/*
 * Maps strictly positive values onto pixel heights on a base-10 logarithmic scale, with larger
 * values toward y = 0, and maps pixels back to values. No factor is cached: ScaleFactor is
 * recomputed from Height and the bounds on every conversion. SetMinMax and Height changes
 * therefore only raise ScaleChanged. When the axis cannot be used, conversions throw instead of
 * returning a neutral value; the exceptions are ConvertToY at zero height and ConvertToValue on a
 * collapsed range.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Models
{
    public class LogYAxis : DependencyObject, IYAxis
    {
        private double _minimum;
        private double _maximum;

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(LogYAxis),
            new PropertyMetadata(0.0, HeightPropertyChangedCallback));

        public event EventHandler ScaleChanged;

        public double Minimum
        {
            get { return _minimum; }
        }

        public double Maximum
        {
            get { return _maximum; }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        private static void HeightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LogYAxis axis = d as LogYAxis;
            axis.RaiseScaleChanged();
        }

        public void SetMinMax(double min, double max)
        {
            // Both bounds must be positive because their logarithms are taken.
            if (min > max || min <= 0.0 || max <= 0.0)
                throw new ArgumentOutOfRangeException();
            if (_maximum != max || _minimum != min)
            {
                _minimum = min;
                _maximum = max;
                RaiseScaleChanged();
            }
        }

        /// <summary>
        /// Pixels per decade. With min 1, max 100 and Height 200, the log10 span is 2, which gives
        /// 100.
        /// </summary>
        private double ScaleFactor
        {
            get
            {
                return Height / (Math.Log10(_maximum) - Math.Log10(_minimum));
            }
        }

        public double ConvertToY(double value)
        {
            if (Height == 0)
                return 0.0;
            if (!(value > 0.0) || double.IsPositiveInfinity(value))
                throw new ArgumentOutOfRangeException();
            // With those settings, value 10 maps to 200 − (1 − 0)·100 = 100, halfway up, because
            // every decade takes the same height.
            if (IsAvailable)
                return Height - (Math.Log10(value) - Math.Log10(_minimum)) * ScaleFactor;
            else
                throw new InvalidOperationException();
        }

        public double ConvertToValue(double y)
        {
            // A collapsed range returns the bound directly, before y or Height is checked.
            if (_minimum == _maximum)
                return _minimum;

            if (double.IsInfinity(y) || double.IsNaN(y))
                throw new ArgumentOutOfRangeException();

            if (IsAvailable)
            {
                // Reverses ConvertToY in log space: y 100 gives (200 − 100)/100 + 0 = 1, and 10^1
                // = 10.
                double v = (Height - y) / ScaleFactor + Math.Log10(_minimum);
                double value = Math.Pow(10, v);
                return value;
            }
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Requires a non-empty positive range and a positive height, which keeps ScaleFactor
        /// finite and nonzero.
        /// </summary>
        private bool IsAvailable
        {
            get { return _maximum > _minimum && _minimum > 0.0 && Height > 0.0; }
        }

        public IList<double> CalculateTicks(IYAxisTickCalculator calculator)
        {
            // A null calculator throws here, whereas the linear axis returns an empty list.
            if (calculator == null)
                throw new ArgumentNullException();
            return calculator.CalculateTicks(this);
        }

        private void RaiseScaleChanged()
        {
            EventHandler handler = ScaleChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
