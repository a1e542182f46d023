#region Using Directives

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

#endregion // Using Directives

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// This is the shared contract for the single order entry screens, covering the symbol,
    /// account, balances, the current trade and the tax lot indicator.
    /// </summary>
    public interface ITradeViewModel
	{
		/// <summary>Gets the trade order command.</summary>
		ICommand TradeOrderCommand { get; }

        /// <summary>Gets the prospectus command.</summary>
        ICommand ProspectusCommand
        {
            // Stock and exchange traded fund prospectus requests use separate commands.
            get;
        }

        /// <summary>Gets the Exchange Traded Fund Prospectus command.</summary>
        ICommand ExchangeTradedFundProspectusCommand
        {
            // ClearTradeCommand resets the trade without asking; NewTradeCommand and
            // EditTradeCommand begin or resume entry.
            get;
        }
       /// <summary>
        /// Clears the item without confirmation
        /// </summary>
        ICommand ClearTradeCommand { get; }

        /// <summary>Gets the New Trade command.</summary>
        ICommand NewTradeCommand { get; }

        /// <summary>Gets the Edit Trade command.</summary>
        ICommand EditTradeCommand { get; }

		/// <summary>Gets or sets the symbol.</summary>
		string Symbol { get; set; }

        /// <summary>
        /// Gets or sets the symbol.
        /// </summary>
        string MFExchangeSymbol { get; set; }

        /// <summary>
        /// Gets or sets the selected account.
        /// </summary>
        Account AccountData { get; set; }

        /// <summary>
        /// Gets or sets the available balances.
        /// </summary>
        AccountBalances Balances { get; set; }

        /// <summary>
        /// Gets the trade-able accounts for UCDP.
        /// </summary>
        List<Account> TradableAccountList { get; }

        /// <summary>
        /// Gets the current trade.
        /// </summary>
        Trade TradeItem { get; set; }

        /// <summary>
        /// Gets the trade tool item.
        /// </summary>
        string TradeToolTitle { get; set; }

        /// <summary>
        /// Tax lot indicator value
        /// </summary>
        bool IsTaxLotIndicatorVisible { get; set; }

        /// <summary>
        /// Determines whether the trade can use specified tax lots or not.
        /// </summary>
        /// <returns>True if can use specified tax lots, false otherwise.</returns>
        bool CanTradeSpecificLots { get; }

        /// <summary>
        /// Container dialog result for Win xaml.
        /// </summary>
        bool DialogResult { get; set; }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }

}
