/*
 * Lays out draggable MarkerItem containers along a numeric chart axis and turns horizontal mouse
 * drags into new axis values. Each container gets drag handlers when it is prepared and loses them
 * when it is cleared. A drag first raises the dragged marker above its siblings. Each pixel delta
 * is then scaled by the zoom level, converted to an axis-value delta and bounded by the axis'
 * visible range.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Util;
using Infragistics.Controls.Charts;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ChartRuler : ItemsControl
    {
        private readonly IGlobalPreferences _globalPreferences;

        public static readonly DependencyProperty AxisProperty;

        static ChartRuler()
        {
            AxisProperty = DependencyProperty.Register("Axis", typeof (NumericAxisBase), typeof (ChartRuler), new PropertyMetadata(null));
        }

        public ChartRuler()
        {
            DefaultStyleKey = typeof (ChartRuler);
            _globalPreferences = ClassFactory.CreateInstance<IGlobalPreferences>();
        }

        public NumericAxisBase Axis
        {
            get { return (NumericAxisBase) GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MarkerItem();
        }

        /// <summary>
        /// Items that are already MarkerItem instances are used directly; any other item is wrapped
        /// in a new MarkerItem.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MarkerItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var markerItem = (MarkerItem) element;
            markerItem.DragStarted += OnMarkerDragStarted;
            markerItem.DragDelta += OnMarkerDragDelta;
            markerItem.DragCompleted += OnMarkerDragCompleted;
            base.PrepareContainerForItemOverride(element, item);
        }

        private void OnMarkerDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            foreach (var item in Items)
            {
                var container = ItemContainerGenerator.ContainerFromItem(item) as MarkerItem;
                // The dragged marker gets ZIndex 1 and every other marker 0, so the dragged one
                // draws on top of any overlap.
                Panel.SetZIndex(container, ReferenceEquals(container, sender) ? 1 : 0);
            }
        }

        private void OnMarkerDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var markerItem = (MarkerItem) sender;
            markerItem.InvalidateLayout();
        }

        private void OnMarkerDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var markerItem = (MarkerItem) sender;
            // With no Axis bound, drag deltas are ignored and the marker keeps its value.
            if (Axis != null)
            {
                // Screen pixels are divided by the zoom level, e.g. 40 px at zoom 2 becomes 20
                // chart px.
                double horizontalChange = e.HorizontalChange / _globalPreferences.ZoomLevel;
                // Subtracting UnscaleValue(0) leaves only the value span of the delta, e.g. 0
                // px→100 and 20 px→110 adds 10 to Value.
                double linearDifference = Axis.UnscaleValue(horizontalChange) - Axis.UnscaleValue(0) + markerItem.Value;
                // The bounds are the axis values at pixel 0 and at the axis' ActualWidth.
                double unscaledMarkerValue = linearDifference.Clamp(Axis.UnscaleValue(0), Axis.UnscaleValue(Axis.ActualWidth));
                markerItem.Value = unscaledMarkerValue;
            }
        }

        /// <summary>
        /// Detaching the handlers stops a cleared container from still raising drag logic on this
        /// ruler.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var markerItem = (MarkerItem) element;
            markerItem.DragStarted -= OnMarkerDragStarted;
            markerItem.DragDelta -= OnMarkerDragDelta;
            markerItem.DragCompleted -= OnMarkerDragCompleted;
            base.ClearContainerForItemOverride(element, item);
        }
    }
}
