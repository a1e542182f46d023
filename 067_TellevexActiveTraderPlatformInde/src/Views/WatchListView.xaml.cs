/*
 * MEF-exported, non-shared user control that shows a watch list in a Telerik RadGridView, bound to
 * a view model created through ClassFactory. The view reacts to the view model's PropertyChanged.
 * A NeedViewAction of Print or Export exports the grid as HTML or text, and CloseView detaches
 * handlers and the items source. IsRequestComplete re-applies sorting, and IsFutureSelected
 * toggles single or extended selection. For the Futures list, an export briefly rebinds the price
 * columns to string members and the ElementExporting handler reformats cells. Tab and Shift+Tab
 * wrap between the grid's last and first rows, and opening the context menu shows or hides the
 * lots items.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
using Tellevex.Kali.Common.Util;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Telerik.Windows.Data;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
using Tellevex.Kali.Common.Util;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
#endregion Using Directives

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("WatchListView", typeof(UserControl))]
    public partial class WatchListView : UserControl, IView
    {
        #region Fields

        /// <summary>
        /// Column name to binding path used only while the Futures list is exported; each path
        /// points to a StringValue member of the quote instead of the numeric one.
        /// </summary>
        private static Dictionary<string, string> _futuresColumnExportPath = new Dictionary<string, string>()
        {
            {"Bid", "QuoteItem.Quote.BidPriceStringValue"},
            {"Ask", "QuoteItem.Quote.AskPriceStringValue"},
            {"Last", "QuoteItem.Quote.LastPriceStringValue"},
            {"Change", "QuoteItem.Quote.ChangeStringValue"},
            {"ClosePrice", "QuoteItem.Quote.ClosePriceStringValue"}
        };

        /// <summary>
        /// Normal binding paths for the same five columns, restored after a Futures export; keys
        /// must match column names in watchListGrid.
        /// </summary>
        private static Dictionary<string, string> _nonFuturesColumnExportPath = new Dictionary<string, string>()
        {
            {"Bid", "QuoteItem.Quote.BidPrice"},
            {"Ask", "QuoteItem.Quote.AskPrice"},
            {"Last", "QuoteItem.Quote.LastPrice"},
            {"Change", "QuoteItem.Quote.Change"},
            {"ClosePrice", "QuoteItem.Quote.ClosePrice"}
        };

        /// <summary>
        /// Created in the constructor, also used as DataContext, and the source of every
        /// PropertyChanged reaction below.
        /// </summary>
        private IWatchListViewModel _viewModel;

        #endregion Fields

        #region Instance Methods
        [ImportingConstructor]
        public WatchListView()
        {
            InitializeComponent();
            // The null checks below allow for ClassFactory returning no instance.
            _viewModel = ClassFactory.CreateInstance<IWatchListViewModel>();
            this.DataContext = _viewModel;

            // If the XAML declares a proxy resource, it is given the same data context so bindings
            // that go through it reach the view model.
            if (this.Resources.Contains("dataContextProxy"))
            {
                ((DataContextProxy)this.Resources["dataContextProxy"]).DataSource = this.DataContext;
            }

            watchListGrid.ElementExporting += new EventHandler<GridViewElementExportingEventArgs>(OnWatchListGridElementExporting);
            this.Loaded += OnWatchListViewLoaded;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }


            // Replaces the grid's default key handling with the nested provider, which drops the
            // Up and Down row moves.
            watchListGrid.KeyboardCommandProvider = new RadGridKeyboardCommandProvider(watchListGrid);
        }

        /// <summary>
        /// Keyboard command provider that removes the grid's own MoveDown and MoveUp commands for
        /// the Down and Up keys. It keeps every other command the base provider returns for a key.
        /// </summary>
        private class RadGridKeyboardCommandProvider : DefaultKeyboardCommandProvider
        {
            private GridViewDataControl _grid;

            public RadGridKeyboardCommandProvider(GridViewDataControl grid)
                : base(grid)
            {
                _grid = grid;
            }

            public override IEnumerable<ICommand> ProvideCommandsForKey(Key key)
            {
                // Copied to a List so commands can be removed; for any other key the base list is
                // returned unchanged.
                List<ICommand> commandsForKey = base.ProvideCommandsForKey(key).ToList();

                if (key == Key.Down)
                {
                    commandsForKey.Remove(RadGridViewCommands.MoveDown);
                }
                else if (key == Key.Up)
                {
                    commandsForKey.Remove(RadGridViewCommands.MoveUp);
                }
                return commandsForKey;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the viewModel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model asks the view for work by raising a change for these names; all other
            // property names are ignored.
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                // Read through IViewModel, so the created view model must also implement that
                // interface for this cast to succeed.
                switch (((IViewModel)_viewModel).NeedViewAction)
                {
                    case ViewAction.Print:
                        Export(ExportFormat.Html);
                        break;
                    case ViewAction.Export:
                        Export(ExportFormat.Text);
                        break;
                    case ViewAction.CloseView:
                        CloseView();
                        break;
                    default:
                        break;
                }
            }
            else if (e.PropertyName.Equals("IsRequestComplete"))
            {
                if (_viewModel.IsRequestComplete)
                {
                    // Copying the descriptors, clearing them and adding them back makes the grid
                    // sort the freshly loaded rows again with the same columns and directions.
                    SortDescriptorCollection newList = new SortDescriptorCollection();
                    newList.AddRange(watchListGrid.SortDescriptors);
                    watchListGrid.SortDescriptors.Clear();
                    watchListGrid.SortDescriptors.AddRange(newList);
                }
            }
            else if (e.PropertyName.Equals("IsFutureSelected"))
            {
                watchListGrid.SelectionMode = _viewModel.IsFutureSelected ? System.Windows.Controls.SelectionMode.Single : System.Windows.Controls.SelectionMode.Extended;
            }
        }

        /// <summary>
        /// Puts back the numeric bindings after a Futures export; a column that is not a
        /// GridViewDataColumn is skipped.
        /// </summary>
        private void ResetFuturesDatabinding()
        {
            GridViewDataColumn column;
            foreach (KeyValuePair<string, string> item in _nonFuturesColumnExportPath)
            {
                column = watchListGrid.Columns[item.Key] as GridViewDataColumn;
                if (column != null)
                {
                    column.DataMemberBinding = new Binding(item.Value);
                }
            }
        }

        /// <summary>
        /// Swaps the price columns to the string paths before a Futures export, skipping any column
        /// that is not a GridViewDataColumn.
        /// </summary>
        private void ChangeFuturesDatabinding()
        {
            GridViewDataColumn column;
            foreach (KeyValuePair<string, string> item in _futuresColumnExportPath)
            {
                column = watchListGrid.Columns[item.Key] as GridViewDataColumn;
                if (column != null)
                {

                    column.DataMemberBinding = new Binding(item.Value);
                }
            }
        }

        /// <summary>
        /// Export the grid
        /// </summary>
        private void Export(ExportFormat exportFormat)
        {
            // Only a list whose Name is exactly Futures gets the string bindings, and they are
            // swapped back after the export call returns.
            if (_viewModel.Name == "Futures")
            {
                ChangeFuturesDatabinding();
            }

            // Exports with a single header line naming the list; for example, Name Futures gives
            // the line Watch List: Futures. ExportManager must already be imported here, since its
            // Value is read.
            ExportManager.Value.Export(watchListGrid, exportFormat,
                new[] { String.Format("Watch List: {0}", _viewModel.Name) }, null, true, true);
            if (_viewModel.Name == "Futures")
            {
                ResetFuturesDatabinding();
            }

        }

        /// <summary>
        /// Occurs when [WatchList view loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnWatchListViewLoaded(object sender, RoutedEventArgs e)
        {
            // Repeats the constructor's proxy hookup so the proxy holds the DataContext as it
            // stands at load time.
            if (this.Resources.Contains("dataContextProxy"))
            {
                ((DataContextProxy)this.Resources["dataContextProxy"]).DataSource = this.DataContext;
            }
            if (_viewModel != null)
            {
                // Removing the handler first leaves exactly one subscription, although the
                // constructor already attached it and Loaded can fire more than once.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Closes the view.
        /// </summary>
        private void CloseView()
        {
            // Undoes the constructor's and Loaded's setup: it removes the proxy resource, stops
            // export formatting, clears the grid's items source and detaches the view model and
            // Loaded handlers.
            if (this.Resources.Contains("dataContextProxy"))
            {
                this.Resources.Remove("dataContextProxy");
            }

            if (watchListGrid != null)
            {
                watchListGrid.ElementExporting -= OnWatchListGridElementExporting;
                watchListGrid.ClearValue(RadGridView.ItemsSourceProperty);
            }
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            this.Loaded -= OnWatchListViewLoaded;
        }
        #endregion Instance Methods

        #region Properties

        /// <summary>
        /// Gets or sets the export manager.
        /// </summary>
        /// <value>The export manager.</value>
        [Import]
        public Lazy<IExportManager> ExportManager
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the start up focus element.
        /// </summary>
        /// <value>
        /// The start up focus element.
        /// </value>
        public Control StartupFocusElement
        {
            get { return watchListGrid; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A sort that would become descending is cleared instead, so clicks on a column header
        /// cycle between ascending and unsorted.
        /// </summary>
        private void OnTaxLotsGridSorting(object sender, GridViewSortingEventArgs e)
        {
            if (e.NewSortingState == SortingState.Descending)
            {
                e.NewSortingState = SortingState.None;
            }
        }

        /// <summary>
        /// Tab without Shift on the last enabled cell of the last row wraps to the first cell of
        /// the first row and starts editing there.
        /// </summary>
        private void watchListGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Tab) && (Keyboard.Modifiers != ModifierKeys.Shift) && (watchListGrid.CurrentCell != null))
            {
                if (IsLastCell(watchListGrid, watchListGrid.CurrentCell))
                {
                    MoveToHomeAndEdit();
                }
            }
        }

        /// <summary>
        /// Shift+Tab in any cell of the first row, at index 0 of the grid's items, jumps to the
        /// last cell of the last row and starts editing.
        /// </summary>
        private void watchListGrid_ShiftTabDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Tab) && (Keyboard.Modifiers == ModifierKeys.Shift) && (watchListGrid.CurrentCell != null))
            {
                GridViewRowItem rowItem = watchListGrid.CurrentCell.ParentRow;
                int index = rowItem.GridViewDataControl.Items.IndexOf(rowItem.DataContext);
                if (index == 0)
                {
                    MoveToEndAndEdit();
                }
            }
        }

        private void OnWatchListGridElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            // In Futures exports, Expiration cells whose text parses as a date become an
            // abbreviated month and a two-digit year; values that do not parse pass through
            // unchanged.
            if (_viewModel.Name == "Futures"
                && e.Element == ExportElement.Cell)
            {
                var currentGridBoundColumn = e.Context as GridViewBoundColumnBase;

                if (currentGridBoundColumn.Header.ToString().Equals("Expiration")
                    && e.Value != null)
                {
                    DateTime value;
                    if (DateTime.TryParse(e.Value.ToString(), out value))
                    {
                        e.Value = value.ToString("MMM-yy");
                    }
                }
            }
            // In HTML exports, which are used for Print, every leading minus character is stripped
            // from Symbol cells; other formats keep them.
            if(e.Format == ExportFormat.Html &&
                e.Element == ExportElement.Cell)
            {
                var currentGridBoundColumn = e.Context as GridViewBoundColumnBase;
                if(currentGridBoundColumn.Header.ToString().Equals("Symbol") && e.Value != null)
                {
                    e.Value= e.Value.ToString().TrimStart('-');
                }
            }
        }

        /// <summary>
        /// True only when cell is the rightmost enabled cell of its row and that row's item is the
        /// grid's last item; an empty grid gives false.
        /// </summary>
        private bool IsLastCell(RadGridView dataGrid, GridViewCell cell)
        {
            GridViewRowItem rowItem = cell.ParentRow;
            object item = rowItem.DataContext;
            // Disabled cells are skipped, so a disabled trailing column does not block the wrap.
            var lastDisplayedCell = rowItem.Cells.LastOrDefault(x => x.IsEnabled);
            return (cell.Equals(lastDisplayedCell)
                          && (dataGrid.Items.Count > 0)
                          && item.Equals(dataGrid.Items[dataGrid.Items.Count - 1]));
        }

        /// <summary>
        /// Moves to the first column, then the first row, selects that cell and opens it for
        /// editing. The routed commands run with a null parameter and reach the element that has
        /// keyboard focus.
        /// </summary>
        private void MoveToHomeAndEdit()
        {
            RadGridViewCommands.MoveHome.Execute(null);
            RadGridViewCommands.MoveTop.Execute(null);
            RadGridViewCommands.SelectCurrentUnit.Execute(null);
            RadGridViewCommands.BeginEdit.Execute(null);
            watchListGrid.BeginEdit();
        }

        /// <summary>
        /// Mirror of MoveToHomeAndEdit: it moves to the last column, then the last row, selects the
        /// cell and starts editing.
        /// </summary>
        private void MoveToEndAndEdit()
        {
            RadGridViewCommands.MoveEnd.Execute(null);
            RadGridViewCommands.MoveBottom.Execute(null);
            RadGridViewCommands.SelectCurrentUnit.Execute(null);
            RadGridViewCommands.BeginEdit.Execute(null);
            watchListGrid.BeginEdit();
        }
        #endregion Helper Methods
        /// <summary>
        /// Each time the menu opens, items named HideLots and ViewLots are shown only when the
        /// WatchListViewModel reports HideViewLots or ShowViewLots. If the data context is not that
        /// type, both items are collapsed, and a name not found in the menu is left alone.
        /// </summary>
        private void RadContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            RadContextMenu contextMenu = sender as RadContextMenu;
            WatchListViewModel viewModel = this.DataContext as WatchListViewModel;
            RadMenuItem hideViewLots = null;
            RadMenuItem showViewLots = null;
            foreach (var item in contextMenu.Items)
            {
                RadMenuItem menuItem = item as RadMenuItem;
                if (menuItem != null && menuItem.Name== "HideLots")
                {
                    hideViewLots = menuItem;
                }
                if (menuItem != null && menuItem.Name == "ViewLots")
                {
                    showViewLots = menuItem;
                }
            }
            if (hideViewLots != null)
            {
                hideViewLots.Visibility = (viewModel != null && viewModel.HideViewLots) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (showViewLots!=null)
            {
                showViewLots.Visibility = (viewModel != null && viewModel.ShowViewLots) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
}
}
