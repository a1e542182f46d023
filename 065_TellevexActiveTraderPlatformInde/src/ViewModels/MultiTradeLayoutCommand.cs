/*
 * Computes the total width of the visible columns up to and including the column named "Value" and
 * stores it on the view model as MarginForMultiTradeOrderQuoteFields. CanExecute rejects a grid
 * that has not been measured yet.
 */
using System;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public class MultiTradeLayoutCommand : BaseCommand
    {

        private const string ValueColumn = "Value";
        private const string LastColumn = "Last";
        private const string ChgColumn = "Chg";
        private const string BidColumn = "Bid";
        private const string AskColumn = "Ask";

        #region Private Members

        private BaseMultiTradeViewModel _viewModel;
        #endregion Private Members

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTradeLayoutCommand"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public MultiTradeLayoutCommand(BaseMultiTradeViewModel viewModel)
            : base()
        {
            _viewModel = viewModel;
        } 
        #endregion Ctor

        #region Methods

        public override bool CanExecute(object parameter)
        {
            // The parameter is cast without a check, so anything other than a RadGridView throws.
            RadGridView gridView = (RadGridView)parameter;
            if(double.IsNaN(gridView.ActualWidth) || gridView.ActualWidth <= 0)
            {
                return false;
            }
            return true;
        }

        public override void Execute(object parameter)
        {
            RadGridView gridView = (RadGridView)parameter;
            double marginForMultiTradeOrderQuoteFields = 0.0;

            // For example, visible columns at indexes 0 (width 40), 1 (Value, width 100) and 2
            // (width 70) give 140. The grid must contain a column named "Value".
            marginForMultiTradeOrderQuoteFields = gridView.Columns.Cast<GridViewColumn>().Where(c => c.DisplayIndex <= gridView.Columns[ValueColumn].DisplayIndex && c.IsVisible).Sum(c => c.ActualWidth);
               
            _viewModel.MarginForMultiTradeOrderQuoteFields = marginForMultiTradeOrderQuoteFields;
        }

        #region IDisposable Members

        /// <summary>
        /// This clears the view model reference, so Execute must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            this._viewModel = null;
        }
        #endregion IDisposable Members

        #endregion Methods
    }
}
