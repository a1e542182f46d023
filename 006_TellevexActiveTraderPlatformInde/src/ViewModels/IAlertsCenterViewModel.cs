/*
 * Defines what an alerts-center view binds to: one CollectionViewSource per alert category, the
 * selected tab, received-alert flags, and symbol-sort flags with matching sort commands. It
 * combines IViewModel with INotifyPropertyChanged so bound views can follow property changes.
 */
using System.ComponentModel;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IAlertsCenterViewModel : IViewModel, INotifyPropertyChanged
    {
        ICommand PriceAlertClickActionCommand { get; }
        ICommand AccountAlertClickActionCommand { get; }
        ICommand SortTradeBySymbolCommand { get; }
        ICommand SortPriceBySymbolCommand { get; }

        /// <summary>
        /// These are settable, so a binding sees a swapped-in source only if the implementer raises
        /// PropertyChanged for it.
        /// </summary>
        CollectionViewSource TradeAlerts { get; set; }
        CollectionViewSource PriceAlerts { get; set; }
        CollectionViewSource AccountAlerts { get; set; }
        CollectionViewSource EducationAlerts { get; set; }
        CollectionViewSource SystemAlerts { get; set; }

        int SelectedTabIndex { get; set; }
        /// <summary>
        /// Received flags exist only for the trade, price and education categories, and none for
        /// account or system.
        /// </summary>
        bool TradeAlertReceived { get; set; }
        bool PriceAlertReceived { get; set; }
        bool EducationAlertReceived { get; set; }
        bool IsTradeSortBySymbol { get; set; }
        bool IsPriceSortBySymbol { get; set; }
    }
}
