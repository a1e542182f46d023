/*
 * Decides, from the session's DratefenTime clock and the market state held by a MarketTimeHelper,
 * whether short sales, market orders, on-open and on-close orders and a given route are allowed
 * right now, and publishes timed notifications once a day. Initialize creates the collaborators
 * and subscribes to the helper's changes. It then builds five fixed time windows for one day and
 * starts three timers whose first delays are worked out from those windows, so the windows must
 * exist before the timers. Per-marketplace windows sit in MarketOrderTimes and ShortOrderTimes,
 * which start empty and are replaced through their setters. Dispose stops the timers and removes
 * the subscription.
 */
using System;
using System.Collections.Generic;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using System.Threading;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Services;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Inherits RaisePropertyChanged from ObservableObject, which it uses to pass on
    /// CurrentMarketTime changes from the wrapped helper.
    /// </summary>
    public class DTMarketTimeHelper: ObservableObject, IDisposable
    {
        protected SessionModel _sessionModel;
        protected MarketTimes _currentMarketTime;
        /// <summary>
        /// Keyed by MarketplaceData.Marketplace; a marketplace whose Open equals its Close is
        /// treated as having no window of its own.
        /// </summary>
        protected Dictionary<string, MarketTimeRange> _marketOrderTimes;
        protected Dictionary<string, MarketTimeRange> _shortOrderTimes;
        protected MarketTimeHelper _marketTimeHelper;
        ILog _logger;
        bool _disposed;

        /// <summary>
        /// Kept in fields so Dispose can stop them; a System.Threading.Timer with no live reference
        /// can be garbage-collected and stop firing.
        /// </summary>
        private Timer  _oc915HourTimer;
        private Timer _oc345HourTimer;
        private Timer _oc415HourTimer;

        /// <summary>
        /// All five windows carry the date of the moment they were built; the availability checks
        /// compare only TimeOfDay, while CalculateTimerDelay uses the full DateTime.
        /// </summary>
        protected MarketTimeRange _oc7amTimes;
        protected MarketTimeRange _oc915amTimes;
        protected MarketTimeRange _oc930amTimes;
        protected MarketTimeRange _oc345pmTimes;
        protected MarketTimeRange _oc415pmTimes;

        public DTMarketTimeHelper()
        {
            // Initialize is virtual and runs from the base constructor, so an override in a
            // subclass runs before that subclass's own constructor body.
            Initialize();
        }
        protected virtual void Initialize()
        {
            _sessionModel = ClassFactory.CreateInstance<SessionModel>();
            _marketTimeHelper = ClassFactory.CreateInstance<MarketTimeHelper>();
            _marketOrderTimes = new Dictionary<string, MarketTimeRange>();
            _shortOrderTimes = new Dictionary<string, MarketTimeRange>();
            _logger = ClassFactory.CreateInstance<ILog>();
            _marketTimeHelper.PropertyChanged += new PropertyChangedEventHandler(_marketTimeHelper_PropertyChanged);

            // Ranges must be built first: InitializeMarketTimers reads _oc915amTimes,
            // _oc345pmTimes and _oc415pmTimes, and with those still null the timers would not be
            // created.
            InitializeMarketRanges();
            InitializeMarketTimers();
        }

        public MarketTimes CurrentMarketTime
        {
            get
            {
                // Reads straight through to the helper each time rather than from a stored copy.
                return _marketTimeHelper.CurrentMarketTime;
            }
        }

        public bool IsSellShortPreMarketTime
        {
           get
           {
               if (_marketTimeHelper.CurrentMarketTime == MarketTimes.PRE_MARKET)
               {
                   if (_sessionModel.DratefenTime != null)
                   {
                       // Both bounds are inclusive, so 7:00:00 and 8:00:00 both count, while
                       // 8:00:01 does not; outside PRE_MARKET the answer is always false.
                       if ((_sessionModel.DratefenTime.Value.TimeOfDay >= new TimeSpan(7, 0, 0)) && (_sessionModel.DratefenTime.Value.TimeOfDay <= new TimeSpan(8, 0, 0)))
                       {
                           return true;
                       }
                   }
               }

               return false;
           }
        }
        
        public Dictionary<string, MarketTimeRange> MarketOrderTimes
        {
            get
            {
                return _marketOrderTimes;
            }
            set
            {
                _marketOrderTimes = value;
            }
        }

        public Dictionary<string, MarketTimeRange> ShortOrderTimes
        {
            get
            {
                return _shortOrderTimes;
            }
            set
            {
                _shortOrderTimes = value;
            }
        }

        private void _marketTimeHelper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names from the helper are ignored; this one is raised again under the
            // same name so that bindings to this object refresh.
            if (e.PropertyName == "CurrentMarketTime")
            {
                RaisePropertyChanged("CurrentMarketTime");

                if (_sessionModel.DratefenTime != null)
                {
                    _logger.Debug(string.Format("DTMarketTimeHelper: The Current Market Time is {0} - {1}",
                        this.CurrentMarketTime.ToString(),
                        _sessionModel.DratefenTime.Value.ToString()
                        ));
                }
            }
        }

        public bool IsSellShortAvailable(MarketplaceData market)
        {
            // Starts as true, so a null market, or one missing from _shortOrderTimes, is allowed
            // whenever the pre-market block does not apply.
            bool returnValue = true;
            
            // pre-market
            if (IsSellShortPreMarketTime)
            {
                returnValue = false;
            }
            //other times 
            else if (market != null && _shortOrderTimes.ContainsKey(market.Marketplace))
            {
                DateTime open, close;

                // Assumes both ends of a configured range have values.
                open = _shortOrderTimes[market.Marketplace].Open.Value;
                close = _shortOrderTimes[market.Marketplace].Close.Value;

 
                if (_sessionModel.DratefenTime != null)
                {
                    // Equal open and close means no short window, so shorting is refused; a
                    // missing session clock is refused as well.
                    if (open != close)
                    {
                        //test for the hours of house route
                        if (_sessionModel.DratefenTime.Value.TimeOfDay > open.TimeOfDay
                            && _sessionModel.DratefenTime.Value.TimeOfDay <= close.TimeOfDay)
                        {
                            returnValue = true;
                        }
                        else
                        {
                            returnValue = false;
                        }
                    }
                    else
                    {
                        returnValue = false;
                    }
                }
                else
                {
                    returnValue = false;
                }
            }
            return returnValue;
           
        }


        public bool AreMarketOrdersAccepted(MarketplaceData market)
        {
            bool returnVal = false;

            // POST_MARKET refuses every market order whatever the marketplace windows say.
            if (CurrentMarketTime != MarketTimes.POST_MARKET)
            {
                if (market != null && _marketOrderTimes.ContainsKey(market.Marketplace))
                {
                    DateTime open, close;

                    open = _marketOrderTimes[market.Marketplace].Open.Value;
                    close = _marketOrderTimes[market.Marketplace].Close.Value;

                    // A marketplace with a real window is judged only by the clock, in the range
                    // (open, close], so it can accept orders in PRE_MARKET; without a session
                    // clock the result stays false.
                    if (open != close)
                    {
                        if (_sessionModel.DratefenTime != null)
                        {
                            //test for the hours of house route
                            if (_sessionModel.DratefenTime.Value.TimeOfDay > open.TimeOfDay
                                && _sessionModel.DratefenTime.Value.TimeOfDay <= close.TimeOfDay)
                            {
                                returnVal = true;
                            }
                        }
                        else
                        {
                            returnVal = false;
                        }
                    }
                    //test for non house routes
                    else if (CurrentMarketTime == MarketTimes.INTRA_DAY)
                    {
                        returnVal = true;
                    }
                }
                else if (CurrentMarketTime == MarketTimes.INTRA_DAY)
                {
                    returnVal = true;
                }
                else if (CurrentMarketTime == MarketTimes.PRE_MARKET && market == null)
                {
                    //Just enable the submit button so then we can finish the validation
                    returnVal = true;
                }
            }

            return returnVal;
        }

        #region On Open Availability

        /// <summary>
        /// True for a clock in (7:00, 9:28] or (16:15, 20:00]; for example 9:29 gives false and
        /// 16:15:01 gives true. Without a session clock it returns false.
        /// </summary>
        public bool IsOnOpenAvailable()
        {
            bool open = false;
            if (_sessionModel.DratefenTime != null)
            {
                if (_sessionModel.DratefenTime.Value.TimeOfDay > _oc7amTimes.Open.Value.TimeOfDay &&
                    _sessionModel.DratefenTime.Value.TimeOfDay <= _oc7amTimes.Close.Value.TimeOfDay)
                {
                    open = true;
                }

                else if (_sessionModel.DratefenTime.Value.TimeOfDay > _oc415pmTimes.Open.Value.TimeOfDay
                    && _sessionModel.DratefenTime.Value.TimeOfDay <= _oc415pmTimes.Close.Value.TimeOfDay)
                {
                    open = true;
                }
            }
            return open;
        }

        /// <summary>
        /// True only for a clock in (9:30, 15:45]; exactly 9:30:00 gives false and exactly 15:45:00
        /// gives true.
        /// </summary>
        public bool IsOnCloseAvailable()
        {
            bool close = false;
            if (_sessionModel.DratefenTime != null)
            {

                if (_sessionModel.DratefenTime.Value.TimeOfDay > _oc930amTimes.Open.Value.TimeOfDay &&
                    _sessionModel.DratefenTime.Value.TimeOfDay <= _oc930amTimes.Close.Value.TimeOfDay)
                {
                    close = true;
                }
            }
            return close;
        }

        #endregion

        

        private void InitializeMarketRanges()
        {
            // Falls back to local DateTime.Now when the session has no clock yet; each window
            // takes that moment's year, month and day.
            DateTime currentTime = (_sessionModel.DratefenTime != null) ? _sessionModel.DratefenTime.Value : DateTime.Now;

            _oc7amTimes = new MarketTimeRange(new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 7, 0, 0),
                                                            new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 9, 28, 0));

            _oc915amTimes = new MarketTimeRange(new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 9, 15, 0),
                                                            new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 9, 30, 0));

            _oc930amTimes = new MarketTimeRange(new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 9, 30, 0),
                                                            new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 15, 45, 0));

            // The Open values of _oc915amTimes, _oc345pmTimes and _oc415pmTimes set when the three
            // timers first fire.
            _oc345pmTimes = new MarketTimeRange(new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 15, 45, 0),
                                                            new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 16, 15, 0));

            _oc415pmTimes = new MarketTimeRange(new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 16, 15, 0),
                                                            new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, 20, 0, 0));
        }
        
        protected void InitializeMarketTimers()
        {
            try
            {
                // A 24-hour period makes each timer fire again at about the same time of day after
                // its first tick.
                var frequency = new TimeSpan(24, 0, 0);

                var oc9HourTimerDelay = CalculateTimerDelay(_oc915amTimes);
                _oc915HourTimer = new Timer(new TimerCallback(HandleTimerCallBack), DTMarketTimerStates.OC915, oc9HourTimerDelay, frequency);

                var oc3HourTimerDelay = CalculateTimerDelay(_oc345pmTimes);
                _oc345HourTimer = new Timer(new TimerCallback(HandleTimerCallBack), DTMarketTimerStates.OC345, oc3HourTimerDelay, frequency);

                var oc4HourTimerDelay = CalculateTimerDelay(_oc415pmTimes);
                _oc415HourTimer = new Timer(new TimerCallback(HandleTimerCallBack), DTMarketTimerStates.OC415, oc4HourTimerDelay, frequency);
            }
            catch (Exception ex)
            {
                _logger.Error("Error Initializing Market Timers", ex);
            }
        }

        /// <summary>
        /// Returns the time until the range's next Open. With Open at 9:15 and now at 8:00 the
        /// delay is 1h15m; with now at 10:00 it is Open plus one day minus now, 23h15m; with now
        /// exactly at 9:15 it is a full 24 hours.
        /// </summary>
        private TimeSpan CalculateTimerDelay(MarketTimeRange marketRange)
        {
            TimeSpan timerDelay;
            DateTime now = (_sessionModel.DratefenTime != null) ? _sessionModel.DratefenTime.Value : DateTime.Now;

            if (marketRange.Open.Value.TimeOfDay > now.TimeOfDay)
            {
                timerDelay = marketRange.Open.Value - now;
            }
            else
            {
                timerDelay = marketRange.Open.Value.AddDays(1) - now;
            }

            return timerDelay;
        }
 
        /// <summary>
        /// System.Threading.Timer runs this on a thread-pool thread, so observers of
        /// DTMarketTimeChangedSubject are notified on that thread, not the UI thread.
        /// </summary>
        private void HandleTimerCallBack(object state)
        {
           
            // The state is the DTMarketTimerStates value given to that timer when it was created,
            // which tells observers which time was reached.
            DTMarketTimerStates msg = (DTMarketTimerStates)state;

            MessagingService<DTMarketTimeChangedSubject>.Instance.NotifyObservers(new DTMarketTimeChangedSubject(msg));
            
        }

        /// <summary>
        /// Unlike the other checks, this compares full DateTime values, date included, and both
        /// ends are exclusive: a clock equal to OpenTime or CloseTime gives false. A null route or
        /// a missing clock also gives false.
        /// </summary>
        public bool IsRouteAvailable(MarketplaceData md)
        {
            bool isOpen = false;

            if (md != null)
            {
                if (_sessionModel.DratefenTime != null)
                {
                    if (md.OpenTime < _sessionModel.DratefenTime.Value)
                    {
                        if (_sessionModel.DratefenTime.Value < md.CloseTime)
                        {
                            isOpen = true;
                        }
                    }
                }
            }
            return isOpen;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does any work. Afterwards the dictionaries, ranges and helper are
        /// null, so the availability members must not be called after Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!(_disposed))
            {
                if (disposing)
                {
                    if (_oc345HourTimer != null)
                        _oc345HourTimer.Dispose();

                    if (_oc915HourTimer != null)
                        _oc915HourTimer.Dispose();

                    if (_oc415HourTimer != null)
                        _oc415HourTimer.Dispose();

        
                    _oc345pmTimes = null;
                    _oc415pmTimes = null;
                    _oc7amTimes = null;
                    _oc915amTimes = null;
                    _oc930amTimes = null;
                    _marketOrderTimes = null;
                    _shortOrderTimes = null;
                    // Removing a newly built delegate works because delegates compare equal when
                    // their target and method match.
                    _marketTimeHelper.PropertyChanged -= new PropertyChangedEventHandler(_marketTimeHelper_PropertyChanged);
                    _marketTimeHelper = null;

                }
            }
            // Set outside the disposing branch so that a call with false also marks the object as
            // disposed.
            _disposed = true;
        }

        #endregion
    }
}
