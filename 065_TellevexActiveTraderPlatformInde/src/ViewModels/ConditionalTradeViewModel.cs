/*
 * Backs a conditional trade tool that holds one ConditionalTrade with a list of conditions and a
 * list of orders, and wires each ConditionOrder's trade item, condition item and quote callbacks
 * back into this view model. On activation it asks the account service for the accounts filtered
 * for conditional trading. The response picks a default account, and setting that account pushes
 * it into every order's trade item and requests its balances. A symbol entered on a ConditionOrder
 * calls OnRequestQuote, which streams a quote into that order. The QuoteChanged callback then
 * checks the security type and fills the condition and order sections. After conditions are added
 * or removed, subscriptions are detached and reattached so every current ConditionOrder has
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IConditionalTradeViewModel))]
	public class ConditionalTradeViewModel : BaseTradeViewModel, IConditionalTradeViewModel
	{
		/// <summary>
		/// This variable will hold title name for trade tool.
		/// </summary>
		private string _tradeToolTitle = "CONDITIONAL TRADE";


		/// <summary>
		/// Gates whether TradeAction and TIF changes are copied into the tool layout context in
		/// OnTradeItemPropertyChanged.
		/// </summary>
		private bool _isSeedingComplete;
		
		/// <summary>
		/// TradeItem
		/// </summary>
		private ConditionalTrade _conditionalTradeItem;

		/// <summary>
		/// account service
		/// </summary>
		private IAccountService _accountService;
		/// <summary>
		/// _tradableAccountList;
		/// </summary>
		private ICollectionView _tradableAccountList;

		

		/// <summary>
		/// AccountData;
		/// </summary>
		private Account _accountData;
		/// <summary>
		/// _globalPreferences
		/// </summary>
		private IGlobalPreferences _globalPreferences;


		/// <summary>
		/// Balances;
		/// </summary>
		private AccountBalances _balances;

		/// <summary>
		/// Selected conditional trade type; ActivatePane sets it to the Contingent entry, or null
		/// when the type list lacks one.
		/// </summary>
		private ConditionalTradeTypeItem _conditionalTradeType;

		/// <summary>
		/// _balanceService
		/// </summary>
		private IBalancesService _balanceService;
		/// <summary>
		/// _logger
		/// </summary>
		private ILog _logger;

		

		/// <summary>
		/// Commands are created on first read and cached, so every binding gets the same instance.
		/// </summary>
		private ICommand _addConditionCommand;
		private ICommand _removeConditionCommand;
		private ICommand _clearTradeCommand;

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		[ImportingConstructor]
		public ConditionalTradeViewModel(IAccountService accountservice, IGlobalPreferences globalPreferences, IBalancesService balanceService, 
			ILog logger)
		{
			// The logger must be set before anything below can reach SetOrderSection or the
			// request handlers that log.
			_logger = logger;
			_balanceService = balanceService;

			// Errors on this view model are raised through explicit validation rather than on each
			// property set.
			UseExplicitValidation = true;

			// The trade must exist before the condition, the order and the subscriptions below,
			// which all reach it through ConditionalTradeItem.
			ConditionalTradeItem = new ConditionalTrade();
			

			_globalPreferences = globalPreferences;
			_accountService = accountservice;

			ToolsInUseName = "Conditional Trade";
			// Starts with one condition and one order, and subscribes only after both exist so
			// their trade items and quote callbacks get handlers.
			ConditionalTradeItem.AddCondition();
			ConditionalTradeItem.AddOrder();
			SubscribeToCondtionalTradePropertyChanged();

		}

		#endregion
		
		public string TradeToolTitle
		{
			get
			{
				return _tradeToolTitle;
			}
			set
			{
				// Raises change notification only when the title really changes, so repeated state
				// events with the same title stay quiet.
				if (_tradeToolTitle != value)
				{
					_tradeToolTitle = value;
					RaisePropertyChanged("TradeToolTitle");
				}
			}
		}

		/// <summary>
		/// Gets or sets the ConditionalTradeItem
		/// </summary>
		public ConditionalTrade ConditionalTradeItem
		{
			get
			{
				return _conditionalTradeItem;
			}
			set
			{
				// Reference comparison; assigning the same ConditionalTrade again raises nothing.
				if (_conditionalTradeItem != value)
				{
					_conditionalTradeItem = value;
					RaisePropertyChanged("TradeItem");
					ConditionalTradeItem.RaiseProperty("IsConditionalTradeTypeVisible");
				}
			}
		}

		/// <summary>
		/// Gets or sets the conditional trade type.
		/// </summary>
		public ConditionalTradeTypeItem ConditionalTradeType
		{
			get
			{
				return _conditionalTradeType;
			}
			set
			{
				if (_conditionalTradeType != value)
				{
					_conditionalTradeType = value;
					RaisePropertyChanged("ConditionalTradeType");
				}
			}
		}


		/// <summary>
		/// Gets TradeList
		/// </summary>
		public List<Account> TradableAccountList
		{
			get
			{
				if (_tradableAccountList != null)
				{
					// Builds a new list from the view on every read, so each call to Count,
					// IndexOf or the indexer in SelectDefaultAccount enumerates the view again; it
					// returns null before any account list arrives.
					return _tradableAccountList.Cast<Account>().ToList<Account>();
				}
				return null;
			}
		}

		/// <summary>
		/// Gets or sets Account
		/// </summary>
		public Account AccountData
		{
			get
			{
				return _accountData;
			}
			set
			{
				if (_accountData != value)
				{
					_accountData = value;
					ClearError("AccountData");
					// Only trade items in OrderList receive the account; condition entries keep
					// their own.
					foreach (ConditionOrder item in _conditionalTradeItem.OrderList)
					{
						if (item.TradeItem != null)
						{
							item.TradeItem.AccountData = value;
							if (_accountData != null)
							{
								// Matches the account's AccountType against each brokerage type's
								// Code; if none matches, the trade item gets null.
								item.TradeItem.BrokerageAccountType = Trade.AllBrokerageAccountTypeList.FirstOrDefault(t => _accountData.AccountType.Equals(t.Code));
							}
							else
							{
								item.TradeItem.BrokerageAccountType = null;

							}
							// After the account and brokerage type change, the trade type is
							// reselected and the action list view is refreshed so its filter is
							// evaluated again.
							item.TradeItem.SelectTradeType();
							item.TradeItem.ActionList.View.Refresh();
							item.TradeItem.RaiseProperty("TradeAction");
						}
					}

					// The trade itself also carries the account, after all of its orders are
					// updated.
					_conditionalTradeItem.AccountData = value;

					// Balances are requested asynchronously and arrive in
					// OnBalanceRequestComplete; clearing the account clears balances at once.
					if (_accountData != null)
					{
						LoadBalancesForSelectedAccount();
					}
					else
					{
						Balances = null;
					}
					RaisePropertyChanged("AccountData");
				}
			}
		}

		

		/// <summary>
		/// Gets or sets the Balances
		/// </summary>
		public AccountBalances Balances
		{
			get
			{
				return _balances;
			}
			set
			{
				if (_balances != value)
				{
					_balances = value;
					RaisePropertyChanged("Balances");
				}
			}
		}

		/// <summary>
		/// Add condition
		/// </summary>
		public ICommand AddConditionCommand
		{
			get
			{
				return _addConditionCommand ?? (_addConditionCommand = new RelayCommand<object>(item =>
				{
					// Adds only when exactly one condition exists, so a trade never holds more
					// than two conditions through this command.
					if (ConditionalTradeItem.ConditionList.Count == 1)
					{
						// Handlers are detached around the change and reattached over both lists,
						// so the new condition is subscribed and the existing entries still hold
						// only one handler each.
						UnSubscribeToCondtionalTradePropertyChanged();
						ConditionalTradeItem.AddCondition();
						SubscribeToCondtionalTradePropertyChanged();
					}
				}));
			}
		}

		#region RemoveConditionCommand Property

		/// <summary>
		/// Remove condition
		/// </summary>
		public ICommand RemoveConditionCommand
		{
			get
			{
				return _removeConditionCommand ?? (_removeConditionCommand = new RelayCommand<object>(item =>
				{
					// Keeps at least one condition; with a single condition the command does
					// nothing.
					if (ConditionalTradeItem.ConditionList.Count > 1)
					{
						// Unsubscribing before the removal detaches the removed condition too,
						// because the resubscribe afterwards covers only the entries that remain.
						UnSubscribeToCondtionalTradePropertyChanged();
						// The command parameter is the row's ConditionOrder; any other type
						// arrives here as null.
						ConditionOrder conditionOrder = item as ConditionOrder;
						ConditionalTradeItem.RemoveCondition(conditionOrder);
						SubscribeToCondtionalTradePropertyChanged();
					}
				}));
			}
		}
		#endregion RemoveConditionCommand Property

		#region ClearTradeCommand Property

		/// <summary>
		/// Clear trade
		/// </summary>
		public ICommand ClearTradeCommand
		{
			get
			{
				return _clearTradeCommand ?? (_clearTradeCommand = new RelayCommand<object>(obj =>
				{
					// Clears the current trade's entries in place; the ConditionalTrade instance
					// and its subscriptions stay the same.
					_conditionalTradeItem.ClearTrade();

				}));
			}
		}
		#endregion ClearTradeCommand Property
		

		/// <summary>
		/// Method to Activate the Pane
		/// </summary>
		public override void ActivatePane()
		{
			// Base activation runs both before and after the account request and the trade type
			// default.
			base.ActivatePane();
			// Only starts the account request; the default account is chosen later in
			// OnFilteredAccountsRequestComplete.
			RequestAccountList();
			SelectDefaultTradeType();
			base.ActivatePane();
		}

		/// <summary>
		/// Method to Deactivate the Pane
		/// </summary>
		public override void Deactivate()
		{
			// Cleaning up data on the ViewModel that should only persist within
			// an active context
			if (IsReuseable)
			{
				// A reusable tool keeps its account view and subscriptions and only empties the
				// symbol list.
				_symbolList.Clear();
			}
			else
			{
				// A non-reusable tool drops the account view, which also detaches its
				// CollectionChanged handler, and detaches every trade and quote handler.
				SetTradableAccountListInternal(null);
				_symbolList = null;
				UnSubscribeToCondtionalTradePropertyChanged();
			}
			// Writes the backing field directly, so the setter's work is skipped: nothing is
			// pushed to trade items, no balance request is made and no change is raised.
			_accountData = null;
			// The trade is cleaned up before base deactivation runs.
			_conditionalTradeItem.CleanUp();
			base.Deactivate();
		}

		/// <summary>
		/// Selects the contingent trade type by default
		/// </summary>
		private void SelectDefaultTradeType()
		{
			if (ConditionalTradeItem.ConditionalTradeTypeList != null)
			{
				// FirstOrDefault returns null when the list has no Contingent entry, and that null
				// clears the selection.
				ConditionalTradeType = ConditionalTradeItem.ConditionalTradeTypeList.FirstOrDefault(tradeType =>
					tradeType.Key.Equals(ConditionalTrade.ConditionalTradeType.Contingent));
			}


		}
		#region Event Handling
		/// <summary>
		/// Method to Request Account
		/// </summary>
		protected void RequestAccountList()
		{
			if (_accountService != null)
			{
				// Requests only accounts filtered for conditional trading; the result is handled
				// in OnFilteredAccountsRequestComplete, and no request is made without an account
				// service.
				Request<AccountFilterRequest, ResponseWrapper<ICollectionView>> request = new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(AccountFilterRequest.Conditional,
					OnFilteredAccountsRequestComplete);
				request.Invoke(_accountService);
			}
		}
		/// <summary>
		/// Method to Select Default Account
		/// </summary>
		public void SelectDefaultAccount()
		{
			Account defaultAccount;
			// Runs only while no account is chosen, so a later account list does not override the
			// user's choice.
			if (AccountData == null)
			{
				// An account number in the first local context entry wins over the global default.
				if (LocalContext != null && !string.IsNullOrEmpty(LocalContext[0].AccountNumber))
				{
					AccountData = TradableAccountList.FirstOrDefault(
						acct => acct.Number.Equals(LocalContext[0].AccountNumber));
				}
				else
				{
					if (_globalPreferences != null)
					{
						defaultAccount = TradableAccountList.FirstOrDefault(
							acct => acct.Number.Equals(_globalPreferences.DefaultAccountNumber));
						// With IsSecondDefault set to true, the account after the global default
						// is chosen, wrapping to the start. With three accounts, a default at
						// index 2 gives index 0 and one at index 0 gives 1. A default not found
						// gives IndexOf -1, so index 0.
						if (LocalContext != null &&
							LocalContext[0].ContainsKey("IsSecondDefault") &&
							LocalContext[0]["IsSecondDefault"] is bool && (bool)LocalContext[0]["IsSecondDefault"])
						{
							int index = TradableAccountList.IndexOf(defaultAccount);
							int newIndex = index == TradableAccountList.Count - 1 ? 0 : index + 1;
							AccountData = TradableAccountList[newIndex];
						}
						else
						{
							AccountData = defaultAccount;
						}
					}
				}




				// Last fallback takes the first tradable, non-hidden account from
				// ContextViewModel.Accounts rather than from the filtered list; each assignment
				// above also goes through the AccountData setter.
				if (AccountData == null && TradableAccountList != null)
				{
					AccountData = ContextViewModel.Accounts.FirstOrDefault(a => a.IsTradable && !a.Indicators.IsHidden);
				}
			}
		}
		#region Balances

		/// <summary>
		/// Generates a balance request with the selected AccountData
		/// </summary>
		private void LoadBalancesForSelectedAccount()
		{
			// Asks only for margin and available equity for the selected account; the response is
			// handled by OnBalanceRequestComplete.
			BalanceRequest request = new BalanceRequest();
			request.Account = AccountData;
			request.Operation = BalanceRequestType.MarginAndAvailableEquityOnly;
			Request<BalanceRequest, ResponseWrapper<AccountBalances>> balanceRequest = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(request, OnBalanceRequestComplete);
			balanceRequest.Invoke(_balanceService);
		}

		#endregion Balances

		#region Subscribe UnSubscribe
		/// <summary>
		/// Removing each handler before adding it means repeated calls never attach the same
		/// handler twice to one item.
		/// </summary>
		private void SubscribeToCondtionalTradePropertyChanged()
		{
			foreach (ConditionOrder conditionOrder in ConditionalTradeItem.ConditionList)
			{
				if(conditionOrder.TradeItem != null)
				{
					conditionOrder.TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;
					conditionOrder.TradeItem.PropertyChanged += OnTradeItemPropertyChanged;
				}

				if (conditionOrder.TradeConditionItem != null)
				{
					conditionOrder.TradeConditionItem.PropertyChanged -= OnTradeConditionPropertyChanged;
					conditionOrder.TradeConditionItem.PropertyChanged += OnTradeConditionPropertyChanged;
				}

				// RequestQuote and QuoteChanged are plain assignments, so they replace any earlier
				// callback on that order rather than adding to it.
				conditionOrder.RequestQuote = OnRequestQuote;
				conditionOrder.QuoteChanged = OnQuoteChanged;
			}


			// Orders are wired the same way as conditions, so both kinds of entry route their
			// trade events and quotes here.
			foreach(ConditionOrder conditionOrder in ConditionalTradeItem.OrderList)
			{
				if (conditionOrder.TradeItem != null)
				{
					conditionOrder.TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;
					conditionOrder.TradeItem.PropertyChanged += OnTradeItemPropertyChanged;
				}

				if (conditionOrder.TradeConditionItem != null)
				{
					conditionOrder.TradeConditionItem.PropertyChanged -= OnTradeConditionPropertyChanged;
					conditionOrder.TradeConditionItem.PropertyChanged += OnTradeConditionPropertyChanged;
				}

				conditionOrder.RequestQuote = OnRequestQuote;
				conditionOrder.QuoteChanged = OnQuoteChanged;
			}

		}

		/// <summary>
		/// Detaches the same handlers over both lists and nulls the quote callbacks, so the orders
		/// no longer call into this view model.
		/// </summary>
		private void UnSubscribeToCondtionalTradePropertyChanged()
		{

			foreach (ConditionOrder conditionOrder in ConditionalTradeItem.ConditionList)
			{
				if (conditionOrder.TradeItem != null)
				{
					conditionOrder.TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;
				}

				if (conditionOrder.TradeConditionItem != null)
				{
					conditionOrder.TradeConditionItem.PropertyChanged -= OnTradeConditionPropertyChanged;
				}

				conditionOrder.RequestQuote = null;
				conditionOrder.QuoteChanged = null;
			}
			foreach (ConditionOrder conditionOrder in ConditionalTradeItem.OrderList)
			{
				if (conditionOrder.TradeItem != null)
				{
					conditionOrder.TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;
				}

				if (conditionOrder.TradeConditionItem != null)
				{
					conditionOrder.TradeConditionItem.PropertyChanged -= OnTradeConditionPropertyChanged;
				}

				conditionOrder.RequestQuote = null;
				conditionOrder.QuoteChanged = null;
			}
		}
		#endregion Subscribe UnSubscribe
		#endregion Event Handling

		#region Methods

		/// <summary>
		/// Finds the ConditionOrder that owns a trade item by reference, searching conditions first
		/// and then orders; it returns null when neither list holds it.
		/// </summary>
		public ConditionOrder GetCondtionOrder(Trade tradeItem)
		{
			ConditionOrder conditionOrder = null;
			foreach (ConditionOrder item in ConditionalTradeItem.ConditionList)
			{
				if (item.TradeItem == tradeItem)
				{
					conditionOrder = item;
					break;
				}
			}

			if (conditionOrder == null)
			{
				foreach (ConditionOrder item in ConditionalTradeItem.OrderList)
				{
					if (item.TradeItem == tradeItem)
					{
						conditionOrder = item;
						break;
					}
				}
			}
			return conditionOrder;
		}

		/// <summary>
		/// Start Streaming
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="conditionOrder"></param>
		private void StartStreaming(List<string> symbol, ConditionOrder conditionOrder)
		{

			// A null or empty symbol list sends no request.
			if (symbol != null && symbol.Count > 0)
			{
				QuoteRequest quoteRequest = new QuoteRequest()
				{
					SymbolList = symbol,
					Conflation = ConflationLevel,
					IsStreaming = IsStreaming
				};
				// The callback stores only the first returned quote, and it stores it into the
				// ConditionOrder captured here, so each subscription updates its own order.
				Request<QuoteRequest, List<QuoteItem>> request = new Request<QuoteRequest, List<QuoteItem>>(quoteRequest, response =>
				{
					if (response.Result != null && response.Result.Count > 0)
					{
						conditionOrder.QuoteItem = response.Result[0];
					}
				});
				QuoteService.Subscribe(request);
			}
		}

		/// <summary>
		/// Method to set the common property of quoteitem to tradeconditionitem
		/// </summary>
		/// <param name="conditionOrder"></param>
		public void SetConditionSection(ConditionOrder conditionOrder)
		{
			// Applies only to entries of the AllSection type; other section types are left
			// untouched.
			if (conditionOrder.SectionType == SectionType.AllSection)
			{
				// Symbols whose primary exchange is OTC BB or Pink Sheets are rejected with an
				// error, and the condition is not filled.
				if((
					(conditionOrder.QuoteItem.Quote != null && "OTC BB".Equals(conditionOrder.QuoteItem.Quote.PrimaryExchange))
					|| "Pink Sheets".Equals(conditionOrder.QuoteItem.Quote.PrimaryExchange)))
				{
					conditionOrder.ClearAllAndSetError("Symbol not supported");
					return;
				}

				// The condition takes the symbol and a default TIF only when a condition item
				// exists and the quote is valid.
				if (conditionOrder.TradeConditionItem != null && conditionOrder.QuoteItem.Quote.IsValidQuote)
				{
					// The condition symbol the request sends is the one entered for this condition.
					conditionOrder.TradeConditionItem.Symbol = conditionOrder.Symbol;
					conditionOrder.TradeConditionItem.SetDefaultTIF();
				}
			}
		}

	   
		/// <summary>
		/// Method to set the common property of quoteitem to  tradeItem
		/// </summary>
		/// <param name="conditionOrder"></param>
		public void SetOrderSection(ConditionOrder conditionOrder)
		{
			// Needs both a trade item and a quote; without either it does nothing.
			if (conditionOrder.TradeItem != null && conditionOrder.QuoteItem != null)
			{
				_logger.Debug("SetOrderSection called for " + conditionOrder.QuoteItem.Quote.UnderlyingSymbol);
				// The security is set before the list views are refreshed, so their filters are
				// evaluated again against the new security.
				conditionOrder.TradeItem.Security = conditionOrder.QuoteItem.Quote.Security;
				conditionOrder.TradeItem.ActionList.View.Refresh();

				conditionOrder.TradeItem.OrderTypeList.View.Refresh();
				conditionOrder.TradeItem.TIFList.View.Refresh();
				conditionOrder.TradeItem.ConditionList.View.Refresh();
				
				// Each new quote resets the order's condition to None before the category and
				// quantity types are worked out from the trade.
				conditionOrder.TradeItem.Condition = Trade.AllConditionList.FirstOrDefault(t => t.Key == Trade.Conditions.None);
				GetTradeCategoryType(conditionOrder.TradeItem);
				GetTradeQuantityType(conditionOrder.TradeItem);
				RaisePropertyChanged("CanSkipPreview");
				// Preferences seed the order only while the trade is in Edit state and preferences
				// are loaded.
				if (_tradePreference != null && conditionOrder.TradeItem.TradeState == Trade.TradeOperationType.Edit)
				{
					// ETFs take the option preferences; if the account lacks the option agreement,
					// a modal agreement window blocks here first, with this view model as its data
					// context.
					if (SecurityType.ExchangeTradedFund == conditionOrder.QuoteItem.Quote.Security.Type)
					{
						if (AccountData != null && !AccountData.Indicators.IsOptionAgree)
						{
							ATModalWindow window = ClassFactory.CreateInstance<ATModalWindow>("OptionAgreementView");
							window.DataContext = this;
							window.ShowDialog();
						}
						// The preferred quantity is applied only when it is above zero. TIF,
						// condition and order type are always set and become null when no entry
						// matches the preference.
						if (_tradePreference.OptionQuantity > 0)
						{
							conditionOrder.TradeItem.Quantity = _tradePreference.OptionQuantity;
						}
						conditionOrder.TradeItem.TIF = Trade.AllTIFList.Where(o => o.Code.ToString().Equals(_tradePreference.OptionTIF)).FirstOrDefault();
						conditionOrder.TradeItem.Condition = Trade.AllConditionList.Where(o => o.Code.ToString().Equals(_tradePreference.OptionCondition)).FirstOrDefault();
						conditionOrder.TradeItem.OrderType = Trade.AllOrderTypeList.Where(orderType => orderType.Description.Equals(_tradePreference.OptionOrderType)).FirstOrDefault();
					}
					else
					{
						// Stocks use the stock preferences: quantity only when above zero, and TIF
						// only when the preference is not blank.
						if (_tradePreference.StockQuantity > 0)
						{
							conditionOrder.TradeItem.Quantity = _tradePreference.StockQuantity;
						}
						if (!string.IsNullOrWhiteSpace(_tradePreference.StockTIF))
						{
							conditionOrder.TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(o => o.Code.ToString().Equals(_tradePreference.StockTIF));
						}
						// The stock condition is matched by Code equality, while the TIF and order
						// type are matched on their string forms.
						conditionOrder.TradeItem.Condition = Trade.AllConditionList.FirstOrDefault(o => o.Code == _tradePreference.StockCondition);
						conditionOrder.TradeItem.OrderType = Trade.AllOrderTypeList.Where(orderType => orderType.Description.Equals(_tradePreference.StockOrderType)).FirstOrDefault();
					}
				}
				// Visibility of the trade type and ETF prospectus link is re-evaluated for the new
				// security.
				conditionOrder.TradeItem.RaiseProperty("IsTradeTypeVisible");
				conditionOrder.TradeItem.RaiseProperty("ShowETFProspectusLink");
			}
		}
		#endregion
		#region Event Handling


		/// <summary>
		/// Method to Handle RequestQuote
		/// </summary>
		/// <param name="conditionOrder"></param>
		private void OnRequestQuote(ConditionOrder conditionOrder)
		{
			// Quote requests are ignored while the pane is deactivating.
			if (IsDeactivating)
			{
				return;
			}
			if (conditionOrder != null)
			{
				_logger.Debug("OnRequestQuote called for Symbol=" + conditionOrder.Symbol);

				// A non-empty symbol starts a stream for that one symbol. An empty symbol stops
				// streaming and clears the order's quote and fields.
				if (!string.IsNullOrEmpty(conditionOrder.Symbol))
				{
					List<string> symbols = new List<string>();
					symbols.Add(conditionOrder.Symbol);
					StartStreaming(symbols, conditionOrder);
				}
				else
				{
					StopStreaming();
					conditionOrder.QuoteItem = null;
					conditionOrder.Clear(true);
				}
			}
		}

		/// <summary>
		/// Method to Handle QuoteChanged
		/// </summary>
		/// <param name="conditionOrder"></param>
		private void OnQuoteChanged(ConditionOrder conditionOrder)
		{
			// Ignored when there is no order, no quote or the pane is deactivating.
			if (conditionOrder == null || conditionOrder.QuoteItem == null || IsDeactivating)
			{
				return;
			}

			if (conditionOrder.QuoteItem.Quote != null)
			{
				_logger.Debug("OnQuoteChanged called for " + conditionOrder.QuoteItem.Quote.UnderlyingSymbol);
				// Errors from the previous symbol are cleared before the new security type is
				// checked.
				conditionOrder.ClearAllErrors();
				switch (conditionOrder.QuoteItem.Quote.Security.Type)
				{
					// Bonds and warrants get the "Unknown symbol" error, and mutual funds, foreign
					// and flexible currencies are also rejected. Any such rejection stops the
					// sections from being filled.
					case SecurityType.Bond:
					case SecurityType.Warrant:
						conditionOrder.ClearAllAndSetError("Unknown symbol");
						break;
					case SecurityType.MutualFund:
						conditionOrder.ClearAllAndSetError("Mutual Funds not supported");
						break;
					// ETFs are rejected as condition symbols in AllSection but accepted in
					// OrderSection, where only the order side is filled.
					case SecurityType.ExchangeTradedFund:
						if (conditionOrder.SectionType == SectionType.AllSection)
						{
							conditionOrder.ClearAllAndSetError("Symbol not supported");
						}
						else if (conditionOrder.SectionType == SectionType.OrderSection)
						{
							SetOrderSection(conditionOrder);
						}
						break;
					case SecurityType.ForeignCurrency:
						conditionOrder.ClearAllAndSetError("International symbols not supported");
						break;
					case SecurityType.FlexibleCurrency:
						conditionOrder.ClearAllAndSetError("Currencies not supported");
						break;
					// Every other security type fills both the condition side and the order side.
					default:
						SetConditionSection(conditionOrder);
						SetOrderSection(conditionOrder);
						break;
				}
			}
			// Raised even when the quote item has no Quote.
			RaisePropertyChanged("IncrementValue");
		}

		
		#endregion Event Handling

		#region Subscribe UnSubscribe PropertyChanged
		/// <summary>
		/// Handles TradeCondition PropertyChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTradeConditionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				default:
					break;
			}
		}

		/// <summary>
		/// Handles TradeItem PropertyChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTradeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Trade tradeItem = sender as Trade;
			// Events from trade items that belong to no condition or order of this trade are
			// ignored.
			ConditionOrder conditionOrder = GetCondtionOrder(tradeItem);
			if (tradeItem == null || conditionOrder == null)
			{
				return;
			}
			switch (e.PropertyName)
			{
				case "TradeState":
					// The tool is busy only while a request is in flight.
					IsBusy = (tradeItem.TradeState == Trade.TradeOperationType.RequestInFlight);
					// The title follows the state: Edit, Preview and Confirm each have a plain
					// form and a CANCEL & REPLACE form, and any other state leaves the title as it
					// is.
					if (Trade.TradeOperationType.Edit == tradeItem.TradeState)
					{
						if (tradeItem.IsReplace)
						{
							TradeToolTitle = "CANCEL & REPLACE";
						}
						else
						{
							TradeToolTitle = "TRADE";
						}
					}
					else if (Trade.TradeOperationType.Preview == tradeItem.TradeState)
					{
						if (tradeItem.IsReplace)
						{
							TradeToolTitle = "CANCEL & REPLACE PREVIEW";
						}
						else
						{
							TradeToolTitle = "TRADE PREVIEW";
						}
					}
					else if (Trade.TradeOperationType.Confirm == tradeItem.TradeState)
					{
						if (tradeItem.IsReplace)
						{
							TradeToolTitle = "CANCEL & REPLACE CONFIRMATION";
						}
						else
						{
							TradeToolTitle = "TRADE CONFIRMATION";
						}
					}
					RaisePropertyChanged("IsWarningPresent");
					RaisePropertyChanged("IsLoadAndFeeLinkVisible");
					RaisePropertyChanged("IsETFProspectusLinkVisible");

					break;
				case "TradeAction":
					// The TradeAction key is copied to the tool layout context only after seeding;
					// a null action is written as an empty string.
					if (_isSeedingComplete)
					{
						ToolLayoutProperties.ToolContext.TradeAction = tradeItem.TradeAction == null ? String.Empty : tradeItem.TradeAction.Key.ToString();
					}
					tradeItem.RaiseProperty("IsTradeTypeVisible");
					GetTradeQuantityType(tradeItem);
					// The limit price is updated from this order's own quote, not the view
					// model's.
					UpdateLimitPrice(tradeItem, conditionOrder.QuoteItem);
					RaisePropertyChanged("OwnedShares");
					RaisePropertyChanged("CanTradeSpecificLots");
					break;
				case "OrderType":
					if (tradeItem.OrderType != null)
					{
						ToolLayoutProperties.ToolContext.OrderType = tradeItem.OrderType.Key.ToString();
						// Market resets the condition to None and Limit updates the limit price.
						// Trailing dollar types set the trailing indicator to D, and trailing
						// percent types set it to P.
						switch (tradeItem.OrderType.Key)
						{
							case Trade.OrderTypes.Market:
								tradeItem.Condition = Trade.AllConditionList.FirstOrDefault(t => t.Key == Trade.Conditions.None);
								break;
							case Trade.OrderTypes.Limit:
								UpdateLimitPrice(tradeItem, conditionOrder.QuoteItem);
								break;
							case Trade.OrderTypes.TrailingStopLimitDollar:
							case Trade.OrderTypes.TrailingStopDollar:
								tradeItem.TrailingValueInd = "D";
								break;
							case Trade.OrderTypes.TrailingStopLimitPercent:
							case Trade.OrderTypes.TrailingStopPercent:
								tradeItem.TrailingValueInd = "P";
								break;
						}
						// For any non-Limit type in Edit state, TIF comes from preferences; when
						// none matches or the match is None, Day is used instead.
						if ((tradeItem.OrderType.Key != Trade.OrderTypes.Limit) && (_tradePreference != null) &&
							(tradeItem.TradeState == Trade.TradeOperationType.Edit))
						{
							// This test uses the view model's Quote property, not the order's
							// QuoteItem.
							if (Quote != null && Quote.Security.Type == SecurityType.ExchangeTradedFund)
							{
								tradeItem.TIF = Trade.AllTIFList.Where(o => o.Code.ToString().Equals(_tradePreference.OptionTIF)).FirstOrDefault();
							}

							else
							{
								tradeItem.TIF = Trade.AllTIFList.Where(o => o.Code.ToString().Equals(_tradePreference.StockTIF)).FirstOrDefault();
							}
							if (tradeItem.TIF == null || tradeItem.TIF.Key == Trade.TIFs.None)
							{
								tradeItem.TIF = Trade.AllTIFList.Where(t => t.Key == Trade.TIFs.Day).FirstOrDefault();
							}
						}
					}
					else
					{
						ToolLayoutProperties.ToolContext.OrderType = string.Empty;
					}
					RaisePropertyChanged("CanTradeSpecificLots");
					RaisePropertyChanged("DisplayAmount");
					break;
				case "TradeType":
					ToolLayoutProperties.ToolContext["TradeType"] = tradeItem.TradeType == null ? string.Empty : tradeItem.TradeType.Description.ToString();
					RaisePropertyChanged("OwnedShares");
					RaisePropertyChanged("CanTradeSpecificLots");
					break;
				case "IsReplace":
					if (tradeItem.IsReplace)
					{
						TradeToolTitle = "CANCEL & REPLACE";
					}
					break;
				case "Quantity":
					// A null quantity is recorded as 0.
					ToolLayoutProperties.ToolContext.OrderQuantity = tradeItem.Quantity.HasValue ? tradeItem.Quantity.Value : 0;
					break;
				case "TIF":
					if (_isSeedingComplete)
					{
						ToolLayoutProperties.ToolContext["TIF"] = tradeItem.TIF == null ? string.Empty : tradeItem.TIF.Description.ToString();
					}
					break;
				case "Condition":
					ToolLayoutProperties.ToolContext["Conditions"] = tradeItem.Condition == null ? string.Empty : tradeItem.Condition.Description.ToString();
					break;
				case "LimitStopPrice":
					ToolLayoutProperties.ToolContext["LimitPrice"] = tradeItem.LimitStopPrice;
					RaisePropertyChanged("DisplayAmount");
					break;
				case "StopPrice":
					ToolLayoutProperties.ToolContext["StopPrice"] = tradeItem.StopPrice;
					RaisePropertyChanged("DisplayAmount");
					break;
				case "Amount":
					ToolLayoutProperties.ToolContext["TrailingValueAmount"] = tradeItem.Amount == null ? string.Empty : tradeItem.Amount;
					RaisePropertyChanged("DisplayAmount");
					break;
				case "BasedOn":
					ToolLayoutProperties.ToolContext["TrailingValueType"] = tradeItem.BasedOn == null ? string.Empty : tradeItem.BasedOn.Code.ToString();
					break;
				case "MFExchangeSymbol":
					ToolLayoutProperties.ToolContext["ExchangeSymbol"] = tradeItem.MFExchangeSymbol;
					break;
				case "MFQuantity":
					// The mutual fund quantity is cast to double so it fits the OrderQuantity
					// field, with null recorded as 0.
					ToolLayoutProperties.ToolContext.OrderQuantity = tradeItem.MFQuantity.HasValue ? (double)tradeItem.MFQuantity.Value : 0;
					break;
				case "AccountData":
					ToolLayoutProperties.ToolContext.AccountNumber = tradeItem.AccountData == null ? string.Empty : tradeItem.AccountData.Number;
					break;
			}
		}
		#endregion Subscribe UnSubscribe PropertyChanged

		#region BalanceResponseHandling

		/// <summary>
		/// Handles the filtered account request completion.
		/// </summary>
		/// <param name="response">The response object.</param>
		private void OnFilteredAccountsRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
		{
			try
			{
				// On OK or a warning, the account view is stored and a default account chosen. An
				// Error is only logged, and other statuses do nothing.
				if (response.Result.Status == ResponseStatusCode.OK || response.Result.Status == ResponseStatusCode.OKWithWarning)
				{
					SetTradableAccountListInternal(response.Result.Response);
					if (TradableAccountList != null)
					{
						SelectDefaultAccount();
					}
				}
				else if (response.Result.Status == ResponseStatusCode.Error)
				{
					_logger.Debug(MethodInfo.GetCurrentMethod(), "Account request failed.");
				}
			}
			catch (Exception ex)
			{
				// Exceptions, including a null response, are logged and swallowed.
				_logger.Error(MethodInfo.GetCurrentMethod(), ex);
			}
		}

		/// <summary>
		/// Sets the _tradableAccountList
		/// </summary>
		/// <param name="view">ICollectionView</param>
		private void SetTradableAccountListInternal(ICollectionView view)
		{
			// Detaches from the old view before replacing it, so a discarded view no longer raises
			// TradableAccountList changes here.
			if (_tradableAccountList != null)
			{
				_tradableAccountList.CollectionChanged -= OnTradableAccountCollectionViewChanged;
			}
			_tradableAccountList = view;
			if (_tradableAccountList != null)
			{
				_tradableAccountList.CollectionChanged += OnTradableAccountCollectionViewChanged;
			}
			// Passing null clears the list; either way the view is notified with the cached event
			// args.
			RaisePropertyChanged(TradableAccountListChangedEventArgs);
		}

		/// <summary>
		/// Handler to set the change in TradableAccountList collection
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">NotifyCollectionChangedEventArgs</param>
		private void OnTradableAccountCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any change in the account view re-raises TradableAccountList, so bindings read a
			// fresh list copy.
			RaisePropertyChanged(TradableAccountListChangedEventArgs);
		}

		/// <summary>
		/// PropertyChangedEventArgs to notify View that the TradableAccountList has been changed.
		/// </summary>
		private static readonly PropertyChangedEventArgs TradableAccountListChangedEventArgs = new PropertyChangedEventArgs("TradableAccountList");

		/// <summary>
		/// Handler to process the Balance request
		/// </summary>
		/// <param name="response">Response</param>
		private void OnBalanceRequestComplete(Response<BalanceRequest, ResponseWrapper<AccountBalances>> response)
		{
			try
			{
				// On OK or a warning, Balances is set from the response; an Error is only logged
				// with the account name.
				if (response.Result.Status == ResponseStatusCode.OK || response.Result.Status == ResponseStatusCode.OKWithWarning)
				{
					// Populate balance values
					Balances = response.Result.Response;
				}
				else if (response.Result.Status == ResponseStatusCode.Error)
				{
					_logger.Debug(MethodInfo.GetCurrentMethod(), "Balance Request failed for account : " + AccountData.Name);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and swallowed, so Balances keeps its previous value.
				_logger.Error(MethodInfo.GetCurrentMethod(), ex);
			}
		}
		#endregion
	}
}
