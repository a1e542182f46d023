// Stand-in for an outside library: the Infragistics WPF data chart (see SeriesViewer.cs).
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// Base of all axes: the chart it belongs to, and the two hooks through which it learns of
    /// property and viewport changes.
    /// </summary>
    public abstract class Axis : Control, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The chart that holds this axis in its Axes, or null.
        /// </summary>
        public SeriesViewer SeriesViewer { get; private set; }

        internal void Attach(SeriesViewer seriesViewer)
        {
            SeriesViewer = seriesViewer;
            OnAttached();
        }

        internal virtual void OnAttached()
        {
        }

        internal virtual void OnWindowChanged()
        {
        }

        internal void OnViewportChanged(Rect oldRect, Rect newRect)
        {
            ViewportChangedOverride(oldRect, newRect);
        }

        /// <summary>
        /// Called after the chart's pixel area has changed size.
        /// </summary>
        protected virtual void ViewportChangedOverride(Rect oldRect, Rect newRect)
        {
        }

        /// <summary>
        /// Called for every change of an axis property, before PropertyChanged is raised for it.
        /// </summary>
        protected virtual void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {
        }

        internal void RaisePropertyUpdated(string propertyName, object oldValue, object newValue)
        {
            PropertyUpdatedOverride(this, propertyName, oldValue, newValue);
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal static void OnAxisPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Axis)d).RaisePropertyUpdated(e.Property.Name, e.OldValue, e.NewValue);
        }
    }
}
