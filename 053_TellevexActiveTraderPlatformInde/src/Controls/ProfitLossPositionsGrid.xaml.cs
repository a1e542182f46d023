namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Linq;
    using global::System.Windows;
    using global::System.Windows.Controls;

    using Telerik.Windows;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;
    using Telerik.Windows.Data;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

    public partial class ProfitLossPositionsGrid : UserControl
    {
        private IOptionAnalyticsViewModel _viewModel;

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(ProfitLossPositionsGrid),
            new PropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty HasUserModifiedHeightProperty = DependencyProperty.Register(
                "HasUserModifiedHeight",
                typeof(bool),
                typeof(ProfitLossPositionsGrid),
                new PropertyMetadata((PropertyChangedCallback)null));

        public event EventHandler<EventArgs> Expanded;

        public event EventHandler<EventArgs> Collapsed;

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool HasUserModifiedHeight
        {
            get { return (bool)GetValue(HasUserModifiedHeightProperty); }
            set
            { 
                if ((bool)GetValue(HasUserModifiedHeightProperty) != value)
                {
                    SetValue(HasUserModifiedHeightProperty, value); 
                }
            }
        }

        public ProfitLossPositionsGrid()
        {
            this.InitializeComponent();
            this.positionsExpander.Expanded += this.OnExpanded;
            this.positionsExpander.Collapsed += this.OnCollapsed;
            this.HierarchicalGridView.HeaderCellWidthChanged += this.OnHierarchicalGridHeaderCellWidthChanged;
            this.Loaded += ProfitLossPositionsGrid_Loaded;
            this.Unloaded += ProfitLossPositionsGrid_Unloaded;
            this.HierarchicalGridView.ColumnReordering += HierarchicalGridView_ColumnReordering;
        }

        /// <summary>
        /// When a column of the outer grid changes its width, apply the new width to the column at the same
        /// display index in every inner grid, so that the nested grids stay aligned with the outer header.
        /// </summary>
        private void OnHierarchicalGridHeaderCellWidthChanged(object sender, CellWidthChangedEventArgs<double> e)
        {
            // Only inner grids that exist in the visual tree right now are resized. Grids created
            // later pick up the widths through OnGridLoaded.
            List<GridViewRow> rows = this.HierarchicalGridView.ChildrenOfType<GridViewRow>().ToList();

            int columnDisplayIndex = e.Column.DisplayIndex;
            double newWidth = e.NewValue;

            rows.ForEach(row =>
            {
                List<RadGridView> grids = row.ChildrenOfType<RadGridView>().ToList();
                grids.ForEach(grid =>
                {
                    foreach (Telerik.Windows.Controls.GridViewColumn column in grid.Columns)
                    {
                        if (column.DisplayIndex == columnDisplayIndex)
                        {
                            column.Width = newWidth;
                            // Only the first column with a matching display index in each inner
                            // grid is resized.
                            break;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// When this Positions grid component is collapsed, propagate that event up so that the whole view can switch back to the smaller mode of viewing.
        /// </summary>
        private void OnCollapsed(object sender, RadRoutedEventArgs e)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            EventHandler<EventArgs> handler = this.Collapsed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When this Positions grid component is expanded, propagate that event up so that the whole view can switch to the bigger mode of viewing.
        /// </summary>
        private void OnExpanded(object sender, RadRoutedEventArgs e)
        {
            EventHandler<EventArgs> handler = this.Expanded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Recalculation -- resort positions after recalc
        // When the view model asks for it, the current sorting of the grid is re-applied and the positions,
        // in their sorted order, are handed back to the view model.
        // When the view model asks the view to close, the event handlers are detached.
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the flag to false is ignored. Only a true value triggers a re-sort.
            if (e.PropertyName == "NeedToResortPositions" && 
                _viewModel.NeedToResortPositions)
            {
                ReSortPositions();
            }
            else if (e.PropertyName == "NeedViewAction" &&
                     _viewModel.NeedViewAction == ViewAction.Close)
            {
                CloseView();
            }
        }

        private void ProfitLossPositionsGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Resources.Contains("dataContextProxy"))
            {
                (this.Resources["dataContextProxy"] as DataContextProxy).DataSource = this.DataContext;
            }

            var userControl = sender as UserControl;
            // The _viewModel null check keeps the handler from being subscribed twice. Unloaded
            // resets the field, so a later Loaded subscribes again.
            if (userControl != null && 
                userControl.DataContext is IOptionAnalyticsViewModel &&
                _viewModel == null)
            {
                _viewModel = userControl.DataContext as IOptionAnalyticsViewModel;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
                // A resort requested before the control loaded raised no event this control could
                // see, so the flag is checked here.
                if (_viewModel.NeedToResortPositions)
                {
                    ReSortPositions();
                }
            }
        }

        private void ProfitLossPositionsGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Resources.Contains("dataContextProxy"))
            {
                this.Resources.Remove("dataContextProxy");
            }
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel = null;
            }
        }

        #region Column re-ordering from outer grid to others

        /// <summary>
        /// Need the columns synchronized so that the one who sets the actual column order is the outer header,
        /// then the inner grids resync to that one so the user's ordering choice is remembered.
        /// Order to be set on the "OUTSIDE" grid first, then sync order to inside grid's columns.
        /// </summary>
        void HierarchicalGridView_ColumnReordering(object sender, ColumnReorderingEventArgs e)
        {
            // ColumnReordering is raised before the outer grid moves the column, so DisplayIndex
            // is still the old position. Each inner grid must show its columns in the same order
            // as the outer grid, because the column to move is found by that old index.
            int oldIndex = e.Column.DisplayIndex;
            int newIndex = e.NewDisplayIndex;

            List<GridViewRow> rows = this.HierarchicalGridView.ChildrenOfType<GridViewRow>().ToList();

            rows.ForEach(row =>
            {
                List<RadGridView> grids = row.ChildrenOfType<RadGridView>().ToList();
                grids.ForEach(grid =>
                {
                    grid.ColumnFromDisplayIndex(oldIndex).DisplayIndex = newIndex;
                });
            });
        }
        #endregion

        private void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            var gridSender = sender as RadGridView;
            // Each inner grid copies the outer grid's column state when it loads, so a newly shown
            // inner grid starts aligned with the outer header.
            var sync = new ATColumnSynchronizer(gridSender);
            sync.SyncColumnsTo(HierarchicalGridView);
        }

        private void ReSortPositions()
        {
            if (_viewModel != null)
            {
                // The sort descriptors are copied before Clear so they can be re-added. Removing
                // and re-adding them makes the grid sort the recalculated rows again, so Items
                // comes out in the current sort order.
                SortDescriptorCollection tempSortDescriptors = new SortDescriptorCollection();
                tempSortDescriptors.AddRange(this.HierarchicalGridView.SortDescriptors);
                this.HierarchicalGridView.SortDescriptors.Clear();
                this.HierarchicalGridView.SortDescriptors.AddRange(tempSortDescriptors);

                List<StrategyPositionItemData> positionsList = new List<StrategyPositionItemData>();
                // Items is read after the re-sort, so the list handed to the view model follows
                // the sort the user sees. Entries that are not StrategyPositionItemData are
                // skipped.
                foreach (var position in this.HierarchicalGridView.Items)
                {
                    if (position is StrategyPositionItemData)
                    {
                        positionsList.Add(position as StrategyPositionItemData);
                    }
                }

                _viewModel.PopulatePositionsFlattenedList(positionsList);
            }
        }
        #endregion

        #region Close / Teardown

        private void CloseView()
        {
            // Once these are detached, later Loaded and Unloaded events run no handler here, so
            // the view model is not subscribed again.
            this.Loaded -= ProfitLossPositionsGrid_Loaded;
            this.Unloaded -= ProfitLossPositionsGrid_Unloaded;

            this.positionsExpander.Expanded -= this.OnExpanded;
            this.positionsExpander.Collapsed -= this.OnCollapsed;
            this.HierarchicalGridView.HeaderCellWidthChanged -= this.OnHierarchicalGridHeaderCellWidthChanged;
            this.HierarchicalGridView.ColumnReordering -= HierarchicalGridView_ColumnReordering;
        }
        #endregion

        #region Preferences update columns
        public void UpdateColumns(IPLCalculatorPreferences preferences)
        {
            var rows = this.HierarchicalGridView.ChildrenOfType<GridViewRow>();
            foreach (var row in rows)
            {
                // Only the first inner grid found in each row is synchronized.
                RadGridView grid = row.ChildrenOfType<RadGridView>().FirstOrDefault();

                if (grid != null)
                {
                    var sync = new ATColumnSynchronizer(grid);
                    sync.SyncColumnsTo(this.HierarchicalGridView);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Intention of this class is to provide the ability to keep the columns of a child grid
    /// in line with the columns of its parent grid.
    /// This helper is necessary as the ProfitLossPositions is a HierarchicalGrid with many subgrids
    /// </summary>
    public class ATColumnSynchronizer
    {
        private RadGridView _childGrid;

        public ATColumnSynchronizer(RadGridView child)
        {
            _childGrid = child;
        }

        /// <summary>
        /// Updates the child grid's column width, visibility and order according to the parent grid's columns
        /// </summary>
        /// <param name="grid">Grid whose columns should be synchronized</param>
        public void SyncColumnsTo(RadGridView grid)
        {
            var parentColumn = grid.Columns;
            for (int i = 0; i < parentColumn.Count; i++)
            {
                // Child columns are paired with parent columns by their position in the Columns
                // collection, not by display index. The child grid needs at least as many columns
                // as the parent.
                Telerik.Windows.Controls.GridViewColumn childColumn = _childGrid.Columns[i];
                Telerik.Windows.Controls.GridViewColumn column = parentColumn[i];
                childColumn.IsVisible = column.IsVisible;

                // An Auto width has no fixed value to copy, so the width the parent column was
                // drawn at is used. For example, an auto column drawn at 84 px gives the child a
                // fixed width of 84.
                if (column.Width.IsAuto)
                {
                    childColumn.Width = column.ActualWidth;
                }
                else
                {
                    childColumn.Width = column.Width;
                }
                // The display index is copied last, after visibility and width have been set for
                // the same column pair.
                childColumn.DisplayIndex = column.DisplayIndex;
            }
        }
    }}
