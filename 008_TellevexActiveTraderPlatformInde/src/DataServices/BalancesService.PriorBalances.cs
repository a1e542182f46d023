/*
 * Reads prior-period brokerage balance figures out of an XML response and copies them into an
 * AccountBalances object. The single method runs a LINQ query over brokerage balance elements, and
 * each field assignment inside the projection is chained, so every value is written both to a new
 * Balances object and to accountBalances.PriorBalances. Because the query is lazy and ends in
 * FirstOrDefault, only the first matching element is projected, and its values are the ones that
 * reach PriorBalances. The method is part of BalancesService and relies on tag-name constants
 * declared elsewhere in that class.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using BusinessObjects;
    using Extensions;

    using Tellevex.Kali.Common.Abstractions;

    using System;
    using System.Linq;
    using System.Xml.Linq;

    public partial class BalancesService : BaseHttpService, IBalancesService
    {
        /// <summary>
        /// Requires accountBalances and its PriorBalances to be non-null, because the projection
        /// assigns into PriorBalances directly. If the document has no brokerage balance element,
        /// nothing is written and HasPriorBalance keeps whatever value it already had.
        /// </summary>
        private void ParsePriorBalances(XDocument xmlData, AccountBalances accountBalances)
        {
            // The LINQ projection runs only when FirstOrDefault pulls an element, so the chained
            // writes to PriorBalances happen for the first balance element alone and any later
            // elements are never read. Four amounts (unsettled trades, federal call, margin
            // balance and short balance) are read into range variables first because their sign is
            // flipped further down; for example, 1250.50 in the XML is stored as -1250.50, while 0
            // is kept as 0. Fields declared as decimal? are set to null when their element is
            // missing, which keeps an absent figure apart from a reported zero. The equity
            // percentage is divided by 100, so 45 becomes 0.45, and it falls back to 0 when its
            // element is absent. Settled cash and non-margin security buying power are looked up
            // by literal tag names instead of class constants.
            var priorBalance = (from balance in xmlData.Descendants(BrokerageBalanceTag)
                                let unsettledTrades = balance.GetElemValue<decimal>(PriorUnsettledTradeTag, Convert.ToDecimal)
                                let federalCall = balance.GetElemValue<decimal>(PriorFederalCallTag, Convert.ToDecimal)
                                let marginBalance = balance.GetElemValue<decimal>(PriorMarginBalanceTag, Convert.ToDecimal)
                                let shortBalance = balance.GetElemValue<decimal>(PriorShortBalanceTag, Convert.ToDecimal)
                                select new Balances
                                      {
                                          // Each line is a chained assignment that stores the same
                                          // parsed value on the new Balances object and on
                                          // accountBalances.PriorBalances. The Balances object is
                                          // only used afterwards to test whether any element was
                                          // found, so PriorBalances is the copy that callers
                                          // actually see.
                                          ForCashTrades = accountBalances.PriorBalances.ForCashTrades = balance.GetElemValue<decimal>(PriorForCashTradesTag, Convert.ToDecimal),
                                          TotalCashAndMargin = accountBalances.PriorBalances.TotalCashAndMargin = balance.GetElemValue<decimal>(PriorTotalCashAndMarginTag, Convert.ToDecimal),
                                          UnsettledTrades = accountBalances.PriorBalances.UnsettledTrades = unsettledTrades != 0 ? decimal.Negate(unsettledTrades) : unsettledTrades,
                                          SettledCash = accountBalances.PriorBalances.SettledCash = balance.GetElemValue<decimal>("EOD_SETTLED_CASH_BAL", Convert.ToDecimal),
                                          ForNonMarginSecurities = accountBalances.PriorBalances.ForNonMarginSecurities = balance.GetElemValue<decimal>("EOD_NONMARGIN_SEC_BUY_POWER", Convert.ToDecimal),
                                          DayTradeBuyingPower = accountBalances.PriorBalances.DayTradeBuyingPower = balance.Element(PriorDayTradeBuyingPowerTag) == null ? (decimal?)null : balance.GetElemValue<decimal>(PriorDayTradeBuyingPowerTag, Convert.ToDecimal),
                                          DayTradeCallAmount = accountBalances.PriorBalances.DayTradeCallAmount = balance.Element(PriorDayTradeCallAmountTag) == null ? (decimal?)null : balance.GetElemValue<decimal>(PriorDayTradeCallAmountTag, Convert.ToDecimal),
                                          TotalAccountValue = accountBalances.PriorBalances.TotalAccountValue = balance.GetElemValue<decimal>(PriorTotalAcctValueTag, Convert.ToDecimal),
                                          CoreMoneyMarket = accountBalances.PriorBalances.CoreMoneyMarket = balance.GetElemValue<decimal>(PriorCoreMoneyMarketTag, Convert.ToDecimal),
                                          MoneyMarketBalance = accountBalances.PriorBalances.MoneyMarketBalance = balance.GetElemValue<decimal>(PriorMoneyMarketBalanceTag, Convert.ToDecimal),
                                          MoneyMarketFundBalance = accountBalances.PriorBalances.MoneyMarketFundBalance = balance.GetElemValue<decimal>(PriorMoneyMarketFundBalanceTag, Convert.ToDecimal),
                                          CashMarketValue = accountBalances.PriorBalances.CashMarketValue = balance.GetElemValue<decimal>(PriorCashMarketValueTag, Convert.ToDecimal),
                                          Options = accountBalances.PriorBalances.Options = balance.GetElemValue<decimal>(PriorOptionsTag, Convert.ToDecimal),
                                          OptionsInTheMoney = accountBalances.PriorBalances.OptionsInTheMoney = balance.GetElemValue<decimal>(PriorOptionsITMTag, Convert.ToDecimal),
                                          CashSpreadReserve = accountBalances.PriorBalances.CashSpreadReserve = balance.Element(PriorCashSpreadReserveTag) == null ? (decimal?)null : balance.GetElemValue<decimal>(PriorCashSpreadReserveTag, Convert.ToDecimal),
                                          HeldInMargin = accountBalances.PriorBalances.HeldInMargin = balance.GetElemValue<decimal>(PriorHeldInMarginTag, Convert.ToDecimal),
                                          HeldShort = accountBalances.PriorBalances.HeldShort = balance.GetElemValue<decimal>(PriorHeldShortTag, Convert.ToDecimal),
                                          ForMarginTrades = accountBalances.PriorBalances.ForMarginTrades = balance.GetElemValue<decimal>(PriorForMarginTradesTag, Convert.ToDecimal),
                                          ForCorporateBonds = accountBalances.PriorBalances.ForCorporateBonds = balance.GetElemValue<decimal>(PriorForCorporateBondsTag, Convert.ToDecimal),
                                          ForMunicipalBonds = accountBalances.PriorBalances.ForMunicipalBonds = balance.GetElemValue<decimal>(PriorForMunicipalBondsTag, Convert.ToDecimal),
                                          ForGovernmentBonds = accountBalances.PriorBalances.ForGovernmentBonds = balance.GetElemValue<decimal>(PriorForGovernmentBondsTag, Convert.ToDecimal),
                                          HouseCallSurplus = accountBalances.PriorBalances.HouseCallSurplus = balance.GetElemValue<decimal>(PriorHouseCallSurplusTag, Convert.ToDecimal),
                                          ExchangeCallSurplus = accountBalances.PriorBalances.ExchangeCallSurplus = balance.GetElemValue<decimal>(PriorExchangeCallSurplusTag, Convert.ToDecimal),
                                          AvailableToWithdraw = accountBalances.PriorBalances.AvailableToWithdraw = balance.GetElemValue<decimal>(PriorAvailableToWithdrawTag, Convert.ToDecimal),
                                          BorrowingOnMargin = accountBalances.PriorBalances.BorrowingOnMargin = balance.GetElemValue<decimal>(PriorBorrowingOnMarginTag, Convert.ToDecimal),
                                          PrecMetalMktValue = accountBalances.PriorBalances.PrecMetalMktValue = balance.GetElemValue<decimal>(PriorPrecMetalTag, Convert.ToDecimal),
                                          MarginBalance = accountBalances.PriorBalances.MarginBalance = marginBalance != 0 ? decimal.Negate(marginBalance) : marginBalance,
                                          ShortBalance = accountBalances.PriorBalances.ShortBalance = shortBalance != 0 ? decimal.Negate(shortBalance) : shortBalance,
                                          FederalCall = accountBalances.PriorBalances.FederalCall = federalCall != 0 ? decimal.Negate(federalCall) : federalCall,
                                          MarketValue = accountBalances.PriorBalances.MarketValue = balance.GetElemValue<decimal>(PriorMarketValueTag, Convert.ToDecimal),
                                          AcctEquityPercent = accountBalances.PriorBalances.AcctEquityPercent = balance.Element(PriorAcctEquityPercentTag) != null ? balance.GetElemValue<decimal>(PriorAcctEquityPercentTag, Convert.ToDecimal) / 100 : 0,
                                          AvailNoMarginImpact = accountBalances.PriorBalances.AvailNoMarginImpact = balance.GetElemValue<decimal>(PriorAvailNoMarginImpactTag, Convert.ToDecimal),
                                          DailyMarkToMarket = accountBalances.PriorBalances.DailyMarkToMarket = balance.GetElemValue<decimal>(PriorDailyMarkToMarketTag, Convert.ToDecimal)
                                      }).FirstOrDefault();

            // The result is null only when no brokerage balance element exists. By the time this
            // check runs, the non-null case has already filled PriorBalances as a side effect of
            // the projection.
            if (priorBalance != null)
            {
                // HasPriorBalance is only ever set to true here and is never reset to false. A
                // caller that reuses the same AccountBalances object across responses keeps the
                // flag from an earlier parse.
                accountBalances.HasPriorBalance = true;
            }
        }
    }
}
