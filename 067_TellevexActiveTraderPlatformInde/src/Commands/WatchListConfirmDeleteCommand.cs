/*
 * Asks the user to confirm deleting the current watch list, and deletes it only on a Yes. Execute
 * first broadcasts a tracking message through MessagingService. It then builds a Yes/No dialog
 * that names the watch list, hooks its Closed event, and shows it modally. When the command
 * parameter sits inside a floating ATWindow, the dialog is owned by that floating window. The
 * Closed handler runs the view model's DeleteCurrentWatchlistCommand only for a Yes, then unhooks
 * itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class WatchListConfirmDeleteCommand : BaseCommand
    {
      
        /// <summary>
        /// Creates the watchlist confirm delete command
        /// </summary>
        /// <param name="viewModel">the view model</param>
        public WatchListConfirmDeleteCommand(IWatchListViewModel viewModel)
        {
            _viewModel = viewModel;
        }

      
        ///<summary>
        /// Asks the user to delete the selected watchlist in the watchlst menu; has the view model perform it
        ///</summary>
      
      
      
        
        /// <summary>
        /// Whether or not this command can execute
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        /// <returns>true; enable always</returns>
        public override bool CanExecute(object parameter)
        {
            // The command is never disabled, and Execute works even with a null parameter.
            return true;
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        public override void Execute(object parameter)
        {
            //send Omniture Event ****************
            var omnitureSubject = new OmnitureSubject
            {
                SourceViewname = (string)((IActivate)_viewModel).LocalContext[0]["ContractName"],
                Source         = OmnitureSource.WatchList,
                Event          = OmnitureEvent.Delete,
                TargetAction   = TargetActionDeleteWatchList
            };
            // The tracking message is sent before the user answers, so it goes out even when the
            // deletion is declined.
            MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
            //************************************
            ATMessageWindow confirmWindow = new ATMessageWindow(
                "DELETE CONFIRMATION",
                string.Format("Are you sure you want to delete list: {0}?", _viewModel.Name),
                MessageButtonType.YesNo,
                MessageIconType.None);
            // The handler is attached before ShowDialog so it sees the close; it removes itself
            // afterwards.
            confirmWindow.Closed += ConfirmWindow_Closed;

            // A null or non-visual parameter skips the owner lookup, and the dialog is shown
            // without an owner set here.
            var element = parameter as DependencyObject;
            if (element != null)
            {
                var parentWindow = element.FindParent<ATWindow>();
                // Only a floating parent changes the owner; a docked ATWindow leaves it unset.
                if (parentWindow != null && parentWindow.IsFloating)
                    confirmWindow.Owner = parentWindow.FloatingWindow;
            }

            confirmWindow.ShowDialog();
        }

      
        void ConfirmWindow_Closed(object sender, EventArgs e)
        {
            var confirmWindow = sender as ATMessageWindow;

            // DialogResult is a nullable bool that stays null when the dialog is closed without a
            // choice, so only an explicit true deletes.
            if (confirmWindow.DialogResult != null && confirmWindow.DialogResult.Value)
                _viewModel.DeleteCurrentWatchlistCommand.Execute(null);

            // Unhooking lets the closed window drop its reference to this command.
            confirmWindow.Closed -= ConfirmWindow_Closed;
        }

        /// <summary>
        /// Label carried as TargetAction in the tracking message.
        /// </summary>
        private const string TargetActionDeleteWatchList = "Delete Watchlist";
        private IWatchListViewModel _viewModel;
    }
}
