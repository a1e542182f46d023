/*
 * Lets the user reorder the quote fields of a LiquidQuoteControl by drag and drop, and scroll it
 * while dragging. The behavior waits for its DragSource to raise PropertyChanged for
 * "AssociatedObject" before hooking DragEnd, ScrollDown and ScrollUp, because
 * SubscribeToDragEvents skips them while that inner object is null. On DragEnd it resolves the
 * dragged and target cells to ILiquidQuoteOrderedItem data, reads their Position values and moves
 * the item in the control's ICollectionBase<QuoteField> source. Any lookup that fails ends the
 * handler silently.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    using System.Windows;
    using System.Windows.Interactivity;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    public class LiquidQuoteDragDropBehavior : Behavior<DragSource>
    {
        protected override void OnAttached()
        {
            this.AssociatedObject.PropertyChanged += (s, e) =>
            {
                if (!string.IsNullOrWhiteSpace(e.PropertyName) && e.PropertyName == "AssociatedObject")
                {
                    this.SubscribeToDragEvents();
                }
            };

            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            this.UnSubscribeToDragEvents();
            base.OnDetaching();
        }

        /// <summary>
        /// Lookups run in this order: the dragged element's enclosing cell provider, that cell's
        /// content DataContext, the drop target as a cell provider and its DataContext, then the
        /// LiquidQuoteControl above the dragged element.
        /// </summary>
        private void OnDragEnd(object sender, DragDropEventArgs e)
        {
            if (e.DragSource == null)
            {
                return;
            }

            LiquidQuoteCellContentProvider dragSourceProvider = e.DragSource.FindAncestor<LiquidQuoteCellContentProvider>();
            if (dragSourceProvider == null)
            {
                return;
            }

            ILiquidQuoteOrderedItem dragSourceItem = (dragSourceProvider.Content as FrameworkElement)?.DataContext as ILiquidQuoteOrderedItem;
            if (dragSourceItem == null)
            {
                return;
            }

            // Unlike the source, the drop target is cast directly rather than searched upward, so
            // a drop must report the LiquidQuoteCellContentProvider itself as DropTarget.
            LiquidQuoteCellContentProvider dropTargetProvider = e.DropTarget as LiquidQuoteCellContentProvider;
            if (dropTargetProvider == null)
            {
                return;
            }

            ILiquidQuoteOrderedItem dropTargetItem = (dropTargetProvider.Content as FrameworkElement)?.DataContext as ILiquidQuoteOrderedItem;
            if (dropTargetItem == null)
            {
                return;
            }

            LiquidQuoteControl quoteControl = e.DragSource.FindAncestor<LiquidQuoteControl>();
            if (quoteControl == null)
            {
                return;
            }

            if (quoteControl.ItemsSource != null)
            {
                ICollectionBase<QuoteField> collection = quoteControl.ItemsSource as ICollectionBase<QuoteField>;
                if (collection != null)
                {

                    // Positions are read before the collection changes. Example: dragging the
                    // field at Position 2 onto the one at Position 5 calls MoveItem(2, 5).
                    int fromIndex = dragSourceItem.Position;
                    int toIndex = dropTargetItem.Position;

                    // The dragged item is marked IsFixed before MoveItem, so anything MoveItem
                    // triggers already sees the flag set.
                    dragSourceItem.IsFixed = true;

                    collection.MoveItem(fromIndex, toIndex);
                }
            }
        }

        /// <summary>
        /// Both scroll handlers forward to the LiquidQuoteControl hosting the drag; a host of any
        /// other type is ignored.
        /// </summary>
        private void OnScrollDown(object sender, DragDropEventArgs e)
        {
            if (e.DragSourceHost == null)
            {
                return;
            }

            LiquidQuoteControl liquidQuoteControl = e.DragSourceHost as LiquidQuoteControl;
            if (liquidQuoteControl == null)
            {
                return;
            }

            liquidQuoteControl.ScrollDown();
        }

        private void OnScrollUp(object sender, DragDropEventArgs e)
        {
            if (e.DragSourceHost == null)
            {
                return;
            }

            LiquidQuoteControl liquidQuoteControl = e.DragSourceHost as LiquidQuoteControl;
            if (liquidQuoteControl == null)
            {
                return;
            }

            liquidQuoteControl.ScrollUp();
        }

        private void SubscribeToDragEvents()
        {
            // The inner AssociatedObject must be non-null for handlers to be added; otherwise the
            // call does nothing until the next matching property change.
            if (this.AssociatedObject.AssociatedObject != null)
            {
                this.AssociatedObject.DragEnd += this.OnDragEnd;
                this.AssociatedObject.ScrollDown += this.OnScrollDown;
                this.AssociatedObject.ScrollUp += this.OnScrollUp;
            }
        }

        private void UnSubscribeToDragEvents()
        {
            if (this.AssociatedObject.AssociatedObject != null)
            {
                this.AssociatedObject.DragEnd -= this.OnDragEnd;
                this.AssociatedObject.ScrollDown -= this.OnScrollDown;
                this.AssociatedObject.ScrollUp -= this.OnScrollUp;
            }
        }
    }
}
