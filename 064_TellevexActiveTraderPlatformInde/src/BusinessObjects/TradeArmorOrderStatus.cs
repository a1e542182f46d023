/*
 * Wraps an order status and an optional live quote as a displayable order row, with the order's
 * fields passed through, a price that depends on the order type, display and description text, and
 * whether the order can be cancelled or replaced. The constructor subscribes to PropertyChanged on
 * both objects. Quote ticks either re-raise Price for market orders or send trailing orders to
 * SetTrailingStop. A Status change re-raises CanCancel, CanReplace and Status. Cleanup removes
 * both subscriptions, and must be called when the row is dropped, since event publishers keep
 * their subscribers reachable.
 */
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	using System.ComponentModel;
	using System;
	using System.Windows;
	using System.Text;

	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
	using Tellevex.Kali.Common.Services;


	public class TradeArmorOrderStatus : TradeArmorOrderBase
	{
		#region Constants

		/// <summary>
		/// The key is built from the order number, so order "12345" gives "Order:12345".
		/// </summary>
		const string KeyFormat = "Order:{0}";

		const string MarketDisplayText = "MARKET";

		/// <summary>
		/// These are raised together because DisplayText is formatted from Price.
		/// </summary>
		static readonly PropertyChangedEventArgs[] PriceEventArgs = new PropertyChangedEventArgs[]
		{
			new PropertyChangedEventArgs("Price"),
			new PropertyChangedEventArgs("DisplayText")
		};
		/// <summary>
		/// CanCancel and CanReplace are computed from Status, so they are raised alongside it.
		/// </summary>
		static readonly PropertyChangedEventArgs[] StatusEventArgs = new PropertyChangedEventArgs[]
		{
			new PropertyChangedEventArgs("CanCancel"),
			new PropertyChangedEventArgs("CanReplace"),
			new PropertyChangedEventArgs(PropertyNameStatus),
		};

		const string PropertyNameStatus = @"Status";

		#endregion

		/// <summary>
		/// May be null; subscribing and Cleanup both check for that.
		/// </summary>
		readonly Quote _quote;

		/// <summary>
		/// Creates the row with no order or quote and subscribes to no events.
		/// </summary>
		public TradeArmorOrderStatus()
		{

		}

		public TradeArmorOrderStatus(OrderStatus orderStatus, Quote quote)
		{
			_orderStatus = orderStatus;
			// Seeds the tracked price from the limit price so trailing orders have a value before
			// the first quote tick; a limit price that is not a number leaves it at 0.
			double.TryParse(_orderStatus.LimitPrice, out this._price);
			this._quote = quote;

			if (this._quote != null)
			{
				this._quote.PropertyChanged += OnQuotePropertyChanged;
			}

			if (_orderStatus != null)
			{
				_orderStatus.PropertyChanged += OnOrderStatus_PropertyChanged;
			}
		}

		public ConditionalTrade.ConditionalTradeType ConditionalTradeType
		{
			get { return _orderStatus.ConditionalTradeType; }
		}

		public bool IsConditionalOrder
		{
			get { return _orderStatus.IsConditionalOrder; }
		}

		public string AccountNumber
		{
			get { return _orderStatus.AccountNumber; }
		}

		public string Symbol
		{
			get { return _orderStatus.Symbol; }
		}

		public string OrderNumber
		{
			get { return _orderStatus.OrderNumber; }
		}

		public string RevisionNumber
		{
			get { return _orderStatus.RevisionNumber; }
		}

		public string Status
		{
			get { return _orderStatus.Status; }
		}

		/// <summary>
		/// Limit-on-close orders read LimitPrice, stop-market and stop-limit orders read StopPrice,
		/// and market orders read the quote's live last price. All four trailing types return the
		/// tracked _price. Any other type gives 0, and a price string that is not a number also
		/// gives 0.
		/// </summary>
		public override double Price
		{
			get
			{
				double result;

				switch (_orderStatus.TradeOrderType)
				{
					case Trade.OrderTypes.LimitOnClose:
						double.TryParse(_orderStatus.LimitPrice, out result);
						return result;
					case Trade.OrderTypes.StopMarket:
						double.TryParse(_orderStatus.StopPrice, out result);
						return result;
					case Trade.OrderTypes.Market:
						return _quote.LastPrice;
					case Trade.OrderTypes.StopLimit:
						double.TryParse(_orderStatus.StopPrice, out result);
						return result;
					case Trade.OrderTypes.TrailingStopBID:
						result = this._price;
						return result;
					case Trade.OrderTypes.TrailingStopASK:
						result = this._price;
						return result;
					case Trade.OrderTypes.TrailingStopLimitBID:
						result = this._price;
						return result;
					case Trade.OrderTypes.TrailingStopLimitASK:
						result = this._price;
						return result;
					default:
						return 0;
				}
			}
			// The tracked price of a trailing order, as UpdateTrailingPrice sets it.
			set
			{
				_price = value;
				RaisePropertyChanged(PriceEventArgs);
			}
		}





		public override string TradeAction
		{
			get { return _orderStatus.TradeAction.ToTradeArmorAbbreviation(); }
		}

		/// <summary>
		/// Returns null when there is no order, "MARKET" for market orders and otherwise Price
		/// formatted with PriceFormat.
		/// </summary>
		public override string DisplayText
		{
			get
			{
				if (_orderStatus == null)
				{
					return null;
				}

				if (_orderStatus.TradeOrderType == Trade.OrderTypes.Market)
				{
					return MarketDisplayText;
				}

				return Price.ToString(PriceFormat);
			}
		}

		public override string Key
		{
			get { return string.Format(KeyFormat, OrderNumber); }
			// An order's key follows from its order number.
			set { }
		}

		/// <summary>
		/// Replacement needs the replace indicator set, a status other than "1", "6" or "7", and a
		/// route indicator other than "A" or "D".
		/// </summary>
		public override bool CanReplace
		{
			get
			{
				return this._orderStatus != null && this._orderStatus.ReplaceIndicator && this._orderStatus.Status != "1" && this._orderStatus.Status != "7" && this._orderStatus.Status != "6" && this._orderStatus.TradeRouteIndicator != "A" && this._orderStatus.TradeRouteIndicator != "D";
			}
		}

		/// <summary>
		/// Cancelling needs the cancel indicator set and a status other than "1", "6", "7", "9" or
		/// "0". The route indicator is not checked here.
		/// </summary>
		public override bool CanCancel
		{
			get
			{
				return this._orderStatus != null && this._orderStatus.CancelIndicator && this._orderStatus.Status != "1" && this._orderStatus.Status != "6" && this._orderStatus.Status != "7" && this._orderStatus.Status != "9" && this._orderStatus.Status != "0";
			}
		}

		public string OrderDescriptionHeader
		{
			get { return string.Format("{0} {1} {2}", this._orderStatus.ActionDescription, this._orderStatus.Quantity, this._orderStatus.Symbol); }
		}

		/// <summary>
		/// The wording depends on the price type code. Market codes return early; every other code
		/// then goes through the time-in-force, condition and expiry steps below.
		/// </summary>
		public string OrderDescriptionDetails
		{
			get
			{
				StringBuilder orderDetails = new StringBuilder();
				switch (this._orderStatus.PriceTypeCode)
				{
					// For market codes, "Day" orders show only the price type, and any other time
					// in force adds its description.
					case "M":
					case "MC":
						orderDetails.AppendFormat("{0}", this._orderStatus.PriceType);
						if (!"Day".Equals(this._orderStatus.TimeInForce))
						{
							orderDetails.AppendFormat(" {0}", this._orderStatus.TimeInForceDescription);
						}
						return orderDetails.ToString();
					// Limit and stop codes both show LimitPrice, for example "Limit $12.50" for
					// LimitPrice "12.5".
					case "L":
					case "S":
						double limitPrice;
						double.TryParse(this._orderStatus.LimitPrice, out limitPrice);
						orderDetails.AppendFormat("{0}", this._orderStatus.PriceType);
						orderDetails.AppendFormat(" ${0}", limitPrice.ToString("0.00"));
						break;
					case "SL":
						double.TryParse(this._orderStatus.LimitPrice, out limitPrice);
						double stopPrice;
						double.TryParse(this._orderStatus.StopPrice, out stopPrice);
						orderDetails.Append("Stop");
						// Equal stop and limit prices collapse into one, giving "Stop Limit
						// $10.00"; otherwise both are shown, as in "Stop $10.00 Limit $9.50".
						if (Math.Abs(limitPrice - stopPrice) < double.Epsilon)
						{
							orderDetails.AppendFormat(" Limit ${0}", limitPrice.ToString("0.00"));
						}
						else
						{
							orderDetails.AppendFormat(" ${0} Limit ${1}", stopPrice.ToString("0.00"), limitPrice.ToString("0.00"));
						}

						break;
					case "TS":
					case "TL":
						orderDetails.Append("Trailing Stop");
						if ("TL".Equals(this._orderStatus.PriceTypeCode))
						{
							orderDetails.Append(" Limit");
						}
						// Uses Price, so a trailing order shows its current tracked price.
						orderDetails.AppendFormat(" at ${0},", Price.ToString("0.00"));
						// "D" shows a dollar offset, for example 0.25 as "$0.25 ". Any other
						// indicator shows a percentage with no decimals, for example 2 as "2%".
						if ("D".Equals(this._orderStatus.TrailingValueIndicator))
						{
							orderDetails.AppendFormat(" ${0} ", _orderStatus.TrailingValueAmount.ToString("0.##"));
						}
						else
						{
							orderDetails.AppendFormat(" {0}% ", _orderStatus.TrailingValueAmount.ToString("0"));
						}

						orderDetails.AppendFormat("Based on {0}", this._orderStatus.TrailingValueDescription);
						break;

				}

				// True for a good-til-canceled order whose expiry date plus time differs from the
				// date GetTradingDayCloseto180Day gives for today. In that case the time-in-force
				// description is left out and an explicit expiry is appended after the condition.
				var isGTCToGTD = "Good 'til Canceled".Equals(_orderStatus.TimeInForce) &&
								 this._orderStatus.GTCExpirationDate != null &&
								 this._orderStatus.GTCExpirationTime != null &&
								 this._orderStatus.GTCExpirationDate.Value.Add(this._orderStatus.GTCExpirationTime.Value.TimeOfDay) != TradeArmorHelper.Instance.GetTradingDayCloseto180Day(DateTime.Today);

				if (!isGTCToGTD)
				{
					orderDetails.AppendFormat(" {0}", this._orderStatus.TimeInForceDescription);
				}

				if (this._orderStatus.ConditionCode != null && !"None".Equals(this._orderStatus.ConditionCode))
				{
					// First throws if no entry in Trade.AllConditionList has a Description equal
					// to the condition code.
					orderDetails.AppendFormat(" {0}", Trade.AllConditionList.First(item => item.Description.Equals(this._orderStatus.ConditionCode)).Abbreviation);
				}

				if (isGTCToGTD)
				{
					orderDetails.AppendFormat(" Good til' {0} at {1}",
											  this._orderStatus.GTCExpirationDate.Value.ToString("M/dd/yyyy"),
											  this._orderStatus.GTCExpirationTime.Value.ToString("t"));
				}
				return orderDetails.ToString();
			}
		}

		/// <summary>
		/// Joins the header, for example action, quantity and symbol, to the details with one
		/// space.
		/// </summary>
		public override string OrderDescription
		{
			get { return string.Format("{0} {1}", OrderDescriptionHeader, OrderDescriptionDetails); }
		}

		/// <summary>
		/// When the status is "84" this reads LimitPrice; otherwise it reads StopPrice.
		/// </summary>
		double StopLimitPrice
		{
			get
			{
				double stopLimitPrice;

				if (this._orderStatus.Status == "84")
				{
					double.TryParse(this._orderStatus.LimitPrice, out stopLimitPrice);
				}
				else
				{
					double.TryParse(this._orderStatus.StopPrice, out stopLimitPrice);
				}

				return stopLimitPrice;
			}
		}

		#region Event Handlers

		void OnQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var isSell = this._orderStatus.TradeAction == Trade.Actions.Sell;

			// Orders of these types have a fixed price, so quote ticks are ignored.
			if (this._orderStatus.TradeOrderType == Trade.OrderTypes.LimitOnClose ||
				this._orderStatus.TradeOrderType == Trade.OrderTypes.StopMarket ||
				this._orderStatus.TradeOrderType == Trade.OrderTypes.StopLimit)
			{
				// no need to change anything
			}
			else if (e.PropertyName == PropertyNameLastPrice ||
				e.PropertyName == PropertyNameBidPrice ||
				e.PropertyName == PropertyNameAskPrice)
			{
				// Market orders react only to last-price ticks, by re-raising Price; DisplayText
				// stays "MARKET".
				if (_orderStatus.TradeOrderType == Trade.OrderTypes.Market && e.PropertyName == PropertyNameLastPrice)
				{
					RaisePropertyChanged(PropertyNamePrice);
					return;
				}

				// Trailing BID orders pass false as the ask flag and trailing ASK orders pass
				// true; both also pass the trailing type, the trailing amount and the sell side.
				if (this._orderStatus.TradeOrderType == Trade.OrderTypes.TrailingStopBID)
				{
					SetTrailingStop(e.PropertyName, false, _orderStatus.TrailingValueType
						, _quote, _orderStatus.TrailingValueAmount, isSell, true);
				}

				if (this._orderStatus.TradeOrderType == Trade.OrderTypes.TrailingStopASK)
				{
					SetTrailingStop(e.PropertyName, true, _orderStatus.TrailingValueType
						, _quote, _orderStatus.TrailingValueAmount, isSell, true);
				}

				if (this._orderStatus.TradeOrderType == Trade.OrderTypes.TrailingStopLimitBID
					|| this._orderStatus.TradeOrderType == Trade.OrderTypes.TrailingStopLimitASK)
				{
					bool isAsk = _orderStatus.TradeOrderType == Trade.OrderTypes.TrailingStopLimitASK;

					// Trailing stop-limit orders with status "84" are not updated from quotes.
					if (_orderStatus.Status == "84")
					{
						return;
					}

					SetTrailingStop(e.PropertyName, isAsk, _orderStatus.TrailingValueType
						, _quote, _orderStatus.TrailingValueAmount, isSell, true);
				}
			}
		}

		void OnOrderStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Status changes on the order are forwarded; other order properties raise nothing
			// here.
			if (e.PropertyName == PropertyNameStatus)
			{
				RaisePropertyChanged(StatusEventArgs);
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Reloads the tracked price from LimitPrice. Change events are raised only when parsing
		/// succeeds, but a failed parse still sets _price to 0.
		/// </summary>
		public void UpdateTrailingPrice()
		{
			if (double.TryParse(_orderStatus.LimitPrice, out _price))
			{
				RaisePropertyChanged(PriceEventArgs);
			}
		}

		/// <summary>
		/// Unsubscribes from the quote and the order status, so that neither keeps this row alive.
		/// </summary>
		public void Cleanup()
		{
			if (_quote != null)
			{
				_quote.PropertyChanged -= OnQuotePropertyChanged;
			}

			if (_orderStatus != null)
			{
				_orderStatus.PropertyChanged -= OnOrderStatus_PropertyChanged;
			}
		}
		#endregion
	}
}
