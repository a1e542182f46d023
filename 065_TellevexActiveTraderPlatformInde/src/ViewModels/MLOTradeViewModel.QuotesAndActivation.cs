/*
 * Part of the multi-leg option trade view model that turns leg quotes into a net bid and ask,
 * picks the order type from their signs, and handles pane activation and teardown.
 * CalculateSnapshotNetBidAsk recomputes the per-leg buy ratios and keeps them in _buyRatio.
 * CalculateStreamingNetBidAsk reuses that saved _buyRatio, so a snapshot must run first.
 * ActivatePane seeds the ticket from a replace context or through base activation, and Deactivate
 * unhooks and clears it all.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Resources;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	public partial class MLOTradeViewModel : BaseQuoteViewModel, IMLOTradeViewModel
	{
		#region Constants

		private static string InternationalErrorText = "International symbols not supported";
		private static string MFsNotSupportedText = "Mutual funds not supported";
		#endregion

		// Fields
		#region Fields

		private static readonly PropertyChangedEventArgs AccountListChangedEventArgs =
			new PropertyChangedEventArgs("Accounts");

		private static readonly PropertyChangedEventArgs CurrentContractTypeChangedEventArgs =
			new PropertyChangedEventArgs("CurrentContractType");

		private static readonly PropertyChangedEventArgs ContractTypeListChangedEventArgs =
			new PropertyChangedEventArgs("ContractTypeList");

		private static readonly PropertyChangedEventArgs DisplayAdjustedOptionLabelChangedEventArgs =
			new PropertyChangedEventArgs("DisplayAdjustedOptionLabel");

		private static readonly PropertyChangedEventArgs ShowContractTypePropertyChangedEventArgs =
			new PropertyChangedEventArgs("ShowContractType");

		private static readonly PropertyChangedEventArgs ShowContractTypeReplacePropertyChangedEventArgs =
			new PropertyChangedEventArgs("ShowContractTypeReplace");

		/// <summary>
		/// Groups three notifications so they can be raised as one batch; the static instances are
		/// reused instead of being allocated for each raise.
		/// </summary>
		private static PropertyChangedEventArgs[] _symbolPropertyEventArgsArray =
			new[]
			{
				new PropertyChangedEventArgs("Symbol"),
				new PropertyChangedEventArgs("ShowContractType"),
				new PropertyChangedEventArgs("DisplayAdjustedOptionLabel")
			};

		private static PropertyChangedEventArgs AvailableStrategiesChangedEventArgs =
			new PropertyChangedEventArgs("AvailableStrategies");

		private static PropertyChangedEventArgs CurrentAccountChangedEventArgs =
			new PropertyChangedEventArgs("CurrentAccount");

		private static PropertyChangedEventArgs CurrentStrategyChangedEventArgs =
			new PropertyChangedEventArgs("CurrentStrategy");

		private static PropertyChangedEventArgs OptionChainQuoteContainerChangedEventArgs =
			new PropertyChangedEventArgs("OptionChainQuoteContainer");

		private static PropertyChangedEventArgs QuoteDataChangedEventArgs =
			new PropertyChangedEventArgs("QuoteData");

		private static PropertyChangedEventArgs CanAddLegsChangedEventArgs = new PropertyChangedEventArgs("CanAddLegs");
		private static PropertyChangedEventArgs DisplayQuoteChangedEventArgs = new PropertyChangedEventArgs("DisplayQuote");
		private static PropertyChangedEventArgs ExpirationDatesChangedEventArgs = new PropertyChangedEventArgs("ExpirationDates");
		private static PropertyChangedEventArgs TradeLegsChangedEventArgs = new PropertyChangedEventArgs("TradeLegs");
		private static PropertyChangedEventArgs TIFsChangedEventArgs = new PropertyChangedEventArgs("TIFs");

		/// <summary>
		/// Pairs the strategy and trade-legs notifications so a single raise refreshes both
		/// bindings.
		/// </summary>
		private static PropertyChangedEventArgs[] CurrentStrategyPropertiesRaiseEventArgs =
			new[] { CurrentStrategyChangedEventArgs, TradeLegsChangedEventArgs };

		private static PropertyChangedEventArgs[] OptionChainQuotePropertiesRaiseEventArgs =
			new[]
			{
				OptionChainQuoteContainerChangedEventArgs, 
				QuoteDataChangedEventArgs, 
				DisplayQuoteChangedEventArgs
			};

		#endregion


		/// <summary>
		/// Does nothing unless the buy-ratio list has exactly one entry per trade leg. When it
		/// does, it copies each ratio onto its leg's OptionLeg by LegIndex, so LegIndex must be a
		/// valid index into _buyRatio.
		/// </summary>
		private void CalculateSnapshotNetBidAsk()
		{
			_buyRatio = CalculateBuyRatio();
			if (_buyRatio != null && _buyRatio.Count > 0 && _buyRatio.Count == TradeLegs.Count)
			{
				var tradeLegs = TradeLegs;
				foreach (var tradeLeg in tradeLegs)
				{
					if (tradeLeg.OptionLeg != null)
					{
						tradeLeg.OptionLeg.BuyRatio = _buyRatio[tradeLeg.LegIndex];
					}
				}
				var netBid = CalculateNetBid();
				var netAsk = CalculateNetAsk();

				// Since && binds tighter than ||, the negative test applies only to strategies
				// other than Call and Put. When this holds, bid and ask are swapped and negated,
				// e.g. netBid -1.20 and netAsk -1.00 give NetAsk 1.20 and NetBid 1.00. A null side
				// stays null.
				if ((TradeLegs[0] != null) &&
					(((OptionStrategy.Call.Equals(CurrentStrategy) && CallValue.Equals(TradeLegs[0].CallPut)) ||
					(OptionStrategy.Put.Equals(CurrentStrategy) && PutValue.Equals(TradeLegs[0].CallPut)) ||
					(!(OptionStrategy.Call.Equals(CurrentStrategy) || OptionStrategy.Put.Equals(CurrentStrategy))) &&
					netAsk < 0 && netBid < 0)))
				{
					NetAsk = (netBid == null) ? (double?)null : netBid * -1;
					NetBid = (netAsk == null) ? (double?)null : netAsk * -1;
				}    
				else
				{
					NetAsk = netAsk;
					NetBid = netBid;
				}


				// The order type follows the raw computed values, not the swapped ones: both
				// negative gives NetCredit, and any other case (including null) gives NetDebit.
				// While a replace seed is in progress, the order type is left alone.
				if (!_isReplaceSeedStarted)
				{
					if(netAsk < 0 && netBid < 0)
					{
						// _getPnLDataFlag is false for the duration of SetOrderType and is
						// restored afterwards, so anything that reads it during the order-type
						// change sees false.
						_getPnLDataFlag = false;
						SetOrderType(Trade.OrderTypes.NetCredit);
						_getPnLDataFlag = true;
				
					}
					else
					{
						_getPnLDataFlag = false;
						SetOrderType(Trade.OrderTypes.NetDebit);
						_getPnLDataFlag = true;
					}
				}

				// Below, if it's a spread or more legs then we default Net Amount based on seeds that might have come in,
				// otherwise the resultant change in AbsNetAmount is overwritten by the ProcessReplaceInfo method too early.
				if (_canAutoUpdateAmount && !_isReplaceSeedStarted)
				{
					// Cleared straight away, so only the first qualifying snapshot seeds the
					// amount from quotes.
					_canAutoUpdateAmount = false;
					if (NetAsk > 0 && NetBid > 0)
					{
						// With both sides positive, a debit seeds from the ask and a credit from
						// the bid. For example, NetBid 1.10 and NetAsk 1.25 under "DB" give
						// AbsNetAmount "1.25".
						if ("DB".Equals(TradeItem.OrderType.Code))
						{
							AbsNetAmount = NetAsk.ToString();
						}
						else if ("CR".Equals(TradeItem.OrderType.Code))
						{
							AbsNetAmount = NetBid.ToString();
						}
					}
					else if (NetAsk < 0 && NetBid < 0)
					{
						if ("DB".Equals(TradeItem.OrderType.Code))
						{
							AbsNetAmount = NetBid.ToString();
						}
						else if ("CR".Equals(TradeItem.OrderType.Code))
						{
							AbsNetAmount = NetAsk.ToString();
						}
						// When both sides are negative, a positive signed NetAmount is negated
						// (0.75 becomes -0.75) and its change is raised explicitly.
						if (NetAmount != null && NetAmount > 0)
						{
							NetAmount =
								(NetAmount > 0) ? (double?)(NetAmount.GetValueOrDefault() * -1) : NetAmount;
							RaisePropertyChanged(NetAmountPropertyName);
						}
					}
					else if (NetAsk > 0 && NetBid < 0)
					{
						AbsNetAmount = NetAsk.ToString();
					}

					// If _absNetAmount is zero after seeding, the order type switches to Even.
					if (_absNetAmount == 0)
					{
						_getPnLDataFlag = false;
						SetOrderType(Trade.OrderTypes.Even);
						_getPnLDataFlag = true;
					}
				}
			}
		}

		/// <summary>
		/// Uses the _buyRatio saved by the last snapshot instead of recomputing it, and applies the
		/// same swap rule. It never changes the order type or the amount, and it ignores updates
		/// until a snapshot has filled _buyRatio to match the leg count.
		/// </summary>
		private void CalculateStreamingNetBidAsk()
		{
			if (_buyRatio != null && _buyRatio.Count > 0 && _buyRatio.Count == TradeLegs.Count)
			{
				var netBid = CalculateNetBid();
				var netAsk = CalculateNetAsk();


				if ((TradeLegs[0] != null) &&
					(((OptionStrategy.Call.Equals(CurrentStrategy) && CallValue.Equals(TradeLegs[0].CallPut)) ||
					(OptionStrategy.Put.Equals(CurrentStrategy) && PutValue.Equals(TradeLegs[0].CallPut)) ||
					(!(OptionStrategy.Call.Equals(CurrentStrategy) || OptionStrategy.Put.Equals(CurrentStrategy))) &&
					netAsk < 0 && netBid < 0)))
				{
					NetAsk = (netBid == null) ? (double?)null : netBid * -1;
					NetBid = (netAsk == null) ? (double?)null : netAsk * -1;
				}

				else
				{
					NetAsk = netAsk;
					NetBid = netBid;
				}

			}
		}

		/// <summary>
		/// A visible warning adds 80 to the tool height (576 vs 496) and 79 to the collapsed height
		/// (446 vs 367).
		/// </summary>
		private void UpdateTradeToolSize()
		{
			if (IsWarningPresent)
			{
				ToolLayoutProperties.ToolSize = new Size(512, 576);
				ToolLayoutProperties.CollapsedHeight = 446;
			}
			else
			{
				ToolLayoutProperties.ToolSize = new Size(512, 496);
				ToolLayoutProperties.CollapsedHeight = 367;
			}
		}

		/// <summary>
		/// Looks up the matching entry in Trade.AllOrderTypeList; any other order type leaves
		/// TradeItem.OrderType as it was. TIF and condition default to Day and None only when both
		/// are unset, so a ticket with either one already chosen keeps both.
		/// </summary>
		private void SetOrderType(Trade.OrderTypes orderType)
		{
			if (orderType == Trade.OrderTypes.NetDebit)
			{
				TradeItem.OrderType = Trade.AllOrderTypeList.Where(i => i.Key == Trade.OrderTypes.NetDebit).FirstOrDefault();
			}
			else if (orderType == Trade.OrderTypes.NetCredit)
			{
				TradeItem.OrderType = Trade.AllOrderTypeList.Where(i => i.Key == Trade.OrderTypes.NetCredit).FirstOrDefault();
			}
			//Order Type defaults to Net Debit instead of Even
			else if (orderType == Trade.OrderTypes.Even)
			{
				TradeItem.OrderType = Trade.AllOrderTypeList.Where(i => i.Key == Trade.OrderTypes.Even).FirstOrDefault();
			}
			if (TradeItem.TIF == null && TradeItem.Condition == null)
			{
				TradeItem.TIF = Trade.AllTIFList.Where(i => i.Key == Trade.TIFs.Day).FirstOrDefault();
				TradeItem.Condition = Trade.AllConditionList.Where(i => i.Key == Trade.Conditions.None).FirstOrDefault();
			}

			// These steps run whichever branch was taken: the order-type error is cleared, the
			// amount is enabled and IsOrderTypeEven bindings refresh.
			ClearError(SelectedOrderTypePropertyName);
			IsAmountEnabled = true; //irrespective of any other checks, although (t1<t2)- case.
			RaisePropertyChanged(IsOrderTypeEvenPropertyName);
		}

		/// <summary>
		/// The callback is never invoked. The result comes only from the digit count in the symbol.
		/// </summary>
		public bool IsAdjustedOption(string optionSymbol, Action callback)
		{
			if (!string.IsNullOrEmpty(optionSymbol) && optionSymbol.Length > 7)
			{
				// ToUpper makes the check case-insensitive; the later of the last C and the last P
				// is used.
				int lastIndexCP = Math.Max(optionSymbol.ToUpper().LastIndexOf("C"),
				                           optionSymbol.ToUpper().LastIndexOf("P"));
				// Keeps the digits from index 1 up to and including the C/P position. For example,
				// "A1234567C" has its C at index 8, which gives "1234567C" and then the digits
				// "1234567". That is seven digits, so the result is true.
				string year = Regex.Replace(optionSymbol.Substring(1, lastIndexCP), "[^0-9]", string.Empty);
				if (year.Length >= 7)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Errors are set only when a strategy was seeded from context, is not NoStrategy and is
		/// missing from the available list. A null _availableStrategies therefore counts as valid.
		/// Otherwise both errors are cleared and both properties are re-announced.
		/// </summary>
		private void ValidateAccountAndStrategy()
		{
			if (_strategyWasSeeded && _availableStrategies != null && !CurrentStrategy.Equals(OptionStrategy.NoStrategy) &&
				!_availableStrategies.Contains(CurrentStrategy))
			{
				// If a context seed has specified a strategy and an acct type combination that is not available, we want to display some info (unavailable) to the user.
				SetError(SelectedAccountPropertyName, AccountErrorText);
				SetError(CurrentStrategyPropertyName, StrategyErrorText);
			}
			else
			{
				ClearError(SelectedAccountPropertyName);
				ClearError(CurrentStrategyPropertyName);
				RaisePropertyChanged(SelectedAccountPropertyName);
				RaisePropertyChanged(CurrentStrategyPropertyName);
			}
		}

		/// <summary>
		/// Picks the contract type by priority: the replace context's OptionType first, then a
		/// pending _optionQuote, otherwise All. _callFromQuoteChange is already true when
		/// CurrentContractType is assigned.
		/// </summary>
		private void SetDefaultsOnQuoteReceived()
		{
			_callFromQuoteChange = true;
			if (TradeItem.IsReplace && LocalContext[0].ContainsKey("OptionType"))
			{
				var ot = (OptionTypes)LocalContext[0]["OptionType"];
				CurrentContractType = OptionContractHelper.GetOptionTypeReplace(ot);
			}
			else if (_optionQuote != null)
			{
				CurrentContractType = OptionContractHelper.GetOptionTypeReplace(_optionQuote.OptionType);
				// Consumed so the same option type is applied only once.
				_optionQuote = null;
			}
			else
			{
				// ALL - no context provided, so use ALL by default.
				CurrentContractType = OptionTypes.All;
			}

			RaisePropertyChanged(ShowContractTypeReplacePropertyChangedEventArgs);
			// The security is copied from the quote between the two visibility notifications.
			TradeItem.Security = Quote.Security;
			RaisePropertyChanged(ShowContractTypePropertyChangedEventArgs);
		}

		public bool IsETFProspectusLinkVisible
		{
			get
			{
				// Requires a new, non-replace buy-write on an exchange-traded fund whose first leg
				// buys; TradeItem is checked for null before anything else.
				return (TradeItem != null && TradeItem.TradeState == Trade.TradeOperationType.New &&
				        TradeItem.IsExchangeTradedFund &&
				        CurrentStrategy == OptionStrategy.BuyWrite && TradeLegs[0].Action.Key == Trade.Actions.Buy &&
				        !TradeItem.IsReplace);
			}
		}

		public override void ActivatePane()
		{
			// Publishes the tool's contract name into the shared context.
			ContextViewModel.BaseContext["ContractName"] = ToolLayoutProperties.ContractName;
			// The streaming-down flag starts from the quote service's current state, then follows
			// connection messages whose source is Streaming.
			IsStreamingQuotesDown = !QuoteService.IsConnected;
			_connectionStateSubscription =
				MessagingService<ConnectionStateSubject>.Instance.Subscribe(
																			delegate(
																				ConnectionStateSubject
																					subject)
																			{
																				if (
																					subject.Source ==
																					ConnectionSource.
																					Streaming)
																				{
																					IsStreamingQuotesDown =
																						subject.State ==
																						ConnectionState.
																							Disconnected;
																				}
																			});
			//Only need to do this for manual seeding
			if (LocalContext.Count >= 2 && !LocalContext[0].ContainsKey("IsReplace"))
			{
				// Set before Symbol is assigned, so it is already true for anything the Symbol
				// setter triggers.
				_seedingOptions = true;
				Symbol = LocalContext[0].Symbol;
			}
			if (LocalContext[0].ContainsKey("IsReplace"))
			{
				// A replace context skips base.ActivatePane and SeedTicket. Setting
				// _isReplaceSeedStarted first stops CalculateSnapshotNetBidAsk from overriding the
				// order type and the amount.
				_isReplaceSeedStarted = true;
				TradeItem.IsReplace = (bool)LocalContext[0]["IsReplace"];
				if (LocalContext[0].ContainsKey("ContextAction") && LocalContext[0]["ContextAction"] != null) // Co-Mingled Replace
				{
					GetStrategy(LocalContext[0]["ContextAction"].ToString());
					// Marking the strategy as seeded lets ValidateAccountAndStrategy report an
					// unavailable account and strategy combination.
					_strategyWasSeeded = true;
				}
				Symbol = LocalContext[0].Symbol;
			}
			else
			{
				// Standard load or LinxLink. Standard handling.
				base.ActivatePane();
				SeedTicket();
			}

			// Every path marks the pane as activated and then loads accounts.
			IsActivated = true;
			LoadAccounts();
		}

		public override void Deactivate()
		{
			// Detaches the trade item, preference and self handlers so these objects stop calling
			// back into this view model.
			if (TradeItem != null)
			{
				TradeItem.PropertyChanged -= TradeItem_PropertyChanged;
			}
			if (_tradePreferences != null)
			{
				_tradePreferences.PropertyChanged -= OnTradePreferencePropertyChanged;
			}
			PropertyChanged -= OnMLOTradeViewModelPropertyChanged;
			// ROTS Owned only.		
			base.Deactivate();
			// Runs after base.Deactivate and before the list reference is dropped, so the leg
			// quote items are detached before being released.
			UnSubScribeLegQuoteItemsProperties();
			_optionLegQuoteItems = null;
			// The subscription is created in ActivatePane; this check covers a Deactivate call
			// without one.
			if (_connectionStateSubscription != null)
			{
				_connectionStateSubscription.Dispose();
			}

			SetTradableAccountListInternal(null);
			Balances = null;
			_exchangeTradedFundProspectusCommand = null;
			_loadedCommand = null;

			// The ticket is cleared last, then the view is asked to close.
			ClearWholeTradeTicket(true, false, true);
			NeedViewAction = ViewAction.Close;
		}


		private void UnSubScribeLegQuoteItemsProperties()
		{
			if (_optionLegQuoteItems != null)
			{
				// Every leg quote item has its handler removed before the list is cleared, so none
				// of them keeps firing into this view model.
				foreach (QuoteItem optionLegQuoteItem in _optionLegQuoteItems)
				{
					optionLegQuoteItem.PropertyChanged -= OnQuoteItemPropertyChanged;
				}
				_optionLegQuoteItems.Clear();
			}
		}

		protected override void GlobalSymbolChanged()
		{
			// Follows the global symbol only while the ticket is in Edit state; in any other state
			// the global change is ignored.
			if (TradeItem.TradeState == Trade.TradeOperationType.Edit)
			{
				Symbol = GlobalContext.Symbol;
			}
		}
	}

	/// <summary>
	/// Orders strike labels by their numeric value, ignoring any " Adj" suffix, so "50 Adj" sorts
	/// as 50 and "7.5" sorts before "10".
	/// </summary>
	public class SortStrikePrices : IComparer<string>
	{
		public int Compare(string firstStrike, string secondStrike)
		{
			double firstValue, secondValue;
			int adjIndex = firstStrike.IndexOf(" Adj");
			if (adjIndex != -1)
			{
				// A label that fails to parse compares as 0, because TryParse sets its out value
				// to zero on failure.
				double.TryParse(firstStrike.Substring(0, adjIndex), out firstValue);
			}
			else
			{
				double.TryParse(firstStrike, out firstValue);
			}
			adjIndex = secondStrike.IndexOf(" Adj");
			if (adjIndex != -1)
			{
				double.TryParse(secondStrike.Substring(0, adjIndex), out secondValue);
			}
			else
			{
				double.TryParse(secondStrike, out secondValue);
			}
			return firstValue.CompareTo(secondValue);
		}
	}
}
