/*
 * Maps values in the range [Minimum, Maximum] linearly onto pixel heights and back, with larger
 * values nearer y = 0 at the top. Height is a WPF dependency property. Both its change callback
 * and SetMinMax recompute the cached pixels-per-unit factor and then raise ScaleChanged, so
 * listeners read a current factor. Tick placement is handed to whatever calculator is passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Models
{
    public class LinearYAxis : DependencyObject, IYAxis
    {
        private double _minimum;
        private double _maximum;

        /// <summary>
        /// Pixels per value unit: Height / (Maximum − Minimum). It is zero when the range is empty.
        /// </summary>
        private double _scaleFactorY;

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(LinearYAxis),
            new PropertyMetadata(0.0, OnHeightChanged));

        public LinearYAxis()
        {
            _minimum = 0.0;
            _maximum = 0.0;
            _scaleFactorY = 0.0;
            Height = 0.0;
        }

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

        private static void OnHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var yAxis = d as LinearYAxis;
            if ((double)e.NewValue < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            yAxis.OnScaleChanged();
        }

        private void OnScaleChanged()
        {
            CalculateScaleFactorY();
            RaiseScaleChanged();
        }

        public void SetMinMax(double min, double max)
        {
            if (min > max)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Calling again with the same bounds does nothing and raises no event.
            if (_maximum != max || _minimum != min)
            {
                _minimum = min;
                _maximum = max;

                OnScaleChanged();
            }
        }

        public double ConvertToY(double value)
        {
            // A flat range or zero height returns 0 instead of dividing by zero. Example: min 10,
            // max 20 and Height 200 give a factor of 20, so 15 maps to 200 − 5·20 = 100 (the
            // middle) and 20 maps to 0 (the top).
            if (_maximum != _minimum && Height > 0.0)
            {
                return Height - (value - _minimum) * _scaleFactorY;
            }
            else
                return 0.0;
        }

        public double ConvertToValue(double y)
        {
            if (_maximum != _minimum && Height > 0.0 && _scaleFactorY != 0.0)
            {
                // Inverts ConvertToY. With the example above, y 100 gives (200 − 100)/20 + 10 =
                // 15.
                return (Height - y) / _scaleFactorY + _minimum;
            }
            return 0.0;
        }

        public event EventHandler ScaleChanged;

        public IList<double> CalculateTicks(IYAxisTickCalculator calculator)
        {
            if (calculator != null)
                return calculator.CalculateTicks(this);
            // With no calculator the result is an empty list, not null.
            return new List<double>();
        }

        private void RaiseScaleChanged()
        {
            EventHandler handler = ScaleChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void CalculateScaleFactorY()
        {
            if (_maximum == _minimum)
            {
                _scaleFactorY = 0.0;
                return;
            }

            _scaleFactorY = Height / (_maximum - _minimum);
            return;
        }
    }
}
