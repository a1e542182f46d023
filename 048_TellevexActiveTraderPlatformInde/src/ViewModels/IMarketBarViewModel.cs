/*
 * Declares the members a market bar view model exposes: read-write flags for ticker sources and
 * exchange statistics, read-only item and menu collections, three commands, a context-menu setter
 * and a clear event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IMarketBarViewModel {
        bool IsCustomTicker { get; set; }
        bool IsAccountTicker { get; set; }
        bool IsWatchListTicker { get; set; }
        string CustomAccountData { get; set; }
        /// <summary>
        /// Typed as IEnumerable, so this interface lets callers enumerate items but not add or
        /// remove them.
        /// </summary>
        IEnumerable<MarketBarItem> MarketBarItems { get; }
        MergedCollection<MarketBarMenuItem> MenuItems { get; }
        bool IsAmexAdvanceIssues { get; set; }
        bool IsAmexNewHighIssues { get; set; }
        bool IsAmexVolumeAdvance { get; set; }
        bool IsNasdaqAdvanceIssues { get; set; }
        bool IsNasdaqNewHighIssues { get; set; }
        bool IsNasdaqVolumeAdvance { get; set; }
        bool IsNyseAdvanceIssues { get; set; }
        bool IsNyseNewHighIssues { get; set; }
        bool IsNyseVolumeAdvance { get; set; }
        bool StopTimer { get; set; }
        ICommand ExecuteCustomTicker { get; }
        ICommand ExecuteEditCustomTicker { get; }
        ICommand ExecuteCustomAccount { get; }
        /// <summary>
        /// Takes the menu item as object, so the signature places no type constraint on callers.
        /// </summary>
        void SetContextMenu(object menuItem);
        /// <summary>
        /// Uses plain EventArgs, so handlers receive only the sender.
        /// </summary>
        event EventHandler<EventArgs> MarketBarItemClear;
    }
}
