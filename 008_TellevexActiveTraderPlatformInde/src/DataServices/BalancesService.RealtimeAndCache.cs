namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Xml.Linq;

    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.Services;

    using Abstractions;
    using BusinessObjects;
    using MessageSubject;
    using Extensions;

    using MidpointRounding = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions.MidpointRounding;

    /// <summary>
    /// This proxy service calculates Balances by performing a series of request to DataWarehouse
    /// in order to get the held in brokerage amounts and then using RealtimeData for calculating the actual real realtime marks ("+/-(&lt;dolAmt&gt;)").
    /// </summary>
    public partial class BalancesService : BaseHttpService, IBalancesService
    {
        /// <summary>
        /// Private class for caching account balances
        /// </summary>
        private class AccountBalancesCache
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AccountBalancesCache"/> class.
            /// </summary>
            /// <param name="accountBal">The account balance.</param>
            public AccountBalancesCache(AccountBalances accountBal)
            {
                // A null balances object is allowed; AccountNumber then reports an empty string
                // instead of throwing.
                AccountBalancesItem = accountBal;
            }

            /// <summary>
            /// Gets the account balances item.
            /// </summary>
            /// <value>The account balances item.</value>
            public AccountBalances AccountBalancesItem { get; private set; }

            /// <summary>
            /// Gets the account number.
            /// </summary>
            /// <value>The account number.</value>
            public string AccountNumber
            {
                get
                {
                    // Guards cache lookups by account number against entries created with a null
                    // balances object.
                    if (AccountBalancesItem == null)
                    {
                        return string.Empty;
                    }

                    return AccountBalancesItem.AccountNumber;
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether [cache update required].
            /// </summary>
            /// <value><c>true</c> if [cache update required]; otherwise, <c>false</c>.</value>
            public bool CacheUpdateRequired { get; set; }
        }
                
        #region RealtimeBalance Parsing
        /// <summary>
        /// Parses the realtime balances.
        /// </summary>
        /// <param name="xmlData">The XML data.</param>
        /// <param name="accountBalances">The account balances to be update for its corresponding real time balances.</param>
        private void ParseRealtimeBalances(XDocument xmlData, AccountBalances accountBalances)
        {
            // Brokerage Balance
            Balances balances = xmlData.Descendants(BrokerageBalanceTag)
                                       .Select(balance => new Balances
                                       {
                                           TotalAccountValue = accountBalances.RealtimeBalances.TotalAccountValue = (balance.GetElemValue(RealTotalAcctValueTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           Options = accountBalances.RealtimeBalances.Options = (balance.GetElemValue(RealOptionsTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           OptionsInTheMoney = accountBalances.RealtimeBalances.OptionsInTheMoney = (balance.GetElemValue(RealOptionsITMTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           HeldInMargin = accountBalances.RealtimeBalances.HeldInMargin = (balance.GetElemValue(RealHeldInMarginTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           HeldShort = accountBalances.RealtimeBalances.HeldShort = (balance.GetElemValue(RealHeldShortTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           HouseCallSurplus = accountBalances.RealtimeBalances.HouseCallSurplus = (balance.GetElemValue(RealHouseCallSurplusTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           ExchangeCallSurplus = accountBalances.RealtimeBalances.ExchangeCallSurplus = (balance.GetElemValue(RealExchangeCallSurplusTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           CashMarketValue = accountBalances.RealtimeBalances.CashMarketValue = (balance.GetElemValue(RealCashMarketValueTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           MarginEquity = accountBalances.RealtimeBalances.MarginEquity = (balance.GetElemValue(RealMarginEquityTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           MarginEquityPercentage = accountBalances.RealtimeBalances.MarginEquityPercentage = (balance.GetElemValue(RealMarginEquityPercentageTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           PrecMetalMktValue = accountBalances.RealtimeBalances.PrecMetalMktValue = (balance.GetElemValue(RealPrecMetalTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero),
                                           AcctEquityPercent = accountBalances.RealtimeBalances.AcctEquityPercent = balance.Element(RealAcctEquityPercentTag) != null ? ((balance.GetElemValue(RealAcctEquityPercentTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero) / 100) : 0,
                                           DailyMarkToMarket = accountBalances.RealtimeBalances.DailyMarkToMarket = (balance.GetElemValue(RealDailyMarkToMarketTag, Convert.ToDecimal)).Round(2, MidpointRounding.AwayFromZero)
                                       }).FirstOrDefault();

            // Only the first brokerage balance element is read; the values were already written
            // onto accountBalances.RealtimeBalances while projecting, so the flag only records
            // that at least one element was present. With no element, the realtime values are left
            // unchanged and the flag is not set here.
            if (balances != null)
            {
                accountBalances.HasRealTimeBalance = true;
            }
        }
        #endregion
        /// <summary>
        /// Subscribe to message
        /// </summary>
        public void Subscribe()
        {
            // One handler serves every application state; the checks below are independent ifs, so
            // ExitRequested both clears the caches and removes the balance alert subscription.
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
            {
                // Clear the cache if book is closed or user is closing app
                if (subject.Equals(ApplicationStateSubject.BookClosed) || subject.Equals(ApplicationStateSubject.ExitRequested))
                {
                    _logger.Info(string.Format("BalancesService: Clear cache"));
                    // Both caches are cleared together so that no subscribed request is kept for
                    // an account whose cached balances were dropped.
                    _accountBalancesCache.Clear();
                    _subscribedBalanceRequests.Clear();
                }

                // Alert setup - Balance Tags and SPBSM Alert
                if (subject.Equals(ApplicationStateSubject.LoginCompleted))
                {
                    bool alertValue;
                    bool alertTagValue;
                    // A missing "Balances" section is not an error; each flag below then falls
                    // back to true.
                    ConfigurationDictionary alertConfigurationDictionary = _configuration.GetDictionary("Balances");

                    // The flag is taken from configuration only when the key exists and parses as
                    // a boolean, so a value such as "yes" or an empty string turns the feature on
                    // rather than off.
                    if (alertConfigurationDictionary != null && alertConfigurationDictionary.TryGetValue("DisplayNewTags", out string displayNewTagsText) && bool.TryParse(displayNewTagsText, out alertTagValue))
                    {
                        _userConfigurationModel.IsBalancesNewTagsAvailable = alertTagValue;
                    }
                    else
                    {
                        _userConfigurationModel.IsBalancesNewTagsAvailable = true;
                    }

                    // Same rule as the tag flag: an absent or unparsable value enables the alert.
                    if (alertConfigurationDictionary != null && alertConfigurationDictionary.TryGetValue("IsSPBSMAlertAvailable", out string alertAvailable) && bool.TryParse(alertAvailable, out alertValue))
                    {
                        _userConfigurationModel.IsSPBSMAlertAvailable = alertValue;
                    }
                    else
                    {
                        _userConfigurationModel.IsSPBSMAlertAvailable = true;
                    }

                    // The alert subscription is made only after both flags are set, so it sees the
                    // values configured for this login.
                    SubscribeBalanceAlert();
                }

                if (subject.Equals(ApplicationStateSubject.ExitRequested))
                {
                    UnSubscribeBalanceAlert();
                }
            });
        }

        /// <summary>
        /// Unsubscribe from message
        /// </summary>
        public void Unsubscribe()
        {
            // The subscription made in Subscribe is never removed here, so the handler stays
            // registered for the lifetime of the messaging service.
            return;
        }
    }

    /// <summary>
    /// Balance request
    /// </summary>
    public class BalanceRequest
    {
        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        /// <value>The operation.</value>
        public BalanceRequestType Operation { get; set; }

        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>The account.</value>
        public Account Account { get; set; }
    }
}
