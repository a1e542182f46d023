/*
 * Flips the order-status view model's filter between showing only filled orders and no status
 * filter, through an always-enabled MEF-exported command named ToggleFilledOrders.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Orders.Commands
{
    [Export("ToggleFilledOrders", typeof(ICommand))]
    public class ToggleOnlyFilledOrdersCommand : ICommand
    {
        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // The view model comes from ClassFactory on each execution, and the command does
            // nothing if none is returned. OnlyFilled switches to None, and any other filter
            // value, not just None, switches to OnlyFilled.
            IOrderStatusViewModel viewModel = ClassFactory.CreateInstance<IOrderStatusViewModel>();
            if (viewModel != null)
            {
                if (viewModel.StatusFilter == OrderStatusFilter.OnlyFilled)
                {
                    viewModel.StatusFilter = OrderStatusFilter.None;
                }
                else
                {
                    viewModel.StatusFilter = OrderStatusFilter.OnlyFilled;
                }
            }
        }

        #endregion
    }
}
