/*
 * Caches order statuses for trading accounts and serves requests against that cache. Backend data
 * is fetched only when a refresh is forced or the account has no cached orders. The constructor
 * wires message subscriptions for order alerts, trade alerts, internal trade completions and
 * calendar changes, and a calendar change queues a fresh order-status request against this
 * service. Detail requests are routed by request type to tax-lot, currency-exchange,
 * trailing-price or default handlers. Message handlers, both Execute overloads and HTTP callbacks
 * wrapped by GetShuntedAction all lock on the instance, so they update the shared dictionary and
 * list one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Reactive.Disposables;
using System.Xml.Linq;
using System.Xml.XPath;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Telerik.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
	[Export(typeof(IInitializeDataService))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IOrderService))]
	public partial class OrderService : BaseHttpService, IOrderService,
		IService<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>,
		IService<OrderRequest, ResponseWrapper<bool>>,
		IService<CancelOrderRequest, ResponseWrapper<bool>>,
		IInitializeDataService, IInitialize, IMessagingListener
	{
		#region Message Field Names

		/// <summary>
		/// Private string constants naming fields of order messages. Being const and private, they
		/// are baked in at compile time and are visible only inside this partial class.
		/// </summary>
		private const string OrderTag = "order";
		private const string AccountNumberTag = "orderAccountNumber";
		private const string OrderStatusTag = "orderStatus";
		private const string OrderDescriptionTag = "displayOrderDescription";
		private const string TimeInForceTag = "displayTimeInForce";
		private const string OrderNumberTag = "orderNumber";
		private const string FBSIOrderNumTag = "fbsiOrderNum";
		private const string OrderEntryDateTag = "orderEntryDate";
		private const string ForeignExecDateTag = "fxExecDate";
		private const string OrderEntryTimeTag = "displayOrderEntryTime";
		private const string CancelDateTag = "dateForCancel";
		private const string ForeignExecTimeTag = "fxExecTime";
		private const string DisplayFbsiSymbol = "displayFbsiSymbol";
		private const string ConditionalOrderTypeTag = "displayConditionalOrderTypeText";
		private const string IsQuotableTag = "quoteable";
		private const string ComplexOptionTypeTag = "displayComplexOptionType";
		private const string ActionCodeTag = "orderAction";
		private const string ActionDescriptionTag = "displayOrderAction";
		private const string PriceTypeCodeTag = "priceType";
		private const string PriceTypeDescriptionTag = "displayPriceType";
		private const string TradeTypeTag = "displayAcctType";
		private const string MarketSessionTag = "displayMarketSession";
		private const string BasketNameTag = "basketName";
		private const string DestinationTag = "marketName";
		private const string TrailingValueTypeTag = "trailingValueType";
		private const string TrailingValueIndicatorTag = "trailingValueInd";
		private const string TrailingValueAmountTag = "displayTrailingValue";
		private const string TrailingValuePercentTag = "displayPercentageTrailingValue";
		private const string TradeQuantityTag = "originalQty";
		private const string ConditionCodeTag = "displayConditionCode";
		private const string OptionTypeTag = "optionType";
		private const string DisplayCanCancelOrderTag = "displayCanCancelOrder";
		private const string DisplayCanCancelReplaceOrderTag = "displayCanCancelReplaceOrder";
		private const string LevelOneAccountIndicatorTag = "levelOneAcct";
		private const string PortfolioReviewTypeTag = "aiOrderType";
		private const string PortfolioReviewIndicatorTag = "aiPlanId";
		private const string SecurityTag = "security";
		private const string ExchangeSecurityTag = "exchangeSecurity";
		private const string SymbolTag = "symbol";
		private const string SecurityNameTag = "name";
		private const string InstrumentTypeTag = "instrumentType";
		private const string CusipTag = "CUSIP";
		private const string SedolTag = "SEDOL";
		private const string IsinTag = "ISIN";
		private const string CallPutIndicatorTag = "optionCPIndicator";
		private const string OptionExpirationDateTag = "optionExpiryDate";
		private const string OptionStrikePriceTag = "optionStrikePrice";
		private const string OptionContractSymbolTag = "optionContractSymbol";
		private const string MFOrderTag = "MFOrder";
		private const string OptionTag = "option";
		private const string IsConditionalTag = "conditional";
		private const string IsComplexOptionTag = "complexOption";
		private const string IsBasketOrderTag = "basketOrder";
		private const string InternationalOrderTag = "internationalOrder";
		private const string ContingentTag = "contingent";
		private const string MultiContingentTag = "multiContingent";
		private const string ContingentSymbolTag = "contingentSymbol";
		private const string OCOTag = "OCO";
		private const string OTOTag = "OTO";
		private const string OTOCOTag = "OTOCO";
		private const string ConditionalLinkedDesc = "displayConditionalLinkedDesc";
		private const string CurrencyExchangeTag = "currencyExchange";
		private const string DisplayLimitPriceTag = "displayLimitPrice";
		private const string DisplayStopPriceTag = "displayStopPrice";
		private const string QtyTypeTag = "qtyType";
		private const string DisplayExecutedTradeQtyTag = "displayExecutedTradeQty";
		private const string AveragePriceTag = "averagePrice";
		private const string DisplayQuoteRequestIdTag = "displayQuoteRequestId";
		private const string LadderOrderTag = "ladderOrder";
		private const string PriceYieldTag = "priceYield";
		private const string AutoCurrencyExchangeTag = "autoCurrencyExchange";
		private const string LatendFxOrderTag = "latendFxOrder";
		private const string LinkedOrderNumberTag = "linkedOrderNum";
		private const string FxOrderTextTag = "fxOrderText";
		private const string PriceCurrencyCodeTag = "priceCurrencyCode";
		private const string FromCurrencyCodeTag = "fromCurrencyCode";
		private const string FromCurrencyUnicodeTag = "fromCurrencyUnicode";
		private const string FromCurrencyCodeForAutoFXTag = "fromCurrencyCodeForAutoFX";
		private const string FromCurrencyUnicodeForAutoFXTag = "fromCurrencyUnicodeForAutoFX";
		private const string FromQuantityTag = "formattedFromQty";
		private const string ToCurrencyCodeTag = "toCurrencyCode";
		private const string ToCurrencyUnicodeTag = "toCurrencyUnicode";
		private const string ToQuantityTag = "formattedToQty";
		private const string ExchangeRateTag = "exchangeRate";
		private const string DbCrEvenIndicatorTag = "dbCrEvenIndicator";
		private const string TradeRouteIndicatorTag = "tradeRouteIndicator";
		private const string DisplayCancelRepQueryListTag = "displayCancelRepQueryList";
		private const string DisplayConditionalUrlTag = "displayConditionalUrl";
		private const string RoutingCodeTag = "routingCode";
		private const string PrimaryTag = "primary";
		private const string ConditionalOrderNumberTag = "conditionalOrderNumber";
		private const string TaxLotsAvailableTag = "specificShareOrder";

		//Option Instrument Type
		private const string InstrumentTypeOption = "8";

		//Execution Tags
		private const string ExecutionsTag = "executions";
		private const string ExecDateTag = "execDate";
		private const string ExecTimeTag = "execTime";
		private const string PriceTag = "price";
		private const string ExecSharesTag = "execShares";
		private const string ExecTotalTag = "execGrossAmount";
		private const string ExecStatusTag = "execStatus";
		private const string ExecIDTag = "execId";
		private const string ExecMarketCodeTag = "execMarketCode";
		private const string ExecLPIDTag = "execLPID";
		private const string ValueTag = "value";
		private const string ExecCountAttrTag = "id";

		//Tax Lot Response Tags
		private const string TaxLotsResponseTag = "taxLot";
		private const string DateAcquiredTag = "tlaAcqDate";
		private const string QuantityResponseTag = "selLotQty";
		private const string HoldingPeriodResponseTag = "tlaTerm";
		private const string UnrealizedGainLossResponseTag = "tlaNetUrealGl";
		private const string CostBasisResponseTag = "tlaBasTot";
		private const string CostBasisPerShareResponseTag = "tlaBasPerShare";
		private const string ForeignCostBasisResponseTag = "localTlaLotBasis";
		private const string ForeignCostBasisPerShareResponseTag = "localTlaBasPerShare";
		private const string ForeignUnrealizedGainLossResponseTag = "localTlaNetUrealGl";
		private const string WashSaleTag = "washSaleInd";
		private const string LocalCurrencyResponseTag = "localCurrency";
		private const string CurrencyCodeResponseTag = "code";

		//Details Tags
		private const string MarketplaceCodeTag = "marketPlaceCode";
		private const string DisplayQtyTag = "displayQty";
		private const string DiscretionaryAmtTag = "discretionaryAmt";
		private const string PeggingIndTag = "peggingInd";
		private const string HiddenOrderIndTag = "hiddenOrderInd";
		private const string QuantityTag = "displayTradeQty";
		private const string DisplayGtcExpirationTimeTag = "displayGtcExpirationTime";
		private const string DisplayGtcExpirationDateTag = "displayGtcExpirationDate";
		private const string DisplayMostRecentDateTag = "displayMostRecentDate";

		/// <summary>
		/// Formatting tokens; the bold markers are literal HTML tags kept as text, and the
		/// single-letter Yes/No values hold flag values.
		/// </summary>
		private const string OptionPrefix = "-";
		private const string ConditionalSuffix = ":";
		private const string BoldStart = "<b>";
		private const string BoldEnd = "</b>";
		/// <summary>
		/// With this pattern a date renders as eight digits, year then month then day, with no
		/// separators.
		/// </summary>
		private const string DatePattern = "yyyyMMdd";
		/// <summary>
		/// A 24-hour timestamp of 19 characters, such as year-month-day followed by
		/// hours:minutes:seconds.
		/// </summary>
		private const string DateTimePattern = "yyyy-MM-dd HH:mm:ss";
		private const string Yes = "Y";
		private const string No = "N";
		private const string Space = " ";
		#endregion

		#region CancelOrder
		/// <summary>
		/// Composite format string: {0} is the product id, {1} the request indicator, {2} the
		/// record count and {3} the block of order parts. The doubled braces around rt.az.lid are
		/// escapes, so formatting leaves single braces after the dollar sign. The tabs, CRLFs and
		/// trailing spaces are part of the literal and are sent as written.
		/// </summary>
		private const string CancelOrderRequestTemplate = "<?xml version='1.0'?>\r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<PSLORDX_REQUEST>\r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<PSL_VIEW>PSLORDX.VIEW</PSL_VIEW>\r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>\r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<PRODUCT_ID>{0}</PRODUCT_ID>\r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<REQUEST_IND>{1}</REQUEST_IND>\r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<REC_COUNT>{2}</REC_COUNT>\r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t{3}" +
																											"                                              \r\n" +
																											"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</PSLORDX_REQUEST>";

		/// <summary>
		/// One order/account pair per use. {0} fills both SUBSCR attributes so the order number
		/// ({1}) and account number ({2}) share an index. For index 1, order A and account B, both
		/// elements carry SUBSCR='[1]'.
		/// </summary>
		private const string CancelOrderRequestPart = "<ORDER_NUM SUBSCR='[{0}]'>{1}</ORDER_NUM>\r\n" +
																									"\t\t\t\t\t\t\t\t\t\t\t\t\t\t<ACCT_NUM SUBSCR='[{0}]'>{2}</ACCT_NUM>";

		/// <summary>
		/// Element names in the cancel response, kept in the uppercase form used by the request
		/// template.
		/// </summary>
		private const string CancelOrderResponseTag = "CANCEL_ORDER_RESPONSE";
		private const string CancelDataTag = "CANCEL_DATA";
		private const string TransStatusTag = "TRANS_STATUS";
		private const string TransErrorSeverityTag = "TRANS_ERROR_SEVERITY";
		private const string TransErrorTextTag = "TRANS_ERROR_TEXT";
		private const string OrderNumTag = "ORDER_NUM";
		private const string AccountNumTag = "ACCT_NUM";
		private const string ResponseIndTag = "RESPONSE_IND";
		#endregion

		private ILog _logger;
		/// <summary>
		/// String-keyed index of cached orders, created empty alongside _ordersList in the
		/// constructor.
		/// </summary>
		private Dictionary<string, OrderStatus> _ordersDictionary;
		/// <summary>
		/// Mutable backing store for the order cache. Adding or removing items raises
		/// collection-changed notifications that pass through the read-only wrapper.
		/// </summary>
		private ObservableCollection<OrderStatus> _ordersList;
		/// <summary>
		/// Wraps _ordersList, so callers of the summary Execute see later changes but cannot modify
		/// the list. Execute hands out this same instance every time.
		/// </summary>
		private ReadOnlyObservableCollection<OrderStatus> _readOnlyOrdersList;

		[ImportingConstructor]
		public OrderService([Import] IConfiguration configuration, [Import] ILog logger) : base(configuration, logger)
		{
			_logger = logger;
			// The collections are created before the subscriptions below, so a message that
			// arrives right after subscribing finds them initialized.
			_ordersDictionary = new Dictionary<string, OrderStatus>();
			_ordersList = new ObservableCollection<OrderStatus>();
			_readOnlyOrdersList = new ReadOnlyObservableCollection<OrderStatus>(_ordersList);

			if (this != null)
				this.Subscribe();

			// The type check drops null subjects and any state that is not an Alert. The lock
			// serializes alert handling with Execute and with the wrapped HTTP callbacks.
			MessagingService<OrderAlertSubject>.Instance.Subscribe(subject =>
			{
				lock (this)
				{
					if (subject != null && subject.State != null && subject.State is Alert)
						OnProcessOrderAlert(subject.State as Alert);
				}
			});

			MessagingService<TradeAlertSubject>.Instance.Subscribe(subject =>
			{
				lock (this)
				{
					if (subject != null && subject.State != null && subject.State is Alert)
						OnProcessTradeAlert(subject.State as Alert);
				}
			});

			// Internal trade messages carry a Trade rather than an Alert, so this filter differs
			// from the two above.
			MessagingService<InternalTradeAlertSubject>.Instance.Subscribe(subject =>
			{
				lock (this)
				{
					if (subject != null && subject.State != null && subject.State is Trade)
						OnTradeComplete(subject.State as Trade);
				}
			});

			// Any non-null calendar state triggers a refresh, whatever its value.
			MessagingService<CalendarStateSubject>.Instance.Subscribe(subject =>
			{
				lock (this)
				{
					if (subject != null && subject.State != null)
					{
						// The empty account number is passed straight through as the ACCNUM
						// parameter when the refresh reaches the backend. A force-update flag is
						// not set, so whether a fetch happens depends on the cached count for that
						// account.
						var request = new OrderRequest
						{
							AccountNumber = string.Empty,
							OrderRequestType = RequestType.OrderStatus
						};

						// Invoked while this instance's lock is held. Monitor locks are reentrant,
						// so if Invoke calls back into Execute on the same thread, the nested
						// lock(this) there does not deadlock.
						new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(request)
						.Invoke(this);
					}
				}
			});
		}
		/// <summary>
		/// Resolved by MEF on first access of Value rather than at construction, so the constructor
		/// never touches it.
		/// </summary>
		[Import]
		public Lazy<SessionModel> SessionModel { get; set; }

		/// <summary>
		/// Each read goes through the Lazy, so the first read forces the session model to be
		/// created.
		/// </summary>
		public DateTime CurrentDate => SessionModel.Value.DratefenTime.Value;

		/// <summary>
		/// Gets the list of order statuses for the given account number
		/// </summary>
		/// <param name="request">
		/// The request containing the account number
		/// </param>
		public void Execute(Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> request)
		{
			Logger.Info(MethodBase.GetCurrentMethod(), "In execute for summary request");
			lock (this)
			{
				int orderCount = 0;
				// Decides between a backend fetch and an immediate reply. With 0 cached orders, or
				// with IsForceUpdate set, the request goes to the backend. With 3 cached orders
				// and no force flag, it completes at once from the cache.
				orderCount = GetAccountOrderCount(request.RequestParams.AccountNumber);
				if (request.RequestParams.IsForceUpdate || orderCount == 0)
				{
					// Query parameters for the backend call; only the account number is sent,
					// under the key ACCNUM.
					var dictionary = new Dictionary<string, object>();
					dictionary.Add("ACCNUM", request.RequestParams.AccountNumber);

					// Call to Backend service to get Summary Data
					Update(_endpoints["OrderStatusEndpoint"], request, dictionary, GetShuntedAction<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(ProcessOrderStatusAsync), GetShuntedAction<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(HandleOrdersStatusExceptionAsync));
					Logger.Info(MethodBase.GetCurrentMethod(), "Order Summary request made");
				}
				else
				{
					// The cached path completes synchronously inside the lock. It returns the
					// whole shared read-only list with status Success, not a per-account copy.
					request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>(null)
					{
						Status = ResponseStatusCode.Success,
						Response = _readOnlyOrdersList,
					});

				}
			}
		}

		/// <summary>
		/// Gets the order details for the given order number and account number
		/// </summary>
		/// <param name="request">
		/// The request containing the account number and the order number
		/// </param>
		public void Execute(Request<OrderRequest, ResponseWrapper<bool>> request)
		{
			Logger.Info(MethodBase.GetCurrentMethod(), "In execute for details request");
			lock (this)
			{
				// Looked up once before dispatch and passed to the tax-lot, currency-exchange and
				// default handlers; the trailing-price handler does not receive it.
				var orderStatus = GetOrderStatus(request.RequestParams.AccountNumber, request.RequestParams.OrderNumber);
				var orderRequest = request.RequestParams;
				var requestType = orderRequest.OrderRequestType;

				// Any request type other than the three tested here, including OrderStatus, falls
				// through to ExecuteDefaultRequest.
				if (requestType == RequestType.TaxLotStatus)
				{
					ExecuteTaxLotRequest(request, orderStatus, orderRequest);
				}
				else if (requestType == RequestType.CurrencyExchange)
				{
					ExecuteCurrencyExchangeRequest(request, orderStatus, orderRequest);
				}
				else if (requestType == RequestType.TrailingPrice)
				{
					ExecuteTrailingPriceRequest(request, orderRequest);
				}
				else
				{
					ExecuteDefaultRequest(request, orderStatus, orderRequest);
				}
			}
		}

		private List<string> _requestsOutOrderNumList = new List<string>();
		//Use the new Namespaces in the xml parsing and call methods to make the code and paths generic to access the Variable Tags(data)
		XNamespace TaxLotNamespace = "http://xmlns.tellevex.com/ralrivik/at/trade/2011/08";
		/// <summary>
		/// XNamespace converts implicitly from string. Combining one with a tag name via + gives a
		/// namespace-qualified XName, so a bare tag name will not match elements that live in these
		/// namespaces.
		/// </summary>
		XNamespace CurrencyNamespace = "http://xmlns.tellevex.com/ralrivik/at/order/2009/11";
		XNamespace OrderStatusNamespace = "http://xmlns.tellevex.com/ralrivik/at/orderstatus/2009/11";
		XNamespace PositionsNamespace = "http://xmlns.tellevex.com/ralrivik/at/cdm/positions/2009/11";
		XNamespace DetailsNamespace = "http://xmlns.tellevex.com/ralrivik/at/orderdetails/2009/11";

		/// <summary>
		/// Wraps an HTTP completion handler so it runs inside lock(this). Callbacks that arrive on
		/// other threads then cannot interleave with Execute or the message handlers while the
		/// cache is being updated. The type parameters pass through unchanged, so one helper serves
		/// every request/response pairing used with Update.
		/// </summary>
		private BaseHttpService.AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<BaseHttpService.HttpServiceContext<P, R>> action)
		{
			return new BaseHttpService.AsyncResponseCallback<P, R>((BaseHttpService.HttpServiceContext<P, R> context) =>
			{
				lock (this)
				{
					action(context);
				}
			});
		}

	}
}
