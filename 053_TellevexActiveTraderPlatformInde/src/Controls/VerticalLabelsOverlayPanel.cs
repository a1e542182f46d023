/*
 * Overlays a chart's numeric axis with labels. Children that are visible GainLossMarker instances
 * are placed beside the axis, at the top, at the bottom, or at the pixel height of a fixed value,
 * and every other child is arranged into an empty rect. OnAxisChanged subscribes to the bound
 * axis's size and its ActualMinimumValue/ActualMaximumValue changes, and each of those triggers a
 * new measure and arrange pass. ArrangeOverride stores the axis-to-panel transform in _transform
 * before CalculateFixedRect reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Infragistics.Controls.Charts;
using MvvmFoundation.Wpf;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class VerticalLabelsOverlayPanel : Panel
    {
        /// <summary>
        /// Maps axis-local points into this panel's coordinates. It is refreshed at the start of
        /// each arrange pass that has an axis.
        /// </summary>
        private GeneralTransform _transform;
        /// <summary>
        /// Watches the current axis only. It is replaced whenever a non-null axis is assigned.
        /// </summary>
        private PropertyObserver<NumericAxisBase> _axisPropertyObserver;

        /// <summary>
        /// The default value is null, so the panel starts with no axis, and each change is routed
        /// to OnAxisChanged with both old and new values.
        /// </summary>
        public static readonly DependencyProperty AxisProperty =
            Register<VerticalLabelsOverlayPanel, NumericAxisBase>("Axis",
                                                                  (d, e) =>
                                                                  ((VerticalLabelsOverlayPanel)d).
                                                                      OnAxisChanged(e.OldValue as NumericAxisBase,
                                                                                    e.NewValue as NumericAxisBase));

        private void OnAxisChanged(NumericAxisBase oldAxis, NumericAxisBase newAxis)
        {
            // The old axis is detached before the new one is attached, so a replaced axis no
            // longer triggers layout.
            if (oldAxis != null && _axisPropertyObserver != null)
            {
                oldAxis.SizeChanged -= OnAxisSizeChanged;

                _axisPropertyObserver.UnregisterHandler(x => x.ActualMinimumValue);
                _axisPropertyObserver.UnregisterHandler(x => x.ActualMaximumValue);
            }

            if (newAxis != null)
            {
                newAxis.SizeChanged += OnAxisSizeChanged;

                _axisPropertyObserver = new PropertyObserver<NumericAxisBase>(newAxis);

                _axisPropertyObserver.RegisterHandler(x => x.ActualMinimumValue, OnRangeChanged);
                _axisPropertyObserver.RegisterHandler(x => x.ActualMaximumValue, OnRangeChanged);
            }

            // Runs even when the axis becomes null, so the panel lays out again as empty.
            InvalidateLayout();
        }

        private void OnAxisSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateLayout();
        }

        private void OnRangeChanged(NumericAxisBase obj)
        {
            InvalidateLayout();
        }

        private void InvalidateLayout()
        {
            InvalidateMeasure();
            InvalidateArrange();
        }

        public NumericAxisBase Axis
        {
            get { return (NumericAxisBase)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // With no axis the desired size stays 0x0 and no child is measured.
            double maxWidth = 0;
            double maxHeight = 0;

            if (Axis != null)
            {
                //Measure our childrens to get maximum width/height
                foreach (UIElement child in Children)
                {
                    if (child.Visibility == Visibility.Visible)
                    {
                        child.Measure(availableSize);
                        maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
                        maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
                    }
                    else
                    {
                        // Hidden children are still measured, but at zero size, so they add
                        // nothing to the maximum.
                        child.Measure(new Size());
                    }
                }
                //Add Axis label size
                maxWidth += Axis.ActualWidth;
                // The widest child plus the axis width: children 80 and 120 wide beside a 60-wide
                // axis give 180.
                maxHeight += Axis.ActualHeight;
            }

            return new Size(maxWidth, maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Axis == null)
            {
                return base.ArrangeOverride(finalSize);
            }

            _transform = Axis.TransformToVisual(this);

            foreach (UIElement child in Children)
            {
                // Non-marker children and hidden markers keep this empty rect.
                Rect rect = default;

                if (child is GainLossMarker marker && marker.Visibility == Visibility.Visible)
                {
                    // Fills the width the axis leaves free, but is never narrower than the marker:
                    // finalSize 300, axis 60 and marker 100 give 240.
                    var size = new Size(Math.Max(finalSize.Width - Axis.ActualWidth, marker.DesiredSize.Width), marker.DesiredSize.Height);

                    // BelowYValue kinds sit at the axis top, AboveYValue kinds sit flush with its
                    // bottom, and Fixed kinds follow the marker's value.
                    rect = marker.GainLossType switch
                    {
                        GainLossType.Fixed => CalculateFixedRect(size, marker),
                        GainLossType.BelowYValue or GainLossType.BelowYValueLinear => new Rect(_transform.Transform(new Point(Axis.ActualWidth, 0)), size),
                        GainLossType.AboveYValue or GainLossType.AboveYValueLinear => new Rect(_transform.Transform(new Point(Axis.ActualWidth, Axis.ActualHeight - marker.DesiredSize.Height)), size),
                        _ => default,
                    };
                }

                child.Arrange(rect);
            }

            return base.ArrangeOverride(finalSize);
        }

        private Rect CalculateFixedRect(Size size, GainLossMarker marker)
        {
            var point = new Point();

            if (marker.MaxGainLossValue.Value is { } value)
            {
                var scaledValue = Axis.ScaleValue(marker.MaxGainLossValue.Value.Value);
                // Keeps the value on the axis and centres the marker on it: scaled 250 on a
                // 200-high axis with a 20-high marker gives 190.
                var clampedValue = scaledValue.Clamp(0, Axis.ActualHeight) - marker.DesiredSize.Height / 2;
                point = _transform.Transform(new Point(Axis.ActualWidth, clampedValue));
            }

            // With no value, the point stays at the panel origin, untransformed.
            return new Rect(point, size);
        }

        /// <summary>
        /// Shortens DependencyProperty registration by taking the owner and property types as
        /// generic arguments.
        /// </summary>
        private static DependencyProperty Register<TDependencyObject, TProperty>(string propertyName, PropertyChangedCallback onPropertyChanged = null)
        {
            return DependencyProperty.Register(
                propertyName,
                typeof(TProperty),
                typeof(TDependencyObject),
                new PropertyMetadata(default(TProperty), onPropertyChanged));
        }
    }
}
