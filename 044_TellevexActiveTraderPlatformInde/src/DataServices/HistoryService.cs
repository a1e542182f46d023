/*
 * Serves an account's transaction history from an in-process cache that is filled asynchronously
 * from a paged XML pass-through service. Execute returns the cache entries at once. When an entry
 * is neither Completed nor InFlight, UpdateHistory sends a request whose callback parses the XML
 * with GetHistoryList, adds the records through UpdateHistoryCache and asks for the next older
 * page until the range is covered. Failures go through ProcessError, which retries and in the end
 * marks entries HasError. History alerts collect account numbers and, after a short timer, mark
 * those accounts' same-day entries Dirty so that the next Execute fetches again.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Globalization;    
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;    
    using Abstractions;    
    using BusinessObjects;
    using MessageSubject;    
    using Kali.Common.Abstractions;
    using Kali.Common.Services;
    using Kali.Common.Util;
    using Extensions;

    /// <summary>
    /// Shared MEF export holding one history cache for the whole process. Cache entries are keyed
    /// per account: one for each from/to range, and one date-less key for same-day records. Every
    /// cache read and write happens under lock(this); the alert timer takes it inside its own lock.
    /// </summary>
    [Export(typeof(IHistoryService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryService : BaseHttpService, IHistoryService
    {
        /// <summary>
        /// Base text of the check-paid description. GetHistoryDescription appends the check number
        /// when it can read one from the service text.
        /// </summary>
        private const string CheckPaid = "Check paid";
        /// <summary>
        /// Format for FROM_DATE, TO_DATE and the record dates, used both when writing the request
        /// and when parsing the response.
        /// </summary>
        private const string DateFormat = "yyyyMMdd";
        private const string DateTimeFormat = "yyyyMMddHHmm";
        /// <summary>
        /// Generic message stored on a failed entry; it is also returned to the caller when Execute
        /// itself throws.
        /// </summary>
        private const string ErrorMsg = "We encountered an error when retrieving your records. Please try again.";
        /// <summary>
        /// Used when PSL_RESPONSE carries a PSL_MESSAGE_ID equal to TimeoutMsgId. That check runs
        /// before STATUS is looked at.
        /// </summary>
        private const string TimeOutErrorMsg = "Your search has timed out.  Please use the filters to narrow down your results.";
        private const string ShadosuiteUnavailableErrorMsg = "Multicurrency transactions not available.";
        /// <summary>
        /// Message used for transport-level failures reported through
        /// HandleAccountHistoryExceptionAsync.
        /// </summary>
        private const string HistoryUnavailableErrorMsg = "History is temporarily unavailable. Please try again later.";
        /// <summary>
        /// Asset category for foreign cash. Such records take price, fees, commission, net,
        /// currency and quantity from the foreign-currency fields instead of the usual ones.
        /// </summary>
        private const string AssetCategoryForeignCash = "11";
        /// <summary>
        /// Option records get a display symbol prefixed with a hyphen and also carry option type,
        /// expiry and strike.
        /// </summary>
        private const string AssetCategoryOption = "03";
        private const string AssetCategoryForeignSecurities = "12";
        private const string AssetCategoryForeignOption = "13";
        private const string AssetCategoryForeignDebt = "14";
        /// <summary>
        /// Fallback for a blank CURRENCY_CODE on any record that is not foreign cash.
        /// </summary>
        private const string USDCurrencyCode = "USD";
        /// <summary>
        /// Two fixed decimals with group separators, used for fees, commission, net and interest.
        /// For example, 1234.5 gives 1,234.50 under a culture with comma grouping and a point
        /// decimal.
        /// </summary>
        private const string NUMFORM_CS_2DP = "#,0.00";
        private const string NUMFORM_CS_2_3DP = "#,0.00#";
        /// <summary>
        /// Two to four decimals, used for price. For example, 12.3 gives 12.30 and 12.34567 gives
        /// 12.3457.
        /// </summary>
        private const string NUMFORM_CS_2_4DP = "#,0.00##";
        /// <summary>
        /// Number of retries allowed after a page's first attempt. ProcessError compares RetryCount
        /// against it.
        /// </summary>
        private const int MaxRetryAttempts = 2;
        /// <summary>
        /// Default currency-symbol string for records without CURRENCY_SYMBOL. GetCurrencySymbol
        /// turns its comma-separated integers into characters.
        /// </summary>
        private const string USDCurrencyCodeNumber = "36";

        #region Request template

        /// <summary>
        /// STATUS error code meaning the range holds no records. The request then completes with
        /// nothing new added.
        /// </summary>
        private const string ErrCodeNoRecordsFound = "009725";
        private const string ErrCodeSuccess = "000000";
        /// <summary>
        /// Shares its value with ErrCodeInterfaceError, so a response carrying this code is parsed
        /// as a success.
        /// </summary>
        private const string ErrCodeSucessWithWarning = "009403";
        private const string ErrCodeInterfaceError = "009403";
        private const string ErrCodeAccessError = "009701";
        private const string ErrCodeUnableToInvoke = "009714";
        
        /// <summary>
        /// Together with ErrCodeAccessError and ErrCodeUnableToInvoke, this code under severity E
        /// or W shows the generic ErrorMsg instead of the ERROR_TEXT the service sent.
        /// </summary>
        private const string ErrCodeShadosuiteUnavailable = "010434";       
        private const string TimeoutMsgId = "144";
        private const string PslResponseTag = "PSL_RESPONSE";
        private const string PslMessageIdTag = "PSL_MESSAGE_ID";
        /// <summary>
        /// All-zero date the service sends for an absent date. GetDate returns null for it.
        /// </summary>
        private const string ErrDateValue = "00000000";
            
        #endregion

        #region Response template
        
        /// <summary>
        /// Children of STATUS, read only after ParseMauiStatus reports an error, to choose the
        /// message passed to ProcessError.
        /// </summary>
        private const string ErrorTextTag = "ERROR_TEXT";
        private const string ErrorSeverityTag = "ERROR_SEVERITY";
        private const string ErrorCodeTag = "ERROR_CODE";
        private const string StatusTag = "STATUS";
        /// <summary>
        /// Each response is read from its first BROKERAGE_HISTORY_RESPONSE. That element's
        /// FROM_DATE and TO_DATE bound the page and drive paging.
        /// </summary>
        private const string BrokerageHistoryResponseTag = "BROKERAGE_HISTORY_RESPONSE";

        private const string FromDateTag = "FROM_DATE";
        private const string ToDateTag = "TO_DATE";

        /// <summary>
        /// ACCOUNT_SUMMARY holds the account number and its BROKERAGE_HISTORY records.
        /// UpdateHistoryCache uses only the first summary in a page.
        /// </summary>
        private const string AccountSummaryTag = "ACCOUNT_SUMMARY";
        private const string AcctNumTag = "ACCT_NUM";
        private const string AcctCntTag = "ACCT_CNT";
        private const string AcctErrorCodeTag = "ACCT_ERROR_CODE";
        private const string AcctLevelTag = "ACCT_LEVEL";
        private const string McEntitlementTag = "MC_ENTITLEMENT";

        private const string HistoryCntTag = "HISTORY_CNT";
        /// <summary>
        /// Each BROKERAGE_HISTORY element becomes one History in GetHistoryList.
        /// </summary>
        private const string BrokerageHistoryTag = "BROKERAGE_HISTORY";

        /// <summary>
        /// A SHADOW_IND value of S marks a same-day record, which goes to the date-less cache key.
        /// </summary>
        private const string ShadowIndTag = "SHADOW_IND";
        private const string BasketNameTag = "BASKET_NAME";
        private const string ActionIndTag = "ACTION_IND";
        private const string CancelXrefTag = "CANCEL_XREF";
        private const string AcctTypeTag = "ACCT_TYPE";
        private const string TransDataSrcTag = "TRANS_DATA_SRC";
        private const string CollateralIndTag = "COLLATERAL_IND";
        private const string AdviceIndTag = "ADVICE_IND";

        /// <summary>
        /// Amount fields. Foreign-cash records read EXCHANGE_RATE, the USDE_ fields and FX_QUANTITY
        /// instead of price, fees, commission and net.
        /// </summary>
        private const string TransactionAmountsTag = "TRANSACTION_AMOUNTS";
        private const string TransQtyTag = "TRANS_QTY";
        private const string TransPriceTag = "TRANS_PRICE";
        private const string TransFeesTag = "TRANS_FEES";
        private const string TransCommissionTag = "TRANS_COMMISSION";
        private const string TransInterestTag = "TRANS_INTEREST";
        private const string TransPrincipleTag = "TRANS_PRINCIPLE";
        private const string TransCurrencyCodeTag = "CURRENCY_CODE";
        private const string TransNetTag = "TRANS_NET";

        /// <summary>
        /// KEY_CODE followed by MNEMONIC_CODE forms the code GetHistoryDescription looks up. For
        /// example, 10 and SLD give 10SLD.
        /// </summary>
        private const string TransactionDescriptionTag = "TRANSACTION_DESCRIPTION";
        private const string TransNumTag = "TRANS_NUM";
        private const string TransTypeTag = "TRANS_TYPE";
        private const string TransDescCodeTag = "TRANS_DESC_CODE";
        private const string TransDescTag = "TRANS_DESC";
        private const string TransCategoryTag = "TRANS_CATEGORY";
        private const string TransSubcategoryTag = "TRANS_SUBCATEGORY";
        private const string TransRefNumTag = "TRANS_REF_NUM";
        private const string TransBatchIdTag = "TRANS_BATCH_ID";
        private const string TransKeyCodeTag = "KEY_CODE";
        private const string TransMnemonicCodeTag = "MNEMONIC_CODE";

        /// <summary>
        /// Trade and settlement dates in yyyyMMdd. The trade date also sets the end of the next
        /// page request.
        /// </summary>
        private const string HistoryDatesTag = "HISTORY_DATES";
        private const string SettlementDateTag = "SETTLEMENT_DATE";
        private const string TradeDateTag = "TRADE_DATE";
        private const string DownloadDateTimeTag = "DOWNLOAD_DATE_TIME";
        private const string RunDateTag = "RUN_DATE";

        private const string SecurityTag = "SECURITY";
        private const string CusipTag = "CUSIP";
        private const string SymbolTag = "SYMBOL";
        private const string ISINTag = "ISIN";
        private const string OptionTypeTag = "OPT_TYPE";
        private const string OptionExpirationDateTag = "OPT_EXPIRE_DATE";
        private const string OptionStrikePriceTag = "OPT_STRIKE_PRICE";
        private const string SEDOLTag = "SEDOL";
        private const string AssetCategoryTag = "ASSET_CATEGORY";
        private const string SecTypeTag = "SEC_TYPE";
        private const string FloorTradingSymbolTag = "FLOOR_TRADING_SYMBOL";
        private const string SecDescTag = "SEC_DESC";
        private const string SecTypeCodeTag = "SEC_TYPE_CODE";
        private const string FixedIncomeCouponRateTag = "FIXED_INCOME_COUPON_RATE";
        private const string ScCodeIdTag = "SC_CODE_ID";
        private const string FedTaxStatIndTag = "FED_TAX_STAT_IND";
        /// <summary>
        /// The FX_ and CURRENCY_ fields are read from the history element itself, not from its
        /// SECURITY block.
        /// </summary>
        private const string ForeignCurrencyCodeTag = "FX_CURRENCY_CD";
        private const string ForeignCurrencyNameTag = "FX_CURRENCY_NAME";
        private const string ForeignCurrencySymbolTag = "FX_CURRENCY_SYMBOL";
        private const string CurrencySymbolTag = "CURRENCY_SYMBOL";
        private const string CurrencyNameTag = "CURRENCY_NAME";
        private const string ExchangeRateTag = "EXCHANGE_RATE";
        private const string ForeignQuantityTag = "FX_QUANTITY";
        private const string USDETransCommissionTag = "USDE_TRANS_COMMISSION";
        private const string USDETransFeesTag = "USDE_TRANS_FEES";
        #endregion

        /// <summary>
        /// string.Format template with these slots: {0} product code, {1} account, {2} and {3} from
        /// and to dates, {4} INTRA_DAY flag, {5} page size, {6} core suppression flag. The doubled
        /// braces escape Format, so the output holds the literal ${rt.az.lid} in REQUESTOR_ID.
        /// </summary>
        private const string REQUEST_HISTORY_XML_TEMPLATE = 
                                                            @"<?xml version='1.0'?>
                                                            <PSL04XD_REQUEST>
                                                                    <PSL_VIEW>PSL04XD.VIEW</PSL_VIEW>
                                                                    <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                                    <REG_REP_SEC></REG_REP_SEC>   
                                                                    <PRODUCT_ID>{0}</PRODUCT_ID>
                                                                    <ACCT_CNT>1</ACCT_CNT>   
                                                                    <ACCT_NUM SUBSCR='[0]'>{1}</ACCT_NUM>
                                                                    <FROM_DATE>{2}</FROM_DATE>
                                                                    <TO_DATE>{3}</TO_DATE>
                                                                    <INTRA_DAY>{4}</INTRA_DAY>
                                                                    <NUM_ENTRIES_RETURNED>{5}</NUM_ENTRIES_RETURNED>
                                                                    <NUM_ENTRIES_QUANTIFIER>2</NUM_ENTRIES_QUANTIFIER>
                                                                    <CURRENCY_IND>Y</CURRENCY_IND>
                                                                    <SUPPRESS_CORE_IND>{6}</SUPPRESS_CORE_IND>
                                                            </PSL04XD_REQUEST>";

        private ILog _logger;
        /// <summary>
        /// Page size sent as NUM_ENTRIES_RETURNED. The HistoryService configuration section can
        /// override it with the key NumEntriesReturned.
        /// </summary>
        private string _numEntriesReturned = "2000";        

        /// <summary>
        /// Keyed by account plus range, or by account alone for same-day records. The entries and
        /// their Items collections are the same objects handed to callers, so later pages appear in
        /// collections the callers already hold.
        /// </summary>
        private Dictionary<HistoryKey, HistoryCacheItem> _historyCache;

        /// <summary>
        /// Set only in the constructor from the session model. GetRequestType compares request
        /// dates against it.
        /// </summary>
        private DateTime _todayDate;
        /// <summary>
        /// Holds the caller's last setting. Each outgoing request snapshots it, and callbacks whose
        /// snapshot differs are dropped.
        /// </summary>
        private bool _showSettlementInCoreAccounts;

        /// <summary>
        /// Accounts named by history alerts since the timer was last armed, each stored once.
        /// Guarded by _alertLockObject.
        /// </summary>
        private List<string> _alertAccountNumberList = new List<string>();
        private readonly object _alertLockObject = new object();
        /// <summary>
        /// One-shot timer, created disarmed. The first alert that arrives while the list is empty
        /// arms it for two seconds.
        /// </summary>
        private Timer _dirtyStateSetterTimer;

        [Import]
        public IConfigLog ConfigLog { get; set; }
        /// <summary>
        /// Re-read on every Execute from the DATA_EXCHANGE trace mask. It gates every trace message
        /// in this class.
        /// </summary>
        private bool _isPerformanceLogEnabled;
        /// <summary>
        /// A single log object reused for each trace: its MethodInfo and Message are overwritten
        /// just before every Trace call.
        /// </summary>
        private CustomLog _customLog;
        /// <summary>
        /// Supplies the R number in trace messages and is copied into each HistoryWrapper. It
        /// advances only while tracing is on, so otherwise it stays 0.
        /// </summary>
        private int _vmRequestCount = 0;

        private SessionModel _sessionModelData { get; set; }

        [ImportingConstructor]
        public HistoryService([Import] IConfiguration configuration, 
                              [Import] ILog logger,
                              [Import] Lazy<SessionModel> sessionModelData) 
            : base(configuration, logger)
        {
            _logger = logger;
            _customLog = new CustomLog(TraceMasks.DATA_EXCHANGE);           
            
            // Optional configuration section. When it or the key is absent, the default page size
            // of 2000 stays.
            var  section = configuration.GetDictionary("HistoryService");
            if (section != null)
            {
                section.TryGetValue("NumEntriesReturned", ref _numEntriesReturned);                
            }

            // default to FALSE
            _showSettlementInCoreAccounts = false;
            // Reading Value here makes the Lazy session model load during construction. The
            // request-type day is fixed from its date at this point.
            _todayDate = sessionModelData.Value.DratefenTime.Value.Date;
            _sessionModelData = sessionModelData.Value;
            _historyCache = new Dictionary<HistoryKey, HistoryCacheItem>();
            // Due time and period are both Infinite, so nothing fires until ProcessHistoryAlert
            // arms the timer.
            _dirtyStateSetterTimer = new Timer(OnDirtyStateSetterTimerTick, this, Timeout.Infinite, Timeout.Infinite);
            // Every history alert published through the messaging service is handed to
            // ProcessHistoryAlert.
            MessagingService<HistoryAlertSubject>.Instance.Subscribe(subject => 
                                               ProcessHistoryAlert(subject));
        }

        /// <summary>
        /// Entry point for a caller. It refreshes the tracing flag, clears the whole cache when the
        /// settlement setting differs from the last call, then lets ProcessRequest answer
        /// synchronously.
        /// </summary>
        public void Execute(Request<HistoryRequest, ResponseWrapper<HistoryResponse>> request)
        {
            _isPerformanceLogEnabled = ConfigLog.IsMaskEnabled(TraceMasks.DATA_EXCHANGE);
            
            //Reset the cache when the core account settlement setting changes
            if (_showSettlementInCoreAccounts != request.RequestParams.ShowSettlementInCoreAccounts)
            {
                // The comparison runs outside the lock, but the clear is locked because response
                // callbacks read the cache under this same lock. Entries already handed to callers
                // stay with them but leave the cache.
                lock (this)
                {
                    _showSettlementInCoreAccounts = request.RequestParams.ShowSettlementInCoreAccounts;
                    _historyCache.Clear();
                }
            }

            if (_isPerformanceLogEnabled)
            {
                _vmRequestCount += 1;
                _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                _customLog.Message = string.Format("R{0} initiated", _vmRequestCount);
                _logger.Trace(_customLog);
            }
            
            ProcessRequest(request);            
        }

        /// <summary>
        /// Looks up or creates the cache entries the range needs and starts at most one fetch for
        /// them. It then returns those entries immediately with status Ok; their Items are filled
        /// later by the callbacks.
        /// </summary>
        private void ProcessRequest(Request<HistoryRequest, ResponseWrapper<HistoryResponse>> request)
        {
            try
            {
                HistoryRequest histRequest = request.RequestParams;
                // A from date of today gives Intraday, a to date of today gives All, and any other
                // range gives Historical.
                HistoryRequestType requestType = GetRequestType(histRequest.FromDate, histRequest.ToDate);
                
                HistoryKey historicalDataKey = null;
                HistoryKey intradayDataKey = null;

                var historicalDataItem = new HistoryResponse();
                lock (this)
                {
                    // Historical entries are keyed by account and exact from and to dates, so a
                    // different range is a separate entry with its own fetch.
                    if (requestType == HistoryRequestType.Historical || requestType == HistoryRequestType.All)
                    {
                        historicalDataKey = new HistoryKey(histRequest.AccountNumber, histRequest.FromDate, histRequest.ToDate);
                        historicalDataItem.HistoricalData = GetCacheItem(historicalDataKey);
                    }

                    if (requestType == HistoryRequestType.Intraday || requestType == HistoryRequestType.All)
                    {
                        // The same-day entry is shared by every range for this account that
                        // touches today.
                        intradayDataKey = new HistoryKey(histRequest.AccountNumber);
                        historicalDataItem.IntradayData = GetCacheItem(intradayDataKey);
                    }

                    // Any status other than Completed or InFlight, such as Dirty or HasError,
                    // triggers a fetch. A second Execute for a range that is still loading gets
                    // the same InFlight entry and sends no new request.
                    var populateHistoricalData = historicalDataItem.HistoricalData != null &&
                                                 (historicalDataItem.HistoricalData.ItemStatus !=
                                                  HistoryCacheItemStatus.Completed &&
                                                  historicalDataItem.HistoricalData.ItemStatus !=
                                                  HistoryCacheItemStatus.InFlight);
                    var populateIntradayData = historicalDataItem.IntradayData != null &&
                                               (historicalDataItem.IntradayData.ItemStatus !=
                                                HistoryCacheItemStatus.Completed &&
                                                historicalDataItem.IntradayData.ItemStatus !=
                                                HistoryCacheItemStatus.InFlight);

                    if (populateHistoricalData || populateIntradayData)
                    {
                        // One request covers both entries. For an All range, populateIntradayData
                        // decides whether INTRA_DAY is B or empty and whether UpdateHistoryCache
                        // refills the same-day list.
                        UpdateHistory(histRequest, histRequest.AccountNumber, histRequest.FromDate, histRequest.ToDate,
                                      populateIntradayData, requestType, _vmRequestCount);

                        if (historicalDataItem.HistoricalData != null)
                        {
                            // The call returns the whole range again, even when only the intraday
                            // entry asked for it, so the list is emptied rather than appended to.
                            historicalDataItem.HistoricalData.Items.Clear();
                            // Setting InFlight after UpdateHistory is safe here: the callbacks
                            // need this same lock, so none of them can change the status before
                            // this block ends.
                            historicalDataItem.HistoricalData.ItemStatus = HistoryCacheItemStatus.InFlight;
                        }

                        if (historicalDataItem.IntradayData != null)
                        {
                            historicalDataItem.IntradayData.ItemStatus = HistoryCacheItemStatus.InFlight;
                        }
                    }
                }
                // Completes outside the lock. The response holds the live cache entries, which may
                // still be empty and InFlight.
                CallInvokeComplete(request, historicalDataItem, ResponseStatusCode.Ok, string.Empty, string.Empty);                
            }
            catch (Exception)
            {                
                // Any exception here reports an error with no response object. Entries created
                // before the throw stay in the cache with whatever status they reached.
                CallInvokeComplete(request, null, ResponseStatusCode.Error, ErrorMsg, string.Empty);
            }
        }

        /// <summary>
        /// Wraps the response together with its status and messages, then completes the caller's
        /// request. Each Execute reaches it exactly once, from either the success or the catch
        /// path.
        /// </summary>
        private void CallInvokeComplete(Request<HistoryRequest, ResponseWrapper<HistoryResponse>> request, HistoryResponse response, ResponseStatusCode status, string errorMsg, string warningMsg)
        {
            var responseWrapper = new ResponseWrapper<HistoryResponse>(null);
            responseWrapper.Response = response;
            responseWrapper.Status = status;
            responseWrapper.ErrorMessage = errorMsg;
            responseWrapper.WarningMessage = warningMsg;
            request.InvokeComplete(responseWrapper);
        }

        /// <summary>
        /// Maps each BROKERAGE_HISTORY element to a History, taking the account name from the
        /// caller's request and the number from the enclosing ACCOUNT_SUMMARY. A null list yields
        /// an empty list. SingleOrDefault throws when a record holds two blocks of the same kind,
        /// and that exception reaches the catch in ProcessAccountHistoryAsync.
        /// </summary>
        private List<History> GetHistoryList(List<XElement> historyXElements, string accName, string accNumber)
        {
            var historyList = new List<History>();
            if (historyXElements != null)
            {
                foreach (var historyElement in historyXElements)
                {
                    #region Transactions
                    // Each of these blocks may be absent, giving null; the amount, description and
                    // security sections below are then skipped for the record.
                    var transactionAmounts = historyElement.Descendants(TransactionAmountsTag).SingleOrDefault();
                    var transactionDesc = historyElement.Descendants(TransactionDescriptionTag).SingleOrDefault();
                    var historyDates = historyElement.Descendants(HistoryDatesTag).SingleOrDefault();
                    var securityElement = historyElement.Descendants(SecurityTag).SingleOrDefault();
                    var history = new History();
                    history.Action = historyElement.GetElemValue(ActionIndTag);
                    history.AccountNumber = accNumber;
                    history.AccountName = accName;
                    history.BasketName = historyElement.GetElemValue(BasketNameTag);
                    // UpdateHistoryCache routes records marked S to the date-less key.
                    history.IsIntraDayRecord = historyElement.GetElemValue(ShadowIndTag).Equals("S");
                    history.Type = historyElement.GetElemValue<int>(AcctTypeTag, Convert.ToInt32);
                    // ACCT_TYPE 1, 2 and 3 map to Cash, Margin and Short; any other value gives an
                    // empty description.
                    history.TypeDescription = GetTypeDescription(history.Type);
                    
                    if (transactionDesc != null)
                    {
                        var desc = transactionDesc.GetElemValue(TransDescTag);
                        var keyCode = transactionDesc.GetElemValue(TransKeyCodeTag);
                        var mnemonicCode = transactionDesc.GetElemValue(TransMnemonicCodeTag);
                        // Key code then mnemonic, for example 39 and DIV give 39DIV, which
                        // GetHistoryDescription maps to DIVIDEND RECEIVED.
                        var code = string.Format("{0}{1}", keyCode, mnemonicCode);
                        var batchId = transactionDesc.GetElemValue(TransBatchIdTag);
                        history.Description = GetHistoryDescription(code, desc);
                        history.KeyCode = keyCode;
                        history.MnemonicCode = mnemonicCode;
                        history.Category = transactionDesc.GetElemValue(TransCategoryTag);
                        history.SubCategory = transactionDesc.GetElemValue(TransSubcategoryTag);
                        // Trade and settlement dates are read only when the description block
                        // exists. An empty, all-zero or malformed date becomes null.
                        history.TradeDate = GetDate(historyDates.GetElemValue(TradeDateTag), DateFormat);
                        history.SettlementDate = GetDate(historyDates.GetElemValue(SettlementDateTag), DateFormat);
                        // A mnemonic of JNL, or a batch id of JETSL or JETSR, marks a journal
                        // transaction.
                        history.IsJournalingTransaction = mnemonicCode.Equals("JNL")  || 
                                                          batchId.Equals("JETSL") || 
                                                          batchId.Equals("JETSR");
                    }
                    
                    var assetCategory = string.Empty;
                    var currencyCode = string.Empty;
                    var currencySymbol = string.Empty;
                    if (securityElement != null)
                    {
                        assetCategory = securityElement.GetElemValue(AssetCategoryTag);
                        var cusip = securityElement.GetElemValue(CusipTag);
                        var symbol = securityElement.GetElemValue(SymbolTag);
                        history.Cusip = cusip;
                        history.ISIN = securityElement.GetElemValue(ISINTag);
                        history.SEDOL = securityElement.GetElemValue(SEDOLTag);
                        history.SecurityCodeID = securityElement.GetElemValue(ScCodeIdTag);
                        // The symbol falls back to the CUSIP when blank.
                        history.Symbol = String.IsNullOrEmpty(symbol) ? cusip : symbol;
                        history.AssetCategory = assetCategory;
                        // Taken from the record rather than the SECURITY block, and only when a
                        // SECURITY block exists. Foreign cash replaces it with FX_CURRENCY_SYMBOL.
                        currencySymbol = historyElement.GetElemValue(CurrencySymbolTag);
                        // Foreign cash takes its symbol, currency symbol and description from the
                        // FX_ fields and shows the symbol with a trailing equals sign, so EUR
                        // becomes EUR=.
                        if (assetCategory.Equals(AssetCategoryForeignCash))
                        {
                            symbol = historyElement.GetElemValue(ForeignCurrencyCodeTag);
                            currencySymbol = historyElement.GetElemValue(ForeignCurrencySymbolTag);
                            history.Symbol = symbol;
                            history.DisplaySymbol = !string.IsNullOrEmpty(symbol) ?
                                                    string.Format("{0}=", symbol) : string.Empty;
                            history.SecurityDescription = historyElement.GetElemValue(ForeignCurrencyNameTag);
                        }
                        else if (assetCategory.Equals(AssetCategoryOption))
                        {
                            // Option display symbols get a leading hyphen, so ABC becomes -ABC; a
                            // blank symbol stays blank.
                            history.DisplaySymbol = String.IsNullOrEmpty(history.Symbol) ? 
                                                    string.Empty : string.Format("-{0}", history.Symbol);
                            history.SecurityDescription = securityElement.GetElemValue(SecDescTag);
                            history.OptionType = securityElement.GetElemValue(OptionTypeTag);
                            history.OptionExpirationDate = GetDate(securityElement.GetElemValue(OptionExpirationDateTag), DateFormat);
                            history.OptionStrikePrice = securityElement.GetElemValue(OptionStrikePriceTag);
                        }
                        else
                        {
                            // Any other category shows the symbol, or the CUSIP fallback, as it
                            // stands.
                            history.DisplaySymbol = history.Symbol;
                            history.SecurityDescription = securityElement.GetElemValue(SecDescTag);
                        }                                                
                    }

                    var currencyDisplaySymbol = String.Empty;
                    if (transactionAmounts != null)
                    {
                        // A record with no currency symbol, including one without a SECURITY
                        // block, falls back to USDCurrencyCodeNumber.
                        if (String.IsNullOrEmpty(currencySymbol))
                        {
                            currencySymbol= USDCurrencyCodeNumber; 
                        }

                        if (!String.IsNullOrEmpty(currencySymbol))
                        {
                            currencyDisplaySymbol = GetCurrencySymbol(currencySymbol);
                        }
                       
                        // Quantity, interest and principle are read the same way for every
                        // category; the foreign-cash branch below overwrites quantity afterwards.
                        history.Quantity = transactionAmounts.GetElemValue<double>(TransQtyTag, Convert.ToDouble);
                        history.Interest = transactionAmounts.GetElemValue<double>(TransInterestTag, Convert.ToDouble);
                        history.Principle = transactionAmounts.GetElemValue<double>(TransPrincipleTag, Convert.ToDouble);
                        history.Currency = transactionAmounts.GetElemValue(TransCurrencyCodeTag);
                        // Foreign cash reads the exchange rate as price, the USDE fees and
                        // commission, and the foreign quantity as net.
                        if (assetCategory.Equals(AssetCategoryForeignCash))
                        {                                                        
                            history.Price = transactionAmounts.GetElemValue<double>(ExchangeRateTag, Convert.ToDouble);
                            history.Fees = transactionAmounts.GetElemValue<double>(USDETransFeesTag, Convert.ToDouble);
                            history.Commission = transactionAmounts.GetElemValue<double>(USDETransCommissionTag, Convert.ToDouble);
                            history.Net = transactionAmounts.GetElemValue<double>(ForeignQuantityTag, Convert.ToDouble);                            
                            // Built before Currency and Quantity are overwritten, so it names the
                            // original quantity and currency. For example, description BOUGHT,
                            // quantity 100, currency USD and symbol EUR give BOUGHT 100 USD FOR
                            // EUR.
                            history.Description = String.Format("{0} {1} {2} FOR {3}", history.Description, 
                                                                                       history.Quantity, 
                                                                                       history.Currency, 
                                                                                       history.Symbol);  
                          
                            // update all values that we need to use foreign currency
                            history.Currency = historyElement.GetElemValue(ForeignCurrencyCodeTag); 
                            // From here on, Quantity and Net both hold the FX_QUANTITY value.
                            history.Quantity = transactionAmounts.GetElemValue<double>(ForeignQuantityTag, Convert.ToDouble);                            
                        }
                        else
                        {
                            // Every other category uses the plain price, fees, commission and net
                            // fields.
                            history.Price = transactionAmounts.GetElemValue<double>(TransPriceTag, Convert.ToDouble);
                            history.Fees = transactionAmounts.GetElemValue<double>(TransFeesTag, Convert.ToDouble);
                            history.Commission = transactionAmounts.GetElemValue<double>(TransCommissionTag, Convert.ToDouble);
                            history.Net = transactionAmounts.GetElemValue<double>(TransNetTag, Convert.ToDouble);

                            // this is to fix blank currency code
                            if (string.IsNullOrEmpty(history.Currency))
                            {
                                history.Currency = USDCurrencyCode;
                            }                          
                        }
                        
                        // The display strings put the currency characters first and format numbers
                        // with the current culture. For example, price 12.34567 gives 12.3457, and
                        // net 1234.5 gives 1,234.50 under comma grouping.
                        history.DisplayPrice = string.Format(@"{0}{1}", currencyDisplaySymbol, 
                                                            history.Price.ToString(NUMFORM_CS_2_4DP));
                        history.DisplayFees = string.Format(@"{0}{1}", currencyDisplaySymbol, 
                                                            history.Fees.ToString(NUMFORM_CS_2DP));
                        history.DisplayCommission = string.Format(@"{0}{1}", currencyDisplaySymbol, 
                                                                  history.Commission.ToString(NUMFORM_CS_2DP));
                        history.DisplayNet = string.Format(@"{0}{1}", currencyDisplaySymbol, 
                                                           history.Net.ToString(NUMFORM_CS_2DP));
                        history.DisplayInterest = string.Format(@"{0}{1}", currencyDisplaySymbol,
                                                                history.Interest.ToString(NUMFORM_CS_2DP));                                                                                
                    }
                    // A record is added even when all three blocks are missing, carrying only the
                    // fields read from the history element itself.
                    historyList.Add(history);
                    #endregion
                }                                                    
            }         
            return historyList; 
        }

        /// <summary>
        /// Maps a combined key and mnemonic code to a fixed description. Unknown codes keep the
        /// service text with each whitespace run collapsed to one space, so CASH   IN becomes CASH
        /// IN.
        /// </summary>
        private string GetHistoryDescription(string code, string defaultDesc)
        {
            var description = string.Empty;

            switch (code)
            {
                case "10SLD":
                    description = "REDEMPTION FROM CORE ACCOUNT";
                    break;
                case "10BOT":
                    description = "PURCHASE INTO CORE ACCOUNT";
                    break;
                case "10RIN":
                    description = "REINVESTMENT";
                    break;
                case "32INT":
                    description = "INTEREST EARNED";
                    break;
                case "39DIV":
                    description = "DIVIDEND RECEIVED";
                    break;
                case "10RDM":
                    description = "REDEMPTION PAYOUT";
                    break;
                // Check payments read a check number from the ten characters starting at index 21,
                // and the service text must be at least 32 long. int.TryParse accepts leading
                // zeros and surrounding spaces, so 0000004521 gives Check paid #4521; a
                // non-numeric or out-of-range value leaves plain Check paid.
                case "32ICP":
                case "30ICP":
                    description = CheckPaid;
                
                    // Concatenate the check number to the description.   
                    int checkNumber;
                    if (!String.IsNullOrEmpty(defaultDesc) && 
                        defaultDesc.Length >= 32 &&
                        int.TryParse(defaultDesc.Substring(21, 10), 
                                     out checkNumber))
                    {
                        description = String.Format("{0} #{1}", CheckPaid, 
                                                                checkNumber); 
                    }                                                                    
                    break;
                case "30CKR":
                    description = "CHECK RECEIVED";
                    break;
                case "30CCR":
                    description = "CHECK RECEIVED";
                    break;
                case "30CYC":
                    description = "CASH CONTRIBUTION CURRENT YEAR";                    
                    break;
                case "30PYC":
                    description = "CASH CONTRIBUTION PRIOR YEAR";
                    break;
                case "30ETT":
                    description = "ELECTRONIC FUNDS TRANSFER PAID";
                    break;
                case "30PCF":
                    description = "CASH ADVANCE FEE";                    
                    break;
                case "30WTT":
                    description = "WIRE TRANSFER TO BANK";
                    break;
                case "30WTF":
                    description = "WIRE TRANSFER FROM BANK";
                    break;
                case "30ETF":
                    description = "ELECTRONIC FUNDS TRANSFER RECEIVED";
                    break;
                case "30BCF":
                    description = "RETURNED CHECK FEE";
                    break;
                case "31INT":
                    description = "MARGIN INTEREST";
                    break;
                case "13WHD":
                    description = "TAX WITHHELD";
                    break;
                case "13WHI":
                    description = "TAX WITHHELD";
                    break;
                case "13LTG":
                    description = "TAX WITHHELD";
                    break;
                case "57STG":
                    description = "SHORT TERM CAP GAIN";
                    break;
                case "56LTG":
                    description = "LONG TERM CAP GAIN";
                    break;
                default:
                    description = Regex.Replace(defaultDesc, @"\s+", " ");
                    break;
            }
            return description;
        }

        /// <summary>
        /// Turns an ACCT_TYPE code into text for display; unknown codes return an empty string.
        /// </summary>
        private string GetTypeDescription(int type)
        {
            switch (type)
            {
                case 1:
                    return "Cash";                    
                case 2:
                    return "Margin";                    
                case 3:
                    return "Short";                    
            }
            return string.Empty;
        }

        /// <summary>
        /// Treats the input as comma-separated decimal character codes and joins the characters, so
        /// 72,105 gives Hi. Parts that are not integers are skipped, and input with none gives an
        /// empty string. A code outside 0 to 65535 makes Convert.ToChar throw.
        /// </summary>
        private string GetCurrencySymbol(string currencySymbolCode)
        {
            string[] codes = currencySymbolCode.Split(','); 

            var sb = new StringBuilder();            
            int code;
            foreach (var codeText in codes)
            {
                if (int.TryParse(codeText.Trim(), out code))
                {
                    sb.Append(Convert.ToChar(code).ToString());                                                        
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends one page request. The HistoryWrapper carries everything the callbacks need to
        /// continue: the caller's request, this page's own range, the counters, the retry count and
        /// the settlement setting at send time. Callers hold lock(this) while calling it.
        /// </summary>
        private void UpdateHistory(HistoryRequest mainRequest, string accNumber, DateTime startDate, DateTime endDate, 
                                   bool populateIntraDay, HistoryRequestType requestType, int vmRequestCount, 
                                   int subRequestCount = 1, int retryCount = 0)
        {
            var historyWrapper = new HistoryWrapper
                                     {
                                         OriginalRequestParam = mainRequest,
                                         VMRequestCount = vmRequestCount,
                                         SubrequestCount = subRequestCount,
                                         AccountInFlight = accNumber,
                                         FromDate = startDate,
                                         ToDate = endDate,
                                         RetryCount = retryCount,
                                         PopulateIntraDay = populateIntraDay,
                                         RequestType = requestType,
                                         ShowSettlementInCoreAccounts = _showSettlementInCoreAccounts
                                     };

            var request = new Request<HistoryWrapper, ResponseWrapper<HistoryResponse>>(historyWrapper, null);

            // The built XML is passed to the endpoint call as the REQUEST_XML parameter.
            var parameters = new Dictionary<string, object>
                                 {
                                     {
                                         "REQUEST_XML", 
                                          GetXMLRequestTemplate(accNumber, startDate, endDate, 
                                                                requestType, populateIntraDay)
                                     }
                                 };

            if (_isPerformanceLogEnabled)
            {
                _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                _customLog.Message = string.Format("S{0}/R{1} initiated", historyWrapper.SubrequestCount, historyWrapper.VMRequestCount);
                _logger.Trace(_customLog);
            }          

            // Sent through the MauiPassthroughEndpoint entry of the base class's endpoint map.
            // Both callbacks are wrapped so they run under lock(this).
            Update(_endpoints["MauiPassthroughEndpoint"], request, parameters,
                   GetShuntedAction<HistoryWrapper, ResponseWrapper<HistoryResponse>>(ProcessAccountHistoryAsync),
                   GetShuntedAction<HistoryWrapper, ResponseWrapper<HistoryResponse>>(HandleAccountHistoryExceptionAsync));
        }

        /// <summary>
        /// Wraps a callback so it runs under lock(this). The callbacks also lock this themselves,
        /// which works because Monitor locks are re-entrant on the same thread.
        /// </summary>
        private AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            return context =>
            {
                lock (this)
                {
                    action.Invoke(context);
                }
            };
        }

        /// <summary>
        /// Returns null for empty input, for the all-zero ErrDateValue, or for text that does not
        /// match the format. Parsing uses the invariant culture.
        /// </summary>
        private DateTime? GetDate(string date, string dateFormat)
        {
            try
            {
                return string.IsNullOrEmpty(date) || date.Equals(ErrDateValue) ? null : 
                                            (DateTime?)DateTime.ParseExact(date, dateFormat,
                                                                           DateTimeFormatInfo.InvariantInfo);
            }             
            catch
            {                
                return null;
            }
        }

        /// <summary>
        /// Success callback for one page. In order it checks for a settings change since sending
        /// (drop), a timeout message, an error STATUS, the no-records code and a success code.
        /// Anything else, and any exception, goes to ProcessError, which may retry.
        /// </summary>
        protected void ProcessAccountHistoryAsync(HttpServiceContext<HistoryWrapper, ResponseWrapper<HistoryResponse>> asyncContext)
        {
            lock (this)
            {
                // Used only for ParseMauiStatus; its own response payload is never filled here.
                var wrapper = new ResponseWrapper<Dictionary<string, ReadOnlyObservableCollection<History>>>(_logger);

                try
                {
                    //Settlement date check is for handing the case where the response comes in after user change the 
                    //settlement date, then response handling is aborted. 

                    if (_showSettlementInCoreAccounts != asyncContext.Request.RequestParams.ShowSettlementInCoreAccounts)
                    {
                        return;
                    }

                    // Get the response document from the url connection response stream.
                    var doc = asyncContext.Context.XmlData;
                    var pslXElement = doc.Descendants(PslResponseTag).FirstOrDefault();
                    if (pslXElement != null &&
                        pslXElement.GetElemValue(PslMessageIdTag).Equals(TimeoutMsgId))
                    {
                        // A timeout is logged and then retried like any other failure, up to the
                        // retry limit.
                        _logger.Error(MethodBase.GetCurrentMethod(), TimeOutErrorMsg);
                        ProcessError(asyncContext.Request, TimeOutErrorMsg);
                    }
                    else
                    {
                        // A response without STATUS is treated as a failure.
                        var statusXElement = doc.Descendants(StatusTag).FirstOrDefault();
                        if (statusXElement != null)
                        {
                            // ParseMauiStatus alone decides whether this is an error; the severity
                            // and code below only choose the message.
                            if (wrapper.ParseMauiStatus(doc, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Error)
                            {
                                var errorMessage = string.Empty;
                                // Only severities E and W set a message. Any other severity
                                // retries with an empty message.
                                if (statusXElement.GetElemValue(ErrorSeverityTag).Equals("E") ||
                                    statusXElement.GetElemValue(ErrorSeverityTag).Equals("W"))
                                {
                                    // These codes show the generic ErrorMsg; other codes under E
                                    // or W show the service's ERROR_TEXT.
                                    if (statusXElement.GetElemValue(ErrorCodeTag).Equals(ErrCodeShadosuiteUnavailable) ||
                                        statusXElement.GetElemValue(ErrorCodeTag).Equals(ErrCodeAccessError) ||
                                        statusXElement.GetElemValue(ErrorCodeTag).Equals(ErrCodeUnableToInvoke))                                        
                                    {
                                        errorMessage = ErrorMsg;
                                    }
                                    else if (statusXElement.GetElemValue(ErrorCodeTag).Equals(ErrCodeUnableToInvoke))
                                    {
                                        errorMessage = ShadosuiteUnavailableErrorMsg;
                                    }
                                    else
                                    {
                                        errorMessage = statusXElement.GetElemValue(ErrorTextTag);
                                    }
                                }
                                ProcessError(asyncContext.Request, errorMessage);
                            }
                            else if (statusXElement.GetElemValue(ErrorCodeTag).Equals(ErrCodeNoRecordsFound))
                            {
                                if (_isPerformanceLogEnabled)
                                {
                                    _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                                    _customLog.Message = string.Format("S{0}/R{1} completed", asyncContext.Request.RequestParams.SubrequestCount, asyncContext.Request.RequestParams.VMRequestCount);
                                    _logger.Trace(_customLog);
                                }                                
                                // Marks the entries Completed using the caller's range and the
                                // wrapper's request type.
                                SendResponseComplete(asyncContext.Request.RequestParams);
                            }
                            else if (statusXElement.GetElemValue(ErrorCodeTag).Equals(ErrCodeSuccess) ||
                                      statusXElement.GetElemValue(ErrorCodeTag).Equals(ErrCodeSucessWithWarning))
                            {
                                if (_isPerformanceLogEnabled)
                                {
                                    _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                                    _customLog.Message = string.Format("S{0}/R{1} completed - XML parsing started", asyncContext.Request.RequestParams.SubrequestCount, asyncContext.Request.RequestParams.VMRequestCount);
                                    _logger.Trace(_customLog);
                                }

                                // Select is lazy and FirstOrDefault stops at the first element, so
                                // only the first BROKERAGE_HISTORY_RESPONSE is projected, and the
                                // trailing Select is an identity. A FROM_DATE or TO_DATE not in
                                // yyyyMMdd makes ParseExact throw into the catch below.
                                var historyXElements = doc.Descendants(BrokerageHistoryResponseTag);
                                var accountHist = historyXElements.Select(accountHistory => new AccountHistory
                                { 
                                    AccountCount = accountHistory.GetElemValue<int>(AcctCntTag, Convert.ToInt32),              
                                    FromDate = DateTime.ParseExact(accountHistory.GetElemValue(FromDateTag), DateFormat, CultureInfo.InvariantCulture),
                                    ToDate = DateTime.ParseExact(accountHistory.GetElemValue(ToDateTag), DateFormat, CultureInfo.InvariantCulture),
                                    AccountSummaryList = accountHistory.Descendants(AccountSummaryTag).Select(
                                        accountSummary => new AccountSummary
                                        {
                                            Number = accountSummary.GetElemValue(AcctNumTag),
                                            Entitlement = accountSummary.GetElemValue<int>(McEntitlementTag, Convert.ToInt32),
                                            Level = accountSummary.GetElemValue(AcctLevelTag),
                                            HistoryCount = accountSummary.GetElemValue<int>(HistoryCntTag, Convert.ToInt32),                                                         
                                            HistoryList = GetHistoryList(
                                                              accountSummary.Descendants(BrokerageHistoryTag).ToList(), 
                                                              asyncContext.Request.RequestParams.OriginalRequestParam.AccountName, 
                                                              accountSummary.GetElemValue(AcctNumTag))
                                        }).ToList()
                                }).Select(selected => selected).FirstOrDefault();
                                if (_isPerformanceLogEnabled)
                                {
                                    _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                                    _customLog.Message = string.Format("S{0}/R{1} - XML parsing completed", asyncContext.Request.RequestParams.SubrequestCount, asyncContext.Request.RequestParams.VMRequestCount);
                                    _logger.Trace(_customLog);
                                }
                                // Caching and the decision on a further page continue on the UI
                                // context from here.
                                UpdateHistoryCache(accountHist, asyncContext.Request.RequestParams);                                                               
                            }
                            else
                            {
                                // A STATUS code that is neither an error, no-records nor success
                                // is treated as a failure.
                                ProcessError(asyncContext.Request, ErrorMsg);
                            }
                        }
                        else
                        {
                            ProcessError(asyncContext.Request, ErrorMsg);
                        }
                    }
                }                
                catch (Exception e)
                {
                    // Any parse or cache failure is logged and retried like a service error.
                    _logger.Error(MethodBase.GetCurrentMethod(), ErrorMsg, e);
                    ProcessError(asyncContext.Request, ErrorMsg);
                }
            }
        }

        /// <summary>
        /// Retries while RetryCount is below MaxRetryAttempts, so a page is tried at most three
        /// times. A retry re-requests the failed page's own range and keeps the same sub-request
        /// number.
        /// </summary>
        private void ProcessError(Request<HistoryWrapper, ResponseWrapper<HistoryResponse>> request, string errorMsg)
        {
            // Retries reuse the page's own range, flags and counters, but take the account from
            // the caller's request.
            var mainRequest = request.RequestParams.OriginalRequestParam;
            if (request.RequestParams.RetryCount < MaxRetryAttempts)
            {
                if (_isPerformanceLogEnabled)
                {
                _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                _customLog.Message = string.Format("Retrying S{0}/R{1}", request.RequestParams.SubrequestCount, 
                                                                     request.RequestParams.VMRequestCount);
                _logger.Trace(_customLog);
                }
                UpdateHistory(mainRequest, mainRequest.AccountNumber, 
                              request.RequestParams.FromDate, request.RequestParams.ToDate,
                              request.RequestParams.PopulateIntraDay, 
                              request.RequestParams.RequestType,
                              request.RequestParams.VMRequestCount,
                              request.RequestParams.SubrequestCount,
                              request.RequestParams.RetryCount + 1);
            }
            else
            {      
                if (_isPerformanceLogEnabled)
                {
                _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                _customLog.Message = string.Format("S{0}/R{1} failed", request.RequestParams.SubrequestCount,
                                                                request.RequestParams.VMRequestCount);
                _logger.Trace(_customLog);
                }
                
                // A final failure marks entries from the caller's range, recomputed with
                // GetRequestType, not from the page's range. These keys were created by
                // GetCacheItem when the fetch started. Items added by earlier pages stay until
                // ResetCacheItem clears them.
                var requestType = GetRequestType(mainRequest.FromDate, mainRequest.ToDate);
                if (requestType == HistoryRequestType.Historical || requestType == HistoryRequestType.All)
                {
                    var historicalDataKey = new HistoryKey(mainRequest.AccountNumber, mainRequest.FromDate, 
                                                           mainRequest.ToDate);
                    _historyCache[historicalDataKey].ItemStatus = HistoryCacheItemStatus.HasError;
                    _historyCache[historicalDataKey].ErrorMsg = errorMsg;
                }

                if (requestType == HistoryRequestType.Intraday || requestType == HistoryRequestType.All)
                {
                    var intradayDataKey = new HistoryKey(mainRequest.AccountNumber);
                    _historyCache[intradayDataKey].ItemStatus = HistoryCacheItemStatus.HasError;
                    _historyCache[intradayDataKey].ErrorMsg = errorMsg;
                }
            }            
        }

        /// <summary>
        /// Adds one page to the cache and decides whether to fetch another. The work is posted to
        /// the UI context because the cache collections are handed to the caller, and runs there
        /// under lock(this).
        /// </summary>
        private void UpdateHistoryCache(AccountHistory accountHistory, HistoryWrapper historyWrapper)
        {            
            // A null page or a page without an account summary list is ignored.
            if (accountHistory != null && accountHistory.AccountSummaryList != null)
            {                
                var histRequest = historyWrapper.OriginalRequestParam;
                UISync.Post(new UISync.SimpleSendOrPostDelegate(
                    () =>
                    {
                        lock (this)
                        {
                            // Only the first summary is cached, because the request names a single
                            // account.
                            var accountSummary = accountHistory.AccountSummaryList.FirstOrDefault();
                            // A settings change while the page waited has cleared the cache, so the page is dropped.
                            if (accountSummary != null && _showSettlementInCoreAccounts == historyWrapper.ShowSettlementInCoreAccounts)
                            {
                                // The paging end starts at the page's TO_DATE and moves back to
                                // the oldest trade date in the page.
                                var toDate = accountHistory.ToDate;

                                var historicalDataKey = new HistoryKey(histRequest.AccountNumber, histRequest.FromDate, 
                                                                       histRequest.ToDate);
                                HistoryKey intradayDataKey = null;

                                if (historyWrapper.RequestType == HistoryRequestType.All ||
                                    historyWrapper.RequestType == HistoryRequestType.Intraday)
                                {                                
                                    // Each page with PopulateIntraDay empties the same-day list
                                    // from the end, one item at a time, before adding that page's
                                    // same-day records. Each RemoveAt raises its own remove
                                    // notification on the observable collection.
                                    if (historyWrapper.PopulateIntraDay)
                                    {
                                        intradayDataKey = new HistoryKey(histRequest.AccountNumber);
                                        while (_historyCache[intradayDataKey].Items.Count > 0)
                                        {
                                            _historyCache[intradayDataKey].Items.RemoveAt(_historyCache[intradayDataKey].Items.Count - 1);
                                        }

                                        // ResetCacheItem only acts on HasError entries: they are
                                        // emptied and set back to None before this page's records
                                        // go in. Entries in other states keep their items.
                                        ResetCacheItem(intradayDataKey);
                                    }
                                }
                                ResetCacheItem(historicalDataKey);

                                // Same-day records go to the date-less entry only when this fetch
                                // was asked to refill it. All other records go to the ranged
                                // entry.
                                foreach (var historyItem in accountSummary.HistoryList)
                                {                                
                                    if (historyItem.IsIntraDayRecord)
                                    {
                                        if(historyWrapper.PopulateIntraDay)
                                        {
                                            _historyCache[intradayDataKey].Items.Add(historyItem);
                                        }
                                    }
                                    else
                                    {
                                        _historyCache[historicalDataKey].Items.Add(historyItem);
                                    }

                                    // For example, a page for days 1 to 31 whose oldest trade
                                    // falls on day 20 leaves toDate at day 20.
                                    if (historyItem.TradeDate.HasValue && historyItem.TradeDate.Value < toDate)
                                    {
                                        toDate = historyItem.TradeDate.Value.Date;
                                    }
                                }

                                // Continuing the example, day 20 is after day 1, so the next page
                                // covers days 1 to 19. A page with no earlier trade date still
                                // steps back one day from TO_DATE. Once toDate is not after the
                                // from date, paging stops.
                                if (toDate.Date > accountHistory.FromDate.Date)
                                {
                                    var newToDate = toDate.AddDays(-1);
                                    // The next page takes the account number from the response
                                    // summary, raises the sub-request number by one and starts
                                    // RetryCount back at 0.
                                    UpdateHistory(historyWrapper.OriginalRequestParam, accountSummary.Number, 
                                                  accountHistory.FromDate, newToDate, historyWrapper.PopulateIntraDay, 
                                                  historyWrapper.RequestType, historyWrapper.VMRequestCount, 
                                                  historyWrapper.SubrequestCount + 1);
                                }
                                else
                                {
                                    // The final page marks the entries Completed.
                                    SendResponseComplete(historyWrapper);
                                }                            
                            }
                        }
                    }));                
            }      
        }

        /// <summary>
        /// Fills the request template. INTRA_DAY is S for an Intraday range, B for an All range
        /// that refills same-day records, and empty otherwise. Dates are written as yyyyMMdd.
        /// </summary>
        private string GetXMLRequestTemplate(string accountNumber, DateTime fromDate, DateTime toDate, 
                                             HistoryRequestType requestType, bool populateIntraDay)
        {
            var fDate = fromDate.ToString(DateFormat);
            var tDate = toDate.ToString(DateFormat);
            var intraDay = string.Empty;

            switch (requestType)
            {
                case HistoryRequestType.Intraday:
                    intraDay = "S";
                    break;
                case HistoryRequestType.All:
                    {
                        intraDay = populateIntraDay ? "B" : string.Empty;
                        break;
                    }
            }
            // SUPPRESS_CORE_IND is N when settlement in core accounts is shown and Y when it is
            // not.
            var suppressCode = _showSettlementInCoreAccounts ? "N" : "Y";
            return string.Format(REQUEST_HISTORY_XML_TEMPLATE, _sessionModelData.MauiProductCode,
                                                               accountNumber, fDate, tDate, 
                                                               intraDay, _numEntriesReturned, 
                                                               suppressCode);
        }

        /// <summary>
        /// Marks the request's entries Completed, using the caller's range for the ranged key and
        /// the wrapper's request type to choose which keys.
        /// </summary>
        private void SendResponseComplete(HistoryWrapper historyWrapper)
        {
            if (_isPerformanceLogEnabled)
            {
                _customLog.MethodInfo = MethodBase.GetCurrentMethod();
                _customLog.Message = string.Format("R{0} completed", historyWrapper.VMRequestCount);
                _logger.Trace(_customLog);
            }
            var histRequest = historyWrapper.OriginalRequestParam;
            if (historyWrapper.RequestType == HistoryRequestType.Historical || 
                historyWrapper.RequestType == HistoryRequestType.All)
            {
                var historicalDataKey = new HistoryKey(histRequest.AccountNumber, histRequest.FromDate, histRequest.ToDate);
                UpdateCacheItemStatus(historicalDataKey);
            }

            if (historyWrapper.RequestType == HistoryRequestType.Intraday || 
                historyWrapper.RequestType == HistoryRequestType.All)
            {
                var intradayDataKey = new HistoryKey(histRequest.AccountNumber);
                UpdateCacheItemStatus(intradayDataKey);
            }
        }

        /// <summary>
        /// Sets Completed and clears the message. A key that is no longer present, for example
        /// after the cache was cleared, is skipped.
        /// </summary>
        private void UpdateCacheItemStatus(HistoryKey key)
        {
            if (_historyCache.ContainsKey(key))
            {
                _historyCache[key].ItemStatus = HistoryCacheItemStatus.Completed;
                _historyCache[key].ErrorMsg = string.Empty;
            }    
        }

        /// <summary>
        /// Acts only on HasError entries: they go back to None with the message and items cleared.
        /// </summary>
        private void ResetCacheItem(HistoryKey key)
        {
            if (_historyCache.ContainsKey(key) && _historyCache[key].ItemStatus == HistoryCacheItemStatus.HasError)
            {
                _historyCache[key].ItemStatus = HistoryCacheItemStatus.None;
                _historyCache[key].ErrorMsg = string.Empty;
                _historyCache[key].Items.Clear();
            }              
        }

        /// <summary>
        /// Compares dates only, against the day fixed at construction. A from date of today gives
        /// Intraday whatever the to date. A to date of today with an earlier from date gives All.
        /// Anything else, including a range lying wholly after today, gives Historical.
        /// </summary>
        private HistoryRequestType GetRequestType(DateTime fromDate, DateTime toDate)
        {
            var type = HistoryRequestType.Historical;
            var isFromSameDate = fromDate.Date == _todayDate;
            var isToSameDate = toDate.Date == _todayDate;
            if (isFromSameDate)
            {
                type = HistoryRequestType.Intraday;
            }
            else if (isToSameDate)            
            {
                type = HistoryRequestType.All;
            }            
            return type;            
        }

        /// <summary>
        /// Failure callback for the transport call. The settings check runs before the lock is
        /// taken; the failure is then retried through ProcessError with the unavailable message.
        /// </summary>
        protected void HandleAccountHistoryExceptionAsync(HttpServiceContext<HistoryWrapper, ResponseWrapper<HistoryResponse>> asyncContext)
        {
            //Settlement date check is for handing the case where the error response comes in after user change the 
            //settlement date, then error handling is aborted.
            if (_showSettlementInCoreAccounts != asyncContext.Request.RequestParams.ShowSettlementInCoreAccounts)
            {
                return;
            }
            lock (this)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), HistoryUnavailableErrorMsg);
                ProcessError(asyncContext.Request, HistoryUnavailableErrorMsg);
            }
        }

        /// <summary>
        /// Creates a missing entry with an empty observable list and the default status, then
        /// returns the stored entry. Callers receive this same object, which the callbacks later
        /// fill.
        /// </summary>
        private HistoryCacheItem GetCacheItem(HistoryKey key)
        {
            if (!_historyCache.ContainsKey(key))
            {
                _historyCache.Add(key, new HistoryCacheItem
                {
                    Items = new ObservableCollection<History>()
                });
            }

            return _historyCache[key];
        }

        /// <summary>
        /// Collects alerted account numbers. The first alert into an empty list arms the two-second
        /// timer, so alerts within that window are handled by one tick. Repeated accounts are
        /// stored once. Alerts without Alert state, or with a blank account number, are ignored.
        /// </summary>
        private void ProcessHistoryAlert(HistoryAlertSubject subject)
        {
            // Must lock when accessing or modifying the history alert account number list.
            lock (_alertLockObject)
            {
                var alert = subject.State as Alert;
                if (alert != null && !string.IsNullOrWhiteSpace(alert.AccountNumber))
                {
                    // Kick off the timer that sets the dirty status when this is the first
                    // time we receive a history alert.  We wait for a short time before
                    // checking for the dirty state.
                    if (_alertAccountNumberList.Count == 0)
                    {
                        // Due in 2000 ms with no period, so it fires once.
                        _dirtyStateSetterTimer.Change(2000, Timeout.Infinite);
                    }

                    if (!_alertAccountNumberList.Contains(alert.AccountNumber))
                    {
                        _alertAccountNumberList.Add(alert.AccountNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Timer tick. It disarms the timer, marks the collected accounts' same-day entries Dirty,
        /// then empties the list so the next alert arms the timer again.
        /// </summary>
        private void OnDirtyStateSetterTimerTick(object state)
        {
            // Must lock when accessing or modifying the history alert account number list.
            lock (_alertLockObject)
            {
                // When this method is called, we won't know what dates will be queried 
                // for on the client.  Therefore, we have to set the entire history map
                // based on the accounts received.  Let the history view model figure out 
                // the rest of the actual dates when it comes around asking for history data.
                _dirtyStateSetterTimer.Change(Timeout.Infinite, Timeout.Infinite);
                // Only same-day entries are marked Dirty, because ranged entries are never keyed
                // by alert. Entries still InFlight are left alone so their running fetch is not
                // repeated. The cache is read under lock(this) like everywhere else.
                lock (this)
                {
                    foreach (var accountNumber in _alertAccountNumberList)
                    {
                        // The date-less key matches the same-day entry that ProcessRequest creates
                        // for Intraday and All ranges.
                        var key = new HistoryKey(accountNumber);
                        HistoryCacheItem cacheItem;
                        if (_historyCache.TryGetValue(key, out cacheItem) && 
                            cacheItem.ItemStatus != HistoryCacheItemStatus.InFlight)
                        {
                            cacheItem.ItemStatus = HistoryCacheItemStatus.Dirty;
                        }
                    }
                }

                // Cleared while the alert lock is still held. An alert that arrives during the
                // tick waits for the lock, then finds the list empty and re-arms the timer.
                _alertAccountNumberList.Clear();
            }
        }
    }
}
