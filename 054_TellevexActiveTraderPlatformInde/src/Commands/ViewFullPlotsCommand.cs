/*
 * Composes two commands that share one option-chain view model, registered in this order:
 * FormatFullPlotsURLCommand, then LaunchFullPlotsWindowCommand.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class ViewFullPlotsCommand : MacroCommand
    {
        public ViewFullPlotsCommand(IOptionChainViewModel viewModel)
        {
            AddCommand(new FormatFullPlotsURLCommand(viewModel));
            AddCommand(new LaunchFullPlotsWindowCommand(viewModel));
        }
    }
}
