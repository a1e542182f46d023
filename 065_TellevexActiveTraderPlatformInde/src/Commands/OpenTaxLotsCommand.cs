/*
 * Opens the tax-lot dialog for the current trade. It flags the view model as loaded and sends a
 * best-pricing tax-lot request, built from the selected account and the trade's security, through
 * a tax-lot service, with the view model's OnTradableLotsResponse as the callback. It then shows a
 * TaxLotsView modal window bound to the same view model. When the command's element is a direct
 * child of an ATWindow, that window's floating window owns the dialog, and on close the trade's
 * quantity box gets focus.
 */
using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class OpenTaxLotsCommand : BaseCommand
    {
        private ITaxLotsViewModel _viewModel;

        public OpenTaxLotsCommand(ITaxLotsViewModel viewModel)
            : base()
        {
            this._viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return ((parameter as FrameworkElement) != null);
        }

        public override void Execute(object parameter)
        {
            FrameworkElement element = (FrameworkElement)parameter;
            var taxLotService = ClassFactory.CreateInstance<ITaxLotService>();
            ATWindow tradeViewParent = null;

            if (element != null)
            {
                // Only the immediate Parent is checked, so a more deeply nested element gives no
                // owner and no close handler.
                tradeViewParent = element.Parent as ATWindow;
            }

            // The flag is set before the request is built and the dialog is created.
            _viewModel.IsTaxLotsLoaded = true;
            // IsForceUpdate is true only while the view model has no tax-lot list yet.
            var taxLotsRequest = new TaxLotRequest()
               {
                   AccountNumber = _viewModel.SelectedAccount.Number,
                   AccountType = _viewModel.TradeItem.TradeType.Code,
                   Symbol = _viewModel.TradeItem.Security.Symbol,
                   Cusip = _viewModel.TradeItem.Security.Cusip,
                   IsForceUpdate = (this._viewModel.TaxLots == null),
                   RequestType = TaxLotRequestType.BestPricing
               };
            // The response reaches the view model through OnTradableLotsResponse rather than being
            // returned here, and the dialog is created after the request has been invoked.
            new Request<TaxLotRequest, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<BusinessObjects.TaxLot>>>(taxLotsRequest, _viewModel.OnTradableLotsResponse).Invoke(taxLotService);

            
            var taxlotsView = ClassFactory.CreateInstance<ATModalWindow>("TaxLotsView");
            taxlotsView.DataContext = _viewModel;

            if (tradeViewParent != null)
            {
                taxlotsView.Owner = tradeViewParent.FloatingWindow;                
                taxlotsView.Closed += delegate(object s, EventArgs e)
                {
                    // The trade window's visual descendants are searched for a TextBox named
                    // txtQty.
                    System.Windows.Controls.TextBox qtyTxtBox = tradeViewParent.FindVisualDecendantElement<System.Windows.Controls.TextBox>("txtQty");
                    if (qtyTxtBox != null)
                    {
                        // A null or zero quantity leaves focus where it is, and any other value
                        // focuses the quantity box.
                        if (_viewModel.TradeItem.Quantity.HasValue)
                        {
                            if (_viewModel.TradeItem.Quantity != 0)
                            {
                                qtyTxtBox.Focus();
                            }
                        }
                    }
                };

            }
            taxlotsView.ShowDialog();
        }

        #region IDisposable Members

        /// <summary>
        /// This clears the view model reference, so Execute must not be called afterwards.
        /// </summary>
        public  void Dispose()
        {
            this._viewModel = null;
        }

        #endregion
    }
}
