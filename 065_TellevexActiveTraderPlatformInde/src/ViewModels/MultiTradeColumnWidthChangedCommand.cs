/*
 * Responds to a column width change in a multi-trade grid. It first recomputes the quote-field
 * margin through an inner MultiTradeLayoutCommand built on the same view model. It then saves the
 * names, widths and sort states of the visible, resizable columns, in display order, into the
 * multi-trade preferences and calls Update. Dispose releases the view model and disposes the inner
 * layout command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public class MultiTradeColumnWidthChangedCommand : BaseCommand
    {

        private const string ValueColumn = "Value";
        private const string LastColumn = "Last";
        private const string ChgColumn = "Chg";
        private const string BidColumn = "Bid";
        private const string AskColumn = "Ask";

        #region Private Members

        private BaseMultiTradeViewModel _viewModel;
        MultiTradeLayoutCommand _layoutCommand;
        #endregion Private Members

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTradeColumnWidthChangedCommand"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public MultiTradeColumnWidthChangedCommand(BaseMultiTradeViewModel viewModel)
            : base()
        {
            _viewModel = viewModel;
            _layoutCommand = new MultiTradeLayoutCommand(viewModel);
        } 

        #endregion Ctor

        #region Methods

        /// <summary>
        /// Determines whether [can execute] [the specified parameter].
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>
        /// 	<c>true</c> if [can execute] [the specified parameter]; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Executes the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public override void Execute(object parameter)
        {
            // The parameter must be ColumnWidthChangedEventArgs whose OriginalSource is the grid,
            // because both casts are unchecked.
            ColumnWidthChangedEventArgs args = (ColumnWidthChangedEventArgs)parameter;
            RadGridView grid = (RadGridView)args.OriginalSource;
            // The margin is skipped while the grid has no measured width (NaN or 0), but the
            // preferences are still saved.
            if(_layoutCommand.CanExecute(grid))
            {
                _layoutCommand.Execute(grid);
            }
            UpdateColumns(grid);
        }

        public void UpdateColumns(RadGridView radGrid)
        {
            // IMultiTradePreferences is requested from ClassFactory on every call, even when the
            // grid is null.
            var preferences = ClassFactory.CreateInstance<IMultiTradePreferences>();
            if(radGrid != null)
            {
                var sortPrefs = new List<MultiTradeSortPreferences>();
                // Hidden or fixed-size columns are left out. For example, Last at display index 1
                // with width 60 and Bid at index 3 with auto width give [Last:60, Bid:0].
                sortPrefs.AddRange(radGrid.Columns.Cast<GridViewColumn>()
                                    .Where(c => c.IsVisible && c.IsResizable)
                                    .OrderBy(c => c.DisplayIndex)
                                    .Select(c => new MultiTradeSortPreferences() { ColumnName = c.UniqueName, ColumnWidth = c.Width.IsAuto ? 0 : c.ActualWidth, SortDirection = c.SortingState }));
                // The whole column list is replaced before Update is called.
                preferences.ColumnPreferences = sortPrefs;
                preferences.Update();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this._viewModel = null;
            this._layoutCommand.Dispose();
            this._layoutCommand = null;
        }
        #endregion IDisposable Members
        #endregion Methods
    }
}
