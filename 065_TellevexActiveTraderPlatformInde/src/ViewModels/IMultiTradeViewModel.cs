/*
 * Declares what a multi-trade view model exposes to its view: read-only collections of all trades
 * and the selected ones, button enablement and text, commands for adding, deleting, ordering,
 * exporting, sorting and layout changes, margin figures, and the flags and event that track the
 * preview and confirm flow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IMultiTradeViewModel : IViewModel, IActivate
	{
        ReadOnlyObservableCollection<MultiTradeItem> Trades { get; }

        /// <summary>
        /// Read-only, so selection changes reach the view model through SelectionChangedCommand
        /// rather than through this collection.
        /// </summary>
        ReadOnlyObservableCollection<MultiTradeItem> SelectedTrades { get; }

        bool IsPreviewButtonEnabled { get; }

        string PreviewButtonText { get; }

        bool IsDeleteButtonEnabled { get; }

        ICommand AddTradeCommand { get; }

        ICommand DeleteSelectedTradesCommand { get; }

        ICommand TradeOrdersCommand { get; }

        ICommand ExportCommand { get; }

        ICommand SortingCommand { get; }

        ICommand PersistSortCommand { get; }

        ICommand LoadSortCommand { get; }

        ICommand SelectionChangedCommand { get; }

        ICommand ColumnWidthChangedCommand { get; }

        ICommand UnselectAllCommand { get; }

        Nullable<double> MarginForMultiTradeOrderQuoteFields { get; }

        Nullable<double> TotalOrderValueMargin { get; }

        /// <summary>
        /// A list rather than an observable collection, so the view is not notified when its
        /// contents change.
        /// </summary>
        List<MultiTradeItem> TradesWithErrors { get; }

        //Current Create View Flow (Only for Current view)
        bool IsInPreviewState { get; }

        bool IsInConfirmState { get; }

        /// <summary>
        /// Raised when the preview window closes.
        /// </summary>
        event EventHandler PreviewWindowClosed;
	}

    
}
