/*
 * Turns alert XML from an alert service into Alert objects and maintains lists of them.
 * ParseAlertCollection unwraps a SOAP response, splits it into single ALERT documents and hands
 * each one to ParseAlert. ParseAlert reads the message header and display detail, then picks at
 * most one detail parser by alert.AlertType and MessageType: trade, position, cost basis, balance,
 * open order, system or account. The detail parsers take no XML argument; they read the
 * thread-static XmlDocument field, which ParseAlert sets before it dispatches and clears
 * afterwards, so they only work when called from inside ParseAlert. ParseEDBAlert reads emergency
 * broadcast responses on its own, and UpdatePartialExecutionInfo removes older partial-execution
 * trade alerts from an observable collection.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    #region USING DIRECTIVES

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

    #endregion USING DIRECTIVES

    /// <summary>
    /// Holds the tag-name constants and two static fields that its parsing methods share; as a
    /// static class it is used without an instance.
    /// </summary>
    public static class AlertParser
    {
        #region FIELD CONSTANTS

        // Format date time constants
        private const string DateFormat = "yyyy-MM-dd-HH.mm.ss.ffffff";
        /// <summary>
        /// Format of ALERT_TRIGGER_TMST in emergency messages, with a two-digit year. It is parsed
        /// with TryParseExact, so a value that does not match leaves DisplayedDateTime unchanged
        /// instead of failing.
        /// </summary>
        private const string EDBAlertDisplayDateFormat = "MM/dd/yy HH:mm:ss";
        /// <summary>
        /// Format of INSERT_TMST. Under the invariant culture, MMM expects English month
        /// abbreviations such as Sep, and ffffff expects exactly six fractional digits.
        /// </summary>
        private const string EDBAlertDateFormat = "yyyy-MMM-dd HH:mm:ss.ffffff";

        // Alert Xml Constants
        private const string AlertTag = "ALERT";
        private const string MsgHeaderTag = "MSG_HDR";
        private const string MsgIdTag = "MSG_ID";
        private const string DisplayDetailTag = "DISPLAY_DETAIL";
        private const string DisplayDataTag = "DISPLAY_DATA";
        private const string SymbolTag = "DISPLAY_SYMBOL";
        private const string DisplayTypeDescTag = "DISPLAY_TYPE_DESC";
        private const string MsgDetailTag = "MSG_DETAIL";
        private const string AccountTag = "ACCOUNT_NUM";
        /// <summary>
        /// Fallback account tag. Only ParseTradeAlert reads it, and only when ACCOUNT_NUM is
        /// absent; the other parsers read ACCOUNT_NUM alone.
        /// </summary>
        private const string AccountTag2 = "ACCT_NUM";
        private const string OrderActionTag = "ORDER_ACTION";
        private const string RptActionTag = "RPT_ACTION";
        private const string OriginalQtyTag = "ORIGINAL_QTY";
        private const string ExecutedQtyTag = "EXECUTED_QTY";
        private const string ExecutedSharesTag = "EXEC_SHRS";
        private const string SecondsTag = "EXEC_SEC";
        private const string AvgPriceTag = "AVG_PRICE";
        private const string TotalAmountTag = "GROSS_AMT";
        private const string ExchangeRateTag = "FX_EXCHANGE_RATE";
        private const string FromQuantityTag = "FX_FROM_QUANTITY";
        private const string ToQuantityTag = "FX_TO_QUANTITY";
        private const string OrderNumTag = "ORDER_NUM";
        private const string FBSIOrderNumTag = "FBSI_ORDER_NUM";
        private const string MsgTypeTag = "MSG_TYPE";
        private const string TimeStampTag = "ALERT_PUBLISHER_TMST";
        private const string FullRequestIndicatorTag = "FULL_REQ_IND";
        private const string CancelDateTag = "CANCEL_DATE";
        private const string SystemFlagTag = "SYSTEM_FLAG";
        private const string AccountTypeCodeTag = "ACCT_TY_C";
        private const string CusipTag = "CUSIP";
        private const string SedolTag = "SEDOL";
        private const string CurrencyCusipTag = "UPLD_TRAN_CUSIP";
        private const string TradingQuantityTag = "TRADING_QTY";
        private const string CurrencyCodeTag = "CURRENCY_CODE";
        private const string UpdateTimestampTag = "UPDT_TIMESTMP";
        private const string CBAssetCodeTag = "AssetCode";
        private const string CBCostBasisTag = "COST_A";
        private const string CBCostBasisPerShareTag = "COST_PER_SHR";
        /// <summary>
        /// Has the same text as CusipTag, so ParseCostBasisAlert, which reads CusipTag, gets the
        /// same element.
        /// </summary>
        private const string CBCusipTag = "CUSIP";
        private const string CBInpiUpdateTimestampTag = "INPI_UPDT_TMST";
        private const string CBLastRecalcTimeStampTag = "LAST_RECALC_TMST";
        private const string CBQuantityTag = "TRANSACTION_AMOUNT_IN_SHARES";
        private const string CBAccountTypeTag = "ACCT_TY_C";
        private const string CBRecalcStatCodeTag = "RECALC_STAT_C";
        private const string CBUpdateTimestampTag = "UPDT_TIMESTMP";
        private const string OOCashAvailPurchSecTag = "OO_CASH_AVAIL_PURCH_SEC";
        private const string OOTotCashMarginBuyPowerTag = "OO_TOT_CASH_MARGIN_BUY_POWER";
        private const string CashIntradayCrBalanceTag = "CASH_INTRADAY_CR_BALANCE";
        private const string CashIntradayDbBalanceTag = "CASH_INTRADAY_DB_BALANCE";
        private const string CashIntradayOOBalanceTag = "CASH_INTRADAY_00_BALANCE";
        private const string IntraSettledCashBalTag = "INTRA_SETTLED_CASH_BAL";
        private const string OONonmarginSecBuyPowerTag = "OO_NONMARGIN_SEC_BUY_POWER";
        private const string IntraNetWorthSignedTag = "INTRA_NET_WORTH_SIGNED";
        private const string IntradayBuyingPowerTag = "INTRADAY_BUYING_POWER";
        private const string IntraOptionMktFundTag = "INTRA_OPTION_MKT_FUND";
        private const string IntraOptionInTheMoneyAmountTag = "INTRA_OPTION_IN_THE_MONEY_AMOUNT";
        private const string IntraShortMktValueTag = "INTRA_SHORT_MKT_VALUE";
        private const string OODayTradeBPTag = "OO_DAYTRADE_BP";
        private const string IntraHouseSurplusTag = "INTRA_HOUSE_SURPLUS";
        private const string IntraHouseCallTag = "INTRA_HOUSE_CALL";
        private const string CashCoverPutCreditTag = "CASH_COVER_PUT_CREDIT";
        private const string IntraOptionRequirementsTag = "INTRA_OPTION_REQUIREMENTS";
        private const string MarginEquityTag = "MARGIN_EQUITY";
        private const string MarginEquityPercentTag = "MARGIN_EQUITY_PERCENT";
        private const string OOMarginBuyPowerTag = "OO_MARGIN_BUY_POWER";
        private const string RunCollectedBalanceTag = "RUN_COLLECTED_BAL";
        private const string CashAvailWithdrawTag = "CASH_AVAIL_WITHDRAW";
        private const string MarginIntradayCrBalanceTag = "MARGIN_INTRADAY_CR_BALANCE";
        private const string MarginIntradayDrBalanceTag = "MARGIN_INTRADAY_DR_BALANCE";
        private const string MarginIntradayOOBalanceTag = "MARGIN_INTRADAY_00_BALANCE";
        private const string ShortIntradayCrBalanceTag = "SHORT_INTRADAY_CR_BALANCE";
        private const string ShortIntradayDrBalanceTag = "SHORT_INTRADAY_DR_BALANCE";
        private const string OOBuyPowerCorpTag = "OO_BUY_POWER_CORP";
        private const string OOBuyPowrMuniBondsTag = "OO_BUY_POWR_MUNI_BONDS";
        private const string OOBuyPowrGovtBondsTag = "OO_BUY_POWR_GOVT_BONDS";
        private const string IntraSmaTag = "INTRA_SMA";
        private const string IntraFedCallTag = "INTRA_FED_CALL";
        private const string BuyingPowerUsedTag = "BUYING_POWER_USED";
        private const string BuyingPowerImpactActivityTag = "BUYING_POWER_IMPACT_ACTIVITY";
        private const string BuyingPowerCommitOpenordTag = "BUYING_POWER_COMMIT_OPENORD";
        private const string PurchPowerUsedTag = "PURCH_POWER_USED";
        private const string PurchPowerImpactActivityTag = "PURCH_POWER_IMPACT_ACTIVITY";
        private const string PurchPowerCommitOpenordTag = "PURCH_POWER_COMMIT_OPENORD";
        private const string IntraPrecMetalMktValTag = "INTRA_PREC_METAL_MKT_VAL";
        private const string IntraUncollectedBalTag = "INTRA_UNCOLLECTED_BAL";
        private const string IntraRcbRetailTag = "INTRA_RCB_RETAIL";
        private const string IntraMarginMktValTag = "INTRA_MARGIN_MKT_VAL";
        private const string IntraAccountEquityPercentTag = "INTRA_ACCOUNT_EQUITY_PERCENT";
        private const string IntraAvlNoMrgnImAmtTag = "INTRA_AVL_NO_MRGN_IM_AMT";
        private const string OOAvlNoMarginImAmtTag = "OO_AVL_NO_MRGN_IM_AMT";
        private const string CashBuyingPowerTag = "CASH_BUYING_POWER";
        private const string CashMarginBuyPowerTag = "CASH_MARGIN_BUY_POWER";
        private const string SettledCashTag = "SETTLED_CASH";
        private const string MarginBuyingPowerTag = "MARGIN_BUYING_POWER";
        private const string NonMarginBuyPowerTag = "NON_MARGIN_BUY_POWER";
        /// <summary>
        /// Has the same string as UpdateTimestampTag and CBUpdateTimestampTag; the position,
        /// cost-basis and balance parsers all read through this constant.
        /// </summary>
        private const string UpdtTimestmpTag = "UPDT_TIMESTMP";
        private const string UnsettledTradeCRTag = "CASH_CR_BAL";
        private const string UnsettledTradeDBTag = "CASH_DB_BAL";
        private const string FBSICycleLastDateTag = "FBSI_CYC_LAST_DT";
        private const string FBSICycleLastTimeTag = "FBSI_CYC_LAST_TIME";
        private const string MessageTag = "Message";
        private const string MessagesTag = "Messages";
        private const string DocumentTag = "Document";
        private const string AlertTypeTag = "MSG_TYPE";
        private const string PriceTag = "PRICE";
        private const string GetEmergencyAlertTag = "ATP_GET_EMERGENCY_ALERTS_RESPONSE";
        private const string StatusTag = "STATUS";
        private const string ErrorCodeTag = "ERROR_CODE";
        private const string ErrorTextTag = "ERROR_TEXT";
        private const string SeverityTag = "SEVERITY";
        /// <summary>
        /// Compared with both ERROR_TEXT and SEVERITY in ParseEDBAlert. The comparison is ordinal
        /// and case-sensitive, so a lower-case ok does not match.
        /// </summary>
        private const string ResponseOkTag = "OK";
        /// <summary>
        /// Success value for ERROR_CODE; ParseEDBAlert also accepts an absent or empty code.
        /// </summary>
        private const string ResponseSuccessCode = "0";
        private const string EDBMessagesTag = "MESSAGES";
        private const string EDBMessageTag = "MESSAGE";
        private const string SourceCDTag = "SOURCE_CD";
        private const string InsertTMSTTag = "INSERT_TMST";
        private const string SeqNumTag = "SEQ_NUM";
        private const string DayOldTag = "DAYS_OLD";
        private const string TypeCDTag = "TYPE_CD";
        private const string SymbolCDTag = "SYMBOL_CD";
        private const string MessageTxtTag = "MESSAGE_TXT";
        private const string AccountNumTag = "ACCOUNT_NUM";
        private const string AlertTriggerTMSTTag = "ALERT_TRIGGER_TMST";
        private const string AlertSetTMStTag = "ALERT_SET_TMST";

        /// <summary>
        /// TYPE_CD value that sends an emergency message to the upgrade-progress notification
        /// instead of into the returned list.
        /// </summary>
        private const string UpgradeAlertType = "UPGRADE";

        private const string IntradayCrDividendTag = "INTRADAY_DIV_INT_TD_CR_BALANCE";
        private const string IntradayDbDividendTag = "INTRADAY_DIV_INT_TD_DB_BALANCE";
        private const string IntradayCrDVPRVPTag = "DVP_RVP_INTRADAY_CR_BALANCE";
        private const string IntradayDbDVPRVPTag = "DVP_RVP_INTRADAY_DB_BALANCE";
        private const string IntradayCrWhenIssueTag = "INTRADAY_WHEN_ISSUE_CR_BALANCE";
        private const string IntradayDbWhenIssueTag = "INTRADAY_WHEN_ISSUE_DB_BALANCE";
        #endregion FIELD CONSTANTS

        #region PRIVATE FIELDS

        /// <summary>
        /// Each thread gets its own copy, so ParseAlert calls running on different threads do not
        /// overwrite each other's document; on a thread that never set it, the value is null.
        /// </summary>
        [ThreadStatic]
        private static XDocument XmlDocument;

        /// <summary>
        /// Unlike XmlDocument, this field is shared by all threads. ParseTradeAlert reads
        /// DratefenTime from it when it has to fall back for a date or time.
        /// </summary>
        private static SessionModel SessionModelData;

        #endregion PRIVATE FIELDS

        #region PUBLIC METHODS

        /// <summary>
        /// Returns the service's TotalMsgCount, not the number of alerts added. Alerts that fail to
        /// parse are logged and skipped; parsed alerts are appended to alertList after any entries
        /// it already holds.
        /// </summary>
        public static int ParseAlertCollection(
            XDocument xmlData,
            List<Alert> alertList,
            SessionModel sessionData,
            ReadOnlyObservableCollection<Account> accountCollection,
            ILog logger)
        {
            int totalMsgCount;

            // The SOAP body carries the alerts as escaped text, so the work is done on the
            // serialized string rather than on the XDocument tree.
            string xmlString = xmlData.ToString();
            // Precondition: the string must contain the GetAlertsResponse start tag and, after it,
            // the soapenv:Body end tag. If either is missing, IndexOf returns -1 and Substring
            // throws, and nothing in this method catches the exception.
            string responseText = xmlString.Substring(xmlString.IndexOf("<GetAlertsResponse xmlns"));
            string escapedResponse = responseText.Substring(0, responseText.IndexOf("</soapenv:Body>"));
            // Embedded documents may carry an escaped XML declaration in single or double quotes.
            // Both forms are removed, because a declaration that decodes into the middle of the
            // text would make XElement.Parse fail.
            string withoutDeclarations = escapedResponse.Replace("&lt;?xml version='1.0'?&gt;", "");
            withoutDeclarations = withoutDeclarations.Replace("&lt;?xml version=\"1.0\"?&gt;", "");
            // Removes CRLF pairs only; a lone LF character stays in the text.
            string singleLine = withoutDeclarations.Replace("\r\n", "");
            // Decoding runs after the declarations are removed, because the search strings above
            // match the still-escaped form with &lt; and &gt;.
            string decodedXml = WebUtility.HtmlDecode(singleLine);
            // Removes the response's default namespace declaration, so the plain names used below,
            // such as TotalMsgCount and Message, match without an XNamespace.
            decodedXml = decodedXml.Replace(@"xmlns=""http://xmlns.brokerage.example/fens/service/ALERTS/2009-09""", "");
            XElement baseXml = XElement.Parse(decodedXml);

            // A missing TotalMsgCount child of the root gives 0. A present but non-numeric value
            // throws FormatException out of this method.
            totalMsgCount = Convert.ToInt32(baseXml.Element(XName.Get("TotalMsgCount")) != null ? baseXml.Element(XName.Get("TotalMsgCount")).Value : "0");

            // Descendants finds Message elements at any depth, so the exact nesting under Messages
            // does not matter.
            foreach (XElement element in baseXml.Descendants(XName.Get(MessageTag)))
            {
                // Each Message must contain Document and then ALERT. If either level is missing,
                // Element returns null and the next line throws NullReferenceException, which is
                // outside ParseAlert's catch.
                var messageDoc = element.Element(XName.Get(DocumentTag)).Element(XName.Get(AlertTag));

                var alertXml = messageDoc.ToString();

                Alert alert;
                // ParseAlert takes an XmlReader, so each ALERT element is serialized and read back
                // in; the using block disposes the reader once ParseAlert has loaded it.
                using (var xmlReader = XmlReader.Create(new StringReader(alertXml)))
                {
                    alert = AlertParser.ParseAlert(xmlReader, sessionData, accountCollection, logger);
                }

                if (alert != null)
                {
                    // Every alert loaded through this method is flagged as historical before it is
                    // added.
                    alert.IsHistorical = true;
                    alertList.Add(alert);
                }
                else
                {
                    // ParseAlert has already logged the cause. This line logs at most the first
                    // 120 characters of the ALERT text: a 500-character alert logs 120 characters,
                    // and a 40-character alert logs all 40.
                    logger.Debug(MethodInfo.GetCurrentMethod(), alertXml.Substring(0, Math.Min(120, alertXml.Length)));
                }
            }

            return totalMsgCount;
        }

        /// <summary>
        /// Returns a filled Alert or null. Any exception during loading or parsing is logged and
        /// gives null, and XmlDocument is cleared on every exit so no document stays on the thread.
        /// accountCollection may be null or empty, and then AccountItem is not set.
        /// </summary>
        public static Alert ParseAlert(
            XmlReader xmlReader,
            SessionModel sessionData,
            ReadOnlyObservableCollection<Account> accountCollection,
            ILog logger)
        {
            Alert alert = null;
            try
            {
                // The invariant culture makes the fixed-pattern timestamp parses independent of
                // the machine's regional settings.
                CultureInfo cultureInfo = CultureInfo.InvariantCulture;

                alert = new Alert();

                //load alert xml
                XmlDocument = XDocument.Load(xmlReader);

                // Only the first session is captured. ParseTradeAlert reads DratefenTime from it
                // when an alert has no execution date or time.
                if (SessionModelData == null)
                {
                    SessionModelData = sessionData;
                }

                // The root must be named ALERT. Otherwise Element returns null, ToString throws,
                // and the catch below returns null.
                if (XmlDocument != null && !string.IsNullOrEmpty(XmlDocument.Element(AlertTag).ToString()))
                {
                    //parse generic alert data

                    XElement msgHeaderElement = XmlDocument.Root.Element(MsgHeaderTag);
                    // MSG_HDR, MSG_ID, MSG_TYPE and ALERT_PUBLISHER_TMST are required; if any one
                    // is missing the code throws and the alert becomes null.
                    alert.MessageId = msgHeaderElement.Element(MsgIdTag).Value;
                    // Trimmed because the MessageType comparisons that follow, such as CBUPD and
                    // SPBSM, are exact matches.
                    alert.MessageType = msgHeaderElement.Element(AlertTypeTag).Value.Trim();
                    // The timestamp must match yyyy-MM-dd-HH.mm.ss.ffffff exactly, including all
                    // six fractional digits; a value with five fractional digits throws
                    // FormatException.
                    alert.PublisherTimeStamp = DateTime.ParseExact(msgHeaderElement.Element(TimeStampTag).Value, DateFormat, cultureInfo);

                    // An absent SYSTEM_FLAG leaves 0. The value decides below whether a missing
                    // DISPLAY_DETAIL counts as an error.
                    alert.SystemFlag = msgHeaderElement.Element(SystemFlagTag) != null ? msgHeaderElement.GetElemValue<int>(SystemFlagTag, Convert.ToInt32) : 0;

                    // Only Display Alerts have display detail
                    XElement displayDetailTag = XmlDocument.Root.Element(DisplayDetailTag);
                    if (displayDetailTag != null)
                    {
                        // Symbol and display type are upper-cased. Each missing child becomes an
                        // empty string rather than null.
                        alert.Symbol = displayDetailTag.Element(SymbolTag) != null ? displayDetailTag.Element(SymbolTag).Value.ToUpper() : string.Empty;

                        alert.DisplayData = displayDetailTag.Element(DisplayDataTag) != null ?
                            displayDetailTag.Element(DisplayDataTag).Value : string.Empty;

                        alert.DisplayType = displayDetailTag.Element(DisplayTypeDescTag) != null ?
                            displayDetailTag.Element(DisplayTypeDescTag).Value.ToUpper() : string.Empty;
                    }
                    else if (alert.SystemFlag == Alert.DisplayAlertUIOnly || alert.SystemFlag == Alert.DisplayAlertUIAndData)
                    {
                        // If the display flag on the Msg Header specifies that an alert should
                        // be shown to the user then there should be a DisplayDetail element
                        logger.Error(MethodInfo.GetCurrentMethod(), $"Display alert missing Display XML - {alert.MessageId ?? string.Empty}");
                        // Cleared here as well, because this early return skips the clearing at
                        // the end of the method.
                        XmlDocument = null;
                        return null;
                    }
                    else
                    {
                        // With these empty strings, every path that reaches the switch has set
                        // DisplayData, which ParseTradeAlert searches with IndexOf.
                        alert.DisplayData = string.Empty;
                        alert.DisplayType = string.Empty;
                    }

                    //now parse remainder (detail) of alert
                    switch (alert.AlertType)
                    {
                        // AlertType is a property of Alert and is not assigned in this method. An
                        // alert type with no case here keeps only its header and display data.
                        case AlertTypes.TRADE_ALERT:
                            ParseTradeAlert(alert);
                            break;

                        case AlertTypes.POSITION_ALERT:
                            // Position alerts with message type CBUPD are cost-basis updates and
                            // go to the cost-basis parser instead.
                            if ("CBUPD".Equals(alert.MessageType))
                            {
                                ParseCostBasisAlert(alert);
                            }
                            else
                            {
                                ParsePositionAlert(alert);
                            }
                            break;

                        case AlertTypes.BALANCE_ALERT:
                            // SPBSM balance alerts use a wider tag set with credit and debit
                            // pairs; every other balance message type goes through
                            // ParseBalanceAlert.
                            if (alert.MessageType.Equals("SPBSM"))
                            {
                                ParseSPBSMBalanceAlert(alert);
                            }
                            else
                            {
                                ParseBalanceAlert(alert);
                            }
                            break;

                        case AlertTypes.OPEN_ORDER_ALERT:
                            ParseOpenOrderAlert(alert);
                            break;

                        case AlertTypes.SYSTEM_ALERT:
                            ParseSystemAlert(alert);
                            break;

                        case AlertTypes.ACCOUNT_ALERT:
                            ParseAccountAlert(alert);
                            break;
                    }

                    if (accountCollection != null && accountCollection.Count > 0)
                    {
                        // Matched on Number with an ordinal Equals. No match, or an alert with no
                        // account number, leaves AccountItem null.
                        alert.AccountItem = accountCollection.Where(acc => acc.Number.Equals(alert.AccountNumber)).FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches every exception, including missing required elements and format errors
                // thrown by the detail parsers, and turns it into a null result.
                logger.Error(MethodInfo.GetCurrentMethod(), "Unable to parse alert", ex);
                alert = null;
            }

            // Cleared so the thread-static field does not keep the document alive after the call.
            XmlDocument = null;
            return alert;
        }

        /// <summary>
        /// Fills the account, displayed time, order numbers, status, execution time, quantities,
        /// prices and currency data from MSG_DETAIL. It relies on XmlDocument and SessionModelData,
        /// so it only works when called from ParseAlert. MSG_DETAIL must exist, and any exception
        /// passes up to ParseAlert's catch.
        /// </summary>
        private static void ParseTradeAlert(Alert alert)
        {
            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);

            // ACCOUNT_NUM is preferred, and ACCT_NUM is used only when ACCOUNT_NUM is absent; with
            // neither, AccountNumber is left unset.
            string key = AccountTag;

            if (msgDetailTag.Element(key) == null)
            {
                key = AccountTag2;
            }

            if (msgDetailTag.Element(key) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(key).Value;
            }

            // The publisher timestamp becomes the displayed time whenever it is set; the text
            // search below runs only while it is still DateTime.MinValue.
            if (alert.PublisherTimeStamp != DateTime.MinValue)
            {
                alert.DisplayedDateTime = alert.PublisherTimeStamp;
            }
            else
            {
                DateTime execDateTime = new DateTime();
                string btTime = string.Empty;

                string searchStr = "Execution time:";
                // Looks for the time after the label Execution time:, or after Canceled. when that
                // label is missing.
                int btIndex = alert.DisplayData.IndexOf(searchStr);
                if (btIndex == -1)
                {
                    searchStr = "Canceled.";
                    btIndex = alert.DisplayData.IndexOf(searchStr);
                }
                if (btIndex != -1)
                {
                    // Skips the label and the one character after it. For display text ending in
                    // Execution time: 10:15:30 AM, the start lands on the 1 of 10.
                    btIndex = btIndex + searchStr.Length + 1;
                    searchStr = "AM";
                    // The end is the first AM after the start, extended by its two characters, so
                    // the slice in that example is 10:15:30 AM.
                    int etIndex = alert.DisplayData.IndexOf(searchStr, btIndex);
                    if (etIndex == -1)
                    {
                        searchStr = "PM";
                        etIndex = alert.DisplayData.IndexOf(searchStr);
                    }
                    if (etIndex != -1)
                    {
                        etIndex = etIndex + searchStr.Length;
                        btTime = alert.DisplayData.Substring(btIndex, etIndex - btIndex);
                    }
                }

                if (btTime != string.Empty)
                {
                    btTime = btTime.Trim();
                    // The sliced time is joined to the short date text of execDateTime and
                    // converted with Convert.ToDateTime, which uses the current culture.
                    string dtStr = string.Format("{0} {1}", execDateTime.ToShortDateString(), btTime);
                    execDateTime = Convert.ToDateTime(dtStr);
                }

                // Stays at the DateTime default when no time text was found.
                alert.DisplayedDateTime = execDateTime;
            }

            // if this is a Trade Alert, it must have an Order Number
            if (msgDetailTag.Element(OrderNumTag) == null)
            {
                // A missing order number becomes an empty string, never null, so the Equals calls
                // on OrderNumber in UpdatePartialExecutionInfo always have a value to call on.
                alert.OrderAlertData.OrderNumber = string.Empty;
            }
            else
            {
                alert.OrderAlertData.OrderNumber = msgDetailTag.Element(OrderNumTag).Value;
            }

            // if this is a Trade Alert, it must have an Order Number
            if (msgDetailTag.Element(FBSIOrderNumTag) == null)
            {
                alert.OrderAlertData.FBSIOrderNumber = string.Empty;
            }
            else
            {
                alert.OrderAlertData.FBSIOrderNumber = msgDetailTag.Element(FBSIOrderNumTag).Value;
            }

            // Starts as Unknown. It stays Unknown for status codes the switch does not list, and
            // for OREXP or ORNXP alerts that carry ORDER_STATUS.
            AlertOrderStatus orderStatus = AlertOrderStatus.Unknown;

            if (msgDetailTag.Element("ORDER_STATUS") != null)
            {
                // For the two expiration message types the status element is ignored, and
                // OrderStatusRaw is not set.
                if (!alert.MessageType.Equals("OREXP") && !alert.MessageType.Equals("ORNXP"))
                {
                    string statusCode = msgDetailTag.Element("ORDER_STATUS").Value;
                    alert.OrderAlertData.OrderStatusRaw = statusCode;

                    // Each single-character code maps to one status; for example, 4 gives
                    // PartiallyFilled and E gives ExecutionPending, and 2 is mapped to Unknown
                    // explicitly.
                    switch (statusCode)
                    {
                        case "0":
                            orderStatus = AlertOrderStatus.PartiallyFilledCancelPending;
                            break;

                        case "1":
                            orderStatus = AlertOrderStatus.Filled;
                            break;

                        case "2":
                            orderStatus = AlertOrderStatus.Unknown;
                            break;

                        case "3":
                            orderStatus = AlertOrderStatus.Open;
                            break;

                        case "4":
                            orderStatus = AlertOrderStatus.PartiallyFilled;
                            break;

                        case "5":
                            orderStatus = AlertOrderStatus.Error;
                            break;

                        case "6":
                            orderStatus = AlertOrderStatus.Cancelled;
                            break;

                        case "7":
                            orderStatus = AlertOrderStatus.CancelVerified;
                            break;

                        case "8":
                            orderStatus = AlertOrderStatus.SettlementPending;
                            break;

                        case "9":
                            orderStatus = AlertOrderStatus.PartiallyFilledCancelVerified;
                            break;

                        case "E":
                            orderStatus = AlertOrderStatus.ExecutionPending;
                            break;
                    }
                }
            }

            // The expiration statuses are set only when ORDER_STATUS is absent, so this block and
            // the code mapping above never both assign the status.
            if (msgDetailTag.Element("ORDER_STATUS") == null)
            {
                if (alert.MessageType.Equals("OREXP"))
                {
                    orderStatus = AlertOrderStatus.OrderHasExpired;
                }

                if (alert.MessageType.Equals("ORNXP"))
                {
                    orderStatus = AlertOrderStatus.OrderNearingExpiration;
                }
            }

            //adjust the order initial order status for system generated cancels
            if (msgDetailTag.Element(RptActionTag) != null)
            {
                // Runs after the code mapping and before the status is stored. With RPT_ACTION ND,
                // the statuses Unknown, Cancelled and CancelVerified all become
                // CancelledNothingDone; for example, code 6 with ND gives CancelledNothingDone.
                // Other statuses are kept.
                if (msgDetailTag.Element(RptActionTag).Value == "ND")
                {
                    switch (orderStatus)
                    {
                        case AlertOrderStatus.Unknown:
                        case AlertOrderStatus.Cancelled:
                        case AlertOrderStatus.CancelVerified:
                            orderStatus = AlertOrderStatus.CancelledNothingDone;
                            break;

                        default:
                            break;
                    }
                }
            }

            alert.OrderAlertData.OrderStatus = orderStatus;

            // get the execution date - if there is none an empty string will be sent back
            string executionDate = string.Empty;

            // EXEC_DATE is trimmed, so a value made only of spaces counts as empty and falls
            // through to CANCEL_DATE.
            if (msgDetailTag.Element("EXEC_DATE") != null)
            {
                executionDate = msgDetailTag.Element("EXEC_DATE").Value.Trim();
            }

            // The date falls back from EXEC_DATE to CANCEL_DATE, then to the session's
            // DratefenTime. The result must start with yyyyMMdd, for example "20160919" gives year
            // 2016, month 9, day 19. Shorter or non-numeric values throw.
            if (string.IsNullOrEmpty(executionDate))
            {
                if (msgDetailTag.Element(CancelDateTag) != null)
                {
                    executionDate = msgDetailTag.Element(CancelDateTag).Value.Trim();
                }
            }

            // Needs SessionModelData with a non-null DratefenTime, otherwise .Value throws and
            // ParseAlert drops the alert. D02 pads month and day, so month 9 becomes 09 and the
            // string keeps eight digits.
            if (string.IsNullOrEmpty(executionDate))
            {
                // this alert does't have an execution date, so we have to do something
                // construct a date from the session date time
                executionDate = string.Format(
                    "{0}{1:D02}{2:D02}",
                    SessionModelData.DratefenTime.Value.Year,
                    SessionModelData.DratefenTime.Value.Month,
                    SessionModelData.DratefenTime.Value.Day);
            }
            int year = int.Parse(executionDate.Substring(0, 4));
            int month = int.Parse(executionDate.Substring(4, 2));
            int day = int.Parse(executionDate.Substring(6, 2));

            // get the execution time - if there is none an empty string will be sent back
            // We handle the two cased because the way EXEC_TIME is being sent back is apparently
            // different from OLD FENS to NEW FENS
            int hour = 0;
            int min = 0;
            int sec = 0;
            string execTime = string.Empty;
            // RPT_ACTION_TIME wins over EXEC_TIME whenever the element exists, even when it is
            // empty; in that case EXEC_TIME is not read and the session fallback below applies.
            // Only the first four characters count: 1435 or 143522 gives hour 14 and minute 35,
            // and a value shorter than four characters throws.
            if (msgDetailTag.Element("RPT_ACTION_TIME") != null)
            {
                execTime = msgDetailTag.Element("RPT_ACTION_TIME").Value;
                if (!string.IsNullOrEmpty(execTime))
                {
                    execTime = execTime.Trim();
                    hour = int.Parse(execTime.Substring(0, 2));
                    min = int.Parse(execTime.Substring(2, 2));
                }
            }

            else if (msgDetailTag.Element("EXEC_TIME") != null)//NEW FENS CODE
            {
                execTime = msgDetailTag.Element("EXEC_TIME").Value;
                if (!string.IsNullOrEmpty(execTime))
                {
                    execTime = execTime.Trim();
                    hour = int.Parse(execTime.Substring(0, 2));
                    min = int.Parse(execTime.Substring(2, 2));
                }
            }

            // With no time available, the session's current hour and minute are used. If
            // DratefenTime is null, the time stays 00:00.
            if (string.IsNullOrEmpty(execTime))
            {
                // this alert does't have an execution time, so we have to do something
                // let's set this time to now
                if (SessionModelData.DratefenTime != null)
                {
                    hour = SessionModelData.DratefenTime.Value.Hour;
                    min = SessionModelData.DratefenTime.Value.Minute;
                }
            }

            // Seconds come only from EXEC_SEC. A missing or non-integer value leaves 0, even when
            // the hour and minute came from the session.
            string execSec = string.Empty;
            if (msgDetailTag.Element(SecondsTag) != null)
            {
                execSec = msgDetailTag.Element(SecondsTag).Value;
            }

            int execSeconds = 0;

            if (!string.IsNullOrEmpty(execSec) && int.TryParse(execSec, out execSeconds))
            {
                sec = execSeconds;
            }

            // Out-of-range parts, such as month 13 or hour 25, make the constructor throw
            // ArgumentOutOfRangeException, which ends the parse in ParseAlert's catch.
            alert.OrderAlertData.ExecutionTime = new DateTime(year, month, day, hour, min, sec);

            // Reset to an empty string so the E and EF comparisons below never meet null.
            alert.OrderAlertData.OrderAction = string.Empty;
            if (msgDetailTag.Element(OrderActionTag) != null)
            {
                alert.OrderAlertData.OrderAction = msgDetailTag.Element(OrderActionTag).Value;
            }

            if (msgDetailTag.Element(RptActionTag) != null)
            {
                // RptAction is stored only when the element is present; the ND check above reads
                // the element directly rather than this property.
                alert.RptAction = msgDetailTag.Element(RptActionTag).Value;
            }

            //need to check for discrete alerts like OPTION, Futures etc here, but cant
            if (alert.OrderAlertData.OrderAction == "E"
                || alert.OrderAlertData.OrderAction == "EF")
            {
                if (alert.OrderAlertData.OrderStatus == AlertOrderStatus.Filled)
                {
                    alert.IsDiscrete = true;

                    string data = alert.DisplayData;
                    int i = data.IndexOf(": BOT ");

                    if (i != -1)
                    {
                        string detail = string.Empty;

                        //New format wave19
                        if (msgDetailTag.Element("BoughtSymbol") != null)
                        {
                            // A non-empty BoughtSymbol element takes precedence over parsing the
                            // display text.
                            detail = msgDetailTag.Element("BoughtSymbol").Value;

                            if (detail == null)
                            {
                                detail = string.Empty;
                            }
                        }

                        if (string.IsNullOrEmpty(detail))
                        {
                            // Otherwise the symbol is the last space-separated word before : BOT.
                            // For Order 123 ABC: BOT 10, the text before the marker is Order 123
                            // ABC and the word is ABC.
                            string textBefore = data.Substring(0, i);
                            i = textBefore.LastIndexOf(" ");

                            if (i != -1)
                            {
                                detail = textBefore.Substring(i + 1);
                            }
                        }

                        // An empty result keeps the symbol read from DISPLAY_SYMBOL.
                        if (detail != string.Empty)
                        {
                            alert.Symbol = detail;
                        }
                    }
                }
            }
            else if (msgDetailTag.Element("SEC_TYPE") != null)
            {
                string secType = msgDetailTag.Element("SEC_TYPE").Value.Trim();

                // Codes 1 to 4 are not discrete; 5, 6, 7 and C are treasury issues; any other
                // code, including one that is empty after Trim, is discrete. When SEC_TYPE is
                // absent, IsDiscrete keeps its current value.
                switch (secType)
                {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                        alert.IsDiscrete = false;
                        break;

                    case "5":
                    case "6":
                    case "7":
                    case "C":
                        alert.SecType = SecurityType.TREASURY_ISSUE;
                        alert.IsDiscrete = true;
                        break;

                    default:
                        //Some order will NOT have Sec_Type in alert from fens, it might be option orded (that what we know so far
                        //288 production alerts confirmed this
                        alert.IsDiscrete = true;
                        break;
                }
            }

            string qoStr = string.Empty;
            if (msgDetailTag.Element(OriginalQtyTag) != null)
            {
                qoStr = msgDetailTag.Element(OriginalQtyTag).Value;
            }

            decimal qo = 0;

            // Each numeric field below is assigned only when present and parseable. Otherwise the
            // OrderAlertData default stays in place. decimal.TryParse uses the invariant culture.
            if (!string.IsNullOrEmpty(qoStr) && decimal.TryParse(qoStr, NumberStyles.Number, CultureInfo.InvariantCulture, out qo))
            {
                alert.OrderAlertData.OriginalQuantity = qo;
            }

            string qeStr = string.Empty;
            if (msgDetailTag.Element(ExecutedQtyTag) != null)
            {
                qeStr = msgDetailTag.Element(ExecutedQtyTag).Value;
            }

            decimal qe = 0;
            if (!string.IsNullOrEmpty(qeStr) && decimal.TryParse(qeStr, NumberStyles.Number, CultureInfo.InvariantCulture, out qe))
            {
                alert.OrderAlertData.ExecutedQuantity = qe;
            }

            string qeSharesStr = string.Empty;
            if (msgDetailTag.Element(ExecutedSharesTag) != null)
            {
                qeSharesStr = msgDetailTag.Element(ExecutedSharesTag).Value;
            }

            decimal qeShares = 0;
            if (!string.IsNullOrEmpty(qeSharesStr) && decimal.TryParse(qeSharesStr, NumberStyles.Number, CultureInfo.InvariantCulture, out qeShares))
            {
                alert.OrderAlertData.ExecutedShares = qeShares;
            }

            string totalAmountStr = string.Empty;
            if (msgDetailTag.Element(TotalAmountTag) != null)
            {
                totalAmountStr = msgDetailTag.Element(TotalAmountTag).Value;
            }

            decimal totalAmt = 0;
            if (!string.IsNullOrEmpty(totalAmountStr) && decimal.TryParse(totalAmountStr, NumberStyles.Number, CultureInfo.InvariantCulture, out totalAmt))
            {
                alert.OrderAlertData.Total = totalAmt;
            }

            string exchangeRateStr = string.Empty;
            if (msgDetailTag.Element(ExchangeRateTag) != null)
            {
                exchangeRateStr = msgDetailTag.Element(ExchangeRateTag).Value;
            }

            decimal exchangeRate = 0;
            if (!string.IsNullOrEmpty(exchangeRateStr) && decimal.TryParse(exchangeRateStr, NumberStyles.Number, CultureInfo.InvariantCulture, out exchangeRate))
            {
                alert.OrderAlertData.ExchangeRate = exchangeRate;
            }

            string fromQuantityStr = string.Empty;
            if (msgDetailTag.Element(FromQuantityTag) != null)
            {
                fromQuantityStr = msgDetailTag.Element(FromQuantityTag).Value;
            }

            decimal fromQuantity = 0;
            if (!string.IsNullOrEmpty(fromQuantityStr) && decimal.TryParse(fromQuantityStr, NumberStyles.Number, CultureInfo.InvariantCulture, out fromQuantity))
            {
                alert.OrderAlertData.FromQuantity = fromQuantity;
            }

            string toQuantityStr = string.Empty;
            if (msgDetailTag.Element(ToQuantityTag) != null)
            {
                toQuantityStr = msgDetailTag.Element(ToQuantityTag).Value;
            }

            decimal toQuantity = 0;
            if (!string.IsNullOrEmpty(toQuantityStr) && decimal.TryParse(toQuantityStr, NumberStyles.Number, CultureInfo.InvariantCulture, out toQuantity))
            {
                alert.OrderAlertData.ToQuantity = toQuantity;
            }

            string fullRequestAlertIndicator = string.Empty;
            if (msgDetailTag.Element(FullRequestIndicatorTag) != null)
            {
                fullRequestAlertIndicator = msgDetailTag.Element(FullRequestIndicatorTag).Value;
            }

            // Exact match on Y only; y, N, an empty value or a missing element all give false.
            alert.OrderAlertData.IsFullRequestRequired = fullRequestAlertIndicator.Equals("Y");

            // An MFCEX alert whose status is still Unknown counts as filled when both quantities
            // match, for example original 50 and executed 50. If neither quantity was present,
            // both keep their OrderAlertData defaults and the comparison uses those.
            if (alert.OrderAlertData.OrderStatus == AlertOrderStatus.Unknown
                && alert.MessageType == "MFCEX"
                && alert.OrderAlertData.OriginalQuantity == alert.OrderAlertData.ExecutedQuantity)
            {
                alert.OrderAlertData.OrderStatus = AlertOrderStatus.Filled;
            }

            // Rewrites the display text of filled orders whose executed share count differs from
            // the ordered quantity.
            if (alert.OrderAlertData.OrderStatus == AlertOrderStatus.Filled)
            {
                bool isFractionalTrade = true;

                // MF_QTY_TYPE D marks the trade as not fractional and skips the rewrite; a missing
                // element counts as fractional.
                if (msgDetailTag.Element("MF_QTY_TYPE") != null)
                {
                    string mfQtyTypeVal = msgDetailTag.Element("MF_QTY_TYPE").Value.Trim();

                    if (mfQtyTypeVal == "D")
                    {
                        isFractionalTrade = false;
                    }
                }

                // Example: ORIGINAL_QTY 500, EXECUTED_QTY 500 and EXEC_SHRS 12.345 pass every
                // test. The text partially filled: then becomes filled:, and Shares remaining: 0.
                // is inserted before the Execution time: marker that has three leading spaces; if
                // that marker is absent, only the wording changes.
                if (isFractionalTrade && alert.OrderAlertData.ExecutedQuantity == alert.OrderAlertData.OriginalQuantity
                    && msgDetailTag.Element(ExecutedSharesTag) != null)
                {
                    decimal execShares = new decimal(0);
                    string shareStr = msgDetailTag.Element(ExecutedSharesTag).Value;

                    if (decimal.TryParse(shareStr, NumberStyles.Number, CultureInfo.InvariantCulture, out execShares))
                    {
                        if (execShares != alert.OrderAlertData.OriginalQuantity)
                        {
                            //for fractional trades the ExecuteQty field is not provided, so we blindly set it to OriginalQty
                            string dispText = alert.DisplayData;

                            // Nothing changes unless the display text contains the exact phrase
                            // partially filled: with its trailing space.
                            if (dispText.Contains("partially filled: "))
                            {
                                dispText = dispText.Replace("partially filled: ", "filled: ");
                                int executionTimeIndex = dispText.IndexOf("   Execution time:");
                                if (executionTimeIndex != -1)
                                {
                                    dispText = dispText.Insert(executionTimeIndex, " Shares remaining: 0.");
                                }

                                alert.DisplayData = dispText;
                            }
                        }
                    }
                }
            }

            // Parsed as an int; UpdatePartialExecutionInfo orders and prunes alerts by this
            // number.
            string execSeqStr = string.Empty;
            if (msgDetailTag.Element("EXEC_SEQ_NUM") != null)
            {
                execSeqStr = msgDetailTag.Element("EXEC_SEQ_NUM").Value;
            }

            int execSeq = 0;
            if (!string.IsNullOrEmpty(execSeqStr) && int.TryParse(execSeqStr, out execSeq))
            {
                alert.OrderAlertData.ExecutionSequenceNumber = execSeq;
            }

            string currentQtyStr = string.Empty;
            if (msgDetailTag.Element("CURRENT_QTY") != null)
            {
                currentQtyStr = msgDetailTag.Element("CURRENT_QTY").Value;
            }

            // CURRENT_QTY must be an integer string: 10.5 fails int.TryParse, and
            // RemainingQuantity keeps its previous value. execSeq is only scratch here, because
            // ExecutionSequenceNumber has already been assigned.
            if (!string.IsNullOrEmpty(currentQtyStr) && int.TryParse(currentQtyStr, out execSeq))
            {
                alert.OrderAlertData.RemainingQuantity = execSeq;
            }

            string priceStr = string.Empty;
            if (msgDetailTag.Element(PriceTag) != null)
            {
                priceStr = msgDetailTag.Element(PriceTag).Value;
            }

            decimal executionPrice;

            if (!string.IsNullOrEmpty(priceStr) && decimal.TryParse(priceStr, NumberStyles.Number, CultureInfo.InvariantCulture, out executionPrice))
            {
                alert.OrderAlertData.ExecutionPrice = executionPrice;
            }

            //parse the AveragePrice, if it is missing, then leave the field with its initial value of zero
            string avgPriceStr = string.Empty;
            if (msgDetailTag.Element(AvgPriceTag) != null)
            {
                avgPriceStr = msgDetailTag.Element(AvgPriceTag).Value;
            }

            decimal averagePrice;

            if (!string.IsNullOrEmpty(avgPriceStr) && decimal.TryParse(avgPriceStr, NumberStyles.Number, CultureInfo.InvariantCulture, out averagePrice))
            {
                alert.OrderAlertData.AveragePrice = averagePrice;
            }

            // Try retrieving FX_TO_CURRENCY_CD value
            if (msgDetailTag.Element("FX_TO_CURRENCY_CD") != null)
            {
                alert.OrderAlertData.ToCurrency = msgDetailTag.Element("FX_TO_CURRENCY_CD").Value;
            }

            // Try retrieving FX_FROM_CURRENCY_CD value
            if (msgDetailTag.Element("FX_FROM_CURRENCY_CD") != null)
            {
                alert.OrderAlertData.FromCurrency = msgDetailTag.Element("FX_FROM_CURRENCY_CD").Value;
            }

            // Reset before the check so the flag reflects only this alert's data.
            alert.OrderAlertData.IsCurrencyExchange = false;

            // Applies only when no symbol was found. FX_FROM_CURRENCY_CD USD and FX_TO_CURRENCY_CD
            // EUR give the symbol USD to EUR and the quote symbol EUR.
            if (string.IsNullOrEmpty(alert.Symbol) && !string.IsNullOrEmpty(alert.OrderAlertData.ToCurrency) && !string.IsNullOrEmpty(alert.OrderAlertData.FromCurrency))
            {
                alert.OrderAlertData.IsCurrencyExchange = true;
                alert.Symbol = string.Format("{0} to {1}", alert.OrderAlertData.FromCurrency, alert.OrderAlertData.ToCurrency);
                alert.QuoteSymbol = alert.OrderAlertData.ToCurrency; // temporary - so we can take advantage of currency quote matching for now
            }

            //parse the cancel date
            if (msgDetailTag.Element(CancelDateTag) != null)
            {
                string cancellationDate = msgDetailTag.Element(CancelDateTag).Value;
                // Reuses year, month and day after ExecutionTime has been built, so overwriting
                // them here cannot change that value. A non-blank value shorter than eight
                // characters makes Substring throw; a non-numeric part leaves CancelDate unset.
                if (!string.IsNullOrWhiteSpace(cancellationDate) &&
                    int.TryParse(cancellationDate.Substring(0, 4), out year) &&
                    int.TryParse(cancellationDate.Substring(4, 2), out month) &&
                    int.TryParse(cancellationDate.Substring(6, 2), out day))
                {
                    alert.OrderAlertData.CancelDate = new DateTime(year, month, day);
                }
            }
        }

        /// <summary>
        /// Reads the account, identifiers, account type, quantity and update time of a position
        /// alert. ACCT_TY_C and TRADING_QTY are required: if either is missing, the element lookup
        /// gives null and ParseAlert's catch drops the alert.
        /// </summary>
        private static void ParsePositionAlert(Alert alert)
        {
            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);

            if (msgDetailTag.Element(AccountTag) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(AccountTag).Value;
            }

            // A non-blank UPLD_TRAN_CUSIP marks a currency position, and its value becomes the
            // Cusip.
            if (IsValidTag(msgDetailTag, CurrencyCusipTag))
            {
                //this is a currency position alert
                alert.PositionAlertData.IsCurrencyPositionAlert = true;
                alert.PositionAlertData.Cusip = msgDetailTag.Element(CurrencyCusipTag).Value;
                // The currency symbol is CURRENCY_CODE followed by =, falling back to CUSIP
                // followed by =; for example, EUR gives EUR=. If neither is non-blank, the symbol
                // is empty.
                alert.PositionAlertData.CurrencySymbol = IsValidTag(msgDetailTag, CurrencyCodeTag) ? msgDetailTag.Element(CurrencyCodeTag).Value + "=" :
                                                         IsValidTag(msgDetailTag, CusipTag) ? msgDetailTag.Element(CusipTag).Value + "=" : string.Empty;
            }
            else
            {
                alert.PositionAlertData.IsCurrencyPositionAlert = false;
                alert.PositionAlertData.CurrencySymbol = string.Empty;
                // IsValidTag makes a blank CUSIP element give an empty string.
                alert.PositionAlertData.Cusip = IsValidTag(msgDetailTag, CusipTag) ? msgDetailTag.Element(CusipTag).Value : string.Empty;
            }

            // SEDOL is copied as sent, including any whitespace, since only its presence is
            // checked.
            alert.PositionAlertData.Sedol = msgDetailTag.Element(SedolTag) != null ? msgDetailTag.Element(SedolTag).Value : string.Empty;

            //Format is 1,2 or 3 (cash, margin or short)
            alert.PositionAlertData.AccountType = Convert.ToInt32(msgDetailTag.Element(AccountTypeCodeTag).Value);
            // Parsed with the invariant culture, so the decimal separator must be a dot, as in
            // 1234.5.
            alert.PositionAlertData.Quantity = Convert.ToDouble(msgDetailTag.Element(TradingQuantityTag).Value, CultureInfo.InvariantCulture);

            // A missing UPDT_TIMESTMP gives DateTime.MinValue; a present value must match
            // DateFormat exactly or the parse throws.
            alert.PositionAlertData.UpdateTimestamp = msgDetailTag.Element(UpdtTimestmpTag) == null ?
                                                      DateTime.MinValue :
                                                      DateTime.ParseExact(msgDetailTag.GetElemValue(UpdtTimestmpTag), DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the cost-basis fields. Numbers are converted with the invariant culture and
        /// timestamps with DateFormat, and an absent timestamp element becomes DateTime.MinValue.
        /// </summary>
        private static void ParseCostBasisAlert(Alert alert)
        {
            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);

            if (msgDetailTag.Element(AccountTag) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(AccountTag).Value;
            }

            alert.CostBasisAlertData.AssetId = msgDetailTag.GetElemValue(CBAssetCodeTag);
            alert.CostBasisAlertData.CostBasis = msgDetailTag.GetElemValue(CBCostBasisTag, s => Convert.ToDouble(s, CultureInfo.InvariantCulture));
            alert.CostBasisAlertData.CostBasisPerShare = msgDetailTag.GetElemValue(CBCostBasisPerShareTag, s => Convert.ToDouble(s, CultureInfo.InvariantCulture));
            alert.CostBasisAlertData.Cusip = msgDetailTag.GetElemValue(CusipTag);
            alert.CostBasisAlertData.InpiUpdateTimestamp = msgDetailTag.Element(CBInpiUpdateTimestampTag) == null ?
                                                           DateTime.MinValue :
                                                           DateTime.ParseExact(msgDetailTag.GetElemValue(CBInpiUpdateTimestampTag), DateFormat, CultureInfo.InvariantCulture);

            alert.CostBasisAlertData.LastRecalcTimeStamp = msgDetailTag.Element(CBLastRecalcTimeStampTag) == null ?
                                                           DateTime.MinValue :
                                                           DateTime.ParseExact(msgDetailTag.GetElemValue(CBLastRecalcTimeStampTag), DateFormat, CultureInfo.InvariantCulture);

            alert.CostBasisAlertData.Quantity = msgDetailTag.GetElemValue(CBQuantityTag, s => Convert.ToDouble(s, CultureInfo.InvariantCulture));
            alert.CostBasisAlertData.AccountType = msgDetailTag.GetElemValue(CBAccountTypeTag, Convert.ToInt32);
            // The integer code is cast to CostBasisRecalcStatusCode without a range check, so a
            // code with no matching member is stored as a bare number.
            alert.CostBasisAlertData.RecalcStatCode = (CostBasisRecalcStatusCode)msgDetailTag.GetElemValue(CBRecalcStatCodeTag, Convert.ToInt32);

            alert.CostBasisAlertData.UpdateTimestamp = msgDetailTag.Element(UpdtTimestmpTag) == null ?
                                                       DateTime.MinValue :
                                                       DateTime.ParseExact(msgDetailTag.GetElemValue(UpdtTimestmpTag), DateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fills the broad set of SPBSM balance fields, then resolves paired credit and debit tags
        /// into single signed values. The debit side is negated, so within each pair a credit is
        /// positive and a debit is negative.
        /// </summary>
        private static void ParseSPBSMBalanceAlert(Alert alert)
        {
            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);

            if (msgDetailTag.Element(AccountTag) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(AccountTag).Value;
            }

            // Every value here is converted with the invariant culture, so a comma is not read as
            // a decimal separator.
            alert.BalancesAlertData.ForCashTrades = msgDetailTag.GetElemValue(OOCashAvailPurchSecTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.TotalCashAndMargin = msgDetailTag.GetElemValue(OOTotCashMarginBuyPowerTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.SettledCash = msgDetailTag.GetElemValue(IntraSettledCashBalTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.ForNonMarginSecurities = msgDetailTag.GetElemValue(OONonmarginSecBuyPowerTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.TotalAccountValue = msgDetailTag.GetElemValue(IntraNetWorthSignedTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.IntradayBuyingPower = msgDetailTag.GetElemValue(OODayTradeBPTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.Options = msgDetailTag.GetElemValue(IntraOptionMktFundTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.OptionsInTheMoney = msgDetailTag.GetElemValue(IntraOptionInTheMoneyAmountTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.HeldShort = msgDetailTag.GetElemValue(IntraShortMktValueTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.CashCoveredPutReserve = msgDetailTag.GetElemValue(CashCoverPutCreditTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.CashSpreadReserve = msgDetailTag.GetElemValue(IntraOptionRequirementsTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.MarginEquity = msgDetailTag.GetElemValue(MarginEquityTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.MarginEquityPercentage = msgDetailTag.GetElemValue(MarginEquityPercentTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.ForMarginTrades = msgDetailTag.GetElemValue(OOMarginBuyPowerTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.AvailableToWithdraw = msgDetailTag.GetElemValue(RunCollectedBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.Cash = msgDetailTag.GetElemValue(CashAvailWithdrawTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.ForCorporateBonds = msgDetailTag.GetElemValue(OOBuyPowerCorpTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.ForMunicipalBonds = msgDetailTag.GetElemValue(OOBuyPowrMuniBondsTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.ForGovernmentBonds = msgDetailTag.GetElemValue(OOBuyPowrGovtBondsTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.BuyingPowerUsed = msgDetailTag.GetElemValue(BuyingPowerUsedTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.BuyingPowerTodaysExecutedTransactions = msgDetailTag.GetElemValue(BuyingPowerImpactActivityTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.BuyingPowerCommittedToOpenOrders = msgDetailTag.GetElemValue(BuyingPowerCommitOpenordTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.PurchasingPowerUsed = msgDetailTag.GetElemValue(PurchPowerUsedTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.PurchasingPowerTodaysExecutedTransactions = msgDetailTag.GetElemValue(PurchPowerImpactActivityTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.PurchasingPowerCommittedToOpenOrders = msgDetailTag.GetElemValue(PurchPowerCommitOpenordTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.PrecMetalMktValue = msgDetailTag.GetElemValue(IntraPrecMetalMktValTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.IntraUnCollectedBalance = msgDetailTag.GetElemValue(IntraUncollectedBalTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.RcbRetail = msgDetailTag.GetElemValue(IntraRcbRetailTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.HeldInMargin = msgDetailTag.GetElemValue(IntraMarginMktValTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            alert.BalancesAlertData.AvlNoMrgnImAmt = msgDetailTag.GetElemValue(OOAvlNoMarginImAmtTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            // BUYING_POWER_COMMIT_OPENORD is also read into BuyingPowerCommittedToOpenOrders
            // above, so both properties get the same value.
            alert.BalancesAlertData.BuyingPowerCommitOpenOrd = msgDetailTag.GetElemValue(BuyingPowerCommitOpenordTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

            // when cashCrDebit > 0 , cashDrDebit will not exist in SPBSM alert.
            // when cashCrDebit = 0 or null, chashDrDebit will exist in SPBSM alert.
            // use cashCrDebit first, if cashCrDebit does not exist, use cashDrDebit
            var intraCrDebit = msgDetailTag.Element(CashIntradayCrBalanceTag);
            var intraDrDebit = msgDetailTag.Element(CashIntradayDbBalanceTag);
            var intraOODebit = msgDetailTag.Element(CashIntradayOOBalanceTag);

            // The order of priority is credit, then debit, then the third balance tag. A blank
            // credit with a debit of 1200.50 gives UnsettledTrades -1200.50. If all three are
            // blank or absent, UnsettledTrades is not assigned.
            if (intraCrDebit != null && !string.IsNullOrWhiteSpace(intraCrDebit.Value))
            {
                alert.BalancesAlertData.UnsettledTrades = msgDetailTag.GetElemValue(CashIntradayCrBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            }
            else if (intraDrDebit != null && !string.IsNullOrWhiteSpace(intraDrDebit.Value))
            {
                alert.BalancesAlertData.UnsettledTrades = msgDetailTag.GetElemValue(CashIntradayDbBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture)) * (-1);
            }
            else if (intraOODebit != null && !string.IsNullOrWhiteSpace(intraOODebit.Value))
            {
                // The third balance tag keeps the sign it was sent with.
                alert.BalancesAlertData.UnsettledTrades = msgDetailTag.GetElemValue(CashIntradayOOBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            }

            // when houseCall > 0 , houseSurplus will not exist in SPBSM alert.
            // when houseCall = 0 or null, houseSurplus will exist in SPBSM alert.
            // use houseCall first, if houseCall does not exist, use houseSurplus
            var houseCall = msgDetailTag.Element(IntraHouseCallTag);
            var houseSurplus = msgDetailTag.Element(IntraHouseSurplusTag);

            // A call is stored as negative and a surplus as positive: a house call of 300 gives
            // -300, while a house surplus of 300 gives 300.
            if (houseCall != null && !string.IsNullOrWhiteSpace(houseCall.Value))
            {
                alert.BalancesAlertData.HouseCallSurplus = msgDetailTag.GetElemValue(IntraHouseCallTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture)) * (-1);
            }
            else if (houseSurplus != null && !string.IsNullOrWhiteSpace(houseSurplus.Value))
            {
                alert.BalancesAlertData.HouseCallSurplus = msgDetailTag.GetElemValue(IntraHouseSurplusTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            }

            var marginBalanceCr = msgDetailTag.Element(MarginIntradayCrBalanceTag);
            var marginBalanceDb = msgDetailTag.Element(MarginIntradayDrBalanceTag);
            var marginBalanceOO = msgDetailTag.Element(MarginIntradayOOBalanceTag);

            // Same order as the cash balance: the credit as sent, then the debit negated, then the
            // third tag unchanged.
            if (marginBalanceCr != null && !string.IsNullOrWhiteSpace(marginBalanceCr.Value))
            {
                alert.BalancesAlertData.MarginBalance = msgDetailTag.GetElemValue(MarginIntradayCrBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            }
            else if (marginBalanceDb != null && !string.IsNullOrWhiteSpace(marginBalanceDb.Value))
            {
                alert.BalancesAlertData.MarginBalance = msgDetailTag.GetElemValue(MarginIntradayDrBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture)) * (-1);
            }
            else if (marginBalanceOO != null && !string.IsNullOrWhiteSpace(marginBalanceOO.Value))
            {
                alert.BalancesAlertData.MarginBalance = msgDetailTag.GetElemValue(MarginIntradayOOBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            }

            var shortBalanceCr = msgDetailTag.Element(ShortIntradayCrBalanceTag);
            var shortBalanceDb = msgDetailTag.Element(ShortIntradayDrBalanceTag);

            // The short balance has only a credit and a debit tag; with both blank, ShortBalance
            // is not assigned.
            if (shortBalanceCr != null && !string.IsNullOrWhiteSpace(shortBalanceCr.Value))
            {
                alert.BalancesAlertData.ShortBalance = msgDetailTag.GetElemValue(ShortIntradayCrBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            }
            else if (shortBalanceDb != null && !string.IsNullOrWhiteSpace(shortBalanceDb.Value))
            {
                alert.BalancesAlertData.ShortBalance = msgDetailTag.GetElemValue(ShortIntradayDrBalanceTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture)) * (-1);
            }

            var intraSma = msgDetailTag.Element(IntraSmaTag);
            var intraFedCall = msgDetailTag.Element(IntraFedCallTag);

            // INTRA_SMA is preferred and kept positive; INTRA_FED_CALL is used, negated, only when
            // INTRA_SMA is blank.
            if (intraSma != null && !string.IsNullOrWhiteSpace(intraSma.Value))
            {
                alert.BalancesAlertData.FederalCall = msgDetailTag.GetElemValue(IntraSmaTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            }
            else if (intraFedCall != null && !string.IsNullOrWhiteSpace(intraFedCall.Value))
            {
                alert.BalancesAlertData.FederalCall = msgDetailTag.GetElemValue(IntraFedCallTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture)) * (-1);
            }

            // Dividend, when-issued and DVP/RVP decide by the converted value rather than by
            // presence. A credit above 0 wins; otherwise a positive debit is negated, and any
            // other case gives 0. A credit of 0 with a debit of 25.50 gives -25.50; a credit of 0
            // with a debit of 0 gives 0.
            decimal cashCrDividend = msgDetailTag.GetElemValue(IntradayCrDividendTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            if (cashCrDividend > 0)
            {
                alert.BalancesAlertData.Dividend = cashCrDividend;
            }
            else
            {
                decimal cashDrDividend = msgDetailTag.GetElemValue(IntradayDbDividendTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
                alert.BalancesAlertData.Dividend = cashDrDividend > 0 ? cashDrDividend * (-1) : 0;
            }

            decimal cashCrWhenIssuance = msgDetailTag.GetElemValue(IntradayCrWhenIssueTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            if (cashCrWhenIssuance > 0)
            {
                alert.BalancesAlertData.CashWhenIssue = cashCrWhenIssuance;
            }
            else
            {
                decimal cashDrWhenIssuance = msgDetailTag.GetElemValue(IntradayDbWhenIssueTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
                alert.BalancesAlertData.CashWhenIssue = cashDrWhenIssuance > 0 ? cashDrWhenIssuance * (-1) : 0;
            }

            decimal cashCrDVPRVP = msgDetailTag.GetElemValue(IntradayCrDVPRVPTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));
            if (cashCrDVPRVP > 0)
            {
                alert.BalancesAlertData.CashDVPRVP = cashCrDVPRVP;
            }
            else
            {
                decimal cashDrDVPRVP = msgDetailTag.GetElemValue(IntradayDbDVPRVPTag, s => Convert.ToDecimal(s, CultureInfo.InvariantCulture));

                alert.BalancesAlertData.CashDVPRVP = cashDrDVPRVP > 0 ? cashDrDVPRVP * (-1) : 0;
            }

            // SPBSM stores the publisher timestamp, formatted by DateTime.ToString in the current
            // culture, instead of reading an update-timestamp tag.
            alert.BalancesAlertData.UpdateTimeStamp = alert.PublisherTimeStamp.ToString();
        }

        /// <summary>
        /// Fills non-SPBSM balance alerts. Blank or whitespace values are skipped so
        /// Convert.ToDecimal does not throw on them. Non-blank values must parse in the invariant
        /// culture.
        /// </summary>
        private static void ParseBalanceAlert(Alert alert)
        {
            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);
            XElement ccbpElement;
            XElement cmbpElement;
            XElement acElement;
            XElement mbpElement;
            XElement nmbpElement;
            XElement boElement;

            if (msgDetailTag.Element(AccountTag) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(AccountTag).Value;
            }

            // Each element is fetched once and checked for null and for blank text before
            // conversion; an absent or blank tag leaves its property at whatever value it already
            // held.
            ccbpElement = msgDetailTag.Element(CashBuyingPowerTag);
            cmbpElement = msgDetailTag.Element(CashMarginBuyPowerTag);
            acElement = msgDetailTag.Element(SettledCashTag);
            mbpElement = msgDetailTag.Element(MarginBuyingPowerTag);
            nmbpElement = msgDetailTag.Element(NonMarginBuyPowerTag);
            boElement = msgDetailTag.Element(BuyingPowerCommitOpenordTag);

            //grab shares of Cash and Margin specific items
            if (ccbpElement != null && ccbpElement.Value.Trim().Length > 0)
            {
                alert.BalancesAlertData.CashBuyingPower = Convert.ToDecimal(ccbpElement.Value, CultureInfo.InvariantCulture);
            }
            if (cmbpElement != null && cmbpElement.Value.Trim().Length > 0)
            {
                alert.BalancesAlertData.CashMarginBuyPower = Convert.ToDecimal(cmbpElement.Value, CultureInfo.InvariantCulture);
            }
            if (acElement != null && acElement.Value.Trim().Length > 0)
            {
                alert.BalancesAlertData.SettledCash = Convert.ToDecimal(acElement.Value, CultureInfo.InvariantCulture);
            }
            if (mbpElement != null && mbpElement.Value.Trim().Length > 0)
            {
                alert.BalancesAlertData.MarginBuyingPower = Convert.ToDecimal(mbpElement.Value, CultureInfo.InvariantCulture);
            }
            if (nmbpElement != null && nmbpElement.Value.Trim().Length > 0)
            {
                alert.BalancesAlertData.NonMarginBuyPower = Convert.ToDecimal(nmbpElement.Value, CultureInfo.InvariantCulture);
            }
            if (boElement != null && boElement.Value.Trim().Length > 0)
            {
                alert.BalancesAlertData.BuyingPowerCommitOpenOrd = Convert.ToDecimal(boElement.Value, CultureInfo.InvariantCulture);
            }

            //unsettled trades
            if (alert.MessageType == "SPBDT")
            {
                // Only SPBDT alerts set UnsettledTrades here: the credit as sent, otherwise the
                // debit negated, and with neither the value is forced to 0. The SPBSM path
                // differs, because there it is left unassigned.
                XElement unsettledTradesCrElement = msgDetailTag.Element(UnsettledTradeCRTag);
                XElement unsettledTradesDbElement = msgDetailTag.Element(UnsettledTradeDBTag);

                if (unsettledTradesCrElement != null && unsettledTradesCrElement.Value.Trim().Length > 0)
                {
                    alert.BalancesAlertData.UnsettledTrades = Convert.ToDecimal(unsettledTradesCrElement.Value, CultureInfo.InvariantCulture);
                }
                else if (unsettledTradesDbElement != null && unsettledTradesDbElement.Value.Trim().Length > 0)
                {
                    alert.BalancesAlertData.UnsettledTrades = Convert.ToDecimal(unsettledTradesDbElement.Value, CultureInfo.InvariantCulture) * -1;
                }
                else
                {
                    //CASH_CR_BAL and CASH_DB_BAL will not exist somtimes
                    alert.BalancesAlertData.UnsettledTrades = 0;
                }
            }

            // Always SPBMA and SPBSM both include the account level PUBLISHER_TMST.
            //SPBDT include only the UPDT_TIMESTMP
            alert.BalancesAlertData.UpdateTimeStamp = XmlDocument.Root.Element(
                MsgDetailTag).Element(UpdtTimestmpTag).Value;
        }

        /// <summary>
        /// Sets only the account and the two order numbers; a missing order number becomes an empty
        /// string.
        /// </summary>
        private static void ParseOpenOrderAlert(Alert alert)
        {
            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);

            if (msgDetailTag.Element(AccountTag) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(AccountTag).Value;
            }

            if (msgDetailTag.Element(OrderNumTag) == null)
            {
                alert.OrderAlertData.OrderNumber = string.Empty;
            }
            else
            {
                alert.OrderAlertData.OrderNumber = msgDetailTag.Element(OrderNumTag).Value;
            }

            // if this is an Open Order Alert, it must have an FBSI Order_Number
            if (msgDetailTag.Element(FBSIOrderNumTag) == null)
            {
                alert.OrderAlertData.FBSIOrderNumber = string.Empty;
            }
            else
            {
                alert.OrderAlertData.FBSIOrderNumber = msgDetailTag.Element(FBSIOrderNumTag).Value;
            }
        }

        /// <summary>
        /// Reads the account and the two FBSI cycle values. Both are parsed with the full
        /// DateFormat pattern, even the time field, so each present value must contain a complete
        /// date and time.
        /// </summary>
        private static void ParseSystemAlert(Alert alert)
        {
            CultureInfo cultureInfo = CultureInfo.InvariantCulture;

            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);

            if (msgDetailTag.Element(AccountTag) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(AccountTag).Value;
            }

            if (msgDetailTag.Element(FBSICycleLastDateTag) != null)
            {
                alert.FBSICycleLastDate = DateTime.ParseExact(msgDetailTag.Element(FBSICycleLastDateTag).Value, DateFormat, cultureInfo);
            }

            if (msgDetailTag.Element(FBSICycleLastTimeTag) != null)
            {
                alert.FBSICycleLastTime = DateTime.ParseExact(msgDetailTag.Element(FBSICycleLastTimeTag).Value, DateFormat, cultureInfo);
            }
        }

        /// <summary>
        /// For account alerts, only the account number is taken from MSG_DETAIL.
        /// </summary>
        private static void ParseAccountAlert(Alert alert)
        {
            //get to the element that contains the data we need to parse
            XElement msgDetailTag = XmlDocument.Root.Element(MsgDetailTag);

            if (msgDetailTag.Element(AccountTag) != null)
            {
                alert.AccountNumber = msgDetailTag.Element(AccountTag).Value;
            }
        }

        /// <summary>
        /// Reads emergency broadcast messages into alertList. Returns true only when the status is
        /// OK, with code 0 and severity OK when those are given. UPGRADE messages notify observers instead of being added
        /// to the list.
        /// </summary>
        public static bool ParseEDBAlert(
            XDocument xmlData,
            List<Alert> alertList,
            out DateTime? asOfTimeStamp)
        {
            // Stays null until a timestamp is parsed, and it is still null whenever the method
            // returns false.
            asOfTimeStamp = null;
            CultureInfo cultureInfo = CultureInfo.InvariantCulture;

            // Each early false return means the response shape was not recognised; alertList is
            // not touched on those paths.
            if (xmlData == null)
            {
                return false;
            }

            // The document root itself must be the response element, because XDocument.Element
            // looks only at the root.
            XElement emergencyAlertTag = xmlData.Element(GetEmergencyAlertTag);

            if (emergencyAlertTag == null)
            {
                return false;
            }

            XElement statusTag = emergencyAlertTag.Element(StatusTag);

            if (statusTag == null)
            {
                return false;
            }

            // Since EMW SP do returns as a valid record regardless of whether data exists for the user or not,
            // check whether status response has 'OK' with success code.
            // For faster performance, code is in reverse-order, first it checks OK,
            // which normally should appear infrequently, then error code, then severity.
            // Normal responses will return code and severity as null. They are jsut there to support backward compatibility
            string errorText = statusTag.GetElemValue(ErrorTextTag);
            string errorCode = statusTag.GetElemValue(ErrorCodeTag);
            string severity = statusTag.GetElemValue(SeverityTag);

            // The error text must be OK. A missing error code or severity is accepted.
            if (AlertParser.ResponseOkTag.Equals(errorText) &&
                (string.IsNullOrEmpty(errorCode) || errorCode.Equals(AlertParser.ResponseSuccessCode)) &&
                (string.IsNullOrEmpty(severity) || severity.Equals(AlertParser.ResponseOkTag)))
            {
                // Walks response, MESSAGES and MESSAGE as direct children, so messages nested any
                // deeper are not found.
                var eDBAlertMessages =
                    xmlData.Elements(GetEmergencyAlertTag)
                           .Elements(EDBMessagesTag)
                           .Elements(EDBMessageTag);

                /*
                 * <ATP_GET_EMERGENCY_ALERTS_RESPONSE>
                 *  <MESSAGES>
                        <MESSAGE>
                            <SOURCE_CD>6</SOURCE_CD>
                            <INSERT_TMST>2016-Sep-19 14:44:57.672546</INSERT_TMST>
                            <SEQ_NUM>16262313</SEQ_NUM>
                            <DAYS_OLD>0</DAYS_OLD>
                            <TYPE_CD>UPGRADE</TYPE_CD>
                            <SYMBOL_CD> </SYMBOL_CD>
                            <MESSAGE_TXT>82;;</MESSAGE_TXT>
                            <ACCOUNT_NUM />
                            <ALERT_TRIGGER_TMST>09/19/16 10:44:50</ALERT_TRIGGER_TMST>
                            <ALERT_SET_TMST>09/16/16 09:06:54</ALERT_SET_TMST>
                        </MESSAGE>
                        <MESSAGE>
                            <SOURCE_CD>6</SOURCE_CD>
                            <INSERT_TMST>2016-Sep-19 14:44:57.672545</INSERT_TMST>
                            <SEQ_NUM>16262313</SEQ_NUM>
                            <DAYS_OLD>0</DAYS_OLD>
                            <TYPE_CD>UPGRADE</TYPE_CD>
                            <SYMBOL_CD> </SYMBOL_CD>
                            <MESSAGE_TXT>100</MESSAGE_TXT>
                            <ACCOUNT_NUM />
                            <ALERT_TRIGGER_TMST>09/19/16 10:44:50</ALERT_TRIGGER_TMST>
                            <ALERT_SET_TMST>09/16/16 09:06:54</ALERT_SET_TMST>
                        </MESSAGE>
                 */
                foreach (var alertMessage in eDBAlertMessages)
                {
                    // This is for historical alert
                    var alert = new Alert();

                    // INSERT_TMST serves as both the message id and the publisher time; the raw
                    // text is kept as the id even when it fails to parse.
                    if (alertMessage.Element(InsertTMSTTag) != null)
                    {
                        var messageId = alertMessage.Element(InsertTMSTTag).Value;
                        alert.MessageId = messageId;

                        DateTime publisherTimeStamp;
                        if (DateTime.TryParseExact(messageId, EDBAlertDateFormat, cultureInfo, DateTimeStyles.None, out publisherTimeStamp))
                        {
                            alert.PublisherTimeStamp = publisherTimeStamp;
                            // Tracks the last parsed insert time in document order; the value is
                            // replaced after the loop when alertList has entries.
                            asOfTimeStamp = alert.PublisherTimeStamp;
                        }
                    }

                    if (alertMessage.Element(TypeCDTag) != null)
                    {
                        var messageType = alertMessage.Element(TypeCDTag).Value;
                        alert.MessageType = messageType;
                    }

                    // DISPLAY DATA
                    if (alertMessage.Element(MessageTxtTag) != null)
                    {
                        var displayData = alertMessage.Element(MessageTxtTag).Value;
                        alert.DisplayData = displayData;
                    }

                    if (alertMessage.Element(AlertTriggerTMSTTag) != null)
                    {
                        var displayedDateTime = alertMessage.Element(AlertTriggerTMSTTag).Value;
                        DateTime messageDateTime;
                        // ALERT_TRIGGER_TMST becomes the displayed time only when it matches
                        // MM/dd/yy HH:mm:ss; otherwise DisplayedDateTime keeps its default.
                        if (DateTime.TryParseExact(displayedDateTime, EDBAlertDisplayDateFormat, cultureInfo, DateTimeStyles.None, out messageDateTime))
                        {
                            alert.DisplayedDateTime = messageDateTime;
                        }
                    }
                    // MessageType comes from TYPE_CD, and the ordinal comparison diverts only the
                    // exact upper-case UPGRADE value.
                    if (alert.MessageType.Equals(AlertParser.UpgradeAlertType) == false)
                    {
                        alertList.Add(alert);
                    }
                    else // LMW block of code
                    {
                        // Progress is 0 when there is no message text. It is 100 when text exists
                        // but its first part before a ; is not an integer from 0 to 100, and that
                        // integer otherwise: 45;; gives 45, 150 gives 100 and abc gives 100.
                        double progress = 0.0;

                        if (alert.DisplayData != null)
                        {
                            var extract = alert.DisplayData.Trim().Split(';');

                            progress = 100;
                            if (int.TryParse(extract[0], out int percent))
                            {
                                if (percent >= 0 && percent <= 100)
                                {
                                    progress = (double)percent;
                                }
                            }
                        }

                        // Observers receive the progress and the trigger time through the shared
                        // MessagingService instance; an upgrade message is never added to
                        // alertList.
                        var subject = new Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.UpgradeAlertSubject
                        {
                            State = progress,
                            AlertTriggerDateTime = alert.DisplayedDateTime
                        };

                        Tellevex.Kali.Common.Services.MessagingService<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.UpgradeAlertSubject>.Instance.NotifyObservers(subject);
                    }
                }

                {
                    // Sorted newest first across the whole alertList, including any entries the
                    // caller placed there before this call.
                    var alerts = (from c in alertList orderby c.PublisherTimeStamp descending select c);

                    if (alertList.Count() > 0)
                    {
                        // Overwrites the value from the loop with the newest PublisherTimeStamp in
                        // the list.
                        asOfTimeStamp = alerts.Take(1).FirstOrDefault().PublisherTimeStamp;
                    }

                    // true means the status was OK, even when there were no messages or all of
                    // them were upgrade messages.
                    return true;
                }
            }

            // Reached when the status element exists but does not signal success.
            return false;
        }

        /// <summary>
        /// True only when the child element exists and has non-whitespace text; used wherever a
        /// blank element must count as absent.
        /// </summary>
        private static bool IsValidTag(XElement element, string tagName)
        {
            return element.Element(tagName) != null && !string.IsNullOrWhiteSpace(element.Element(tagName).Value);
        }

        /// <summary>
        /// For one order, keeps only the trade alerts with the highest execution sequence number
        /// and removes the others from alertCollection. The alert argument does not have to be in
        /// the collection; it only supplies the account and order number to match.
        /// </summary>
        public static void UpdatePartialExecutionInfo(Alert alert, ObservableCollection<Alert> alertCollection)
        {
            // check partial execution alerts for the same order
            var alerts = (from a in alertCollection
                          where a.DisplayCategory == AlertDisplayCategories.Trade && a.AccountNumber.Equals(alert.AccountNumber) && (a.OrderAlertData.OrderNumber.Equals(alert.OrderAlertData.OrderNumber))
                          orderby a.OrderAlertData.ExecutionSequenceNumber descending
                          select a).ToList();

            // if we have more than one alert then the order has several partial executions;
            // only the alerts with the highest execution sequence # are kept, alerts with an
            // older execution sequence # are removed from the list
            if (alerts != null)
            {
                // With sequence numbers 3, 3, 2 and 1, index 0 holds a 3: the second 3 is kept,
                // and 2 and 1 are removed. ToList has already copied the matches into a separate
                // list, so removing items does not change the sequence being looped over.
                if (alerts.Count > 1)
                {
                    for (int i = 1; i < alerts.Count; i++)
                    {
                        if (alerts[i].OrderAlertData.ExecutionSequenceNumber != alerts[0].OrderAlertData.ExecutionSequenceNumber)
                        {
                            alertCollection.Remove(alerts[i]);
                        }
                    }
                }
            }
        }

        #endregion PUBLIC METHODS
    }
}
