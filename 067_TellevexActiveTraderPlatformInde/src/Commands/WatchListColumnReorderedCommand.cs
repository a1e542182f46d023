/*
 * Groups the two steps that follow moving a watch-list grid column: reapplying the grid settings
 * and saving the watch-list preference, added to the macro in that order.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class WatchListColumnReorderedCommand : MacroCommand
    {
        #region Construction
        public WatchListColumnReorderedCommand(IWatchListViewModel viewModel)
        {
            base.AddCommand(new WatchListReapplyGridSettingsCommand(viewModel));
            base.AddCommand(new SaveWatchListPreferenceCommand(viewModel));
        }
        #endregion
    }
}
