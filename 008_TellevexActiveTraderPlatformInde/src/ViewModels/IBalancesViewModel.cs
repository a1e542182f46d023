/*
 * Defines what a balances screen binds to: the selected account, tab and balances, read-only flags
 * and state names that decide what is shown, and writable width and expander states that the view
 * sets.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public enum DisplayBalanceType
    {
        /// <summary>
        /// Cash is fixed at 0, so the other members take 1 through 5 in declared order, and
        /// reordering them changes their numbers.
        /// </summary>
        Cash = 0,
        L1,
        CIT,
        NetBenefit,
        Margin,
        Unknown
    }
    /// <summary>
    /// Contains the basic interface for a balances view model
    /// </summary>
    
    public interface IBalancesViewModel
    {
        Account SelectedAccount { get; set; }
        int SelectedTabIndex { get; set; }
        AccountBalances Balances { get; set; }
        bool IsOptionAgree { get; }
        bool IsMSLAIndicator { get; }
        bool IsOptionAgreementOrIsMSLAIndicator { get; }
        bool IsDayTradeCallVisible { get; }
        bool HasMultipleTabs { get; }
        string MarketStateName { get; }
        string AdditionalBalanceStateName { get; }
        double RealWidth { get; set; }
        bool IsMarketValueExpanded { get; set; }
        bool IsAdditionalBalancesExpanded { get; set; }      
    }
}
