using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class WatchListReapplyGridSettingsCommand:BaseCommand
    {
      
        /// <summary>
        /// Creates the watchlist reapplygridsettings command
        /// </summary>
        /// <param name="viewModel">the view model</param>
        public WatchListReapplyGridSettingsCommand(IWatchListViewModel viewModel)
        {
            _viewModel = viewModel;
        }

      
        ///<summary>
        /// Tells the RadGridView control to perform an internal state change to stop the Selection
        /// from working on the frozen grid columns only.
        /// Bug submitted to Telerik to identify cause of this anomoly.  This change is basically
        /// a voodoo fix to get the internal grid state to update.
        ///</summary>
      
      
      
        
        /// <summary>
        /// Whether or not this command can execute
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        /// <returns>true if RadGridView passed as parameter</returns>
        public override bool CanExecute(object parameter)
        {
            var gridView = parameter as RadGridView;
           
            return gridView != null;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        public override void Execute(object parameter)
        {
            var watchListGrid = parameter as RadGridView;
            // The preference is read on the calling thread, before the post, so the locked column
            // count reflects the selection at the time the command ran.
            var prefItem = _viewModel.WatchListPreferences.WatchListPreferencesData.GetWatchListPreference(_viewModel.SelectedWatchListInfo);
            
            // The frozen column count is set in a later UI pass, not inline, so the grid has
            // finished its current state change before the count is reassigned.
            UISync.Post(() =>
            {
                // A missing preference, or a count of zero or less, falls back to one frozen
                // column; for example, a stored count of 0 gives 1 and a stored count of 3 gives
                // 3.
                watchListGrid.FrozenColumnCount = prefItem == null || prefItem.LockedColumnCount < 1 ?
                    1 : prefItem.LockedColumnCount;
            });
        }

        private IWatchListViewModel _viewModel;
    }
}
