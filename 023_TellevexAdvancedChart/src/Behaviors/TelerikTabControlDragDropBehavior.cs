/*
 * Lets the user reorder a RadTabControl's tabs by dragging one header onto another. The drag query
 * refuses a lone tab and supplies a faded copy of the header as the drag cue, the drop query
 * accepts only a different tab item, and on drop completion the drop point decides whether the
 * dragged tab lands before or after the target. The move is made on the view models in the
 * control's AdvancedChartViewModelCollection, not on the header panel. Handlers are added on
 * attach and removed on detach.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;


namespace Tellevex.AdvancedChart.Behaviors
{
    public class TelerikTabControlDragDropBehavior : Behavior<RadTabControl>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // ExecutionMode is set on the static RadDragAndDropManager, so it applies to every
            // drag-and-drop in the application, not only this control.
            RadDragAndDropManager.ExecutionMode = DragExecutionMode.Deferred;
            RadDragAndDropManager.AddDropQueryHandler(AssociatedObject, OnDropQuery);
            RadDragAndDropManager.AddDragQueryHandler(AssociatedObject, OnDragQuery);
            RadDragAndDropManager.AddDropInfoHandler(AssociatedObject, OnDropInfo);
            RadDragAndDropManager.AddDragInfoHandler(AssociatedObject, OnDragInfo);
        }

        protected override void OnDetaching()
        {

            RadDragAndDropManager.RemoveDropQueryHandler(AssociatedObject, OnDropQuery);
            RadDragAndDropManager.RemoveDragQueryHandler(AssociatedObject, OnDragQuery);
            RadDragAndDropManager.RemoveDropInfoHandler(AssociatedObject, OnDropInfo);
            RadDragAndDropManager.RemoveDragInfoHandler(AssociatedObject, OnDragInfo);
            base.OnDetaching();
        }

        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            // With a single tab there is nothing to reorder, so the drag is refused.
            if (AssociatedObject.Items.Count == 1)
            {
                e.QueryResult = false;
                e.Handled = false;
                return;
            }
            var header = e.Options.Source as RadTabItem;
            if (e.Options.Status == DragStatus.DragQuery && header != null)
            {
                // The cue copies the header's content, template and style at half opacity so the
                // user sees which tab is moving.
                var ti = new RadTabItem()
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Header = header.Header,
                    HeaderTemplate = header.HeaderTemplate,
                    Style = header.Style,
                    Opacity = .5
                };
                e.Options.DragCue = ti;
            }
            e.QueryResult = true;
            e.Handled = true;
        }

        private static void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            var item = e.Options.Destination;
            var source = e.Options.Source;
            if (e.Options.Status == DragStatus.DropDestinationQuery &&
                item is RadTabItem)
            {
                // Dropping a tab onto itself is refused; other statuses, and destinations that are
                // not tab items, are left unhandled.
                if (source == item)
                {
                    e.QueryResult = false;
                    e.Handled = true;
                    return;
                }
                e.QueryResult = true;
                e.Handled = true;
            }
        }

        private void OnDropInfo(object sender, DragDropEventArgs e)
        {
            var item = e.Options.Destination;
            var source = e.Options.Source;
            if (e.Options.Status == DragStatus.DropPossible &&
                item is RadTabItem && source is RadTabItem)
            {
                e.Handled = true;
            }

            if (e.Options.Status == DragStatus.DropComplete &&
                item is RadTabItem && source is RadTabItem)
            {
                var sourceTab = e.Options.Source as RadTabItem;
                var destinationTab = e.Options.Destination as RadTabItem;
                // The drag point is taken relative to the destination tab and tested against a
                // rectangle of its actual size, so a point outside the tab gives OutOfBound and no
                // move is made.
                var dropPosition = GetPosition(
                    e.Options.RelativeDragPoint,
                    new Rect(0, 0, destinationTab.ActualWidth, destinationTab.ActualHeight));
                var sourceParent = VisualTreeHelper.GetParent(sourceTab) as Panel;
                var dataCollection = AssociatedObject.ItemsSource as AdvancedChartViewModelCollection;
                IList data = dataCollection;
                // The move needs the items source to be a writable
                // AdvancedChartViewModelCollection and the dragged header to sit in a Panel, whose
                // children give the visual order of the headers.
                if (dropPosition != DropPosition.OutOfBound && dataCollection != null && !data.IsReadOnly && sourceParent != null)
                {
                    IList tabCollection = sourceParent.Children;
                    // A drop on the left part targets the destination tab's own index and on the
                    // right part the next one; the header at that index is mapped to its view
                    // model's index in the data, and when the index runs past the last header
                    // targetPos stays at the end of the data.
                    var targetIndex = tabCollection.IndexOf(destinationTab) +
                                      (dropPosition == DropPosition.LeftHalf ? 0 : 1);
                    var targetPos = data.Count;
                    if (targetIndex < tabCollection.Count)
                    {
                        destinationTab = tabCollection[targetIndex] as RadTabItem;
                        if (destinationTab != null)
                        {
                            targetPos = data.IndexOf(destinationTab.DataContext);
                        }
                    }
                    MoveItem((sourceTab.DataContext as AdvancedChartViewModel), targetPos, dataCollection);
                }
            }
        }

        private void OnDragInfo(object sender, DragDropEventArgs e)
        {
        }

        private enum DropPosition
        {
            LeftHalf,
            RightHalf,
            OutOfBound
        }

        private DropPosition GetPosition(Point pt, Rect bound)
        {
            if (!bound.Contains(pt))
                return DropPosition.OutOfBound;
            // The left part spans two thirds of the width: for a tab 90 wide, X up to 60 gives
            // LeftHalf and anything beyond gives RightHalf.
            if (pt.X <= bound.Left + bound.Width * 2 / 3) return DropPosition.LeftHalf;
            return DropPosition.RightHalf;
        }

        private void MoveItem(object item, int targetPosition, IList list)
        {
            var currentIndex = list.IndexOf(item);
            if (targetPosition == currentIndex)
                return;
            if (currentIndex > targetPosition)
            {
                list.RemoveAt(currentIndex);
                list.Insert(targetPosition, item);
            }
            else
            {
                if (currentIndex == targetPosition - 1)
                    return;
                list.RemoveAt(currentIndex);
                list.Insert(targetPosition - 1, item);
            }
        }

        /// <summary>
        /// Moves the view model so it ends up just before the item now at targetPosition. Moving
        /// forward subtracts one because the item's own removal shifts later items down: with four
        /// items, index 1 to targetPosition 3 calls Move(1, 2), while moving back, index 3 to
        /// targetPosition 1 calls Move(3, 1). When the item is already at targetPosition or just
        /// before it, nothing changes.
        /// </summary>
        private void MoveItem(AdvancedChartViewModel item, int targetPosition, AdvancedChartViewModelCollection collection)
        {
            var currentIndex = collection.IndexOf(item);
            if (targetPosition == currentIndex)
                return;
            if (currentIndex > targetPosition)
            {                
               collection.Move(currentIndex, targetPosition);
            }
            else
            {                
                if (currentIndex == targetPosition - 1)
                    return;
                collection.Move(currentIndex, targetPosition - 1);
            }
        }
    }
}
