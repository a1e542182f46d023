/*
 * Keeps a trading session's cookies fresh and ends the session when it runs out. It watches
 * session data and preferences for property changes and reschedules from the inactivity limit and
 * the cookie lifetime. A one-shot timer sends an empty keep-alive request through Execute, and a
 * successful answer refreshes the cookie time, which schedules the next round. A kill timer and a
 * hard-limit expiry timer both post the session-expiry message through one guarded callback.
 * Initialize must run before any rescheduling, because it creates the timers; FinalizeService
 * detaches the handlers and stops them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Text;
using System.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Exported as one shared composition part, so the same instance serves both the keep-alive and
    /// the data-service initialization contracts.
    /// </summary>
    [Export(typeof(ISessionKeepAliveService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInitializeDataService))]
    public class SessionKeepAliveService : BaseHttpService, ISessionKeepAliveService, IService<object, ResponseWrapper<object>>, IInitializeDataService
    {
        /// <summary>
        /// Lead time in milliseconds by which a refresh is sent before the cookies run out.
        /// </summary>
        private const int estimatedRefreshTime = 60000;
        /// <summary>
        /// Used as minutes both for the "30 minutes" preference and for the cookie lifetime after
        /// each cookie update.
        /// </summary>
        private const int FebSecTimeout = 30;
        private const int TimerDelay = 1740000;    //29 minutes
        /// <summary>
        /// Counted from SessionData.ConfigTime in Initialize to set the hard limit.
        /// </summary>
        private const int FebSecHardTimeout = 10; // hour

        private ILog _logger;

        private Timer _sessionTimer;
        private Timer _sessionExpiryTimer;
        private Timer _sessionKillTimer;

        private int _sessionTimeout;

        /// <summary>
        /// Null until a concurrent-session message arrives; rescheduling on property changes
        /// happens only while this is true.
        /// </summary>
        private bool? _goodToGo;
        /// <summary>
        /// Keeps OnSessionExpiry, which both expiry timers share, from announcing more than once
        /// until initialization completes again.
        /// </summary>
        private bool _isReloginTriggered;

        [ImportingConstructor]
        public SessionKeepAliveService([Import] IConfiguration configuration,
                                        [Import] ILog logger, IGlobalPreferences preferencesData,
                                         SessionModel sessionData)
            : base(configuration, logger)
        {
            _logger = logger;
            SessionData = sessionData;
            PreferencesData = preferencesData;

            _goodToGo = null;
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject => {
                switch(subject) {
                    case ApplicationStateSubject.concurrentSessionDetectedMsg:
                        _goodToGo = true;

                        break;
                    case ApplicationStateSubject.sessionInitializationCompleteMsg:
                        // Only a value already set by an earlier message turns true here; a null
                        // state stays null.
                        if (_goodToGo != null)
                        {
                            _goodToGo = true;
                        }
                      
                        _isReloginTriggered = false;
                        break;
                    case ApplicationStateSubject.putOnHoldMsq:
                        _goodToGo = false;
                        break;
                }
            });
        }

        [Import]
        public Lazy<UserConfigurationModel> UserConfigModel
        {
            get;
            set;
        }
        public SessionModel SessionData
        {
            get;
            set;
        }

        public IGlobalPreferences PreferencesData
        {
            get;
            set;
        }

        #region Keep Alive timer
        /// <summary>
        /// Runs on a timer thread and sends a request with no payload; the result comes back
        /// through ProcessKeepAliveRequestAsync or HandleKeepAliveRequestExceptionAsync.
        /// </summary>
        private void OnSessionTimeout(object state)
        {
            _logger.Info(MethodBase.GetCurrentMethod(), "Request fresh cookies...");
            Request<object, ResponseWrapper<object>> request = new Request<object, ResponseWrapper<object>>(null, null);
            request.Invoke(this);
        }

        private void OnSessionExpiry(object state)
        {
            if(_isReloginTriggered){
                return;
            }
            _isReloginTriggered = true;
            _logger.Info(MethodBase.GetCurrentMethod(), "Session Expired. Prepare to logout");
            // Stops the keep-alive timer so no refresh is sent after expiry has been announced.
            _sessionTimer.Change(-1, -1);
            UISync.Post(() => MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.sessionExpiryMsg));
        }

        /// <summary>
        /// The flag is true when the preference itself changed; the session end is then not
        /// checked, and only the cookie time is looked at.
        /// </summary>
        private void SetSessionTimeout(bool isFromSessionTimeout = false)
        {
            try
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "From session timeout: " + isFromSessionTimeout);
               
                // A value matching none of these strings leaves _sessionTimeout as it was, which
                // is 0 before any match.
                if (PreferencesData.SessionTimeout.Equals("30 minutes"))
                {
                    _sessionTimeout = FebSecTimeout;
                }
                else if (PreferencesData.SessionTimeout.Equals("2 hours"))
                {
                    _sessionTimeout = 120;
                }
                else if (PreferencesData.SessionTimeout.Equals("4 hours"))
                {
                    _sessionTimeout = 240;
                }
                else if (PreferencesData.SessionTimeout.Equals("10 hours"))
                {
                    _sessionTimeout = 600;
                }

                TimeSpan ts;

                DateTime sessionExpiryTime = SessionData.LastActivityTime.AddMinutes(_sessionTimeout);

                // Minutes left before the inactivity limit, measured against DratefenTime, which
                // the log reports as the current time.
                ts = sessionExpiryTime.Subtract(SessionData.DratefenTime.Value);
                StringBuilder sb = new StringBuilder();

                sb.Append("Preference timeout: ");
                sb.Append(PreferencesData.SessionTimeout);
                sb.AppendLine();
                sb.Append("Current time: ");
                sb.Append(SessionData.DratefenTime.Value);
                sb.AppendLine();
                sb.Append("Last activity time: ");
                sb.Append(SessionData.LastActivityTime);
                sb.AppendLine();
                sb.Append("Session extended time: ");
                sb.Append(sessionExpiryTime);

                if (isFromSessionTimeout || ts.TotalMinutes > 0)
                {
                    DateTime cookieTime = SessionData.LastCookieUpdate.AddMinutes(FebSecTimeout);
                    ts = cookieTime.Subtract(SessionData.DratefenTime.Value);
                    sb.AppendLine();
                    sb.Append("Cookies expires in: ");
                    sb.Append(ts.TotalMinutes);
                    sb.Append(" minutes");

                    // Cookies already out of date start the kill timer with a due time of 0.
                    if (ts.TotalMinutes <= 0)
                    {
                        sb.AppendLine();
                        sb.Append("cookies expired. Logout now..");
                        _sessionKillTimer.Change(0, -1);
                    }
                    else
                    {
                        // A refresh is scheduled only if the cookies would run out before the
                        // session does; otherwise no timer is set and the next property change
                        // decides.
                        if (cookieTime < sessionExpiryTime)
                        {
                            if (ts.TotalMinutes < FebSecTimeout)
                            {
                                // immediately send callback
                                int trigger = Convert.ToInt32(ts.TotalMilliseconds);
                                if (trigger > estimatedRefreshTime)
                                {
                                    trigger = trigger - estimatedRefreshTime;
                                }
                                else
                                {
                                    trigger = 0;
                                }

                                _sessionTimer.Change(trigger, -1);
                            }
                            else
                            {
                                // enqueue actual delay
                                _sessionTimer.Change(TimerDelay, -1);
                            }
                        }
                        else
                        {
                            sb.AppendLine();
                            sb.Append("Cookies valid for now.");
                        }
                    }
                }
                else
                {
                    // The inactivity limit has passed, so the session is ended whatever the
                    // cookies' state.
                    sb.AppendLine();
                    sb.Append("cookies expired. Logout now..");
                    _sessionKillTimer.Change(0, -1);
                }

                _logger.Debug(MethodBase.GetCurrentMethod(), sb.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }
        #endregion

        private void Data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these three properties affect the schedule; other changes on either source are
            // ignored.
            if (e.PropertyName.Equals("LastActivityTime") || e.PropertyName.Equals("LastCookieUpdate") ||
                    e.PropertyName.Equals("SessionTimeout"))
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), e.PropertyName);
                if(_goodToGo != null && ((bool) _goodToGo)){
                    // Only a SessionTimeout change passes true, so a new preference bypasses the
                    // session-end check.
                    SetSessionTimeout("SessionTimeout".Equals(e.PropertyName));
                }
            }
        }

        public void Execute(Request<object, ResponseWrapper<object>> request)
        {
            // No extra parameters are sent; the endpoint is looked up by the fixed key.
            Dictionary<string, object> additionalParams = new Dictionary<string, object>();

            // Asynchronously invoke the Endpoint/Service.
            Update(_endpoints["SessionKeepAliveServiceEndpoint"], request, additionalParams,
                   ProcessKeepAliveRequestAsync,
                   HandleKeepAliveRequestExceptionAsync, "");

        }

        /// <summary>
        /// The answer carries fresh cookies: their time moves on, which schedules the next
        /// keep-alive.
        /// </summary>
        protected void ProcessKeepAliveRequestAsync(HttpServiceContext<object, ResponseWrapper<object>> asyncContext)
        {
            _logger.Info(MethodBase.GetCurrentMethod(), "Session Extended");
            SessionData.UpdateCookieTime();
        }

        protected void HandleKeepAliveRequestExceptionAsync(
        HttpServiceContext<object, ResponseWrapper<object>> asyncContext)
        {
            // Nothing is rescheduled here, so after a failure the next timer is set only by a
            // later property change.
            _logger.Error(MethodBase.GetCurrentMethod(), "Session extention failed..");
        }

        public void FinalizeService()
        {
            try
            {
                _logger.Info("Disposing session service");
                // Detaching first means no change arriving during teardown can restart the timers.
                SessionData.PropertyChanged -= Data_PropertyChanged;
                PreferencesData.PropertyChanged -= Data_PropertyChanged;
                if (_sessionExpiryTimer != null)
                {
                    _sessionExpiryTimer.Change(-1, -1);
                }

                if (_sessionTimer != null)
                {
                    _sessionTimer.Change(-1, -1);
                }

                // Reset runs after the handlers are gone, so any change it raises does not
                // reschedule.
                SessionData.Reset();
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }
        public bool Initialize(ConfigurationDictionary properties)
        {
            try
            {
                SessionData.PropertyChanged += Data_PropertyChanged;
                PreferencesData.PropertyChanged += Data_PropertyChanged;

                // Created disabled; SetSessionTimeout starts it with a due time of 0 when the
                // session or cookies have run out. Both exist before the expiry timer, which
                // can fire at once and stops _sessionTimer.
                _sessionKillTimer = new Timer(OnSessionExpiry, null, -1, -1);
                _sessionTimer = new Timer(OnSessionTimeout, null, -1, -1);

                // Hard limit: ten hours after ConfigTime, no matter how active the session is.
                DateTime lastKeepAliveTime = SessionData.ConfigTime.Value.AddHours(FebSecHardTimeout);
                TimeSpan diffTS = lastKeepAliveTime.Subtract(SessionData.DratefenTime.Value);
                // A limit already past is given a due time of 0, so expiry is announced at once.
                _sessionExpiryTimer = new Timer(OnSessionExpiry, null, Math.Max(0, Convert.ToInt32(diffTS.
                                                        TotalMilliseconds)), -1);
                _logger.Info(MethodBase.GetCurrentMethod(), "Hard end by: " + lastKeepAliveTime);

                SetSessionTimeout();
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }

            // True is returned even when setup threw; the error is only logged.
            return true;
        }
    }
}
