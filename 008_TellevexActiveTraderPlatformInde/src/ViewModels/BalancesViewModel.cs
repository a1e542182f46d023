/*
 * Drives a balances tool pane: it holds the selected account, fetches that account's balances
 * through an imported balances service, and exposes flags and display state for a bound view.
 * Selecting an account resets the tab to 0, starts a realtime balances subscription, and writes
 * the account into both the shared context and the first local context entry. Each successful
 * balances reply replaces Balances, which re-announces every derived property, then chains a
 * margin-call request for margin accounts and a trading-profile request whose reply sets the
 * limited-margin fields. Tab changes and the refresh command both go through UpdateBalances, which
 * chooses a realtime, one-shot or multi-margin request by tab index. ActivatePane and Deactivate
 * pair up to attach and detach the context listener and the realtime subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <remarks>NonShared because 2!=regeds; contextViewModel;</remarks>
    [Export(typeof(IBalancesViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BalancesViewModel : ObservableObject, IBalancesViewModel
    {
        #region fields

        /// <summary>
        /// Backing store for Balances; the setter replaces it wholesale, with no equality check.
        /// </summary>
        private AccountBalances _balances;
        private Account _selectedAccount;
        private int _selectedTabIndex;
        /// <summary>
        /// Backing field for IsBusy; set true before a balances or multi-margin request and false
        /// in that request's callback.
        /// </summary>
        private bool _isBalancesRequestInflight;
        private IContextViewModel _contextViewModel;
        /// <summary>
        /// Set when ActivatePane finds a saved account number but the context has no accounts yet;
        /// read when "Accounts" changes to rerun ActivatePane.
        /// </summary>
        private bool _needRefresh;
        private double _realWidth;

        private bool _isMarketValueExpanded;
        private bool _isAdditionalBalancesExpanded;
        private ICommand _showHideAllCommand;
        private ICommand _refreshBalancesCommand;
        /// <summary>
        /// The single live realtime subscription; GetBalances(true) unsubscribes the previous one
        /// before storing a new one, Deactivate unsubscribes and clears it, and ActivatePane starts
        /// one only while it is null.
        /// </summary>
        private Request<BalanceRequest, ResponseWrapper<AccountBalances>> _currentBalanceRequest;
        private bool _showDataError;
        /// <summary>
        /// Event args are created once per property and reused by every raise of that property.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsTotalAccountDrawerExpandedPropertyChangedArgs = new PropertyChangedEventArgs("IsTotalAccountDrawerExpanded");
        private bool _isTotalAccountDrawerExpanded;
        private static readonly PropertyChangedEventArgs IsHTBSummaryVisibleChangedEventArgs = new PropertyChangedEventArgs("IsHTBSummaryVisible");
        private bool _isLimitedMarginAgreementAvailable;
        private LimitedMarginRequestType _limitedMarginRequestType;
        private static readonly PropertyChangedEventArgs IsLimitedMarginAgreementAvailableChangedEventArgs = new PropertyChangedEventArgs("IsLimitedMarginAgreementAvailable");
        /// <summary>
        /// The name matches the LimitedMarginRequestTypeValue property, not the backing field.
        /// </summary>
        private static readonly PropertyChangedEventArgs LimitedMarginRequestTypePropertyChangedArgs = new PropertyChangedEventArgs("LimitedMarginRequestTypeValue");
        #endregion

        /// <summary>
        /// Properties are assigned through their setters, so change notifications fire during
        /// construction. LocalContext is not set here, yet SelectedAccount and ActivatePane index
        /// into it, so it must be assigned before either runs.
        /// </summary>
        [ImportingConstructor]
        public BalancesViewModel(IContextViewModel contextViewModel, UserConfigurationModel userConfigModel)
        {
            IsReuseable = true;
            ContextViewModel = contextViewModel;
            ConfigurationModel = userConfigModel;
            ToolLayoutProperties = new ToolProperties();

            //Balances drawer is expanded by default
            IsTotalAccountDrawerExpanded = true;
        }

        public ICommand ShowHideAllCommand
        {
            // Created on first access and cached until Deactivate clears it. The parameter goes
            // through bool.Parse, so it must read "true" or "false" in any case; any other string
            // throws FormatException.
            get { return _showHideAllCommand ?? (_showHideAllCommand = new RelayCommand<string>((param) =>
                                                {
                                                    IsAllBalancesExpanded = bool.Parse(param);
                                                })); }
        }

        public ICommand RefreshBalancesCommand
        {
            // The parameter is ignored; the refresh depends only on the current tab.
            get { return _refreshBalancesCommand ?? (_refreshBalancesCommand = new RelayCommand<string>((param) => { UpdateBalances(); })); }
        }

        #region Service Dependancies

        /// <summary>
        /// Lazy imports resolve the service on the first .Value access, which happens with the
        /// first request.
        /// </summary>
        [Import]
        public Lazy<IBalancesService> BalanceService { get; set; }

        [Import]
        public Lazy<ITradingProfileService> TradingProfileService { get; set; }
        #endregion

        /// <summary>Currently selected account.</summary>
        public Account SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                // Null and the same instance are both ignored. The pane can never be cleared back
                // to no account, and reassigning the current account does not refetch.
                if (!ReferenceEquals(value, _selectedAccount) && value != null)
                {
                    _selectedAccount = value;
                    RaisePropertyChanged("SelectedAccount");
                    RaisePropertyChanged(IsHTBSummaryVisibleChangedEventArgs);
                    RaisePropertyChanged("HasMultipleTabs");

                    // If the tab was not already 0, the SelectedTabIndex setter runs
                    // UpdateBalances itself before the call below.
                    SelectedTabIndex = 0;
                    // Starts a realtime subscription for the new account, replacing any earlier
                    // one.
                    GetBalances(true);

                    // Clears the symbol and copies the account into the shared context and into
                    // LocalContext[0]. LocalContext must hold at least one entry, or the indexing
                    // throws ArgumentOutOfRangeException.
                    ContextViewModel.BaseContext.Symbol = null;
                    ContextViewModel.BaseContext.AccountNumber = value.Number;
                    ContextViewModel.BaseContext.AccountType = value.AccountType;
                    LocalContext[0].Symbol = null;
                    LocalContext[0].AccountNumber = value.Number;
                    LocalContext[0].AccountType = value.AccountType;
                }
            }
        }

        /// <summary>
        /// Account can use HTB's
        /// </summary>
        public bool IsLimitedMarginAgreementAvailable
        {
            get { return _isLimitedMarginAgreementAvailable; }
            set
            {
                // Notifies only on an actual change, so repeated identical assignments from the
                // trading-profile reply stay silent.
                if (_isLimitedMarginAgreementAvailable != value)
                {
                    _isLimitedMarginAgreementAvailable = value;

                    RaisePropertyChanged(IsLimitedMarginAgreementAvailableChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Account Limited Margin Request type
        /// </summary>
        public LimitedMarginRequestType LimitedMarginRequestTypeValue
        {
            get { return _limitedMarginRequestType; }
            set
            {
                if (_limitedMarginRequestType != value)
                {
                    _limitedMarginRequestType = value;

                    RaisePropertyChanged(LimitedMarginRequestTypePropertyChangedArgs);
                }
            }
        }

        public AccountBalances Balances
        {
            get { return _balances; }
            set
            {
                // There is no equality check, so every assignment, including the same object,
                // re-raises all properties computed from Balances or SelectedAccount.
                _balances = value;
                RaisePropertyChanged("Balances");

                RaisePropertyChanged("DisplayBalanceType");
                RaisePropertyChanged("IsOptionAgree");
                RaisePropertyChanged("IsMSLAIndicator");
                RaisePropertyChanged("IsOptionAgreementOrIsMSLAIndicator");
                RaisePropertyChanged("IsUnCollectedBalanceVisible");
                RaisePropertyChanged("IsDayTradeCallVisible");
                RaisePropertyChanged("HasMultipleTabs");
                RaisePropertyChanged("MarketStateName");
                RaisePropertyChanged("AdditionalBalanceStateName");
                RaisePropertyChanged("IsAllBalancesExpanded");
                RaisePropertyChanged(IsHTBSummaryVisibleChangedEventArgs);
                // These two are stored values, not derived ones. Raising them here re-announces
                // their current values, and the trading-profile reply updates them afterwards.
                RaisePropertyChanged(LimitedMarginRequestTypePropertyChangedArgs);
                RaisePropertyChanged(IsLimitedMarginAgreementAvailableChangedEventArgs);
            }
        }

        #region IBalancesViewModel Members

        public IContextViewModel ContextViewModel
        {
            get { return _contextViewModel; }
            set
            {
                // Compared by reference, so only a different instance raises the change.
                if (!ReferenceEquals(_contextViewModel, value))
                {
                    _contextViewModel = value;
                    RaisePropertyChanged("ContextViewModel");
                }
            }
        }

        public UserConfigurationModel ConfigurationModel { get; set; }


        #region user drawer expansion

        public bool IsAllBalancesExpanded
        {
            get
            {
                // True only when both sub-drawers are open. The setter pushes one value to both,
                // and each of them raises IsAllBalancesExpanded when it changes.
                return IsMarketValueExpanded && IsAdditionalBalancesExpanded;
            }
            set
            {
                IsMarketValueExpanded = value;
                IsAdditionalBalancesExpanded = value;
            }
        }

        public bool IsMarketValueExpanded
        {
            get { return _isMarketValueExpanded; }
            set
            {
                if (_isMarketValueExpanded != value)
                {
                    _isMarketValueExpanded = value;
                    RaisePropertyChanged("IsMarketValueExpanded");
                    RaisePropertyChanged("IsAllBalancesExpanded");
                }
            }
        }

        public bool IsAdditionalBalancesExpanded
        {
            get { return _isAdditionalBalancesExpanded; }
            set
            {
                if (_isAdditionalBalancesExpanded != value)
                {
                    _isAdditionalBalancesExpanded = value;
                    RaisePropertyChanged("IsAdditionalBalancesExpanded");
                    RaisePropertyChanged("IsAllBalancesExpanded");
                }
            }
        }

        public string MarketStateName
        {
            // Returns the name without the "Small" suffix when the account has an option
            // agreement.
            get { return IsOptionAgree ? "MarketValueSecOpen" : "MarketValueSecOpenSmall"; }
        }

        public string AdditionalBalanceStateName
        {
            // Uses the same option-agreement rule as MarketStateName.
            get { return IsOptionAgree ? "AdditionalBalDrawerOpen" : "AdditionalBalDrawerOpenSmall"; }
        }

        public bool IsTotalAccountDrawerExpanded
        {
            get
            {
                return _isTotalAccountDrawerExpanded;
            }
            set
            {
                // No change check here, so every set raises the event; IsBusy sets this to true on
                // each busy change.
                _isTotalAccountDrawerExpanded = value;

                RaisePropertyChanged(IsTotalAccountDrawerExpandedPropertyChangedArgs);
            }
        }

        #endregion
        public bool IsOptionAgree
        {
            // False when no account is selected.
            get { return SelectedAccount != null && SelectedAccount.Indicators.IsOptionAgree; }
        }

        public bool IsMSLAIndicator
        {
            get { return SelectedAccount != null && SelectedAccount.IsMSLAIndicator; }
        }

        public bool IsOptionAgreementOrIsMSLAIndicator
        {
            get { return IsMSLAIndicator || IsOptionAgree; }
        }

        public bool IsUnCollectedBalanceVisible
        {
            // Any nonzero amount, positive or negative, makes the uncollected balance visible.
            get { return Balances != null && Balances.IntraUnCollectedBalance != 0M; }
        }

        public bool IsDayTradeCallVisible
        {
            // Visible only when the day-trade indicator is set and the call amount is negative:
            // -500 shows it, while 0 or 200 hides it.
            get { return Balances != null && Balances.DayTradeIndicator && Balances.DayTradeCallAmount < 0; }
        }

        public DisplayBalanceType DisplayBalanceType
        {
            get
            {
                // Check order matters. Type code "6" wins over IsCIT, and IsCIT wins over codes
                // "0" and "5". For example, a non-CIT account of type "0" gives Margin with a
                // margin agreement and Cash without one; any other code gives Unknown.
                if (SelectedAccount == null)
                {
                    return DisplayBalanceType.Unknown;
                }

                if (SelectedAccount.AccountType == "6")
                {
                    return DisplayBalanceType.L1;
                }
                if (SelectedAccount.IsCIT)
                {
                    return DisplayBalanceType.CIT;
                }
                if (SelectedAccount.AccountType == "0")
                {
                    return SelectedAccount.Indicators.IsMarginAgree ? DisplayBalanceType.Margin : DisplayBalanceType.Cash;
                }
                if (SelectedAccount.AccountType == "5")
                {
                    return DisplayBalanceType.NetBenefit;
                }
                return DisplayBalanceType.Unknown;
            }
        }

        public bool ShowDataError
        {
            get
            {
                return _showDataError;
            }
            set
            {
                if (_showDataError != value)
                {
                    _showDataError = value;
                    RaisePropertyChanged("ShowDataError");
                }
            }
        }

        /// <summary>
        /// Flag to determine if HTB summary is visible on the balances tool
        /// </summary>
        public bool IsHTBSummaryVisible
        {
            get
            {
                // Both values must be non-empty and equal "y" after ToLower. "Y" or "y" passes;
                // "yes" or an empty string fails.
                return (SelectedAccount != null && Balances != null &&
                        !string.IsNullOrEmpty(SelectedAccount.HTBAgreeSigned) &&
                        !string.IsNullOrEmpty(Balances.HTBAccountIndicator) &&
                        "y".Equals(SelectedAccount.HTBAgreeSigned.ToLower()) &&
                        "y".Equals(Balances.HTBAccountIndicator.ToLower()));
            }
        }

        #endregion

        private void UpdateBalances()
        {
            // Tab 0 subscribes for realtime balances, tab 1 makes a one-shot multi-margin request,
            // and tab 2 makes a one-shot balances request; any other index does nothing.
            switch (_selectedTabIndex)
            {
                default:
                    break;
                case 0:
                    GetBalances(true);
                    break;
                case 1:
                    GetMultiMarginBalances();
                    break;
                case 2:
                    GetBalances(false);
                    break;
            }
        }

        private void GetBalances(bool realtime = false)
        {
            if (SelectedAccount == null)
            {
                return;
            }

            // Cleared again in the reply callback.
            IsBusy = true;


            // The same callback serves both the subscribed and the one-shot path chosen below.
            var newRequest = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(new BalanceRequest() { Account = SelectedAccount, Operation = BalanceRequestType.Balances },
                result =>
                {
                    IsBusy = false;

                    // A null response, or a failed reply (which hands back the cached object
                    // unparsed), marks a data error but leaves the earlier Balances on screen.
                    if (result.Result.Response != null && result.Result.Status != ResponseStatusCode.Failure)
                    {
                        // Assigning raises every dependent property before the follow-up requests
                        // start.
                        Balances = result.Result.Response;
                        ShowDataError = false;

                        if (Balances != null)
                        {
                            // The margin-call request runs only for margin-agreement accounts,
                            // while the trading-profile request runs after every successful reply,
                            // so each realtime update triggers both again.
                            if (SelectedAccount.Indicators.IsMarginAgree)
                            {
                                GetMarginCallDetails();
                            }

                            GetTradingProfileData();
                        }
                    }
                    else
                    {
                        ShowDataError = true;
                    }
                });

            // The one-shot path leaves _currentBalanceRequest alone, so an earlier realtime
            // subscription stays active while tab 2 is shown.
            if (realtime)
            {
                //Unsubscribe from the last request if there is one
                if (_currentBalanceRequest != null)
                {
                    BalanceService.Value.Unsubscribe(_currentBalanceRequest);
                }
                // Stored so that a later account change or Deactivate can unsubscribe it.
                _currentBalanceRequest = newRequest;
                BalanceService.Value.Subscribe(_currentBalanceRequest);
            }
            else
            {
                newRequest.Invoke(BalanceService.Value);
            }
        }

        private void GetMarginCallDetails()
        {
            if (SelectedAccount == null)
            {
                return;
            }
            // The callback ignores the reply's content and does not touch IsBusy or ShowDataError;
            // it only raises "Balances" so bindings re-read the current object.
            var request = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(new BalanceRequest() { Account = SelectedAccount, Operation = BalanceRequestType.MarginCall },
                result =>
                {
                    RaisePropertyChanged("Balances");
                });

            request.Invoke(BalanceService.Value);
        }

        private void GetMultiMarginBalances()
        {
            if (SelectedAccount == null)
            {
                return;
            }

            IsBusy = true;

            // Balances is not replaced here; the callback re-raises "Balances" so the view
            // re-reads the existing object.
            var request = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(new BalanceRequest() { Account = SelectedAccount, Operation = BalanceRequestType.MultiMarginCall },
                result =>
                {
                    IsBusy = false;
                    RaisePropertyChanged("Balances");

                    // Only the EXCEPTION status shows the data error; every other status,
                    // including Failure, clears it.
                    if (result.Result.Status == ResponseStatusCode.EXCEPTION)
                    {
                        ShowDataError = true;
                    }
                    else
                    {
                        ShowDataError = false;
                    }
                });

            request.Invoke(BalanceService.Value);
        }

        /// <summary>
        /// Fires on the first "Accounts" change and then detaches. If a refresh was deferred,
        /// ActivatePane attaches the handler again before the removal below, so one subscription
        /// remains; otherwise none does.
        /// </summary>
        private void OnContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Accounts")
            {
                if (_needRefresh)
                {
                    ActivatePane();
                }
                _contextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
            }
        }

        #region Additions for 8.1


        /// <summary>
        /// Calls Balances service to get trading profile data
        /// </summary>
        private void GetTradingProfileData()
        {
            if (SelectedAccount != null)
            {
                // The request is keyed by account number, and the callback compares the echoed
                // number with the current selection, so a reply for an account the user has since
                // left is dropped.
                var tradingProfileRequest = new Request<string, ResponseWrapper<TradingProfileData>>(SelectedAccount.Number,
                    result =>
                    {
                        //If account number doesn't match, ignore
                        if (!result.Params.Equals(SelectedAccount.Number))
                        {
                            return;
                        }

                        // Balances is required because UpdateLimitedMarginBalanceFields reads its
                        // day-trade values.
                        if (result.Result.Response != null && Balances != null)
                        {
                            ShowDataError = false;

                            var data = result.Result.Response;
                            UpdateLimitedMarginBalanceFields(data.IsRestriction81Enabled);

                        }
                        else
                        {
                            ShowDataError = true;
                        }
                    });

                tradingProfileRequest.Invoke(TradingProfileService.Value);
            }
        }

        /// <summary>
        /// Method to determine limited Margin request type and related Indicators of the account.
        /// </summary>
        ///  <param name="isRestriction81Enabled">Restriction 81 Indicator, indicating whether account has Rule 81 restriction in place or not</param>
        private void UpdateLimitedMarginBalanceFields(bool isRestriction81Enabled)
        {
            // Resets first, so accounts that are not limited-margin end up false and Unknown.
            IsLimitedMarginAgreementAvailable = false;
            LimitedMarginRequestTypeValue = LimitedMarginRequestType.Unknown;

            if (SelectedAccount.IsLimitedMarginAccount)
            {
                IsLimitedMarginAgreementAvailable = true;

                //if rule81 indicator is not enabled then check if day trade call amount is 0 OR not 0
                //if rule81 indicator is enabled then will check day trade call amount and day trade buying power
                if (!isRestriction81Enabled)
                {
                    if (Balances.DayTradeCallAmount == 0)
                    {
                        LimitedMarginRequestTypeValue = (Balances.DayTradeBuyingPower >= 0) ? LimitedMarginRequestType.NoRestrictionHasNoCalls :
                                                                                              LimitedMarginRequestType.HasNegativeDayTradeBP;
                    }
                    else if (Balances.DayTradeCallAmount < 0)
                    {
                        LimitedMarginRequestTypeValue = (Balances.DayTradeBuyingPower >= 0) ? LimitedMarginRequestType.HasCallsButHasAvailableBP :
                                                                                              LimitedMarginRequestType.HasCallsButNoAvailableBP;
                    }
                }
                else
                {
                    // With the restriction, only a zero call and non-negative buying power give
                    // HasRestrictionHasNoCalls. Every other case, including positive calls, is
                    // decided by buying power alone; for example, a call of -200 with 300 gives
                    // HasRestrictionHasCallsButHasAvailableBP.
                    if (Balances.DayTradeCallAmount == 0 && Balances.DayTradeBuyingPower >= 0)
                    {
                        LimitedMarginRequestTypeValue = LimitedMarginRequestType.HasRestrictionHasNoCalls;
                    }
                    else
                    {
                        LimitedMarginRequestTypeValue = (Balances.DayTradeBuyingPower >= 0) ? LimitedMarginRequestType.HasRestrictionHasCallsButHasAvailableBP :
                                                                                              LimitedMarginRequestType.HasRestrictionHasCallsButNoAvailableBP;
                    }
                }
            }

        }

        #endregion

        #region IActivate

        public void ActivatePane()
        {
            // Attached on every activation; Deactivate and the handler itself detach it.
            ContextViewModel.PropertyChanged += OnContextViewModelPropertyChanged;



            // Restores only when the first local context entry has an account number. With an
            // empty list or a blank number, only the handler attachment above takes effect.
            if (LocalContext.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(LocalContext[0].AccountNumber))
                {
                    if (ContextViewModel.HasAccounts)
                    {
                        // FirstOrDefault yields null when no account matches, and the setter then
                        // ignores it, keeping the previous selection.
                        SelectedAccount = ContextViewModel.Accounts.Where((a) => a.Number.Equals(LocalContext[0].AccountNumber)).FirstOrDefault();
                        // When the restored account is the one already selected, the setter starts
                        // no request. This starts a subscription if none is live, as after
                        // Deactivate.
                        if (_currentBalanceRequest == null)
                        {
                            GetBalances(true);
                        }
                        _needRefresh = false;
                    }
                    else
                    {
                        // Deferred until the context raises "Accounts".
                        _needRefresh = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the realtime subscription, detaches the context listener and drops the cached
        /// commands so they are rebuilt on next access. Selection and Balances are kept for
        /// reactivation.
        /// </summary>
        public void Deactivate()
        {
            // better safe than sorry
            if (_currentBalanceRequest != null)
            {
                BalanceService.Value.Unsubscribe(_currentBalanceRequest);
                _currentBalanceRequest = null;
            }

            if (ContextViewModel != null)
            {
                ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
            }

            _showHideAllCommand = null;
            _refreshBalancesCommand = null;
        }

        #endregion

        /// <summary>
        /// Only index 0 is used. It is read and written by SelectedAccount and ActivatePane, so it
        /// must hold an entry before an account is selected.
        /// </summary>
        public List<Context> LocalContext
        {
            get;
            set;
        }

        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                // Only an actual change triggers a refetch for the new tab.
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    RaisePropertyChanged("SelectedTabIndex");
                    UpdateBalances();
                }
            }
        }

        public bool HasMultipleTabs
        {
            get
            {
                // Multiple tabs appear for trust accounts, or when the balances carry the
                // multiple-margin indicator.
                return (SelectedAccount != null && SelectedAccount.IsTrustAccount) || (Balances != null && Balances.IsMultipleMarginIndicator);
            }
        }

        public bool CanDeactivate()
        {
            // The pane never refuses deactivation.
            return true;
        }

        #region IViewModel Members

        public ViewAction NeedViewAction { get; private set; }

        public ToolProperties ToolLayoutProperties { get; set; }
        #endregion

        public bool IsBusy
        {
            get
            {
                return _isBalancesRequestInflight;
            }
            set
            {
                if (_isBalancesRequestInflight != value)
                {
                    _isBalancesRequestInflight = value;
                    // Each busy change, starting or ending, forces the total-account drawer open.
                    IsTotalAccountDrawerExpanded = true;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        public double RealWidth
        {
            get
            {
                return _realWidth;
            }
            set
            {
                // Compared exactly as doubles, so any difference at all raises the change.
                if (_realWidth != value)
                {
                    _realWidth = value;
                    RaisePropertyChanged("RealWidth");
                }
            }
        }

        public string ToolsInUseName
        {
            get
            {
                // Fixed tool name, independent of any state.
                return "Balances";
            }
        }

        /// <summary>
        /// Set to true by the constructor.
        /// </summary>
        public bool IsReuseable { get; set; }

        /// <summary>
        /// Does nothing when the tool is saved into a layout.
        /// </summary>
        public void SavingToolInLayout()
        {
        }
    }
}
