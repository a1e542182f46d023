using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

// ReSharper disable CheckNamespace
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
    // ReSharper restore CheckNamespace
{
    /// <summary>
    /// A user control for representing a liquid quote.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Control" />
    /// <seealso cref="System.IDisposable" />
    public class LiquidQuoteControl : Control, IDisposable
    {
        /// <summary>
        /// The vertical scroll bar
        /// </summary>
        private ScrollBar _verticalScrollBar;

        /// <summary>
        /// The items panel
        /// </summary>
        private LiquidQuotePanel _itemsPanel;

        /// <summary>
        /// The _internal items
        /// </summary>
        private List<LiquidQuoteCellContentProvider> _internalItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiquidQuoteControl"/> class.
        /// </summary>
        public LiquidQuoteControl()
        {
            // Ties the control to its default style, which must supply the parts named
            // "ItemsPanel" and "VerticalScrollBar" that OnApplyTemplate looks up.
            DefaultStyleKey = typeof(LiquidQuoteControl);

            // The SizeChanged handler is attached in OnLoaded rather than here, so resizes before
            // the first load do not redraw the panel.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            
        }

        #region Items source
        /// <summary>
        /// ItemsSource dependency property definition
        /// </summary>
        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource",
            typeof(IEnumerable),
            typeof(LiquidQuoteControl),
            new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        /// <summary>
        /// Gets or sets the items source.
        /// </summary>
        /// <value>
        /// The items source.
        /// </value>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }
        #endregion

        #region ItemsSourceInitialized
        /// <summary>
        /// ItemsSourceInitialized dependency property
        /// </summary>
        public static DependencyProperty ItemsSourceInitializedProperty =
            DependencyProperty.Register("ItemsSourceInitialized",
            typeof(bool),
            typeof(LiquidQuoteControl),

            new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether [items source initialized].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [items source initialized]; otherwise, <c>false</c>.
        /// </value>
        public bool ItemsSourceInitialized
        {
            get { return (bool)GetValue(ItemsSourceInitializedProperty); }
            set { SetValue(ItemsSourceInitializedProperty, value); }
        }
        #endregion

        #region ItemTemplate
        /// <summary>
        /// ItemTemplate dependency property definition
        /// </summary>
        public static DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(LiquidQuoteControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the item template.
        /// </summary>
        /// <value>
        /// The item template.
        /// </value>
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }
        #endregion

        #region ItemSelectorTemplate
        /// <summary>
        /// ItemTemplateSelector dependency property definition
        /// </summary>
        public static DependencyProperty ItemTemplateSelectorProperty =
            DependencyProperty.Register(
            "ItemTemplateSelector",
            typeof(IDataTemplateSelector),
            typeof(LiquidQuoteControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the item template selector.
        /// </summary>
        /// <value>
        /// The item template selector.
        /// </value>
        public IDataTemplateSelector ItemTemplateSelector
        {
            get
            {
                return (IDataTemplateSelector)GetValue(ItemTemplateSelectorProperty);
            }
            set
            {
                SetValue(ItemTemplateSelectorProperty, value);
            }
        }
        #endregion

        #region ResizeBasedOnColumnChange
        /// <summary>
        /// ResizeBasedOnColumnChange dependency property definition
        /// </summary>
        public static DependencyProperty ResizeBasedOnColumnChangeProperty =
            DependencyProperty.Register(
            "ResizeBasedOnColumnChange",
            typeof(bool),
            typeof(LiquidQuoteControl),
            new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether [resize based on column change].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [resize based on column change]; otherwise, <c>false</c>.
        /// </value>
        public bool ResizeBasedOnColumnChange
        {
            get
            {
                return (bool)GetValue(ResizeBasedOnColumnChangeProperty);
            }
            set
            {
                SetValue(ResizeBasedOnColumnChangeProperty, value);
            }
        }
        #endregion

        #region Vertical scroll bar
        /// <summary>
        /// Gets or sets the vertical scroll bar.
        /// </summary>
        /// <value>
        /// The vertical scroll bar.
        /// </value>
        public ScrollBar VerticalScrollBar
        {
            get
            {
                return _verticalScrollBar;
            }
            set
            {
                _verticalScrollBar = value;
            }
        }
        #endregion

        #region SelectedItem
        /// <summary>
        /// SelectedItem dependency property definition
        /// </summary>
        public static DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
            "SelectedItem",
            typeof(object),
            typeof(LiquidQuoteControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }
        #endregion

        #region Items panel
        /// <summary>
        /// Gets the items panel.
        /// </summary>
        /// <value>
        /// The items panel.
        /// </value>
        public LiquidQuotePanel ItemsPanel
        {
            get { return _itemsPanel; }
        } 
        #endregion

        #region Number of columns
        /// <summary>
        /// NumberOfColumns dependency property definition
        /// </summary>
        public static DependencyProperty NumberOfColumnsProperty = DependencyProperty.Register("NumberOfColumns",
        typeof(int),
        typeof(LiquidQuoteControl),
        new PropertyMetadata(0));

        /// <summary>
        /// Gets or sets the number of columns.
        /// </summary>
        /// <value>
        /// The number of columns.
        /// </value>
        public int NumberOfColumns
        {
            get
            {

                return (int)GetValue(NumberOfColumnsProperty);
            }

            set
            {
                SetValue(NumberOfColumnsProperty, value);
            }
        }
        #endregion

        #region Internal items
        /// <summary>
        /// Gets the internal item list.
        /// </summary>
        internal List<LiquidQuoteCellContentProvider> InternalItems
        {
            get
            {
                if (_internalItems == null)
                {
                    _internalItems = new List<LiquidQuoteCellContentProvider>();
                }

                return _internalItems;
            }
        } 
        #endregion

        #region Overrides
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            // Either part may be absent from the template; both fields then stay null and every
            // later use checks them first.
            _itemsPanel = GetTemplateChild("ItemsPanel") as LiquidQuotePanel;    // LiquidQuotePanel will be returned.
            _verticalScrollBar = GetTemplateChild("VerticalScrollBar") as ScrollBar;

            if (_itemsPanel != null)
            {
                // The panel is handed back a reference to this control so it can reach the cells
                // and scroll state when it lays out rows.
                _itemsPanel.Grid = this;
            }

            if (_verticalScrollBar != null)
            {
                // Each call to OnApplyTemplate adds the handler to whatever scroll bar the
                // template now holds; a re-applied template with the same bar gets it twice.
                _verticalScrollBar.Scroll += OnVerticalScrollBarScroll;
            }
        }
        #endregion

        /// <summary>
        /// Invalidates the scroll panel.
        /// </summary>
        /// <param name="isScrolling">if set to <c>true</c> [is scrolling].</param>
        public void InvalidateScrollPanel(bool isScrolling)
        {
            // Does nothing until the template has supplied a panel, so calls made before
            // OnApplyTemplate are dropped.
            if (ItemsPanel != null)
            {
                ItemsPanel.ResetRows(isScrolling);
            }
        }

        /// <summary>
        /// Scrolls down.
        /// </summary>
        public void ScrollDown()
        {
            if (VerticalScrollBar != null)
            {
                // Steps one row at a time and stops at Maximum, so the value never passes the
                // bar's range.
                if (VerticalScrollBar.Value + 1 <= VerticalScrollBar.Maximum)
                {
                    VerticalScrollBar.Value += 1;
                    InvalidateScrollPanel(true);
                }
            }
        }

        /// <summary>
        /// Scrolls up.
        /// </summary>
        public void ScrollUp()
        {
            if (VerticalScrollBar != null)
            {
                // Stops at zero so the first visible row is never above the top.
                if (VerticalScrollBar.Value > 0)
                {
                    VerticalScrollBar.Value -= 1;
                    InvalidateScrollPanel(true);
                }
            }
        }

        /// <summary>
        /// Disposes any resources held by the control.
        /// </summary>
        public void Dispose()
        {
            // Each provider is detached from OnItemSelected before it is disposed, so a disposed
            // cell cannot change the selection.
            if (InternalItems.Count > 0)
            {
                foreach (LiquidQuoteCellContentProvider item in InternalItems)
                {
                    // ReSharper disable once DelegateSubtraction
                    item.Selected -= OnItemSelected;
                    item.Dispose();
                }
            }

            // Emptying the list makes the next OnLoaded rebuild the cells from ItemsSource.
            InternalItems.Clear();
        }

        /// <summary>
        /// Clears the behaviors.
        /// </summary>
        /// <param name="_cell">The _cell.</param>
        public void ClearBehaviors(LiquidQuoteCellContentProvider _cell)
        {
            // GetChildBehaviors is called twice and only the second result is used.
            _cell.GetChildBehaviors();

            var behaviors = _cell.GetChildBehaviors();

            // Behaviors are cleared on every non-null child that has any, so nothing attached
            // through Interaction stays on a reused cell.
            foreach (FrameworkElement child in behaviors)
            {
                if (child != null)
                {
                    var childBehaviors = System.Windows.Interactivity.Interaction.GetBehaviors(child);

                    if (childBehaviors != null && childBehaviors.Count > 0)
                    {
                        childBehaviors.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A first load, or a load after the cells were disposed, rebuilds from ItemsSource;
            // the listener is removed before it is added so it is never attached twice.
            if (ItemsSource != null && InternalItems.Count <= 0)
            {
                UnregisterItemsSource(ItemsSource);
                RegisterItemsSource(ItemsSource);
                ResetItems(ItemsSource);
            }
            else
            {
                // If the cells already exist, only the rows are redrawn.
                InvalidateScrollPanel(true);
            }

            // Attached on every load; only OnUnloaded removes it, so repeated loads without an
            // unload add it more than once.
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Called when [unloaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
            UnregisterItemsSource(ItemsSource);

            SizeChanged -= OnSizeChanged;
        }

        /// <summary>
        /// Called when [size changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A plain resize just redraws the rows without the scrolling flag.
            if (!ResizeBasedOnColumnChange)
            {
                InvalidateScrollPanel(false);

                return;
            }

            // A resize caused by a column change is reported to the panel once, and the flag is
            // then cleared so the next resize is treated as a plain one.
            ItemsPanel.ArrangeRaisedOnColumnChange = true;
            ResizeBasedOnColumnChange = false;
            InvalidateScrollPanel(false);
        }

        /// <summary>
        /// Called when [vertical scroll bar scroll].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.Primitives.ScrollEventArgs"/> instance containing the event data.</param>
        private void OnVerticalScrollBarScroll(object sender, ScrollEventArgs e)
        {
            InvalidateScrollPanel(true);
        }

        /// <summary>
        /// Initializes the data.
        /// </summary>
        /// <param name="data">The data.</param>
        private void InitializeData(IEnumerable data)
        {
            // Old cells are removed and unhooked first, so a new source replaces the grid instead
            // of adding to it.
            Dispose();

            // Every item must be a QuoteField; any other type throws an InvalidCastException
            // inside the loop.
            foreach (QuoteField quoteField in data)
            {
                // Hidden fields get no cell, so cell positions count only the visible fields.
                if (!quoteField.IsVisible)
                {
                    continue;
                }

                // Without a template selector no cells are built at all, yet the source is still
                // marked as initialized.
                if (ItemTemplateSelector != null)
                {
                    DataTemplate dataTemplate = ItemTemplateSelector.SelectTemplate(quoteField, null);

                    // Fields shown as News, Sector, Industry, IndustryGroup or SubIndustry are
                    // built without a context menu; every other field type gets one.
                    var hasContextMenu = quoteField.DataTemplateID != QuoteDataTemplateType.News &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.Sector &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.Industry &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.IndustryGroup &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.SubIndustry;

                    LiquidQuoteCellContentProvider contentProvider = new LiquidQuoteCellContentProvider(quoteField,
                                                                                            dataTemplate,
                                                                                            DataContext, hasContextMenu);

                    // Every cell reports selection to this control, which keeps at most one cell
                    // selected.
                    contentProvider.Selected += OnItemSelected;
                    InternalItems.Add(contentProvider);
                }
            }

            // Set only after every cell is built, so anything watching this flag sees the full
            // list.
            ItemsSourceInitialized = true;
            // Redraws at once with the scrolling flag so the panel picks up the new cells.
            InvalidateScrollPanel(true);
        }

        /// <summary>
        /// Registers the items source.
        /// </summary>
        /// <param name="data">The data.</param>
        private void RegisterItemsSource(IEnumerable data)
        {
            // A source that does not raise change notifications is read once, and later edits to
            // it are not shown.
            if (data is INotifyCollectionChanged)
            {
                // ReSharper disable once PossibleNullReferenceException
                ((INotifyCollectionChanged)data).CollectionChanged += OnItemsSourceCollectionChanged;
            }
        }

        /// <summary>
        /// Unregisters the items source.
        /// </summary>
        /// <param name="data">The data.</param>
        private void UnregisterItemsSource(IEnumerable data)
        {
            if (data is INotifyCollectionChanged)
            {
                // ReSharper disable once PossibleNullReferenceException
                ((INotifyCollectionChanged)data).CollectionChanged -= OnItemsSourceCollectionChanged;
            }
        }

        /// <summary>
        /// Called when [item selected].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LiquidQuoteItemSelectionEventArgs"/> instance containing the event data.</param>
        private void OnItemSelected(object sender, LiquidQuoteItemSelectionEventArgs e)
        {
            // A null item means the selection is cleared instead of moved.
            var cellItem = e.Item;

            if (cellItem != null)
            {
                // Every other cell is deselected and the chosen one keeps its state, so one cell
                // at most stays selected. SelectedItem is set to the cell's Data, not to the
                // provider.
                InternalItems.Cast<LiquidQuoteCellContentProvider>().Where(x => !x.Equals(cellItem)).ToList().ForEach(x => x.IsSelected = false);
                SelectedItem = cellItem.Data;
            }
            else
            {
                // With no item, all cells are deselected and SelectedItem is set to null.
                InternalItems.Cast<LiquidQuoteCellContentProvider>().ToList().ForEach(x => x.IsSelected = false);
                SelectedItem = null;
            }
        }

        /// <summary>
        /// Resets the items.
        /// </summary>
        /// <param name="data">The data.</param>
        private void ResetItems(IEnumerable data)
        {
            // Builds the same cells as InitializeData; unlike it, this is called from OnLoaded and
            // from a Reset notification.
            Dispose();

            foreach (QuoteField quoteField in data)
            {
                if (!quoteField.IsVisible)
                {
                    continue;
                }

                if (ItemTemplateSelector != null)
                {
                    DataTemplate dataTemplate = ItemTemplateSelector.SelectTemplate(quoteField, null);

                    var hasContextMenu = quoteField.DataTemplateID != QuoteDataTemplateType.News &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.Sector &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.Industry &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.IndustryGroup &&
                                         quoteField.DataTemplateID != QuoteDataTemplateType.SubIndustry;

                    LiquidQuoteCellContentProvider contentProvider = new LiquidQuoteCellContentProvider(quoteField,
                                                                                            dataTemplate,
                                                                                            DataContext, hasContextMenu);

                    InternalItems.Add(contentProvider);
                    contentProvider.Selected += OnItemSelected;
                }
            }

            ItemsSourceInitialized = true;
            InvalidateScrollPanel(true);
        }

        /// <summary>
        /// Called when [items source collection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a Reset rebuilds the cells; Add, Remove, Replace and Move notifications leave
            // the grid as it is.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Before the template is applied there is no panel, and the rebuild waits for
                // OnLoaded.
                if (ItemsPanel != null)
                {
                    ResetItems(ItemsSource);
                }
            }
        }

        /// <summary>
        /// Called when [items source property changed].
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnItemsSourcePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // This callback is only registered on this control's own property, so the cast always
            // succeeds.
            LiquidQuoteControl sender = dependencyObject as LiquidQuoteControl;

            // ReSharper disable once PossibleNullReferenceException
            if (e.OldValue != null && e.OldValue is IEnumerable)
            {
                // The old source is unhooked first so its later changes do not reach this control.
                sender.UnregisterItemsSource((IEnumerable)e.OldValue);
            }

            if (e.NewValue != null && e.NewValue is IEnumerable)
            {
                sender.RegisterItemsSource((IEnumerable)e.NewValue);
                // Cells are built at once for a new source; a null source unhooks the old one but
                // leaves its cells in place.
                sender.InitializeData((IEnumerable)e.NewValue);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:MouseRightButtonDown" /> event.
        /// </summary>
        /// <param name="e">Mouse Button Event Arguments.</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // A right click on the empty panel, not on a cell, clears the selected item; cells
            // keep their IsSelected state.
            if (e.OriginalSource is LiquidQuotePanel)
            {
                SelectedItem = null;
            }
            
        }
    }
}
