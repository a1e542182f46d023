/*
 * Wraps a Trade and an optional Quote as one order row, and derives from the trade's order type a
 * displayed price, display text, estimated value and a one-line description. The constructor
 * subscribes to the trade's PropertyChanged. OnTradeItemPropertyChanged then raises the matching
 * derived property names so bindings refresh. Cleanup removes that subscription when the item is
 * discarded. Setting Price writes back into whichever trade fields the order type uses, and
 * PriceCommand steps that price or trailing amount up or down through AddOrSubstractToPrice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	public class TradeArmorTradeItem : TradeArmorOrderBase
	{
		#region Fields And Constants
		private const string MarketDisplayText = "MARKET";
        /// <summary>
        /// These private names are compared against the property names the wrapped Trade raises, in
        /// OnTradeItemPropertyChanged.
        /// </summary>
        private const string PropertyNameTradeItemAmount = "Amount";
        private const string PropertyNameTradeItemBasedOn = "BasedOn";
        private const string PropertyNameTradeItemQuantity = "Quantity";
        private const string PropertyNameTradeItemTIF = "TIF";
        private const string PropertyNameTradeItemOrderType = "OrderType";
        private const string PropertyNameTradeItemTradeAction = "TradeAction";
        private const string PropertyNameTradeItemNetProceeds = "NetProceeds";
	    private const string PropertyNameTradeItemTotalCost = "TotalCost";
        private const string PropertyNameTradeItemCondition = "Condition";
        private const string PropertyNameTradeItemLimitStopPrice = "LimitStopPrice";
        private const string PropertyNameTradeItemStopPrice = "StopPrice";
		public const string PropertyNameKey = "Key";
        public const string PropertyNameTradeAction = PropertyNameTradeItemTradeAction;
		public const string PropertyNameIncrementDecrementEnabled = "IncrementDecrementEnabled";
		public const string PropertyNameEstimatedOrderValue = "EstimatedOrderValue";
	    /// <summary>
	    /// Raised as a pair because DisplayText reads the same trade fields that Price does, so
	    /// both go stale together.
	    /// </summary>
	    private static readonly PropertyChangedEventArgs[] PriceChangeEventArgs =
	    {
	        new PropertyChangedEventArgs("Price"),
	        new PropertyChangedEventArgs("DisplayText")
	    };

	    /// <summary>
	    /// A new order type changes which field Price and DisplayText read and whether stepping is
	    /// allowed, so all three are raised together.
	    /// </summary>
	    private static readonly PropertyChangedEventArgs[] OrderTypeEventArgs =
	    {
	        new PropertyChangedEventArgs("DisplayText"),
	        new PropertyChangedEventArgs(PropertyNameIncrementDecrementEnabled),
	        new PropertyChangedEventArgs("Price")
	    };

		/// <summary>
		/// Picks the quote price that a trailing amount is measured from, keyed by the trade's
		/// BasedOn choice; only Bid, Ask and Last have entries, and any other key throws on lookup
		/// in SetTrailAmount.
		/// </summary>
		private static readonly IDictionary<Trade.BasedOnTypes, Func<Quote, double>> TrailPriceMap = new Dictionary
			<Trade.BasedOnTypes, Func<Quote, double>>
				{
					{Trade.BasedOnTypes.Bid, q => q.BidPrice},
					{Trade.BasedOnTypes.Ask, q => q.AskPrice},
					{Trade.BasedOnTypes.Last, q => q.LastPrice}
				};

		private readonly Trade _tradeItem;
		private readonly Quote _quote;
		private ICommand _priceCommand;
		private string _key;
        #endregion // Fields And Constants

        #region Constructors
        /// <summary>
        /// Leaves trade and quote null; DisplayText, the Price getter, TradeAction and
        /// IncrementDecrementEnabled return defaults in that case.
        /// </summary>
        public TradeArmorTradeItem()
        {
        }

		public TradeArmorTradeItem(Trade tradeItem, Quote quote, string key) : this(tradeItem, quote, key, null)
		{
		}

        /// <summary>
        /// The status goes to the base-class _orderStatus field, and the event subscription made
        /// here is undone only by Cleanup.
        /// </summary>
        public TradeArmorTradeItem(Trade tradeItem, Quote quote, string key, OrderStatus orderStatus)
		{
            _tradeItem = tradeItem;
			_quote = quote;
			_key = key;
			_orderStatus = orderStatus;

			if (_tradeItem != null)
			{
				_tradeItem.PropertyChanged += OnTradeItemPropertyChanged;
			}
		}
		#endregion // Constructors

		#region Public Properties And Methods

		/// <summary>
		/// The four buy-side actions report TotalCost; every other action, and a null action,
		/// reports NetProceeds.
		/// </summary>
		public double EstimatedOrderValue
		{
			get
			{
				return (_tradeItem.TradeAction != null &&
						(Trade.Actions.Buy.Equals(_tradeItem.TradeAction.Key) ||
						 Trade.Actions.BuyToOpen.Equals(_tradeItem.TradeAction.Key) ||
						 Trade.Actions.BuyToClose.Equals(_tradeItem.TradeAction.Key) ||
                         Trade.Actions.BuyToCover.Equals(_tradeItem.TradeAction.Key))) ? 
						 _tradeItem.TotalCost : _tradeItem.NetProceeds;
			}
		}

		/// <summary>
		/// Limit and stop types show the raw stored price string, dollar trailing types reformat
		/// Amount, and percentage trailing types append "%" only when Amount is non-empty, so "5"
		/// shows as "5%" and an empty Amount as "".
		/// </summary>
		public override string DisplayText
		{
			get
			{
				if (_tradeItem == null || _tradeItem.OrderType == null)
				{
					return null;
				}

				string displayText;

				switch (_tradeItem.OrderType.Key)
				{
					case Trade.OrderTypes.Unknown:
						displayText = null;
						break;
					case Trade.OrderTypes.Market:
						displayText = MarketDisplayText;
						break;
					case Trade.OrderTypes.Limit:
					case Trade.OrderTypes.LimitOnClose:
						displayText = _tradeItem.LimitStopPrice;
						break;
					case Trade.OrderTypes.Stop:
						displayText = _tradeItem.StopPrice;
						break;
					case Trade.OrderTypes.TrailingStopLimit:
					case Trade.OrderTypes.TrailingStopPercentage:
						double dollarAmount;
						// A failed parse leaves the amount at 0, so the text shows zero in
						// PriceFormat rather than the unparsable input.
						Double.TryParse(_tradeItem.Amount, out dollarAmount);
						displayText = dollarAmount.ToString(PriceFormat);
						break;
					case Trade.OrderTypes.TrailingStopLimitPercentage:
					case Trade.OrderTypes.TrailingStopLimitPercentageUpward:
						displayText = string.Format("{0}{1}", _tradeItem.Amount, string.IsNullOrEmpty(_tradeItem.Amount) ? string.Empty : "%");
						break;
					default:
						displayText = null;
						break;
				}

				return displayText;
			}
		}

		public override double Price
		{
			get
			{
				// With no usable order type, the last trade price is shown when there is a quote
				// and zero otherwise.
				if (_tradeItem == null || _tradeItem.OrderType == null || _tradeItem.OrderType.Key == Trade.OrderTypes.Unknown)
				{
					return _quote != null ? _quote.LastPrice : 0.0;
				}

				// The BasedOn property name and its one-letter code ("A", "B", "T", or empty when
				// unset) are what SetTrailingStop in the base class receives.
				string basedOnPropertyName = GetBasedOnPropertyName();

				var trailingValeType = GetTrailingValueType(basedOnPropertyName);

				// Only Sell sets this flag; every other action, and no action, passes false to
				// SetTrailingStop.
				bool isAction = _tradeItem.TradeAction != null && _tradeItem.TradeAction.Key == Trade.Actions.Sell;

				double limitStopPuicePrice = 0.0;

				switch (_tradeItem.OrderType.Key)
				{
					case Trade.OrderTypes.Market:
						if (_quote != null)
						{
							limitStopPuicePrice = _quote.LastPrice;
						}
						break;
					case Trade.OrderTypes.LimitOnClose:
						Double.TryParse(_tradeItem.LimitStopPrice, out limitStopPuicePrice);
						break;
					case Trade.OrderTypes.Limit:
						Double.TryParse(_tradeItem.LimitStopPrice, out limitStopPuicePrice);
						break;
					case Trade.OrderTypes.Stop:
						Double.TryParse(_tradeItem.StopPrice, out limitStopPuicePrice);
						break;
					case Trade.OrderTypes.TrailingStopPercentage:
						{
							double dollarAmount;
							Double.TryParse(_tradeItem.Amount, out dollarAmount);
							// SetTrailingStop writes its result into the base-class _price field,
							// which is read back right after the call; the getter therefore also
							// overwrites _price for trailing types.
							SetTrailingStop(basedOnPropertyName, false, trailingValeType, _quote, dollarAmount, isAction, false);
							limitStopPuicePrice = _price;
						}
						break;
					case Trade.OrderTypes.TrailingStopLimitPercentageUpward:
						{
							double percent;
							Double.TryParse(_tradeItem.Amount, out percent);
							// The second argument is true for TrailingStopLimitPercentage and
							// TrailingStopLimitPercentageUpward, the same two types that
							// SetTrailAmount and AddOrSubstractToPrice treat as percentages.
							SetTrailingStop(basedOnPropertyName, true, trailingValeType, _quote, percent, isAction, false);
							limitStopPuicePrice = _price;
						}
						break;
					case Trade.OrderTypes.TrailingStopLimit:
					case Trade.OrderTypes.TrailingStopLimitPercentage:
						{
							double percent;
							Double.TryParse(_tradeItem.Amount, out percent);
							bool isLimit = _tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercentage;
							SetTrailingStop(basedOnPropertyName, isLimit, trailingValeType, _quote, percent, isAction, false);
							limitStopPuicePrice = _price;
						}

						break;
					// Order types not listed above report a price of 0.
					default:
						return limitStopPuicePrice;
				}

				return limitStopPuicePrice;
			}
			set
			{
				// The early return needs both the stored _price and the computed Price to equal
				// the new value; comparing only _price would skip a real change when the computed
				// price differs from what was stored.
				if (Math.Abs(_price - value) <= Double.Epsilon && Math.Abs(Price - value) <= Double.Epsilon) return;

				_price = value;

				// Each accepted change marks the trade as modified before any field is written.
				_tradeItem.TradeState = Trade.TradeOperationType.Modify;

				var orderType = _tradeItem.OrderType == null ? Trade.OrderTypes.Unknown : _tradeItem.OrderType.Key;
				switch (orderType)
				{
					case Trade.OrderTypes.Unknown:
					case Trade.OrderTypes.Market:
						// Giving a market or unknown order a price converts it to a Limit order at
						// that price; First throws if AllOrderTypeList has no Limit entry.
						_tradeItem.OrderType = Trade.AllOrderTypeList.First(item => item.Key == Trade.OrderTypes.Limit);
						_tradeItem.LimitStopPrice = value.ToString(CultureInfo.InvariantCulture);
						break;
					case Trade.OrderTypes.Limit:
					case Trade.OrderTypes.LimitOnClose:
						_tradeItem.LimitStopPrice = value.ToString(CultureInfo.InvariantCulture);
						break;
					case Trade.OrderTypes.Stop:
						double stopPrice;
						double.TryParse(_tradeItem.StopPrice, out stopPrice);
						double limitStopPrice;
						double.TryParse(_tradeItem.LimitStopPrice, out limitStopPrice);
						// The stop moves to the new value and the limit shifts by the same amount,
						// keeping their gap: stop 10, limit 9.5, new value 11 gives delta -1 and
						// limit 10.5.
						var delta = stopPrice - value;
						_tradeItem.StopPrice = value.ToString(CultureInfo.InvariantCulture);
						_tradeItem.LimitStopPrice = (limitStopPrice - delta).ToString(CultureInfo.InvariantCulture);
						break;
					case Trade.OrderTypes.TrailingStopLimit:
					case Trade.OrderTypes.TrailingStopPercentage:
					case Trade.OrderTypes.TrailingStopLimitPercentage:
					case Trade.OrderTypes.TrailingStopLimitPercentageUpward:
						// Trailing types store a distance from the current quote as Amount, not
						// the price itself.
						SetTrailAmount(value);
						break;
				}
            }
		}

        public override string Key
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _key;
            }

            set
            {
                // A notification is raised only when the key actually changes.
                if (_key != value)
                {
                    _key = value;
                    RaisePropertyChanged(PropertyNameKey);
                }
            }
        }

        public override string TradeAction
        {
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				if(_tradeItem == null || _tradeItem.TradeAction == null)
				{
					return string.Empty;
				}
				return _tradeItem.TradeAction.Key.ToTradeArmorAbbreviation();
			}
        }

		/// <summary>
		/// Neither replace nor cancel is offered for this kind of row.
		/// </summary>
		public override bool CanReplace
		{
			get
			{
				return false;
			}
		}

		public override bool CanCancel
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return false;
			}
		}

		public bool IncrementDecrementEnabled
		{
			get
			{
				// Unknown and market orders have no stored price to step, so increment and
				// decrement are disabled for them.
				return _tradeItem != null && _tradeItem.OrderType != null
					   && _tradeItem.OrderType.Key != Trade.OrderTypes.Unknown && _tradeItem.OrderType.Key != Trade.OrderTypes.Market;
			}
		}

		/// <summary>
		/// Starts with "action quantity symbol " and adds an order-type part, the TIF abbreviation
		/// unless GTC, the condition abbreviation except None and OneTriggersOtherAndItsProtective,
		/// and a GTC expiry; TradeAction and Security are read with no null check.
		/// </summary>
		public override string OrderDescription
		{
			get
			{
				var result = new StringBuilder();
				result.AppendFormat(@"{0} {1} {2} ",
					_tradeItem.TradeAction.Description,
					_tradeItem.Quantity,
					_tradeItem.Security.Symbol);

				var orderType = _tradeItem.OrderType != null ? _tradeItem.OrderType.Key : Trade.OrderTypes.Unknown;
				switch (orderType)
				{
					// Market returns early with its own TIF wording (omitted when the description
					// is "Day"), so the TIF, condition and expiry steps below never run for it.
					case Trade.OrderTypes.Market:
						if (_tradeItem.OrderType != null)
						{
							result.AppendFormat("{0}", _tradeItem.OrderType.Description);
						}
						if (!"Day".Equals(_tradeItem.TIF.Description))
						{
							result.AppendFormat(" {0}", _tradeItem.TIF.Description);
						}
						return result.ToString();
					case Trade.OrderTypes.LimitOnClose:
					case Trade.OrderTypes.Limit:
						double limitPrice;
						double.TryParse(_tradeItem.LimitStopPrice, out limitPrice);
						if (_tradeItem.OrderType != null)
						{
							result.AppendFormat("{0}", _tradeItem.OrderType.Description);
						}
						result.AppendFormat(" ${0}", limitPrice.ToString("0.00"));
						break;
					case Trade.OrderTypes.Stop:
						double stopPrice;
						double.TryParse(_tradeItem.LimitStopPrice, out limitPrice);
						double.TryParse(_tradeItem.StopPrice, out stopPrice);
						result.Append("Stop");
						// Equal stop and limit print only "Stop Limit $x"; otherwise both print,
						// so stop 10 and limit 9.5 give "Stop $10.00 Limit $9.50".
						if (Math.Abs(limitPrice - stopPrice) < double.Epsilon)
						{
							result.AppendFormat(" Limit ${0}", limitPrice.ToString("0.00"));
						}
						else
						{
							result.AppendFormat(" ${0} Limit ${1}", stopPrice.ToString("0.00"),
								limitPrice.ToString("0.00"));
						}
						break;
					case Trade.OrderTypes.TrailingStopLimit:
					case Trade.OrderTypes.TrailingStopPercentage:
					case Trade.OrderTypes.TrailingStopLimitPercentage:
					case Trade.OrderTypes.TrailingStopLimitPercentageUpward:
						result.Append("Trailing Stop");
						if (_tradeItem.OrderType != null)
						{
							if (_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimit ||
								_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercentage)
							{
								result.Append(" Limit");
							}
						}
						// This reads the Price getter, which reruns the trailing-stop calculation
						// against the current quote.
						result.AppendFormat(" at ${0},", Price.ToString("0.00"));
						if (_tradeItem.OrderType != null)
						{
							// Dollar trailing types print "$amount" and percentage types
							// "amount%", matching the units SetTrailAmount stores.
							if (_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopPercentage ||
								_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimit)
							{
								result.AppendFormat(" ${0} ", _tradeItem.Amount);
							}
							else
							{
								result.AppendFormat(" {0}% ", _tradeItem.Amount);
							}
						}

						result.AppendFormat("{0}", _tradeItem.BasedOn.Description);
						break;
				}

				var isGtc = _tradeItem.TIF != null && _tradeItem.TIF.Key == Trade.TIFs.Good_til_Canceled;
				if (!isGtc && _tradeItem.TIF != null)
				{
					result.AppendFormat(" {0}", _tradeItem.TIF.Abbreviation);
				}

				if (_tradeItem.Condition != null && _tradeItem.Condition.Key != Trade.Conditions.None
					&& _tradeItem.Condition.Key != Trade.Conditions.OneTriggersOtherAndItsProtective)
				{
					result.AppendFormat(" {0}", _tradeItem.Condition.Abbreviation);
				}

				// The expiry is added only for GTC orders with both date and time set, using the
				// current culture's short time format.
				if(isGtc && _tradeItem.GtcExpirationDate != null && _tradeItem.GtcExpirationTime != null)
				{
					result.AppendFormat(" Good til' {0} at {1}", _tradeItem.GtcExpirationDate.Value.ToString("M/dd/yyyy"), _tradeItem.GtcExpirationTime.Value.ToString("t"));
				}

				return result.ToString();
			}
		}
        #endregion // Public Properties And Methods

        #region Helpers

        /// <summary>
        /// Maps each trade change to the derived names it affects; Amount and BasedOn matter only
        /// for trailing orders, LimitStopPrice only for limit types and StopPrice only for Stop
        /// orders.
        /// </summary>
        private void OnTradeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case PropertyNameTradeItemAmount:
				case PropertyNameTradeItemBasedOn:
					if(_tradeItem.IsTrailing)
					{
						RaisePropertyChanged(PriceChangeEventArgs);
					}
					break;
				case PropertyNameTradeItemLimitStopPrice:
					if (_tradeItem.OrderType != null && (_tradeItem.OrderType.Key == Trade.OrderTypes.Limit ||
					    _tradeItem.OrderType.Key == Trade.OrderTypes.LimitOnClose))
					{
						RaisePropertyChanged(PriceChangeEventArgs);
					}
                    break;
				case PropertyNameTradeItemQuantity:
				case PropertyNameTradeItemTIF:
				case PropertyNameTradeItemCondition:
					RaisePropertyChanged(PropertyNameOrderDescription);
					break;
				case PropertyNameTradeItemStopPrice:
					if (_tradeItem.OrderType != null && _tradeItem.OrderType.Key == Trade.OrderTypes.Stop)
					{
						RaisePropertyChanged(PriceChangeEventArgs);
					}
				    break;
                // The trade action sets the direction of a trailing stop, so for trailing orders
                // the price is also refreshed.
                case PropertyNameTradeAction:
                    RaisePropertyChanged(PropertyNameTradeAction);
					if (_tradeItem.IsTrailing)
					{
						RaisePropertyChanged(PriceChangeEventArgs);
					}
                    break;
                case PropertyNameTradeItemOrderType:
                    RaisePropertyChanged(OrderTypeEventArgs);
                    break;
                case PropertyNameTradeItemNetProceeds:
                case PropertyNameTradeItemTotalCost:
					RaisePropertyChanged(PropertyNameEstimatedOrderValue);
                    break;
            }
		}

		/// <summary>
		/// The step is 0.01 with no upper bound, or 1.0 capped at 100 for the two percentage types;
		/// e.g. a percent Amount of 100 cannot be increased and one below 1 cannot be decreased.
		/// </summary>
		private void AddOrSubstractToPrice(bool addToPrice)
		{
			double cent = 0.01;
			double max = Double.MaxValue;

			if (_tradeItem.OrderType == null)
			{
				return;
			}

			if (_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercentage ||
				_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercentageUpward)
			{
				cent = 1.0;
				max = 100.0;
			}

			if (_tradeItem.IsTrailing)
			{
				double amount;
				Double.TryParse(_tradeItem.Amount, out amount);
				// Checking max - amount before adding keeps the result at or below max.
				if (addToPrice && max - amount >= cent)
				{
					amount += cent;
					// The "#,##0.00" format adds grouping and two decimals, so a dollar Amount of
					// 4 stepped up becomes "4.01".
					_tradeItem.Amount = amount.ToString("#,##0.00");
				}
				else if(!addToPrice && amount >= cent)
				{
					amount -= cent;
					_tradeItem.Amount = amount.ToString("#,##0.00");
				}
				// The trade is marked modified even when the bound stopped the change.
				_tradeItem.TradeState = Trade.TradeOperationType.Modify;
			}
			else
			{
				if (addToPrice)
				{
					// This goes through the Price setter, so stepping a market order turns it into
					// a Limit at the last price plus 0.01.
					Price += 0.01;
				}
				else if (Price >= 0.01)
				{
					Price -= 0.01;
				}
			}
		}

		/// <summary>
		/// Converts a target price into a trailing Amount: Sell uses quote minus price, other
		/// actions price minus quote, an unknown action the absolute gap, and negatives become 0.
		/// Example: Sell on Bid 50 with target 48 gives 2, stored as "2" for dollar types or
		/// rounded to "4" percent for percentage types.
		/// </summary>
		private void SetTrailAmount(double newPrice)
		{
			double delta;
			double currentPrice = TrailPriceMap[_tradeItem.BasedOn.Key](_quote);

			if(_tradeItem.TradeAction == null || _tradeItem.TradeAction.Key == Trade.Actions.Unknown)
			{
				delta = Math.Abs(currentPrice - newPrice);
			}
			else
			{
				if (_tradeItem.TradeAction.Key == Trade.Actions.Sell)
				{
					delta = currentPrice - newPrice;
				}
				else
				{
					delta = newPrice - currentPrice;
				}
			}

			if(delta < 0)
			{
				delta = 0;
			}

			if (_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercentage ||
				_tradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercentageUpward)
			{
				_tradeItem.Amount = Math.Round(delta/currentPrice*100).ToString(CultureInfo.InvariantCulture);
			}
			else
			{
				_tradeItem.Amount = Math.Round(delta, 2).ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Returns empty when either the order type or BasedOn is unset, or BasedOn is none of Ask,
		/// Bid and Last.
		/// </summary>
		private string GetBasedOnPropertyName()
		{
			var result = string.Empty;
			if (_tradeItem.OrderType != null && _tradeItem.BasedOn != null)
			{
				switch (_tradeItem.BasedOn.Key)
				{
					case Trade.BasedOnTypes.Ask:
						result = PropertyNameAskPrice;
						break;
					case Trade.BasedOnTypes.Bid:
						result = PropertyNameBidPrice;
						break;
					case Trade.BasedOnTypes.Last:
						result = PropertyNameLastPrice;
						break;
				}
			}

			return result;
		}

		private static string GetTrailingValueType(string propertyName)
		{
			string result = string.Empty;

			switch (propertyName)
			{
				case PropertyNameAskPrice:
					result = "A";
					break;
				case PropertyNameBidPrice:
					result = "B";
					break;
				case PropertyNameLastPrice:
					result = "T";
					break;
			}

			return result;
		}
		#endregion //Helpers

		#region ICleanup Members

		/// <summary>
		/// Detaching matters because the trade's event otherwise keeps this item reachable and
		/// still raising notifications.
		/// </summary>
		public void Cleanup()
		{
			if (_tradeItem != null)
			{
				_tradeItem.PropertyChanged -= OnTradeItemPropertyChanged;
			}
		}

		#endregion

        public ICommand PriceCommand
        {
            // Created once on first read; its bool parameter is true to step up and false to step
            // down.
            get { return _priceCommand ?? (_priceCommand = new RelayCommand<bool>(AddOrSubstractToPrice)); }
        }
    }
}
