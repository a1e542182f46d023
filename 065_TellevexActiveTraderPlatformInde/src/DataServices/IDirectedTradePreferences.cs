#region Using Directives

using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

#endregion // Using Directives

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Directed trade preferences cover book display, default routes per exchange, advanced order
    /// flags, presets, toggles and depth of book column layout, kept separately for stocks and
    /// options.
    /// </summary>
    public interface IDirectedTradePreferences : System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>Gets or sets the book color scheme.</summary>
		string BookColorScheme { get; set; }

		#region Properties
		/// <summary>Gets or sets the book sort by.</summary>
		string BookSortBy { get; set; }

		/// <summary>Gets or sets the maximum book quantity.</summary>
		int StockMaxBookQuantity { get; set; }

		/// <summary>Gets or sets the book click action.</summary>
		string StockBookClickAction { get; set; }

        /// <summary>Gets or sets the book quantity</summary>
        int OptionMaxBookQuantity { get; set; }

        /// <summary>Gets or sets Stock Default Route.</summary>
        string StockDefaultRoute { get; set; }

        /// <summary>Gets or sets Stock NASDAQ Default Route.</summary>
        string StockNASDAQDefaultRoute { get; set; }

        /// <summary>Gets or sets Stock NYSE Default Route.</summary>
        string StockNYSEDefaultRoute { get; set; }

        /// <summary>Gets or sets Stock AMEX Default Route.</summary>
        string StockAmexDefaultRoute { get; set; }


		#endregion

		#region Options

        /// <summary>Gets or sets the maximum book quantity.</summary>
        int OptionsMaxBookQuantity { get; set; }

		/// <summary>Gets or sets the book click action.</summary>
		string OptionBookClickAction { get; set; }

        /// <summary>Gets or sets the book click action.</summary>
        string OptionsBookClickAction { get; set; }

        /// <summary>Gets or sets Options Default Route.</summary>
        string OptionsDefaultRoute { get; set; }

        /// <summary>Gets or sets Options NASDAQ Default Route.</summary>
        string OptionsNASDAQDefaultRoute { get; set; }

        /// <summary>Gets or sets Options NYSE Default Route.</summary>
        string OptionsNYSEDefaultRoute { get; set; }

        /// <summary>Gets or sets Options AMEX Default Route.</summary>
        string OptionsAmexDefaultRoute { get; set; }

        #region AdvancedTradePreferences

        /// <summary>Gets or sets a value indicating whether [is reserve enabled].</summary>
        bool IsReserveEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether [is discretionary enabled].</summary>
        bool IsDiscretionaryEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether [is pegged enabled].</summary>
        bool IsPeggedEnabled { get; set; }

        /// <summary>Gets or sets a value indicating whether [is non display enabled].</summary>
        bool IsNonDisplayEnabled { get; set; }
        #endregion
        #endregion

		#region Directed Trade presets

		/// <summary>Gets or sets the directed trade preset list.</summary>
		ObservableCollection<PresetType> DirectedTradePresetList { get; set; }

        /// <summary>Gets or sets the directed trade preset list for options.</summary>
        ObservableCollection<PresetType> DirectedTradePresetListForOptions { get; set; }

        /// <summary>Gets or sets the preset counter.</summary>
        long PresetCounter { get; set; }

        /// <summary>
        /// This is the options counterpart of PresetCounter and is kept apart from the stock
        /// counter, just as the preset lists are.
        /// </summary>
        long PresetCounterForOptions { get; set; }

		#endregion

		/// <summary>
		/// Get SellShort toggle data from preferences
		/// </summary>
        bool IsSellShortToggle { get; }

        #region Option Toggle
        /// <summary>
        /// Get SelltoClose/BuytoOpen Toggle data from preferences.
        /// </summary>
        bool IsSelltoCloseBuytoOpen { get; }

        /// <summary>
        /// Get SelltoOpen/BuytoOpen Toggle data from preferences.
        /// </summary>
        bool IsSelltoOpenBuytoOpen { get; }

        /// <summary>
        /// Get SelltoOpen/BuytoClose Toggle data from preferences.
        /// </summary>
        bool IsSelltoOpenBuytoClose { get; }
        #endregion
        #region Depth of Book Column Properties

        /// <summary>
        /// This property holds the columns of Depth of book for Ask.
        /// </summary>
        List<ColumnPreference> DepthofBookAskColumns { get; set; }

        /// <summary>
        /// This property holds the columns of Depth of book for Bid.
        /// </summary>
        List<ColumnPreference> DepthofBookBidColumns { get; set; }

        /// <summary>
        /// This property holds the columns of Time and Sales.
        /// </summary>
        List<ColumnPreference> TimeInSalesColumns { get; set; }

        #endregion Depth of Book Column Properties
    }
}
