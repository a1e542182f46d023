/*
 * Contract a history view binds to: the name, symbol and transaction filter it reports, a from/to
 * date range plus optional custom dates, the date filter menu and the observable list of history
 * rows.
 */
using System;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IHistoryViewModel : IViewModel, IActivate, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// HistoryView writes the layout root's new width here on every size change.
        /// </summary>
        double RealWidth { get; set; }
        string Name { get; }
        string Symbol { get; }
        string SelectedTransactionFilter { get; }
        DateTime FromDate { get; set; }
        DateTime ToDate { get; set; }
        HistoryMenuItems HistoryDateFilters { get; }
        ObservableCollection<History> HistoryList { get; }
        DateTime? CustomFromDate { get; set; }
        DateTime? CustomToDate { get; set; }
        /// <summary>
        /// Applies the CustomFromDate and CustomToDate pair and reports the outcome as a bool.
        /// </summary>
        bool ApplyCustomDateRangeFilter();
    }
}
