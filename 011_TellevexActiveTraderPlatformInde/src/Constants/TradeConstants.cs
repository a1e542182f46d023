/*
 * Collects the codes, descriptions and lookup keys for trade tickets, together with the tag names
 * for fields in trade requests and responses. Many groups give each choice a Code, a Desc for
 * display and sometimes an Abbr or a Key, so converting between these forms means matching fields
 * within the same group. Codes repeat across groups and sometimes within one. "S" serves as an
 * account type, a price type, a quantity type, a security code and a trade type. The mutual fund
 * sell and exchange codes are each shared by their dollar and share forms. Several codes differ
 * from their counterparts in OrderConstants, so the two classes must not be mixed.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants
{
    /// <summary>
    /// Being sealed and having only a private constructor, the class cannot be instantiated or
    /// extended from outside and serves only as a holder of static members.
    /// </summary>
    public sealed class TradeConstants
    {
        private TradeConstants() { }
        #region Constants

        public const string ConstYes = "Y";
        public const string ConstNo = "N";

        #endregion

        #region Tags

        /// <summary>
        /// NONE and ALL are plain static fields rather than const, so they are read at run time and
        /// cannot appear in switch case labels or attribute arguments.
        /// </summary>
        public static string NONE = "None";
        public static string ALL = "All";

        /// <summary>
        /// Request tags are upper-case with underscores, and some are abbreviated (QTY, ACCT_TYPE),
        /// so each one must be used through its constant.
        /// </summary>
        public const string ToolIDTag = "TOOLID";
        public const string AccountTag = "ACCOUNT";
        public const string SymbolTag = "SYMBOL";
        public const string PriceTypeTag = "PRICE_TYPE";

        public const string OrderActionTag = "ORDER_ACTION";
        public const string QuantityTag = "QTY";
        public const string SpecificSharesTag = "SPECIFIC_SHARES";
        /// <summary>
        /// TIFTag is "TIME_IN_FORCE", while the context key for the same idea is "TIF", so tags and
        /// context keys are separate sets of strings.
        /// </summary>
        public const string TIFTag = "TIME_IN_FORCE";
        public const string AccountTypeTag = "ACCT_TYPE";
        public const string OrderTypeTag = "ORDER_TYPE";
        public const string QtyTypeTag = "QTY_TYPE";
        /// <summary>
        /// LIMIT_STOP_PRICE and STOP_PRICE are two separate fields. The _A variants further down
        /// are distinct tags again.
        /// </summary>
        public const string LimitStopPriceTag = "LIMIT_STOP_PRICE";
        public const string StopPriceTag = "STOP_PRICE";
        public const string ConditionsTag = "CONDITIONS";
        public const string TrailValueTypeTag = "TRAILING_VALUE_TYPE";
        public const string TrailValueIndTag = "TRAILING_VALUE_IND";
        public const string TrailValueTag = "TRAILING_VALUE";
        public const string SkipOrderPreviewTag = "SKIP_ORDER_PREVIEW";
        /// <summary>
        /// ORDER_NUM and CANCELLED_ORDER_NUMBER, further down, are separate tags.
        /// </summary>
        public const string OrderNumberTag = "ORDER_NUM";

        // response
        public const string UnspecifiedSharesRemainingTag = "UNSPECIFIED_SHARES_REMAINING";

        // response
        public const string LotQuantityTag = "SEL_LOT_QTY_";
        /// <summary>
        /// These lot tags end in an underscore, and they differ in prefix: the quantity tag above
        /// uses SEL_, while the rest use TLA_.
        /// </summary>
        public const string TradeLotQuantityTag = "TLA_LOT_QTY_";
        public const string TradeLotDateAcquiredTag = "TLA_ACQ_DATE_";
        public const string TradeLotCostBasisPerShareTag = "TLA_BAS_PER_SHR_";
        public const string TradeLotNetGainLossTag = "TLA_NET_URGL_";
        /// <summary>
        /// The value is TLA_TERM_, so the field name and the tag text share no words.
        /// </summary>
        public const string TradeLotHolidingPeriodTag = "TLA_TERM_";
        public const string NumberTradeLotsTag = "NUM_OF_LOTS";
        public const string TradeLotEventIDTag = "TLA_EVT_ID_";
        public const string TradeLots = "TRADE_LOTS";

        // response
        public const string Action1Tag = "ACTION_1";
        /// <summary>
        /// Actions, quantities and symbols each come in four numbered tags, 1 to 4; no fifth is
        /// defined.
        /// </summary>
        public const string Action2Tag = "ACTION_2";
        public const string Action3Tag = "ACTION_3";
        public const string Action4Tag = "ACTION_4";

        public const string ComplexTypeTag = "COMPLEX_TYPE";
        /// <summary>
        /// COMPLEX_TYPE and COMPLEX_TYPE_IDENTIFIER are two separate tags, not a name and its
        /// abbreviation.
        /// </summary>
        public const string ComplexTypeIDTag = "COMPLEX_TYPE_IDENTIFIER";
        /// <summary>
        /// The tag text DB_CR_EV_IND joins the three price codes DB, CR and EV defined under
        /// PriceTypes.
        /// </summary>
        public const string DebitCreditEvenTag = "DB_CR_EV_IND";

        // response 
        public const string NeedsRefreshTag = "NEEDS_REFRESH";

        // response
        public const string NetAmountTag = "NET_AMOUNT";

        // response
        public const string Quantity1Tag = "QTY_1";
        public const string Quantity2Tag = "QTY_2";
        public const string Quantity3Tag = "QTY_3";
        public const string Quantity4Tag = "QTY_4";

        // response
        public const string Symbol1Tag = "SYMBOL_1";
        public const string Symbol2Tag = "SYMBOL_2";
        public const string Symbol3Tag = "SYMBOL_3";
        public const string Symbol4Tag = "SYMBOL_4";

        // response
        public const string RefreshSuccessTag = "REFRESH_SUCCESSFUL";

        // response
        public const string SwitchAccountTxnTag = "SWITCH_ACCNT_TXN";

        public const string ProductTag = "PRODUCT";
        /// <summary>
        /// SecurityIdTag's value is SEC_ID_TYPE, a type field. The tag that holds the id itself is
        /// Security_IDTag, "SECURITY_ID", further down.
        /// </summary>
        public const string SecurityIdTag = "SEC_ID_TYPE";

        // Routing
        public const string RoutingCodeTag = "ROUTING_CODE"; // ticket
        public const string LimitStopPriceATag = "LIMIT_STOP_PRICE_A"; // cancel
        public const string StopPriceATag = "STOP_PRICE_A"; // cancel
        public const string RoutedTradeIndicatorTag = "ROUTED_TRADE_IND";

        // MF second leg
        public const string FibsiCusipIdTag = "FBSI_CUSIP_ID";
        /// <summary>
        /// Both second-leg tags begin with FBSI_, although the field names read Fibsi.
        /// </summary>
        public const string FibsiSymbolIdTag = "FBSI_SYMBOL_ID";

        // for limit cancel/replace
        public const string CancelledOrderNumberTag = "CANCELLED_ORDER_NUMBER";

        public const string OptionTypeTag = "OPTION_TYPE";

        public const string MarketCodeTag = "MARKET_CODE";

        // lookup response
        public const string Security_IDTag = "SECURITY_ID";

        // response
        public const string TradeTypeTag = "TRADE_TYPE";

        // response
        public const string TradeViewStatusTag = "TRADE_VIEW_STATUS";
        public const string TradeViewSequenceTag = "TRADE_VIEW_SEQUENCE";

        // watchlist
        // response
        public const string SIDTypeIDTag = "SID_TYPE_ID";

        #endregion

        #region Trade Status

        /// <summary>
        /// Trade status letters E, V and C, plus VC as a separate two-letter state. A check on the
        /// first letter alone would take VC for V.
        /// </summary>
        public const string TradeEdit = "E";
        public const string TradeVerified = "V";
        public const string TradeConfirmed = "C";
        public const string TradeVerifyConfirmState = "VC";

        #endregion

        #region Account Types

        /// <summary>
        /// The account type letters C, S and M are the same as the trade type codes further down.
        /// </summary>
        public const string AccountTypeCash = "C";
        public const string AccountTypeShort = "S";
        public const string AccountTypeMargin = "M";

        #endregion

        #region Security Codes

        /// <summary>
        /// Instrument types mix digits and a letter, all stored as strings. The
        /// certificate-of-deposit "C" is also the futures security code, so the field being read
        /// decides the meaning.
        /// </summary>
        public const string InstrumentTypeCorporateDebt = "5";
        public const string InstrumentTypeMunicipalDebt = "6";
        public const string InstrumentTypeUSGovtDebt = "7";
        public const string InstrumentTypeCertificateOfDeposit = "C";

        /// <summary>
        /// Same letters as OrderConstants.QuantityTypeShare and QuantityTypeDollar.
        /// </summary>
        public const string QuantityTypeShares = "S";
        public const string QuantityTypeDollars = "D";

        public const string SecurityCodeEquity = "E";
        public const string SecurityCodeOption = "O";
        public const string SecurityCodeMutualFund = "M";
        public const string SecurityCodeMoneyMarketFund = "R";
        public const string SecurityCodeSelectFund = "S";
        public const string SecurityCodeIndex = "I";
        public const string SecurityCodeCurrency = "X";
        public const string SecurityCodeInternational = "H";
        public const string SecurityCodeFutures = "C";

        #endregion

        #region Trailing

        /// <summary>
        /// Same letters as OrderConstants' trailing value indicators D and P.
        /// </summary>
        public const string TrailingDollar = "D";
        public const string TrailingPercent = "P";

        #endregion

        #region Actions

        /// <summary>
        /// Each action has a Code, a Desc and a Key. For Buy and Sell the Key equals the Desc. For
        /// the others the Key drops the spaces and capitalises each word, so "Buy to Cover" becomes
        /// "BuyToCover".
        /// </summary>
        public const string ActionBuyCode = "B";
        public const string ActionBuyDesc = "Buy";
        public const string ActionBuyKey = "Buy";
        /// <summary>
        /// MFActionBuyDollarsDesc has no matching code or key in this group.
        /// </summary>
        public const string MFActionBuyDollarsDesc = "Buy Dollars";

        public const string ActionSellCode = "S";
        public const string ActionSellDesc = "Sell";
        public const string ActionSellKey = "Sell";

        /// <summary>
        /// SA and SH both start with S, so compare action codes as whole strings; a prefix test for
        /// the sell code would match all three.
        /// </summary>
        public const string ActionSellAllCode = "SA";
        public const string ActionSellAllDesc = "Sell all Shares";
        public const string ActionSellAllKey = "SellAllShares";

        /// <summary>
        /// Buy to cover is coded BH here; OrderConstants gives only a description for it.
        /// </summary>
        public const string ActionBuytoCoverCode = "BH";
        public const string ActionBuytoCoverDesc = "Buy to Cover";
        public const string ActionBuytoCoverKey = "BuyToCover";

        public const string ActionSellShortCode = "SH";
        public const string ActionSellShortDesc = "Sell Short";
        public const string ActionSellShortKey = "SellShort";

        /// <summary>
        /// The option actions use spelled-out codes (BOPEN, SCLOSE, BCLOSE, SOPEN), unlike the
        /// two-letter BP, SC, BC and SP in OrderConstants.
        /// </summary>
        public const string ActionBuytoOpenCode = "BOPEN";
        public const string ActionBuytoOpenDesc = "Buy to Open";
        public const string ActionBuytoOpenKey = "BuyToOpen";

        public const string ActionSelltoCloseCode = "SCLOSE";
        public const string ActionSelltoCloseDesc = "Sell to Close";
        public const string ActionSelltoCloseKey = "SellToClose";

        public const string ActionBuytoCloseCode = "BCLOSE";
        public const string ActionBuytoCloseDesc = "Buy to Close";
        public const string ActionBuytoCloseKey = "BuyToClose";

        public const string ActionSelltoOpenCode = "SOPEN";
        public const string ActionSelltoOpenDesc = "Sell to Open";
        public const string ActionSelltoOpenKey = "SellToOpen";

        #endregion

        #region PriceTypes

        /// <summary>
        /// Market, limit and stop limit use the same codes as OrderConstants. Stop uses "S", which
        /// OrderConstants calls stop loss.
        /// </summary>
        public const string PriceTypeMarketCode = "M";
        public const string PriceTypeMarketDesc = "Market";

        public const string PriceTypeLimitCode = "L";
        public const string PriceTypeLimitDesc = "Limit";

        public const string PriceTypeStopCode = "S";
        public const string PriceTypeStopDesc = "Stop";

        public const string PriceTypeStopLimitCode = "SL";
        public const string PriceTypeStopLimitDesc = "Stop Limit";

        /// <summary>
        /// Trailing stops encode dollar or percent in the code itself: TSD and TSP for stops, TLD
        /// and TLP for stop limits.
        /// </summary>
        public const string PriceTypeTrailingStopDollarCode = "TSD";
        public const string PriceTypeTrailingStopDollarDesc = "Trailing Stop $";

        public const string PriceTypeTrailingStopPercentCode = "TSP";
        public const string PriceTypeTrailingStopPercentDesc = "Trailing Stop %";

        public const string PriceTypeTrailingStopLimitDollarCode = "TLD";
        public const string PriceTypeTrailingStopLimitDollarDesc = "Trailing Stop Limit $";

        public const string PriceTypeTrailingStopLimitPercentCode = "TLP";
        public const string PriceTypeTrailingStopLimitPercentDesc = "Trailing Stop Limit %";

        /// <summary>
        /// The descriptions for net debit, net credit and even are the same as those in
        /// OrderConstants' Debit/Credit group.
        /// </summary>
        public const string PriceTypeNetDebitCode = "DB";
        public const string PriceTypeNetDebitDesc = "Net Debit";

        public const string PriceTypeNetCreditCode = "CR";
        public const string PriceTypeNetCreditDesc = "Net Credit";

        public const string PriceTypeEvenCode = "EV";
        public const string PriceTypeEvenDesc = "Even";

        #endregion

        #region Based On

        /// <summary>
        /// The Based On codes T, B and A are the same letters as OrderConstants' trailing value
        /// types, with Last coded T rather than L.
        /// </summary>
        public const string BasedOnLastCode = "T";
        public const string BasedOnLastDesc = "Based On Last";

        public const string BasedOnBidCode = "B";
        public const string BasedOnBidDesc = "Based On Bid";

        public const string BasedOnAskCode = "A";
        public const string BasedOnAskDesc = "Based On Ask";

        #endregion

        #region TIF

        /// <summary>
        /// Time in force codes are single letters. GTC, FOK and IOC are display abbreviations, not
        /// codes.
        /// </summary>
        public const string TIFDayCode = "D";
        public const string TIFDayDesc = "Day";

        public const string TIFGTCCode = "G";
        public const string TIFGTCDesc = "Good 'til Canceled";
        public const string TIFGTCAbbr = "GTC";

        public const string TIFFOKCode = "F";
        public const string TIFFOKDesc = "Fill or Kill";
        public const string TIFFOKAbbr = "FOK";

        public const string TIFIOCCode = "I";
        public const string TIFIOCDesc = "Immediate or Cancel";
        public const string TIFIOCAbbr = "IOC";

        public const string TIFOnOpenCode = "O";
        public const string TIFOnOpenDesc = "On the Open";

        /// <summary>
        /// On the Close is C and On the Open is O, the same letters OrderConstants uses for option
        /// close and open.
        /// </summary>
        public const string TIFOnCloseCode = "C";
        public const string TIFOnCloseDesc = "On the Close";

        #endregion

        #region  Conditions

        public const string ConditionNoneCode = "";
        public const string ConditionNoneDesc = "None";
        public const string ConditionNoneAbbr = "None";

        /// <summary>
        /// A/R is the AON code and the DNR code joined by a slash. It is a single three-character
        /// code, not two codes.
        /// </summary>
        public const string ConditionAONCode = "A";
        public const string ConditionAONDesc = "All or None";
        public const string ConditionAONAbbr = "AON";

        public const string ConditionDoNotReduceCode = "R";
        public const string ConditionDoNotReduceDesc = "Do Not Reduce";
        public const string ConditionDoNotReduceAbbr = "DNR";

        public const string ConditionAllDoNotReduceCode = "A/R";
        public const string ConditionAllDoNotReduceDesc = "All or None/Do Not Reduce";
        public const string ConditionAllDoNotReduceAbbr = "AON/DNR";

        #endregion

        #region Present Buy Locked Sell Side

        /// <summary>
        /// The above-the-ask codes, Sellask here and Buyask in the next group, lack the AB infix
        /// that the above-the-bid codes carry, so match these codes whole rather than by pattern.
        /// </summary>
        public const string PresentBuyLimitSellaboveAskCode = "Sellask";
        public const string PresentBuyLimitSellaboveAskDesc = "Sell above the ask";

        public const string PresentBuyLimitSellATAskCode = "SellATask";
        public const string PresentBuyLimitSellATAskDesc = "Sell at the ask";

        public const string PresentBuyLimitSellBelowAskCode = "SellBLask";
        public const string PresentBuyLimitSellBelowAskDesc = "Sell below the ask";

        public const string PresentBuyLimitSellaboveBidCode = "SellABbid";
        public const string PresentBuyLimitSellaboveBidDesc = "Sell above the bid";

        public const string PresentBuyLimitSellATBidCode = "SellATbid";
        public const string PresentBuyLimitSellATBidDesc = "Sell at the bid";

        public const string PresentBuyLimitSellBelowBidCode = "SellBLbid";
        public const string PresentBuyLimitSellBelowBidDesc = "Sell below the bid";

        #endregion

        #region Present Sell Locked Buy Side

        public const string PresentSellLimitBuyaboveAskCode = "Buyask";
        public const string PresentSellLimitBuyaboveAskDesc = "Buy above the ask";

        public const string PresentSellLimitBuyAtAskCode = "BuyATask";
        public const string PresentSellLimitBuyAtAskDesc = "Buy at the ask";

        public const string PresentSellLimitBuyBelowAskCode = "BuyBLask";
        public const string PresentSellLimitBuyBelowAskDesc = "Buy below the ask";

        public const string PresentSellLimitBuyAboveBidCode = "BuyABbid";
        public const string PresentSellLimitBuyAboveBidDesc = "Buy above the bid";

        public const string PresentSellLimitBuyAtBidCode = "BuyATbid";
        public const string PresentSellLimitBuyAtBidDesc = "Buy at the bid";

        public const string PresentSellLimitBuyBelowBidCode = "BuyBLbid";
        public const string PresentSellLimitBuyBelowBidDesc = "Buy below the bid";

        #endregion

        #region MF Actions

        /// <summary>
        /// MFActionBuyDesc repeats ActionBuyDesc, while its code is BF rather than B.
        /// </summary>
        public const string MFActionBuyDesc = "Buy";

        public const string MFActionBuyCode = "BF";

        public const string MFActionSellDollarsDesc = "Sell Dollars";

        /// <summary>
        /// Sell dollars and sell shares share SF, and exchange dollars and shares share EF, so the
        /// code alone cannot tell dollars from shares.
        /// </summary>
        public const string MFActionSellDollarsCode = "SF";

        public const string MFActionSellSharesDesc = "Sell Shares";

        public const string MFActionSellSharesCode = "SF";

        public const string MFActionExchangeDollarsDesc = "Exchange Dollars";

        public const string MFActionExchangeDollarsCode = "EF";

        public const string MFActionExchangeSharesDesc = "Exchange Shares";

        public const string MFActionExchangeSharesCode = "EF";

        /// <summary>
        /// These values equal QtyTypeTag plus an underscore and the QuantityTypeDollars or
        /// QuantityTypeShares letter.
        /// </summary>
        public const string MFDollarTag = "QTY_TYPE_D";
        
        public const string MFSharesTag = "QTY_TYPE_S";

        public const string MFSecExchangeTag = "EXCH_SEC_ID";

        #endregion

        #region

        /// <summary>
        /// These account type values are digit strings and are compared as text.
        /// </summary>
        public const string OLTXAccountType0 = "0";
        public const string OLTXAccountType5 = "5";
        public const string OLTXAccountType6 = "6";

        #endregion

        #region Trade Type

        public const string TradeTypeCashCode = "C";
        public const string TradeTypeCashDesc = "Cash";

        public const string TradeTypeMarginCode = "M";
        public const string TradeTypeMarginDesc = "Margin";

        public const string TradeTypeShortCode = "S";
        public const string TradeTypeShortDesc = "Short";

        #endregion

        #region Trade Ticket Type

        /// <summary>
        /// Ticket types are S, D and M. D and M reuse letters that stand for dollars and margin in
        /// other groups.
        /// </summary>
        public const string TradeTicketTypeStandardCode = "S";
        public const string TradeTicketTypeStandardDesc = "Standard Trade Ticket";

        public const string TradeTicketTypeDirectedCode = "D";
        public const string TradeTicketTypeDirectedDesc = "Directed Trade Ticket";

        public const string TradeTicketTypeMultiCode = "M";
        public const string TradeTicketTypeMultiDesc = "Multi-Trade Ticket";

        #endregion

        #region Limit Pegging

        /// <summary>
        /// NoneSelected is a full-word code, unlike the two- and three-letter pegging codes after
        /// it.
        /// </summary>
        public const string NoneSelectedCode = "NoneSelected";
        public const string NoneSelectedDesc = "None Selected";

        public const string LimitAboveBidCode = "AB";
        public const string LimitAboveBidDesc = "Above the bid";

        /// <summary>
        /// The at-the codes take three letters (ATB, ATA), while above and below take two. BB is
        /// below the bid and BA is below the ask.
        /// </summary>
        public const string LimitAtBidCode = "ATB";
        public const string LimitAtBidDesc = "At the bid";

        public const string LimitBelowBidCode = "BB";
        public const string LimitBelowBidDesc = "Below the bid";

        public const string LimitAboveAskCode = "AA";
        public const string LimitAboveAskDesc = "Above the ask";

        public const string LimitAtAskCode = "ATA";
        public const string LimitAtAskDesc = "At the ask";

        public const string LimitBelowAskCode = "BA";
        public const string LimitBelowAskDesc = "Below the ask";

        #endregion

        #region Action Codes

        /// <summary>
        /// BO and SO are prefixes of BOPEN and SOPEN, so compare action codes with equality, not a
        /// starts-with test.
        /// </summary>
        public const string ActionBuyToOpenBuyToClose = "BO";
        public const string ActionSellToOpenSellToClose = "SO";

        #endregion

        #region send Request/response

        /// <summary>
        /// Same call and put letters as OrderConstants.OptionCallCode and OptionPutCode.
        /// </summary>
        public const string OptionCallCode = "C";
        public const string OptionPutCode = "P";

        public const string OptionLevelA = "A";
        public const string OptionLevelB = "B";
        public const string OptionLevelC = "C";
        public const string OptionLevelD = "D";
        public const string OptionLevelE = "E";

        #endregion

        // Send Request/Response
        #region Quantity Matching/Tax Lot Processing

        public const string BasisMethodLots = "Lot";
        public const string BasisMethodACSC = "ACSC";

        public const string QuantityMatchCodeMatch = "0";
        public const string QuantityMatchCodeNoMatch = "1";
        public const string QuantityMatchCodeNotFound = "2";
        #endregion
    }
}
