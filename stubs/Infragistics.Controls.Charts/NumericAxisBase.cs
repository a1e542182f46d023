// Stand-in for an outside library: the Infragistics WPF data chart (see SeriesViewer.cs).
using System;
using System.Windows;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// A linear numeric axis. Its range comes from MinimumValue and MaximumValue through
    /// CalculateRange, which subclasses may override to pad or snap it; ScaleValue and
    /// UnscaleValue convert between data values and pixels of the chart's viewport, taking the
    /// chart's window (zoom and pan) into account.
    /// </summary>
    public abstract class NumericAxisBase : Axis
    {
        public static readonly DependencyProperty MinimumValueProperty =
            DependencyProperty.Register("MinimumValue", typeof(double), typeof(NumericAxisBase),
                new PropertyMetadata(double.NaN, OnAxisPropertyChanged));

        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.Register("MaximumValue", typeof(double), typeof(NumericAxisBase),
                new PropertyMetadata(double.NaN, OnAxisPropertyChanged));

        public static readonly DependencyProperty TickmarkValuesProperty =
            DependencyProperty.Register("TickmarkValues", typeof(TickmarkValues), typeof(NumericAxisBase),
                new PropertyMetadata(null, OnAxisPropertyChanged));

        private double _actualMinimumValue = double.NaN;
        private double _actualMaximumValue = double.NaN;

        protected NumericAxisBase()
        {
            // The subclasses' ranges depend on the axis's own size.
            SizeChanged += (sender, e) => UpdateRange();
        }

        /// <summary>
        /// Lowest value asked for; NaN when not set.
        /// </summary>
        public double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        /// <summary>
        /// Highest value asked for; NaN when not set.
        /// </summary>
        public double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set { SetValue(MaximumValueProperty, value); }
        }

        public TickmarkValues TickmarkValues
        {
            get { return (TickmarkValues)GetValue(TickmarkValuesProperty); }
            set { SetValue(TickmarkValuesProperty, value); }
        }

        /// <summary>
        /// The tick provider in use.
        /// </summary>
        public TickmarkValues ActualTickmarkValues
        {
            get { return TickmarkValues; }
        }

        /// <summary>
        /// Low end of the range in use, as CalculateRange gave it; NaN until the axis is in a
        /// chart.
        /// </summary>
        public double ActualMinimumValue
        {
            get { return _actualMinimumValue; }
        }

        public double ActualMaximumValue
        {
            get { return _actualMaximumValue; }
        }

        internal abstract bool IsVertical { get; }

        /// <summary>
        /// Turns the asked bounds into the range in use: the bounds are kept as given, in
        /// ascending order, and a NaN bound stays NaN. On a logarithmic scale the bounds widen to
        /// whole powers of the base, and a bound of 0 or less has no place on it (NaN).
        /// </summary>
        protected virtual void CalculateRange(NumericAxisBase target, double minimumValue, double maximumValue, bool isLogarithmic, int logarithmBase, out double actualMinimumValue, out double actualMaximumValue)
        {
            actualMinimumValue = minimumValue;
            actualMaximumValue = maximumValue;
            if (actualMinimumValue > actualMaximumValue)
            {
                actualMinimumValue = maximumValue;
                actualMaximumValue = minimumValue;
            }

            if (isLogarithmic && logarithmBase > 1)
            {
                actualMinimumValue = actualMinimumValue > 0 ? Math.Pow(logarithmBase, Math.Floor(Math.Log(actualMinimumValue, logarithmBase))) : double.NaN;
                actualMaximumValue = actualMaximumValue > 0 ? Math.Pow(logarithmBase, Math.Ceiling(Math.Log(actualMaximumValue, logarithmBase))) : double.NaN;
            }
        }

        /// <summary>
        /// Pixel position of a value in the chart's viewport (from the left for a horizontal axis,
        /// from the top for a vertical one). Without a chart the axis's own size is the viewport.
        /// </summary>
        public double ScaleValue(double unscaledValue)
        {
            double offset;
            double length;
            double windowStart;
            double windowLength;
            GetScaleFrame(out offset, out length, out windowStart, out windowLength);

            var fraction = (unscaledValue - _actualMinimumValue) / (_actualMaximumValue - _actualMinimumValue);
            if (IsVertical)
            {
                // Values grow upwards, pixels downwards.
                fraction = 1 - fraction;
            }
            return offset + (fraction - windowStart) / windowLength * length;
        }

        /// <summary>
        /// The value at a pixel position; the inverse of ScaleValue.
        /// </summary>
        public double UnscaleValue(double scaledValue)
        {
            double offset;
            double length;
            double windowStart;
            double windowLength;
            GetScaleFrame(out offset, out length, out windowStart, out windowLength);

            var fraction = windowStart + (scaledValue - offset) / length * windowLength;
            if (IsVertical)
            {
                fraction = 1 - fraction;
            }
            return _actualMinimumValue + fraction * (_actualMaximumValue - _actualMinimumValue);
        }

        private void GetScaleFrame(out double offset, out double length, out double windowStart, out double windowLength)
        {
            var viewport = SeriesViewer != null ? SeriesViewer.ViewportRect : new Rect(0, 0, ActualWidth, ActualHeight);
            var window = SeriesViewer != null ? SeriesViewer.WindowRect : new Rect(0, 0, 1, 1);
            offset = IsVertical ? viewport.Top : viewport.Left;
            length = IsVertical ? viewport.Height : viewport.Width;
            windowStart = IsVertical ? window.Top : window.Left;
            windowLength = IsVertical ? window.Height : window.Width;
        }

        protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {
            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);
            switch (propertyName)
            {
                case "MinimumValue":
                case "MaximumValue":
                case "TickmarkValues":
                    UpdateRange();
                    break;
                case "ActualMinimumValue":
                case "ActualMaximumValue":
                    InitializeTickmarks();
                    break;
            }
        }

        protected override void ViewportChangedOverride(Rect oldRect, Rect newRect)
        {
            base.ViewportChangedOverride(oldRect, newRect);
            InitializeTickmarks();
        }

        internal override void OnAttached()
        {
            UpdateRange();
        }

        internal override void OnWindowChanged()
        {
            InitializeTickmarks();
        }

        /// <summary>
        /// The range is only worked out while the axis belongs to a chart: before that there is no
        /// viewport for it.
        /// </summary>
        private void UpdateRange()
        {
            if (SeriesViewer == null)
            {
                return;
            }

            double actualMinimumValue;
            double actualMaximumValue;
            CalculateRange(this, MinimumValue, MaximumValue, false, 10, out actualMinimumValue, out actualMaximumValue);

            var oldMinimum = _actualMinimumValue;
            var oldMaximum = _actualMaximumValue;
            _actualMinimumValue = actualMinimumValue;
            _actualMaximumValue = actualMaximumValue;
            if (!oldMinimum.Equals(actualMinimumValue))
            {
                RaisePropertyUpdated("ActualMinimumValue", oldMinimum, actualMinimumValue);
            }
            if (!oldMaximum.Equals(actualMaximumValue))
            {
                RaisePropertyUpdated("ActualMaximumValue", oldMaximum, actualMaximumValue);
            }
        }

        /// <summary>
        /// Hands the visible part of the range and the viewport to the tick provider, so that its
        /// values match what is in view.
        /// </summary>
        private void InitializeTickmarks()
        {
            var tickmarks = ActualTickmarkValues;
            if (tickmarks == null || SeriesViewer == null || double.IsNaN(_actualMinimumValue) || double.IsNaN(_actualMaximumValue))
            {
                return;
            }

            var viewport = SeriesViewer.ViewportRect;
            var span = _actualMaximumValue - _actualMinimumValue;
            var window = SeriesViewer.WindowRect;
            double visibleMinimum;
            double visibleMaximum;
            if (IsVertical)
            {
                visibleMinimum = _actualMinimumValue + (1 - window.Bottom) * span;
                visibleMaximum = _actualMinimumValue + (1 - window.Top) * span;
            }
            else
            {
                visibleMinimum = _actualMinimumValue + window.Left * span;
                visibleMaximum = _actualMinimumValue + window.Right * span;
            }

            tickmarks.Initialize(new TickmarkValuesInitializationParameters
            {
                Viewport = viewport,
                VisibleMinimum = visibleMinimum,
                VisibleMaximum = visibleMaximum
            });
        }
    }

    /// <summary>
    /// Horizontal numeric axis: low values on the left.
    /// </summary>
    public class NumericXAxis : NumericAxisBase
    {
        internal override bool IsVertical
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Vertical numeric axis: low values at the bottom.
    /// </summary>
    public class NumericYAxis : NumericAxisBase
    {
        internal override bool IsVertical
        {
            get { return true; }
        }
    }
}
