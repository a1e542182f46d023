namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.Kali.Common.Abstractions;

    using o = System.Linq;

    /// <summary>
    /// The balances service class.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBalancesService))]
    public partial class BalancesService : BaseHttpService, IBalancesService
    {
        #region Constants and Fields

        /// <summary>
        /// The real time fetching interval.
        /// </summary>
        private const int RealTimeFetchingInterval = 200;

        /// <summary>
        /// The err msg Invalid Request.
        /// </summary>
        private const string ErrMsgInvalidRequest = "Invalid Request";

        /// <summary>
        /// The brokerage balance tag.
        /// </summary>
        private const string BrokerageBalanceTag = "BROKERAGE_BALANCE";

        /// <summary>
        /// The error text tag.
        /// </summary>
        private const string ErrorTextTag = "ERROR_TEXT";

        /// <summary>
        /// The error severity tag.
        /// </summary>
        private const string ErrorSeverityTag = "ERROR_SEVERITY";

        /// <summary>
        /// The as of date tag.
        /// </summary>
        private const string AsOfDateTag = "AS_OF_DATE";

        /// <summary>
        /// The margin call response status tag.
        /// </summary>
        private const string MarginCallResponseStatusTag = "REQUEST_STATUS";

        /// <summary>
        /// The brokerage balance status tag.
        /// </summary>
        private const string BrokerageBalanceStatusTag = "STATUS";

        /// <summary>
        /// The multi margin status tag.
        /// </summary>
        private const string MultiMarginStatusTag = "RequestStatus";

        /// <summary>
        /// The nightly cycle times tag.
        /// </summary>
        private const string NightlyCycleTimesTag = "NIGHTLY_CYCLE_TIMES";

        /// <summary>
        /// The prior timestamp date tag.
        /// </summary>
        private const string PriorTimestampDateTag = "FBSI_CYCLE_DATE";

        /// <summary>
        /// The prior timestamp time tag.
        /// </summary>
        private const string PriorTimestampTimeTag = "FBSI_CYCLE_TIME";

        /// <summary>
        /// The real time timestamp tag.
        /// </summary>
        private const string RealTimeTimestampTag = "MERLIN_TIME_STAMP";

        /// <summary>
        /// The tag prior cash for cash trades.
        /// </summary>
        private const string PriorForCashTradesTag = "EOD_CASH_AVAIL_PURCH_SEC";

        /// <summary>
        /// The tag prior total cash and margin.
        /// </summary>
        private const string PriorTotalCashAndMarginTag = "EOD_TOT_CASH_MARGIN_BUY_POWER";

        /// <summary>
        /// The tag prior unsettled trade.
        /// </summary>
        private const string PriorUnsettledTradeTag = "CASH_MKT_TRADE_DATE_BAL";

        /// <summary>
        /// The tag prior settled cash.
        /// </summary>
        private const string PriorSetteledCashTag = "EOD_SETTLED_CASH_BAL";

        /// <summary>
        /// The tag prior for non margin securities.
        /// </summary>
        private const string PriorForNonMarginSecuritiesTag = "EOD_NONMARGIN_SEC_BUY_POWER";

        /// <summary>
        /// The tag prior daytrade buying power.
        /// </summary>
        private const string PriorDayTradeBuyingPowerTag = "DAY_TRADE_BUYING_POWER_MECALL";

        /// <summary>
        /// The tag prior daytrade call amount.
        /// </summary>
        private const string PriorDayTradeCallAmountTag = "DAY_TRADE_CALL";

        /// <summary>
        /// The tag prior total account value.
        /// </summary>
        private const string PriorTotalAcctValueTag = "NET_WORTH_SIGNED";

        /// <summary>
        /// The tag prior core money market.
        /// </summary>
        private const string PriorCoreMoneyMarketTag = "CORE_BALANCE";

        /// <summary>
        /// The tag prior money market balance.
        /// </summary>
        private const string PriorMoneyMarketBalanceTag = "LINK_MONEY_MKT_VALUE";

        /// <summary>
        /// The tag prior money market fund balance.
        /// </summary>
        private const string PriorMoneyMarketFundBalanceTag = "MONEY_MKT_FUND_BALANCE";

        /// <summary>
        /// The tag prior cash market value.
        /// </summary>
        private const string PriorCashMarketValueTag = "CASH_MKT_VALUE";

        /// <summary>
        /// The tag prior options.
        /// </summary>
        private const string PriorOptionsTag = "OPTION_MKT_FUND";

        /// <summary>
        /// The tag prior options in the money.
        /// </summary>
        private const string PriorOptionsITMTag = "OPTION_IN_THE_MONEY_AMOUNT";

        /// <summary>
        /// The tag prior cash spread reserve.
        /// </summary>
        private const string PriorCashSpreadReserveTag = "OPTION_REQUIREMENTS";

        /// <summary>
        /// The tag prior held in margin.
        /// </summary>
        private const string PriorHeldInMarginTag = "MARGIN_MKT_VALUE";

        /// <summary>
        /// The tag prior held short.
        /// </summary>
        private const string PriorHeldShortTag = "SHORT_MKT_VALUE";

        /// <summary>
        /// The tag prior for margin trades.
        /// </summary>
        private const string PriorForMarginTradesTag = "EOD_MARGIN_BUY_POWER";

        /// <summary>
        /// The tag prior non margin securities.
        /// </summary>
        private const string PriorNonMarginSecuritiesTag = "EOD_NONMARGIN_SEC_BUY_POWER";

        /// <summary>
        /// The tag prior for corporate bonds.
        /// </summary>
        private const string PriorForCorporateBondsTag = "BUY_POWER_CORP";

        /// <summary>
        /// The tag prior for municipal bonds.
        /// </summary>
        private const string PriorForMunicipalBondsTag = "BUY_POWER_MUNICIPAL_BONDS";

        /// <summary>
        /// The tag prior for government bonds.
        /// </summary>
        private const string PriorForGovernmentBondsTag = "BUY_POWER_GOVERNMENT_BONDS";

        /// <summary>
        /// The tag prior house call surplus.
        /// </summary>
        private const string PriorHouseCallSurplusTag = "HOUSE_CALL_SURPLUS";

        /// <summary>
        /// The tag prior exchange call surplus.
        /// </summary>
        private const string PriorExchangeCallSurplusTag = "NYSE_CALL_SURPLUS";

        /// <summary>
        /// The tag prior available to withdraw.
        /// </summary>
        private const string PriorAvailableToWithdrawTag = "INVESTABLE_CASH_VALUE";

        /// <summary>
        /// The tag prior borrowing on margin.
        /// </summary>
        private const string PriorBorrowingOnMarginTag = "AVAILABLE_TO_LOAN";

        /// <summary>
        /// The tag prior prec metal.
        /// </summary>
        private const string PriorPrecMetalTag = "PREC_METAL_MKT_VAL";

        /// <summary>
        /// The tag prior margin balance.
        /// </summary>
        private const string PriorMarginBalanceTag = "MARGIN_MKT_TRADE_DATE_BAL";

        /// <summary>
        /// The tag prior short balance.
        /// </summary>
        private const string PriorShortBalanceTag = "SHORT_MKT_TRADE_DATE_BAL";

        /// <summary>
        /// The tag prior federal call.
        /// </summary>
        private const string PriorFederalCallTag = "FEDERAL_CALL";

        /// <summary>
        /// The tag prior market value.
        /// </summary>
        private const string PriorMarketValueTag = "TOTAL_MARKET_VALUE";

        /// <summary>
        /// The tag prior account equity percent.
        /// </summary>
        private const string PriorAcctEquityPercentTag = "EOD_ACCT_EQUITY_PERCENT";

        /// <summary>
        /// The tag prior avail no margin impact.
        /// </summary>
        private const string PriorAvailNoMarginImpactTag = "EOD_AVAIL_NO_MARGIN_IMPACT";

        /// <summary>
        /// The tag prior daily mark to market.
        /// </summary>
        private const string PriorDailyMarkToMarketTag = "EOD_DAILY_MARK_TO_MARKET";

        /// <summary>
        /// The tag intra for cash trades.
        /// </summary>
        private const string IntraForCashTradesTag = "OO_CASH_AVAIL_PURCH_SEC";

        /// <summary>
        /// The tag intra total cash and margin.
        /// </summary>
        private const string IntraTotalCashAndMarginTag = "OO_TOT_CASH_MARGIN_BUY_POWER";

        /// <summary>
        /// The tag intra unsettled trade.
        /// </summary>
        private const string IntraUnsettledTradeTag = "CASH_INTRADAY_BALANCE";

        /// <summary>
        /// The tag intra buying power.
        /// </summary>
        private const string IntraBuyingPowerTag = "INTRADAY_BUYING_POWER";

        /// <summary>
        /// The tag intra settled cash.
        /// </summary>
        private const string IntraSetteledCashTag = "INTRA_SETTLED_CASH_BAL";

        /// <summary>
        /// The tag intra account indicator.
        /// </summary>
        private const string IntraAccountIndicatorTag = "INTRA_DAY_ACCT_IND";

        /// <summary>
        /// The tag intra for non margin securities.
        /// </summary>
        private const string IntraForNonMarginSecuritiesTag = "OO_NONMARGIN_SEC_BUY_POWER";

        /// <summary>
        /// The tag intra total account value.
        /// </summary>
        private const string IntraTotalAcctValueTag = "INTRA_NET_WORTH_SIGNED";

        /// <summary>
        /// The tag intra options.
        /// </summary>
        private const string IntraOptionsTag = "INTRA_OPTION_MKT_FUND";

        /// <summary>
        /// The tag intra options in the money.
        /// </summary>
        private const string IntraOptionsITMTag = "INTRA_OPTION_IN_THE_MONEY_AMOUNT";

        /// <summary>
        /// The tag intra held short.
        /// </summary>
        private const string IntraHeldShortTag = "INTRA_SHORT_MKT_VALUE";

        /// <summary>
        /// The tag intra house call surplus.
        /// </summary>
        private const string IntraHouseCallSurplusTag = "INTRA_HOUSE_CALL_SURPLUS";

        /// <summary>
        /// The tag intra cash covered put reserve.
        /// </summary>
        private const string IntraCashCoveredPutReserveTag = "CASH_COVER_PUT_CREDIT";

        /// <summary>
        /// The tag intra cash spread reserve.
        /// </summary>
        private const string IntraCashSpreadReserveTag = "INTRA_OPTION_REQUIREMENTS";

        /// <summary>
        /// The tag intra margin equity.
        /// </summary>
        private const string IntraMarginEquityTag = "MARGIN_EQUITY";

        /// <summary>
        /// The tag intra margin equity percentage.
        /// </summary>
        private const string IntraMarginEquityPercentageTag = "MARGIN_EQUITY_PERCENT";

        /// <summary>
        /// The tag intra for margin trades.
        /// </summary>
        private const string IntraForMarginTradesTag = "OO_MARGIN_BUY_POWER";

        /// <summary>
        /// The tag intra available to withdraw.
        /// </summary>
        private const string IntraAvailableToWithdrawTag = "RUN_COLLECTED_BALANCE";

        /// <summary>
        /// The tag intra cash available to withdraw.
        /// </summary>
        private const string IntraCashAvailableToWithdrawTag = "CASH_AVAIL_TO_WITHDRAW";

        /// <summary>
        /// The tag intra margin balance.
        /// </summary>
        private const string IntraMarginBalanceTag = "MARGIN_INTRADAY_BALANCE";

        /// <summary>
        /// The tag intra short balance.
        /// </summary>
        private const string IntraShortBalanceTag = "SHORT_INTRADAY_BALANCE";

        /// <summary>
        /// The tag intra for corporate bonds.
        /// </summary>
        private const string IntraForCorporateBondsTag = "OO_BUY_POWER_CORP";

        /// <summary>
        /// The tag intra for municipal bonds.
        /// </summary>
        private const string IntraForMunicipalBondsTag = "OO_BUY_POWR_MUNI_BONDS";

        /// <summary>
        /// The tag intra for government bonds.
        /// </summary>
        private const string IntraForGovernmentBondsTag = "OO_BUY_POWR_GOVT_BONDS";

        /// <summary>
        /// The tag intra federal call.
        /// </summary>
        private const string IntraFederalCallTag = "INTRA_FED_CALL_SURP";

        /// <summary>
        /// The tag intra buying power used.
        /// </summary>
        private const string IntraBuyingPowerUsedTag = "BUYING_POWER_USED";

        /// <summary>
        /// The tag intra buying power todays executed transactions.
        /// </summary>
        private const string IntraBuyingPowerTodaysExecutedTransactionsTag = "BUYING_POWER_IMPACT_ACTIVITY";

        /// <summary>
        /// The tag intra buying power committed to open orders.
        /// </summary>
        private const string IntraBuyingPowerCommittedToOpenOrdersTag = "BUYING_POWER_COMMIT_OPENORD";

        /// <summary>
        /// The tag intra purchasing power used.
        /// </summary>
        private const string IntraPurchasingPowerUsedTag = "PURCH_POWER_USED";

        /// <summary>
        /// The tag intra purchasing power todays executed transactions.
        /// </summary>
        private const string IntraPurchasingPowerTodaysExecutedTransactionsTag = "PURCH_POWER_IMPACT_ACTIVITY";

        /// <summary>
        /// The tag intra purchasing power committed to open orders.
        /// </summary>
        private const string IntraPurchasingPowerCommittedToOpenOrdersTag = "PURCH_POWER_COMMIT_OPENORD";

        /// <summary>
        /// The tag intra prec metal.
        /// </summary>
        private const string IntraPrecMetalTag = "INTRA_PREC_METAL_MKT_VAL";

        /// <summary>
        /// The tag intra settled cash.
        /// </summary>
        private const string IntraSettledCashBalanceTag = "EOD_SETTLED_CASH_BAL";
       
        /// <summary>
        /// The tag intra uncollected balance.
        /// </summary>
        private const string IntraUnCollectedBalanceTag = "INTRA_UNCOLLECTED_BAL";

        /// <summary>
        /// The tag intra margin rate.
        /// </summary>
        private const string IntraMarginRateTag = "MARGIN_RATE";

        /// <summary>
        /// The tag intra pending margin.
        /// </summary>
        private const string IntraPendingMarginTag = "PEND_MARG_INT_DAY";

        /// <summary>
        /// The tag intra pending margin percentage.
        /// </summary>
        private const string IntraPendingMarginPercentageTag = "PEND_MARG_INT_PER";

        /// <summary>
        /// The tag intra rcb retail
        /// </summary>
        private const string IntraRcbRetailTag = "INTRA_RCB_RETAIL";

        /// <summary>
        /// The tag intra core fund cusip.
        /// </summary>
        private const string IntraCoreFundCusipTag = "CORE_FUND_CUSIP";

        /// <summary>
        /// The tag intra held in margin.
        /// </summary>
        private const string IntraHeldInMarginTag = "INTRA_MARGIN_MKT_VAL";

        /// <summary>
        /// The tag is unpriced order indicator exists.
        /// </summary>
        private const string IsUnpricedOrderIndicatorExistsTag = "UNPRICED_ORDER";

        /// <summary>
        /// The tag is unpriced position indicator exists.
        /// </summary>
        private const string IsUnpricedPositionIndicatorExistsTag = "UNPRICED_POSITION";

        /// <summary>
        /// The tag is margin call indicator.
        /// </summary>
        private const string IsMarginCallIndicatorTag = "MARGIN_CALL_IND";

        /// <summary>
        /// The tag is discretionary margin indicator.
        /// </summary>
        private const string IsDiscretionaryMarginIndicatorTag = "MARGIN_DISCRETIONARY_IND";

        /// <summary>
        /// The tag is multiple margin indicator.
        /// </summary>
        private const string IsMultipleMarginIndicatorTag = "MULTI_MARGIN_IND";

        /// <summary>
        /// The tag is margin agreement.
        /// </summary>
        private const string IsMarginAgreementTag = "MARGIN_AGREEMENT";

        /// <summary>
        /// The tag is option agreement.
        /// </summary>
        private const string IsOptionAgreementTag = "OPTION_REQUIREMENT";

        /// <summary>
        /// The tag intra avail no margin impact.
        /// </summary>
        private const string IntraAvailNoMarginImpactTag = "OO_AVAIL_NO_MARGIN_IMPACT";

        /// <summary>
        /// The tag intra dividends only settled.
        /// </summary>
        private const string IntraDividentTag = "INTRA_DIV_INT_TD_BAL";
        
        /// <summary>
        /// The tag intra DV P_ RV P
        /// </summary>
        private const string IntraDVPRVPTag = "DVP_RVP_INTRADAY_BALANCE";

        /// <summary>
        /// The tag intra when issue
        /// </summary>
        private const string IntraWhenIssueTag = "INTRA_WHEN_ISSUE_TD_BAL";

        /// <summary>
        /// The tag real total account value.
        /// </summary>
        private const string RealTotalAcctValueTag = "REAL_NET_WORTH_SIGNED";

        /// <summary>
        /// The tag real options.
        /// </summary>
        private const string RealOptionsTag = "REAL_OPTION_MKT_FUND";

        /// <summary>
        /// The tag real options in the money.
        /// </summary>
        private const string RealOptionsITMTag = "REAL_OPTION_IN_THE_MONEY_AMOUNT";

        /// <summary>
        /// The tag real held in margin.
        /// </summary>
        private const string RealHeldInMarginTag = "REAL_MARGIN_MKT_VAL";

        /// <summary>
        /// The tag real held short.
        /// </summary>
        private const string RealHeldShortTag = "REAL_SHORT_MKT_VALUE";

        /// <summary>
        /// The tag real house call surplus.
        /// </summary>
        private const string RealHouseCallSurplusTag = "REAL_HOUSE_CALL_SURPLUS";

        /// <summary>
        /// The tag real exchange call surplus.
        /// </summary>
        private const string RealExchangeCallSurplusTag = "REAL_NYSE_CALL_SURPLUS";

        /// <summary>
        /// The tag is display real-time balances.
        /// </summary>
        private const string IsDisplayRealTimeBalancesTag = "REAL_PRICE_AVAIL";

        /// <summary>
        /// The tag real cash market value.
        /// </summary>
        private const string RealCashMarketValueTag = "REAL_CASH_MKT_VALUE";

        /// <summary>
        /// The tag real margin equity.
        /// </summary>
        private const string RealMarginEquityTag = "REAL_MARGIN_EQUITY";

        /// <summary>
        /// The tag real margin equity percentage.
        /// </summary>
        private const string RealMarginEquityPercentageTag = "REAL_MARGIN_EQUITY_PERCENT";

        /// <summary>
        /// The tag real prec metal.
        /// </summary>
        private const string RealPrecMetalTag = "REAL_PREC_METAL_MKT_VAL";

        /// <summary>
        /// The tag real account equity percent.
        /// </summary>
        private const string RealAcctEquityPercentTag = "REAL_ACCT_EQUITY_PERCENT";

        /// <summary>
        /// The tag real daily mark to market.
        /// </summary>
        private const string RealDailyMarkToMarketTag = "REAL_DAILY_MARK_TO_MARKET";

        /// <summary>
        /// The tag trust netWorth.
        /// </summary>
        private const string TrustNetWorthTag = "TRUST_NETWORTH";

        /// <summary>
        /// The tag principal cash.
        /// </summary>
        private const string PrincipalCashTag = "TRUST_PRNC_CASH";

        /// <summary>
        /// The tag income cash.
        /// </summary>
        private const string IncomeCashTag = "TRUST_INCM_CASH";

        /// <summary>
        /// The tag customer data
        /// </summary>
        private const string CustomerDataTag = "CustomerData";

        /// <summary>
        /// The tag multiple margin indicator.
        /// </summary>
        private const string MultiMarginIndicatorTag = "MultMgnI";

        /// <summary>
        /// The tag multiple margin.
        /// </summary>
        private const string MultipleMarginTag = "MultipleMargin";

        /// <summary>
        /// The tag multiple margin intraday.
        /// </summary>
        private const string MultipleMarginIntradayTag = "MultipleMarginIntraday";

        /// <summary>
        /// The tag multiple margin EOD.
        /// </summary>
        private const string MultipleMarginEODTag = "MultipleMarginEOD";

        /// <summary>
        /// The tag multiple margin related array tag.
        /// </summary>
        private const string MultipleMarginRelatedTableTag = "MMRelatedTable";

        /// <summary>
        /// The tag multiple margin related accounts.
        /// </summary>
        private const string MultipleMarginRltdAcctTag = "MMRltdAcct";

        /// <summary>
        /// The current unsettled tag 0.
        /// </summary>
        private const string CurrentUnSettledTradeZeroTag = "MMIDCash00Bal";

        /// <summary>
        /// The current unsettled trade debit tag.
        /// </summary>
        private const string CurrentUnSettledTradeDebitTag = "MMIDCashDBBal";

        /// <summary>
        /// The current unsettled trade credit tag.
        /// </summary>
        private const string CurrentUnSettledTradeCreditTag = "MMIDCashCRBal";

        /// <summary>
        /// The current margin balance tag 0.
        /// </summary>
        private const string CurrentMarginBalanceZeroTag = "MMIDMgn00Bal";

        /// <summary>
        /// The current margin balance debit tag.
        /// </summary>
        private const string CurrentMarginBalanceDebitTag = "MMIDMgnDBBal";

        /// <summary>
        /// The current margin balance credit tag.
        /// </summary>
        private const string CurrentMarginBalanceCreditTag = "MMIDMgnCRBal";

        /// <summary>
        /// The current short balance debit tag.
        /// </summary>
        private const string CurrentShortBalanceDebitTag = "MMIDShtDBBal";

        /// <summary>
        /// The current short balance credit tag.
        /// </summary>
        private const string CurrentShortBalanceCreditTag = "MMIDShtCRBal";

        /// <summary>
        /// The current for margin trades tag.
        /// </summary>
        private const string CurrentForMarginTradesMultiTag = "MMIDMgnBP";

        /// <summary>
        /// The current total cash and margin tag.
        /// </summary>
        private const string CurrentTotalCashAndMarginTag = "MMIDCshMgnBP";

        /// <summary>
        /// The current for non margin securities tag.
        /// </summary>
        private const string CurrentForNonMarginSecuritiesTag = "MMIDNMgnBP";

        /// <summary>
        /// The current for corporate bonds tag.
        /// </summary>
        private const string CurrentForCorporateBondsMultiTag = "MMIDCorpBndBP";

        /// <summary>
        /// The current for municipal bonds tag.
        /// </summary>
        private const string CurrentForMunicipalBondsMultiTag = "MMIDMuniBndBP";

        /// <summary>
        /// The current for government bonds tag.
        /// </summary>
        private const string CurrentForGovernmentBondsMultiTag = "MMIDGovtBndBP";

        /// <summary>
        /// The current total account value debit tag.
        /// </summary>
        private const string CurrentTotalAcctValueDebitTag = "MMIDNetWorth";

        /// <summary>
        /// The current total account value credit tag.
        /// </summary>
        private const string CurrentTotalAcctValueCreditTag = "MMIDDefNetWorth";

        /// <summary>
        /// The current core money market debit tag.
        /// </summary>
        private const string CurrentCoreMoneyMarketDebitTag = "MMIDCoreFundBal";

        /// <summary>
        /// The current core money market credit tag.
        /// </summary>
        private const string CurrentCoreMoneyMarketCreditTag = "MMIDDefCoreFundBal";

        /// <summary>
        /// The current cash market value debit tag.
        /// </summary>
        private const string CurrentCashMarketValueDebitTag = "MMIDLngCashMktVal";

        /// <summary>
        /// The current cash market value credit tag.
        /// </summary>
        private const string CurrentCashMarketValueCreditTag = "MMIDShtCashMktVal";

        /// <summary>
        /// The current held in margin debit tag.
        /// </summary>
        private const string CurrentHeldInMarginDebitTag = "MMIDLngMgnMktVal";

        /// <summary>
        /// The current held in margin credit tag.
        /// </summary>
        private const string CurrentHeldInMarginCreditTag = "MMIDShtMgnMktVal";

        /// <summary>
        /// The current held short debit tag.
        /// </summary>
        private const string CurrentHeldShortDebitTag = "MMIDLngShtMktVal";

        /// <summary>
        /// The current held short credit tag.
        /// </summary>
        private const string CurrentHeldShortCreditTag = "MMIDShtShtMktVal";

        /// <summary>
        /// The current options debit tag.
        /// </summary>
        private const string CurrentOptionsDebitTag = "MMIDLngOptMktVal";

        /// <summary>
        /// The current options credit tag.
        /// </summary>
        private const string CurrentOptionsCreditTag = "MMIDShtOptMktVal";

        /// <summary>
        /// The current options in the money tag.
        /// </summary>
        private const string CurrentoptionsITMTag = "MMIDOptMnyA";

        /// <summary>
        /// The current margin equity debit tag.
        /// </summary>
        private const string CurrentMarginEquityDebitTag = "MMIDMgnEq";

        /// <summary>
        /// The current margin equity credit tag.
        /// </summary>
        private const string CurrentMarginEquityCreditTag = "MMIDDefMgnEq";

        /// <summary>
        /// The tag current margin equity percentage.
        /// </summary>
        private const string CurrentMarginEquityPercentageTag = "MMIDMgnEqPct";

        /// <summary>
        /// The current house call surplus debit tag.
        /// </summary>
        private const string CurrentHouseCallSurplusDebitTag = "MMIDHseSur";

        /// <summary>
        /// The current house call surplus credit tag.
        /// </summary>
        private const string CurrentHouseCallSurplusCreditTag = "MMIDHseCall";

        /// <summary>
        /// The current exchange call surplus debit tag.
        /// </summary>
        private const string CurrentExchangeCallSurplusDebitTag = "MMIDNYSur";

        /// <summary>
        /// The current exchange call surplus credit tag.
        /// </summary>
        private const string CurrentExchangeCallSurplusCreditTag = "MMIDNYCall";

        /// <summary>
        /// The current fed call debit tag.
        /// </summary>
        private const string CurrentFedCallDebitTag = "MMIDFedCall";

        /// <summary>
        /// The current fed call credit tag.
        /// </summary>
        private const string CurrentFedCallCreditTag = "MMIDSMA";

        /// <summary>
        /// The tag current account equity percentage.
        /// </summary>
        private const string CurrentAccountEquityPercentageTag = "MMIDAccEqPct";

        /// <summary>
        /// The current avail no margin impact credit tag.
        /// </summary>
        private const string CreditAvailableTradeNoMarginImpactTag = "MMIDAvlNoMgnIm";

        /// <summary>
        /// The debit avail no margin impact debit tag.
        /// </summary>
        private const string DebitAvailableTradeNoMarginImpactTag = "MMIDDefAvlNoMgnI";

        /// <summary>
        /// The tag credit daily mark to market.
        /// </summary>
        private const string CreditDailyMarkToMarketTag = "MMIDUSDMtM";

        /// <summary>
        /// The tag debit daily mark to market.
        /// </summary>
        private const string DebitDailyMarkToMarketTag = "MMIDDefUSDMtM";

        /// <summary>
        /// The prior total account value debit tag.
        /// </summary>
        private const string PriorTotalAcctValueDebitTag = "MMEODNetWorth";

        /// <summary>
        /// The prior total account value credit tag.
        /// </summary>
        private const string PriorTotalAcctValueCreditTag = "MMEODDefNetWorth";

        /// <summary>
        /// The prior core money market debit tag.
        /// </summary>
        private const string PriorCoreMoneyMarketDebitTag = "MMEODCoreFundBal";

        /// <summary>
        /// The prior core money market credit tag.
        /// </summary>
        private const string PriorCoreMoneyMarketCreditTag = "MMEODDefCoreFundBal";

        /// <summary>
        /// The prior cash market value debit tag.
        /// </summary>
        private const string PriorCashMarketValueDebitTag = "MMEODLngCashMktVal";

        /// <summary>
        /// The prior cash market value credit tag.
        /// </summary>
        private const string PriorCashMarketValueCreditTag = "MMEODShtCashMktVal";

        /// <summary>
        /// The prior held in margin debit tag.
        /// </summary>
        private const string PriorHeldInMarginDebitTag = "MMEODLngMgnMktVal";

        /// <summary>
        /// The prior held in margin credit tag.
        /// </summary>
        private const string PriorHeldInMarginCreditTag = "MMEODShtMgnMktVal";

        /// <summary>
        /// The prior held short debit tag.
        /// </summary>
        private const string PriorHeldShortDebitTag = "MMEODLngShtMktVal";

        /// <summary>
        /// The prior held short credit tag.
        /// </summary>
        private const string PriorHeldShortCreditTag = "MMEODShtShtMktVal";

        /// <summary>
        /// The prior options debit tag.
        /// </summary>
        private const string PriorOptionsDebitTag = "MMEODLngOptMktVal";

        /// <summary>
        /// The prior options credit tag.
        /// </summary>
        private const string PriorOptionsCreditTag = "MMEODShtOptMktVal";

        /// <summary>
        /// The prior options in the money tag.
        /// </summary>
        private const string PrioroptionsITMTag = "MMEODOptMnyA";

        /// <summary>
        /// The prior margin equity debit tag.
        /// </summary>
        private const string PriorMarginEquityDebitTag = "MMEODMgnEq";

        /// <summary>
        /// The prior margin equity credit tag.
        /// </summary>
        private const string PriorMarginEquityCreditTag = "MMEODDefMgnEq";

        /// <summary>
        /// The prior margin equity percentage tag.
        /// </summary>
        private const string PriorMarginEquityPercentageTag = "MMEODMgnEqPct";

        /// <summary>
        /// The prior house call surplus debit tag.
        /// </summary>
        private const string PriorHouseCallSurplusDebitTag = "MMEODHseSurp";

        /// <summary>
        /// The prior house call surplus credit tag.
        /// </summary>
        private const string PriorHouseCallSurplusCreditTag = "MMEODHseCall";

        /// <summary>
        /// The prior exchange call surplus debit tag.
        /// </summary>
        private const string PriorExchangeCallSurplusDebitTag = "MMEODNYSur";

        /// <summary>
        /// The prior exchange call surplus credit tag.
        /// </summary>
        private const string PriorExchangeCallSurplusCreditTag = "MMEODNYCall";

        /// <summary>
        /// The prior fed call debit tag.
        /// </summary>
        private const string PriorFedCallDebitTag = "MMEODFedCall";

        /// <summary>
        /// The prior fed call credit tag.
        /// </summary>
        private const string PriorFedCallCreditTag = "MMEODSMA";

        /// <summary>
        /// The prior unsettled tag 0
        /// </summary>
        private const string PriorUnsettledTradesZeroTag = "MMEODCash00Bal";

        /// <summary>
        /// The prior unsettled trade debit tag.
        /// </summary>
        private const string PriorUnsettledTradesDebitTag = "MMEODCashDBBal";

        /// <summary>
        /// The prior unsettled trade credit tag.
        /// </summary>
        private const string PriorUnsettledTradesCreditTag = "MMEODCashCRBal";

        /// <summary>
        /// The prior unsettled marginBalanceTag 0.
        /// </summary>
        private const string PriorMarginBalanceZeroTag = "MMEODMgn00Bal";

        /// <summary>
        /// The prior unsettled margin balance debit tag.
        /// </summary>
        private const string PriorMarginBalanceDebitTag = "MMEODMgnDBBal";

        /// <summary>
        /// The prior unsettled margin balance credit tag.
        /// </summary>
        private const string PriorMarginBalanceCreditTag = "MMEODMgnCRBal";

        /// <summary>
        /// The prior short balance debit tag.
        /// </summary>
        private const string PriorShortBalanceDebitTag = "MMEODShtDBBal";

        /// <summary>
        /// The prior short balance credit tag.
        /// </summary>
        private const string PriorShortBalanceCreditTag = "MMEODShtCRBal";

        /// <summary>
        /// The prior for margin trade tag
        /// </summary>
        private const string PriorForMarginTradeTag = "MMEODMgnBP";

        /// <summary>
        /// The prior for non margin security tag
        /// </summary>
        private const string PriorForNonMarginSecurityTag = "MMEODNMgnBP";

        /// <summary>
        /// The prior total cash and margins tag
        /// </summary>
        private const string PriorTotalCashAndMarginsTag = "MMEODCshMgnBP";

        /// <summary>
        /// The prior for corporate bonds tag.
        /// </summary>
        private const string PriorForCorporateBondsMultiTag = "MMEODCorpBndBP";

        /// <summary>
        /// The prior for municipal bonds tag.
        /// </summary>
        private const string PriorForMunicipalBondsMultiTag = "MMEODMuniBndBP";

        /// <summary>
        /// The prior for government bonds tag.
        /// </summary>
        private const string PriorForGovernmentBondsMultiTag = "MMEODGovtBndBP";

        /// <summary>
        /// The prior account equity percentage tag
        /// </summary>
        private const string PriorAccountEquityPercentageTag = "MMEODAccEqPct";

        /// <summary>
        /// The prior available to trade no margin impact tag
        /// </summary>
        private const string PriorAvailableTradeNoMarginImpactTag = "MMEODAvlNoMgnIm";

        /// <summary>
        /// The prior margin daily mark to market tag
        /// </summary>
        private const string PriorMarginDailyMarkToMarketTag = "MMEODUSDMtM";

        /// <summary>
        /// The tag account margin.
        /// </summary>
        private const string AccountMarginTag = "ACCOUNT";

        /// <summary>
        /// The tag data area.
        /// </summary>
        private const string DataAreaTag = "DATA_AREA";

        /// <summary>
        /// The tag issued current.
        /// </summary>
        private const string IssCurrentTag = "M_CALL_ISS_REAL";

        /// <summary>
        /// The tag issued prior.
        /// </summary>
        private const string IssPriorTag = "M_CALL_ISS";

        /// <summary>
        /// The tag issued day trade.
        /// </summary>
        private const string IssDayTradeTag = "D_CALL_ISS";

        /// <summary>
        /// The tag margin call summary.
        /// </summary>
        private const string MarginCallSummaryTag = "MGN_CALL_SUMMARY";

        /// <summary>
        /// The tag cash core balance.
        /// </summary>
        private const string CashCoreTag = "M_CORE_BALANCE";

        /// <summary>
        /// The margin calls today.
        /// </summary>
        private const string MarginCallsTodayTag = "M_CALL_DUE_TOD";

        /// <summary>
        /// The day trade calls today.
        /// </summary>
        private const string DayTradeCallsTodayTag = "D_CALL_DUE_TOD";

        /// <summary>
        /// The current house margin calls.
        /// </summary>
        private const string CurrentHouseMarginCallsTag = "M_HSE_CALL_DUE_REAL";

        /// <summary>
        /// The current fed margin calls.
        /// </summary>
        private const string CurrentFedMargincallsTag = "M_FED_CALL_DUE_INTRA";

        /// <summary>
        /// The current exch margin calls.
        /// </summary>
        private const string CurrentExchMarginCallsTag = "M_XCH_CALL_DUE_REAL";

        /// <summary>
        /// The prior house margin calls.
        /// </summary>
        private const string PriorHouseMarginCallsTag = "M_HSE_CALL_DUE";

        /// <summary>
        /// The prior fed margin calls.
        /// </summary>
        private const string PriorFedMargincallsTag = "M_FED_CALL_DUE";

        /// <summary>
        /// The prior exch margin calls.
        /// </summary>
        private const string PriorExchMarginCallsTag = "M_XCH_CALL_DUE";
       
        /// <summary>
        /// The day trade calls issue tag.
        /// </summary>
        private const string DayTradeCallsIssueTag = "D_CALL_DUE";

        /// <summary>
        /// The day trade min equity calls issue tag.
        /// </summary>
        private const string DayTradeMinEquityCallsIssueTag = "D_MEQ_CALL_DUE";

        /// <summary>
        /// The tag margin call details array.
        /// </summary>
        private const string MarginCallDetailsTag = "M_DTL_ARRAY";

        /// <summary>
        /// The tag margin call due date.
        /// </summary>
        private const string MarginCallDueDateTag = "M_DTL_DUE_DATE";

        /// <summary>
        /// The tag margin call status.
        /// </summary>
        private const string MarginCallStatusTag = "M_DTL_STAT_C";

        /// <summary>
        /// The tag margin call amount due.
        /// </summary>
        private const string MarginCallAmountDueTag = "M_DTL_DUE_A_TOT";

        /// <summary>
        /// The tag margin call issued on.
        /// </summary>
        private const string MarginCallIssuedOnTag = "M_DTL_CR_DATE";

        /// <summary>
        /// The tag margin call original house.
        /// </summary>
        private const string MarginCallHouseOriginalTag = "M_DTL_HSE_ORIG_A";

        /// <summary>
        /// The tag margin call original fed.
        /// </summary>
        private const string MarginCallFedOriginalTag = "M_DTL_FED_ORIG_A";

        /// <summary>
        /// The tag margin call original exchange.
        /// </summary>
        private const string MarginCallExchOriginalTag = "M_DTL_XCH_ORIG_A";

        /// <summary>
        /// The tag margin call current house.
        /// </summary>
        private const string MarginCallHouseCurrentTag = "M_DTL_HSE_CURR_A";

        /// <summary>
        /// The tag margin call current fed.
        /// </summary>
        private const string MarginCallFedCurrentTag = "M_DTL_FED_CURR_A";

        /// <summary>
        /// The tag margin call current exchange.
        /// </summary>
        private const string MarginCallExchCurrentTag = "M_DTL_XCH_CURR_A";

        /// <summary>
        /// The tag dayTrade call details array.
        /// </summary>
        private const string DayTradeCallDetailsTag = "D_DTL_ARRAY";

        /// <summary>
        /// The tag dayTrade call due date.
        /// </summary>
        private const string DayTradeCallDueDateTag = "D_DTL_DUE_DATE";

        /// <summary>
        /// The tag dayTrade call status.
        /// </summary>
        private const string DayTradeCallStatusTag = "D_DTL_DTC_STAT_C";

        /// <summary>
        /// The tag dayTrade call amount due.
        /// </summary>
        private const string DayTradeCallAmountDueTag = "D_DTL_DUE_A_TOT";

        /// <summary>
        /// The tag dayTrade call issued on.
        /// </summary>
        private const string DayTradeCallIssuedOnTag = "D_DTL_CR_DATE";

        /// <summary>
        /// The tag dayTrade call original day.
        /// </summary>
        private const string DayTradeCallDayOriginalTag = "D_DTL_DTC_ORIG_A";

        /// <summary>
        /// The tag dayTrade call current day.
        /// </summary>
        private const string DayTradeCallDayCurrentTag = "D_DTL_DTC_CURR_A";

        /// <summary>
        /// The type of call House.
        /// </summary>
        private const string TypeOfCallHouse = "House";

        /// <summary>
        /// The type of call Federal.
        /// </summary>
        private const string TypeOfCallFederal = "Federal";

        /// <summary>
        /// The type of call Exchange.
        /// </summary>
        private const string TypeOfCallExchange = "Exchange";

        /// <summary>
        /// The type of call DayTrade.
        /// </summary>
        private const string TypeOfCallDayTrade = "DayTrade";

        /// <summary>
        /// The HardToBorrowAcctIndTag tag.
        /// </summary>
        private const string HardToBorrowAcctIndTag = "HTB_ACCT_IND";

        /// <summary>
        /// The tags for the Hard to Borrow
        /// </summary>
        private const string MonthToDateShrtAccrIntTag = "MTD_SHT_ACCR_INT";

        /// <summary>
        /// The daily short accrued
        /// </summary>
        private const string DailyShrtAccrIntTag = "DAILY_SHT_ACCR_INT";

        /// <summary>
        /// The market value tag.
        /// </summary>
        private const string MarketValueTag = "currentValue";

        /// <summary>
        /// The vested value tag
        /// </summary>
        private const string VestedValueTag = "vestedValue";

        /// <summary>
        /// The brokerage link market value tag
        /// </summary>
        private const string BrokerageLinkMarketValueTag = "brokerageLinkMarketValue";

        /// <summary>
        /// DC As Of date tag
        /// </summary>
        private const string DCAsOfDateTag = "asOfDate";

        /// <summary>
        /// Most recent Value tag
        /// </summary>
        private const string MostRecentValueTag = "mostRecentValue";

        /// <summary>
        /// The is brokerage link account tag.
        /// </summary>
        private const string IsBrokerageLinkAccountTag = "brokerageLink";

        /// <summary>
        /// The account tag.
        /// </summary>
        private const string AccountTag = "account";

        /// <summary>
        /// The position tag.
        /// </summary>
        private const string PositionTag = "position";

        /// <summary>
        /// The balance details tag.
        /// </summary>
        private const string BalanceDetailsTag = "balanceDetails";

        /// <summary>
        /// The request get balance xml template.
        /// </summary>
        private const string REQUEST_BALANCE_XML_TEMPLATE = @"<?xml version='1.0'?><PSL36XR_REQUEST><PSL_VIEW>PSL36XR.VIEW</PSL_VIEW>
                                                              <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                              <PRODUCT_ID>{0}</PRODUCT_ID>
                                                              <ACCT_NUM SUBSCR='[0]'>{1}</ACCT_NUM>
                                                              <SHADOW_IND>{2}</SHADOW_IND><CLOSE_IND>{3}</CLOSE_IND><REALTIME_IND>{4}</REALTIME_IND>
                                                              <UUID></UUID><NASDAQ_IND>Y</NASDAQ_IND><RR_PRODUCT_CODE></RR_PRODUCT_CODE>
                                                              <REG_REP_SEC/><TRUST_FLAG>{5}</TRUST_FLAG><ATP_USER/><CYCLE_DATE_IND/><BAL_STATUS_IND>N</BAL_STATUS_IND>
                                                              <PRICING_IND>N</PRICING_IND><NAME_ADDR_IND>N</NAME_ADDR_IND><FEATURES_IND/><TRUST_PROJ_SETL_IND/>
                                                              <OPEN_ORD_BAL_IND>Y</OPEN_ORD_BAL_IND>
                                                              <HTB_IND SUBSCR='[0]'>{6}</HTB_IND></PSL36XR_REQUEST>";

        /// <summary>
        /// The request multi margin xml template.
        /// </summary>
        private const string REQUEST_MULTI_MARGIN_CALLS_XML_TEMPLATE = @"<?xml version='1.0'?><FBC9997_REQUEST><PSL_VIEW>FBC9997.VIEW</PSL_VIEW>
                                                                        <RequestorID>${{rt.az.lid}}</RequestorID><ProductID>{0}</ProductID>
                                                                        <AcctNum>{1}</AcctNum><MMEODBalances>Y</MMEODBalances>
                                                                        <MMIDBalances>Y</MMIDBalances><MMRelationship>Y</MMRelationship>
                                                                        <Dates>Y</Dates></FBC9997_REQUEST>";
  
        /// <summary>
        /// The request margin calls xml template.
        /// </summary>
        private const string REQUEST_MARGIN_CALLS_XML_TEMPLATE = @"<?xml version='1.0'?><FBC9983_REQUEST><PSL_VIEW>FBC9983.VIEW</PSL_VIEW>
                                                                   <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID><PRODUCT_ID_03>{0}</PRODUCT_ID_03>
                                                                   <RQ_ACCOUNT>{1}</RQ_ACCOUNT><M_NASDAQ_IND>Y</M_NASDAQ_IND>
                                                                   <M_REALTIME_IND>Y</M_REALTIME_IND></FBC9983_REQUEST>";

        /// <summary>
        /// The logger.
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// The configuration
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// The _User configuration model
        /// </summary>
        private UserConfigurationModel _userConfigurationModel;

        /// <summary>
        /// The account balances cache.
        /// </summary>
        private List<AccountBalancesCache> _accountBalancesCache;

        /// <summary>
        /// The _subscribed balance requests list
        /// </summary>
        private List<BalanceRequest> _subscribedBalanceRequests;

        /// <summary>
        /// The is alert down.
        /// </summary>
        private bool _isAlertDown;

        /// <summary>
        /// The alert subscription.
        /// </summary>
        private IDisposable _alertSubscription;

        #endregion

        #region Overrides of BaseHttpService

        /// <summary>
        /// Return shunted action for given action and observers.
        /// </summary>
        /// <typeparam name="P">
        /// Type of Request parameter
        /// </typeparam>
        /// <typeparam name="R">
        /// Type of Response
        /// </typeparam>
        /// <param name="action">
        /// The action
        /// </param>
        /// <returns>
        /// The shunted action.
        /// </returns>
        protected override AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            // The action is not run here. The returned delegate runs it later, each time the
            // callback fires with its context. Because the service is exported with
            // CreationPolicy.Shared, the whole container shares one instance. Every callback
            // wrapped by this method therefore uses that same instance as its gate. A null action
            // is not detected at this point. It shows up as a NullReferenceException only when the
            // returned callback is invoked.
            return
                (context) =>
                { // standardized serialized mutex on 'this'
                    // This locks on the service instance itself, so only one wrapped callback runs
                    // at a time, whatever the request type P and response type R. That keeps state
                    // changed inside the actions, such as the per-account balance cache and the
                    // subscription list, from being touched by two callbacks at once. Any other
                    // code that locks on this same instance competes for the same monitor and
                    // waits while a callback runs. The lock is reentrant on the owning thread. A
                    // callback that triggers another wrapped callback on the same thread goes
                    // straight through. The same call from a different thread waits until the
                    // first one finishes.
                    lock (this)
                    {
                        // The action runs while the lock is held, so its whole duration adds to
                        // the wait of every other pending callback. Slow parsing or blocking work
                        // inside it delays all other responses handled by this service. If the
                        // action throws, the lock statement's hidden finally still releases the
                        // monitor. The exception then goes to whoever invoked the callback and is
                        // not handled here.
                        action(context);
                    }
                };
        }

        #endregion
    }
}
