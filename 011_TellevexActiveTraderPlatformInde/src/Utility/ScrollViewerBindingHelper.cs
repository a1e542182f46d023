/*
 * Lets a horizontal scroll offset be bound onto a grid's scroll viewer through an attached
 * property; when the value changes, the callback scrolls the viewer to it.
 */
using System.Windows;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public static class ScrollViewerBindingHelper
    {
        /// <summary>
        /// Defaults to 0.0; WPF calls the callback only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
        DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(ScrollViewerBindingHelper),
        new PropertyMetadata(0.0, OnHorizontalOffsetPropertyChanged));

        public static void SetHorizontalOffset(DependencyObject dependencyObject, double value)
        {
            dependencyObject.SetValue(HorizontalOffsetProperty, value);
        }

        public static double GetHorizontalOffset(DependencyObject dependencyObject)
        {
            return (double)dependencyObject.GetValue(HorizontalOffsetProperty);
        }

        private static void OnHorizontalOffsetPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            double newValue = 0;
            // The new value round-trips through text; if parsing fails the offset is 0, and
            // targets other than GridViewScrollViewer are left alone.
            double.TryParse(e.NewValue.ToString(), out newValue);
            var scrollViewer = dependencyObject as GridViewScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToHorizontalOffset(newValue);
            }
        }
    }
}
