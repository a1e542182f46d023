/*
 * A list box whose items can be reordered by dragging them within the same list, driven by
 * Telerik's RadDragAndDropManager routed events. A drag starts only from an item's title bar part
 * and carries the item's DataContext in a DragDropOperation. The drop side then decides Before or
 * After from the pointer position. When the drag completes, the item is removed from the bound
 * list and its index is recorded; the drop inserts it at the target or, on the list's empty area,
 * puts it back at that index. Drops into another list are refused, and dragging near the scroll
 * viewer's edges scrolls it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;
using Telerik.Windows.Controls.DragDrop;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [TemplatePart(Name = ElementTitleBar, Type = typeof (FrameworkElement))]
    [TemplatePart(Name = ElementToolScrollViewer, Type = typeof (ScrollViewer))]
    public class ATDragDropListBox : ListBox
    {
        private const string ElementTitleBar = "PART_TitleBar";
        private const string ElementToolScrollViewer = "PART_ToolScrollViewer";
        /// <summary>
        /// Width of the band along each scroll viewer edge where dragging causes scrolling; see
        /// StartAutoScroll.
        /// </summary>
        private const double ScrollDelta = 40.0;

        /// <summary>
        /// SourceListBox is set during drag queries to the list box the dragged item belongs to,
        /// and DestinationListBox to the one under the pointer. OnDropQuery only accepts a drop
        /// when both are the same instance.
        /// </summary>
        public ATDragDropListBox SourceListBox { get; set; }
        public ATDragDropListBox DestinationListBox { get; set; }

        #region Constructors

        public ATDragDropListBox()
        {
            // The handlers are attached to this element with AddHandler, so they receive the
            // manager's routed events raised from items inside this list box.
            AddHandler(RadDragAndDropManager.DropQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDropQuery));
            AddHandler(RadDragAndDropManager.DragQueryEvent, new EventHandler<DragDropQueryEventArgs>(OnDragQuery));
            AddHandler(RadDragAndDropManager.DropInfoEvent, new EventHandler<DragDropEventArgs>(OnDropInfo));
            AddHandler(RadDragAndDropManager.DragInfoEvent, new EventHandler<DragDropEventArgs>(OnDragInfo));

            var pattern = this as ATDragDropListBox;
            if (pattern != null)
            {
                // Each instance is named from a fixed prefix plus the last 7 characters of a new
                // GUID string, which gives ATDDLstBx followed by seven hex digits.
                string strGuidVal = Guid.NewGuid().ToString();
                var randomId = strGuidVal.Substring(strGuidVal.Length - 7, 7);
                (pattern).Name = "ATDDLstBx" + randomId;
            }
        }

        #endregion //Constructors

        #region Drag and Drop Events

        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            var uiElement = e.Options.Source as ContentControl;

            if (sender != null && sender is ATDragDropListBox)
            {
                SourceListBox = sender as ATDragDropListBox;
            }

            if (e.Options.Status == DragStatus.DragQuery && uiElement != null) //can be dragged
            {
                // A drag begins only when IsTitleBarGrabbed accepts the click point; returning
                // here leaves the query unanswered.
                if (!IsTitleBarGrabbed(uiElement, e.Options.MouseClickPoint)) //if title bar not grabbed, no drag
                    return;

                // The drag cue is a snapshot of the item's first visual child, at the item's full
                // size and 0.7 opacity, placed on a canvas of the same size.
                var element = VisualTreeHelper.GetChild(uiElement, 0) as FrameworkElement;
                if (element != null)
                {
                    var canvas = new Canvas();
                    var img = element.GetImageFromUIElement(uiElement.ActualWidth, uiElement.ActualHeight, new ScaleTransform {ScaleX = 1, ScaleY = 1});
                    img.Opacity = 0.7;
                    canvas.Width = uiElement.ActualWidth;
                    canvas.Height = uiElement.ActualHeight;
                    canvas.Children.Add(img);
                    e.Options.DragCue = canvas;

                }
                // The payload wraps the item's DataContext, which is the object later removed from
                // and inserted into the bound IList.
                e.Options.Payload = new DragDropOperation {Payload = uiElement.DataContext};
                e.QueryResult = true;
                e.Handled = true;
            }
            // The source query is accepted unconditionally, because whether the destination is
            // allowed is decided in OnDropQuery.
            if (e.Options.Status == DragStatus.DropSourceQuery) //source and destination must be the same, dest highlight
            {
                e.QueryResult = true;
                e.Handled = true;
            }
        }

        private void OnDragInfo(object sender, DragDropEventArgs e)
        {
            if (e.Options.Status == DragStatus.DragComplete) //if drag is completed
            {
                // The item is looked up in the ItemsSource of the nearest ItemsControl above the
                // drag source, and that source must be an IList for the removal.
                var control = e.Options.Source.FindParent<ItemsControl>();
                var list = control.ItemsSource as IList;

                var dragOp = e.Options.Payload as DragDropOperation;

                // remove the item
                dragOp.RemoveIndex = list.IndexOf(dragOp.Payload);
                // RemoveIndex keeps the item's former position so that a drop on the list's empty
                // area can put it back; IndexOf gives -1 when the item is not in the list.
                list.Remove(dragOp.Payload);
            }
        }

        private void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            FrameworkElement element = e.Options.Destination;
            if (e.OriginalSource != null && e.OriginalSource is ListBoxItem && element != null)
            {
                // The source list is found from the dragged ListBoxItem and the destination from
                // the element under the pointer. If no ATDragDropListBox encloses the destination,
                // DestinationListBox keeps its previous value.
                SourceListBox = ((ListBoxItem) e.OriginalSource).FindParent<ATDragDropListBox>();
                var listBox = element.FindParent<ATDragDropListBox>();
                if (listBox != null && listBox != null)
                {
                    DestinationListBox = listBox;
                }

                // Drops into a different list box are refused by leaving the query unanswered,
                // which also skips auto-scrolling.
                if ((DestinationListBox != SourceListBox))
                    return;

                if (e.Options.Status == DragStatus.DropDestinationQuery && element is ListBoxItem) //can be dropped onto another toolwindow
                {
                    // An item dropped onto itself is not accepted.
                    if (e.Options.Source == e.Options.Destination)
                        return;

                    var topLeft = element.GetTopLeft();
                    // Before or After is chosen by which half of the target item the pointer is
                    // in. With the item's top at 100 and a height of 30, a pointer at Y 110 is 10
                    // below the top, which is under 15, so Before; at Y 120 it is After.
                    var insertBefore = (e.Options.CurrentDragPoint.Y - topLeft.Y) < (element.ActualHeight/2);
                    var operation = e.Options.Payload as DragDropOperation;
                    operation.DropPosition = insertBefore ? DropPosition.Before : DropPosition.After;

                    e.QueryResult = true;
                    e.Handled = true;
                }

                // A drop on the list box itself, outside any item, is accepted without setting a
                // drop position; OnDropInfo then reinserts the item at the recorded RemoveIndex.
                if (e.Options.Status == DragStatus.DropDestinationQuery && element is ListBox) //can be dropped onto empty grid zone
                {
                    var payload = e.Options.Payload as DragDropOperation;
                    e.QueryResult = true;
                    e.Handled = true;
                }

                // This runs on each drop query that reaches this point, so the list keeps
                // scrolling in steps while the pointer stays near an edge.
                StartAutoScroll(SourceListBox, e.Options.CurrentDragPoint); //start auto scroll when dragging
            }
        }

        private void OnDropInfo(object sender, DragDropEventArgs e)
        {
            FrameworkElement element = e.Options.Destination;

            if (e.Options.Status == DragStatus.DropPossible && element is ListBoxItem)
            {
                var listBox = element.FindParent<ListBox>();

                // The storyboard and the cue element are looked up on the list box's first visual
                // child, so the template must provide a DropStoryboard resource and a
                // DropCueElement name there.
                var scrollViewer = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement);

                var sb = scrollViewer.FindResource("DropStoryboard") as Storyboard;
                sb.Begin();

                var cue = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement).FindName("DropCueElement") as FrameworkElement;

                var dragOp = e.Options.Payload as DragDropOperation;

                var parent = VisualTreeHelper.GetParent(element) as UIElement;
                var topLeft = element.TransformToVisual(parent).Transform(new Point());

                // The cue is placed at the item's top, at its left edge for Before and at its
                // right edge (left plus width) for After. These coordinates are relative to the
                // item's visual parent.
                var pos = dragOp.DropPosition == DropPosition.Before ? topLeft.X : topLeft.X + element.ActualWidth;

                cue.RenderTransform = new TranslateTransform
                    {
                        Y = topLeft.Y,
                        X = pos
                    };

                e.Handled = true;
            }

            // Any end of a drop hover stops the cue animation. The list box used is the
            // destination itself or the nearest ListBox above it.
            if (e.Options.Status == DragStatus.DropImpossible || e.Options.Status == DragStatus.DropCancel || e.Options.Status == DragStatus.DropComplete)
            {
                var listBox = element as ListBox ?? e.Options.Destination.FindParent<ListBox>();

                var scrollViewer = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement);

                var sb = scrollViewer.FindResource("DropStoryboard") as Storyboard;
                sb.Stop();
            }

            if (e.Options.Status == DragStatus.DropComplete && element is ListBoxItem)
            {
                var listBox = e.Options.Destination.FindParent<ListBox>();
                var list = listBox.ItemsSource as IList;

                var index = list.IndexOf(e.Options.Destination.DataContext);
                var dragOp = e.Options.Payload as DragDropOperation;

                // The payload goes at the target's index for Before and one past it for After, so
                // a target at index 3 gives 3 or 4.
                var insertIndex = dragOp.DropPosition == DropPosition.Before ? index : index + 1;
                list.Insert(insertIndex, dragOp.Payload);

                // Setting the selection is queued on the dispatcher, so it runs after the current
                // drop handling has finished.
                listBox.Dispatcher.BeginInvoke(new Action(() => listBox.SelectedIndex = insertIndex));
            }

            if (e.Options.Status == DragStatus.DropComplete && element is ListBox)
            {
                // On the empty area the item goes back to RemoveIndex, restoring its order from
                // before the drag; nothing is inserted when that index is -1.
                var sourceListBox = e.Options.Destination as ListBox;
                var list = sourceListBox.ItemsSource as IList;

                var payload = e.Options.Payload as DragDropOperation;
                if (payload.RemoveIndex != -1)
                    list.Insert(payload.RemoveIndex, payload.Payload);
            }
        }

        #endregion //Drag and Drop Events

        /// <summary>
        /// Returns true when the item has no PART_TitleBar descendant. Otherwise it returns true
        /// only when the click is inside the title bar and outside every direct child of it, so
        /// clicks on title bar controls do not start a drag.
        /// </summary>
        private Boolean IsTitleBarGrabbed(FrameworkElement draggedElement, Point mouseClickPoint)
        {
            var titleArea = draggedElement.FindVisualDecendantElement<FrameworkElement>(ElementTitleBar);

            if (titleArea == null) //dont have title bar, no drag handling forced for this toolwindow
                return true;

            var topLeft = titleArea.GetTopLeft();
            var titleAreaRectangle = new Rect(topLeft.X, topLeft.Y, titleArea.ActualWidth, titleArea.ActualHeight);
            bool preventDragging = false;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(titleArea); i++)
            {
                var itemElement = VisualTreeHelper.GetChild(titleArea, i) as FrameworkElement;
                if (itemElement != null)
                {
                    var itemTopLeft = itemElement.GetTopLeft();
                    var itemElementRectangle = new Rect(itemTopLeft.X, itemTopLeft.Y, itemElement.ActualWidth, itemElement.ActualHeight);
                    // Once any child contains the point the flag stays true, because the
                    // conditional tests the whole OR expression.
                    preventDragging = preventDragging || itemElementRectangle.Contains(mouseClickPoint) ? true : false;
                }
            }

            return !preventDragging && titleAreaRectangle.Contains(mouseClickPoint);
        }

        /// <summary>
        /// Scrolls the source's named ScrollViewer parent by up to 20 units per call when the
        /// pointer is within ScrollDelta of an edge, faster the closer it is. A pointer 10 below
        /// the top gives 20 * (40 - 10) / 40 = 15 units upward, and on a viewer 300 high, Y 290
        /// gives 15 downward.
        /// </summary>
        private void StartAutoScroll(ListBox listBox, Point currentDragPoint)
        {
            if (listBox == null)
                return;

            var scrollViewer = listBox.FindNamedParent<ScrollViewer>(ElementToolScrollViewer);
            if (scrollViewer == null) //no scroll viewer control detected...not able to auto scroll
                return;

            var topLeft =  scrollViewer.GetTopLeft();
            // The drag point is converted to coordinates relative to the scroll viewer's top-left
            // corner, so the edge bands can be tested against 0 and against ActualHeight or
            // ActualWidth.
            var controlDragPoint = new Point(currentDragPoint.X - topLeft.X, currentDragPoint.Y - topLeft.Y);
            if (controlDragPoint.Y > 0 && controlDragPoint.Y < ScrollDelta)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 20*((ScrollDelta-controlDragPoint.Y)/ScrollDelta));

            if (controlDragPoint.Y > (scrollViewer.ActualHeight - ScrollDelta) && controlDragPoint.Y < scrollViewer.ActualHeight)
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 20*((ScrollDelta-(scrollViewer.ActualHeight - controlDragPoint.Y))/ScrollDelta));

            if (controlDragPoint.X > 0 && controlDragPoint.X < ScrollDelta)
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 20*((ScrollDelta-controlDragPoint.X)/ScrollDelta));

            if (controlDragPoint.X > (scrollViewer.ActualWidth - ScrollDelta) && controlDragPoint.X < scrollViewer.ActualWidth)
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 20*((ScrollDelta-(scrollViewer.ActualWidth - controlDragPoint.X))/ScrollDelta));
        }
    }
}
