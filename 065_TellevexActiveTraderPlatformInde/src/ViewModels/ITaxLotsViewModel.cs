#region Using Directives

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

#endregion // Using Directives

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// This is the contract for tax lot selection on a sell order; the specified shares are taken
    /// from the chosen lots.
    /// </summary>
    public interface ITaxLotsViewModel
	{
		#region Public Properties

		/// <summary>Gets the tax lots.</summary>
		ReadOnlyObservableCollection<TaxLot> TaxLots { get; }

		/// <summary>Gets the specify tax lots.</summary>
		List<TaxLot> SpecifiedTaxLots { get; }

		/// <summary>
		/// Gets or sets the tax lots sort description.
		/// </summary>
		SortDescription TaxLotsSortDescription { get; set; }

		/// <summary>
		/// Gets the default tax lots sort description
		/// </summary>
		SortDescription DefaultTradeLotsSortDescription { get; }

		/// <summary>Gets or sets the specify shares.</summary>
		long SpecifiedShares { get; set; }

		/// <summary>Gets the unspecified shares.</summary>
		long UnspecifiedShares { get; }

		/// <summary>Gets the TradeItem in the Current set</summary>
		Trade TradeItem { get; }

        /// <summary>
        /// Gets the current account selected.
        /// </summary>
        Account SelectedAccount { get; set; }

        /// <summary>
        /// This will let the view know when the view model is ready to present the
        /// Trade Lot Selection window.
        /// </summary>
        bool IsTaxLotsLoaded { get; set; }

        /// <summary>
        /// Whether the tax lot window was initiated from new trade
        /// </summary>
        bool IsSourceTaxLotWindow { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Responds to PropertyChange on all child items in the tax lot collection
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The PropertyChanged event.</param>
        void OnTaxLotPropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// Allow the view to handle changes in the ViewModel.
        /// </summary>
        /// <param name="response">Contains the underlying request and a wrapped collection of TaxLots.</param>
        void OnTradableLotsResponse(Response<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> response);

        /// <summary>
        /// Removes the event handlers for PropertyChanged for the TaxLots when the window is closed.
        /// </summary>
        void OnTaxLotsClosed();

        #endregion Public Methods
	}
}
