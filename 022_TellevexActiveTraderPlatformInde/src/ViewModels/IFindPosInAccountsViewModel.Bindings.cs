/*
 * Declares what the positions-by-account view binds to: a sell-all command, the per-account
 * position rows and selection, request, result, error and visibility flags, and quantity and
 * market-value totals.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial interface IFindPosInAccountsViewModel
    {
        ICommand SellAllSharesCommand { get; }

        IContextViewModel ContextViewModel { get; set; }
        ObservableCollection<PositionAccountData> AccountPositionsData { get; set; }
        /// <summary>
        /// The view's selection handler adds and removes whatever items the grid reports, so the
        /// entries are untyped objects.
        /// </summary>
        ObservableCollection<object> SelectedPosItems { get; set; }
        bool IsRequestInFlight { get; }
        bool PositionsFound { get; }
        bool ShowPositionsError { get; }
        bool ShowCloseButton { get; }
        bool IsQuickQuoteVisible { get; }
        decimal TotalQuantity { get; }
        decimal TotalMarketValue { get; }
    }
}
