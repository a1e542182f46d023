/*
 * Contract for a create-or-rename watch list dialog that raises property change notifications for
 * data binding. IsCreate tells the dialog which of the two modes it is in. IsBusy, ErrorMessage,
 * WatchListNameAlreadyExists and SaveError report progress and failure. Three commands try the
 * update, perform it or cancel it, and NewWatchList can only be read.
 */
using System.ComponentModel;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// View model used to create or rename a watch list.
    /// </summary>
    public interface IWatchListEditViewModel : INotifyPropertyChanged
    {
        string WatchListName
        {
            get;
            set;
        }

        bool IsCreate
        {
            get;
            set;
        }

        bool IsBusy
        {
            get;
            set;
        }

        string ErrorMessage
        {
            get;
            set;
        }

        WatchList NewWatchList
        {
            get;
        }

        bool WatchListNameAlreadyExists
        {
            get;
            set;
        }

        /// <summary>
        /// Holds one WatchListError value, where None (0) means the save reported no failure.
        /// </summary>
        WatchListError SaveError
        {
            get;
            set;
        }

        ICommand TryUpdateWatchListCommand
        {
            get;
        }

        ICommand UpdateWatchListCommand
        {
            get;
        }

        ICommand CancelUpdateWatchListCommand
        {
            get;
        }
    }
}
