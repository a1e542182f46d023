/*
 * Runs three steps in order when a grid column is resized: it resizes the matching column, updates
 * the column preferences, then saves them.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class ColumnResizedCommand : MacroCommand
    {
        public ColumnResizedCommand(IOptionChainViewModel viewModel)
        {
            AddCommand(new ResizeCorrespondingColumnCommand(viewModel));
            AddCommand(new UpdateColumnPreferencesCommand(viewModel));
            AddCommand(new SavePreferencesCommand(viewModel));
        }
    }
}
