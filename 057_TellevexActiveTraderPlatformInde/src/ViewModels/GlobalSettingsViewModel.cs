/*
 * Backs the general settings page: it loads the tradable accounts, fills its properties from the
 * shared global preferences once the account list arrives, and writes them back in
 * UpdatePreference. Theme and zoom changes take effect at once, the theme through the theme
 * manager and the zoom by writing straight into the preferences object, so CancelPreference has to
 * undo both. The other fields stay local until UpdatePreference copies them and sends a save
 * request to the preference service. Theme and side bar choices act as radio groups: each setter
 * acts only when given true, and the group's state is a single value, the current theme or
 * _sideBarPreference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using AutoMapper;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using AccountFilterRequest = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.AccountFilterRequest;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GlobalSettingsViewModel : ValidatingObservableObject, ISettingsViewModel
    {
        /// <summary>
        /// The four side bar values, both read from and written to SideBarPreference.
        /// </summary>
        private const String None = "None";
        private const String Left = "Left";
        private const String Right = "Right";
        private const String Both = "Both";

        /// <summary>
        /// Cached event args, reused for every notice about the three layout save flags.
        /// </summary>
        private static readonly PropertyChangedEventArgs AutoSaveLayoutChangedEventArgs = new PropertyChangedEventArgs("AutoSaveLayout");
        private static readonly PropertyChangedEventArgs AutoSaveDisabledChangedEventArgs = new PropertyChangedEventArgs("AutoSaveDisabled");
        private static readonly PropertyChangedEventArgs PromptSaveLayoutChangedEventArgs = new PropertyChangedEventArgs("PromptSaveLayout");

        private readonly IThemeManager _themeManager;
        private IPreferenceService _preferenceService;
        private IGlobalPreferences _globalPreferences;
        private IAccountService _accountService;
        private ICollectionView _accounts;
        private Account _account;
        private String _defaultFrequency;
        private String _sessionTimeout;
        /// <summary>
        /// Starts empty, so no side bar option reads true until InitializePreferences sets one.
        /// </summary>
        private String _sideBarPreference = string.Empty;
        private double _zoomLevel;
        /// <summary>
        /// Zoom level held in the preferences when this page was built. CancelPreference puts it
        /// back because Zoom writes into the preferences on every change.
        /// </summary>
        private double _originalZoomLevel;
        private bool _showMarketTicker;
        private bool _autoSaveLayout;
        private bool _autoSaveDisabled;
        private bool _promptSaveLayout;
        private bool _sortAccountsByName;

        /// <summary>
        /// Static, so every instance shares and exposes these same list objects.
        /// InitializePreferences falls back to the first frequency and to the third timeout.
        /// </summary>
        private static List<String> _dataUpdateFrequencies = new List<String>() { "Streaming", "2 Seconds - Auto Update", "5 Seconds - Auto Update", "1 Minute - Auto Update" };
        private static List<String> _sessionTimeouts = new List<String>() { "30 minutes", "2 hours", "4 hours" };

        [ImportingConstructor]
        public GlobalSettingsViewModel(IAccountService accountService, IGlobalPreferences globalPreferences, IPreferenceService preferenceService, IThemeManager themeManager)
        {
            _accountService = accountService;
            _globalPreferences = globalPreferences;
            _preferenceService = preferenceService;
            _themeManager = themeManager;

            LoadAccounts();
            // Read after LoadAccounts has been started; without preferences the restore value is
            // 1.0.
            _originalZoomLevel = _globalPreferences == null ? 1.0 : _globalPreferences.ZoomLevel;
        }

        public bool SortAccountsByName
        {
            get { return _sortAccountsByName; }
            set
            {
                if (_sortAccountsByName != value)
                {
                    _sortAccountsByName = value;
                    RaisePropertyChanged("SortAccountsByName");
                }
            }
        }

        public bool SortAccountsByNumber
        {
            // Derived from SortAccountsByName, has no setter, and raises no notice of its own.
            get { return !SortAccountsByName; }
        }

        public IEnumerable<Account> Accounts
        {
            // Each read copies the view into a new list; the result is null until an account list
            // has arrived.
            get { return _accounts == null ? null : _accounts.Cast<Account>().ToList(); }
        }

        public Account DefaultAccount
        {
            get { return _account; }
            set
            {
                _account = value;
                RaisePropertyChanged("DefaultAccount");
            }
        }

        public List<String> DataUpdateFrequencies
        {
            get { return _dataUpdateFrequencies; }
        }

        public String DefaultFrequency
        {
            get { return _defaultFrequency; }
            set
            {
                if (_defaultFrequency != value)
                {
                    _defaultFrequency = value;
                    RaisePropertyChanged("DefaultFrequency");
                }
            }
        }

        public List<String> SessionTimeouts
        {
            get { return _sessionTimeouts; }
        }

        public String SessionTimeout
        {
            get { return _sessionTimeout; }
            set
            {
                if (_sessionTimeout != value)
                {
                    _sessionTimeout = value;
                    RaisePropertyChanged("SessionTimeout");
                }
            }
        }

        public bool UseWhiteTheme
        {
            // The three theme flags are views of CurrentTheme. Setting one to true applies that
            // theme immediately, and false is ignored, so unchecking a choice does nothing.
            get { return _themeManager.CurrentTheme == _themeManager.WhiteTheme; }
            set
            {
                if (value)
                {
                    _themeManager.ApplyTheme(_themeManager.WhiteTheme);
                    // Only this flag's notice is raised here, although the readings of the other
                    // theme flags change as well.
                    RaisePropertyChanged("UseWhiteTheme");
                }
            }
        }

        public bool UseBlackTheme
        {
            get { return _themeManager.CurrentTheme == _themeManager.BlackTheme; }
            set
            {
                if (value)
                {
                    _themeManager.ApplyTheme(_themeManager.BlackTheme);
                    RaisePropertyChanged("UseBlackTheme");
                }
            }
        }

        public bool UseBlueTheme
        {
            get { return _themeManager.CurrentTheme == _themeManager.BlueTheme; }
            set
            {
                if (value)
                {
                    _themeManager.ApplyTheme(_themeManager.BlueTheme);
                    RaisePropertyChanged("UseBlueTheme");
                }
            }
        }

        public bool ShowNoSideBars
        {
            get
            {
                // Each side bar flag is true only when _sideBarPreference holds its constant.
                // Setting it true replaces the value, and false is ignored.
                return _sideBarPreference.Equals(None);
            }
            set
            {
                if (value)
                {
                    _sideBarPreference = None;
                    RaisePropertyChanged("ShowNoSideBars");
                }
            }
        }

        public bool ShowLeftSideBar
        {
            get
            {
                return _sideBarPreference.Equals(Left);
            }
            set
            {
                if (value)
                {
                    _sideBarPreference = Left;
                    RaisePropertyChanged("ShowLeftSideBar");
                }
            }
        }

        public bool ShowRightSideBar
        {
            get
            {
                return _sideBarPreference.Equals(Right);
            }
            set
            {
                if (value)
                {
                    _sideBarPreference = Right;
                    RaisePropertyChanged("ShowRightSideBar");
                }
            }
        }

        public bool ShowBothSideBars
        {
            get
            {
                return _sideBarPreference.Equals(Both);
            }
            set
            {
                if (value)
                {
                    _sideBarPreference = Both;
                    RaisePropertyChanged("ShowBothSideBars");
                }
            }
        }

        public Double Zoom
        {
            get { return _zoomLevel; }
            set
            {
                // Equal values are skipped. Any change goes into the preferences at once rather
                // than waiting for UpdatePreference.
                if (value != _zoomLevel)
                {
                    _zoomLevel = value;
                    RaisePropertyChanged("Zoom");
                    if (_globalPreferences != null)
                    {
                        _globalPreferences.ZoomLevel = value;
                    }
                }
            }
        }

        public bool ShowMarketTicker
        {
            get { return _showMarketTicker; }
            set
            {
                if (_showMarketTicker != value)
                {
                    _showMarketTicker = value;
                    RaisePropertyChanged("ShowMarketTicker");
                }
            }
        }

        public bool AutoSaveLayout
        {
            get
            {
                return _autoSaveLayout;
            }
            set
            {
                if (_autoSaveLayout != value)
                {
                    _autoSaveLayout = value;
                    RaisePropertyChanged(AutoSaveLayoutChangedEventArgs);
                }
            }
        }

        public bool AutoSaveDisabled
        {
            get
            {
                return _autoSaveDisabled;
            }
            set
            {
                if (_autoSaveDisabled != value)
                {
                    _autoSaveDisabled = value;
                    RaisePropertyChanged(AutoSaveDisabledChangedEventArgs);
                }
            }
        }

        public bool PromptSaveLayout
        {
            get
            {
                return _promptSaveLayout;
            }
            set
            {
                if (_promptSaveLayout != value)
                {
                    _promptSaveLayout = value;
                    RaisePropertyChanged(PromptSaveLayoutChangedEventArgs);
                }
            }
        }

        public bool IsSessionTimeoutAvailable
        {
            // Fixed at false, whatever SessionTimeout holds.
            get { return false; }
        }

        private void LoadAccounts()
        {
            // Asks the account service for tradable accounts. The result comes back through
            // OnFilteredAccountRequestComplete, which is also where the preferences get loaded.
            Request<AccountFilterRequest, ResponseWrapper<ICollectionView>> request = new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(AccountFilterRequest.Tradable, OnFilteredAccountRequestComplete);
            request.Invoke(_accountService);
        }

        private void OnFilteredAccountRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            // A missing result, a missing wrapped view, or any status other than Success or
            // EventsPending leaves the accounts and every preference-backed field unset.
            if (response.Result != null && response.Result.Response != null)
            {
                if (response.Result.Status == ResponseStatusCode.Success ||
                    response.Result.Status == ResponseStatusCode.EventsPending)
                {
                    SetAccountListInternal(response.Result.Response);

                    // Preferences are applied only after the list is stored, because the default
                    // account is looked up in Accounts.
                    InitializePreferences();
                }
            }
        }

        private void SetAccountListInternal(ICollectionView view)
        {
            // Unhooking the old view first stops a replaced view from raising Accounts notices and
            // keeps the handler from being attached twice.
            if (_accounts != null)
            {
                _accounts.CollectionChanged -= OnTradableAccountCollectionViewChanged;
            }

            _accounts = view;

            if (_accounts != null)
            {
                _accounts.CollectionChanged += OnTradableAccountCollectionViewChanged;
            }
            RaisePropertyChanged("Accounts");
        }

        private void OnTradableAccountCollectionViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change in the view makes bindings re-read Accounts, which builds a fresh list.
            RaisePropertyChanged("Accounts");
        }

        private void InitializePreferences()
        {
            if (_globalPreferences != null)
            {
                // Matches the saved account number. If nothing matches, the first account is used
                // instead, and with an empty list DefaultAccount stays null.
                DefaultAccount = Accounts.FirstOrDefault(acct => acct.Number.Equals(_globalPreferences.DefaultAccountNumber));
                if (DefaultAccount == null)
                {
                    //set it to the first account if preference does not equal when loading
                    DefaultAccount = Accounts.FirstOrDefault();
                }
                // Missing values fall back: the frequency to "Streaming" and the timeout to "4
                // hours".
                DefaultFrequency = String.IsNullOrEmpty(_globalPreferences.DefaultFrequency) ? DataUpdateFrequencies.First() : _globalPreferences.DefaultFrequency;
                SessionTimeout = String.IsNullOrEmpty(_globalPreferences.SessionTimeout) ? SessionTimeouts[2] : _globalPreferences.SessionTimeout;
                // White or blue is chosen only on an exact match with the manager's theme;
                // anything else, including an empty value, gives black.
                if (!String.IsNullOrEmpty(_globalPreferences.ThemePreference) && _globalPreferences.ThemePreference.Equals(_themeManager.WhiteTheme))
                {
                    UseWhiteTheme = true;
                }
                else if (!String.IsNullOrEmpty(_globalPreferences.ThemePreference) && _globalPreferences.ThemePreference.Equals(_themeManager.BlueTheme))
                {
                    UseBlueTheme = true;
                }
                else
                {
                    UseBlackTheme = true;
                }
                // A null or unrecognised side bar value falls to the default case, Right.
                switch (_globalPreferences.SideBarPreference)
                {
                    case None:
                        ShowNoSideBars = true;
                        break;
                    case Left:
                        ShowLeftSideBar = true;
                        break;
                    case Right:
                        ShowRightSideBar = true;
                        break;
                    case Both:
                        ShowBothSideBars = true;
                        break;
                    default:
                        ShowRightSideBar = true;
                        break;
                }

                Zoom = _globalPreferences.ZoomLevel;
                ShowMarketTicker = _globalPreferences.ShowMarketTicker;
                // Prompt wins over auto save, and only one layout flag is set true here. For
                // example, PromptSaveLayout and AutoSaveLayout both saved as true gives
                // PromptSaveLayout only.
                if (_globalPreferences.PromptSaveLayout)
                {
                    PromptSaveLayout = true;
                }
                else if (_globalPreferences.AutoSaveLayout)
                {
                    AutoSaveLayout = true;
                }
                else
                {
                    AutoSaveDisabled = true;
                }
                SortAccountsByName = _globalPreferences.SortAccountsByName;
            }
        }

        /// <summary>
        /// Copies every local field into the shared preferences, then sends a save request to the
        /// preference service. Without preferences it does nothing and returns false.
        /// </summary>
        public bool UpdatePreference()
        {
            if (_globalPreferences != null)
            {
                // When no default account is chosen, the saved number is empty.
                _globalPreferences.DefaultAccountNumber = DefaultAccount != null ? DefaultAccount.Number : String.Empty;
                _globalPreferences.DefaultFrequency = DefaultFrequency;
                _globalPreferences.SessionTimeout = SessionTimeout;
                // The theme is read from the manager, because theme changes were applied there
                // directly.
                _globalPreferences.ThemePreference = _themeManager.CurrentTheme;
                _globalPreferences.SortAccountsByName = SortAccountsByName;
                // Compares with the static String.Equals, so a null saved SideBarPreference is replaced too.
                if (!String.Equals(_globalPreferences.SideBarPreference, _sideBarPreference))
                {
                    _globalPreferences.SideBarPreference = _sideBarPreference;
                }

                // Written only when different, unlike most of the fields above.
                if (!_globalPreferences.ShowMarketTicker.Equals(_showMarketTicker))
                {
                    _globalPreferences.ShowMarketTicker = _showMarketTicker;
                }
                // Zoom already went into the preferences on each change; this writes it once more.
                _globalPreferences.ZoomLevel = Zoom;

                // Three flags map onto two saved booleans, with prompt checked first. Prompt gives
                // prompt true and auto false, auto gives false and true, and neither gives both
                // false.
                if (PromptSaveLayout)
                {
                    _globalPreferences.PromptSaveLayout = true;
                    _globalPreferences.AutoSaveLayout = false;
                }
                else if (AutoSaveLayout)
                {
                    _globalPreferences.PromptSaveLayout = false;
                    _globalPreferences.AutoSaveLayout = true;
                }
                else
                {
                    _globalPreferences.PromptSaveLayout = false;
                    _globalPreferences.AutoSaveLayout = false;
                }

                Request<object, ResponseWrapper<bool>> request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(_preferenceService);
                return true;
            }

            return false;
        }

        public bool CancelPreference()
        {
            // Returns false without preferences. The theme is reapplied only when a non-empty
            // saved theme differs from the current one, so an empty saved theme leaves any change
            // in place.
            if (_globalPreferences != null)
            {
                if (!String.IsNullOrEmpty(_globalPreferences.ThemePreference) && !_globalPreferences.ThemePreference.Equals(_themeManager.CurrentTheme))
                {
                    if (_globalPreferences.ThemePreference.Equals(_themeManager.WhiteTheme))
                    {
                        UseWhiteTheme = true;
                    }
                    else if (_globalPreferences.ThemePreference.Equals(_themeManager.BlueTheme))
                    {
                        UseBlueTheme = true;
                    }
                    else
                    {
                        UseBlackTheme = true;
                    }

                }
                // Restores the zoom captured at construction; this page's own Zoom property keeps
                // its value.
                _globalPreferences.ZoomLevel = _originalZoomLevel;
                return true;
            }

            return false;
        }

        /// <summary>
        /// This page never blocks Apply.
        /// </summary>
        public bool CanApply()
        {
            return true;
        }
    }
}
