/*
 * Pages an indicator list in a horizontally scrolling ScrollViewer by six items when the small
 * left and right arrows of its horizontal scroll bar are clicked. On Loaded it finds the two
 * RepeatButtons in the scroll bar's template and hooks their Click events, and on Unloaded it
 * unhooks them. Each click finds the indicator ListBox, measures the left edge of the RadMenuItem
 * that starts the target page and scrolls there. Scrolling right may widen the last item so that a
 * late page can still reach the left edge.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interactivity;
    using System.Windows.Media;
    using Tellevex.AdvancedChart.Subjects;
    using Tellevex.AdvancedChart.ViewModels;
    using Telerik.Windows.Controls;

    public class IndicatorsScrollBehavior : Behavior<ScrollViewer>
    {
        /// <summary>
        /// Page size for both directions: each click moves the start record by this many items.
        /// </summary>
        private const int MaxIndicatorsPerColumn = 6;
        /// <summary>
        /// Index of the indicator at the left edge of the current page, starting at 0.
        /// </summary>
        private int _currentStartRecord;
        /// <summary>
        /// Natural width of the last indicator item, read on the first right scroll; 0 means it has
        /// not been read yet.
        /// </summary>
        private double _lastItemWidth;
        /// <summary>
        /// ScrollableWidth as last recorded by ScrollRight; 0 means nothing has been recorded yet.
        /// </summary>
        private double _originalScrollableWidth;
        private RepeatButton _leftButton;
        private RepeatButton _rightButton;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
            AssociatedObject.Unloaded += OnUnloaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= OnLoaded;
            AssociatedObject.Unloaded -= OnUnloaded;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // Unhooking first stops a repeated Loaded from subscribing the same buttons twice.
            // Either button may be missing from the template, and the attach and detach calls skip
            // a null one.
            DetachEventHandlers();
            var compressedScrollBar =
                AssociatedObject.Template.FindName("PART_HorizontalScrollBar", AssociatedObject) as ScrollBar;
            if (compressedScrollBar != null)
            {
                _leftButton =
                compressedScrollBar.Template.FindName("HorizontalSmallDecrease", compressedScrollBar) as RepeatButton;
                _rightButton =
                    compressedScrollBar.Template.FindName("HorizontalSmallIncrease", compressedScrollBar) as
                        RepeatButton;
            }
            AttachEventHandlers();
        }

        private void OnUnloaded(object sender, EventArgs e)
        {
            DetachEventHandlers();
        }

        private void AttachEventHandlers()
        {
            if (_leftButton != null)
            {
                _leftButton.Click += this.ScrollLeft;
            }
            if (_rightButton != null)
            {
                _rightButton.Click += this.ScrollRight;
            }
        }

        private void DetachEventHandlers()
        {
            if (_leftButton != null)
            {
                _leftButton.Click -= this.ScrollLeft;
            }
            if (_rightButton != null)
            {
                _rightButton.Click -= this.ScrollRight;
            }
        }

        private void ScrollLeft(object sender, RoutedEventArgs e)
        {
            if (AssociatedObject.HorizontalOffset <= 0)
            {
                return;
            }
            // When the start is fewer than six items in, there is no earlier page, so the click
            // does nothing.
            if (_currentStartRecord < MaxIndicatorsPerColumn)
            {
                return;
            }
            // The ListBox named lstIndicatorList is looked up from the first visual child of the
            // ScrollViewer's parent.
            var listBox=(ListBox)((FrameworkElement)VisualTreeHelper.GetChild(AssociatedObject.Parent, 0)).FindName("lstIndicatorList");
            var indexValue =_currentStartRecord - MaxIndicatorsPerColumn;
            AssociatedObject.InvalidateScrollInfo();
            var listBoxItem = listBox.ChildrenOfType<RadMenuItem>().ElementAt(indexValue);
            var pane1 = GetControlPostionInParent(listBox, listBoxItem);
            double left = pane1.Left;
            // AdjustOffset with left set adds 16, or goes to 0 when the item starts within 16 of
            // the origin: an item at 320 scrolls to 336, and one at 10 scrolls to 0.
            AssociatedObject.ScrollToHorizontalOffset(AdjustOffset(left, true));
            AssociatedObject.UpdateLayout();
            _currentStartRecord = indexValue <= 0 ? 0 : indexValue;
        }

        private void ScrollRight(object sender, RoutedEventArgs e)
        {
            var count = ((AdvancedChartViewModel)AssociatedObject.DataContext).IndicatorListForPaging.Count;
            var originalWidth = AssociatedObject.ScrollableWidth;
            var indexValue = _currentStartRecord + MaxIndicatorsPerColumn;
            // With a count of 10 and a start of 0, index 6 is valid. From a start of 6, index 12
            // is past the end and the click is ignored.
            if (indexValue >= count)
            {
                return;
            }
            var listBox=(ListBox)((FrameworkElement)VisualTreeHelper.GetChild(AssociatedObject.Parent, 0)).FindName("lstIndicatorList");
            var listBoxItem = listBox.ChildrenOfType<RadMenuItem>().ElementAt(indexValue);
            var controlPosition = GetControlPostionInParent(listBox, listBoxItem);
            var lastItem = listBox.ChildrenOfType<RadMenuItem>().ElementAt(count - 1);
            if (_lastItemWidth == 0.0)
            {
                _lastItemWidth = lastItem.ActualWidth;
            }
            // When the viewer's scrollable width differs from the recorded one, the last item is
            // reset to its natural width and the new width is recorded.
            if (_originalScrollableWidth == 0.0 || (_originalScrollableWidth != originalWidth))
            {
                _originalScrollableWidth = originalWidth;
                lastItem.Width = _lastItemWidth;
            }
            // The viewer is already at or past the recorded end, so there is nothing further to
            // the right.
            if (AssociatedObject.HorizontalOffset >= _originalScrollableWidth)
            {
                return;
            }
            AssociatedObject.InvalidateScrollInfo();
            double listBoxItemLeftValue = controlPosition.Left;
            // If the page's first item starts beyond the scrollable range, the last item is
            // widened by the overshoot so the viewer can scroll that far. For example, an item at
            // 480 against a width of 400 adds 80 to the last item. The scrollable width is then
            // read again after layout.
            if (listBoxItemLeftValue > originalWidth)
            {
                lastItem.Width = _lastItemWidth + (controlPosition.Left - originalWidth);
                AssociatedObject.UpdateLayout();
                _originalScrollableWidth = AssociatedObject.ScrollableWidth;
            }
            else
            {
                // Otherwise the page start advances. indexValue is already below count here, so
                // the clamp leaves it unchanged.
                _currentStartRecord = indexValue > count ? count : indexValue;
            }
            // AdjustOffset without left subtracts 16 when the offset is at least 16, so 480
            // scrolls to 464 while 10 stays at 10.
            AssociatedObject.ScrollToHorizontalOffset(AdjustOffset(listBoxItemLeftValue, false));
            AssociatedObject.UpdateLayout();
        }

        private double AdjustOffset(double offset, bool left)
        {
            if (left)
            {
                return offset >= 16 ? offset + 16 : 0;
            }
            return offset >= 16 ? offset - 16 : offset;
        }

        private Rect GetControlPostionInParent(ListBox listBoxcontrol, RadMenuItem item)
        {
            var matrix = item.TransformToVisual(listBoxcontrol);
            // Maps the item's top-left margin corner into ListBox coordinates and pairs it with
            // the item's rendered size.
            var point = matrix.Transform(new Point(item.Margin.Left, item.Margin.Top));
            var rect = new Rect(point, item.RenderSize);
            return rect;
        }
    }
}
