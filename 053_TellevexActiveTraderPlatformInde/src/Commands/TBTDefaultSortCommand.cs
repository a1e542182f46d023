/*
 * Sorts the TBT grid by the "Quantity" column in descending order when the grid is first passed to
 * Execute. It sorts again each time the statistics of the view model's current
 * OptionStatisticsItem are replaced. It listens to the view model for OptionStatisticsItem changes
 * and moves its second subscription onto the new item, so only the current container is watched.
 * Dispose removes both subscriptions and drops every reference.
 */
using System;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class TBTDefaultSortCommand : BaseCommand, IDisposable
    {
        private const string DefaultSortColumnID = "Quantity";
        private const ListSortDirection DefaultSortDirection = ListSortDirection.Descending;
        private const SortingState DefaultSortState = SortingState.Descending;
        private RadGridView _tbtGrid;
        private OptionAnalyticsViewModel _viewModel;
        /// <summary>
        /// Container currently subscribed to, kept so its handler can be removed when the view
        /// model replaces it or on Dispose.
        /// </summary>
        private OptionStatisticsContainer _optionStatisticsItem;

        public TBTDefaultSortCommand(OptionAnalyticsViewModel viewModel)
        {
            _viewModel = viewModel;
            if (_viewModel != null)
                _viewModel.PropertyChanged += OnTBTViewModelPropertyChanged;
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel != null;
        }

        public override void Execute(object parameter)
        {
            if (_tbtGrid != null) return; //command is executed only once, after grid is loaded
            // If the parameter is not a RadGridView, _tbtGrid stays null and SetDefaultSort
            // returns at once, so a later Execute can still capture a grid.
            _tbtGrid = parameter as RadGridView;
            SetDefaultSort(_tbtGrid);
        }

        private void SetDefaultSort(RadGridView gridView)
        {
            if (gridView == null) return;

            // Clear all sort descriptors
            gridView.SortDescriptors.Clear();

            // This is only way for the sort indicator to disappear from the last selected header
            foreach (GridViewColumn column in gridView.Columns)
            {
                column.SortingState = SortingState.None;
            }

            // Sort grid by Quantity property descending
            // The preffered way to trigger sorting is to set sortingState = SortingState.Content, but it toggles through
            // Ascending, Descending, None, ... As a result of this we first set descriptor manually and then just set
            // sortingState to Descending
            GridViewColumn strategyColumn = gridView.Columns[DefaultSortColumnID];
            // Added only when a "Quantity" column exists; without it the grid ends up unsorted
            // after the clear above.
            var sortDesc = new ColumnSortDescriptor() { Column = strategyColumn, SortDirection = ListSortDirection.Descending };
            if (strategyColumn != null)
            {
                gridView.SortDescriptors.Add(sortDesc);
                strategyColumn.SortingState = SortingState.Descending;
            }
        }

        private void OnTBTViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("OptionStatisticsItem"))
            {
                // Unsubscribe from the old container first so a replaced item no longer triggers
                // re-sorting.
                if(_optionStatisticsItem != null)
                {

                    _optionStatisticsItem.PropertyChanged -= OnOptionStatisticsItemPropertyChanged;
                    _optionStatisticsItem = null;
                }
                if(_viewModel.OptionStatisticsItem != null)
                {
                    _optionStatisticsItem = _viewModel.OptionStatisticsItem;
                    _optionStatisticsItem.PropertyChanged += OnOptionStatisticsItemPropertyChanged;

                }
            } 
        }

        private void OnOptionStatisticsItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-sorts only for a "Statistics" change that left a non-null value and only after a
            // grid has been captured; changes before the first Execute are ignored.
            if (e.PropertyName.Equals("Statistics") && (_viewModel.OptionStatisticsItem.Statistics != null) && _tbtGrid != null)
            {
                SetDefaultSort(_tbtGrid);
            }
        }

        public void Dispose()
        {
            // The inner container handler is removed before the view model handler, mirroring how
            // the subscriptions were made.
            if (_optionStatisticsItem != null)
            {
                _optionStatisticsItem.PropertyChanged -= OnOptionStatisticsItemPropertyChanged;
                _optionStatisticsItem = null;
            }
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnTBTViewModelPropertyChanged;
                _viewModel = null;
            }
            _tbtGrid = null;
        }
    }
}
