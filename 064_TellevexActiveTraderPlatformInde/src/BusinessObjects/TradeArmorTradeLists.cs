/*
 * Supplies filtered action and order-type lists for a bracket built from a primary, a lower and an
 * upper Trade. The constructor attaches filters to the lower and upper trades' OrderTypeList views
 * and refreshes them, so each leg's available order types follow that leg's action; filters re-run
 * only when a view is refreshed. ActionList mixes trade action keys with conditional types,
 * keeping the actions the primary trade's own action view shows plus BuyOCO and SellOCO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class TradeArmorTradeLists
	{
		/// <summary>
		/// Static, so one cached list is shared by every instance once AllActionList has first
		/// built it.
		/// </summary>
		private static List<Enum> _tradeArmorAllActionList;
		private readonly Trade _tradeItem;
		private readonly Trade _tradeItemUpper;
		private readonly Trade _tradeItemLower;
		private CollectionViewSource _actionList;

		/// <summary>
		/// The lower and upper trades are dereferenced here and must be non-null; the primary
		/// filter is public but not attached by this constructor.
		/// </summary>
		public TradeArmorTradeLists(Trade primaryTradeOrder, Trade lowerTradeOrder, Trade upperTradeOrder)
		{
			_tradeItem = primaryTradeOrder;
			_tradeItemLower = lowerTradeOrder;
			_tradeItemUpper = upperTradeOrder;

			_tradeItemLower.OrderTypeList.Filter += BracketLowerOrderListFilter;
			_tradeItemLower.OrderTypeList.View.Refresh();
			_tradeItemUpper.OrderTypeList.Filter += BracketUpperOrderListFilter;
			_tradeItemUpper.OrderTypeList.View.Refresh();
		}

		public static IList<Enum> AllActionList
		{
			get
			{
				var conditionalActions = Enum.GetValues(typeof (TradeArmorConditionalType)).Cast<Enum>();
				var actionKeys = Trade.AllActionList.Select(a => (Enum) a.Key);
				// The cached list is reused when present, so later changes to Trade.AllActionList
				// are not picked up.
				var result = _tradeArmorAllActionList ?? actionKeys.Concat(conditionalActions).ToList();

				_tradeArmorAllActionList = result;
				return result;

			}
		}

		public ICollectionView ActionList
		{
			get
			{
				if (_actionList == null)
				{
					// Built lazily on first read and kept, so one view instance is returned
					// afterwards.
					var viewSource = new CollectionViewSource {Source = AllActionList};
					viewSource.Filter += ActionListFilter;
					// Clearing the current item leaves no action preselected.
					viewSource.View.MoveCurrentTo(null);
					viewSource.View.Refresh();
					_actionList = viewSource;
				}
				return _actionList.View;
			}
		}

        private void ActionListFilter(object sender, FilterEventArgs e)
        {
            if (e.Item is Trade.Actions)
            {
                // Each action item re-enumerates the primary trade's filtered action view, so
                // acceptance follows whatever that view shows at refresh time.
                e.Accepted = _tradeItem.ActionList.View.Cast<Trade.TradeActionItem>().Any(a => a.Key == (Trade.Actions)e.Item);
                return;
            }
            var validOCOActions = new[] { TradeArmorConditionalType.BuyOCO, TradeArmorConditionalType.SellOCO };
            if (e.Item is TradeArmorConditionalType)
            {
                // Only the two OCO conditional types pass; items of any other type keep their
                // default acceptance.
                e.Accepted = ((TradeArmorConditionalType)e.Item).In(validOCOActions);
            }
        }

        public void BracketPrimaryOrderListFilter(object sender, FilterEventArgs e)
        {
			// Filter OrderList for primary order.
            Trade.OrderTypes[] filter = { Trade.OrderTypes.Limit, Trade.OrderTypes.Market };

            Trade.OrderTypeItem tradeItem = e.Item as Trade.OrderTypeItem;
            if (tradeItem != null)
            {
                e.Accepted = tradeItem.Key.In(filter);
            }
        }

		public void BracketUpperOrderListFilter(object sender, FilterEventArgs e)
		{
			// Filter OrderList for upper order.
			Trade.OrderTypes[] filter = { Trade.OrderTypes.LimitOnClose, Trade.OrderTypes.Stop, Trade.OrderTypes.TrailingStopLimitPercentageUpward,
				Trade.OrderTypes.TrailingStopPercentage, Trade.OrderTypes.TrailingStopLimitPercentage, Trade.OrderTypes.TrailingStopLimit };

			Trade.OrderTypeItem tradeItem = e.Item as Trade.OrderTypeItem;
			// Buy allows LimitOnClose, Stop and the trailing types, Sell allows only Limit, and
			// any other action or a missing action leaves the item's default acceptance.
			if (tradeItem != null && _tradeItemUpper.TradeAction != null)
			{
				switch (_tradeItemUpper.TradeAction.Key)
				{
					case Trade.Actions.Buy:
						e.Accepted = tradeItem.Key.In(filter);
						break;
					case Trade.Actions.Sell:
						e.Accepted = tradeItem.Key == Trade.OrderTypes.Limit;
						break;
				}
			}
		}

		public void BracketLowerOrderListFilter(object sender, FilterEventArgs e)
		{
			// Filter OrderList for lower order.
			Trade.OrderTypes[] filter = { Trade.OrderTypes.LimitOnClose, Trade.OrderTypes.Stop, Trade.OrderTypes.TrailingStopLimitPercentageUpward,
				Trade.OrderTypes.TrailingStopPercentage, Trade.OrderTypes.TrailingStopLimitPercentage, Trade.OrderTypes.TrailingStopLimit };

			Trade.OrderTypeItem tradeItem = e.Item as Trade.OrderTypeItem;
			// Mirrors the upper filter with the sides swapped: Buy allows only Limit and Sell
			// allows the stop, trailing and LimitOnClose types.
			if (tradeItem != null && _tradeItemLower.TradeAction != null)
			{
				switch (_tradeItemLower.TradeAction.Key)
				{
					case Trade.Actions.Buy:
						e.Accepted = tradeItem.Key == Trade.OrderTypes.Limit;
						break;
					case Trade.Actions.Sell:
						e.Accepted = tradeItem.Key.In(filter);
						break;
				}
			}
		}
	}

	internal static class Ext
	{
		/// <summary>
		/// Membership test by default equality over the params array, so values can be passed
		/// inline or as an array.
		/// </summary>
		public static bool In<T>(this T val, params T[] values) where T : struct
		{
			return values.Contains(val);
		}
	}
}
