/*
 * Tracks which trading session (pre-market, market, after-market or closed) the session clock is
 * in, and raises a property change each time CurrentMarketTime is set. The hours come from one of
 * two sources. Normally they are parsed from the "Schedule" configuration onto the session date.
 * If every override value in "MarketTimeService" is present, the override times are used instead
 * and rebased to the session date on each refresh. GetMarketTimes runs on the start-sequence-end
 * message, on calendar state messages and when the midnight day-change timer fires; it rebuilds
 * the ranges, recomputes the state and arms the next session timer. Each session timer callback
 * recomputes the state and arms the timer for the following boundary, so the timers chain until
 * the after-market close.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Threading;

    using Tellevex.Kali.Common;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.Common.Util;

    using Microsoft.MessageSubject;

    /// <summary>
    /// MEF shares one instance per container, so every importer sees the same CurrentMarketTime and
    /// the same timers.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MarketTimeHelper : ObservableObject, IDisposable
    {
        #region Attributes

        protected SessionModel _sessionModel;
        private ILog _logger;
        /// <summary>
        /// Holds Market until the first recalculation replaces it.
        /// </summary>
        protected MarketTimes _currentMarketTime = MarketTimes.Market;
        /// <summary>
        /// Period passed to both timers: after its first firing a timer repeats every 24 hours
        /// until it is replaced or disposed.
        /// </summary>
        private TimeSpan _intervalTime = new TimeSpan(24, 0, 0);

        private bool _disposed;

        /// <summary>
        /// _marketClosedHours runs from the post-market close to the next day's pre-market open and
        /// is built by SetMarketCloseTime.
        /// </summary>
        protected MarketTimeRange _preMarketHours, _marketHours, _postMarketHours, _marketClosedHours;

        /// <summary>
        /// Expected keys are PreOpen, PreClose, MarketOpen, MarketClose, PostOpen and PostClose,
        /// each holding a time string.
        /// </summary>
        private Dictionary<string, object> _scheduleConfig = null;
        private IConfiguration _config;
        /// <summary>
        /// Set only when all override values were found; while true, the schedule configuration is
        /// not read again.
        /// </summary>
        private bool _isOverride = false;

        /// <summary>
        /// Fires at the next midnight of the session clock; each replacement disposes the previous
        /// instance first.
        /// </summary>
        private Timer _daySwitchTimer;
        /// <summary>
        /// Fires at the next session boundary and carries that boundary as its state object.
        /// </summary>
        private Timer _marketTimeTimer;
        #endregion

        [ImportingConstructor]
        public MarketTimeHelper(IConfiguration productConfig)
        {
            this._config = productConfig;
            var configScheduleDictionary = _config.GetDictionary("Schedule");
            _scheduleConfig = new Dictionary<string, object>();
            configScheduleDictionary.CopyTo(_scheduleConfig);

            // Initialize is virtual and called from the constructor, so an override runs before
            // any derived constructor body.
            this.Initialize();
        }

        protected virtual void Initialize()
        {
            _sessionModel = ClassFactory.CreateInstance<SessionModel>();
            _logger = ClassFactory.CreateInstance<ILog>();

            // Hours and timers are first built when the start sequence ends.
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
            {
                if (subject.Equals(ApplicationStateSubject.StartSequenceEnd))
                {
                    this.GetMarketTimes();
                }
            });
            // Runs synchronously here and reads DratefenTime.Value, so the session model must
            // already have a time.
            GetOverrideMarketTimeData();

            MessagingService<CalendarStateSubject>.Instance.Subscribe(subject =>
            {
                // Calendar-triggered refreshes on this instance are serialized with each other.
                lock (this)
                {
                    // A null subject or a null State is ignored.
                    if ((subject != null) && (subject.State != null))
                    {
                        GetMarketTimes();
                    }
                }
            });
        }

        /// <summary>
        /// CurrentMarketTime: This is the current market time.
        /// </summary>
        public MarketTimes CurrentMarketTime
        {
            get
            {
                return _currentMarketTime;
            }

            set
            {
                _currentMarketTime = value;
                // The notification is raised on every set, even when the value is unchanged.
                this.RaisePropertyChanged("CurrentMarketTime");
            }
        }

        /// <summary>
        /// Only the time of day is compared, and each range is half-open [Open, Close). Pre-market
        /// is checked first, then market, then post-market, so on overlap the first match wins. For
        /// example, with pre-market 04:00–09:30 and market 09:30–16:00, 09:30 gives Market. A null
        /// time gives Closed; the three ranges must be non-null.
        /// </summary>
        protected MarketTimes CalculateCurrentMarketTime(DateTime? dratefenTime)
        {
            MarketTimes state = MarketTimes.Closed;

            if (dratefenTime != null)
            {
                if (dratefenTime.Value.TimeOfDay >= this._preMarketHours.Open.Value.TimeOfDay && dratefenTime.Value.TimeOfDay < this._preMarketHours.Close.Value.TimeOfDay)
                {
                    state = MarketTimes.PreMarket;
                }
                else if (dratefenTime.Value.TimeOfDay >= this._marketHours.Open.Value.TimeOfDay && dratefenTime.Value.TimeOfDay < this._marketHours.Close.Value.TimeOfDay)
                {
                    state = MarketTimes.Market;
                }
                else if (dratefenTime.Value.TimeOfDay >= this._postMarketHours.Open.Value.TimeOfDay && dratefenTime.Value.TimeOfDay < this._postMarketHours.Close.Value.TimeOfDay)
                {
                    state = MarketTimes.AfterMarket;
                }
                else
                {
                    state = MarketTimes.Closed;
                }
            }

            return state;
        }


        /// <summary>
        /// Arms the timer for the boundary that follows the current state. A Closed state later
        /// than pre-open arms nothing, so the next day's timers come from the day-change path.
        /// Exceptions, such as those from null ranges, are logged.
        /// </summary>
        protected void InitializeMarketTimers()
        {
            try
            {

                switch (this.CurrentMarketTime)
                {
                    case MarketTimes.Closed:
                        // This compares full date and time; if DratefenTime is null the lifted
                        // comparison is false and no timer is armed.
                        if ((this._sessionModel.DratefenTime < this._preMarketHours.Open))
                        {
                            this.SetMarketTimer(this._preMarketHours, MarketTimerStates.PreMarket);
                        }
                        break;
                    case MarketTimes.PreMarket:
                        this.SetMarketTimer(this._marketHours, MarketTimerStates.Market);
                        break;
                    case MarketTimes.Market:
                        this.SetMarketTimer(this._postMarketHours, MarketTimerStates.AfterMarket);
                        break;
                    case MarketTimes.AfterMarket:
                        this.SetMarketTimer(this._marketClosedHours, MarketTimerStates.EODClosed);
                        break;
                }

            }
            catch (Exception e)
            {
                _logger.Error("Error Initializing Market Timers", e);
            }
        }

        /// <summary>
        /// Disposing the old timer first keeps only one session timer pending.
        /// </summary>
        private void SetMarketTimer(MarketTimeRange range, MarketTimerStates state)
        {
            TimeSpan delay = this.CalculateTimerDelay(range);
            if (this._marketTimeTimer != null)
            {
                this._marketTimeTimer.Dispose();
            }
            this._marketTimeTimer = new Timer(HandleTimerCallBack, state, delay, _intervalTime);
        }

        protected void InitializeDayChangeTimer()
        {
            try
            {
                // 23:59:59 plus one second is the next midnight; for example, a session time of
                // 22:15:00 gives a delay of 1:45:00.
                DateTime next_day = new DateTime(this._sessionModel.DratefenTime.Value.Year, this._sessionModel.DratefenTime.Value.Month, this._sessionModel.DratefenTime.Value.Day, 23, 59, 59).AddSeconds(1);
                TimeSpan daychange_delay = next_day - this._sessionModel.DratefenTime.Value;

                if (this._daySwitchTimer != null)
                {
                    this._daySwitchTimer.Dispose();
                }
                this._daySwitchTimer = new Timer(HandleTimerCallBack, MarketTimerStates.DayChange, daychange_delay, _intervalTime);
            }
            catch (Exception e)
            {
                _logger.Error("Error Initializing Day Change Timers", e);
            }
        }

        /// <summary>
        /// If Open's time of day is later than now, the delay is Open − now; otherwise it is Open
        /// plus one day − now. For example, with Open at 09:30 on the session date and now at
        /// 17:00, the delay is 16:30:00. The subtraction uses full DateTime values, so Open's date
        /// matters.
        /// </summary>
        private TimeSpan CalculateTimerDelay(MarketTimeRange marketRange)
        {
            TimeSpan delay_time;

            // An equal time of day falls into the next-day branch.
            if (marketRange.Open.Value.TimeOfDay > this._sessionModel.DratefenTime.Value.TimeOfDay)
            {
                delay_time = (TimeSpan)(marketRange.Open.Value - this._sessionModel.DratefenTime.Value);
            }
            else
            {
                delay_time = (TimeSpan)(marketRange.Open.Value.AddDays(1) - this._sessionModel.DratefenTime.Value);
            }

            return delay_time;

        }


        /// <summary>
        /// HandleTimerCallBack
        /// </summary>
        private void HandleTimerCallBack(Object state)
        {
            MarketTimerStates timer = (MarketTimerStates)state;

            if (this._sessionModel.DratefenTime != null)
            {
                this._logger.Debug(string.Format("MarketTimeHelper: The {0} timer fired at {1}", timer.ToString(), this._sessionModel.DratefenTime.Value.ToString()));
            }
            
            // The four session states recompute and chain the next timer. EODClosed recomputes and
            // stops the session timer. DayChange reloads all hours.
            switch (timer)
            {
                case MarketTimerStates.Closed:
                case MarketTimerStates.PreMarket:
                case MarketTimerStates.Market:
                case MarketTimerStates.AfterMarket:
                    this.CurrentMarketTime = this.CalculateCurrentMarketTime(this._sessionModel.DratefenTime);
                    this.InitializeMarketTimers();
                    break;
                case MarketTimerStates.EODClosed:
                    this.CurrentMarketTime = this.CalculateCurrentMarketTime(this._sessionModel.DratefenTime);
                    // Disposing inside the callback stops the 24-hour repeat until the day-change
                    // path arms a new timer.
                    this._marketTimeTimer.Dispose();
                    break;
                case MarketTimerStates.DayChange:
                    this.GetMarketTimes();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Sets the calculated after market close time to the Date of the open for the next business day.
        /// </summary>
        private void SetMarketCloseTime()
        {
            // For example, a post-market close of 20:00 and a pre-open of 04:00 give a range from
            // 20:00 to 04:00 the next day; only its Open is used, as the EODClosed boundary.
            DateTime close = this._postMarketHours.Close.Value;
            DateTime open = this._preMarketHours.Open.Value.AddDays(1);
            this._marketClosedHours = new MarketTimeRange(close, open);
        }

        /// <summary>
        /// GetMarketTimes: This method gets the market times.
        /// </summary>
        private void GetMarketTimes()
        {
            // Re-armed on every call, whatever triggered it, so one day-change timer stays
            // pending.
            this.InitializeDayChangeTimer();
            if (!this._isOverride)
            {
                // Cleared first so that a non-market day or a failed parse leaves the ranges null.
                this._preMarketHours = null;
                this._marketHours = null;
                this._postMarketHours = null;

                // On a non-market day the state becomes Closed and no session timer is armed.
                if (this._sessionModel.IsMarketDay)
                {
                    try
                    {
                        // A missing key throws and is logged in the catch below; an unparsable
                        // time becomes DateTime.MinValue.
                        this._preMarketHours = new MarketTimeRange(this.ParseDateTime(this._scheduleConfig["PreOpen"].ToString()), this.ParseDateTime(this._scheduleConfig["PreClose"].ToString()));
                        this._marketHours = new MarketTimeRange(this.ParseDateTime(this._scheduleConfig["MarketOpen"].ToString()), this.ParseDateTime(this._scheduleConfig["MarketClose"].ToString()));
                        this._postMarketHours = new MarketTimeRange(this.ParseDateTime(this._scheduleConfig["PostOpen"].ToString()), this.ParseDateTime(this._scheduleConfig["PostClose"].ToString()));
                        this.SetMarketCloseTime();
                        this.CurrentMarketTime = CalculateCurrentMarketTime(this._sessionModel.DratefenTime);
                        this.InitializeMarketTimers();
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error("Unable to get Market Times from configuration", ex);
                    }
                }
                else
                {
                    this.CurrentMarketTime = MarketTimes.Closed;
                }
            }
            else
            {
                // Keeps each override's time of day but moves it onto the current session date, so
                // the ranges follow day changes.
                this._preMarketHours = this.RebaseToSessionDate(this._preMarketHours);
                this._marketHours = this.RebaseToSessionDate(this._marketHours);
                this._postMarketHours = this.RebaseToSessionDate(this._postMarketHours);
                this.SetMarketCloseTime();
                this.CurrentMarketTime = CalculateCurrentMarketTime(this._sessionModel.DratefenTime);
                this.InitializeMarketTimers();
            }
        }

        /// <summary>
        /// Parse the time 
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private DateTime ParseDateTime(string time)
        {
            // For example, "09:30" becomes the session's short date followed by " 09:30";
            // formatting and parsing both use the current culture.
            string fullDateTime = string.Format("{0} {1}", this._sessionModel.DratefenTime.Value.ToShortDateString(), time);
            DateTime returnVal = default(DateTime);
            if (!DateTime.TryParse(fullDateTime, out returnVal))
            {
                // MinValue has a time of day of 00:00, so a bad entry acts as a midnight boundary.
                returnVal = DateTime.MinValue;
            }
            return returnVal;
        }

        /// <summary>
        /// The date part of the range is discarded: an 09:30 open on any earlier date becomes 09:30
        /// on the session date.
        /// </summary>
        private MarketTimeRange RebaseToSessionDate(MarketTimeRange range)
        {
            DateTime date = this._sessionModel.DratefenTime.Value.Date;
            return new MarketTimeRange(date + range.Open.Value.TimeOfDay, date + range.Close.Value.TimeOfDay);
        }

        /// <summary>
        /// Loads the Market Time Data from the Override data found in the configuration file.
        /// </summary>
        private void GetOverrideMarketTimeData()
        {
            // The override applies only if all six times and both flags are present; a partial set
            // leaves _isOverride false.
            DateTime? marketStart = null;
            DateTime? marketEnd = null;
            DateTime? preMarketStart = null;
            DateTime? preMarketEnd = null;
            DateTime? postMarketStart = null;
            DateTime? postMarketEnd = null;
            string isBusinessDay, isBankHoliday;
            var extraSettings = _config.GetDictionary("MarketTimeService");
            string settingValue = string.Empty;
            extraSettings.TryGetValue("IsBusinessDay", out isBusinessDay);
            extraSettings.TryGetValue("IsBankHoliday", out isBankHoliday);

            // This value is overwritten by each TryParse. A parsed time string with no date takes
            // the current system date, and RebaseToSessionDate later moves it onto the session
            // date.
            DateTime sessionTime = new DateTime(this._sessionModel.DratefenTime.Value.Year, this._sessionModel.DratefenTime.Value.Month, this._sessionModel.DratefenTime.Value.Day);

            extraSettings.TryGetValue<string>("premarketstarttime", out settingValue);
            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                // On a failed parse, TryParse sets sessionTime to DateTime.MinValue, and that
                // value is still assigned.
                DateTime.TryParse(settingValue, out sessionTime);
                preMarketStart = sessionTime;
            }
            extraSettings.TryGetValue<string>("premarketendtime", out settingValue);
            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                DateTime.TryParse(settingValue, out sessionTime);
                preMarketEnd = sessionTime;
            }
            extraSettings.TryGetValue<string>("marketstarttime", out settingValue);
            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                DateTime.TryParse(settingValue, out sessionTime);
                marketStart = sessionTime;
            }
            extraSettings.TryGetValue<string>("marketendtime", out settingValue);
            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                DateTime.TryParse(settingValue, out sessionTime);
                marketEnd = sessionTime;
            }
            extraSettings.TryGetValue<string>("postmarketstarttime", out settingValue);
            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                DateTime.TryParse(settingValue, out sessionTime);
                postMarketStart = sessionTime;
            }
            extraSettings.TryGetValue<string>("postmarketendtime", out settingValue);
            if (!string.IsNullOrWhiteSpace(settingValue))
            {
                DateTime.TryParse(settingValue, out sessionTime);
                postMarketEnd = sessionTime;
            }

            if ( marketEnd != null && marketStart != null && postMarketEnd != null && postMarketStart != null && preMarketEnd != null
                && preMarketStart != null && !string.IsNullOrWhiteSpace(isBankHoliday) && !string.IsNullOrWhiteSpace(isBusinessDay))
            {
                // The comparison is case-sensitive: it is a business day only if IsBusinessDay is
                // exactly "true" and IsBankHoliday is exactly "false", so "True" counts as a
                // non-market day.
                bool businessDay = isBusinessDay.Equals("true");
                businessDay = businessDay && isBankHoliday.Equals("false");

                // The override branch of GetMarketTimes does not check IsMarketDay; the flag
                // reaches the session model only through this call.
                this._sessionModel.OverrideMarketDay(businessDay);

                this._preMarketHours = new MarketTimeRange(preMarketStart, preMarketEnd);
                this._marketHours = new MarketTimeRange(marketStart, marketEnd);
                this._postMarketHours = new MarketTimeRange(postMarketStart, postMarketEnd);
                this._isOverride = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// After the first call the ranges are null and the timers are disposed; later calls only
        /// set the flag again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    this._marketClosedHours = null;
                    this._marketHours = null;
                    this._preMarketHours = null;
                    this._postMarketHours = null;
                    if (this._daySwitchTimer != null)
                    {
                        _daySwitchTimer.Dispose();
                    }

                    if (this._marketTimeTimer != null)
                    {
                        _marketTimeTimer.Dispose();
                    }
                }
            }

            this._disposed = true;
        }
    }
}
