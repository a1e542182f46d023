/*
 * Applies stored option chain preferences to a grid: saved column widths, column order from the
 * view model and either saved sorts or a default sort by strike price. Preferences come from
 * ClassFactory when the command is built. The grid arrives as the parameter of the first Execute
 * call with a RadGridView. That call captures the grid, then reorders columns and applies sorting.
 * After that, each "DisplayColumns" change on the view model reorders columns again through the
 * PropertyChanged subscription, until Dispose removes that handler.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    /// <summary>
    /// This command will load our preferences once our command has been loaded to this platform
    /// This command does not take a parameter since it is expecting to interact directly with each of the columns
    /// </summary>
    public class LoadOptionChainCommand : BaseCommand, IDisposable
    {
        #region Private Members
        private IOptionChainViewModel _viewModel = null;
        private IOptionChainPreferences _optionChainPreferences = null;
        /// <summary>
        /// Null until the first Execute receives a RadGridView; ReorderColumns and UpdateSortOrder
        /// do nothing while it is null.
        /// </summary>
        private RadGridView _optionsChainGrid = null;
        /// <summary>
        /// Fallback sort used only when the preferences hold no saved sort entries.
        /// </summary>
        private SortDescriptor _gridSortDescriptor;
        private bool _disposed;

        #endregion Private Members
        #region Constructor
        /// <summary>
        /// Constructor for our command. We need a view model that will hold each of the columns that we inted to display.
        /// </summary>
        /// <param name="viewModel">View Model</param>
        public LoadOptionChainCommand( IOptionChainViewModel viewModel )
        {
            _viewModel = viewModel;
            // Subscribing here lets later changes to the view model's column order reach the grid;
            // Dispose removes this handler.
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            _optionChainPreferences = ClassFactory.CreateInstance<IOptionChainPreferences>();
            _gridSortDescriptor = new SortDescriptor { Member = "StrikePriceSortField", SortDirection = ListSortDirection.Ascending };
        }
        #endregion Constructor

        #region Private Methods
        private void OnViewModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            switch (e.PropertyName)
            {
                case "DisplayColumns":
                    // Calls that arrive before Execute has supplied a grid return early, so the
                    // first Execute does the initial ordering.
                    ReorderColumns();
                    break;
            }
        }

        private void UpdateSortOrder()
        {
            if (_optionsChainGrid != null)
            {
                // If saved sorts exist but none matches a grid column's UniqueName, no sort
                // descriptor is added and the strike price fallback is not used either.
                if (_optionChainPreferences.PreferenceData.SortedBy.Count > 0)
                {
                    foreach (OptionChainSortedColumnPreference sort in _optionChainPreferences.PreferenceData.SortedBy)
                    {
                        var columnSortDescriptor = 
                            new ColumnSortDescriptor
                                {
                                    Column = _optionsChainGrid.Columns.AsEnumerable().Where(column => column.UniqueName.Equals(sort.ColumnID)).FirstOrDefault(),
                                    SortDirection = sort.SortOrder
                                };

                        // Saved entries with no matching column are skipped; for matching columns,
                        // SortingState is set to agree with the added descriptor.
                        if (columnSortDescriptor.Column != null)
                        {
                            _optionsChainGrid.SortDescriptors.Add(columnSortDescriptor);
                            columnSortDescriptor.Column.SortingState = columnSortDescriptor.SortDirection == ListSortDirection.Ascending
                                                                           ? SortingState.Ascending
                                                                           : SortingState.Descending;
                        }
                    }
                }
                else
                {
                    _optionsChainGrid.SortDescriptors.Add(_gridSortDescriptor);
                }
            }
        }

        private void ReorderColumns()
        {
            // Any of these being null means there is nothing to order yet.
            if ((_viewModel == null) || (_viewModel.DisplayColumns == null) || (_optionsChainGrid == null))
            {
                return;
            }

            for (int displayIndex = 0; displayIndex < _viewModel.DisplayColumns.Count; ++displayIndex)
            {
                // The view model's list gives columns by name in display order; an entry whose
                // lookup yields null is skipped, and the display indexes that follow keep their
                // positions.
                var gridColumn = _optionsChainGrid.Columns[_viewModel.DisplayColumns[displayIndex]];
                if (gridColumn != null)
                {
                    var extendedGridColumn = gridColumn as IOptionChainGridViewColumn;
                    // Preferences are keyed by the base column name when an extended column
                    // supplies a non-empty one, otherwise by the grid's UniqueName.
                    string columnName = (extendedGridColumn != null && !string.IsNullOrEmpty(extendedGridColumn.BaseColumnName))
                                            ? extendedGridColumn.BaseColumnName
                                            : gridColumn.UniqueName;

                    var preferenceColumn = (from c in _optionChainPreferences.PreferenceData.Columns
                            where c.ColumnID == columnName
                            select c).FirstOrDefault();

                    // A stored width of zero or less leaves the column's current width unchanged.
                    if (preferenceColumn != null && preferenceColumn.ColumnWidth > 0)
                    {
                        gridColumn.Width = preferenceColumn.ColumnWidth;
                    }

                    // The list position becomes the grid position, so for DisplayColumns ["Bid",
                    // "Ask"], Bid gets index 0 and Ask gets index 1.
                    gridColumn.DisplayIndex = displayIndex;
                }
            }

        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// Checks to see if we can execute our command.
        /// </summary>
        /// <param name="parameter">RadGridView</param>
        /// <returns>True if we are able to execute our command</returns>
        public override bool CanExecute( object parameter )
        {
            // Execute still ignores parameters that are not a RadGridView.
            return true; // need to allow this on baseview and on the edit view model
        }

        /// <summary>
        /// Loads our column preferences
        /// </summary>
        /// <param name="parameter">RadGridView</param>
        public override void Execute( object parameter )
        {
            // Only the first grid is captured; later calls, including ones with a different grid,
            // do nothing.
            if (_optionsChainGrid == null && parameter is RadGridView)
            {
                _optionsChainGrid = parameter as RadGridView;
                ReorderColumns();
                UpdateSortOrder();
            }
        }
        #endregion Public Methods

        #region IDisposable Methods
        /// <summary>
        /// Release all of the unmanaged resources
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        private void Dispose( bool disposing )
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_viewModel != null)
                    {
                        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                    }
                }
            }
            // Set even on repeated calls, so a second Dispose does nothing further.
            _disposed = true;
        }
        #endregion IDisposable Methods
    }
}
