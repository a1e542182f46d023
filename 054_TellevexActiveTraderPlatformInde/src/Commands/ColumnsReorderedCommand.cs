/*
 * Runs three steps in order when grid columns are reordered: it reorders the matching column,
 * updates the column preferences, then saves them.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class ColumnsReorderedCommand : MacroCommand
    {
        public ColumnsReorderedCommand(IOptionChainViewModel viewModel)
        {
            AddCommand(new ReorderCorrespondingColumnCommand(viewModel));
            AddCommand(new UpdateColumnPreferencesCommand(viewModel));
            AddCommand(new SavePreferencesCommand(viewModel));
        }
    }
}
