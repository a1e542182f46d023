/*
 * Fills a directed trade ticket from a context dictionary, sets up the drop-down commands, and
 * clears, checks and edits the ticket. SetTicketFromContext reads LocalContext[0] and writes to
 * CurrentTrade in this order: account, action, quantity, route, condition and trade type, then
 * order type with its price details, then time in force. ToolLayoutProperties.ToolContext gets the
 * resolved action, order type and limit price. The drop-down commands refresh the current trade's
 * list views when a list opens. SetNewTrade puts the ticket into Edit state and then calls
 * Clear(false), not the Clear(true) that ClearTradeTicket uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
	{
		private void SetTicketFromContext()
		{
			//TradeAction,OrderQuantity, MarketplaceCode and OrderType should be set if provided in the context
			if (CurrentTrade != null)
				((INotifyPropertyChanged) CurrentTrade).PropertyChanged -= OnCurrentTradePropertyChanged;

			if (Accounts != null && Accounts.Count > 0 && !string.IsNullOrEmpty(LocalContext[0].AccountNumber))
			{
				// If no account has this number, FirstOrDefault returns null and the selection is
				// cleared.
				SelectedAccount = Accounts.FirstOrDefault(acct => acct.Number == LocalContext[0].AccountNumber);
			}

			if (CurrentTrade != null)
			{
				// A ContextAction matched by description wins over TradeAction matched by key. If
				// neither lookup matches, TradeAction becomes null and ToolContext gets an empty
				// string.
				if (LocalContext[0].ContainsKey("ContextAction") &&
				    !string.IsNullOrWhiteSpace((string) LocalContext[0]["ContextAction"]))
				{
					CurrentTrade.TradeAction =
						Trade.AllActionList.FirstOrDefault(
							a => a.Description.ToString() == (string) LocalContext[0]["ContextAction"]);
				}
				else
				{
					CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(action =>
						action.Key.ToString() == LocalContext[0].TradeAction);
				}

				ToolLayoutProperties.ToolContext.TradeAction = CurrentTrade.TradeAction != null
					? CurrentTrade.TradeAction.Key.ToString()
					: string.Empty;

				SetSharesLabel();

				if (LocalContext[0].ContainsKey("CancelOrderNumber") &&
				    !string.IsNullOrWhiteSpace(LocalContext[0]["CancelOrderNumber"] as string))
				{
					CurrentTrade.CancelOrderNumber = LocalContext[0]["CancelOrderNumber"] as string;
				}

				// A quantity of zero leaves the trade's current quantity as it is.
				if (LocalContext[0].OrderQuantity != 0)
				{
					CurrentTrade.Quantity = Convert.ToInt64(LocalContext[0].OrderQuantity);
				}

				if (LocalContext[0].ContainsKey("MarketplaceCode") &&
				    !string.IsNullOrWhiteSpace((string) LocalContext[0]["MarketplaceCode"]))
				{
					var marketPlaceCodeContext = LocalContext[0]["MarketplaceCode"] as string;
					CurrentTrade.Route =
						CurrentTrade.CurrentMarketplaceData.FirstOrDefault(route => route.RoutingCode == marketPlaceCodeContext);
				}

				// For a directed option replace, this route carries only a full name, with a null
				// routing code and every capability flag set to true. It overrides any route found
				// by MarketplaceCode above.
				if (LocalContext[0].ContainsKey("MarketplaceFullName") && CurrentTrade.IsDirectedOption && CurrentTrade.IsReplace)
				{
					CurrentTrade.Route =
						new MarketplaceData {MarketplaceFullName = LocalContext[0]["MarketplaceFullName"].ToString(), RoutingCode = null, Marketplace= null, IsStopLimitAccepted=true, IsAonAvailable = true, IsGoodTilCanceledAvailable = true, IsFokAvailable = true, IsMarketAccepted = true, IsLimitAccepted = true, IsTrailingStopAccepted = true, IsTrailingLimitAccepted = true, IsDayAvailable = true, IsIocAvailable = true };
				}

				if (LocalContext[0].ContainsKey("Conditions") &&
				    !string.IsNullOrEmpty((string) LocalContext[0]["Conditions"]))
				{
					CurrentTrade.Condition =
						Trade.AllConditionList.FirstOrDefault(a => a.Description == LocalContext[0]["Conditions"] as string);
				}
				if (LocalContext[0].ContainsKey("TradeType") &&
				    !string.IsNullOrEmpty((string) LocalContext[0]["TradeType"]))
				{
					CurrentTrade.TradeType =
						Trade.AllTradeTypeList.FirstOrDefault(
							type => type.Description == LocalContext[0]["TradeType"] as string);
				}
				// The order type is always overwritten, so an unknown key gives null and all of
				// the order-type handling below is skipped.
				CurrentTrade.OrderType =
					Trade.AllOrderTypeList.FirstOrDefault(ot => ot.Key.ToString() == LocalContext[0].OrderType);
				if (CurrentTrade.OrderType != null)
				{
					ToolLayoutProperties.ToolContext.OrderType = CurrentTrade.OrderType.Key.ToString();
					if (CurrentTrade.OrderType.Key == Trade.OrderTypes.Limit)
					{
						if (LocalContext[0].ContainsKey("LimitPrice"))
						{
							CurrentTrade.LimitStopPrice = LocalContext[0]["LimitPrice"].ToString();
							ToolLayoutProperties.ToolContext["LimitPrice"] = CurrentTrade.LimitStopPrice;
						}

						// Values that are missing or fail to parse count as 0. Examples: a
						// discretionary amount of 0.05 with a display quantity of 100 gives
						// DiscretionaryReserve, 0.05 with 0 gives Discretionary, and 0 with 100
						// gives Reserve. The raw context strings are stored, not the parsed
						// numbers.
						var discretionaryAmount = 0d;
						if (LocalContext[0].ContainsKey("DiscretionaryAmount"))
						{
							double.TryParse(Convert.ToString(LocalContext[0]["DiscretionaryAmount"]),
								out discretionaryAmount);
						}
						var displayQty = 0;
						if (LocalContext[0].ContainsKey("DisplayQuantity"))
						{
							int.TryParse(Convert.ToString(LocalContext[0]["DisplayQuantity"]),
								out displayQty);
						}

						if (discretionaryAmount > 0 && displayQty > 0)
						{
							CurrentTrade.OrderType = Trade.AllOrderTypeList.FirstOrDefault(ot => ot.Key == Trade.OrderTypes.DiscretionaryReserve);
							CurrentTrade.DiscretionaryAmount = LocalContext[0]["DiscretionaryAmount"].ToString();
							CurrentTrade.DisplayQuantity = LocalContext[0]["DisplayQuantity"].ToString();
							HandleQtyChange();
						}
						else if (discretionaryAmount > 0)
						{
							CurrentTrade.OrderType = Trade.AllOrderTypeList.FirstOrDefault(ot => ot.Key == Trade.OrderTypes.Discretionary);
							CurrentTrade.DiscretionaryAmount = LocalContext[0]["DiscretionaryAmount"].ToString();
						}
						else if (displayQty > 0)
						{
							CurrentTrade.OrderType = Trade.AllOrderTypeList.FirstOrDefault(ot => ot.Key == Trade.OrderTypes.Reserve);
							CurrentTrade.DisplayQuantity = LocalContext[0]["DisplayQuantity"].ToString();
							HandleQtyChange();
						}

						// This replaces any display quantity set above. IsHidden "true" gives
						// "None", while "false" or an unparseable value gives "All".
						if (CurrentTrade.ShowDisplayQuantityDropDown && LocalContext[0].ContainsKey("IsHidden"))
						{
							bool isHidden;
							bool.TryParse(Convert.ToString(LocalContext[0]["IsHidden"]), out isHidden);
							CurrentTrade.DisplayQuantity = isHidden ? "None" : "All";
							HandleQtyChange();
						}

						if (LocalContext[0].ContainsKey("IsPegged"))
						{
							bool isPegged;
							bool.TryParse(Convert.ToString(LocalContext[0]["IsPegged"]), out isPegged);
							CurrentTrade.Pegged = isPegged;
						}
					}
					else if (CurrentTrade.OrderType.Description.Contains("Trailing"))
					{
						CurrentTrade.Amount = LocalContext[0]["TrailingValueAmount"].ToString();
						if (LocalContext[0].ContainsKey("TrailingValueType") &&
						    !string.IsNullOrWhiteSpace(LocalContext[0]["TrailingValueType"] as string))
						{
							CurrentTrade.BasedOn =
								Trade.AllBasedOnList.FirstOrDefault(
									basedOn => basedOn.Code == LocalContext[0]["TrailingValueType"] as string);
						}
					}
					else if (CurrentTrade.OrderType.Key == Trade.OrderTypes.StopLoss ||
					         CurrentTrade.OrderType.Key == Trade.OrderTypes.StopLimit)
					{
						if (LocalContext[0].ContainsKey("LimitPrice") &&
						    !string.IsNullOrWhiteSpace(LocalContext[0]["LimitPrice"] as string))
						{
							CurrentTrade.LimitStopPrice = LocalContext[0]["LimitPrice"] as string;
							ToolLayoutProperties.ToolContext["LimitPrice"] = CurrentTrade.LimitStopPrice;
						}
					}
				}
				// The fixed times "4:00 PM", "9:15 AM" and "9:28 AM" map straight to the TIF codes
				// "D", "N" and "P". Other values are matched against each TIF's key or
				// description, and no match gives null.
				if (LocalContext[0].ContainsKey("TIF") &&
				    !string.IsNullOrWhiteSpace(LocalContext[0]["TIF"] as string))
				{
					var contextTIF = LocalContext[0]["TIF"] as string;
					if ("4:00 PM".Equals(contextTIF))
					{
						CurrentTrade.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == "D");
					}
					else if ("9:15 AM".Equals(contextTIF))
					{
						CurrentTrade.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == "N");
					}
					else if ("9:28 AM".Equals(contextTIF))
					{
						CurrentTrade.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == "P");
					}
					else if ("Day+".Equals(contextTIF))
					{
						var isDayTif = false;
						if (CurrentTrade.Route != null)
						{
							// Day+ becomes code "D" when the route closes at or before 16:00
							// today, or exactly at midnight today. For example, a 20:00 close
							// fails both tests, so "Day+" is looked up by key or description
							// instead. A close time on an earlier date also counts as at or before
							// 16:00 today.
							if (CurrentTrade.Route.CloseTime <=
							    new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 16, 0, 0) ||
							    CurrentTrade.Route.CloseTime ==
							    new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0))
							{
								CurrentTrade.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == "D");
								isDayTif = true;
							}
						}
						if (!isDayTif && !string.IsNullOrWhiteSpace(contextTIF))
						{
							CurrentTrade.TIF = Trade.AllTIFList.FirstOrDefault(
								a => a.Key.ToString() == contextTIF || a.Description.ToString() == contextTIF);
						}
					}
					else
					{
						CurrentTrade.TIF = Trade.AllTIFList.FirstOrDefault(
							a => a.Key.ToString() == contextTIF || a.Description.ToString() == contextTIF);
					}
				}
			}

			// Reattached only after all fields are set, so the handler sees the finished ticket.
			if (CurrentTrade != null)
				((INotifyPropertyChanged) CurrentTrade).PropertyChanged += OnCurrentTradePropertyChanged;
		}

		/// <summary>
		/// Each command refreshes the matching collection view when its drop-down opens, so the
		/// list reflects the trade's current state. Each does nothing while there is no current
		/// trade.
		/// </summary>
		private void RegisterDropDownCommands()
		{
			_routeListOpened = new RelayCommand<object>(a =>
			{
				if (_currentTrade != null && _currentTrade.RouteList != null)
				{
					_currentTrade.RouteList.View.Refresh();
				}
			});
			_actionListOpened = new RelayCommand<object>(a =>
			{
				if (_currentTrade != null && _currentTrade.ActionList != null)
				{
					_currentTrade.ActionList.View.Refresh();
				}
			});
			_orderTypeListOpened = new RelayCommand<object>(a =>
			{
				if (_currentTrade != null && _currentTrade.OrderTypeList != null)
				{
					_currentTrade.OrderTypeList.View.Refresh();
				}
			});
			_tifListOpened = new RelayCommand<object>(a =>
			{
				if (_currentTrade != null && _currentTrade.OrderTypeList != null)
				{
					// TIF availability is reset before the refresh so the view shows the updated
					// entries.
					_currentTrade.ResetTifAvailablity();
					_currentTrade.TIFList.View.Refresh();
				}
			});
		}

		/// <summary>
		/// A change to CurrentMarketTime is passed on as a change to IsMarketClosed, so bindings
		/// read that property again.
		/// </summary>
		private void OnMarketTimeHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CurrentMarketTime")
			{
				RaisePropertyChanged("IsMarketClosed");
			}
		}

		/// <summary>
		/// Clear(false) is used here, while ClearTradeTicket calls Clear(true).
		/// </summary>
		private void ClearAll(object param = null)
		{
			if (CurrentTrade != null)
			{
				CurrentTrade.Clear(false);
			}
		}

		/// <summary>
		/// Clearing is blocked while the view model is busy.
		/// </summary>
		private bool CanClearAll(object param)
		{
			return !IsBusy;
		}

		/// <summary>
		/// Resets the ticket and drops the market data request. Time and sales data is cleared and
		/// announced only while it is visible. Marketplace data is set to an empty list rather than
		/// null, so the route lookups in SetTicketFromContext still have a list to search.
		/// </summary>
		private void ClearTradeTicket()
		{
			CurrentTrade.Clear(true);
			_marketDataRequest = null;
			if (TimeAndSaleDataList != null && IsTimeAndSalesVisible)
			{
				TimeAndSaleDataList.Clear();
				RaisePropertyChanged("TimeAndSaleDataList");
			}

			DepthOfBookData = null;
			CurrentTrade.CurrentMarketplaceData = new List<MarketplaceData>();
		}

		private void ValidateTradeFields()
		{
			// Errors from the previous run are cleared first, so only current problems are
			// reported.
			ClearAllErrors();
			if (SelectedAccount == null)
			{
				SetError("SelectedAccount", NoAccountSelectedMessage);
			}
			if (string.IsNullOrEmpty(DisplaySymbol))
			{
				SetError("Symbol", NoSymbolMessage);
			}

			// Expiration, strike and subtype are required only when the option security type is
			// selected.
			if (DIRECTED_TRADE_OPTION.Equals(_dtSelectedSecurityType))
			{
				if (!ExpirationDate.HasValue)
				{
					SetError("ExpirationDate", NoExpirationDaeSelectedMessage);
				}
				if (string.IsNullOrWhiteSpace(Strike))
				{
					SetError("Strike", NoStrikePriceSelectedMessage);
				}
				if (string.IsNullOrWhiteSpace(SubType))
				{
					SetError("SubType", NoSubTypeSelectedMessage);
				}
			}
			// Checking the trade's own fields is left to the trade object.
			CurrentTrade.ValidateFields();
		}

		/// <summary>
		/// Switching the state to Edit changes the warning and replace state. Raising these
		/// notifications makes bindings read IsWarningPresent and IsReplace again before the title
		/// is updated.
		/// </summary>
		private void EditTradeTicket(object param = null)
		{
			if (CurrentTrade != null)
			{
				CurrentTrade.TradeState = Trade.TradeOperationType.Edit;
				RaisePropertyChanged("IsWarningPresent");
				CurrentTrade.RaiseProperty("IsReplace");
				SetWindowTitle();
			}
		}

		private void SetNewTrade(object param = null)
		{
			// Edit state is set before the clear, so the trade's own Clear runs on a ticket that
			// is already in Edit state.
			EditTradeTicket();
			ClearAll();
		}
	}
}
