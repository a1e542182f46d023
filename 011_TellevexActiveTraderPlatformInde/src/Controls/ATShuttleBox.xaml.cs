/*
 * Keeps SelectedItems in step with the IsSelected flags of the leaves in the AvailableItems tree,
 * and lets the user reorder SelectedItems. One shared PropertyChanged handler is attached to every
 * node and one CollectionChanged handler to the root collection. Together they push a parent's
 * selection down to its children, roll a leaf's change up to its root parent, and keep IsSelectAll
 * equal to whether every root is selected. Four private flags stop these updates from feeding back
 * into each other. Dispose detaches the handlers, and assigning a new AvailableItems moves them
 * from the old collection to the new one.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class ATShuttleBox : UserControl, IDisposable
    {
        /// <summary>
        /// Assigning a collection detaches the handlers from the previous one and attaches them to
        /// the new one, in OnAvailableItemsChanged.
        /// </summary>
        public static readonly DependencyProperty AvailableItemsProperty =
                DependencyProperty.Register("AvailableItems", typeof(ObservableCollection<IShuttleBoxItem>),
                    typeof(ATShuttleBox), new PropertyMetadata(null, OnAvailableItemsChanged));
        /// <summary>
        /// Assigning a collection reconciles it against the tree's leaves; entries that are not
        /// leaves of the tree stay in it.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
                DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<IShuttleBoxItem>),
                    typeof(ATShuttleBox), new PropertyMetadata(null, OnSelectedItemsChanged));
        public static readonly DependencyProperty AvailableItemNameProperty =
                DependencyProperty.Register("AvailableItemName", typeof(string),
                    typeof(ATShuttleBox), new PropertyMetadata("Available Items"));

        public static readonly DependencyProperty SelectedItemNameProperty =
            DependencyProperty.Register("SelectedItemName", typeof(string),
                typeof(ATShuttleBox), new PropertyMetadata("Selected Items"));

        /// <summary>
        /// When the user changes it, the value is pushed to the enabled root items; when
        /// SetIsSelectAll changes it, it only mirrors them.
        /// </summary>
        public static readonly DependencyProperty IsSelectAllProperty =
            DependencyProperty.Register("IsSelectAll", typeof(bool),
                typeof(ATShuttleBox), new PropertyMetadata(false, OnIsSelectAllChanged));

        public static readonly DependencyProperty SelectedItemMoverProperty =
            DependencyProperty.Register("SelectedItemMover", typeof(bool),
                typeof(ATShuttleBox), new PropertyMetadata(false));

        /// <summary>
        /// Set to true whenever this control adds to or removes from SelectedItems; nothing here
        /// sets it back to false.
        /// </summary>
        public static readonly DependencyProperty IsDirtyProperty =
            DependencyProperty.Register("IsDirty", typeof(bool),
                typeof(ATShuttleBox), new PropertyMetadata(false));

        /// <summary>
        /// True while a parent pushes its state to its children, so each child's change skips the
        /// roll-up to its root.
        /// </summary>
        private bool _selectionInProcess = false;
        /// <summary>
        /// Set just before a roll-up assigns a root's IsSelected, so that root's own change event
        /// is consumed instead of being pushed back down to its children.
        /// </summary>
        private bool _isParentSelected = false;
        /// <summary>
        /// True while IsSelectAll is being pushed to the roots, so SetIsSelectAll does not
        /// recompute it halfway through.
        /// </summary>
        private bool _selectionAllInProcess = false;
        /// <summary>
        /// Set when SetIsSelectAll changes IsSelectAll, so OnIsSelectAllChanged ignores that change
        /// instead of pushing it to the roots.
        /// </summary>
        private bool _isRootSelected = false;

        public ATShuttleBox()
        {
            InitializeComponent();
            // Bindings inside the grid resolve against this control's own properties.
            this.ShuttleGrid.DataContext = this;
        }

        public ObservableCollection<IShuttleBoxItem> AvailableItems
        {
            get { return (ObservableCollection<IShuttleBoxItem>)GetValue(AvailableItemsProperty); }
            set { SetValue(AvailableItemsProperty, value); }
        }

        public ObservableCollection<IShuttleBoxItem> SelectedItems
        {
            get { return (ObservableCollection<IShuttleBoxItem>)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public string AvailableItemName
        {
            get { return (string)GetValue(AvailableItemNameProperty); }
            set { SetValue(AvailableItemNameProperty, value); }
        }

        public string SelectedItemName
        {
            get { return (string)GetValue(SelectedItemNameProperty); }
            set { SetValue(SelectedItemNameProperty, value); }
        }

        public bool IsSelectAll
        {
            get { return (bool)GetValue(IsSelectAllProperty); }
            set { SetValue(IsSelectAllProperty, value); }
        }

        public bool SelectedItemMover
        {
            get { return (bool)GetValue(SelectedItemMoverProperty); }
            set { SetValue(SelectedItemMoverProperty, value); }
        }

        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            set { SetValue(IsDirtyProperty, value); }
        }

        /// <summary>
        /// Created once, on first use, and shared by every node, so a single -= per node detaches
        /// it.
        /// </summary>
        public PropertyChangedEventHandler PropertyChangedEventHandler { get; set; }

        public NotifyCollectionChangedEventHandler CollectionChangedHandler { get; set; }


        /// <summary>
        /// Subscribes depth first, children before the node itself, and refreshes IsSelectAll; a
        /// null item is skipped.
        /// </summary>
        private static void AddPropertyChange(ATShuttleBox atShuttleBox, IShuttleBoxItem item)
        {
            if (item != null)
            {
                if (item.HasChildren)
                {
                    foreach (IShuttleBoxItem child in item.Children)
                    {
                        ATShuttleBox.AddPropertyChange(atShuttleBox, child);
                    }
                }

                InitializePropertyChangeEventHandler(atShuttleBox);
                item.PropertyChanged += atShuttleBox.PropertyChangedEventHandler;
                SetIsSelectAll(atShuttleBox);
            }
        }

        private static void InitializePropertyChangeEventHandler(ATShuttleBox atShuttleBox)
        {
            if (atShuttleBox.PropertyChangedEventHandler == null)
            {
                // Reacts only to IsSelected. A leaf updates SelectedItems and, unless a parent
                // cascade is running, rolls its change up to its root; a parent pushes its state
                // down to its children. Example: root R has selected leaves A and B. Unchecking A
                // removes A, finds that not all of R's children are selected, sets the flag and
                // clears R. R's own event then only clears the flag, so B stays selected.
                atShuttleBox.PropertyChangedEventHandler = (sender, arg) =>
                {
                    if ("IsSelected".Equals(arg.PropertyName))
                    {
                        IShuttleBoxItem item = sender as IShuttleBoxItem;
                        if (item.HasChildren == false && atShuttleBox.SelectedItems != null)
                        {
                            if (item.IsSelected)
                            {
                                atShuttleBox.SelectedItems.Add(item);
                                atShuttleBox.IsDirty = true;
                            }
                            else
                            {
                                atShuttleBox.SelectedItems.Remove(item);
                                atShuttleBox.IsDirty = true;
                            }
                            if (atShuttleBox._selectionInProcess == false)
                            {
                                foreach (IShuttleBoxItem rootItem in atShuttleBox.AvailableItems)
                                {
                                    // Only roots whose direct Children contain the leaf are
                                    // recomputed.
                                    if (rootItem.Children != null && rootItem.Children.Contains(item))
                                    {
                                        bool rootSelectionStatus =
                                            rootItem.Children.All(child => child.IsSelected);
                                        if (rootSelectionStatus != rootItem.IsSelected)
                                        {
                                            atShuttleBox._isParentSelected = true;
                                            rootItem.IsSelected = rootSelectionStatus;
                                        }
                                    }
                                }
                            }
                            SetIsSelectAll(atShuttleBox);
                        }
                        else
                        {
                            // This branch is reached for parents, and for leaves when
                            // SelectedItems is null.
                            if (!atShuttleBox._isParentSelected)
                            {
                                if (item.Children != null)
                                {
                                    // The earlier value is restored rather than cleared, so a
                                    // nested parent does not end an outer parent's cascade.
                                    bool wasInProcess = atShuttleBox._selectionInProcess;
                                    atShuttleBox._selectionInProcess = true;
                                    foreach (var child in item.Children)
                                    {
                                        child.IsSelected = item.IsSelected;
                                    }
                                    atShuttleBox._selectionInProcess = wasInProcess;
                                }
                            }
                            else
                            {
                                // This event came from a roll-up, so it is consumed once instead
                                // of cascading down.
                                atShuttleBox._isParentSelected = false;
                            }
                        }
                    }
                };
            }
        }
        /// <summary>
        /// An empty root collection counts as all selected, because Any finds no unselected root.
        /// </summary>
        private static void SetIsSelectAll(ATShuttleBox atShuttleBox)
        {
            if (!atShuttleBox._selectionAllInProcess)
            {
                bool allSelected = !atShuttleBox.AvailableItems.Any(child => child.IsSelected == false);
                if (allSelected != atShuttleBox.IsSelectAll)
                {
                    atShuttleBox._isRootSelected = true;
                    atShuttleBox.IsSelectAll = allSelected;
                }
            }
        }
        /// <summary>
        /// Detaches only once CollectionChangedHandler exists, first from the root collection and
        /// then from every node.
        /// </summary>
        public void Dispose()
        {
            if (AvailableItems != null && CollectionChangedHandler != null)
            {
                AvailableItems.CollectionChanged -= CollectionChangedHandler;
                UnSubscribePropertyChangedHandler(AvailableItems);
            }
        }

        /// <summary>
        /// Removes the shared handler from each non-null node and its descendants; removing a
        /// handler that is not attached leaves the event unchanged.
        /// </summary>
        private void UnSubscribePropertyChangedHandler(ObservableCollection<IShuttleBoxItem> ShuttleBoxItemList)
        {
            foreach (IShuttleBoxItem item in ShuttleBoxItemList)
            {
                if (item != null && PropertyChangedEventHandler != null)
                {
                    if (item.HasChildren)
                    {
                        UnSubscribePropertyChangedHandler(item.Children);
                    }
                    item.PropertyChanged -= PropertyChangedEventHandler;
                }
            }
        }

        /// <summary>
        /// Removes every leaf under the given nodes from SelectedItems, and sets IsDirty only when
        /// a removal actually happens.
        /// </summary>
        private static void RemoveSelectedLeaves(ATShuttleBox atShuttleBox, IEnumerable<IShuttleBoxItem> items)
        {
            foreach (IShuttleBoxItem item in items)
            {
                if (item == null)
                {
                    continue;
                }
                if (item.HasChildren)
                {
                    RemoveSelectedLeaves(atShuttleBox, item.Children);
                }
                else if (atShuttleBox.SelectedItems != null && atShuttleBox.SelectedItems.Remove(item))
                {
                    atShuttleBox.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Reconciles SelectedItems with the tree: selected leaves missing from it are appended,
        /// unselected leaves are removed, and parents are only recursed into. Does nothing when
        /// SelectedItems is null.
        /// </summary>
        private static void GetSelectedItems(ATShuttleBox atShuttleBox, ObservableCollection<IShuttleBoxItem> Children)
        {
            if (atShuttleBox.SelectedItems != null)
            {
                foreach (var child in Children)
                {
                    if (child.HasChildren)
                    {
                        GetSelectedItems(atShuttleBox, child.Children);
                    }
                    else
                    {
                        if (child.IsSelected)
                        {
                            if (atShuttleBox.SelectedItems.Contains(child) == false)
                            {
                                atShuttleBox.SelectedItems.Add(child);
                                atShuttleBox.IsDirty = true;
                            }
                        }
                        else
                        {
                            if (atShuttleBox.SelectedItems.Remove(child))
                            {
                                atShuttleBox.IsDirty = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the highlighted entry by offsetValue within SelectedItems by removing it and
        /// reinserting it at the target index. With A, B, C and B highlighted, -1 removes B and
        /// inserts it at 0, giving B, A, C. A target outside 0..Count-1, such as moving the last
        /// entry down, does nothing.
        /// </summary>
        private void MoveSelectedItem(int offsetValue)
        {
            if (this.SelectedItems != null)
            {
                int selectedIndex = -1;
                if (this.ListSelectedItems.SelectedIndex != -1 && this.ListSelectedItems.SelectedItem is IShuttleBoxItem)
                {
                    IShuttleBoxItem item = (IShuttleBoxItem)this.ListSelectedItems.SelectedItem;
                    selectedIndex = this.SelectedItems.IndexOf(item);
                    selectedIndex += offsetValue;
                    if (selectedIndex >= 0 && selectedIndex < this.SelectedItems.Count)
                    {
                        this.SelectedItems.Remove(item);
                        this.SelectedItems.Insert(selectedIndex, item);
                        this.ListSelectedItems.SelectedIndex = selectedIndex;
                        this.ListSelectedItems.ScrollIntoView(item);
                    }
                }
            }
        }

        /// <summary>
        /// An empty or null tree leaves the new collection as it is.
        /// </summary>
        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ATShuttleBox atShuttleBox = (ATShuttleBox)d;
            if (atShuttleBox.AvailableItems != null && atShuttleBox.AvailableItems.Count > 0)
            {
                ATShuttleBox.GetSelectedItems(atShuttleBox, atShuttleBox.AvailableItems);
            }
        }
        private static void OnAvailableItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Undoes the old collection's subscriptions and clears the handler, so a fresh one is
            // built below for the new collection.
            if (d is ATShuttleBox previousBox && e.OldValue is ObservableCollection<IShuttleBoxItem> oldItems && previousBox.CollectionChangedHandler != null)
            {
                oldItems.CollectionChanged -= previousBox.CollectionChangedHandler;
                previousBox.UnSubscribePropertyChangedHandler(oldItems);
                previousBox.CollectionChangedHandler = null;
            }
            if (d is ATShuttleBox atShuttleBox && atShuttleBox.AvailableItems != null && atShuttleBox.CollectionChangedHandler == null)
            {
                atShuttleBox.CollectionChangedHandler = (sender, arg) =>
                {
                    if (arg.Action == NotifyCollectionChangedAction.Add)
                    {
                        // Only the first entry of NewItems is subscribed and reconciled.
                        IShuttleBoxItem item = arg.NewItems[0] as IShuttleBoxItem;
                        ATShuttleBox.AddPropertyChange(atShuttleBox, item);
                        if (item != null)
                        {
                            ATShuttleBox.GetSelectedItems(atShuttleBox, new ObservableCollection<IShuttleBoxItem> { item });
                        }
                    }
                    else if (arg.Action == NotifyCollectionChangedAction.Remove && arg.OldItems != null)
                    {
                        // The removed items are copied into a collection so the shared unsubscribe
                        // and removal helpers can walk them.
                        ObservableCollection<IShuttleBoxItem> removedItems = new ObservableCollection<IShuttleBoxItem>(arg.OldItems.OfType<IShuttleBoxItem>());
                        atShuttleBox.UnSubscribePropertyChangedHandler(removedItems);
                        ATShuttleBox.RemoveSelectedLeaves(atShuttleBox, removedItems);
                    }
                    else if (arg.Action == NotifyCollectionChangedAction.Reset && atShuttleBox.SelectedItems != null)
                    {
                        // Clear names no old items and leaves the tree empty, so the selected leaves
                        // still listed are the ones that went.
                        ObservableCollection<IShuttleBoxItem> removedItems = new ObservableCollection<IShuttleBoxItem>(atShuttleBox.SelectedItems);
                        atShuttleBox.UnSubscribePropertyChangedHandler(removedItems);
                        ATShuttleBox.RemoveSelectedLeaves(atShuttleBox, removedItems);
                    }
                };
                // Existing items are subscribed after the collection handler is attached, and then
                // the whole tree is reconciled into SelectedItems.
                atShuttleBox.AvailableItems.CollectionChanged += atShuttleBox.CollectionChangedHandler;

                foreach (IShuttleBoxItem item in atShuttleBox.AvailableItems)
                {
                    ATShuttleBox.AddPropertyChange(atShuttleBox, item);
                }
                ATShuttleBox.GetSelectedItems(atShuttleBox, atShuttleBox.AvailableItems);
            }
        }

        private static void OnIsSelectAllChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ATShuttleBox atShuttleBox && atShuttleBox.AvailableItems != null)
            {
                // A user change is pushed to enabled roots only, so disabled roots keep their
                // state. Each root change then cascades to its children through the property
                // handler.
                if (atShuttleBox._isRootSelected == false)
                {
                    atShuttleBox._selectionAllInProcess = true;
                    foreach (IShuttleBoxItem item in atShuttleBox.AvailableItems)
                    {
                        if (item.IsEnabled)
                        {
                            item.IsSelected = (bool)e.NewValue;
                        }
                    }
                    atShuttleBox._selectionAllInProcess = false;
                }
                else
                {
                    // The change came from SetIsSelectAll, so it is consumed without touching the
                    // roots.
                    atShuttleBox._isRootSelected = false;
                }
            }
        }

        /// <summary>
        /// The up and down buttons move the highlighted entry one place toward the start or the end
        /// of SelectedItems.
        /// </summary>
        private void OnButtonMoveUpClick(object sender, RoutedEventArgs e)
        {
            this.MoveSelectedItem(-1);
        }

        private void OnButtonMoveDownClick(object sender, RoutedEventArgs e)
        {
            this.MoveSelectedItem(1);
        }
    }
}
