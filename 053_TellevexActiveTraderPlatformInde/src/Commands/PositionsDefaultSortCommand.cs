/*
 * Restores the default ordering of the option positions grid. Each Execute with a RadGridView
 * replaces the remembered grid. SetDefaultSort then clears the existing sorting. It ranks every
 * position in the view model with a multi-key LINQ sort and writes that rank to
 * DescriptionSortingField. Finally it adds an ascending descriptor on the "Strategy" column.
 * Nothing is subscribed, so Dispose only drops references.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class PositionsDefaultSortCommand : BaseCommand, IDisposable
    {
        private const string DefaultSortColumnID = "Strategy";
        private const ListSortDirection DefaultSortDirection = ListSortDirection.Ascending;
        private const SortingState DefaultSortState = SortingState.Ascending;

        private RadGridView _hierarchicalGridView;

        private IOptionAnalyticsViewModel _viewModel;

        public PositionsDefaultSortCommand(IOptionAnalyticsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return _viewModel != null;
        }

        public override void Execute(object parameter)
        {
            // A non-grid parameter keeps the previously stored grid, so the command can be run
            // again to reset sorting on that same grid.
            if (parameter is RadGridView) _hierarchicalGridView = parameter as RadGridView;

            if (_hierarchicalGridView != null)
            {
                SetDefaultSort();
            }
        }

        private void SetDefaultSort()
        {
            if (_hierarchicalGridView == null) return;

            // Clear all sort descriptors
            _hierarchicalGridView.SortDescriptors.Clear();

            // This is only way for the sort indicator to disappear from the last selected header
            foreach (GridViewColumn column in _hierarchicalGridView.Columns)
            {
                column.SortingState = SortingState.None;
            }

            // Ranking is skipped when the list is null or empty, but the grid sort below is still
            // applied.
            if (_viewModel.OptionPositions != null && _viewModel.OptionPositions.Count > 0)
            {
                StrategyPositionItemData summaryInfo =
                    _viewModel.OptionPositions.Where(item => item.IsSummaryData).FirstOrDefault();
                // Setting the summary row's SortIndx to int.MaxValue makes the first sort key put
                // it after the other positions; only the first summary item found is changed.
                if (summaryInfo != null) summaryInfo.SortIndx = int.MaxValue;
                // Keys in order: SortIndx; strategy name, with unpaired positions grouped under
                // the text "Unpaired Position"; earliest leg expiration, where a strategy whose
                // legs have no dates yields null and an unpaired row without a leg yields
                // DateTime.MinValue; all leg strikes joined into one string and compared as text,
                // so "100" sorts before "95"; and the smallest call/put indicator string, or an
                // empty string when there is no leg.
                IOrderedEnumerable<StrategyPositionItemData> sortedList = _viewModel.OptionPositions.OrderBy(o => o.SortIndx)
                                                                                    .ThenBy(o => o.Strategy != null
                                                                                                     ? o.StrategyName
                                                                                                     : "Unpaired Position")
                                                                                    .ThenBy(o => o.Strategy != null
                                                                                                     ? o.Strategy.Legs.
                                                                                                           Where(
                                                                                                               l =>
                                                                                                               l.
                                                                                                                   ExpirationDate.
                                                                                                                   HasValue).
                                                                                                           Min(
                                                                                                               l =>
                                                                                                               l.
                                                                                                                   ExpirationDate)
                                                                                                     : (o.UnpairedLeg != null
                                                                                                            ? o.
                                                                                                              UnpairedLeg.
                                                                                                              ExpirationDate
                                                                                                            : DateTime.MinValue) as
                                                                                                       DateTime?).ThenBy(o =>
                                                                                                                         o.Strategy !=
                                                                                                                         null
                                                                                                                             ? String.Concat(o.Strategy.Legs.Where(
                                                                                                                                   l =>
                                                                                                                                   !String.IsNullOrEmpty(l.Strike)).Select(l => l.Strike))
                                                                                                                             : (o.UnpairedLeg != null ? o.UnpairedLeg.Strike : String.Empty))
                                                                                    .ThenBy(o => o.Strategy != null
                                                                                                     ? o.Strategy.Legs.Min(l => l.CallPutIndicator)
                                                                                                     : (o.UnpairedLeg != null
                                                                                                            ? o.UnpairedLeg.CallPutIndicator
                                                                                                            : String.Empty)
                                                                                                      );
                int count = 0;
                // Each position gets its 0-based rank in that order, e.g. three positions get 0, 1
                // and 2.
                foreach (StrategyPositionItemData posItem in sortedList) posItem.DescriptionSortingField = count++;
            }

            // Sort grid by Strategy property ascending
            // The preffered way to trigger sorting is to set sortingState = SortingState.Content, but it toggles through
            // Ascending, Descending, None, ... As a result of this we first set descriptor manually and then just set
            // sortingState to Ascending
            GridViewColumn strategyColumn = _hierarchicalGridView.Columns[DefaultSortColumnID];
            // The descriptor is built before the null check but is added only when a "Strategy"
            // column exists; otherwise the grid is left with no sort at all after the clear above.
            var sortDesc = new ColumnSortDescriptor() {Column = strategyColumn, SortDirection = ListSortDirection.Ascending};
            if (strategyColumn != null)
            {
                _hierarchicalGridView.SortDescriptors.Add(sortDesc);
                strategyColumn.SortingState = SortingState.Ascending;
            }
        }

        public void Dispose()
        {
            // Only drops references; this command subscribes to no events.
            _viewModel = null;
            _hierarchicalGridView = null;
        }
    }
}
