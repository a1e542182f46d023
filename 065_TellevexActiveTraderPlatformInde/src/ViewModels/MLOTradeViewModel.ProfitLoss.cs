/*
 * Turns profit/loss chart responses and the current trade legs into the ticket's P/L summary text,
 * and works out the combined bid and ask prices for a multi-leg order. PLChartDataReceived checks
 * that a response matches the last chart request (_chartRequest). It then scans the returned curve
 * for extremes and zero crossings and writes MaxGain, MaxLoss and the break-even strings.
 * CanCalculateProfitLoss and GetBuyRatio decide whether a chart request makes sense and supply its
 * ratio text. CalculateNetBid and CalculateNetAsk share the CanCalculateNetBidAsk gate and sum
 * quotes across the legs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

using Telerik.Windows.Controls;

using Strategy = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.OptionStrategy;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	using Kali.Common.Abstractions;
	using System.Windows;

	/// <summary>
	/// ViewModel backing the Multi Leg Order ticket
	/// </summary>
	public partial class MLOTradeViewModel : BaseQuoteViewModel, IMLOTradeViewModel
	{
		#region Methods

		/// <summary>
		/// Handles a chart response. Nothing is written unless the contracts and buy ratios in the
		/// response match the pending request, so a late reply for an older leg setup is ignored.
		/// If the response lacks contracts, ratios, points or a pending request, the data is
		/// flagged as unavailable.
		/// </summary>
		private void PLChartDataReceived(Response<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>> response)
		{
			_logger.Debug("PnL : PLChartDataReceived");
			if (TradeLegs != null && TradeLegs.Count >= 2)
			{
				// Returns before touching any output, so the previously shown values stay on
				// screen. CanCalculateProfitLoss applies the same equal-quantity rule before a
				// request is made.
				if (_currentStrategy == Strategy.Spread)
				{
					if (TradeLegs[0].Quantity != TradeLegs[1].Quantity)
					{
						// We should not display the P/L diagram for a put/call spread (i.e. diagonal) that has unbalance legs
						return;
					}
				}
			}

			PLDiagramAndGreeksData plDiagramAndGreeksData = response.Result.Response;
			// The buy ratio is computed lazily and cached. It is recomputed only when the cache is
			// missing or empty.
			if (_buyRatio == null || _buyRatio.Count <= 0)
			{
				_buyRatio = CalculateBuyRatio();
			}

			// The comparison against _chartRequest and every write of the P/L outputs happen under
			// _profitLossDataLock.
			lock (_profitLossDataLock)
			{
				if (plDiagramAndGreeksData != null && plDiagramAndGreeksData.Contracts != null &&
				    plDiagramAndGreeksData.BuyRatio != null && plDiagramAndGreeksData.DataPoints != null && _chartRequest != null)
				{
					// Contracts are compared as comma-joined strings, so the response must list
					// the same contracts in the same order as the request.
					string sentContracts = string.Join(",", _chartRequest.Contracts);
					string receivedContracts = string.Join(",", plDiagramAndGreeksData.Contracts);

					// Built from the response's ratios with empty entries dropped. It is then
					// compared as text with the ratio string stored on the request.
					string sentBuyRatio = string.Join(",", plDiagramAndGreeksData.BuyRatio.Where(i => i != string.Empty));

					if (sentContracts.Equals(receivedContracts) && _chartRequest.BuyRatio.Equals(sentBuyRatio) && _buyRatio != null && _buyRatio.Count > 0)
					{
						List<PLDiagramDataPoint> dataPoints = plDiagramAndGreeksData.DataPoints;
						if (dataPoints != null && dataPoints.Count > 0)
						{
							PLDiagramDataPoint previousDataPoint = null;
							PLDiagramDataPoint dataPoint = null;
							// Min and max start at the first point. The strict comparisons below
							// keep the earliest point when several share the same Y.
							PLDiagramDataPoint minDataPoint = dataPoints[0];
							PLDiagramDataPoint maxDataPoint = dataPoints[0];

							PLDiagramDataPoint firstBreakEven = null;
							PLDiagramDataPoint secondBreakEven = null;

							#region PL diagram break even points and max loss or max gain

							// Starts at index 1 so each point is paired with its predecessor. A
							// zero at index 0 is therefore never counted as a break-even. Only the
							// first two crossings found are kept and any later ones are ignored.
							for (int i = 1; i < dataPoints.Count; i++)
							{
								previousDataPoint = dataPoints[i - 1];
								dataPoint = dataPoints[i];

								if (minDataPoint.Y > dataPoint.Y)
								{
									minDataPoint = dataPoint;
								}

								if (maxDataPoint.Y < dataPoint.Y)
								{
									maxDataPoint = dataPoint;
								}

								if (previousDataPoint != null)
								{
									//check the break even (the Y value change from negative to positive or from positive to negative)
									if ((dataPoint.Y > 0 && previousDataPoint.Y < 0) || (dataPoint.Y < 0 && previousDataPoint.Y > 0))
									{
										// A strict sign change falls between two samples, so the
										// crossing X is found by straight-line interpolation. For
										// example, (100,-2) to (110,3) gives 104.
										PLDiagramDataPoint breakEven = new PLDiagramDataPoint(CalculateBreakEventPoint(previousDataPoint, dataPoint), 0);

										if (firstBreakEven == null)
										{
											firstBreakEven = breakEven;
										}
										else if (secondBreakEven == null)
										{
											secondBreakEven = breakEven;
										}
									}
									else if ((dataPoint.Y == 0 && previousDataPoint.Y < 0) || (dataPoint.Y == 0 && previousDataPoint.Y > 0))
									{
										if (firstBreakEven == null)
										{
											firstBreakEven = dataPoint;
										}
										else if (secondBreakEven == null)
										{
											secondBreakEven = dataPoint;
										}
									}
								}
							}

							#endregion

							#region init values for max gain, max lose and lower break even.

							string strMaxGain = string.Empty;
							string strMaxLoss = string.Empty;

							if (TradeLegs != null && TradeLegs.Count >= 2)
							{
								var culture = Thread.CurrentThread.CurrentCulture.ToString();
								// A CultureInfo built through its constructor has a writable
								// NumberFormat, so the negative pattern can be changed. Pattern 1
								// renders losses as a leading minus before the currency symbol,
								// not in parentheses.
								var numberFormatInfo = new CultureInfo(culture).NumberFormat;

								numberFormatInfo.CurrencyNegativePattern = 1;

								// These labels depend only on whether the first leg is bought or sold. No
								// chart values are read for them.
								if (Strategy.Straddle.Equals(CurrentStrategy) || Strategy.Strangle.Equals(CurrentStrategy))
								{
									bool isBuy = TradeLegs[0].Action != null && IsBuyAction(TradeLegs[0].Action.Code);
									if (isBuy)
									{
										strMaxGain = "Unlimited";
										strMaxLoss = "Substantial";
									}
									else
									{
										strMaxGain = "Substantial";
										strMaxLoss = "Unlimited";
									}
								}
								else
								{
									// The first leg's action picks the table of labels:
									// sell-to-open versus buy or buy-to-open. Strategies not
									// listed in the matching switch leave both strings empty, and
									// those empty values are still assigned below.
									String actionCode = TradeLegs[0].Action != null ? TradeLegs[0].Action.Code : string.Empty;
									if ("SOPEN".Equals(actionCode))
									{
										switch (CurrentStrategy)
										{
											case Strategy.BuyStockCallOption:
												strMaxGain = "Substantial";
												strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
												break;
											case Strategy.BuyShortCall:
												strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
												strMaxLoss = "Unlimited";
												break;
											case Strategy.Spread:
												// Spread labels depend on the call/put check and on
												// the classification from FindSpreadType. A
												// horizontal spread gets one unbounded side, chosen
												// by whether the first leg has more contracts than
												// the second. Other spread types show the chart's
												// own max and min.
												var spreadType = FindSpreadType();
												if (IsCallSpread())
												{
													if (spreadType.Equals(Strategy.HorizontalSpread))
													{
														if (TradeLegs[0].Quantity > TradeLegs[1].Quantity)
														{
															strMaxGain = "Unlimited";
															strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
														}
														else
														{
															strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
															strMaxLoss = "Unlimited";
														}
													}
													else
													{
														strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
														strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
													}
												}
												else if (IsPutSpread())
												{
													if (spreadType.Equals(Strategy.HorizontalSpread))
													{
														if (TradeLegs[0].Quantity > TradeLegs[1].Quantity)
														{
															strMaxGain = "Substantial";
															strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
														}
														else
														{
															strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
															strMaxLoss = "Substantial";
														}
													}
													else
													{
														strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
														strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
													}
												}

												break;
											case Strategy.Butterfly:
											case Strategy.Condor:
											case Strategy.IronButterfly:
											case Strategy.Ratio:
												strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
												strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
												break;
										}
									}
									else if ("BOPEN".Equals(actionCode) || "B".Equals(actionCode))
									{
										switch (CurrentStrategy)
										{
											case Strategy.BuyStockCallOption:
												strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
												strMaxLoss = "Substantial";
												break;
											case Strategy.Butterfly:
											case Strategy.Condor:
											case Strategy.IronButterfly:
											case Strategy.Ratio:
												strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
												strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
												break;
											case Strategy.BuyShortCall:
												strMaxGain = "Unlimited";
												strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
												break;
											case Strategy.Spread:
											case Strategy.HorizontalSpread:
												var spreadType = FindSpreadType();

												if (IsCallSpread())
												{
													if (spreadType.Equals(Strategy.HorizontalSpread))
													{
														if (TradeLegs[0].Quantity > TradeLegs[1].Quantity)
														{
															strMaxGain = "Unlimited";
															strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
														}
														else
														{
															strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
															strMaxLoss = "Unlimited";
														}
													}
													else
													{
														strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
														strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
													}
												}
												else if (IsPutSpread())
												{
													if (spreadType.Equals(Strategy.HorizontalSpread))
													{
														if (TradeLegs[0].Quantity > TradeLegs[1].Quantity)
														{
															strMaxGain = "Substantial";
															strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
														}
														else
														{
															strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
															strMaxLoss = "Substantial";
														}
													}
													else
													{
														strMaxGain = maxDataPoint.Y.ToString("c", numberFormatInfo);
														strMaxLoss = minDataPoint.Y.ToString("c", numberFormatInfo);
													}
												}
												break;
										}
									}
								}

								// Assigned even when empty, which replaces any earlier labels.
								MaxLoss = strMaxLoss;
								MaxGain = strMaxGain;

								if (firstBreakEven != null)
								{
									// The X value is shown with two to four decimals. For example,
									// 104 shows as "104.00" and 104.12345 as "104.1235".
									FirstBreakEven = string.Format("{0} at {1}", DisplaySymbol,
																											 firstBreakEven.X.ToString("0.00##"));
								}
								else
								{
									FirstBreakEven = "--";
								}

								if (secondBreakEven != null)
								{
									SecondBreakEven = string.Format("{0} at {1}", DisplaySymbol,
																													secondBreakEven.X.ToString("0.00##"));
								}
								else if (!string.IsNullOrEmpty(SecondBreakEven))
								{
									SecondBreakEven = "";
								}
							}

							#endregion
						}

						// Set once the request match passes, including the case where no data
						// points came back and the labels above were left unchanged.
						IsProfitLossDataAvailable = true;
					}
				}
				else
				{
					IsProfitLossDataAvailable = false;
				}
			}
		}

		/// <summary>
		/// Classifies a two-leg order when both legs are complete. Unequal quantities are checked
		/// first, so they always yield HorizontalSpread whatever the dates and strikes. The result
		/// stays 0 for any other leg count, for incomplete legs, or for two legs with the same
		/// expiry and strike.
		/// </summary>
		private Strategy FindSpreadType()
		{
			Strategy spreadType = 0;

			if (TradeLegs != null && TradeLegs.Count == 2)
			{
				if (TradeLegs.All(leg => leg.IsCompleteLeg))
				{
					if (TradeLegs[0].Quantity != TradeLegs[1].Quantity)
					{
						spreadType = Strategy.HorizontalSpread;
					}
					else if (TradeLegs[0].ExpirationDate == TradeLegs[1].ExpirationDate && TradeLegs[0].Strike != TradeLegs[1].Strike)
					{
						spreadType = Strategy.Vertical;
					}
					else if (TradeLegs[0].ExpirationDate != TradeLegs[1].ExpirationDate && TradeLegs[0].Strike == TradeLegs[1].Strike)
					{
						spreadType = Strategy.CalendarHorizontal;
					}
					else if (TradeLegs[0].ExpirationDate != TradeLegs[1].ExpirationDate && TradeLegs[0].Strike != TradeLegs[1].Strike)
					{
						spreadType = Strategy.Diagonal;
					}
				}
			}
			return spreadType;
		}

		/// <summary>
		/// Per equation y = ax + b
		/// </summary>
		private double CalculateBreakEventPoint(PLDiagramDataPoint point1, PLDiagramDataPoint point2)
		{
			// Straight line through the two points. The slope cannot be zero here because the
			// caller only uses this for points whose Y values have opposite signs.
			double slope = (point2.Y - point1.Y)/(point2.X - point1.X); //y=ax+b     a=(y2-y1)/(x2-x1)
			double yIntersept = point1.Y - slope*point1.X; //b=y-ax
			double xIntersept = yIntersept/slope;

			// Returns the magnitude of -b/a. With the example (100,-2),(110,3): a=0.5, b=-52,
			// giving 104.
			return Math.Abs(xIntersept); //x=-b/a
		}

		/// <summary>
		/// Only SOPEN, BOPEN and B count as opening actions. BCLOSE is a buy but not an opening.
		/// </summary>
		private bool IsOpenAction(Trade.TradeActionItem item)
		{
			return item != null && (item.Code.Equals("SOPEN") || item.Code.Equals("BOPEN") || item.Code.Equals("B"));
		}

		/// <summary>
		/// Determines whether we have enough data/parameters to calculate the profit/loss and retrieve the PNL data
		/// </summary>
		/// <returns></returns>
		private bool CanCalculateProfitLoss()
		{
			var retVal = false;
			// Runs when P/L calculation is enabled or the ticket replaces an existing order. It
			// also requires at least two legs, a strategy other than Ratio, a first leg that opens
			// a position, and an order type.
			if (_calcPNLData || TradeItem.IsReplace)
			{
				if (TradeLegs != null && TradeLegs.Count >= 2
				    && !CurrentStrategy.Equals(Strategy.Ratio) // we do not have logic to calculate PNL for such
				    && IsOpenAction(TradeLegs[0].Action) && TradeItem.OrderType != null)
				{
					// Because && binds tighter than ||, this accepts DB or EV outright, and CR
					// only when NetAmount is nonzero or null.
					if (TradeItem.OrderType.Code == "DB" || TradeItem.OrderType.Code == "CR" && (NetAmount != 0 || NetAmount == null) ||
					    TradeItem.OrderType.Code == "EV")
					{
						// Every order type except EV also needs a nonzero, non-null absolute net
						// amount.
						if (TradeItem.OrderType.Code != "EV" && (_absNetAmount == 0 || _absNetAmount == null))
						{
							retVal = false;
						}
						else if (_currentStrategy.Equals(Strategy.BuyStockCallOption)) // should not/cannot check if all legs are complete leg
						{
							// The first leg is stock rather than an option, so this checks its
							// quantity and only the option leg's completeness.
							retVal = TradeLegs[0].IsEquityLeg && TradeLegs[0].Quantity > 0 && TradeLegs[1].IsCompleteLeg;
						}
						else if (_currentStrategy.Equals(Strategy.Ratio)) // should not/cannot check if all legs are complete leg
						{
							retVal = (TradeLegs.Where(leg => leg.IsCompleteLeg)).Count() >= 2;
						}
						else if(_currentStrategy.Equals(Strategy.Spread)) 
						{
							// Matches the early return in PLChartDataReceived, so unbalanced
							// spreads never get a chart request.
							retVal = TradeLegs[0].Quantity == TradeLegs[1].Quantity && TradeLegs.All(leg => leg.IsCompleteLeg);
						}
						else
						{
							retVal = TradeLegs.All(leg => leg.IsCompleteLeg);
						}
					}
				}
			}


			return retVal;
		}

		/// <summary>
		/// Returns a boolean indicating if the specified action code is a buy action or not.  The following 
		/// action codes are considered to be buys: B, BOPEN, BCLOSE
		/// </summary>
		/// <param name="actionCode">Trade action item code</param>
		/// <returns>A boolean indicating if the specified action code is a buy action or not</returns>
		private bool IsBuyAction(string actionCode)
		{
			return "B".Equals(actionCode) || "BOPEN".Equals(actionCode) || "BCLOSE".Equals(actionCode);
		}

		/// <summary>
		/// Writes the same placeholders that PLChartDataReceived uses when no values are found:
		/// "--" for gain, loss and first break-even, and an empty second break-even.
		/// </summary>
		private void ClearProfitLossData()
		{
			MaxGain = "--";
			MaxLoss = "--";
			FirstBreakEven = "--";
			SecondBreakEven = "";
		}

		/// <summary>
		/// Joins the BuyRatio of each option leg with commas, in leg order. Equity legs and legs
		/// without an OptionLeg are skipped. For example, ratios 1 and -1 build "1,-1," before
		/// RemoveTrailingDelimiter is applied with the comma.
		/// </summary>
		public string GetBuyRatio()
		{
			const char delimiter = ',';
			var buyRatio = new StringBuilder();
			foreach (var leg in TradeLegs)
			{
				if (!leg.IsEquityLeg && leg.OptionLeg != null)
				{
					buyRatio.AppendFormat("{0}{1}", leg.OptionLeg.BuyRatio, delimiter);
				}
			}

			return buyRatio.ToString().RemoveTrailingDelimiter(delimiter.ToString());
		}

		/// <summary>
		/// Determines if all the data required to calculate the NetBid and NetAsk are available or not
		/// </summary>
		/// <returns>true or false depending if all the data required to calculate the NetBid and NetAsk are available or not</returns>
		private bool CanCalculateNetBidAsk()
		{
			// Fewer than two legs, or no legs at all, yields false.
			var retVal = true;
			if (TradeLegs != null && TradeLegs.Count >= 2)
			{
				if (_currentStrategy.Equals(Strategy.BuyStockCallOption))
				{
					// In a stock-plus-option order only the second leg carries an option, so only
					// its ratio is checked for zero.
					retVal = TradeLegs[0].Action != null && TradeLegs[1].Action != null && TradeLegs[1].OptionLeg != null &&
					         (TradeLegs[1].OptionLeg.BuyRatio != 0);
				}
				else if (_currentStrategy.Equals(Strategy.Ratio) || _currentStrategy.Equals(Strategy.Spread))
				{
					// An action is only selected for the option leg that has the quantity specified, therefore, we need to check for that contracts
					// only that have quantity specified
					var totalContractsWithAction =
						TradeLegs.Where(leg => leg.IsCompleteLeg && leg.OptionLeg != null && leg.OptionLeg.BuyRatio != Int32.MaxValue).Count();
					// Legs whose BuyRatio equals Int32.MaxValue are left out of the count, and at
					// least two remaining complete option legs are needed.
					retVal = totalContractsWithAction >= 2;
				}

				else
				{
					// Every leg needs an option, an action and a nonzero ratio.
					retVal = TradeLegs.All(leg => leg.OptionLeg != null && leg.Action != null && (leg.OptionLeg.BuyRatio != 0));
				}
			}
			else
			{
				retVal = false;
			}
			return retVal;
		}

		/// <summary>
		/// The net bid is what the whole order could be filled at on the bid side. Buy legs add
		/// their bid and sell legs subtract their ask. Option prices are multiplied by BuyRatio,
		/// and a stock leg uses the underlying Quote once. For example, buying a 2.10-bid call and
		/// selling a 1.05-ask call at ratio 1 gives 1.05. Returns null when the gate fails.
		/// </summary>
		private double? CalculateNetBid()
		{
			double? result = 0;

			if (CanCalculateNetBidAsk())
			{
				foreach (var leg in TradeLegs)
				{
					// A leg with no action or no quote is skipped and adds nothing to the total.
					if (leg.Action != null && ((leg.OptionLeg != null && leg.OptionLeg.OptionQuote != null) ||
																		 (leg.IsEquityLeg && Quote != null)))
					{
						if (IsBuyAction(leg.Action.Code))
						{
							if (leg.IsEquityLeg)
							{
								result += Quote.BidPrice;
							}
							else
							{
								result += leg.OptionLeg.OptionQuote.BidPrice*leg.OptionLeg.BuyRatio;
							}
						}
						else
						{
							if (leg.IsEquityLeg)
							{
								result -= Quote.AskPrice;
							}
							else
							{
								result -= leg.OptionLeg.OptionQuote.AskPrice*leg.OptionLeg.BuyRatio;
							}
						}
					}
				}

				// Raised only after a successful sum, since the mid value is presumably derived
				// from the net bid and net ask.
				RaisePropertyChanged(MidPropertyName);
			}
			else
			{
				return null;
			}

			return result;
		}

		/// <summary>
		/// Mirrors CalculateNetBid with the sides swapped: buy legs add their ask and sell legs
		/// subtract their bid. With the same two calls at 2.20 ask and 1.00 bid, the net ask is
		/// 1.20. When every leg quote has bid at or below ask, this is at least the net bid.
		/// </summary>
		private double? CalculateNetAsk()
		{
			double? result = 0;
			if (CanCalculateNetBidAsk())
			{
				foreach (var leg in TradeLegs)
				{
					if (leg.Action != null && ((leg.OptionLeg != null && leg.OptionLeg.OptionQuote != null) ||
																		 (leg.IsEquityLeg && Quote != null)))
					{
						if (IsBuyAction(leg.Action.Code))
						{
							if (leg.IsEquityLeg)
							{
								result += Quote.AskPrice;
							}
							else
							{
								result += leg.OptionLeg.OptionQuote.AskPrice*leg.OptionLeg.BuyRatio;
							}
						}
						else
						{
							if (leg.IsEquityLeg)
							{
								result -= Quote.BidPrice;
							}
							else
							{
								result -= leg.OptionLeg.OptionQuote.BidPrice*leg.OptionLeg.BuyRatio;
							}
						}
					}
				}

				// Raised after each successful recalculation, matching the notification sent from
				// CalculateNetBid.
				RaisePropertyChanged(MidPropertyName);
			}
			else
			{
				return null;
			}

			return result;
		}

		#endregion Methods
	}
}
