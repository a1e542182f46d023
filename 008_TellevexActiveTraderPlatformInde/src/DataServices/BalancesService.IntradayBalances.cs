/*
 * Fills the intraday half of an AccountBalances object from a brokerage-balance XML document by
 * running a deferred LINQ query over every BrokerageBalanceTag element and projecting each into a
 * new Balances. Each property in the projection is a chained assignment, so the same parsed value
 * is also written straight into accountBalances.IntradayBalances; that target must already be
 * non-null or the first assignment throws. Because the query is lazy, those writes only happen
 * when it is enumerated, and the FirstOrDefault check at the end pulls just the first matching
 * element, so later BrokerageBalanceTag elements are never read. Seven amounts are sign-flipped
 * before storing: unsettled trades, federal call, margin balance, short balance, dividend, DVP/RVP
 * cash and when-issued cash. For example, a parsed margin balance of 250 is stored as -250, while
 * 0 is kept as is. CashSpreadReserve becomes null when its element is absent, and CoreFundCusip is
 * kept as a string rather than a decimal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using System.Collections.Concurrent;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using Tellevex.Kali.Common.Abstractions;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Balances (Project) Messenger class
    /// </summary>
    public partial class BalancesService : BaseHttpService, IBalancesService
    {
        /// <summary>
        /// Parses the intraday balances off the XML
        /// </summary>
        /// <param name="xmlData">The XML data retrieved from the BDS</param>
        /// <param name="accountBalances">The AccountBalances object which contains the parsed data</param>
        private void ParseIntradayBalances(XDocument xmlData, AccountBalances accountBalances)
        {
            // grab this data from the OpenOrders Query since we don't have 
            // a seperate intra-day query
            var decimalBalances = from balance in xmlData.Descendants(BrokerageBalanceTag)
                                  let intraDectTrades = balance.GetElemValue(IntraUnsettledTradeTag, Convert.ToDecimal)
                                  let intraFederalCallDec = balance.GetElemValue(IntraFederalCallTag, Convert.ToDecimal)
                                  let intraMBDec = balance.GetElemValue(IntraMarginBalanceTag, Convert.ToDecimal)
                                  let intraShortDec = balance.GetElemValue(IntraShortBalanceTag, Convert.ToDecimal)
                                  let intraDivdentDec = balance.GetElemValue(IntraDividentTag, Convert.ToDecimal)
                                  let intraDVPRVPDec = balance.GetElemValue(IntraDVPRVPTag, Convert.ToDecimal)
                                  let intraWhenIssueDec = balance.GetElemValue(IntraWhenIssueTag, Convert.ToDecimal)
                                  let intradayBalance = new Balances
                                                          {
                                                              ForCashTrades = accountBalances.IntradayBalances.ForCashTrades = balance.GetElemValue(IntraForCashTradesTag, Convert.ToDecimal),
                                                              TotalCashAndMargin = accountBalances.IntradayBalances.TotalCashAndMargin = balance.GetElemValue(IntraTotalCashAndMarginTag, Convert.ToDecimal),
                                                              UnsettledTrades = accountBalances.IntradayBalances.UnsettledTrades = intraDectTrades != 0 ? decimal.Negate(intraDectTrades) : intraDectTrades,
                                                              SettledCash = accountBalances.IntradayBalances.SettledCash = balance.GetElemValue(IntraSetteledCashTag, Convert.ToDecimal),
                                                              ForNonMarginSecurities = accountBalances.IntradayBalances.ForNonMarginSecurities = balance.GetElemValue(IntraForNonMarginSecuritiesTag, Convert.ToDecimal),
                                                              TotalAccountValue = accountBalances.IntradayBalances.TotalAccountValue = balance.GetElemValue(IntraTotalAcctValueTag, Convert.ToDecimal),
                                                              IntradayBuyingPower = accountBalances.IntradayBalances.IntradayBuyingPower = balance.GetElemValue(IntraBuyingPowerTag, Convert.ToDecimal),
                                                              Options = accountBalances.IntradayBalances.Options = balance.GetElemValue(IntraOptionsTag, Convert.ToDecimal),
                                                              OptionsInTheMoney = accountBalances.IntradayBalances.OptionsInTheMoney = balance.GetElemValue(IntraOptionsITMTag, Convert.ToDecimal),
                                                              HeldShort = accountBalances.IntradayBalances.HeldShort = balance.GetElemValue(IntraHeldShortTag, Convert.ToDecimal),
                                                              HouseCallSurplus = accountBalances.IntradayBalances.HouseCallSurplus = balance.GetElemValue(IntraHouseCallSurplusTag, Convert.ToDecimal),
                                                              CashCoveredPutReserve = accountBalances.IntradayBalances.CashCoveredPutReserve = balance.GetElemValue(IntraCashCoveredPutReserveTag, Convert.ToDecimal),
                                                              CashSpreadReserve = accountBalances.IntradayBalances.CashSpreadReserve = balance.Element(IntraCashSpreadReserveTag) == null ? default(decimal?) : balance.GetElemValue(IntraCashSpreadReserveTag, Convert.ToDecimal),
                                                              MarginEquity = accountBalances.IntradayBalances.MarginEquity = balance.GetElemValue(IntraMarginEquityTag, Convert.ToDecimal),
                                                              MarginEquityPercentage = accountBalances.IntradayBalances.MarginEquityPercentage = balance.GetElemValue(IntraMarginEquityPercentageTag, Convert.ToDecimal),
                                                              ForMarginTrades = accountBalances.IntradayBalances.ForMarginTrades = balance.GetElemValue(IntraForMarginTradesTag, Convert.ToDecimal),
                                                              AvailableToWithdraw = accountBalances.IntradayBalances.AvailableToWithdraw = balance.GetElemValue(IntraAvailableToWithdrawTag, Convert.ToDecimal),
                                                              Cash = accountBalances.IntradayBalances.Cash = balance.GetElemValue(IntraCashAvailableToWithdrawTag, Convert.ToDecimal),
                                                              MarginBalance = accountBalances.IntradayBalances.MarginBalance = intraMBDec != 0 ? decimal.Negate(intraMBDec) : intraMBDec,
                                                              ShortBalance = accountBalances.IntradayBalances.ShortBalance = intraShortDec != 0 ? decimal.Negate(intraShortDec) : intraShortDec,
                                                              ForCorporateBonds = accountBalances.IntradayBalances.ForCorporateBonds = balance.GetElemValue(IntraForCorporateBondsTag, Convert.ToDecimal),
                                                              ForMunicipalBonds = accountBalances.IntradayBalances.ForMunicipalBonds = balance.GetElemValue(IntraForMunicipalBondsTag, Convert.ToDecimal),
                                                              ForGovernmentBonds = accountBalances.IntradayBalances.ForGovernmentBonds = balance.GetElemValue(IntraForGovernmentBondsTag, Convert.ToDecimal),
                                                              FederalCall = accountBalances.IntradayBalances.FederalCall = intraFederalCallDec != 0 ? decimal.Negate(intraFederalCallDec) : intraFederalCallDec,
                                                              BuyingPowerUsed = accountBalances.IntradayBalances.BuyingPowerUsed = balance.GetElemValue(IntraBuyingPowerUsedTag, Convert.ToDecimal),
                                                              BuyingPowerTodaysExecutedTransactions = accountBalances.IntradayBalances.BuyingPowerTodaysExecutedTransactions = balance.GetElemValue(IntraBuyingPowerTodaysExecutedTransactionsTag, Convert.ToDecimal),
                                                              BuyingPowerCommittedToOpenOrders = accountBalances.IntradayBalances.BuyingPowerCommittedToOpenOrders = balance.GetElemValue(IntraBuyingPowerCommittedToOpenOrdersTag, Convert.ToDecimal),
                                                              PurchasingPowerUsed = accountBalances.IntradayBalances.PurchasingPowerUsed = balance.GetElemValue(IntraPurchasingPowerUsedTag, Convert.ToDecimal),
                                                              PurchasingPowerTodaysExecutedTransactions = accountBalances.IntradayBalances.PurchasingPowerTodaysExecutedTransactions = balance.GetElemValue(IntraPurchasingPowerTodaysExecutedTransactionsTag, Convert.ToDecimal),
                                                              PurchasingPowerCommittedToOpenOrders = accountBalances.IntradayBalances.PurchasingPowerCommittedToOpenOrders = balance.GetElemValue(IntraPurchasingPowerCommittedToOpenOrdersTag, Convert.ToDecimal),
                                                              PrecMetalMktValue = accountBalances.IntradayBalances.PrecMetalMktValue = balance.GetElemValue(IntraPrecMetalTag, Convert.ToDecimal),
                                                              IntraUnCollectedBalance = accountBalances.IntradayBalances.IntraUnCollectedBalance = balance.GetElemValue(IntraUnCollectedBalanceTag, Convert.ToDecimal),
                                                              MarginRate = accountBalances.IntradayBalances.MarginRate = balance.GetElemValue(IntraMarginRateTag, Convert.ToDecimal),
                                                              IntradayPendingMargin = accountBalances.IntradayBalances.IntradayPendingMargin = balance.GetElemValue(IntraPendingMarginTag, Convert.ToDecimal),
                                                              IntradayPendingMarginPercentage = accountBalances.IntradayBalances.IntradayPendingMarginPercentage = balance.GetElemValue(IntraPendingMarginPercentageTag, Convert.ToDecimal),
                                                              RcbRetail = accountBalances.IntradayBalances.RcbRetail = balance.GetElemValue(IntraRcbRetailTag, Convert.ToDecimal),
                                                              CoreFundCusip = accountBalances.IntradayBalances.CoreFundCusip = Convert.ToString(balance.GetElemValue(IntraCoreFundCusipTag)),
                                                              HeldInMargin = accountBalances.IntradayBalances.HeldInMargin = balance.GetElemValue(IntraHeldInMarginTag, Convert.ToDecimal),
                                                              AvailNoMarginImpact = accountBalances.IntradayBalances.AvailNoMarginImpact = balance.GetElemValue(IntraAvailNoMarginImpactTag, Convert.ToDecimal),
                                                              Dividend = accountBalances.IntradayBalances.Dividend = intraDivdentDec != 0 ? decimal.Negate(intraDivdentDec) : intraDivdentDec,
                                                              CashDVPRVP = accountBalances.IntradayBalances.CashDVPRVP = intraDVPRVPDec != 0 ? decimal.Negate(intraDVPRVPDec) : intraDVPRVPDec,
                                                              CashWhenIssue = accountBalances.IntradayBalances.CashWhenIssue = intraWhenIssueDec != 0 ? decimal.Negate(intraWhenIssueDec) : intraWhenIssueDec
                                                          }
                                  select intradayBalance;

            // call first or default since we are looking for an intraday balance -- if one doesn't exist
            // then just move on (not all accounts have this)
            if (decimalBalances.FirstOrDefault() != null)
            {
                // The FirstOrDefault call just above is what actually runs the projection, so by
                // this point the first element's values have already been copied into
                // accountBalances.IntradayBalances. The flag is set only when at least one
                // BrokerageBalanceTag element exists. With none, the query yields nothing, no
                // intraday field is written and HasIntradayBalance is left at whatever value it
                // already had. Enumerating decimalBalances a second time would repeat every
                // chained assignment.
                accountBalances.HasIntradayBalance = true;
            }
        }
    }
}
