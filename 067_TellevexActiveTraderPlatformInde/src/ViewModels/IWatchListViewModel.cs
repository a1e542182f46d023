/*
 * Contract for the view model behind the watch list grid, which raises property change
 * notifications for binding. It supplies the rows and their selection, the column layout, totals
 * and a timestamp as display strings, and flags for the kind of list that is current: custom,
 * account, predefined or futures. It also exposes preferences and lazily created quote and balance
 * services. WatchListView drives it through PropertyChanged. The view re-sorts the grid when
 * IsRequestComplete becomes true and switches the selection mode on IsFutureSelected. When
 * exporting, it checks whether Name equals Futures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// View model behind the watch list grid.
    /// </summary>
    public interface IWatchListViewModel : INotifyPropertyChanged
    {
        IEnumerable<BaseWatchListItemData> WatchListItems
        {
            get;
        }

        BaseWatchListItemData SelectedItem
        {
            get;
            set;
        }

        List<string> DisplayColumns
        {
            get;
        }

        bool IsUnadjustedDataInLotsVisible
        {
            get;
        }

        IEnumerable<QuoteItem> QuoteItems
        {
            get;
            set;
        }

        bool IsDocked
        {
            get;
            set;
        }

        IContextViewModel ContextViewModel
        {
            get;
            set;
        }

        string TodaysGainLoss
        {
            get;
        }

        string TotalGainLoss
        {
            get;
        }

        string TotalValue
        {
            get;
        }

        bool IsAccountColumnVisible
        {
            get;
        }

        /// <summary>
        /// When this changes to true, WatchListView re-applies the grid's current sort descriptors
        /// so the newly loaded rows are sorted.
        /// </summary>
        bool IsRequestComplete
        {
            get;
            set;
        }

        bool CanAddNewWatchList
        {
            get;
        }

        WatchList NewWatchList
        {
            get;
        }

        bool IsCurrentWatchListCustom
        {
            get;
        }

        bool IsCurrentWatchListAccount
        {
            get;
        }

        /// <summary>
        /// WatchListView compares this with the exact text Futures to pick string bindings and date
        /// formatting for export.
        /// </summary>
        string Name
        {
            get;
        }

        ICommand DeleteCurrentWatchlistCommand
        {
            get;
        }

        WatchListError SaveError
        {
            get;
        }

        void UpdateCurrentWatchlist(object parameter);

        ISelectedWatchListInfo SelectedWatchListInfo
        {
            get;
            set;
        }

        bool AreTotalsVisible
        {
            get;
        }

        bool IsCurrentWatchListPredefined
        {
            get;
        }

        /// <summary>
        /// True switches the grid to single-row selection; false allows extended, multi-row
        /// selection.
        /// </summary>
        bool IsFutureSelected
        {
            get;
            set;
        }

        IWatchListPreferences WatchListPreferences
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the grid's multi-row selection as plain objects, next to the single SelectedItem.
        /// </summary>
        ObservableCollection<object> SelectedWatchListItems
        {
            get;
            set;
        }

        WatchListPreferenceItem CurrentWatchListPreferences
        {
            get;
            set;
        }

        /// <summary>
        /// Wrapped in Lazy, so the service is created only when Value is first read.
        /// </summary>
        Lazy<IQuoteService> QuoteService
        {
            get;
            set;
        }

        AccountBalances Balances
        {
            get;
            set;
        }

        string TotalAccountValue
        {
            get;
        }

        Lazy<IBalancesService> BalanceService
        {
            get;
            set;
        }

        string CurrentTimeStamp
        {
            get;
        }
    }
}
