/*
 * Sends an ID and PIN to the configured login endpoint and turns the XML reply into a LoginStatus
 * for the caller's request. Execute fills the ID and PIN template values and hands the request to
 * the base HTTP service, with ProcessLoginAsync and HandleLoginExceptionAsync as the reply and
 * failure callbacks. A reply counts as a success only when it has no LoginResponse element,
 * carries more than two cookies and contains an atpconfiguration element, whose dictionaries are
 * then merged into the shared configuration. Separately, the constructor subscribes to application
 * state messages so the session's mutex is released on ApplicationExit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services
{
    /// <summary>
    /// Request
    /// </summary>
    public class LoginRequest
    {
        /// <summary>
        /// Execute copies ID and Pin into the "ID" and "PIN" template values used to build the
        /// login request.
        /// </summary>
        public string ID{ get; set; }
        public string Pin{ get; set; }
        public bool IsSilentLogin { get; set; }
    }

    /// <summary>
    /// Shared creation gives one instance per container, so the constructor and the ApplicationExit
    /// subscription it registers run once.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof ( ILoginService ) )]
    public class LoginService : BaseHttpService, ILoginService
    {
        private ILog _logger;
        private IConfiguration _configuration;
        /// <summary>
        /// Imported by contract name; ParseConfig uses it to turn the login reply into named
        /// configuration dictionaries.
        /// </summary>
        private IResponseParser<XDocument, Dictionary<string, ConfigurationDictionary>> _parser;

        [ImportingConstructor]
        public LoginService( IConfiguration configuration, 
                             ILog logger,
                             [Import( "Tellevex.Kali.Common.Util.SimpleConfigurationParser" )] 
                             IResponseParser
                              <XDocument, Dictionary<string, ConfigurationDictionary>> parser )
            : base( configuration, logger )
        {
            _logger = logger;
            _configuration = configuration;
            _parser = parser;

            //Wire a message to end a login session
            MessagingService<ApplicationStateSubject>.Instance.Subscribe( subject =>
                                                                              {
                                                                                  // Every other subject is ignored; only
                                                                                  // ApplicationExit touches the mutex.
                                                                                  if (
                                                                                      subject.Equals(
                                                                                          ApplicationStateSubject.ApplicationExit ) )
                                                                                  {
                                                                                      //Release the Mutex
                                                                                      try
                                                                                      {
                                                                                          // Reading SessionModel.Value creates the session
                                                                                          // model if it has not been made yet; the null checks
                                                                                          // skip the release when no mutex is held.
                                                                                          if ( SessionModel != null &&
                                                                                               SessionModel.Value.
                                                                                                   AtpMutex != null )
                                                                                          {
                                                                                              // Mutex.ReleaseMutex throws when the calling thread
                                                                                              // does not own the mutex; that is logged as a
                                                                                              // warning and the reference is still cleared below.
                                                                                              try
                                                                                              {
                                                                                                  SessionModel.Value.
                                                                                                      AtpMutex.
                                                                                                      ReleaseMutex();
                                                                                              }
                                                                                              catch ( Exception ex )
                                                                                              {
                                                                                                  _logger.Warn(
                                                                                                      MethodBase.
                                                                                                          GetCurrentMethod
                                                                                                          (),
                                                                                                      "AtpMutex wasn't NULL - and it's release threw",
                                                                                                      ex );
                                                                                              }
                                                                                              // Clearing the reference makes a repeated
                                                                                              // ApplicationExit message do nothing.
                                                                                              SessionModel.Value.
                                                                                                  AtpMutex = null;
                                                                                          }
                                                                                      }
                                                                                      catch ( Exception ex )
                                                                                      {
                                                                                          // The outer catch keeps any other failure here from
                                                                                          // reaching whoever sent the notification; it is only
                                                                                          // logged.
                                                                                          _logger.Error(
                                                                                              MethodBase.
                                                                                                  GetCurrentMethod(),
                                                                                              "AtpMutex code threw", ex );
                                                                                      }
                                                                                  }
                                                                              } );
        }

        /// <summary>
        /// Import SessionModel part
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModel { get; set; }

        public void Execute( Request<LoginRequest, LoginStatus> request )
        {
            Dictionary<String, Object> templateValues = new Dictionary<String, Object>();
            templateValues[ "ID" ] = request.RequestParams.ID;
            templateValues[ "PIN" ] = request.RequestParams.Pin;
            // The base Update call sends the request; ProcessLoginAsync handles a reply and
            // HandleLoginExceptionAsync a failed call, and each of them completes the request.
            base.Update( this._endpoints[ "LoginEndpoint" ], request, templateValues,
                         this.ProcessLoginAsync, this.HandleLoginExceptionAsync, "" );
        }

        /// <summary>
        /// Processes the login response and completes the request with the resulting login status.
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessLoginAsync( HttpServiceContext<LoginRequest, LoginStatus> asyncContext )
        {
            // Stays ConnectionFailure if anything throws before a status is chosen; for example, a
            // null XmlData makes Descendants throw, the catch logs it and the request completes
            // with ConnectionFailure.
            LoginStatus loginStatus = LoginStatus.ConnectionFailure;
            try
            {
                // Extract context information
                HttpWebResponse response = asyncContext.Context.WebResponse as HttpWebResponse;
                // The reply body arrives as parsed XML; the HTTP response is read only for its
                // cookies.
                XDocument documentOut = asyncContext.Context.XmlData;

                // SingleOrDefault throws if the reply holds more than one LoginResponse element,
                // which also ends in ConnectionFailure.
                XElement loginTag = documentOut.Descendants( "LoginResponse" ).SingleOrDefault();
                if ( loginTag != null )
                {
                    XAttribute statusAttribute = loginTag.Attribute( "status" );
                    if ( statusAttribute != null )
                    {
                        // A LoginResponse element marks a rejected login: status
                        // "INVALID_SSN_OR_PIN" gives InvalidSsnOrPin, "BLOCKED_RPP" or
                        // "BLOCKED_NORPP" gives PinLocked, and a missing attribute or any other
                        // value keeps ConnectionFailure.
                        switch ( statusAttribute.Value )
                        {
                            case "INVALID_SSN_OR_PIN":
                                loginStatus = LoginStatus.InvalidSsnOrPin;
                                break;

                            case "BLOCKED_RPP":
                            case "BLOCKED_NORPP":
                                loginStatus = LoginStatus.PinLocked;
                                break;
                        }
                    }
                }
                else
                {
                    // With no LoginResponse element the login may have worked, but the result
                    // starts as InvalidSsnOrPin and becomes Success only if both checks below
                    // pass.
                    loginStatus = LoginStatus.InvalidSsnOrPin;
                    // At least three cookies are needed; a reply with two cookies stays
                    // InvalidSsnOrPin and logs the not-enough-cookies error.
                    if ( response != null && response.Cookies != null && response.Cookies.Count > 2 )
                    {
                        //Test to see if 'atpconfiguration' element is around
                        XElement atpconfiguration = documentOut.Descendants( "atpconfiguration" ).SingleOrDefault();
                        if ( atpconfiguration != null )
                        {
                            // Config is merged before Success is set, so if ParseConfig throws,
                            // the status stays InvalidSsnOrPin and the catch logs the error,
                            // though dictionaries merged before the throw remain.
                            ParseConfig( documentOut );
                            loginStatus = LoginStatus.Success;
                        }
                        else
                        {
                            this._logger.Error( MethodBase.GetCurrentMethod(),
                                               "valid login, but XML returned missing expected tag?!" );
                        }
                    }
                    else
                    {
                        this._logger.Error( MethodBase.GetCurrentMethod(),
                                           "valid login, but not enough cookies?!" );
                    }
                }
            }
            catch ( Exception ex )
            {
                this._logger.Error( MethodBase.GetCurrentMethod(), "Error processing accounts response", ex );
            }
            finally
            {
                // The finally block completes the request once on every path, with whichever
                // status was reached.
                asyncContext.Request.InvokeComplete( loginStatus );
            }
        }

        /// <summary>
        /// Completes the login request with a connection failure.
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleLoginExceptionAsync( HttpServiceContext<LoginRequest, LoginStatus> asyncContext )
        {
            // Something went wrong prepare to fail
            this._logger.Error( MethodBase.GetCurrentMethod(), "Unable to login..." );
            // A failed call never reaches the reply parsing and always reports ConnectionFailure.
            asyncContext.Request.InvokeComplete( LoginStatus.ConnectionFailure );
        }

        /// <summary>
        /// Parses the configuration returned with the login response and stores its dictionaries.
        /// </summary>
        /// <param name="xmlData"></param>
        private void ParseConfig( XDocument xmlData )
        {
            // Parse the config info
            Dictionary<string, ConfigurationDictionary> dictionaries =
                _parser.ParseResponse( xmlData );
            // An empty parse result changes nothing here, and ProcessLoginAsync still reports
            // Success.
            foreach ( KeyValuePair<string, ConfigurationDictionary> dictionary in dictionaries )
            {
                // SetDictionary merges each dictionary key by key; keys and dictionaries the
                // response does not name are left as they were.
                _configuration.SetDictionary( dictionary.Key, dictionary.Value );
            }
        }
    }
}
