/*
 * Defines the contract an option analytics view model offers its views: a symbol entry with a Go
 * command plus loading, blank-symbol, non-optionable and error state, account selection with a
 * positions collection, profit/loss inputs and items, and a NeedViewAction value that views react
 * to. PropertyChanged is declared on the interface itself, so a view holding only this interface
 * can subscribe to it directly.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IOptionAnalyticsViewModel
    {
        string SymbolWithNoExchangeCode { get; set; }
        ICommand GoCommand { get; }
        bool IsOptionAnalyticsLoading { get; set; }
        bool IsBlankSymbol { get; set; }
        bool IsNonOptionable { get; set; }
        string ErrorText { get; set; }


        bool UpdateSymbolAndExchangeCode();

        List<Account> Accounts { get; }

        Account SelectedAccount { get; set; }

        string PositionsErrorMessage { get; set; }
        bool ShowPositionsError { get; }

        /// <summary>
        /// Represents both Price and Quantity positions. Depends on the current state.
        /// </summary>
        ObservableCollection<StrategyPositionItemData> OptionPositions { get; }

        void PopulatePositionsFlattenedList(List<StrategyPositionItemData> stgyItems);
        double InitialToolHeight { get; }
        bool NeedToResortPositions { get; set; }

        string SelectionSymbol { get; set; }
        string UnderlyingPrice { get; set; }
        string Volatility { get; set; }
        /// <summary>
        /// TodaysBiggestTradesView listens here and acts only when the changed property name is
        /// NeedViewAction.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
        DateTime CurrentDate { get; }
        VolatilityPeriod SelectedVolatilityPreset { get; set; }

        ObservableCollection<ProfitLossTableBaseItem> ProfitLossItems { get; }
        DateTime? EvaluationDate { get; set; }
        DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// TodaysBiggestTradesView subscribes to PropertyChanged on load only when this value is 1.
        /// </summary>
        int SelectedTabIndex { get; set; }

        /// <summary>What the view model asks its views to do (the positions grid closes on Close).</summary>
        ViewAction NeedViewAction { get; }
    }
}
