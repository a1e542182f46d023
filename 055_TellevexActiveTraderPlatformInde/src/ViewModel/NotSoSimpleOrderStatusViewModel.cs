/*
 * Drives the orders view through two chained service calls. The constructor takes its commands
 * from the container, marks itself busy and requests the accounts. The accounts callback stores
 * them and only then requests order statuses. The orders callback stores those and builds the row
 * data. Each callback continues even when its payload is null, so a missing account list never
 * stops orders from being requested and rows from being built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.PAL;
using Microsoft.Windows;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// The Orders tool's view model: one shared instance (the tool opens once), filled with the
    /// accounts and then every account's orders, its commands those the container exports.
    /// </summary>
    [Export(typeof(IOrderStatusViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class NotSoSimpleOrderStatusViewModel : BaseOrderStatusViewModel
    {
        /// <summary>
        /// Kept in a field because the order request is sent from the accounts callback, after the
        /// constructor has returned; the account service is used only inside the constructor, so it
        /// is not stored.
        /// </summary>
        private readonly IOrderService _orderService;

        /// <summary>
        /// MEF calls this constructor and fills every parameter from its exports. The cancel view
        /// model comes wrapped in Lazy, so it is only created on the first access to Value, which
        /// is the first time the cancel command executes.
        /// </summary>
        [ImportingConstructor]
        public NotSoSimpleOrderStatusViewModel(IOrderService orderService, IAccountService accountService,
            Lazy<ICancelOrderViewModel> cancelOrderViewModel, ILoadOrderColumnsCommand loadColumnsCommand,
            ILoadOrderDetailsCommand loadDetailsCommand, IShowHideColumnsCommand showHideColumnsCommand,
            ISaveOrderPreferencesCommand savePreferencesCommand, IOrderStatusSortingCommand orderStatusSortingCommand,
            IRowDetailsVisibilityChangedCommand rowDetailsVisibilityChangedCommand, IReplaceOrderCommand replaceOrderCommand)
        {
            // The injected commands are assigned unchanged to properties the view can bind to;
            // this class adds no logic around them, so changing their behaviour means changing the
            // exported implementations.
            _orderService = orderService;
            LoadColumnsCommand = loadColumnsCommand;
            LoadDetailsCommand = loadDetailsCommand;
            ShowHideColumnsCommand = showHideColumnsCommand;
            SavePreferencesCommand = savePreferencesCommand;
            OrderStatusSortingCommand = orderStatusSortingCommand;
            RowDetailsVisibilityChangedCommand = rowDetailsVisibilityChangedCommand;
            ReplaceOrderCommand = replaceOrderCommand;
            // The order of the row goes to the cancel flow, preview first.
            CancelOrderCommand = new RelayCommand<OrderStatusItemData>(item => cancelOrderViewModel.Value.CancelOrders(new List<OrderStatusItemData> { item }),
                item => item != null && item.DisplayCancel);

            // Set before the account request goes out, so the busy state is already on when the
            // first response arrives.
            IsBusyLoadingOrders = true;
            // The account request carries a null input and names OnAccountsComplete as its
            // callback; Invoke hands it to the account service. The order request is not sent
            // here, because it must follow the account response.
            new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(null, OnAccountsComplete).Invoke(accountService);
        }

        /// <summary>
        /// Bound per row with the row's item as parameter. The can-execute test disables it for a
        /// null item or one whose DisplayCancel is false. For example, a row whose item has
        /// DisplayCancel true enables the command, and executing it sends a one-element list
        /// holding only that item.
        /// </summary>
        public ICommand CancelOrderCommand { get; private set; }

        /// <summary>
        /// The accounts come first, so that every order item finds its account; then the orders of
        /// all accounts.
        /// </summary>
        private void OnAccountsComplete(Response<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> response)
        {
            // A null payload only skips storing the accounts; the order request below is sent
            // either way, so orders can still load with no account collection set.
            if (response.Result.Response != null)
            {
                SetAccountCollection(response.Result.Response);
            }

            // The request carries an empty account number and the OrderStatus request type. It
            // goes to the order service stored by the constructor, with OnOrdersComplete as its
            // callback, which completes the chain.
            var request = new OrderRequest { AccountNumber = string.Empty, OrderRequestType = RequestType.OrderStatus };
            new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(request, OnOrdersComplete).Invoke(_orderService);
        }

        private void OnOrdersComplete(Response<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> response)
        {
            // As with accounts, a null payload leaves the order collection unset, yet row building
            // below still runs.
            if (response.Result.Response != null)
            {
                SetOrderStatusCollection(response.Result.Response);
            }

            // Runs last, after both callbacks have stored whatever payloads arrived. Rows are
            // therefore built only once the accounts step has finished, never before it.
            InitializeOrderStatusItemData();
        }

        # region Private Members

        /// <summary>
        /// These tag strings are private compile-time constants, so they are visible only inside
        /// this class, including its other partial declarations; renaming or changing one only
        /// needs checking within the class.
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

        /// <summary>
        /// Held as text, so any comparison with it is a string comparison and not a numeric one.
        /// </summary>
        private const string InstrumentTypeOption = "8";

        /// <summary>
        /// Fixed one-character markers kept as constants, so every use shares the same text.
        /// </summary>
        private const string OptionPrefix = "-";
        private const string ConditionalSuffix = ":";

        /// <summary>
        /// A literal markup pair: text wrapped as BoldStart + text + BoldEnd turns "Buy" into
        /// "&lt;b&gt;Buy&lt;/b&gt;". Both halves must be used together, or the markup stays
        /// unbalanced.
        /// </summary>
        private const string BoldStart = "<b>";
        private const string BoldEnd = "</b>";

        private const string ExecutionsTag = "executions";
        private const string ExecDateTag = "execDate";
        private const string ExecTimeTag = "execTime";
        private const string PriceTag = "price";
        private const string ExecSharesTag = "execShares";
        private const string ExecTotalTag = "execGrossAmount";
        private const string ValueTag = "value";
        private const string ExecCountAttrTag = "id";
        /// <summary>
        /// DatePattern yields eight digits with no separators. DateTimePattern uses 24-hour HH, so
        /// three in the afternoon appears as 15 and no AM/PM marker is needed.
        /// </summary>
        private const string DatePattern = "yyyyMMdd";
        private const string DateTimePattern = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Single-letter flag values used as text; a comparison against "Y" or "N" is
        /// case-sensitive under ordinal string equality, so "y" would not match.
        /// </summary>
        private const string Yes = "Y";
        private const string No = "N";
        private const string Space = " ";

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

        private const string EntitlementInfoTag = "entitlementInfo";
        private const string AtpEntitlementTag = "ATP";
        private const string OTPEntitlementTag = "mloInd";
        private const string WLPEntitlementTag = "wealthLab";
        private const string DTEntitlementTag = "dtEnabled";
        private const string DTOptedInTag = "dtOptedIn";

        private const string TimeAndSalesTag = "timeAndSales";
        private const string AccountTag = "account";
        private const string AccountNameTag = "accountName";
        private const string NumberTag = "number";
        private const string OLTXTypeTag = "OLTXType";
        private const string NetWorthTag = "netWorth";
        private const string AcctAuthIndTag = "acctAuthInd";
        private const string IsTradableTag = "tradable";

        private const string IsHiddenTag = "isHidden";

        private const string AccountSpreadIndicatorTag = "acctSpreadIndicator";
        private const string MultiCurrencyIndicatorTag = "multiCurrencyIndicator";
        private const string AccountIndicatorsTag = "accountIndicators";

        private const string MarginAgreeTag = "isMarginAgreementSigned";
        private const string OptionAgreeTag = "isOptionAgreementOnFile";
        private const string IsCITTag = "CIT";
        private const string OptionLevelTag = "optionLevel";

        private const string TimestampValTag = "timestamp";
        private const string MslaIndicatorTag = "mslaIndicator";

        /// <summary>
        /// Holds account objects as a List.
        /// </summary>
        private List<Account> accounts;

        /// <summary>
        /// A string-keyed lookup of orders. As a Dictionary it keeps at most one order per key, its
        /// indexer throws for a missing key, and Add throws for a duplicate one.
        /// </summary>
        private Dictionary<string, OrderStatus> _ordersDictionary;

        /// <summary>
        /// A changeable order list whose ObservableCollection type raises change notifications on
        /// every add, remove or replace, so bound views update without being reset.
        /// </summary>
        private ObservableCollection<OrderStatus> _ordersList;

        /// <summary>
        /// A ReadOnlyObservableCollection is a read-only view over an ObservableCollection. It
        /// relays that collection's change notifications but refuses edits from whoever holds it.
        /// </summary>
        private ReadOnlyObservableCollection<OrderStatus> _readOnlyOrdersList;

        # endregion

    }
}
