/*
 * Connects the chart's event subjects to the application and loads the user's accounts into the
 * shared user info. The constructor stores its dependencies, subscribes to the popup and
 * usage-record subjects, and then requests the accounts. The account service answers through
 * OnAccoutRequestComplete, which hands non-empty results to SetUserInfo. SetUserInfo sets the
 * entitlements and adds the tradable accounts. The event handlers use LaunchBrowser and
 * OmnitureService, which MEF sets after construction, so those properties must be set before any
 * subject publishes.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Input;
	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
	using Tellevex.Kali.Common.Abstractions;
	using Tellevex.Ralrivik.Commons.Reactive;
	using Tellevex.Ralrivik.Commons.Services.Account;
	using Tellevex.Ralrivik.Commons.Services.Omniture;
	using Tellevex.AdvancedChart.Subjects;
	using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;

	/// <summary>
	/// Service class contain all account software import to application like ATP tier etc.
	/// It starts with the data services, so that the chart's and the options calculator's usage
	/// records are handed on from the start.
	/// </summary>
	[System.ComponentModel.Composition.Export, System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	[System.ComponentModel.Composition.Export(typeof(IInitializeDataService))]
	public class ChartApplicationService : IInitializeDataService
    {
        #region Private Properties
        /// <summary>
        /// Set to true by SetUserInfo once the accounts are copied. A later completion callback
        /// then skips the copy, so accounts are not added twice.
        /// </summary>
        bool _infoLoaded; 
        IUserInfo _info;
        DataServices.IAccountService _accountService;
        ILog _logger;
        UserConfigurationModel _userConfig;
        /// <summary>
        /// Only the popup subscription is stored; the null check in SubscribeToEvents uses it to
        /// avoid subscribing a second time.
        /// </summary>
        IDisposable _showHtmlPopupSubscription;
        ISubjectSubscriptionService _subjectSubscriptionService;
        #endregion

        #region Public Propeties
        [System.ComponentModel.Composition.Import(typeof(IOpenBrowserCommand))]
        public ICommand LaunchBrowser { get; set; }

        [System.ComponentModel.Composition.Import(typeof(IOmnitureService))]
        public IOmnitureService OmnitureService { get; set; }
        #endregion
 
        #region Constructor
        [System.ComponentModel.Composition.ImportingConstructor]
        public ChartApplicationService(IUserInfo userInfo, DataServices.IAccountService accountService, ILog logger, UserConfigurationModel userConfig,
            ISubjectSubscriptionService subjectSubscriptionService)
        {
            _logger = logger;
            _info = userInfo;
            _accountService = accountService;
            _userConfig = userConfig;
            _subjectSubscriptionService = subjectSubscriptionService;
            
            //Subscribe subjects
            SubscribeToEvents();

            // At construction the flag still has its default of false, so the account request is
            // always sent from here.
            if (!_infoLoaded)
            {
                LoadAccounts();
            }
        }
        #endregion

        #region Public Methods

        public bool Initialize(ConfigurationDictionary properties)
        {
            return true;
        }

        public void FinalizeService()
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Loading the accounts
        /// </summary>
        private void LoadAccounts()
        {
            // The request carries no payload (default(object)); its completion callback delivers
            // the account collection.
            var request = new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(default(object), this.OnAccoutRequestComplete);
            request.Invoke(_accountService);
        }

        /// <summary>
        /// Subscribe to the subject events of Chart Services.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_showHtmlPopupSubscription == null)
            {
                // The subject is read when it is raised, not here, so LaunchBrowser only needs to
                // be set by the time a popup subject arrives.
                _showHtmlPopupSubscription = _subjectSubscriptionService.GetEvent<ShowHtmlPopupSubject>().Subscribe((subject) =>
                {
                    // ToUpper makes the comparison case-insensitive, so a request type of
                    // "RecogniaLearnMore" also opens the browser; any other type is ignored.
                    if (subject.ReuqestType.ToUpper() == "RECOGNIALEARNMORE")
                    {
                        LaunchBrowser.Execute(new Uri(subject.Url.ToString()));
                    }
                });

                // The chart's and the options calculator's usage records go to the Omniture
                // service, set by MEF after construction as LaunchBrowser is.
                _subjectSubscriptionService.GetEvent<Tellevex.AdvancedChart.OmnitureSubject>().Subscribe(subject => OmnitureService.Record(subject.OmnitureRecord));
                // These two subscriptions are not kept in a field, so the null check above is all
                // that stops them from being added twice.
                _subjectSubscriptionService.GetEvent<Tellevex.OptionsCalculator.BusinessLogic.Subjects.OmnitureSubject>().Subscribe(subject => OmnitureService.Record(subject.OmnitureRecord));
            }
        }

        /// <summary>
        /// Handle the account request response completed.
        /// </summary>
        /// <param name="response"></param>
        private void OnAccoutRequestComplete(Response<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> response)
        {
            // If the accounts were already copied, any later response is dropped.
            if (!_infoLoaded)
            {
                try
                {
                    // A null wrapper, a null collection or an empty collection is skipped without
                    // logging, and _infoLoaded stays false.
                    if (response.Result != null && response.Result.Response != null && response.Result.Response.Count > 0)
                    {
                        SetUserInfo(response.Result.Response.ToList());
                    }
                }
                catch (Exception e)
                {
                    // Errors thrown while the user info is filled in are logged and not rethrown.
                    // Accounts added before the error stay in the list.
                    _logger.Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Set user info with response data.
        /// </summary>
        /// <param name="accounts"></param>
        private void SetUserInfo(List<Account> accounts)
        {
            if (_info != null)
            {
                // The entitlements come from the user configuration, not from the account
                // response, and are set even when no account is tradable.
                _info.EntitlementInfo.DirectedTrading = _userConfig.IsDTEnabled;
                _info.EntitlementInfo.ATPTier = _userConfig.AtpTier;

                // Accounts that are not tradable are left out, so every copied account has
                // Tradable set to true.
                foreach (var account in accounts.Where(a => a.IsTradable))
                {
                    var accountInfo = new Ralrivik.Commons.Services.Account.Account();

                    accountInfo.AccountName = account.Name;
                    accountInfo.Number = account.Number;
                    accountInfo.Tradable = account.IsTradable;
                    accountInfo.CIT = account.IsCIT;
                    accountInfo.CostBasis = account.CostBasis;
                    accountInfo.AccountTypeName = account.AccountType;
                    accountInfo.AccountIndicators.IsHidden = account.Indicators.IsHidden;

                    _info.Accounts.Add(accountInfo);
                }

                // This is only reached when _info is non-null; with a null _info the flag stays
                // false and the response is ignored.
                _infoLoaded = true;
            }
        }
        #endregion
    }
}
