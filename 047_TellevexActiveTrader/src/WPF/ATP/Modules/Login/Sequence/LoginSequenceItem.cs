using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Extensions;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.ViewModels;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Views;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Sequence;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Sequence
{
    /// <summary>
    /// Startup sequence items are requried to handle application login.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof ( IStartupSequenceItem ) )]
    [Export( typeof ( IShutdownSequenceItem ) )]
    [ExportMetadata( "Order", 2500 )]
    public class LoginSequenceItem : IStartupSequenceItem, IShutdownSequenceItem
    {
        /// <summary>
        /// Key in the CookieFilterEx dictionary whose value is rewritten when the QA override is
        /// present.
        /// </summary>
        private const String CookieDomainSubKey = "domain";
        /// <summary>
        /// Matched case-insensitively in endpoint URLs but case-sensitively by string.Replace in
        /// the cookie domain.
        /// </summary>
        private const String RealDomain = ".dratefen";

        //Registry value used to redirect login to a different domain.
        private const String RegQaOverride = "QA-override";
        private const String RegAtpSubKey = @"SOFTWARE\Dratefen Investments\ActiveTraderPro";

        private Lazy<ILoginService> _loginService;
        private Lazy<ILogoutService> _logoutService;
        private Lazy<LoginViewModel> _loginViewModel;
        private IConfiguration _configuration;
        /// <summary>
        /// Nullable only so lambdas run through UISync can assign it; Invoke always sets it before
        /// reading Value.
        /// </summary>
        private bool? sequenceResult;

        /// <summary>
        /// Dictionary of endpoints who's urls may need domains adjusted
        /// </summary>
        private Dictionary<String, List<String>> domainReplacements =
            new Dictionary<String, List<String>>()
                {
                    {
                        "LoginEndpoint", new List<String>
                            {
                                "url",
                                "template"
                            }
                    },
                    {
                        "LogoutEndpoint", new List<String>
                            {
                                "url"
                            }
                    },
                    {
                        "ApplicationLogin", new List<String>
                            {
                                "HelpUrl",
                                "ResetPasswordUrl"
                            }
                    }
                };

        [ImportingConstructor]
        public LoginSequenceItem( Lazy<ILoginService> loginService, Lazy<ILogoutService> logoutService,
                                  Lazy<LoginViewModel> loginViewModel, IConfiguration configuration )
        {
            _loginService = loginService;
            _logoutService = logoutService;
            _loginViewModel = loginViewModel;
            _configuration = configuration;
        }

        /// <summary>
        /// Import Logger service part
        /// </summary>
        [Import]
        private ILog Logger { get; set; }

        /// <summary>
        /// Import SessionModel part
        /// </summary>
        [Import]
        private SessionModel SessionModel { get; set; }

        /// <summary>
        /// Invoke the login sequence item.
        /// </summary>
        /// <returns>
        /// A boolean value which indicates if this was successful.  True means that
        /// the login was successful and false means that the user either cancelled
        /// or the login failed.
        /// </returns>
        public bool Invoke()
        {
            // Reset on every call so an earlier success never leaks into a later failed run.
            this.sequenceResult = false;

            // Workaround: the login service may return cookies for a host specific domain instead of
            // the parent domain, which results in a failed login. When the QA override registry entry
            // is set, the client adjusts the domain of the login, logout, help and reset password endpoints.
            ModifyDomainEndpoint();

            // Null means no login has happened yet: show the full login window. True means a
            // previous session was logged out: show the re-login view. False tries a silent login
            // first.
            if ( SessionModel.IsLoginWindowExpired == null )
            {
                UISync.Send(
                    () =>
                    this.sequenceResult =
                    DisplayLoginWindow( LoginViewModel.LogInType.LogInFull ) );
            }
            else if ( SessionModel.IsLoginWindowExpired.Value )
            {
                UISync.Send(
                    () =>
                    this.sequenceResult =
                    DisplayLoginWindow( LoginViewModel.LogInType.ReLoginview ) );
            }
            else
            {
                this.sequenceResult = _loginViewModel.Value.SilentLogin();
                // Only an explicit false falls back to the window; a null result reaches Value
                // below and throws.
                if ( this.sequenceResult.HasValue && !this.sequenceResult.Value )
                {
                    UISync.Send(
                        () =>
                        this.sequenceResult =
                        DisplayLoginWindow( LoginViewModel.LogInType.ReLoginview ) );
                }
            }

            // Value is safe only if SilentLogin never returns null when it succeeds.
            return this.sequenceResult.Value;
        }

        /// <summary>
        /// Confirm the login was successful.
        /// </summary>
        /// <returns></returns>
        public bool Confirm()
        {
            return true;
        }

        /// <summary>
        /// Explicit implementation keeps the shutdown Invoke apart from the startup Invoke with the
        /// same name.
        /// </summary>
        void IShutdownSequenceItem.Invoke()
        {
            // Notify Observers
            if ( MessagingService<ApplicationStateSubject>.Instance != null )
            {
                // LogOut is sent before the request, ShutdownCompleted only from its callback, so
                // observers see them in that order.
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers( ApplicationStateSubject.LogOut );
            }

            Request<object, bool> logoutrequest = new Request<object, bool>( null,
                                                                              result =>
                                                                              {
                                                                                  // Notify Observers
                                                                                  if (
                                                                                      MessagingService
                                                                                      <ApplicationStateSubject>.Instance
                                                                                      !=
                                                                                      null )
                                                                                  {
                                                                                      MessagingService
                                                                                          <ApplicationStateSubject>
                                                                                          .Instance
                                                                                          .NotifyObservers(
                                                                                              ApplicationStateSubject
                                                                                                  .ShutdownCompleted );
                                                                                  }
                                                                              } );
            logoutrequest.Invoke( _logoutService.Value );
        }

        /// <summary>
        /// Display a login window if it hasn't already been displayed
        /// and wait for it to complete.
        /// </summary>
        private bool DisplayLoginWindow( LoginViewModel.LogInType loginType )
        {
            bool loginResult = false;
            // IsDialogOpened is true only while the modal window is up; it is reset even when the
            // window cannot be created.
            SessionModel.IsDialogOpened = true;
            Context loginContext = new Context();
            // Created by type name, so a rename of LoginView silently makes login fail here
            // instead of at build time.
            Window loginview = ClassFactory.CreateInstance<Window>( "Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Views.LoginView" );

            if ( loginview != null )
            {
                loginContext[ "LoginType" ] = loginType;
                // A null dialog result throws here.
                loginResult = loginview.ShowModalTool( loginContext ).Value;
                Logger.Debug( MethodBase.GetCurrentMethod(), "Debug - Login Dialog closed with result : " + loginResult );
            }
            else
            {
                Logger.Debug( MethodBase.GetCurrentMethod(), "Cannot create Login Dialog ! Terminating startup" );
            }
            SessionModel.IsDialogOpened = false;
            return loginResult;
        }

        /// <summary>
        /// Redirects the endpoint and cookie domains to the domain set in the QA override registry entry.
        /// </summary>
        private void ModifyDomainEndpoint()
        {
            try
            {
                // CreateSubKey creates the key under HKCU if absent, so a first run leaves an
                // empty key and an absent override.
                RegistryKey key = Registry.CurrentUser.CreateSubKey( RegAtpSubKey,
                                                                     RegistryKeyPermissionCheck.ReadSubTree );
                string newDomain = key.GetValue( RegQaOverride ) as string;

                if ( String.IsNullOrWhiteSpace( newDomain ) )
                {
                    return; //Not registry entry
                }

                // Each listed key of each endpoint dictionary is rewritten on its own; a key the
                // URL lacks, or a URL without the real domain, is left unchanged.
                foreach ( KeyValuePair<String, List<String>> endpoint in domainReplacements )
                {
                    ConfigurationDictionary updateDict = new ConfigurationDictionary();

                    // Grab dictionary and extract enpoint uri's
                    ConfigurationDictionary endpointDictionary = _configuration.GetDictionary( endpoint.Key );

                    String oldURL;
                    foreach ( String urlKey in endpoint.Value )
                    {
                        if ( endpointDictionary.TryGetValue( urlKey, out oldURL ) )
                        {
                            String newURL = this.ReplaceDomains( oldURL, newDomain );
                            if ( !string.IsNullOrWhiteSpace( newURL ) )
                            {
                                updateDict.Add( urlKey, newURL );
                                Logger.Info( "Login overrides - \r\nOld:" + oldURL + "  \r\nNew:" + newURL );
                            }
                        }
                    }

                    if ( updateDict.Count > 0 )
                    {
                        endpointDictionary.Merge( updateDict );
                    }
                }

                // Update cookie domain
                ConfigurationDictionary updateCookieDict = new ConfigurationDictionary();
                ConfigurationDictionary cookieDict = _configuration.GetDictionary( "CookieFilterEx" );
                String oldDomain;
                if ( cookieDict.TryGetValue( CookieDomainSubKey, out oldDomain ) )
                {
                    // Example: override "qa1.example" gives ".example", so ".dratefen.com" becomes
                    // ".example.com". An override with no dot leaves the cookie domain unchanged.
                    int index = newDomain.IndexOf( "." );
                    String newCookie = null;
                    if ( index > -1 )
                    {
                        // Replaces the real domain in the cookie "domain" string with the part of
                        // the override value starting at its first dot.
                        newCookie = oldDomain.Replace( RealDomain, newDomain.Substring( index ) );
                    }

                    if ( !string.IsNullOrWhiteSpace( newCookie ) )
                    {
                        updateCookieDict.Add( CookieDomainSubKey, newCookie );
                        Logger.Info( "Login overrides - CookieFilterEx:" + newCookie );
                    }
                    if ( updateCookieDict.Count > 0 )
                    {
                        cookieDict.Merge( updateCookieDict );
                    }
                }
            }
            catch ( Exception ex )
            {
                Logger.Error( MethodBase.GetCurrentMethod(), "Error seeting endpoint for different domain", ex );
            }
        }

        /// <summary>
        /// Replaces the real domain in a url with the given domain.
        /// </summary>
        /// <param name="oldUrl"></param>
        /// <param name="newDomain"></param>
        /// <returns>The new url, or null if the url does not contain the real domain.</returns>
        private string ReplaceDomains( string oldUrl, string newDomain )
        {
            string newUrl = null;
            try
            {
                //Replace the string ".dratefen" with the string being retrieved from the registry
                int index = oldUrl.IndexOf( RealDomain, StringComparison.InvariantCultureIgnoreCase );
                if ( index > -1 )
                {
                    newUrl = string.Format( "{0}{1}{2}", oldUrl.Substring( 0, index ), newDomain,
                                        oldUrl.Substring( index + RealDomain.Length ) );
                }
            }
            catch ( Exception ex )
            {
                Logger.Error( MethodBase.GetCurrentMethod(), "Error substituting domains", ex );
            }

            return newUrl;
        }
    }
}
