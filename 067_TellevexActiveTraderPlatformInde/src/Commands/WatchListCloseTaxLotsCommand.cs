/*
 * Closes the tax-lot view for one account watch-list row. It hides the row's tax lots and, when it
 * is given the grid, resets that grid's sorting to a single descending sort on the date-acquired
 * column.
 */
using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Telerik.Windows.Controls;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class WatchListCloseTaxLotsCommand : BaseCommand
    {
        // constants
        const string _defaultSortColumnID = "DateAcquiredColumn";
        /// <summary>
        /// The direction and the displayed state must agree, both Descending here, so that the
        /// header arrow matches the sort actually applied.
        /// </summary>
        const ListSortDirection _defaultSortDirection = ListSortDirection.Descending;
        const SortingState _defaultSortState = SortingState.Descending;

        #region Construction
        public WatchListCloseTaxLotsCommand(AccountWatchListItemData itemData)
        {
            this._itemData = itemData;
        }
        #endregion



        #region MacroCommand
        public override Boolean CanExecute(Object parameter)
        {
            return true;
        }

        /// <summary>
        /// If the parameter isn't a RadGridView, only the sort reset is skipped; the tax lots are
        /// still hidden.
        /// </summary>
        public override void Execute(Object parameter)
        {
            SetDefaultSort(parameter as RadGridView);
            _itemData.AreTaxLotsVisible = false;
        }
        #endregion

        private void SetDefaultSort(RadGridView gridView)
        {
            if (gridView == null) return;

            // clear current sort settings
            gridView.SortDescriptors.Clear();
            // Clearing the descriptors alone would leave old header arrows showing, so every
            // column's SortingState is reset as well.
            foreach (var column in gridView.Columns) column.SortingState = SortingState.None;

            // set to default
            var sortColumn = gridView.Columns[_defaultSortColumnID];
            gridView.SortDescriptors.Add(new ColumnSortDescriptor { Column = sortColumn, SortDirection = _defaultSortDirection });
            sortColumn.SortingState = _defaultSortState;
        }



        // fields
        AccountWatchListItemData _itemData;
    }
}
