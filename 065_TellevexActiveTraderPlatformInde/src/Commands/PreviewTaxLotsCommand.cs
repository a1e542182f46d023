/*
 * Shows the TaxLotsView modal window bound to the view model without requesting tax lots or
 * setting an owner. The command is enabled only when the parameter's string form parses as true.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class PreviewTaxLotsCommand : BaseCommand
    {
        private ITaxLotsViewModel _viewModel;

        public PreviewTaxLotsCommand(ITaxLotsViewModel viewModel)
            : base()
        {
            this._viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            bool result = false;
            // For example, a parameter of true or "True" enables the command, while "false", "yes"
            // or null disables it.
            if(parameter != null && bool.TryParse(parameter.ToString(), out result))
            {
                return result;
            }            
            return false;
        }

        public override void Execute(object parameter)
        {
            // IsTaxLotsLoaded is true only while the window is created and given its DataContext,
            // and it is reset to false before ShowDialog.
            _viewModel.IsTaxLotsLoaded = true;
            var taxlotsView = ClassFactory.CreateInstance<ATModalWindow>("TaxLotsView");
            taxlotsView.DataContext = _viewModel;
            _viewModel.IsTaxLotsLoaded = false;
            taxlotsView.ShowDialog();
        }        
    }
}
