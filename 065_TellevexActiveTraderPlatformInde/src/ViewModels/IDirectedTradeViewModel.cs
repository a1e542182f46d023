#region Using Directives

using System.Collections.Generic;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

#endregion // Using Directives

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// This is the contract for the directed trade screen, which holds the current trade, the
    /// account, and live time and sales and depth of book data.
    /// </summary>
    public interface IDirectedTradeViewModel
	{
		/// <summary>
		/// Gets or sets the context view model.
		/// </summary>
		IContextViewModel ContextViewModel { get; set; }

		/// <summary>
		/// Gets or sets the services.
		/// </summary>
		ITradeService TradeService { get; set; }

		/// <summary>
		/// Gets or sets the current trade.
		/// </summary>
		Trade CurrentTrade { get; set; }

		/// <summary>
		/// Gets the accounts for the logged in user
		/// </summary>
		List<Account> Accounts { get; }

		/// <summary>Gets or sets the select account.</summary>
		Account SelectedAccount { get; set; }

        /// <summary>
        /// Indicates Active Trader is Down or not
        /// </summary>
        bool IsActivDown
        {
            // This flag is read and written through the interface, so the screen can react when
            // the feed state changes.
            get;
            set;
        }

        #region TimeInSalesProperties

        /// <summary>
        /// Get/set the Time in sales data.
        /// </summary>
        ObservableTimeAndSalesData TimeAndSaleDataList
        {
            get;
            set;
        }

        #endregion TimeInSalesProperties
        #region DepthOfBookItems
        /// <summary>
        /// Get/set the Depth of Book Data.
        /// </summary>
        DepthOfBook DepthOfBookData
        {
            // Depth of book is replaced as a whole object through this setter, not changed row by
            // row through the interface.
            get;
            set;
        }

        /// <summary>
        /// SelectedDepthOfBookCommand.
        /// </summary>
        ICommand SelectedBidDepthOfBookCommand
        {
            // Selecting a bid row runs this command; the ask side has its own command.
            get;
        }

        /// <summary>
        /// SelectedDepthOfBookCommand.
        /// </summary>
        ICommand SelectedAskDepthOfBookCommand
        {
            get;
        }

        #endregion
    }

}
