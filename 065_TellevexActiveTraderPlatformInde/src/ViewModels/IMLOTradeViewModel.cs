using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// This is the contract for the multi-leg option order screen, which lists legs, expirations
    /// and call/put choices and shows net bid, ask and amount.
    /// </summary>
    public interface IMLOTradeViewModel
	{
		/// <summary>
		/// Gets the remove legs command.
		/// </summary>
		ICommand RemoveLegsCommand { get; }

		/// <summary>
		/// Gets the add legs command.
		/// </summary>
		ICommand AddLegsCommand { get; }

		/// <summary>
		/// Gets the expiration dates.
		/// </summary>
		ObservableCollection<Nullable<DateTime>> ExpirationDates { get; }

		/// <summary>
		/// Gets the call puts.
		/// </summary>
		List<string> CallPuts { get; }

		/// <summary>
		/// Gets or sets the symbol without exchange code.
		/// </summary>
		String SymbolWithNoExchangeCode { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance can add legs.
		/// </summary>
		bool CanAddLegs { get; }

		/// <summary>
		/// Gets or sets the display symbol.
		/// </summary>
		String DisplaySymbol { get; set; }

		/// <summary>
		/// Gets the quote.
		/// </summary>
		/// <value>The quote.</value>
		Quote Quote { get; }

		/// <summary>
		/// Get/Set the net ask.
		/// </summary>
		Nullable<double> NetAsk { get; set; }

		/// <summary>
		/// Get/Set the net bid.
		/// </summary>
		Nullable<double> NetBid { get; set; }

		/// <summary>
		/// Get/Set the net amount
		/// </summary>
		Nullable<double> NetAmount { get; set; }

		/// <summary>
		/// Container dialog result for Win xaml.
		/// </summary>
		bool DialogResult { get; set; }

		/// <summary>Gets or sets the trade.</summary>
		Trade TradeItem { get; set; }

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		event PropertyChangedEventHandler PropertyChanged;
	}
}
