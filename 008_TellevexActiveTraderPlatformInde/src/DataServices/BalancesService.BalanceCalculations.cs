/*
 * Builds the figures that are shown for one account's balances from its prior-close, intraday and
 * realtime snapshots, works out change values for the multi-margin balances, and keeps one
 * balance-alert subscription. BuildBalancesInformation first derives two prior values, then copies
 * each display field from the snapshot chosen by the AccountBalances flags. It then sums a
 * securities value according to the account's margin and option agreements and sets the reserve
 * indicator from the option level. SetChangeMultiMarginBalances subtracts prior from current field
 * by field. SubscribeBalanceAlert swaps the stored subscription, and its handlers run under a lock
 * on this service instance.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class BalancesService : BaseHttpService, IBalancesService,
        IService<BalanceRequest, ResponseWrapper<AccountBalances>>,
        IStreamingService<BalanceRequest, ResponseWrapper<AccountBalances>>,
        IMessagingListener
    {
        /// <summary>
        /// Build balances information.
        /// </summary>
        /// <param name="accountBalances">The Account Balances.</param>
        /// <param name="account">The Account.</param>
        private void BuildBalancesInformation(AccountBalances accountBalances, Account account)
        {
            // The prior snapshot gets OtherMoneyMarket and Cash set first, before anything reads
            // it, because later steps read OtherMoneyMarket back from it. OtherMoneyMarket is
            // MoneyMarketFundBalance minus CoreMoneyMarket, rounded to two places with midpoints
            // away from zero, so 1500.005 - 1000 gives 500.01.
            var priorBalances = accountBalances.PriorBalances;
            var intradayBalances = accountBalances.IntradayBalances;
            var realtimeBalances = accountBalances.RealtimeBalances;
            var isMarginAccount = account.Indicators.IsMarginAgree;
            var isOptionAccount = account.Indicators.IsOptionAgree;

            // Calculate other money market fund (Prior)
            accountBalances.PriorBalances.OtherMoneyMarket =
                (priorBalances.MoneyMarketFundBalance - priorBalances.CoreMoneyMarket).Round(2, Extensions.MidpointRounding.AwayFromZero);
            // Calculate prior cash available to withdraw
            accountBalances.PriorBalances.Cash = (priorBalances.AvailableToWithdraw - priorBalances.BorrowingOnMargin).Round(2, Extensions.MidpointRounding.AwayFromZero);
            // When realtime balances are displayed, the account-wide values come from the realtime
            // snapshot. Otherwise they fall back to prior close, not intraday.
            if (accountBalances.IsDisplayRealTimeBalances)
            {
                accountBalances.TotalAccountValue = realtimeBalances.TotalAccountValue;
                accountBalances.CashMarketValue = realtimeBalances.CashMarketValue;
                accountBalances.Options = realtimeBalances.Options;
                accountBalances.OptionsInTheMoney = realtimeBalances.OptionsInTheMoney;
                accountBalances.HeldInMargin = realtimeBalances.HeldInMargin;
                accountBalances.HeldShort = realtimeBalances.HeldShort;
                accountBalances.HouseCallSurplus = realtimeBalances.HouseCallSurplus;
                accountBalances.ExchangeCallSurplus = realtimeBalances.ExchangeCallSurplus;
                accountBalances.AcctEquityPercent = realtimeBalances.AcctEquityPercent;
                accountBalances.DailyMarkToMarket = realtimeBalances.DailyMarkToMarket;
            }
            else
            {
                accountBalances.TotalAccountValue = priorBalances.TotalAccountValue;
                accountBalances.CashMarketValue = priorBalances.CashMarketValue;
                accountBalances.Options = priorBalances.Options;
                accountBalances.OptionsInTheMoney = priorBalances.OptionsInTheMoney;
                accountBalances.HeldInMargin = priorBalances.HeldInMargin;
                accountBalances.HeldShort = priorBalances.HeldShort;
                accountBalances.HouseCallSurplus = priorBalances.HouseCallSurplus;
                accountBalances.ExchangeCallSurplus = priorBalances.ExchangeCallSurplus;
                accountBalances.AcctEquityPercent = priorBalances.AcctEquityPercent;
                accountBalances.DailyMarkToMarket = priorBalances.DailyMarkToMarket;
            }

            // Unsettled trades, margin and short balances and the federal call follow a separate
            // flag. It picks intraday over prior, so these can come from a different snapshot than
            // the values above.
            if (accountBalances.IntradayAccountIndicator)
            {
                accountBalances.UnsettledTrades = intradayBalances.UnsettledTrades;
                accountBalances.MarginBalance = intradayBalances.MarginBalance;
                accountBalances.ShortBalance = intradayBalances.ShortBalance;
                accountBalances.FederalCall = intradayBalances.FederalCall;
            }
            else
            {
                accountBalances.UnsettledTrades = priorBalances.UnsettledTrades;
                accountBalances.MarginBalance = priorBalances.MarginBalance;
                accountBalances.ShortBalance = priorBalances.ShortBalance;
                accountBalances.FederalCall = priorBalances.FederalCall;
            }

            // Margin equity is checked against the realtime flag again, but its fallback is the
            // intraday snapshot rather than prior close.
            if (accountBalances.IsDisplayRealTimeBalances)
            {
                accountBalances.MarginEquity = realtimeBalances.MarginEquity;
                accountBalances.MarginEquityPercentage = realtimeBalances.MarginEquityPercentage;
            }
            else
            {
                accountBalances.MarginEquity = intradayBalances.MarginEquity;
                accountBalances.MarginEquityPercentage = intradayBalances.MarginEquityPercentage;
            }

            // Money-market and borrowing figures always come from prior close, whatever the
            // display flags say.
            accountBalances.CoreMoneyMarket = priorBalances.CoreMoneyMarket;
            accountBalances.MoneyMarketBalance = priorBalances.MoneyMarketBalance;
            // This reads the rounded OtherMoneyMarket derived at the top of the method.
            accountBalances.OtherMoneyMarket = priorBalances.OtherMoneyMarket;
            // The day-trade values are nullable on the prior snapshot, and a missing value is
            // shown as 0.
            accountBalances.DayTradeBuyingPower = priorBalances.DayTradeBuyingPower ?? 0;
            accountBalances.DayTradeCallAmount = priorBalances.DayTradeCallAmount ?? 0;
            accountBalances.BorrowingOnMargin = priorBalances.BorrowingOnMargin;

            // Clearing the prior timestamp marks prior-close and intraday data as not shown for
            // this account.
            if (!accountBalances.IsDisplayPriorCloseAndIntradayBalances)
                accountBalances.PriorBalances.Timestamp = null;

            // With realtime display the stamp comes from the realtime snapshot, and Value throws
            // InvalidOperationException if that timestamp is null. Without realtime display, the
            // current local time is used.
            if (accountBalances.IsDisplayRealTimeBalances)
                accountBalances.TimeStamp = realtimeBalances.Timestamp.Value;
            else
                accountBalances.TimeStamp = DateTime.Now;

            // The current value sums the fields chosen above, while the prior value always uses
            // prior close. With CashMarketValue 1000, HeldInMargin 500, HeldShort -200 and Options
            // 300, margin plus options gives 1600, margin only 1300, options only 1300, and
            // neither 1000.
            decimal securitiesValue;
            decimal priorSecuritiesValue;
            if (isMarginAccount && isOptionAccount)
            {
                securitiesValue = accountBalances.CashMarketValue +
                                              accountBalances.HeldInMargin +
                                              accountBalances.HeldShort +
                                              accountBalances.Options;

                priorSecuritiesValue = priorBalances.CashMarketValue +
                                                    priorBalances.HeldInMargin +
                                                    priorBalances.HeldShort +
                                                    priorBalances.Options;
            }

            else if (isMarginAccount && !isOptionAccount)
            {
                securitiesValue = accountBalances.CashMarketValue +
                                              accountBalances.HeldInMargin +
                                              accountBalances.HeldShort;

                priorSecuritiesValue = priorBalances.CashMarketValue +
                                                    priorBalances.HeldInMargin +
                                                    priorBalances.HeldShort;
            }

            else if (!isMarginAccount && isOptionAccount)
            {
                securitiesValue = accountBalances.CashMarketValue +
                                              accountBalances.Options;

                priorSecuritiesValue = priorBalances.CashMarketValue +
                                                    priorBalances.Options;
            }
            else
            {
                securitiesValue = accountBalances.CashMarketValue;
                priorSecuritiesValue = priorBalances.CashMarketValue;
            }

            priorBalances.MarketValueOfSecurities = priorSecuritiesValue;
            accountBalances.MarketValueOfSecurities = securitiesValue;

            // Cash available to withdraw adds the prior OtherMoneyMarket to RcbRetail. With
            // RcbRetail 2000 and OtherMoneyMarket 500.01, it is 2500.01.
            accountBalances.CashAvailableToWithdraw = accountBalances.RcbRetail + priorBalances.OtherMoneyMarket;

            OptionLevel optionLevel;
            // Only the first character of OptionLevel is used, and the match is case-sensitive:
            // "B..." maps to Spreads, but "b" maps to None. A null or empty level becomes '0',
            // which also gives None, as does any letter outside A to E.
            switch (!string.IsNullOrEmpty(account.OptionLevel) ? account.OptionLevel[0] : '0')
            {
                case 'A':
                    optionLevel = OptionLevel.Coverage;
                    break;
                case 'B':
                    optionLevel = OptionLevel.Spreads;
                    break;
                case 'C':
                    optionLevel = OptionLevel.Straddles;
                    break;
                case 'D':
                    optionLevel = OptionLevel.Uncovered;
                    break;
                case 'E':
                    optionLevel = OptionLevel.Margin;
                    break;
                default:
                    optionLevel = OptionLevel.None;
                    break;
            }

            // The reserve is flagged only for spread-level accounts, and only when both the prior
            // and the intraday CashSpreadReserve are present. If either is null, the flag is
            // false.
            accountBalances.DisplayReserveIndicator = (optionLevel == OptionLevel.Spreads) &&
                                                        (priorBalances.CashSpreadReserve != null) &&
                                                        (intradayBalances.CashSpreadReserve != null);
        }

        /// <summary>
        /// Calculate change multi-margin values by current balances - prior balances.
        /// </summary>
        /// <param name="accountBalances">Account balances object</param>
        private void SetChangeMultiMarginBalances(AccountBalances accountBalances)
        {
            // Each change field is current minus prior. MarginBalance 12000 now against 10000 at
            // prior gives 2000, and a fall gives a negative change. MultiMarginPrior,
            // MultiMarginCurrent and MultiMarginChange must all be non-null before this is called.
            // MarginEquityPercentage is a plain difference of percentages, so 45 against 40 gives
            // 5.
            var priorBalances = accountBalances.MultiMarginPrior;
            var currentBalances = accountBalances.MultiMarginCurrent;

            accountBalances.MultiMarginChange.UnsettledTrades = currentBalances.UnsettledTrades - priorBalances.UnsettledTrades;
            accountBalances.MultiMarginChange.MarginBalance = currentBalances.MarginBalance - priorBalances.MarginBalance;
            accountBalances.MultiMarginChange.ShortBalance = currentBalances.ShortBalance - priorBalances.ShortBalance;
            accountBalances.MultiMarginChange.ForMarginTrades = currentBalances.ForMarginTrades - priorBalances.ForMarginTrades;
            accountBalances.MultiMarginChange.ForCorporateBonds = currentBalances.ForCorporateBonds - priorBalances.ForCorporateBonds;
            accountBalances.MultiMarginChange.ForMunicipalBonds = currentBalances.ForMunicipalBonds - priorBalances.ForMunicipalBonds;
            accountBalances.MultiMarginChange.ForGovernmentBonds = currentBalances.ForGovernmentBonds - priorBalances.ForGovernmentBonds;
            accountBalances.MultiMarginChange.TotalCashAndMargin = currentBalances.TotalCashAndMargin - priorBalances.TotalCashAndMargin;
            accountBalances.MultiMarginChange.ForNonMarginSecurities = currentBalances.ForNonMarginSecurities - priorBalances.ForNonMarginSecurities;
            accountBalances.MultiMarginChange.TotalAccountValue = currentBalances.TotalAccountValue - priorBalances.TotalAccountValue;
            accountBalances.MultiMarginChange.CoreMoneyMarket = currentBalances.CoreMoneyMarket - priorBalances.CoreMoneyMarket;
            accountBalances.MultiMarginChange.CashMarketValue = currentBalances.CashMarketValue - priorBalances.CashMarketValue;
            accountBalances.MultiMarginChange.HeldInMargin = currentBalances.HeldInMargin - priorBalances.HeldInMargin;
            accountBalances.MultiMarginChange.HeldShort = currentBalances.HeldShort - priorBalances.HeldShort;
            accountBalances.MultiMarginChange.Options = currentBalances.Options - priorBalances.Options;
            accountBalances.MultiMarginChange.OptionsInTheMoney = currentBalances.OptionsInTheMoney - priorBalances.OptionsInTheMoney;
            accountBalances.MultiMarginChange.MarginEquity = currentBalances.MarginEquity - priorBalances.MarginEquity;
            accountBalances.MultiMarginChange.MarginEquityPercentage = currentBalances.MarginEquityPercentage - priorBalances.MarginEquityPercentage;
            accountBalances.MultiMarginChange.HouseCallSurplus = currentBalances.HouseCallSurplus - priorBalances.HouseCallSurplus;
            accountBalances.MultiMarginChange.ExchangeCallSurplus = currentBalances.ExchangeCallSurplus - priorBalances.ExchangeCallSurplus;
            accountBalances.MultiMarginChange.FederalCall = currentBalances.FederalCall - priorBalances.FederalCall;
            accountBalances.MultiMarginChange.AvailNoMarginImpact = currentBalances.AvailNoMarginImpact - priorBalances.AvailNoMarginImpact;
            accountBalances.MultiMarginChange.DailyMarkToMarket = currentBalances.DailyMarkToMarket - priorBalances.DailyMarkToMarket;
        }

        /// <summary>
        /// Disposing any earlier subscription first keeps only one handler attached, so subscribing
        /// again does not deliver each alert twice. IsSPBSMAlertAvailable is read only here, so
        /// later changes to it take effect only on the next subscribe. Both handlers lock on this
        /// instance. Alert processing therefore never runs alongside other code that locks the same
        /// service object.
        /// </summary>
        private void SubscribeBalanceAlert()
        {
            UnSubscribeBalanceAlert();
            if (_userConfigurationModel.IsSPBSMAlertAvailable)
            {
                _alertSubscription = MessagingService<BalancesAlertSubject>.Instance.Subscribe((subject) => { lock (this) ProcessSPBSMBalanceAlert(subject); });
            }
            else
            {
                _alertSubscription = MessagingService<BalancesAlertSubject>.Instance.Subscribe((subject) => { lock (this) ProcessBalanceAlert(subject); });
            }
        }

        /// <summary>
        /// The field keeps the disposed subscription until the next SubscribeBalanceAlert
        /// overwrites it. When nothing has been subscribed yet, the call does nothing.
        /// </summary>
        private void UnSubscribeBalanceAlert()
        {
            if (_alertSubscription != null)
                _alertSubscription.Dispose();
        }
    }
}
