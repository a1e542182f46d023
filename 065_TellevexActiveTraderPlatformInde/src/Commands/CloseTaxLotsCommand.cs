/*
 * Handles confirmation of the tax-lot modal window. It checks the view model's tax lots in order,
 * and the first invalid one keeps the window open: the grid scrolls to that lot, selects its row
 * and focuses a text box in it. If every lot is valid, the trade quantity is compared with the
 * specified shares. A positive quantity below the specified shares opens a second validation
 * dialog on the same view model, and only its true result closes the tax-lot window and replaces
 * the quantity. In every other case the window closes at once, and a null or zero quantity is
 * filled from the specified shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class CloseTaxLotsCommand : BaseCommand
    {
        private ITaxLotsViewModel _viewModel;

        public CloseTaxLotsCommand(ITaxLotsViewModel viewModel)
            : base()
        {
            this._viewModel = viewModel;
        }

        /// <summary>
        /// Execute casts the parameter to ATModalWindow without checking it, so this test is the
        /// only guard.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return ((parameter as ATModalWindow) != null);
        }
        
        public override void Execute(object parameter)
        {
            ATModalWindow win = (ATModalWindow)parameter;

            // A null or empty tax-lot list closes the window with a true result and leaves the
            // quantity untouched.
            if (_viewModel.TaxLots != null && _viewModel.TaxLots.Count > 0)
            {
                // The method returns on the first invalid lot without setting DialogResult, so the
                // window stays open and later lots are not checked.
                for (int i = 0; i < _viewModel.TaxLots.Count; i++)
                {
                    if (!_viewModel.TaxLots[i].IsValid)
                    {
                        // The search uses the first RadGridView among the window's children, and
                        // the first column is passed as the cell to scroll to.
                        RadGridView taxLotsGrid = win.GetChildObjects<RadGridView>().FirstOrDefault();
                        taxLotsGrid.ScrollIntoViewAsync(_viewModel.TaxLots[i], taxLotsGrid.Columns[0], delegate(FrameworkElement gridViewRow)
                        {
                            // The callback receives the realized row, and a null row means nothing
                            // is selected or focused.
                            if (gridViewRow != null)
                            {
                                GridViewRow row = gridViewRow as GridViewRow;
                                row.IsSelected = true;
                                // Focus goes to the first TextBox in the row, so the user lands on
                                // the entry to correct.
                                TextBox txtQty = row.ChildrenOfType<TextBox>().FirstOrDefault();
                                if (txtQty != null)
                                {
                                    txtQty.Focus();
                                }
                            }
                        });
                        return;
                    }
                }

                // For example, quantity 50 with 100 specified shares opens the validation dialog.
                // Quantities of 100 or 150, or a null or zero quantity, take the else branch.
                if (_viewModel.TradeItem.Quantity.HasValue && _viewModel.TradeItem.Quantity > 0 && _viewModel.TradeItem.Quantity < _viewModel.SpecifiedShares)
                {
                    var taxlotsValidationView = ClassFactory.CreateInstance<ATModalWindow>("TaxLotsQuantityValidateView");
                    // The flag is set before the dialog gets the view model as its DataContext.
                    _viewModel.IsSourceTaxLotWindow = true;
                    taxlotsValidationView.DataContext = _viewModel;
                    taxlotsValidationView.Owner = win;
                    taxlotsValidationView.Closed += delegate(object s, EventArgs e)
                    {
                        // A null or false dialog result counts as a cancel, so the tax-lot window
                        // stays open and the quantity is unchanged.
                        if (taxlotsValidationView.DialogResult.GetValueOrDefault())
                        {
                            win.DialogResult = true;
                            
                            // The quantity is set through UISync.Post rather than inline, after
                            // the tax-lot window has already received its result.
                            UISync.Post(() => _viewModel.TradeItem.Quantity = _viewModel.SpecifiedShares);
                        }
                    };
                    taxlotsValidationView.ShowDialog();
                }
                else
                {
                    win.DialogResult = true;
                    // For example, a null quantity with 100 specified shares becomes 100, while 0
                    // specified shares leaves it as it is.
                    if (_viewModel.TradeItem.Quantity.GetValueOrDefault() == 0 && _viewModel.SpecifiedShares > 0)
                    {
                        _viewModel.TradeItem.Quantity = _viewModel.SpecifiedShares;
                    }
                }            
            }
            else
            {
                win.DialogResult = true;
            }            
        }
    }    
}
