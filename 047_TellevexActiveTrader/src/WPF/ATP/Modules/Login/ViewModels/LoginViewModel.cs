/*
 * Runs the login dialog. It checks the username as it is typed, then sends the login request on a
 * background task. On success it chains a configuration request, a minimum-version check, and
 * parallel account and preference requests, and closes the dialog with DialogResult true once both
 * report. _pendingReqCount counts those two parallel completions, while the static CountDown lets
 * SilentLogin block its caller until OnLoginComplete or a failure path signals it. A named
 * per-user mutex stops a second login for the same ID while another holder has it, and setting
 * CanLogin to true releases it again. ActivatePane must run before ExecuteCancelCommand, because
 * it starts the warm-up thread that cancel reads.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.ViewModels
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.WPF.ATP.Commons.Extensions;
    using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;
    using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Controls;
    using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.Extensions;
    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.Common.Util;
    using Tellevex.Kali.CommonUI.PAL;
    using Tellevex.Kali.CommonUI.Services;

    using XDocument = System.Xml.Linq.XDocument;
    using LoginErrorType = Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Controls.LoginErrorDialog.LoginErrorType;

    #endregion
    

    /// <summary>
    /// Exported as NonShared, so each import gets its own instance with its own pending count and
    /// fields. CountDown is static, so every instance shares it.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoginViewModel : ValidatingObservableObject, IDataErrorInfo, IActivate
    {
        /// <summary>
        /// GetUrls assigns this fallback to WLPInfoUrl and to ManageAlertUrl whenever their
        /// configuration section has no "url" key.
        /// </summary>
        const string DefaultTellevexURL = "http://www.brokerage.example";
        /// <summary>
        /// ValidateCustomerId sets this as the error on CustomerID when the ID, with dashes
        /// removed, contains a character that is neither a letter nor a digit.
        /// </summary>
        const string usernameError = "The username or password you entered is not correct. Please try again.";
        /// <summary>
        /// This is how many calls to CheckParallelRequestState must happen before AllDoneSoExit
        /// runs. One comes from the account callback and one from the preference chain. The watch
        /// list and position requests are not counted.
        /// </summary>
        const int TotalAcctPrefReqCount = 2;
        /// <summary>
        /// ShowHelp and ExecuteResetPasswordCommand pass this executable to
        /// IExternalProcess.Launch, with the configured URL as its argument.
        /// </summary>
        const string InternetExplorer = "iexplore.exe";
        /// <summary>
        /// ShowHelp reads HelpUrlKey from this section, and ExecuteResetPasswordCommand reads
        /// ResetPasswordUrlKey from it.
        /// </summary>
        const string LoginConfigurationSection = "ApplicationLogin";
        const string HelpUrlKey = "HelpUrl";
        const string ResetPasswordUrlKey = "ResetPasswordUrl";
        /// <summary>
        /// When the OLTX preference request answers with exactly this string,
        /// OnPreferenceOltxComplete sends a second request for all preferences before it counts the
        /// chain as done.
        /// </summary>
        const string MigratePreferences = "MigratePreferences";
        /// <summary>
        /// OnPreferenceOltxComplete compares a failed preference response with this text. A match
        /// for an Active Trader user shows the invalid-login dialog instead of the connection
        /// error.
        /// </summary>
        const string ErrorMessage = "Error in getting Prefernces";

        private ILoginService _loginService;
        private string _customerID;
        private string _customerPin;
        private string _loginMessage;
        /// <summary>
        /// Null while the dialog is open. AllDoneSoExit sets true, while cancel, ErrorSoExit and a
        /// duplicate instance brought to the front set false.
        /// </summary>
        private bool? _dialogResult;
        private bool _animateWaitIndicator;
        /// <summary>
        /// The CanLogin setter calls ClearMutex whenever it is set to true, so this flag and the
        /// per-user mutex go together.
        /// </summary>
        private bool _canLogin;
        private bool _silentLoginStatus;
        private bool _rememberMe;
        private IExternalProcess _externalProcess;
        /// <summary>
        /// ActivatePane assigns this lowest-priority thread running JitterProc.
        /// ExecuteCancelCommand aborts it if it is still alive.
        /// </summary>
        private Thread _jitterThread;
        /// <summary>
        /// OnFinalConfigReceived sets this to TotalAcctPrefReqCount before any request goes out.
        /// CheckParallelRequestState decrements it with Interlocked, because the two callbacks can
        /// arrive on different threads.
        /// </summary>
        private int _pendingReqCount;
        private LogInType _loginType;
        private bool _isRelogin;
        /// <summary>
        /// Filled by OnPreferenceAllComplete only. When it is non-null, AllDoneSoExit migrates it
        /// on the UI thread before it raises UIStateChange.
        /// </summary>
        private XDocument _pendingPreferenceMigrationDataBlock;
        /// <summary>
        /// SilentLogin resets this to a count of 1 and waits on it. Every Signal call is guarded by
        /// CurrentCount &gt; 0, because CountdownEvent.Signal throws when the count is already
        /// zero, so only the first outcome after a Reset is recorded.
        /// </summary>
        private static CountdownEvent CountDown = new CountdownEvent(1);

        #region Imports

        /// <summary>
        /// Supplies the named sections read for help and reset URLs, the configuration service
        /// switch, AppDetails and the WLP and MANAGEALERT URLs.
        /// </summary>
        [Import]
        public IConfiguration Config { get; set; }

        [Import]
        public Lazy<IViewLocator> ViewLocator { get; set; }

        /// <summary>
        /// MEF runs this constructor before it sets the property imports. So CanLogin = true runs
        /// ClearMutex while SessionModel is still null, and the null check inside ClearMutex keeps
        /// that call from touching the session.
        /// </summary>
        [ImportingConstructor]
        public LoginViewModel(ILoginService loginService, IExternalProcess externalProcess)
        {
            AnimateWaitIndicator = false;
            _loginService = loginService;
            CanLogin = true;
            LoginCommand = new RelayCommand(ExecuteLoginCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
            ShowHelpCommand = new RelayCommand(ShowHelp);
            ResetPasswordCommand = new RelayCommand(ExecuteResetPasswordCommand);
            UseExplicitValidation = true;
            SilentLoginStatus = false;
            _externalProcess = externalProcess;
            // IsRelogin is still false here, so this fills LoginMessage with the first-login text.
            // Setting IsRelogin later replaces it.
            UpdateLoginMessage();
        }

        /// <summary>
        /// Looks up HelpUrl in the ApplicationLogin section and does nothing when the key is
        /// absent. A Win32Exception or InvalidOperationException from Launch is logged and
        /// swallowed; any other exception type leaves the command.
        /// </summary>
        private void ShowHelp()
        {
            ConfigurationDictionary configurationDictionary = Config.GetDictionary(LoginConfigurationSection);

            string loginHelpUrl;
            if (configurationDictionary.TryGetValue(HelpUrlKey, out loginHelpUrl))
            {
                // The lambda captures loginHelpUrl, so both catch blocks log the same executable
                // and argument.
                Action<Exception> LogExceptions = (exception) => { Logger.Value.Error(String.Format("Error while launching the browser process {0} with arguments:{1}", InternetExplorer, loginHelpUrl), exception); };
                try
                {
                    _externalProcess.Launch(InternetExplorer, loginHelpUrl);
                }
                catch (Win32Exception e)
                {
                    LogExceptions(e);
                }
                catch (InvalidOperationException e)
                {
                    LogExceptions(e);
                }
            }
        }

        #region Properties

        /// <summary>
        /// The services are imported as Lazy, so each one is created when its Value is first read,
        /// which for most of them is after the login succeeds.
        /// </summary>
        [Import]
        public Lazy<UserConfigurationModel> UserConfigModel { get; set; }
        
        [Import]
        public Lazy<IConfigurationService> ConfigService { get; set; }

        [Import]
        public Lazy<SessionModel> SessionModel { get; set; }

        [Import]
        public Lazy<IAccountService> AccountService { get; set; }

        [Import]
        public Lazy<IPositionsService> PositionsService { get; set; }

        [Import]
        public Lazy<IPreferenceService> PreferenceService { get; set; }

        [Import]
        public Lazy<IWatchListService> WatchListService { get; set; }

        [Import]
        public Lazy<IOrderService> OrderService { get; set; }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        [Import]
        public IThemeManager ThemeManager { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// The constructor sets these commands and Deactivate sets them to null, so bound controls
        /// lose their commands once the pane is deactivated.
        /// </summary>
        public ICommand ResetPasswordCommand { get; set; }
        public ICommand LoginCommand { get; set; }
        public ICommand ShowHelpCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// LoginCommand runs this on the UI thread, and WorkerProc runs it on a pool thread for a
        /// silent re-login. A validation error or a blank ID or pin stops here; for silent re-login
        /// those stops also signal failure, so SilentLogin's Wait returns. Otherwise the request is
        /// sent on a task, and OnLoginComplete takes over from there.
        /// </summary>
        private void ExecuteLoginCommand()
        {
            Logger.Value.Info(MethodBase.GetCurrentMethod(), "Starting Login for user");
            // Set before any check so the indicator shows while the request is pending. The
            // failure branches below switch it off again.
            AnimateWaitIndicator = true;

            if (!HasErrors)
            {
                if (!String.IsNullOrWhiteSpace(CustomerID) && !String.IsNullOrWhiteSpace(CustomerPin))
                {
                    // Silent re-login skips the mutex check. For the other login types,
                    // IsAtpAlreadyRunning tries to claim the per-user mutex and returns true when
                    // someone else holds it, which ends the attempt with CanLogin back to true.
                    if ((LoginType != LogInType.ReLoginSilent) && IsAtpAlreadyRunning(CustomerID))
                    {
                        CanLogin = true;
                        return;
                    }

                    else
                    {
                        // Cleared while the request is outstanding. The failure paths set it back
                        // to true, which also releases the mutex just acquired.
                        CanLogin = false;
                        LoginRequest request = new LoginRequest { ID = CustomerID, Pin = CustomerPin };

                        // Stored before the outcome is known. ActivatePane copies this back into
                        // CustomerID when the dialog is opened for a re-login.
                        SessionModel.Value.CurrentSessionName = CustomerID;

                        // The service call runs off the calling thread. OnLoginComplete and the
                        // later callbacks therefore route their dialogs through UISync.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                new Request<LoginRequest, LoginStatus>(request, OnLoginComplete).Invoke(_loginService);
                            }
                            catch (Exception ex)
                            {
                                // An exception thrown while sending means no callback will arrive.
                                // So this block restores the button and indicator and releases a
                                // silent-login waiter itself.
                                AnimateWaitIndicator = false;
                                CanLogin = true;
                                Logger.Value.Error(MethodBase.GetCurrentMethod(), "Login error", ex);
                                SignalSilentLoginFailure();
                            }
                        }).ProcessExceptions(Logger.Value);
                    }
                }
                else
                {
                    AnimateWaitIndicator = false;
                    SignalSilentLoginFailure();

                    // A blank ID or pin shows the invalid-login dialog modally, with this view
                    // model as its data context. CanLogin is restored only after it closes.
                    LoginErrorDialog dialog = new LoginErrorDialog(LoginErrorType.INVALID_LOGIN);
                    dialog.DataContext = this;
                    dialog.ShowModalTool(null);

                    CanLogin = true;
                }
            }
            else
            {
                // HasErrors is true when ValidateCustomerId has put an error on CustomerID. No
                // dialog is shown; the error stays on that property.
                AnimateWaitIndicator = false;
                SignalSilentLoginFailure();
            }
        }

        /// <summary>
        /// Works like ShowHelp but with ResetPasswordUrl: nothing happens when the key is missing,
        /// and launch failures of the two caught types are only logged.
        /// </summary>
        private void ExecuteResetPasswordCommand()
        {
            ConfigurationDictionary configurationDictionary = Config.GetDictionary(LoginConfigurationSection);

            string resetPasswordUrl;
            if (configurationDictionary.TryGetValue(ResetPasswordUrlKey, out resetPasswordUrl))
            {
                Action<Exception> LogExceptions = (exception) => { Logger.Value.Error(String.Format("Error while launching the browser process {0} with arguments:{1}", InternetExplorer, resetPasswordUrl), exception); };
                try
                {
                    _externalProcess.Launch(InternetExplorer, resetPasswordUrl);
                }
                catch (Win32Exception e)
                {
                    LogExceptions(e);
                }
                catch (InvalidOperationException e)
                {
                    LogExceptions(e);
                }
            }
        }

        /// <summary>
        /// Stops the warm-up thread if it is still running, then closes the dialog with false.
        /// _jitterThread is assigned in ActivatePane, so this expects ActivatePane to have run
        /// first.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            Logger.Value.Info(MethodBase.GetCurrentMethod(), "User canceled login");

            if (_jitterThread.IsAlive)
            {
                try
                {
                    _jitterThread.Abort();
                    // The field is set to null only when Abort returns. If Abort throws, the empty
                    // catch keeps the old reference.
                    _jitterThread = null;
                }
                catch (Exception)
                { }
            }

            DialogResult = false;
        }

        /// <summary>
        /// The branch point after the server answers. On success it stores or clears the remembered
        /// username, then either signals the silent waiter and notifies Login, or notifies
        /// LoginCompleted and moves on to configuration. On failure it shows a dialog, or signals
        /// for silent re-login. Any exception ends in ErrorSoExit, which closes the dialog with
        /// false.
        /// </summary>
        private void OnLoginComplete(Response<LoginRequest, LoginStatus> response)
        {
            try
            {
                if (response.Result == LoginStatus.Success)
                {
                    // Storage is written on every successful login: the ID when RememberMe is set,
                    // an empty string otherwise. ActivatePane restores an ID only when Read
                    // returns exactly one entry.
                    using (var isolatedStorageHelper = new IsolatedStorageHelper("DRATEFENATPRO", true))
                    {
                        if (RememberMe)
                        {
                            isolatedStorageHelper.Write(CustomerID);
                        }
                        else
                        {
                            isolatedStorageHelper.Write("");
                        }
                    }

                    if (LoginType == LogInType.ReLoginSilent)
                    {
                        Logger.Value.Info(MethodBase.GetCurrentMethod(), "...Re-login success...");

                        // Only the first outcome after SilentLogin's Reset signals. A later
                        // success leaves the count and SilentLoginStatus untouched.
                        if (CountDown.CurrentCount > 0)
                        {
                            // Set before Signal, so SilentLogin, woken by that Signal, returns the
                            // new value.
                            SilentLoginStatus = true;
                            CountDown.Signal();

                        }

                        //..notification to update date on main window
                        MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.Login);
                    }
                    else
                    {
                        Logger.Value.Info(MethodBase.GetCurrentMethod(), "...login success...");

                        //..notification to clear pool / orders
                        MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.LoginCompleted);

                        // When the ConfigurationService section has entries, a request goes to
                        // ConfigService and OnConfigComplete continues the flow. When the section
                        // is empty, OnFinalConfigReceived runs directly on this callback's thread.
                        ConfigurationDictionary config = Config.GetDictionary("ConfigurationService");

                        if (config.Count > 0)
                        {
                            Logger.Value.Info(MethodBase.GetCurrentMethod(), "...using local config file...");
                            // The configuration request carries no payload. Its only result is the
                            // dictionary that OnConfigComplete tests.
                            new Request<object, Dictionary<string, ConfigurationDictionary>>(null, OnConfigComplete).Invoke(ConfigService.Value);
                        }
                        else
                        {
                            OnFinalConfigReceived();
                        }
                    }
                }
                else // Login Failure
                {
                    if (LoginType != LogInType.ReLoginSilent)
                    {
                        UISync.Post(() =>
                        {
                            AnimateWaitIndicator = false;

                            LoginErrorDialog dialog = new LoginErrorDialog();
                            dialog.DataContext = this;

                            // Maps the result to a dialog. ConnectionFailureCert gives
                            // INVALID_CERTIFICATE, InvalidSsnOrPin gives INVALID_LOGIN, PinLocked
                            // gives PIN_LOCKED, and every other status gives UNABLE_TO_CONNECT.
                            switch (response.Result)
                            {
                                case LoginStatus.ConnectionFailureCert:
                                    dialog.ErrorType = LoginErrorType.INVALID_CERTIFICATE;
                                    break;
                                case LoginStatus.InvalidSsnOrPin:
                                    dialog.ErrorType = LoginErrorType.INVALID_LOGIN;
                                    break;
                                case LoginStatus.PinLocked:
                                    dialog.ErrorType = LoginErrorType.PIN_LOCKED;
                                    break;
                                default:
                                    dialog.ErrorType = LoginErrorType.UNABLE_TO_CONNECT;
                                    break;
                            }

                            Logger.Value.Info(MethodBase.GetCurrentMethod(), "...login errror:  " + dialog.ErrorType);
                            dialog.ShowModalTool(null);
                        });
                    }
                    else
                    {
                        // A silent re-login failure shows no dialog; SilentLogin returns false
                        // once this signal releases it.
                        if (CountDown.CurrentCount > 0)
                        {
                            SilentLoginStatus = false;
                            CountDown.Signal();
                        }
                    }

                    // Runs for both silent and normal failures, and for normal ones it runs before
                    // the posted dialog appears. CanLogin true releases the mutex, and the pin is
                    // cleared so it has to be typed again.
                    CanLogin = true;
                    CustomerPin = "";
                }
            }
            catch (Exception e)
            {
                Logger.Value.Error("Exception caught", e);
                ErrorSoExit();
            }
        }

        /// <summary>
        /// A null or empty dictionary counts as failure. For a normal login this shows
        /// CONFIGURATION_ERROR and restores CanLogin; otherwise only CanLogin is restored. A
        /// non-empty result continues in OnFinalConfigReceived.
        /// </summary>
        private void OnConfigComplete(Response<object, Dictionary<string, ConfigurationDictionary>> response)
        {
            try
            {
                // A failed configuration request completes with null.
                if (response.Result != null && response.Result.Count > 0)
                {
                    OnFinalConfigReceived();
                }
                else
                {
                    Logger.Value.Warn(MethodBase.GetCurrentMethod(), "...configuration request failure ");

                    if (LoginType != LogInType.ReLoginSilent)
                    {
                        UISync.Post(() =>
                        {
                            AnimateWaitIndicator = false;

                            LoginErrorDialog dialog = new LoginErrorDialog(LoginErrorType.CONFIGURATION_ERROR);
                            dialog.DataContext = this;
                            dialog.ShowModalTool(null);
                            CanLogin = true;
                        });
                    }
                    else
                    {
                        CanLogin = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Value.Error("Exception caught", e);
                ErrorSoExit();
            }
        }

        /// <summary>
        /// A response counts as success only when the status is Ok or Warning and at least one
        /// account came back. An Active Trader then counts as one of the two completions and a
        /// positions request is fired. A user who is not Active Trader gets NOT_ENTITLED without
        /// any decrement, so the dialog stays open for another try. Other results go to
        /// ShowTemporaryUnavailableError.
        /// </summary>
        private void OnAccoutRequestComplete(Response<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> response)
        {
            try
            {
                if (response.Result.Status == ResponseStatusCode.Ok ||
                    response.Result.Status == ResponseStatusCode.Warning)
                {
                    if (response.Result.Response != null && response.Result.Response.Count > 0)
                    {
                        if (UserConfigModel.Value.IsActiveTrader)
                        {
                            // The count is taken before the positions request is sent. That
                            // request has no callback, so nothing waits for positions before the
                            // dialog closes.
                            CheckParallelRequestState();

                            // fire off a position request
                            Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>> positionRequest =
                                new Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>();
                            positionRequest.Invoke(PositionsService.Value);
                        }
                        else
                        {
                            Logger.Value.Warn(MethodBase.GetCurrentMethod(), "...not Active Trader status ");
                            UISync.Post(() =>
                            {
                                AnimateWaitIndicator = false;
                                LoginErrorDialog dialog = new LoginErrorDialog(LoginErrorType.NOT_ENTITLED);
                                dialog.DataContext = this;
                                dialog.ShowModalTool(null);
                                CanLogin = true;
                            });
                        }
                    }
                    else
                    {
                        Logger.Value.Warn(MethodBase.GetCurrentMethod(), "...Account request failure ");
                        ShowTemporaryUnavailableError();
                    }
                }
                else
                {
                    Logger.Value.Warn(MethodBase.GetCurrentMethod(), "...Account request failure ");
                    ShowTemporaryUnavailableError();
                }
            }
            catch (Exception e)
            {
                Logger.Value.Error("Exception caught", e);
                ErrorSoExit();
            }
        }

        /// <summary>
        /// Reached only when OnPreferenceOltxComplete asks for all preferences, and it makes the
        /// preference chain's single decrement. The explicit cast passes null through but throws
        /// InvalidCastException for any other type, which the catch turns into ErrorSoExit.
        /// </summary>
        private void OnPreferenceAllComplete(Response<PreferenceType[], ResponseWrapper<object>> response)
        {
            try
            {
                if (response.Result.Status == ResponseStatusCode.Ok ||
                    response.Result.Status == ResponseStatusCode.Warning)
                {
                    _pendingPreferenceMigrationDataBlock = (XDocument)response.Result.Response;
                    CheckParallelRequestState();
                }
                else
                {
                    Logger.Value.Warn(MethodBase.GetCurrentMethod(), "...Preference request failure ");
                    ShowTemporaryUnavailableError();
                }
            }
            catch (Exception e)
            {
                Logger.Value.Error("Exception caught", e);
                ErrorSoExit();
            }
        }

        /// <summary>
        /// When the response equals MigratePreferences, the preference chain's decrement is left to
        /// OnPreferenceAllComplete. Any other successful response decrements here. Either way, a
        /// successful chain adds one completion.
        /// </summary>
        private void OnPreferenceOltxComplete(Response<PreferenceType[], ResponseWrapper<object>> response)
        {
            try
            {
                if (response.Result.Status == ResponseStatusCode.Ok ||
                    response.Result.Status == ResponseStatusCode.Warning)
                {
                    // The cast throws for a response that is not a string, ending in ErrorSoExit.
                    // A null response is simply not equal and goes to the decrement.
                    if ((string)response.Result.Response == MigratePreferences)
                    {
                        //..grab the All preferences - call ends in migration
                        var request = new Request<PreferenceType[], ResponseWrapper<object>>(
                            new[] { PreferenceType.All }, OnPreferenceAllComplete);
                        request.Invoke(PreferenceService.Value);
                    }
                    else
                    {
                        CheckParallelRequestState();
                    }
                }
                else
                {
                    // All four conditions must hold to show the invalid-login dialog, and the null
                    // checks keep the cast and IsActiveTrader read from throwing. Any other
                    // failure shows UNABLE_TO_CONNECT, provided the indicator is still on.
                    if (response.Result.Response != null &&
                        (string)response.Result.Response == ErrorMessage &&
                        UserConfigModel.Value != null &&
                        UserConfigModel.Value.IsActiveTrader)
                    {
                        UISync.Post(() =>
                        {
                            AnimateWaitIndicator = false;
                            LoginErrorDialog dialog = new LoginErrorDialog(LoginErrorType.INVALID_LOGIN);
                            dialog.DataContext = this;
                            dialog.ShowModalTool(null);
                            CanLogin = true;
                        });
                    }
                    else
                    {
                        ShowTemporaryUnavailableError();
                    }
                    Logger.Value.Warn(MethodBase.GetCurrentMethod(), "...OLTX preference request failure ");
                }
            }
            catch (Exception e)
            {
                Logger.Value.Error("Exception caught", e);
                ErrorSoExit();
            }
        }

        /// <summary>
        /// Checks the installed version first and stops when an upgrade is required. It then resets
        /// the completion count and sends the account, preference and watch list requests, and
        /// finally fills the URLs. The count must be reset before the first Invoke, or a fast
        /// callback could decrement a stale value.
        /// </summary>
        private void OnFinalConfigReceived()
        {
            // The minimum-version check runs on the UI thread, as it may show a message box.
            bool upgradeRequired = false;
            // The lambda writes a local that the next line reads, so this relies on Send finishing
            // the call before it returns.
            UISync.Send(() => upgradeRequired = IsUpgradeRequired());
            if (upgradeRequired)
            {
                return;
            }

            // The product is fixed for the session before any of the requests below are sent.
            SessionModel.Value.ProductId = ProductId.OLTX;

            // Example: the account callback brings this to 1 and the preference chain to 0, in
            // either order, and the second one closes the dialog.
            _pendingReqCount = TotalAcctPrefReqCount;

            //..init the account service pool (this creates an initial Account and Positions pool)
            new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(
                null, OnAccoutRequestComplete).Invoke(AccountService.Value);

            //..refresh the preferences after account set up - we need this
            //  early on to do migration of preferences.
            var prefRequest = new Request<PreferenceType[], ResponseWrapper<object>>(
                new[] { PreferenceType.GetUserProfile, PreferenceType.OltxForexAccountWatch }, OnPreferenceOltxComplete);
            prefRequest.Invoke(PreferenceService.Value);

            // The watch list request has no callback and is not counted, so the dialog can close
            // before it completes.
            Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> watchListRequest =
                new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>();
            watchListRequest.Invoke(WatchListService.Value);

            // Runs right after the requests are sent, without waiting for their responses. It
            // reads the URLs from local configuration only.
            GetUrls();
        }

        private bool IsUpgradeRequired()
        {
            const string AppDetails = "AppDetails";
            const string MinimumVersion = "MinimumVersion";

            Assembly EntryAssembly= Assembly.GetEntryAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(EntryAssembly.Location);
            string CurrentVersion = String.Format("{0}", fileVersionInfo.ProductVersion);
            Version installedVersion = new Version(CurrentVersion);

            ConfigurationDictionary dictionary = Config.GetDictionary(AppDetails);

            string appMinVersion;

            bool upgradeRequired = !dictionary.TryGetValue(MinimumVersion, out appMinVersion);
            upgradeRequired = upgradeRequired || String.IsNullOrWhiteSpace(appMinVersion);


            // the config file has a minimum version
            // if the highest version is greater than what we've installed
            // upgrade required
            if (!upgradeRequired)
            {
                Version minimumVersion = new Version(appMinVersion);
                if (minimumVersion.CompareTo(installedVersion) > 0)
                {
                    upgradeRequired = true;
                }
            }

            if (upgradeRequired)
            {
                Logger.Value.Warn(MethodBase.GetCurrentMethod(), "...installed version WAY to old: " + CurrentVersion);
                // The caller returns without sending any requests. Restoring CanLogin after the
                // message box leaves the dialog usable but releases the mutex.
                AnimateWaitIndicator = false;

                Microsoft.Windows.Controls.MessageBox.Show(
                    WindowExtensions.GetMainWindow(),
                    "You need to re-install from brokerage.example since your version is WAY to old.",
                    "Example Trader Pro",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                CanLogin = true;
            }

            return upgradeRequired;
        }

        /// <summary>
        /// Each URL falls back to DefaultTellevexURL when its section has no "url" key.
        /// </summary>
        private void GetUrls()
        {
            const string WLPURL = "WLP";
            const string MANAGEALERTURL = "MANAGEALERT";
            const string URL = "url";

            string wlpUrl;
            ConfigurationDictionary dictionary = Config.GetDictionary(WLPURL);
            bool invalid = !dictionary.TryGetValue(URL, out wlpUrl);
            if (!invalid)
            {
                // Reading Value creates the lazy UserConfigModel if nothing has touched it yet.
                // Both URLs are written to it, and nothing else in this class reads them.
                UserConfigModel.Value.WLPInfoUrl = wlpUrl;
            }
            else
            {
                UserConfigModel.Value.WLPInfoUrl = DefaultTellevexURL;
            }


            string manageAlertsUrl;
            dictionary = Config.GetDictionary(MANAGEALERTURL);
            invalid = !dictionary.TryGetValue(URL, out manageAlertsUrl);
            if (!invalid)
            {
                UserConfigModel.Value.ManageAlertUrl = manageAlertsUrl;
            }
            else
            {
                UserConfigModel.Value.ManageAlertUrl = DefaultTellevexURL;
            }
        }

        /// <summary>
        /// The callback that takes the count from 1 to 0 calls AllDoneSoExit. Each successful
        /// account response from an Active Trader, and each successful preference chain, calls this
        /// once.
        /// </summary>
        private void CheckParallelRequestState()
        {
            Interlocked.Decrement(ref _pendingReqCount);
            if (_pendingReqCount == 0)
            {
                AllDoneSoExit();
            }
        }

        /// <summary>
        /// Posts the final steps to the UI thread. If a preference block was stored, it is migrated
        /// before UIStateChange is raised. Only then is the indicator stopped and DialogResult set
        /// to true, which closes the dialog.
        /// </summary>
        private void AllDoneSoExit()
        {
            UISync.Post(() =>
            {
                //..wait for preferences before computing accounts
                if (_pendingPreferenceMigrationDataBlock != null)
                {
                    PreferenceMigration.MigratePreferences(_pendingPreferenceMigrationDataBlock, false);
                }

                //..done with all parallel calls - load accounts and indicate success
                //(UI puts itself in animating mode - since it needs to compute watchlists and accounts)
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.UIStateChange);
                AnimateWaitIndicator = false;
                DialogResult = true;
            });
        }

        /// <summary>
        /// Posts the exit to the UI thread. ClearMutex therefore runs inline and releases the mutex
        /// before the message box, and DialogResult false closes the dialog after the box is
        /// dismissed.
        /// </summary>
        private void ErrorSoExit()
        {
            UISync.Post(() =>
            {
                ClearMutex();

                MessageBox.Show(
                    WindowExtensions.GetMainWindow(),
                    "An unexpected error has been encountered and is forcing an exit.",
                    "Example Trader Pro",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                DialogResult = false;
            });
        }

        /// <summary>
        /// Releases any mutex held from an earlier attempt, then opens the named mutex for this
        /// user ID and tries to own it without waiting. Owning it means no other holder, and the
        /// method returns false. Otherwise it brings an ActiveTraderPro window forward and closes
        /// this dialog, or, when no such window has a handle, reports another session. Any
        /// exception, for example an AbandonedMutexException from WaitOne, is logged and the method
        /// returns false, so login continues.
        /// </summary>
        private bool IsAtpAlreadyRunning(string userId)
        {
            try
            {
                //..clear current mutex
                ClearMutex();

                //..New mutex - check for User duplicate
                bool createdNew = true;
                // The Global\ prefix puts the name in the machine-wide namespace, so a login for
                // the same ID from another Windows session maps to the same mutex. The ID is used
                // as typed.
                string mutexName = "Global\\Tellevex.ATP." + userId;
                SessionModel.Value.AtpMutex = new Mutex(false, mutexName, out createdNew);

                // A Mutex belongs to the thread that acquires it. ClearMutex therefore releases it
                // on the UI thread, where LoginCommand runs this check.
                if (SessionModel.Value.AtpMutex.WaitOne(0))
                {
                    SessionModel.Value.AtpMutexName = mutexName;
                    return false;
                }

                else
                {
                    //..clear *our* mutex since we couldn't acquire it (user attempted double login)
                    SessionModel.Value.AtpMutex = null;

                    IntPtr hWnd = GetActiveTraderWindow();
                    Logger.Value.Warn(MethodBase.GetCurrentMethod(), "already running:  AtpMutex wasn't created");

                    // A zero handle means no process of that name has a main window. That is when
                    // the other-session message is shown instead of switching windows.
                    if (hWnd.ToInt32() != 0)
                    {
                        //..Force existing process to window front - then cleanup/exit this dialog
                        Win32Helper.ForceForegroundWindow(hWnd);
                        // Closes this dialog. ExecuteLoginCommand then sets CanLogin, whose
                        // ClearMutex finds the reference already null.
                        DialogResult = false;
                    }
                    else
                    {
                        Microsoft.Windows.Controls.MessageBox.Show(
                            WindowExtensions.GetMainWindow(),
                            "Error:\nThe application is already running.\nAnother user may be using the application in a different user session.",
                            "Example Trader Pro",
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Value.Error(MethodBase.GetCurrentMethod(), "AtpMutex code threw", ex);
            }

            return false;
        }

        /// <summary>
        /// ReleaseMutex throws when called from a thread that does not own the mutex, so the
        /// release runs on the UI thread. It runs inline when already there and is posted
        /// otherwise, in which case it may happen after this method returns. A failed release is
        /// logged and the reference is dropped either way.
        /// </summary>
        private void ClearMutex()
        {
            //..do an explicit dispatcher call (prism isn't detecting this situation sometimes - causing failures on release)
            try
            {
                Action releaseMutex = () =>
                {
                    if (SessionModel != null && SessionModel.Value.AtpMutex != null)
                    {
                        try
                        {
                            SessionModel.Value.AtpMutex.ReleaseMutex();
                        }

                        catch (Exception mutexEx)
                        {
                            Logger.Value.Warn(MethodBase.GetCurrentMethod(), "AtpMutex wasn't NULL - and it's release threw", mutexEx);
                        }

                        SessionModel.Value.AtpMutex = null;
                    }
                };

                if (UISync.IsUIThread)
                {
                    releaseMutex();
                }
                else
                {
                    UISync.Post(new UISync.SimpleSendOrPostDelegate(releaseMutex));
                }
            }

            catch (Exception ex)
            {
                Logger.Value.Error(MethodBase.GetCurrentMethod(), "AtpMutex code threw", ex);
            }
        }

        /// <summary>
        /// Returns the main window handle of the first process named ActiveTraderPro that has one,
        /// or IntPtr.Zero when none does.
        /// </summary>
        private static IntPtr GetActiveTraderWindow()
        {
            IntPtr hWnd = IntPtr.Zero;
            Process[] processes = Process.GetProcessesByName("ActiveTraderPro");

            if (processes != null && processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    if (process.MainWindowHandle.ToInt32() != 0)
                    {
                        hWnd = process.MainWindowHandle;
                        break;
                    }
                }
            }

            return hWnd;
        }

        /// <summary>
        /// Clears the previous error, strips dashes and requires every remaining character to pass
        /// Char.IsLetterOrDigit, which also accepts non-ASCII letters and digits. Example:
        /// "ab-12-c" becomes "ab12c" and passes; "ab_12" fails on the underscore. A null or empty
        /// ID passes here and is caught by ExecuteLoginCommand's blank check.
        /// </summary>
        private void ValidateCustomerId()
        {
            const string PropertyName = "CustomerID";

            // clear any previous errors
            ClearError(PropertyName);

            // first, strip out any dashes from the data
            StringBuilder sb = new StringBuilder(CustomerID);
            string input = sb.Replace("-", String.Empty).ToString();

            // ensure that the input does not have any special characters in it
            bool customerIdOkay = input.All(Char.IsLetterOrDigit);
            if (!customerIdOkay)
            {
                SetError(PropertyName, usernameError);
                RaisePropertyChanged(PropertyName);
            }
        }

        /// <summary>
        /// The account and preference callbacks can both fail. Checking the indicator means only
        /// the first failure shows UNABLE_TO_CONNECT, because it switches the indicator off before
        /// any later callback runs.
        /// </summary>
        private void ShowTemporaryUnavailableError()
        {
            UISync.Post(() =>
            {
                if (AnimateWaitIndicator)
                {
                    AnimateWaitIndicator = false;
                    LoginErrorDialog dialog = new LoginErrorDialog(LoginErrorType.UNABLE_TO_CONNECT);
                    dialog.DataContext = this;
                    dialog.ShowModalTool(null);
                    CanLogin = true;
                }
            }
            );
        }

        /// <summary>
        /// Only an actual change runs validation and raises the notification, so assigning the same
        /// ID again leaves existing errors as they are.
        /// </summary>
        public string CustomerID
        {
            get
            {
                return _customerID;
            }
            set
            {
                if (_customerID != value)
                {
                    _customerID = value;
                    ValidateCustomerId();
                    RaisePropertyChanged("CustomerID");
                }
            }
        }

        public string CustomerPin
        {
            get
            {
                return _customerPin;
            }
            set
            {
                if (_customerPin != value)
                {
                    _customerPin = value;
                    RaisePropertyChanged("CustomerPin");
                }
            }
        }

        /// <summary>
        /// Raises the notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        public bool AnimateWaitIndicator
        {
            get
            {
                return _animateWaitIndicator;
            }
            set
            {
                _animateWaitIndicator = value;
                RaisePropertyChanged("AnimateWaitIndicator");
            }
        }

        /// <summary>
        /// Setting true also releases the per-user mutex through ClearMutex.
        /// </summary>
        public bool CanLogin
        {
            get
            {
                return _canLogin;
            }
            set
            {
                _canLogin = value;

                //..though this is typically handled on close, there are certain use
                //  cases where we can get into a 2nd login state (such as JS away from desk)
                if (_canLogin)
                {
                    ClearMutex();
                }

                RaisePropertyChanged("CanLogin");
            }
        }

        public LogInType LoginType
        {
            get
            {
                return _loginType;
            }
            set
            {
                _loginType = value;
                RaisePropertyChanged("LoginType");
            }
        }

        public string LoginMessage
        {
            get { return _loginMessage; }
            set
            {
                _loginMessage = value;
                RaisePropertyChanged("LoginMessage");
            }
        }

        /// <summary>
        /// Each assignment also recomputes LoginMessage, so the first-login and re-login texts
        /// follow this flag.
        /// </summary>
        public bool IsRelogin
        {
            get { return _isRelogin; }
            set
            {
                _isRelogin = value;
                RaisePropertyChanged("IsRelogin");
                UpdateLoginMessage();
            }
        }

        /// <summary>
        /// Only ReLoginSilent changes the login path: it skips the mutex check and error dialogs.
        /// ReLoginview takes the same path as LogInFull, except that ActivatePane pre-fills the
        /// session name for it, as it does for the silent mode.
        /// </summary>
        public enum LogInType
        {
            LogInFull,
            ReLoginSilent,
            ReLoginview
        };

        /// <summary>
        /// SilentLogin reads this after Wait returns. It is set just before each CountDown.Signal.
        /// </summary>
        public bool SilentLoginStatus
        {
            get { return _silentLoginStatus; }
            set
            {
                _silentLoginStatus = value;
                RaisePropertyChanged("SilentLoginStatus");

            }
        }
        public bool RememberMe
        {
            get { return _rememberMe; }
            set
            {
                _rememberMe = value;
                RaisePropertyChanged("RememberMe");
            }
        }

        /// <summary>
        /// Sets the prompt from IsRelogin. The constructor and the IsRelogin setter call it.
        /// </summary>
        private void UpdateLoginMessage()
        {
            if (IsRelogin)
            {
                LoginMessage = "Re-Login using your brokerage.example username and password.";
            }
            else
            {
                LoginMessage = "Log in using your brokerage.example username and password.";
            }
        }


        #region Implementation of IActivate

        /// <summary>
        /// Takes LoginType from the first LocalContext entry. A full login restores a remembered ID
        /// when storage holds exactly one; the re-login modes copy the session name and set
        /// IsRelogin. The warm-up thread is started in every case, including when LocalContext is
        /// null.
        /// </summary>
        public void ActivatePane()
        {
            if (LocalContext != null && LocalContext[0] != null)
            {
                LoginType = (LogInType)LocalContext[0]["LoginType"];
                if (LoginType == LogInType.LogInFull)
                {
                    IsRelogin = false;
                    using (var isolatedStorageHelper = new IsolatedStorageHelper("DRATEFENATPRO", true))
                    {
                        IList<string> storedCustomerIds = null;
                        try
                        {
                            storedCustomerIds = isolatedStorageHelper.Read();
                        }
                        catch (FormatException e)
                        {
                            // A line that does not decrypt counts as no remembered username.
                            Logger.Value.Warn(MethodBase.GetCurrentMethod(), "The remembered username cannot be read", e);
                        }
                        catch (System.Security.Cryptography.CryptographicException e)
                        {
                            Logger.Value.Warn(MethodBase.GetCurrentMethod(), "The remembered username cannot be read", e);
                        }
                        if ((storedCustomerIds != null) && (storedCustomerIds.Count == 1))
                        {
                            // RememberMe is set before CustomerID. Setting CustomerID runs
                            // ValidateCustomerId, so a stored ID with invalid characters shows its
                            // error at once.
                            RememberMe = true;
                            CustomerID = storedCustomerIds[0];
                        }
                    }

                }
                else
                {
                    IsRelogin = true;
                    if (SessionModel.Value != null)
                    {
                        CustomerID = SessionModel.Value.CurrentSessionName;
                    }
                }
            }

            // IsBackground keeps its default of false, so while JitterProc runs it keeps the
            // process alive. ExecuteCancelCommand aborts it.
            _jitterThread = new Thread(JitterProc);
            _jitterThread.Priority = ThreadPriority.Lowest;
            _jitterThread.Start();
        }

        /// <summary>
        /// Loads each named assembly and calls RuntimeHelpers.PrepareMethod on every eligible
        /// method of every type, so those methods are JIT-compiled before first use. Assemblies,
        /// types and methods are each processed with Parallel.ForEach. "Orders" and "Charts" appear
        /// twice; Assembly.Load returns the loaded assembly the second time, so only the
        /// preparation is repeated.
        /// </summary>
        private void JitterProc(object state)
        {
            string[] assemblyNames = {
                                         "Common", "CommonUI", "Commons", "Logger", "Shell", "Themes",
                                         "Accounts", "Preferences", "Orders", "Alerts", "Positions", "WatchLists",
                                         "Quotes", "Balances", "OptionChain", "ContextMenu", "TaxLots", "Trades",
                                         "Charts", "News", "AlertsService", "AccountBrowser",
                                         "BrowserHost",
                                         "DalbeBex.Calculator",
                                         "Tellevex.AdvancedChart.Common",
                                         "Tellevex.Components",
                                         "Tellevex.Omniture",
                                         "Tellevex.Ralrivik.Commons", "Tellevex.Ralrivik.Commons.Interfaces", "Tellevex.Ralrivik.Commons.Composition",
                                         "Tellevex.Ralrivik.Commons.Reactive", "Tellevex.Ralrivik.Commons.Logging",
                                         "Tellevex.Ralrivik.Commons.Account.Interfaces", "Tellevex.Ralrivik.Commons.Account.Service",
                                         "Tellevex.Ralrivik.Commons.Interactivity.Interfaces", "Tellevex.Ralrivik.Commons.Interactivity",
                                         "Tellevex.Ralrivik.Commons.Preferences.Interfaces",
                                         "Tellevex.Ralrivik.Commons.Recognia.Interfaces", "Tellevex.Ralrivik.Commons.Recognia.Service",
                                         "Tellevex.Ralrivik.Commons.Theming",
                                         "Tellevex.Ralrivik.Commons.TLA.Interfaces", "Tellevex.Ralrivik.Commons.TLA.Service",
                                         "Tellevex.Ralrivik.Commons.ApplicationFramework",
                                         "Tellevex.WealthLab.Chart",
                                         "Tellevex.WealthLab",
                                         "Tellevex.WealthLab.Indicators",
                                         "Tellevex.OptionsCalculator.Common",
                                         "Tellevex.OptionsCalculator.Services.Interface",
                                         "Tellevex.OptionsCalculator.Services",
                                         "Tellevex.OptionsCalculator.BusinessLogic",
                                         "Tellevex.OptionsCalculator.UI.Interface",
                                         "Tellevex.OptionsCalculator.UI",
                                         "Orders", "MarketBar", "FindPosInAccounts", "Filters",
                                         "NewsServices", "Charts", "History"
                                     };

            Parallel.ForEach(assemblyNames, assemblyName =>
                                            {
                                                try
                                                {
                                                    // A load failure, a ReflectionTypeLoadException from
                                                    // GetTypes, or an AggregateException from the inner
                                                    // loops skips the rest of that assembly and is
                                                    // logged at Debug level.
                                                    Assembly assembly = Assembly.Load(assemblyName);
                                                    Parallel.ForEach(assembly.GetTypes(), type =>
                                                                                       {
                                                                                           var methods = type.GetMethods(
                                                                                               BindingFlags.DeclaredOnly |
                                                                                               BindingFlags.Public |
                                                                                               BindingFlags.NonPublic |
                                                                                               BindingFlags.Instance |
                                                                                               BindingFlags.Static);

                                                                                           Parallel.ForEach(methods, method =>
                                                                                                                         {
                                                                                                                             // PrepareMethod is called with only a method handle,
                                                                                                                             // which cannot supply generic type arguments. So
                                                                                                                             // generic methods and methods of generic types are
                                                                                                                             // excluded, along with abstract and virtual ones.
                                                                                                                             if (!method.IsAbstract &&
                                                                                                                                 !method.IsVirtual &&
                                                                                                                                 !method.IsGenericMethod &&
                                                                                                                                 !method.IsGenericMethodDefinition &&
                                                                                                                                 !method.ContainsGenericParameters)
                                                                                                                             {
                                                                                                                                 RuntimeHelpers.PrepareMethod(method.MethodHandle);
                                                                                                                             }
                                                                                                                         });
                                                                                       });
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logger.Value.Debug(MethodBase.GetCurrentMethod(), "Assembly loading.. ", ex);
                                                }
                                            });
        }

        public void Deactivate()
        {
            ResetPasswordCommand = null;
            LoginCommand = null;
            ShowHelpCommand = null;
            CancelCommand = null;
        }

        #endregion

        /// <summary>
        /// Set by the host before ActivatePane runs. Only element 0 and its "LoginType" entry are
        /// read.
        /// </summary>
        public List<Context> LocalContext
        {
            get;
            set;
        }

        /// <summary>
        /// Runs a re-login without the dialog and blocks the caller until OnLoginComplete signals
        /// the shared CountDown. CustomerID and CustomerPin must already hold valid values. The
        /// early returns in ExecuteLoginCommand (validation errors, blank ID or pin) and exceptions
        /// thrown while sending signal it as a failure, so Wait also returns in those cases.
        /// </summary>
        public bool SilentLogin()
        {
            LoginType = LogInType.ReLoginSilent;
            // The reset happens before the work item is queued, so a fast signal from the worker
            // cannot be wiped out by a later Reset.
            CountDown.Reset();
            ThreadPool.QueueUserWorkItem(WorkerProc);
            // Wait has no timeout; it returns once OnLoginComplete or SignalSilentLoginFailure
            // signals.
            CountDown.Wait();

            return SilentLoginStatus;

        }

        /// <summary>
        /// Moves ExecuteLoginCommand to a pool thread so that the thread calling SilentLogin can
        /// block in Wait.
        /// </summary>
        private void WorkerProc(object state)
        {
            this.ExecuteLoginCommand();
        }

        /// <summary>
        /// Does nothing for the other login types, or when the count was already signaled since the
        /// last Reset.
        /// </summary>
        private void SignalSilentLoginFailure()
        {
            if (LoginType == LogInType.ReLoginSilent && CountDown.CurrentCount > 0)
            {
                SilentLoginStatus = false;
                CountDown.Signal();
            }
        }


    }
}
