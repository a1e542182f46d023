/*
 * Keeps a caller-owned selection of position rows in a Telerik RadGridView in step with mouse
 * clicks, right-clicks and Ctrl+A, instead of relying on the grid's own selection. Each gesture
 * changes the items' IsSelected flags and the bound SelectedItems collection together. Selecting a
 * strategy row also selects its legs, and selecting a summary row selects every row. Shift range
 * selection uses two anchor indices into FlattenedList, which are recomputed after every change.
 * Each gesture then runs PostSelectionCommand, and a shared in-progress flag lets the item
 * PropertyChanged handler tell outside selections, which scroll the grid, from the behavior's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Reflection;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Common.Abstractions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class PositionsSelectionBehavior : Behavior<RadGridView>
    {
        #region Fields

        /// <summary>
        /// Static, so one flag is shared by every instance of this behavior. It is true while a
        /// gesture handler is changing IsSelected flags, so that OnPositionsPropertyChanged ignores
        /// the PropertyChanged storm those changes raise.
        /// </summary>
        private static bool _isSelectionInProgress = false;
        private readonly ILog _logger;
        /// <summary>
        /// Anchor indices into FlattenedList for Shift-click ranges, or -1 when unknown. They are
        /// taken from the first and last entries of SelectedItems, which follow insertion order and
        /// not list order, so they need not be the lowest and highest selected indices.
        /// </summary>
        private int _selectedFirstIndex = -1;
        private int _selectedLastIndex = -1;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// The collection this behavior fills and empties directly. It is registered with no
        /// default value, so the handlers depend on it being bound to an existing collection.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
           DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<BaseOptionPositionItemData>),
           typeof(PositionsSelectionBehavior), null);

        /// <summary>
        /// The rows in display order that the index arithmetic works on. Shift ranges are widened
        /// by a strategy's leg count, which assumes its legs sit right after it in this list.
        /// Assigning it rewires item PropertyChanged subscriptions.
        /// </summary>
        public static readonly DependencyProperty FlattenedListProperty =
           DependencyProperty.Register("FlattenedList", typeof(ObservableCollection<BaseOptionPositionItemData>),
           typeof(PositionsSelectionBehavior), new PropertyMetadata(OnFlattenedListPropertyChanged));

        /// <summary>
        /// Executed with a null parameter after each gesture, without a CanExecute check.
        /// </summary>
        public static readonly DependencyProperty PostSelectionCommandProperty =
           DependencyProperty.Register("PostSelectionCommand", typeof(ICommand),
           typeof(PositionsSelectionBehavior), null);

        #endregion

        #region Constructor

        public PositionsSelectionBehavior() : base()
        {
            // The logger is used only to record a failed scroll transform in
            // OnPositionsPropertyChanged.
            _logger = ClassFactory.CreateInstance<ILog>();
        }

        #endregion

        #region Behavior Interface Implementations

        protected override void OnAttached()
        {
            base.OnAttached();
            // Row, key and item handlers are wired on Loaded and removed on Unloaded, so they
            // follow the grid's visual lifetime rather than the attach/detach lifetime.
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // This clears the grid's own SelectedItems, not the bound SelectedItems property of
            // the behavior.
            AssociatedObject.SelectedItems.Clear();
            // Removing before adding keeps a single subscription when Loaded fires more than once.
            // Removal works with a fresh delegate because delegates to the same method on the same
            // instance compare equal.
            AssociatedObject.RowLoaded -= OnAssociatedObjectRowLoaded;
            AssociatedObject.RowLoaded += OnAssociatedObjectRowLoaded;
            AssociatedObject.RowUnloaded -= OnAssociatedObjectRowUnloaded;
            AssociatedObject.RowUnloaded += OnAssociatedObjectRowUnloaded;
            AssociatedObject.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnAssociatedObjectKeyDown));
            // Passing true for handledEventsToo makes Ctrl+A reach this handler even after the
            // grid has marked the key event handled.
            AssociatedObject.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnAssociatedObjectKeyDown), true);
        }

        /// <summary>
        /// Besides the grid handlers, this drops the PropertyChanged subscriptions on the current
        /// FlattenedList items. A later Loaded does not restore them; only a new FlattenedList
        /// assignment does.
        /// </summary>
        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.RowLoaded -= OnAssociatedObjectRowLoaded;
            AssociatedObject.RowUnloaded -= OnAssociatedObjectRowUnloaded;
            AssociatedObject.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnAssociatedObjectKeyDown));
            if (FlattenedList != null)
            {
                foreach (BaseOptionPositionItemData item in FlattenedList)
                {
                    item.PropertyChanged -= OnPositionsPropertyChanged;
                }
            }
        }

        /// <summary>
        /// When a row container is realized, its data item gets its IsSelected flag set again if it
        /// is a non-leg entry of SelectedItems and the row is not already selected.
        /// </summary>
        private void OnAssociatedObjectRowLoaded(object sender, RowLoadedEventArgs e)
        {
            GridViewRow row = e.Row as GridViewRow;
            if (row != null)
            {
                if (SelectedItems.Count > 0)
                {
                    foreach (BaseOptionPositionItemData item in SelectedItems)
                    {
                        if (!item.IsLegData && row.DataContext.Equals(item) && !(row.IsSelected))
                        {
                            (row.DataContext as BaseOptionPositionItemData).IsSelected = true;
                            break;
                        }
                    }
                }

                // The handlers are registered with handledEventsToo set to true, so clicks the
                // grid or its cells have already handled still drive this selection logic.
                row.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnRowMouseLeftButtonDown), true);
                row.AddHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnRowMouseRightButtonDown), true);
            }
        }

        private void OnAssociatedObjectRowUnloaded(object sender, RowUnloadedEventArgs e)
        {
            GridViewRow row = e.Row as GridViewRow;
            if(row != null)
            {
                // This mirrors the registrations in OnAssociatedObjectRowLoaded. Without it, a row
                // container loaded again would get a second pair of handlers.
                row.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnRowMouseLeftButtonDown));
                row.RemoveHandler(UIElement.MouseRightButtonDownEvent, new MouseButtonEventHandler(OnRowMouseRightButtonDown));
            }
        }

        /// <summary>
        /// Finds the position item under the click, applies the click by its modifier keys, then
        /// refreshes the anchors and runs PostSelectionCommand.
        /// </summary>
        private void OnRowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is GridViewRow)
            {
                Button button = null;
                if (e.OriginalSource is FrameworkElement)
                {
                    // Clicks anywhere inside a Button leave the selection untouched.
                    button = (e.OriginalSource as FrameworkElement).ParentOfType<Button>();
                    if (button != null) return;
                }

                BaseOptionPositionItemData item = null;
                RoutedEventArgs args = e as RoutedEventArgs;
                if (args != null)
                {
                    // A RegularPolygon source ends handling with no change and no command.
                    if (args.OriginalSource is global::Microsoft.Expression.Shapes.RegularPolygon)
                    {
                        return;
                    }
                    else if (args.OriginalSource is System.Windows.Shapes.Path)
                    {
                        // Inside an ATActionMenu the row's item is used, because the Path's own
                        // DataContext there need not be the position. Elsewhere the Path's
                        // DataContext is taken.
                        ATActionMenu actionMenu = (args.OriginalSource as System.Windows.Shapes.Path).ParentOfType<ATActionMenu>();
                        if (actionMenu != null)
                        {
                            item = (sender as GridViewRow).DataContext as BaseOptionPositionItemData;
                        }
                        else
                        {
                            item = (args.OriginalSource as System.Windows.Shapes.Path).DataContext as BaseOptionPositionItemData;
                        }
                    }
                    else if (args.OriginalSource is Border)
                    {
                        ATActionMenu actionMenu = (args.OriginalSource as Border).ParentOfType<ATActionMenu>();
                        if (actionMenu != null)
                        {
                            item = (sender as GridViewRow).DataContext as BaseOptionPositionItemData;
                        }
                        else
                        {
                            item = (args.OriginalSource as Border).DataContext as BaseOptionPositionItemData;
                        }
                    }
                    else if (args.OriginalSource is FrameworkElement)
                    {
                        // Any other element supplies its DataContext. If that is not a position
                        // item, the click is ignored below.
                        FrameworkElement element = args.OriginalSource as FrameworkElement;
                        if (element != null)
                        {
                            item = element.DataContext as BaseOptionPositionItemData;
                        }
                    }
                }

                if (item == null) return;

                // Set only after a target item is found, so the early returns above never leave
                // the shared flag raised.
                _isSelectionInProgress = true;

                // if summary data is selected first
                if (item.IsSummaryData)
                {
                    // A summary row ignores modifiers and adds every FlattenedList row to the
                    // selection.
                    SelectAllItems();
                }
                else
                {
                    // Modifiers are matched exactly. A combination such as Ctrl+Shift hits no case
                    // and changes nothing, but the anchors and command below still run.
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            //Clear selected items
                            if (item.IsSelected)
                            {
                                // A plain click on an already selected row collapses the selection
                                // to that row. If it is a strategy, its own legs are kept.
                                if (SelectedItems.Count > 0)
                                {
                                    UnselectAllItemsExceptThis(item);
                                }
                            }
                            else
                            {
                                // A plain click on an unselected row replaces the whole selection
                                // with that row and, for a strategy, its legs.
                                UnselectAllSelectedItems();
                                SelectItem(item);
                            }

                            break;
                        case ModifierKeys.Control:
                            //Add or remove:
                            if (item.IsSelected)
                            {
                                // Ctrl on a selected row removes it. UnselectItem also removes a
                                // strategy's legs.
                                if (!item.IsLegData)
                                {
                                    UnselectItem(item);
                                }
                                else
                                {
                                    UnselectItem(item);
                                    
                                    //Unselect parent
                                    List<BaseOptionPositionItemData> parentItems = SelectedItems.Where(
                                        delegate(BaseOptionPositionItemData entry) { return !entry.IsLegData; }).ToList();
                                    // Deselecting one leg also deselects the first selected
                                    // strategy whose StrategyLegs holds it, because a strategy
                                    // cannot stay selected without all its legs. Only the parent
                                    // is removed here; its other legs stay selected.
                                    foreach (BaseOptionPositionItemData parentItem in parentItems)
                                    {
                                        if (parentItem.IsExpandable && parentItem.StrategyLegs.Contains(item))
                                        {
                                            parentItem.IsSelected = false;
                                            SelectedItems.Remove(parentItem);
                                            break;
                                        }
                                    }
                                }

                                // unselect summary item too
                                BaseOptionPositionItemData summaryItem = SelectedItems.Where(
                                    delegate(BaseOptionPositionItemData entry) { return entry.IsSummaryData; }).SingleOrDefault();
                                
                                // The summary row is removed because the selection is no longer
                                // everything. UnselectItem accepts the null that SingleOrDefault
                                // returns when no summary is selected. SingleOrDefault throws if
                                // more than one summary entry is selected.
                                UnselectItem(summaryItem);
                            }
                            else
                            {
                                SelectItem(item);
                            }

                            break;
                        case ModifierKeys.Shift:
                            //Select and keep the items between first selected and last selected
                            int currentIndex = FlattenedList.IndexOf(item);
                            // legsCount widens the range so a strategy clicked at the range edge
                            // brings its following legs along.
                            int legsCount = 0;
                            if (!item.IsLegData && item.IsExpandable)
                            {
                                legsCount = item.StrategyLegs.Count;
                            }

                            // Shift on a selected row trims the range after it. For example, with
                            // anchors 2..9 and a click on index 4, a strategy with 2 legs, indices
                            // 7 to 9 are deselected.
                            if (item.IsSelected)
                            {
                                //if unselect
                                SelectUnselectItemsBaseOnIndex(currentIndex + legsCount + 1, _selectedLastIndex, false);
                            }
                            else 
                            {
                                // With no anchors, a Shift-click acts like a plain add of the
                                // clicked row.
                                if (_selectedFirstIndex != -1 && _selectedLastIndex != -1)
                                {
                                    if (currentIndex < _selectedFirstIndex)
                                    {
                                        // The click is above the range, so the rows from the click
                                        // down to just before the first anchor are added.
                                        SelectUnselectItemsBaseOnIndex(currentIndex, _selectedFirstIndex - 1, true);

                                    }
                                    else if (currentIndex > _selectedLastIndex)
                                    {
                                        // The click is below the range. For example, with anchors
                                        // 3..5 and a click on index 8, a strategy with 2 legs,
                                        // indices 6 to 10 are selected.
                                        SelectUnselectItemsBaseOnIndex(_selectedLastIndex + 1, currentIndex + legsCount, true);
                                    }
                                    else if (currentIndex > _selectedFirstIndex && currentIndex < _selectedLastIndex)
                                    {
                                        // The click is inside the range, so everything from just
                                        // after the first anchor through the clicked row and its
                                        // legs is selected again. A click exactly on an anchor
                                        // matches none of these branches.
                                        SelectUnselectItemsBaseOnIndex(_selectedFirstIndex + 1, currentIndex + legsCount, true);
                                    }
                                }
                                else
                                {
                                    SelectItem(item);
                                }
                            }

                            break;
                    }
                }

                if (SelectedItems.Count > 0)
                {
                    if (FlattenedList != null)
                    {
                        // The anchors are refreshed from insertion order. When the selection is
                        // empty they keep their previous values.
                        _selectedFirstIndex = FlattenedList.IndexOf(SelectedItems.First());
                        _selectedLastIndex = FlattenedList.IndexOf(SelectedItems.Last());
                    }
                }

                if (PostSelectionCommand != null)
                {
                    PostSelectionCommand.Execute(null);
                }

                // must set to false last, otherwise will trigger Execute(null) above twice
                _isSelectionInProgress = false;
            }
        }

        /// <summary>
        /// Ctrl+A with no other modifier selects every row and runs the command. The anchors are
        /// not recomputed here.
        /// </summary>
        private void OnAssociatedObjectKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.A)
            {
                _isSelectionInProgress = true;
                SelectAllItems();
                if (PostSelectionCommand != null)
                {
                    PostSelectionCommand.Execute(null);
                }
                _isSelectionInProgress = false;
            }
        }

        /// <summary>
        /// Right-clicking an unselected row makes it the only selection, while an already selected
        /// row leaves a multi-row selection as it is. The command runs in both cases, and also when
        /// no item was found.
        /// </summary>
        private void OnRowMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is GridViewRow)
            {
                BaseOptionPositionItemData item = null;
                RoutedEventArgs args = e as RoutedEventArgs;
                if (args != null)
                {
                    if (args.OriginalSource is global::Microsoft.Expression.Shapes.RegularPolygon)
                    {
                        return;
                    }
                    else if (args.OriginalSource is FrameworkElement)
                    {
                        FrameworkElement element = args.OriginalSource as FrameworkElement;
                        if (element != null)
                        {
                            item = element.DataContext as BaseOptionPositionItemData;
                        }
                    }
                }

                if (item != null)
                {
                    // The flag is raised only on this path. When nothing changes, no IsSelected
                    // events occur to suppress.
                    if (!item.IsSelected)
                    {
                        _isSelectionInProgress = true;
                        UnselectAllSelectedItems();
                        SelectItem(item);
                    }
                }

                // Unlike the left-click path, FlattenedList is not checked for null before
                // IndexOf.
                if (SelectedItems.Count > 0)
                {
                    _selectedFirstIndex = FlattenedList.IndexOf(SelectedItems.First());
                    _selectedLastIndex = FlattenedList.IndexOf(SelectedItems.Last());
                }

                if (PostSelectionCommand != null)
                {
                    PostSelectionCommand.Execute(null);
                }
                
                // must set to false last, otherwise will trigger Execute(null) above twice
                _isSelectionInProgress = false;
            }
        }

        /// <summary>
        /// Reacts only to strategy items whose IsSelected changes from outside the behavior's own
        /// handlers. When one becomes selected, the grid scrolls it toward the vertical centre and
        /// the anchors are refreshed.
        /// </summary>
        private void OnPositionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is StrategyPositionItemData && "IsSelected".Equals(e.PropertyName) && !_isSelectionInProgress)
            {
                StrategyPositionItemData item = sender as StrategyPositionItemData;
                if (item.IsSelected)
                {
                    // The first GridViewScrollViewer inside the grid is taken as the scrolling
                    // host.
                    GridViewScrollViewer viewer = (from element in AssociatedObject.ChildrenOfType<GridViewScrollViewer>()
                                                   select element).FirstOrDefault();
                    if (viewer != null)
                    {
                        // ContainerFromItem gives null for an item whose row is not currently
                        // generated. Such an item is not scrolled to, but the anchors below are
                        // still refreshed.
                        GridViewRow row = AssociatedObject.ItemContainerGenerator.ContainerFromItem(sender) as GridViewRow;
                        if (row != null)
                        {
                            try
                            {
                                // The row's top edge is measured relative to the grid and moved to
                                // the grid's mid-height. For example, with a grid 400 high and a
                                // row top at 350, the offset is 150 and the viewer scrolls down by
                                // 150.
                                double halfControlHeight = AssociatedObject.ActualHeight / 2;
                                GeneralTransform gt = row.TransformToVisual(AssociatedObject);
                                Point p = gt.Transform(new System.Windows.Point(0, 0));
                                double offset = p.Y - halfControlHeight;
                                viewer.ScrollToVerticalOffset(viewer.VerticalOffset + offset);
                            }
                            catch (ArgumentException ex)
                            {
                                // TransformToVisual throws ArgumentException when the row and grid
                                // share no visual ancestor. The scroll is then skipped and the
                                // error logged.
                                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                            }
                        }
                    }

                    if (SelectedItems.Count > 0)
                    {
                        _selectedFirstIndex = FlattenedList.IndexOf(SelectedItems.FirstOrDefault());
                        _selectedLastIndex = FlattenedList.IndexOf(SelectedItems.LastOrDefault());
                    }
                }
            }
        }

        /// <summary>
        /// Static property-changed callback, so it reaches instance state through the sender cast.
        /// </summary>
        private static void OnFlattenedListPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PositionsSelectionBehavior behavior = sender as PositionsSelectionBehavior;

            // The old items are unsubscribed so the behavior no longer reacts to rows it no longer
            // shows.
            if (e.OldValue != null)
            {
                ObservableCollection<BaseOptionPositionItemData> positions = e.OldValue as ObservableCollection<BaseOptionPositionItemData>;
                foreach (BaseOptionPositionItemData item in positions)
                {
                    item.PropertyChanged -= behavior.OnPositionsPropertyChanged;
                }
            }

            if (e.NewValue != null)
            {
                ObservableCollection<BaseOptionPositionItemData> positions = e.NewValue as ObservableCollection<BaseOptionPositionItemData>;
                foreach (BaseOptionPositionItemData item in positions)
                {
                    // Removing first prevents a double subscription when an item is in both the
                    // old and new lists. Only items present at assignment are hooked; items added
                    // to the collection later are not.
                    item.PropertyChanged -= behavior.OnPositionsPropertyChanged;
                    item.PropertyChanged += behavior.OnPositionsPropertyChanged;
                }

                // The anchors are recomputed against the new list, and IndexOf gives -1 for a
                // selected item the new list lacks.
                if (behavior.SelectedItems != null && behavior.SelectedItems.Count > 0)
                {
                    behavior._selectedFirstIndex = positions.IndexOf(behavior.SelectedItems.FirstOrDefault());
                    behavior._selectedLastIndex = positions.IndexOf(behavior.SelectedItems.LastOrDefault());
                }
                else
                {
                    behavior._selectedFirstIndex = -1;
                    behavior._selectedLastIndex = -1;
                }
            }

            // Resets the shared flag whichever instance receives a new list.
            _isSelectionInProgress = false;
        }

        /// <summary>
        /// Only Loaded and Unloaded are unhooked here; the row and key handlers are released by
        /// OnAssociatedObjectUnloaded.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (AssociatedObject != null)
            {
                AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
                AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            }
        }

        #endregion
        #region Methods

        private void UnselectAllItemsExceptThis(BaseOptionPositionItemData item)
        {
            if (item != null)
            {
                // A snapshot is iterated because entries are removed from SelectedItems inside the
                // loop.
                List<BaseOptionPositionItemData> items = SelectedItems.ToList();
                // For a strategy or single row, other rows are dropped, and legs are dropped
                // unless they belong to the clicked expandable strategy.
                if (!item.IsLegData)
                {
                    foreach (BaseOptionPositionItemData selectedItem in items)
                    {
                        if (selectedItem.IsLegData)
                        {
                            // Only unselect legs if a non-strategy is selected or a different strategy is selected
                            if (!item.IsExpandable || (item.IsExpandable && !item.StrategyLegs.Contains(selectedItem)))
                            {
                                selectedItem.IsSelected = false;
                                SelectedItems.Remove(selectedItem);
                            }
                        }
                        else if (!selectedItem.Equals(item))
                        {
                            selectedItem.IsSelected = false;
                            SelectedItems.Remove(selectedItem);
                        }
                    }
                }
                else
                {
                    // For a leg, everything else is dropped, including its parent strategy and
                    // sibling legs.
                    foreach (BaseOptionPositionItemData selectedItem in items)
                    {
                        if (!selectedItem.Equals(item))
                        {
                            selectedItem.IsSelected = false;
                            SelectedItems.Remove(selectedItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each remaining item has its IsSelected flag cleared as well as being removed from the
        /// collection, so no item is left flagged after the clear.
        /// </summary>
        private void UnselectAllSelectedItems()
        {
            List<BaseOptionPositionItemData> items = SelectedItems.ToList();
            foreach (BaseOptionPositionItemData selectedItem in items)
            {
                selectedItem.IsSelected = false;
                SelectedItems.Remove(selectedItem);
            }
        }

        /// <summary>
        /// The item itself is added without a duplicate check, so callers pass only unselected
        /// items. Legs are added only when missing.
        /// </summary>
        private void SelectItem(BaseOptionPositionItemData item)
        {
            if (item != null)
            {
                item.IsSelected = true;
                SelectedItems.Add(item);
                if (!item.IsLegData && item.IsExpandable)
                {
                    // A strategy's legs are selected with it, which keeps the rule that a selected
                    // strategy brings all its legs.
                    foreach (StrategyLegPositionItemData child in item.StrategyLegs)
                    {
                        if (!SelectedItems.Contains(child))
                        {
                            child.IsSelected = true;
                            SelectedItems.Add(child);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for null. Remove drops only the first matching entry, and a strategy's legs
        /// are removed with it.
        /// </summary>
        private void UnselectItem(BaseOptionPositionItemData item)
        {
            if (item != null)
            {
                item.IsSelected = false;
                SelectedItems.Remove(item);

                if (!item.IsLegData && item.IsExpandable)
                {
                    foreach (StrategyLegPositionItemData child in item.StrategyLegs)
                    {
                        child.IsSelected = false;
                        SelectedItems.Remove(child);
                    }
                }

            }
        }

        /// <summary>
        /// Rows already flagged IsSelected but absent from SelectedItems are not added.
        /// </summary>
        private void SelectAllItems()
        {
            foreach (BaseOptionPositionItemData data in FlattenedList)
            {
                // The double check avoids adding duplicates and leaves an existing entry in its
                // original insertion position.
                if (!SelectedItems.Contains(data) && !data.IsSelected)
                {
                    data.IsSelected = true;
                    SelectedItems.Add(data);
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive, and a start past the end does nothing. For example, (6, 10,
        /// true) touches five entries. The range is taken as given, so a strategy in it does not
        /// bring along legs outside the bounds.
        /// </summary>
        private void SelectUnselectItemsBaseOnIndex(int startIndex, int endIndex, bool needToSelect)
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (needToSelect)
                {
                    FlattenedList[i].IsSelected = true;
                    if (!SelectedItems.Contains(FlattenedList[i]))
                    {
                        SelectedItems.Add(FlattenedList[i]);
                    }
                }
                else
                {
                    FlattenedList[i].IsSelected = false;
                    SelectedItems.Remove(FlattenedList[i]);
                }
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Mutated in place by every gesture; the binding source owns the instance.
        /// </summary>
        public ObservableCollection<BaseOptionPositionItemData> SelectedItems
        {
            get { return (ObservableCollection<BaseOptionPositionItemData>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// Setting this runs OnFlattenedListPropertyChanged, which moves the PropertyChanged
        /// subscriptions and the anchors to the new list.
        /// </summary>
        public ObservableCollection<BaseOptionPositionItemData> FlattenedList
        {
            get { return (ObservableCollection<BaseOptionPositionItemData>)GetValue(FlattenedListProperty); }
            set { SetValue(FlattenedListProperty, value); }
        }

        /// <summary>
        /// Null is allowed; every call site checks for it before executing.
        /// </summary>
        public ICommand PostSelectionCommand
        {
            get { return (ICommand)GetValue(PostSelectionCommandProperty); }
            set { SetValue(PostSelectionCommandProperty, value); }
        }

        #endregion
    }
}
