/*
 * Supplies three fixed sets of watchlist column IDs, one each for position, all-positions and
 * custom watchlists. A static constructor builds all three once, before the class is first used,
 * and read-only static properties hand out those same instances. Every set begins with the same
 * seventeen IDs in the same order, from Symbol through GainLossPercentage. The all-positions set
 * appends AccountName and the custom set appends Notes, giving eighteen each.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
	public class DefaultWatchlistColumns
	{
		/// <summary>
		/// Assigned only in the static constructor; each property below returns its field directly.
		/// </summary>
		private static ColumnDefinitions _posColumnDefs;
		private static ColumnDefinitions _allPosColumnDefs;
		private static ColumnDefinitions _customColumnDefs;

		/// <summary>
		/// Each list is built separately, so the three sets share no ColumnDefinition objects and a
		/// change to one set's entries does not show in another.
		/// </summary>
		static DefaultWatchlistColumns()
		{
			//for position watchlists
			_posColumnDefs = new ColumnDefinitions()
			{
				Columns = new List<ColumnDefinition>()
					{
						new ColumnDefinition() {ID = "Symbol"},
						new ColumnDefinition() {ID = "Last"},
						new ColumnDefinition() {ID = "Change"},
						new ColumnDefinition() {ID = "PercentChange"},
						new ColumnDefinition() {ID = "Bid"},
						new ColumnDefinition() {ID = "Ask"},
						new ColumnDefinition() {ID = "Volume"},
						new ColumnDefinition() {ID = "News"},
						new ColumnDefinition() {ID = "DayRange"},
						new ColumnDefinition() {ID = "YearRange"},
						new ColumnDefinition() {ID = "Quantity"},
						new ColumnDefinition() {ID = "PurchasePrice"},
						new ColumnDefinition() {ID = "MarketValue"},
						new ColumnDefinition() {ID = "TodaysGainLoss"},
						new ColumnDefinition() {ID = "TodaysGainLossPercentage"},
						new ColumnDefinition() {ID = "GainLoss"},
						new ColumnDefinition() {ID = "GainLossPercentage"},
					}
			};

			//only for AllPositions watchlist
			_allPosColumnDefs = new ColumnDefinitions()
			{
				Columns = new List<ColumnDefinition>()
					{
						new ColumnDefinition() {ID = "Symbol"},
						new ColumnDefinition() {ID = "Last"},
						new ColumnDefinition() {ID = "Change"},
						new ColumnDefinition() {ID = "PercentChange"},
						new ColumnDefinition() {ID = "Bid"},
						new ColumnDefinition() {ID = "Ask"},
						new ColumnDefinition() {ID = "Volume"},
						new ColumnDefinition() {ID = "News"},
						new ColumnDefinition() {ID = "DayRange"},
						new ColumnDefinition() {ID = "YearRange"},
						new ColumnDefinition() {ID = "Quantity"},
						new ColumnDefinition() {ID = "PurchasePrice"},
						new ColumnDefinition() {ID = "MarketValue"},
						new ColumnDefinition() {ID = "TodaysGainLoss"},
						new ColumnDefinition() {ID = "TodaysGainLossPercentage"},
						new ColumnDefinition() {ID = "GainLoss"},
						new ColumnDefinition() {ID = "GainLossPercentage"},
						new ColumnDefinition() {ID = "AccountName"}
					}
			};

			//only for custom user watchlist
			_customColumnDefs = new ColumnDefinitions()
			{
				Columns = new List<ColumnDefinition>()
					{
						new ColumnDefinition() {ID = "Symbol"},
						new ColumnDefinition() {ID = "Last"},
						new ColumnDefinition() {ID = "Change"},
						new ColumnDefinition() {ID = "PercentChange"},
						new ColumnDefinition() {ID = "Bid"},
						new ColumnDefinition() {ID = "Ask"},
						new ColumnDefinition() {ID = "Volume"},
						new ColumnDefinition() {ID = "News"},
						new ColumnDefinition() {ID = "DayRange"},
						new ColumnDefinition() {ID = "YearRange"},
						new ColumnDefinition() {ID = "Quantity"},
						new ColumnDefinition() {ID = "PurchasePrice"},
						new ColumnDefinition() {ID = "MarketValue"},
						new ColumnDefinition() {ID = "TodaysGainLoss"},
						new ColumnDefinition() {ID = "TodaysGainLossPercentage"},
						new ColumnDefinition() {ID = "GainLoss"},
						new ColumnDefinition() {ID = "GainLossPercentage"},
						new ColumnDefinition() {ID = "Notes"}
					}
			};
		}

		/// <summary>
		/// Every call returns the same object, so a caller that edits its Columns list alters the
		/// default seen by all later callers in the process.
		/// </summary>
		public static ColumnDefinitions DefaultPositionWLColumnDefinition
		{
			get { return _posColumnDefs; }
		}

		/// <summary>
		/// Same seventeen columns as the position set plus AccountName last, eighteen in all.
		/// </summary>
		public static ColumnDefinitions DefaultAllPositionWLColumnDefinition
		{
			get { return _allPosColumnDefs; }
		}

		/// <summary>
		/// Same seventeen columns as the position set plus Notes last; shared like the other two.
		/// </summary>
		public static ColumnDefinitions DefaultCustomWLColumnDefinition
		{
			get { return _customColumnDefs; }
		}
	}
}
