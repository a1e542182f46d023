using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Session Model contains all session information of MAUI; such as Track Id, server Date and Time, etc.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SessionModel : ObservableObject
    {
        // "L" is the only MAUI Product Code that the servers accept for ATP system.
        // This is to differentiate products that are installed on the same system. i.e. ATP, SOLVENOR
        public const string MauiProductCodeATP = "L";
        public const string MauiProductCodeSOLVENOR = "LT";
        private string _applicationLogLocation;
        private DateTime _lastActivityTime;
        private DateTime _lastCookieUpdate;
        private string _loginUrl;
        private IConfiguration _productConfig;
        private string _sessionName;
        private int _startTickCount;
        private bool _isCurrentSessionValid;
        private bool _isDialogOpened;
        private DateTime? _configTime;
        private bool? _isLoginWindowExpired;
        private bool _isOverride;
        private bool _isMarketDayOveride = true;

        [ImportingConstructor]
        public SessionModel(IConfiguration productConfig)
        {
            // The container is created before Reset so that no later step sees a null cookie
            // cache.
            CookieCache = new CookieContainer();
            BrowserCookies = new Dictionary<string, List<Cookie>>();

            // Reset runs before the config is stored; it clears ConfigTime and restarts the tick
            // baseline, so DratefenTime is null until ConfigTime is set.
            Reset();
            _productConfig = productConfig;
            ProductVersion = String.Empty;
            // In case we fail to retrieve the config, configure the default to EST with DST so that the application can continue to function.
            GMTTimeInfo = new GMTData(4, 5, DateTime.MinValue);

            if (_productConfig != null)
            {
                // When no config is given, _loginUrl stays null and IsLoginRedirectUrl always
                // returns false.
                ExtractLoginUrlFragment(_productConfig);
            }
        }

        /// <summary>
        /// Extracts the path portion of the configured login url (LoginEndpoint/url) by removing the
        /// configured domain (CookieFilterEx/proddomain, otherwise CookieFilterEx/domain).
        /// The resulting fragment is used to detect whether the server redirects a request to the login page.
        /// </summary>
        /// <param name="productConfig"></param>
        private void ExtractLoginUrlFragment(IConfiguration productConfig)
        {
            if (productConfig == null)
            {
                return;
            }

            ConfigurationDictionary loginConfig = productConfig.GetDictionary("LoginEndpoint");
            if (loginConfig != null)
            {
                string loginUrlFromConfig;
                loginConfig.TryGetValue("url", out loginUrlFromConfig); // signOnUrl
                if (!string.IsNullOrWhiteSpace(loginUrlFromConfig))
                {
                    ConfigurationDictionary cookieFilterConfig = productConfig.GetDictionary("CookieFilterEx");
                    if (cookieFilterConfig != null)
                    {
                        const string DomainKey = "domain";
                        const string ProdDomainKey = "proddomain";

                        string domain;
                        cookieFilterConfig.TryGetValue(DomainKey, out domain);

                        string prodDomain;
                        cookieFilterConfig.TryGetValue(ProdDomainKey, out prodDomain);
                        if (!string.IsNullOrWhiteSpace(prodDomain) || !string.IsNullOrWhiteSpace(domain))
                        {
                            // The production domain is tried first; the plain domain is a fallback
                            // used when prodDomain is blank or absent from the url.
                            var hasProdDomain = !string.IsNullOrWhiteSpace(prodDomain);
                            var domainIndex = hasProdDomain ? loginUrlFromConfig.IndexOf(prodDomain) : -1;
                            var domainGetLength = hasProdDomain ? prodDomain.Length : 0;
                            if (domainIndex < 0 && !string.IsNullOrWhiteSpace(domain))
                            {
                                domainIndex = loginUrlFromConfig.IndexOf(domain);
                                domainGetLength = domain.Length;
                            }

                            if (domainIndex >= 0 && loginUrlFromConfig.Length > domainIndex + domainGetLength)
                            {
                                _loginUrl = loginUrlFromConfig.Substring(domainIndex + domainGetLength);
                            }
                        }
                    }
                }
            }
        }

        public Dictionary<string, List<Cookie>> BrowserCookies
        {
            get; private set;
        }

        /// <summary>
        /// Gets the cookie cache.
        /// </summary>
        /// <value>The cookie cache.</value>
        public CookieContainer CookieCache { get; private set; }

        /// <summary>
        /// News Sever
        /// </summary>
        public string NewsServer { get; set; }

        /// <summary>
        /// Market Data Sever
        /// </summary>
        public string MarketDataServer { get; set; }

        /// <summary>
        /// Gets the configured server time.
        /// </summary>
        /// <value>The configured server time.</value>
        public DateTime? ConfigTime
        {
            get
            {
                return _configTime;
            }
            set
            {
                // Assigning the same value again neither moves the activity times nor restarts the
                // tick baseline.
                if (_configTime != value)
                {
                    _configTime = value;
                    if (value.HasValue)
                    {
                        LastCookieUpdate = value.Value;
                        LastActivityTime = value.Value;
                        // The tick baseline is taken together with ConfigTime so DratefenTime can
                        // add the elapsed milliseconds to the server time.
                        _startTickCount = Environment.TickCount;
                    }
                }
            }
        }

        public DateTime LastCookieUpdate
        {
            get { return _lastCookieUpdate; }
            private set
            {
                if (_lastCookieUpdate != value)
                {
                    _lastCookieUpdate = value;
                    RaisePropertyChanged("LastCookieUpdate");
                }
            }
        }

        public DateTime LastActivityTime
        {
            get { return _lastActivityTime; }
            private set
            {
                if (_lastActivityTime != value)
                {
                    _lastActivityTime = value;
                    RaisePropertyChanged("LastActivityTime");
                }
            }
        }

        public DateTime? DratefenTime
        {
            get
            {
                // The result is server time plus local elapsed time. If ConfigTime is 09:30:00 and
                // 1500 ms have passed, it returns 09:30:01.5.
                if (ConfigTime.HasValue)
                {
                    // Environment.TickCount wraps after about 24.8 days, so the subtraction is
                    // only meaningful within that span.
                    return ConfigTime.Value.Add(new TimeSpan(0, 0, 0, 0, // day, hour, minute, seconds
                        Environment.TickCount - _startTickCount));
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the product identifier.
        /// </summary>
        /// <value>The product id.</value>
        public ProductId ProductId { get; set; }
        /// <summary>
        /// Gets the product version.
        /// </summary>
        /// <value>The product version.</value>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Is it a market day?
        /// </summary>
        public bool IsMarketDay
        {
            get
            {
                // After OverrideMarketDay has been called, the override wins permanently; nothing
                // shown clears _isOverride.
                if (!_isOverride)
                {
                    // A null HolidayList makes every day a non-market day, not an ordinary
                    // weekday. Only holidays of type "F" close the market; "E" days still count as
                    // market days.
                    return
                        DratefenTime != null &&
                        DratefenTime.Value.DayOfWeek != DayOfWeek.Saturday &&
                        DratefenTime.Value.DayOfWeek != DayOfWeek.Sunday &&
                        HolidayList != null &&
                        !HolidayList.Any(holiday => holiday.Date == DratefenTime.Value.Date && "F".Equals(holiday.HolidayType));
                }
                else
                    return _isMarketDayOveride;
            }
        }

        public string MauiProductCode
        {
            // Any ProductId other than ActiveTrader maps to the SOLVENOR code.
            get { return ProductId == ProductId.ActiveTrader ? MauiProductCodeATP : MauiProductCodeSOLVENOR; }
        }

        /// <summary>
        /// User is inactive for amount of time and will cause certain action, e.g. time out logout window, perform relogin.
        /// </summary>
        public bool? IsLoginWindowExpired
        {
            get
            {
                return _isLoginWindowExpired;
            }
            set
            {
                _isLoginWindowExpired = value;
                RaisePropertyChanged("IsLoginWindowExpired");
            }
        }

        /// <summary>
        /// Represent the folderName + MauiLog.txt (mauiLog file fullName).
        /// Usefull to get the application log location in GUI.
        /// </summary>
        public string ApplicationLogLocation
        {
            get { return _applicationLogLocation; }
            set
            {
                _applicationLogLocation = value;
                RaisePropertyChanged("ApplicationLogLocation");
            }
        }

        public List<MarketHolidayInfo> HolidayList { get; set; }

        public GMTData GMTTimeInfo { get; set; }

        public DateTime UpdateCookieTime()
        {
            // While ConfigTime is unset, the last stored value is returned unchanged.
            if (DratefenTime != null)
            {
                LastCookieUpdate = DratefenTime.Value;
            }
            return LastCookieUpdate;
        }

        public DateTime UpdateLastActivityTime()
        {
            if (DratefenTime != null)
            {
                LastActivityTime = DratefenTime.Value;
            }
            return LastActivityTime;
        }

        public void Reset()
        {
            ConfigTime = null;
            _startTickCount = Environment.TickCount;
        }

        public void OverrideMarketDay(bool isMarketday)
        {
            _isOverride = true;
            _isMarketDayOveride = isMarketday;
        }

        /// <summary>
        /// get the status of early market close
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public bool IsEarlyMarketClose(DateTime? day = null)
        {
            if (day == null)
                day = DratefenTime;

            // Only type "E" marks an early close; the time of day on either side is ignored.
            return (day != null && HolidayList != null && HolidayList.Any(dt => dt.HolidayType == "E" && dt.Date.Date == day.Value.Date));
        }

        /// <summary>
        /// get the market close date time. If Today's holiday is full day, then it will return null. If Today's holiday is half day,
        /// it will return 13:00 today as market close datatime. Otherwise we will return 16:00 today as market close datetime.
        /// Holiday type can be full_Day,early_close or null
        /// </summary>
        /// <returns>market close date time</returns>
        public DateTime? GetMarketCloseDateTime(DateTime? marketCloseDateTime = null)
        {
            if (marketCloseDateTime == null)
                marketCloseDateTime = DratefenTime;

            // A null argument with no ConfigTime falls through IsTradingDay as false and yields
            // null.
            var isTradingDay = IsTradingDay(marketCloseDateTime);

            if (isTradingDay)
            {
                // The close time is 16:00, or 13:00 on an early-close day. It is local to the
                // server time in DratefenTime, with Kind Unspecified.
                marketCloseDateTime = (!IsEarlyMarketClose(marketCloseDateTime))
                    ? new DateTime(marketCloseDateTime.Value.Year, marketCloseDateTime.Value.Month, marketCloseDateTime.Value.Day, 16, 0, 0)
                    : new DateTime(marketCloseDateTime.Value.Year, marketCloseDateTime.Value.Month, marketCloseDateTime.Value.Day, 13, 0, 0);
            }
            else
            {
                marketCloseDateTime = null;
            }
            return marketCloseDateTime;
        }

        /// <summary>
        ///  get the value of isTradingDay, false on weekends and full day holidays
        /// </summary>
        /// <returns></returns>
        public bool IsTradingDay(DateTime? day)
        {
            // This repeats the IsMarketDay rule on the given day, but it ignores
            // OverrideMarketDay.
            return day != null && day.Value.DayOfWeek != DayOfWeek.Saturday && day.Value.DayOfWeek != DayOfWeek.Sunday && HolidayList != null && !HolidayList.Any(holiday => holiday.Date == day.Value.Date && "F".Equals(holiday.HolidayType));
        }

        /// <summary>
        /// Check the response to see if the server is trying to redirect us to a login page
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool IsLoginRedirectUrl(HttpWebResponse response)
        {
            // Both the configured login path and the AuthRedUrl query marker must be present in
            // the Location header; either one alone is not treated as a redirect.
            return !string.IsNullOrWhiteSpace(_loginUrl) && response != null && response.Headers["Location"] != null && response.Headers["Location"].Contains(_loginUrl) && response.Headers["Location"].Contains("?AuthRedUrl=");

        }

        /// <summary>
        /// Maui Process Mutex
        /// </summary>
        public Mutex AtpMutex { get; set; }
        public string AtpMutexName { get; set; }

        public string CurrentSessionName
        {
            get { return _sessionName; }
            set
            {
                _sessionName = value;
                RaisePropertyChanged("CurrentSessionName");
            }
        }

        public bool IsCurrentSessionValid
        {
            get { return _isCurrentSessionValid; }
            set
            {
                _isCurrentSessionValid = value;
                RaisePropertyChanged("IsCurrentSessionValid");
            }
        }

        public bool IsDialogOpened
        {
            get { return _isDialogOpened; }
            set
            {
                _isDialogOpened = value;
                RaisePropertyChanged("IsDialogOpened");
            }
        }
    }
}
