using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
  public class WatchListUpdateCommand:BaseCommand
  {
      
    /// <summary>
    /// Creates the watchlist update command
    /// </summary>
    /// <param name="viewModel">the view model</param>
    public WatchListUpdateCommand(IWatchListViewModel viewModel)
      
    {
      _viewModel = viewModel;
    }


    ///<summary>
    /// Causes an update just after a row edit operation has finished and it wasn't cancelled
    ///</summary>


    
    /// <summary>
    /// Whether or not this command can execute
    /// </summary>
    /// <param name="parameter">the command parameter</param>
    /// <returns>true when the source is a RadGridView</returns>
    public override bool CanExecute(object parameter)
    {
      // Execution is enabled only for row-edit-ended events raised by a RadGridView.
      var ea = parameter as GridViewRowEditEndedEventArgs;
      return (ea != null && ea.Source is RadGridView);
    }
    
    /// <summary>
    /// Executes the command
    /// </summary>
    /// <param name="parameter">the command parameter</param>
    public override void Execute(object parameter)
    {
      var ea = parameter as GridViewRowEditEndedEventArgs;
      if (ea == null)
        return;
      
      // Commit and any other non-cancel edit action save the whole current watch list; a cancelled
      // edit leaves the stored list untouched.
      if (ea.EditAction != GridViewEditAction.Cancel)
        _viewModel.UpdateCurrentWatchlist(null);
    }

      private IWatchListViewModel _viewModel;
  }
}
