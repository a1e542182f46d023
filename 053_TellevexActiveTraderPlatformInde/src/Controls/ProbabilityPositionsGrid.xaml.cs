using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  /// <summary>
  /// Interaction logic for ProbabilityPositionsGrid.xaml
  /// </summary>
  public partial class ProbabilityPositionsGrid : UserControl
  {
    #region Member variables
    private IOptionAnalyticsViewModel _viewModel;
    #endregion

    #region Dependency properties
    /// <summary>
    /// IsExpanded has no change callback here, so setting it does not open or close
    /// positionsExpander by itself; the Expanded and Collapsed events come from the expander.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ProbabilityPositionsGrid), new PropertyMetadata(false));
    public static readonly DependencyProperty HasUserModifiedHeightProperty = DependencyProperty.Register("HasUserModifiedHeight", typeof(bool), typeof(ProbabilityPositionsGrid), new PropertyMetadata(false));
    #endregion

    #region Events
    public event EventHandler<EventArgs> Expanded;
    public event EventHandler<EventArgs> Collapsed;
    #endregion

    #region Construction
    /// <summary>
    /// Initializes a new instance of the <see cref="ProbabilityPositionsGrid" /> class.
    /// </summary>
    public ProbabilityPositionsGrid()
    {
      this.InitializeComponent();
      this.positionsExpander.Expanded += this.OnExpanded;
      this.positionsExpander.Collapsed += this.OnCollapsed;
      this.HierarchicalGridView.HeaderCellWidthChanged += this.OnColumnWidthChanging;
      this.Loaded += this.ProbabilityPositionsGrid_Loaded;
      this.Unloaded += this.ProbabilityPositionsGrid_Unloaded;
      this.HierarchicalGridView.ColumnReordering += this.HierarchicalGridView_ColumnReordering;
    }

    /// <summary>
    /// Gives the column at the same display index in every nested grid the parent header's new
    /// width. Columns are matched by position, not by name.
    /// </summary>
    private void OnColumnWidthChanging(object sender, CellWidthChangedEventArgs<double> e)
    {
      // Only rows currently in the visual tree are found, so only their nested grids are resized.
      var rows = this.HierarchicalGridView.ChildrenOfType<GridViewRow>().ToList();
      var changedColumnNumber = e.Column.DisplayIndex;
      var newWidth = e.NewValue;

      rows.ForEach(row =>
      {
        var grids = row.ChildrenOfType<RadGridView>().ToList();
        grids.ForEach(grid =>
        {
          foreach (var column in grid.Columns)
          {
            if (column.DisplayIndex == changedColumnNumber)
            {
              // The return leaves only this grid's loop; the remaining nested grids and rows are
              // still processed.
              column.Width = newWidth;
              // After the column is resized, return
              return;
            }
          }
        });
      });
    }
    #endregion

    #region RadExpander events
    /// <summary>
    /// Called with a nested RadGridView as sender; ATColumnSynchronizer.SyncColumnsTo is given that
    /// grid and HierarchicalGridView as the parent.
    /// </summary>
    private void OnGridLoaded(object sender, RoutedEventArgs e)
    {
      var grid = sender as RadGridView;
      var sync = new ATColumnSynchronizer(grid);
      sync.SyncColumnsTo(HierarchicalGridView);
    }

    /// <summary>
    /// Called when [collapsed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void OnCollapsed(object sender, RadRoutedEventArgs e)
    {
      if (this.Collapsed != null)
      {
        this.Collapsed(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Called when [expanded].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void OnExpanded(object sender, RadRoutedEventArgs e)
    {
      if (this.Expanded != null)
      {
        this.Expanded(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is expanded.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is expanded; otherwise, <c>false</c>.
    /// </value>
    public bool IsExpanded
    {
      get { return (bool)this.GetValue(IsExpandedProperty); }
      set { this.SetValue(IsExpandedProperty, value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [modified height].
    /// </summary>
    /// <value><c>true</c> if [modified height]; otherwise, <c>false</c>.</value>
    public bool HasUserModifiedHeight
    {
      get { return (bool)this.GetValue(HasUserModifiedHeightProperty); }
      set {
        // Assigning only on a real change means setting the current value again leaves an existing
        // binding or style value in place.
        if ((bool)this.GetValue(HasUserModifiedHeightProperty) != value)
        {
          this.SetValue(HasUserModifiedHeightProperty, value);
        }
      }
    }
    #endregion

    #region ViewModel events
    /// <summary>
    /// Called when the view model's property changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "NeedToResortPositions")
      {
        if (_viewModel.NeedToResortPositions)
        {
          // Copy first, because clearing the grid's collection would leave nothing to re-add.
          // Removing and re-adding the same descriptors makes the grid sort again on the current
          // data.
          var tmpDescriptors = new SortDescriptorCollection();
          tmpDescriptors.AddRange(HierarchicalGridView.SortDescriptors);
          HierarchicalGridView.SortDescriptors.Clear();
          HierarchicalGridView.SortDescriptors.AddRange(tmpDescriptors);
          var grid = HierarchicalGridView;
          List<StrategyPositionItemData> positionList = new List<StrategyPositionItemData>();
          // Reading Items after the re-sort hands over the positions in display order. Items that
          // are not StrategyPositionItemData are skipped.
          foreach (var item in grid.Items)
          {
            if (item is StrategyPositionItemData)
            {
              positionList.Add(item as StrategyPositionItemData);
            }
          }
          _viewModel.PopulatePositionsFlattenedList(positionList);
        }
      }
      else if (e.PropertyName == "NeedViewAction")
      {
        if (((IViewModel)_viewModel).NeedViewAction == ViewAction.ClosePositionsView)
        {
          CloseView();
        }
      }
    }
    /// <summary>
    /// Handles the OnLoaded event of ProbabilityPositionsGrid control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ProbabilityPositionsGrid_Loaded(object sender, RoutedEventArgs e)
    {
      if (this.Resources.Contains("dataContextProxy"))
      {
        ((DataContextProxy)this.Resources["dataContextProxy"]).DataSource = this.DataContext;
      }

      var ctrl = sender as UserControl;
      // Verify that the sender is a user control, and that its DataContext
      // property exposed a DataSource of type IOptionAnalyticsViewModel
      if (ctrl != null && ctrl.DataContext is IOptionAnalyticsViewModel && _viewModel == null)
      {
        this._viewModel = ctrl.DataContext as IOptionAnalyticsViewModel;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
      }
    }

    /// <summary>
    /// Handles the OnUnloaded event of ProbabilityPositionsGrid control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ProbabilityPositionsGrid_Unloaded(object sender, RoutedEventArgs e)
    {
      // The proxy resource is removed here and is not re-added by Loaded, which only sets it when
      // it is present.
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

    #endregion

    /// <summary>
    /// Child grids need to follow move of parent grid header column
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void HierarchicalGridView_ColumnReordering(object sender, ColumnReorderingEventArgs e)
    {
      // oldIndex is the parent column's position before the move. Dragging the parent's column at
      // index 2 to the front sets each nested grid's index-2 column to index 0.
      int oldIndex = e.Column.DisplayIndex;
      int newIndex = e.NewDisplayIndex;
      var rows = this.HierarchicalGridView.ChildrenOfType<GridViewRow>().ToList();

      rows.ForEach(row =>
      {
        var grids = row.ChildrenOfType<RadGridView>().ToList();
        grids.ForEach(grid =>
        {
          grid.ColumnFromDisplayIndex(oldIndex).DisplayIndex = newIndex;
        });
      });
    }

    #region Cleanup
    /// <summary>
    /// Detaches the handlers the constructor attached, so this control stops reacting to expander,
    /// header-width, reorder and load events.
    /// </summary>
    private void CloseView()
    {
      this.Loaded -= this.ProbabilityPositionsGrid_Loaded;
      this.Unloaded -= this.ProbabilityPositionsGrid_Unloaded;
      this.positionsExpander.Expanded -= this.OnExpanded;
      this.positionsExpander.Collapsed -= this.OnCollapsed;
      this.HierarchicalGridView.HeaderCellWidthChanged -= this.OnColumnWidthChanging;
      this.HierarchicalGridView.ColumnReordering -= HierarchicalGridView_ColumnReordering;
    }
    #endregion Cleanup
  }
}
