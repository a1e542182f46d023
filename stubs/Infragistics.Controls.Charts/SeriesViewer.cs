// Stand-in for an outside library: the Infragistics WPF data chart (namespace
// Infragistics.Controls.Charts). Only the chart host and the numeric axes that the program
// subclasses are held; the axes compute their range and scale values for real, drawing is left to
// the styles of the program.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// Hosts axes. The viewport is the pixel area the chart draws in; the window is the part of the
    /// whole data range in view, in fractions from 0 to 1 (0,0,1,1 shows everything).
    /// </summary>
    public class SeriesViewer : Control
    {
        public static readonly DependencyProperty WindowRectProperty =
            DependencyProperty.Register("WindowRect", typeof(Rect), typeof(SeriesViewer),
                new PropertyMetadata(new Rect(0, 0, 1, 1), OnWindowRectChanged, CoerceWindowRect));

        private readonly ObservableCollection<Axis> _axes;

        public SeriesViewer()
        {
            _axes = new AxisCollection(this);
            SizeChanged += OnSizeChanged;
        }

        public ObservableCollection<Axis> Axes
        {
            get { return _axes; }
        }

        public Rect WindowRect
        {
            get { return (Rect)GetValue(WindowRectProperty); }
            set { SetValue(WindowRectProperty, value); }
        }

        /// <summary>
        /// The pixel area of the chart.
        /// </summary>
        public Rect ViewportRect
        {
            get { return new Rect(0, 0, ActualWidth, ActualHeight); }
        }

        /// <summary>
        /// The window is kept inside the unit square, so the view never leaves the data range.
        /// </summary>
        private static object CoerceWindowRect(DependencyObject d, object baseValue)
        {
            var rect = (Rect)baseValue;
            if (rect.IsEmpty || double.IsNaN(rect.X) || double.IsNaN(rect.Y) || double.IsNaN(rect.Width) || double.IsNaN(rect.Height))
            {
                return new Rect(0, 0, 1, 1);
            }
            var width = Math.Min(1, Math.Max(0, rect.Width));
            var height = Math.Min(1, Math.Max(0, rect.Height));
            var left = Math.Min(1 - width, Math.Max(0, rect.X));
            var top = Math.Min(1 - height, Math.Max(0, rect.Y));
            return new Rect(left, top, width, height);
        }

        private static void OnWindowRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A new window changes the visible range of every axis, not their full range.
            foreach (var axis in ((SeriesViewer)d)._axes)
            {
                axis.OnWindowChanged();
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var oldRect = new Rect(0, 0, e.PreviousSize.Width, e.PreviousSize.Height);
            var newRect = ViewportRect;
            foreach (var axis in _axes)
            {
                axis.OnViewportChanged(oldRect, newRect);
            }
        }

        /// <summary>
        /// Tells each axis added or removed which chart it now belongs to.
        /// </summary>
        private sealed class AxisCollection : ObservableCollection<Axis>
        {
            private readonly SeriesViewer _owner;

            internal AxisCollection(SeriesViewer owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, Axis item)
            {
                base.InsertItem(index, item);
                item.Attach(_owner);
            }

            protected override void SetItem(int index, Axis item)
            {
                this[index].Attach(null);
                base.SetItem(index, item);
                item.Attach(_owner);
            }

            protected override void RemoveItem(int index)
            {
                var item = this[index];
                base.RemoveItem(index);
                item.Attach(null);
            }

            protected override void ClearItems()
            {
                var items = new Axis[Count];
                CopyTo(items, 0);
                base.ClearItems();
                foreach (var item in items)
                {
                    item.Attach(null);
                }
            }
        }
    }
}
