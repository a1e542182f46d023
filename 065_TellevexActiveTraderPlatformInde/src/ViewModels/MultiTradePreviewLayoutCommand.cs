/*
 * Computes TotalOrderValueMargin as the grid's width minus the widths of the visible columns that
 * follow the column named "Value". CanExecute rejects a grid whose width is NaN or not positive.
 */
using System;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// This class is used for calculating the Margins for the buttons and text boxes at each layout change
    /// </summary>
    public class MultiTradePreviewLayoutCommand : BaseCommand
    {
        private const string ValueColumn = "Value";
        #region Private Members

        private BaseMultiTradeViewModel _viewModel;
        #endregion Private Members

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTradePreviewLayoutCommand"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public MultiTradePreviewLayoutCommand(BaseMultiTradeViewModel viewModel)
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
            if (double.IsNaN(gridView.ActualWidth) || gridView.ActualWidth <= 0)
            {
                return false;
            }
            return true;
        }

        public override void Execute(object parameter)
        {
            RadGridView gridView = (RadGridView)parameter;
            double marginForMultiTradeOrderValueFields = 0.0;

            // The Value column itself is excluded, because only columns with a higher display
            // index are summed.
            marginForMultiTradeOrderValueFields = gridView.Columns.Cast<GridViewColumn>().Where(c => c.DisplayIndex > gridView.Columns[ValueColumn].DisplayIndex && c.IsVisible).Sum(c => c.ActualWidth);

            // For example, a 500-wide grid with visible columns of widths 70 and 80 after Value
            // gives a margin of 350.
            _viewModel.TotalOrderValueMargin = gridView.ActualWidth - marginForMultiTradeOrderValueFields;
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
