/*
 * Holds one security's market quote as a WPF-bindable object: prices, sizes, dates, market-breadth
 * counts, option Greeks and volatility figures, plus display strings and percentages computed from
 * them. Setters write the backing field, numeric and date ones through Volatile, and then queue
 * one or more PropertyChangedEventArgs into a locked set instead of raising events at once.
 * Nothing reaches subscribers until Dispose is called, which posts the queued batch to the WPF
 * dispatcher at Background priority and empties the set; CopyFrom calls it at its end. When
 * Security.SCCode is "X" and the stored bid is nonzero, most price getters return values relative
 * to the stored bid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Each instance owns its own pending-notification set and lock, so batches queued on different
    /// quotes are independent. IDisposable is used here to flush queued notifications, not to
    /// release resources: Dispose can be called any number of times, and a call with nothing queued
    /// does nothing, so the object stays usable after it.
    /// </summary>
    public class Quote : INotifyPropertyChanged, IDisposable
    {
        #region PropertyChanged argument fields (one for each property) and one for the set that applies to multiple properties
        /// <summary>
        /// Each args object is created once per property name and reused by every setter, so
        /// setting the same property many times before a flush adds the same object to the pending
        /// set, which keeps one entry for it and yields one event per flush.
        /// </summary>
        private static PropertyChangedEventArgs SecurityArgs = new PropertyChangedEventArgs("Security");
        private static PropertyChangedEventArgs IsFundArgs = new PropertyChangedEventArgs("IsFund");
        private static PropertyChangedEventArgs IsValidQuoteArgs = new PropertyChangedEventArgs("IsValidQuote");
        private static PropertyChangedEventArgs AskArgs = new PropertyChangedEventArgs("Ask");
        private static PropertyChangedEventArgs LastArgs = new PropertyChangedEventArgs("Last");
        private static PropertyChangedEventArgs BidArgs = new PropertyChangedEventArgs("Bid");
        private static PropertyChangedEventArgs DisplayBidArgs = new PropertyChangedEventArgs("DisplayBid");
        private static PropertyChangedEventArgs DisplayAskArgs = new PropertyChangedEventArgs("DisplayAsk");
        private static PropertyChangedEventArgs TickArgs = new PropertyChangedEventArgs("Tick");
        private static PropertyChangedEventArgs LastTickStateArgs = new PropertyChangedEventArgs("LastTickState");
        private static PropertyChangedEventArgs UpTickArgs = new PropertyChangedEventArgs("UpTick");
        private static PropertyChangedEventArgs DownTickArgs = new PropertyChangedEventArgs("DownTick");
        private static PropertyChangedEventArgs LastDateTimeArgs = new PropertyChangedEventArgs("LastDateTime");
        private static PropertyChangedEventArgs LastDateArgs = new PropertyChangedEventArgs("LastDate");
        private static PropertyChangedEventArgs LastTimeArgs = new PropertyChangedEventArgs("LastTime");
        private static PropertyChangedEventArgs LastPriceArgs = new PropertyChangedEventArgs("LastPrice");
        private static PropertyChangedEventArgs LastPriceWithCurrencyArgs = new PropertyChangedEventArgs("LastPriceWithCurrency");
        private static PropertyChangedEventArgs BidPriceArgs = new PropertyChangedEventArgs("BidPrice");
        private static PropertyChangedEventArgs AskPriceArgs = new PropertyChangedEventArgs("AskPrice");
        private static PropertyChangedEventArgs ClosePriceArgs = new PropertyChangedEventArgs("ClosePrice");
        private static PropertyChangedEventArgs DayHighArgs = new PropertyChangedEventArgs("DayHigh");
        private static PropertyChangedEventArgs DayLowArgs = new PropertyChangedEventArgs("DayLow");
        private static PropertyChangedEventArgs EPSArgs = new PropertyChangedEventArgs("EPS");
        private static PropertyChangedEventArgs YearHighArgs = new PropertyChangedEventArgs("YearHigh");
        private static PropertyChangedEventArgs YearLowArgs = new PropertyChangedEventArgs("YearLow");
        private static PropertyChangedEventArgs ChangeArgs = new PropertyChangedEventArgs("Change");
        private static PropertyChangedEventArgs OpenPriceArgs = new PropertyChangedEventArgs("OpenPrice");
        private static PropertyChangedEventArgs DividendArgs = new PropertyChangedEventArgs("Dividend");
        private static PropertyChangedEventArgs DividendNativeArgs = new PropertyChangedEventArgs("DividendNative");
        /// <summary>
        /// An array rather than a single object, because DividendCurrencyNativeDisplay is computed
        /// from DividendCurrencyNative; the setter queues both names so bound views refresh the
        /// derived string together with the raw code.
        /// </summary>
        private static PropertyChangedEventArgs[] DividendCurrencyNativeArgs = { new PropertyChangedEventArgs("DividendCurrencyNative"), 
                                                                                 new PropertyChangedEventArgs("DividendCurrencyNativeDisplay") };
        private static PropertyChangedEventArgs ChangeStatusArgs = new PropertyChangedEventArgs("ChangeStatus");
        private static PropertyChangedEventArgs LastChangeStateArgs = new PropertyChangedEventArgs("LastChangeState");
        private static PropertyChangedEventArgs ExtendedLastDateTimeArgs = new PropertyChangedEventArgs("ExtendedLastDateTime");
        private static PropertyChangedEventArgs ExtendedLastDateArgs = new PropertyChangedEventArgs("ExtendedLastDate");
        private static PropertyChangedEventArgs ExtendedLastTimeArgs = new PropertyChangedEventArgs("ExtendedLastTime");
        private static PropertyChangedEventArgs IssuesAdvancingQuantityArgs = new PropertyChangedEventArgs("IssuesAdvancingQuantity");
        private static PropertyChangedEventArgs IssuesDecliningQuantityArgs = new PropertyChangedEventArgs("IssuesDecliningQuantity");
        private static PropertyChangedEventArgs IssuesAdvancingPercentageArgs = new PropertyChangedEventArgs("IssuesAdvancingPercentage");
        private static PropertyChangedEventArgs IssuesDecliningPercentageArgs = new PropertyChangedEventArgs("IssuesDecliningPercentage");
        private static PropertyChangedEventArgs HighsLowsAdvancingQuantityArgs = new PropertyChangedEventArgs("HighsLowsAdvancingQuantity");
        private static PropertyChangedEventArgs HighsLowsDecliningQuantityArgs = new PropertyChangedEventArgs("HighsLowsDecliningQuantity");
        private static PropertyChangedEventArgs HighsLowsAdvancingPercentageArgs = new PropertyChangedEventArgs("HighsLowsAdvancingPercentage");
        private static PropertyChangedEventArgs HighsLowsDecliningPercentageArgs = new PropertyChangedEventArgs("HighsLowsDecliningPercentage");
        private static PropertyChangedEventArgs VolumeAdvancingQuantityArgs = new PropertyChangedEventArgs("VolumeAdvancingQuantity");
        private static PropertyChangedEventArgs VolumeDecliningQuantityArgs = new PropertyChangedEventArgs("VolumeDecliningQuantity");
        private static PropertyChangedEventArgs VolumeAdvancingPercentageArgs = new PropertyChangedEventArgs("VolumeAdvancingPercentage");
        private static PropertyChangedEventArgs VolumeDecliningPercentageArgs = new PropertyChangedEventArgs("VolumeDecliningPercentage");
        private static PropertyChangedEventArgs PrimaryExchangeArgs = new PropertyChangedEventArgs("PrimaryExchange");
        private static PropertyChangedEventArgs IntrinsicValueArgs = new PropertyChangedEventArgs("IntrinsicValue");
        private static PropertyChangedEventArgs TimeValueArgs = new PropertyChangedEventArgs("TimeValue");
        private static PropertyChangedEventArgs VWAPArgs = new PropertyChangedEventArgs("VWAP");
        private static PropertyChangedEventArgs SectorArgs = new PropertyChangedEventArgs("Sector");
        private static PropertyChangedEventArgs IndustryGroupArgs = new PropertyChangedEventArgs("IndustryGroup");
        private static PropertyChangedEventArgs IndustryArgs = new PropertyChangedEventArgs("Industry");
        private static PropertyChangedEventArgs SubIndustryArgs = new PropertyChangedEventArgs("SubIndustry");

        // Implied Volatility PropertyChangedEventArgs
        private static PropertyChangedEventArgs IV30Args = new PropertyChangedEventArgs("IV30");
        private static PropertyChangedEventArgs IV60Args = new PropertyChangedEventArgs("IV60");
        private static PropertyChangedEventArgs IV90Args = new PropertyChangedEventArgs("IV90");
        private static PropertyChangedEventArgs HV10Args = new PropertyChangedEventArgs("HV10");
        private static PropertyChangedEventArgs HV20Args = new PropertyChangedEventArgs("HV20");
        private static PropertyChangedEventArgs HV30Args = new PropertyChangedEventArgs("HV30");
        private static PropertyChangedEventArgs HV60Args = new PropertyChangedEventArgs("HV60");
        private static PropertyChangedEventArgs DisplayIV30Args = new PropertyChangedEventArgs("DisplayIV30");
        private static PropertyChangedEventArgs DisplayIV60Args = new PropertyChangedEventArgs("DisplayIV60");
        private static PropertyChangedEventArgs DisplayIV90Args = new PropertyChangedEventArgs("DisplayIV90");
        private static PropertyChangedEventArgs DisplayHV10Args = new PropertyChangedEventArgs("DisplayHV10");
        private static PropertyChangedEventArgs DisplayHV20Args = new PropertyChangedEventArgs("DisplayHV20");
        private static PropertyChangedEventArgs DisplayHV30Args = new PropertyChangedEventArgs("DisplayHV30");
        private static PropertyChangedEventArgs DisplayHV60Args = new PropertyChangedEventArgs("DisplayHV60");
        private static PropertyChangedEventArgs IsLiveVolDataApplicableArgs = new PropertyChangedEventArgs("IsLiveVolDataApplicable");
        /// <summary>
        /// These arrays reference the static fields declared above. Static field initializers run
        /// in textual order, so those fields must stay before the arrays or the arrays would
        /// capture nulls. Each pair joins a raw volatility value with its formatted Display
        /// counterpart, so setting IV30 also refreshes DisplayIV30.
        /// </summary>
        private static PropertyChangedEventArgs[] AllIV30Args = { IV30Args, DisplayIV30Args };
        private static PropertyChangedEventArgs[] AllIV60Args = { IV60Args, DisplayIV60Args };
        private static PropertyChangedEventArgs[] AllIV90Args = { IV90Args, DisplayIV90Args };
        private static PropertyChangedEventArgs[] AllHV10Args = { HV10Args,  DisplayHV10Args };
        private static PropertyChangedEventArgs[] AllHv20Args = { HV20Args,  DisplayHV20Args };
        private static PropertyChangedEventArgs[] AllHv30Args = { HV30Args,  DisplayHV30Args };
        private static PropertyChangedEventArgs[] AllHv60Args = { HV60Args,  DisplayHV60Args };
        /// <summary>
        /// Queued only when the unavailable flags flip: the flags change the display strings (empty
        /// versus "--"), not the raw values, so the raw names are left out.
        /// </summary>
        private static PropertyChangedEventArgs[] DisplayIVArgs = { DisplayIV30Args, DisplayIV60Args, DisplayIV90Args };
        private static PropertyChangedEventArgs[] DisplayHVArgs = { DisplayHV10Args, DisplayHV20Args, DisplayHV30Args, DisplayHV60Args };
        #endregion

        #region Auto-listed PropertyChangedEventArgs arrays
        /// <summary>
        /// Groups of args that a single setter queues together because one stored value feeds
        /// several exposed properties; for example setting Dividend also refreshes DividendNative,
        /// whose getter falls back to Dividend while no native value has been set.
        /// </summary>
        private static PropertyChangedEventArgs[] _dividendArgs = new PropertyChangedEventArgs[] { DividendArgs, DividendNativeArgs };
        private static PropertyChangedEventArgs[] _askPriceArgs = new PropertyChangedEventArgs[] {AskPriceArgs, AskArgs, DisplayAskArgs};
        private static PropertyChangedEventArgs[] _issuesArgs = new PropertyChangedEventArgs[] { IssuesAdvancingQuantityArgs, IssuesDecliningQuantityArgs, IssuesAdvancingPercentageArgs, IssuesDecliningPercentageArgs };
        private static PropertyChangedEventArgs[] _highArgs = new PropertyChangedEventArgs[] { HighsLowsAdvancingQuantityArgs, HighsLowsDecliningQuantityArgs, HighsLowsAdvancingPercentageArgs, HighsLowsDecliningPercentageArgs };
        private static PropertyChangedEventArgs[] _volumeArgs = new PropertyChangedEventArgs[] { VolumeAdvancingQuantityArgs, VolumeDecliningQuantityArgs, VolumeAdvancingPercentageArgs, VolumeDecliningPercentageArgs };
        private static PropertyChangedEventArgs[] _extendedDTArgs = new PropertyChangedEventArgs[] { ExtendedLastDateTimeArgs, ExtendedLastDateArgs, ExtendedLastTimeArgs };
        /// <summary>
        /// Queued by CurrencyDivisor, since Ask, Bid and Last multiply their price by the divisor;
        /// the two Display entries are queued along with them.
        /// </summary>
        private static PropertyChangedEventArgs[] _currencyAdvisorArgs = new PropertyChangedEventArgs[] { AskArgs, BidArgs, LastArgs, DisplayBidArgs, DisplayAskArgs };
        private static PropertyChangedEventArgs[] _changeArgs = new PropertyChangedEventArgs[] { ChangeArgs, ChangeStatusArgs, LastChangeStateArgs };
        private static PropertyChangedEventArgs[] _primaryExchangeArgs = new PropertyChangedEventArgs[] { PrimaryExchangeArgs, IsLiveVolDataApplicableArgs };
        /// <summary>
        /// Queued by BidPrice when SCCode is "X": in that mode the listed price getters divide
        /// their stored value by the stored bid, so a new bid changes all of them at once and every
        /// one must be refreshed.
        /// </summary>
        private static PropertyChangedEventArgs[] _bidWithCurrencyArgs = new PropertyChangedEventArgs[] { BidPriceArgs, BidArgs, DisplayBidArgs, LastPriceArgs, ClosePriceArgs, DayHighArgs, DayLowArgs, EPSArgs, YearHighArgs, YearLowArgs, AskPriceArgs, ChangeArgs, OpenPriceArgs, DividendArgs };
        private static PropertyChangedEventArgs[] _bidArgs = new PropertyChangedEventArgs[] { BidPriceArgs, BidArgs, DisplayBidArgs };
        private static PropertyChangedEventArgs[] _lastArgs = new PropertyChangedEventArgs[] { LastPriceArgs, LastPriceWithCurrencyArgs, LastArgs };
        /// <summary>
        /// Queued by the Security setter because each listed getter reads Security, directly or
        /// through IsValidQuote, so replacing the Security object can change all of them.
        /// </summary>
        private static PropertyChangedEventArgs[] _securityChangedArgs = new PropertyChangedEventArgs[] { SecurityArgs, IsFundArgs, IsValidQuoteArgs, AskArgs, LastArgs, BidArgs, DisplayBidArgs, DisplayAskArgs, IsLiveVolDataApplicableArgs, SectorArgs, IndustryGroupArgs, IndustryArgs, SubIndustryArgs };
        private static PropertyChangedEventArgs[] _tickChangedArgs = new PropertyChangedEventArgs[] { TickArgs, LastTickStateArgs, UpTickArgs, DownTickArgs };
        private static PropertyChangedEventArgs[] _lastDateTimeChangedArgs = new PropertyChangedEventArgs[] { LastTimeArgs, LastDateArgs, LastDateTimeArgs };
        #endregion

        // Note: It is possible these should all be moved to style triggers, but since they are used throughout
        // the code, this becomes untenable.
        #region Properties related to formatting
        private const string NUMFORM_CS_2_4DP = "#,0.00##";
        /// <summary>
        /// NUMFORM_CS_2_4DP above keeps two to four decimals (1.5 gives "1.50", 1.234567 gives
        /// "1.2346"); PriceFormat2DP always shows exactly two (1234.5 gives "1,234.50" under comma
        /// grouping). InvalidText is the placeholder shown for a value that applies but is missing
        /// or not applicable.
        /// </summary>
        private const string PriceFormat2DP = "#,0.00";
        private const string InvalidText = "--";
        #endregion

        /// <summary>
        /// Clear assigns every property its empty value, which also queues a notification for each;
        /// those stay pending until the first Dispose, so a freshly built quote already carries a
        /// full batch.
        /// </summary>
        public Quote()
        {
            this.Clear();
        }

        #region Public properties
        private Security _security;
        /// <summary>
        /// Replaces the Security reference and queues every property derived from it. CopyFrom does
        /// not go through this setter: it copies fields into the existing Security object, so none
        /// of these notifications are queued that way.
        /// </summary>
        public Security Security
        {
            get { return _security; }
            set { _security = value; RaisePropertyChanged(_securityChangedArgs); }
        }

        /// <summary>
        /// Backed by _usdQuote, declared further down; ExchangeRate creates an empty instance here
        /// when none exists, and CopyFrom copies into it field by field.
        /// </summary>
        public USEquivalentQuoteValues USDQuote
        {
            get { return _usdQuote; }
            set { _usdQuote = value; RaisePropertyChanged("USDQuote"); }
        }

        private double _dividendNative = -1;

        private double _exchangeRate;
        /// <summary>
        /// Setting any rate, zero included, makes sure a USDQuote object exists. Clear depends on
        /// this: it sets USDQuote to null and then ExchangeRate to 0, so a cleared or newly built
        /// quote ends up with a fresh empty USDQuote rather than null. No notification is queued
        /// for ExchangeRate itself, only for USDQuote when one is created.
        /// </summary>
        public double ExchangeRate
        {
            get { return Volatile.Read(ref _exchangeRate); }
            set 
            { 
                Volatile.Write(ref _exchangeRate, value);

                // first cut! it's possible we need to create live USDQuotes on the fly, if we get a
                // quote with no USDQuote -- this wasn't the way the original anchor system worked,
                // but it's simplest and low risk; can be changed.
                if (USDQuote == null)
                    USDQuote = new USEquivalentQuoteValues();
            }
        }

        private bool _isRealTime;
        public bool IsRealTimeQuote
        {
            get { return _isRealTime; }
            set { _isRealTime = value; RaisePropertyChanged("IsRealTimeQuote"); }
        }

        private string _userSymbol;
        public string UserSymbol
        {
            get { return _userSymbol; }
            set { _userSymbol = value; RaisePropertyChanged("UserSymbol"); }
        }

        private string _tick;
        public string Tick
        {
            get { return _tick; }
            set { _tick = value; RaisePropertyChanged(_tickChangedArgs); }
        }
        /// <summary>
        /// Compares with "U" case-sensitively: null or empty gives NoChange, exactly "U" gives
        /// Gain, and any other text, including "u" or "D", gives Loss. UpTick and DownTick below
        /// upper-case first, so a tick of "u" shows UpTick as Visible while this returns Loss.
        /// </summary>
        public ChangeState LastTickState
        {
            get
            {
                if (String.IsNullOrEmpty(this.Tick))
                    return ChangeState.NoChange;
                else
                    return this.Tick.Equals("U") ? ChangeState.Gain : ChangeState.Loss;
            }
        }

        /// <summary>
        /// Visible only when the upper-cased tick equals "U"; null or whitespace collapses it.
        /// DownTick below does the same for "D", so at most one of the two is Visible.
        /// </summary>
        public Visibility UpTick
        {
            get { return (!String.IsNullOrWhiteSpace(this.Tick) && this.Tick.ToUpper().Equals("U")) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility DownTick
        {
            get { return (!String.IsNullOrWhiteSpace(this.Tick) && this.Tick.ToUpper().Equals("D")) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// These three strings are computed from LastDateTime on every read and are empty while it
        /// is null. For 14:05:09 on 3 March the results are "03/03/yyyy" for the date, "02:05:09
        /// PM" for LastTime in the usual English culture, and "14:05:09" for LastTimeNoMeridiem.
        /// </summary>
        public string LastDate
        {
            get { return LastDateTime == null ? string.Empty : LastDateTime.Value.ToString("MM/dd/yyyy"); }
        }

        public string LastTime
        {
            get { return LastDateTime == null ? string.Empty : LastDateTime.Value.ToString("hh:mm:ss tt"); }
        }

        public string LastTimeNoMeridiem
        {
            get { return LastDateTime == null ? string.Empty : LastDateTime.Value.ToString("HH:mm:ss"); }
        }

        /// <summary>
        /// To set LastDateTime we should use a "Join" of tick and date for Equity quotes
        /// </summary>
        public DateTime? LastTickDate
        {
            // Merges a date into LastDateTime while keeping its time of day. With no existing
            // value it starts at midnight of the given date and clears LastTickTimeReset to null.
            // The value must not be null, since reading Value on an empty nullable throws
            // InvalidOperationException.
            set
            {
                if (LastDateTime == null)
                {
                    LastDateTime = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day);
                    LastTickTimeReset = null;
                }
                else
                    LastDateTime = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, LastDateTime.Value.Hour, LastDateTime.Value.Minute, LastDateTime.Value.Second, LastDateTime.Value.Millisecond); 
                    
            }
        }


        /// <summary>
        /// To set LastDateTime we should use a "Join" of tick and date for Equity quotes
        /// </summary>
        public DateTime? LastTickTime
        {
            // Merges a time of day into LastDateTime, keeping the existing date; with no existing
            // value it takes today's local date from DateTime.Now. Either way LastTickTimeReset
            // becomes true. Calling LastTickDate then LastTickTime gives a full timestamp, while
            // the reverse order first stamps today's date and then overwrites it.
            set
            {
                if (LastDateTime == null)
                    LastDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Value.Hour, value.Value.Minute, value.Value.Second, value.Value.Millisecond);
                else
                    LastDateTime = new DateTime(LastDateTime.Value.Year, LastDateTime.Value.Month, LastDateTime.Value.Day, value.Value.Hour, value.Value.Minute, value.Value.Second, value.Value.Millisecond);

                LastTickTimeReset = true;
            }
        }

        //This is used to determine when this last tick time is reset to the bid time.
        // It is set when we convert a trader from intraday to the last bid/ask and so that 
        // we know that the LastTickTime is no longer the time of the canceled trade
        public bool? LastTickTimeReset { get; set; }

        private DateTime? _lastDateTime;
        /// <summary>
        /// The only writer for the last-trade timestamp; LastTickDate and LastTickTime both go
        /// through it, and each write queues LastDate, LastTime and LastDateTime so the formatted
        /// strings refresh with it.
        /// </summary>
        public DateTime? LastDateTime
        {
            get { return Volatile.Read(ref _lastDateTime); }
            set 
            { 
                Volatile.Write(ref _lastDateTime, value); 
                RaisePropertyChanged(_lastDateTimeChangedArgs);
            }
        }

        private string _lastExchange;
        public string LastExchange
        {
            get { return _lastExchange; }
            set { _lastExchange = value; RaisePropertyChanged("LastExchange"); }
        }

        private long _lastSize;
        public long LastSize
        {
            get { return Volatile.Read(ref _lastSize); }
            set { Volatile.Write(ref _lastSize, value); RaisePropertyChanged("LastSize"); }
        }

        private long _extendedLastSize;
        public long ExtendedLastSize
        {
            get { return Volatile.Read(ref _extendedLastSize); }
            set { Volatile.Write(ref _extendedLastSize, value); RaisePropertyChanged("ExtendedLastSize"); }
        }


        private double _lastPrice;
        public double LastPrice
        {
            get
            {
                // In "X" mode the stored last is divided by the stored bid: with a stored bid of
                // 1.25 and a stored last of 2.50 this returns 2.0. A zero bid skips the division
                // and returns the stored value, which avoids division by zero.
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _lastPrice) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _lastPrice);
            }

            set
            {
                Volatile.Write(ref _lastPrice, value);
                // CurrencyLastPrice keeps the value exactly as set, never divided by the bid, so
                // both the adjusted and the unadjusted last stay available.
                this.CurrencyLastPrice = value;
                RaisePropertyChanged(_lastArgs);
            }
        }

        private double _currencyLastPrice;
        /// <summary>
        /// Private setter: only the LastPrice setter, Clear and CopyFrom write it.
        /// LastPriceWithCurrency formats this raw value rather than LastPrice.
        /// </summary>
        public double CurrencyLastPrice
        {
            get { return Volatile.Read(ref _currencyLastPrice); }
            private set { Volatile.Write(ref _currencyLastPrice, value); RaisePropertyChanged("CurrencyLastPrice"); }
        }

        private double _closePrice;
        public double ClosePrice
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _closePrice) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _closePrice);
            }

            set { Volatile.Write(ref _closePrice, value); RaisePropertyChanged("ClosePrice"); }
        }

        private string _closeDate;
        public string CloseDate
        {
            get { return _closeDate; }
            set { _closeDate = value; RaisePropertyChanged("CloseDate"); }
        }

        private long _volume;
        public long Volume
        {
            get { return Volatile.Read(ref _volume); }
            set { Volatile.Write(ref _volume, value); RaisePropertyChanged("Volume"); }
        }

        private long _bidSize;
        public long BidSize
        {
            get { return Volatile.Read(ref _bidSize); }
            set { Volatile.Write(ref _bidSize, value); RaisePropertyChanged("BidSize"); }
        }

        private double _bidPrice;
        public double BidPrice
        {
            get
            {
                // In "X" mode the bid is quoted against itself, so it returns 1.0 whenever the
                // stored bid is nonzero; a zero bid returns 0 because the condition fails.
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? 1.0 : Volatile.Read(ref _bidPrice);
            }

            set
            {
                // The raw bid is stored before notifications are chosen, and every divided getter
                // reads this field, so one write moves all of them.
                Volatile.Write(ref _bidPrice, value);
                this.CurrencyBidPrice = value;
                // SCCode is read at the moment of the set: in "X" mode every price that divides by
                // the bid is queued, otherwise only the three bid properties are.
                if (this.Security != null && "X".Equals(this.Security.SCCode))
                    RaisePropertyChanged(_bidWithCurrencyArgs);
                else
                    RaisePropertyChanged(_bidArgs);
            }
        }

        private double _currencyBidPrice;
        public double CurrencyBidPrice
        {
            get { return Volatile.Read(ref _currencyBidPrice); }
            private set { Volatile.Write(ref _currencyBidPrice, value); RaisePropertyChanged("CurrencyBidPrice"); }
        }

        private string _bidExchange;
        public string BidExchange
        {
            get { return _bidExchange; }
            set { _bidExchange = value; RaisePropertyChanged("BidExchange"); }
        }

        private double _bidDayLow;
        public double BidDayLow
        {
            get { return Volatile.Read(ref _bidDayLow); }
            set { Volatile.Write(ref _bidDayLow, value); RaisePropertyChanged("BidDayLow"); }
        }

        private double _bidDayHigh;
        public double BidDayHigh
        {
            get { return Volatile.Read(ref _bidDayHigh); }
            set { Volatile.Write(ref _bidDayHigh, value); RaisePropertyChanged("BidDayHigh"); }
        }

        private long _average10DayVolume;
        public long Average10DayVolume
        {
            get { return Volatile.Read(ref _average10DayVolume); }
            set { Volatile.Write(ref _average10DayVolume, value); RaisePropertyChanged("Average10DayVolume"); }
        }

        private long _average90DayVolume;
        public long Average90DayVolume
        {
            get { return Volatile.Read(ref _average90DayVolume); }
            set { Volatile.Write(ref _average90DayVolume, value); RaisePropertyChanged("Average90DayVolume"); }
        }

        private double _dayHigh;
        public double DayHigh
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _dayHigh) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _dayHigh);
            }

            set { Volatile.Write(ref _dayHigh, value); RaisePropertyChanged("DayHigh"); }
        }

        private double _dayLow;
        public double DayLow
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _dayLow) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _dayLow);
            }

            set { Volatile.Write(ref _dayLow, value); RaisePropertyChanged("DayLow"); }
        }
                
        private double _eps;
        public double EPS
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _eps) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _eps);
            }

            set { Volatile.Write(ref _eps, value); RaisePropertyChanged("EPS"); }
        }

        private double _peRatio;
        public double PERatio
        {
            get { return Volatile.Read(ref _peRatio); }
            set { Volatile.Write(ref _peRatio, value); RaisePropertyChanged("PERatio"); }
        }

        private string _primaryExchange;
        public string PrimaryExchange
        {
            get { return _primaryExchange; }
            set { _primaryExchange = value; RaisePropertyChanged(_primaryExchangeArgs); }
        }

        private double _yearHigh;
        public double YearHigh
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _yearHigh) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _yearHigh);
            }

            set { Volatile.Write(ref _yearHigh, value); RaisePropertyChanged("YearHigh"); }
        }

        private double _yearLow;
        public double YearLow
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _yearLow) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _yearLow);
            }

            set { Volatile.Write(ref _yearLow, value); RaisePropertyChanged("YearLow"); }
        }

        private string _yearHighDate;
        public string YearHighDate
        {
            get { return _yearHighDate; }
            set { _yearHighDate = value; RaisePropertyChanged("YearHighDate"); }
        }

        private string _yearLowDate;
        public string YearLowDate
        {
            get { return _yearLowDate; }
            set { _yearLowDate = value; RaisePropertyChanged("YearLowDate"); }
        }

        private long _askSize;
        public long AskSize
        {
            get { return Volatile.Read(ref _askSize); }
            set { Volatile.Write(ref _askSize, value); RaisePropertyChanged("AskSize"); }
        }

        /// <summary>
        /// Divides by the stored bid in "X" mode like LastPrice, while CurrencyAskPrice below keeps
        /// the undivided value; the setter also queues Ask and DisplayAsk, which format this price.
        /// </summary>
        private double _askPrice;
        public double AskPrice
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _askPrice) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _askPrice);
            }

            set 
            { 
                Volatile.Write(ref _askPrice, value);
                this.CurrencyAskPrice = value;
                RaisePropertyChanged(_askPriceArgs);
            }
        }

        private double _currencyAskPrice;
        public double CurrencyAskPrice
        {
            get { return Volatile.Read(ref _currencyAskPrice); }
            private set { Volatile.Write(ref _currencyAskPrice, value); RaisePropertyChanged("CurrencyAskPrice"); }
        }

        private string _askExchange;
        public string AskExchange
        {
            get { return _askExchange; }
            set { _askExchange = value; RaisePropertyChanged("AskExchange"); }
        }

        private double _askDayLow;
        public double AskDayLow
        {
            get { return Volatile.Read(ref _askDayLow); }
            set { Volatile.Write(ref _askDayLow, value); RaisePropertyChanged("AskDayLow"); }
        }

        private double _askDayHigh;
        public double AskDayHigh
        {
            get { return Volatile.Read(ref _askDayHigh); }
            set { Volatile.Write(ref _askDayHigh, value); RaisePropertyChanged("AskDayHigh"); }
        }

        private double _change;
        public double Change
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _change) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _change);
            }

            // Queuing _changeArgs also refreshes ChangeStatus and LastChangeState, both computed
            // from Change.
            set { Volatile.Write(ref _change, value); RaisePropertyChanged(_changeArgs); }
        }

        private double _changePercent;
        public double ChangePercent
        {
            get { return Volatile.Read(ref _changePercent); }
            set { Volatile.Write(ref _changePercent, value); RaisePropertyChanged("ChangePercent"); }
        }

        public string ChangeStatus
        {
            // Uses the Change getter, so in "X" mode the sign of the bid-relative value decides:
            // -0.35 gives "D", 0 gives an empty string, 0.35 gives "U".
            get { return this.Change == 0 ? string.Empty : (this.Change > 0) ? "U" : "D"; }
        }

        public ChangeState LastChangeState
        {
            get
            {
                if (this.Change > 0)
                    return ChangeState.Gain;
                return (this.Change < 0) ? ChangeState.Loss : ChangeState.NoChange;
            }
        }

        private string _rvSubject;
        public string RVSubject
        {
            get { return _rvSubject; }
            set { _rvSubject = value; RaisePropertyChanged("RVSubject"); }
        }

        private double _openPrice;
        public double OpenPrice
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _openPrice) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _openPrice); 
            }
            set { Volatile.Write(ref _openPrice, value); RaisePropertyChanged("OpenPrice"); }
        }

        private double _openInterest;
        public double OpenInterest
        {
            get { return Volatile.Read(ref _openInterest); }
            set { Volatile.Write(ref _openInterest, value); RaisePropertyChanged("OpenInterest"); }
        }

        private double _offerPrice;
        public double OfferPrice
        {
            get { return Volatile.Read(ref _offerPrice); }
            set { Volatile.Write(ref _offerPrice, value); RaisePropertyChanged("OfferPrice"); }
        }

        private double _loadPercent;
        public double LoadPercent
        {
            get { return Volatile.Read(ref _loadPercent); }
            set { Volatile.Write(ref _loadPercent, value); RaisePropertyChanged("LoadPercent"); }
        }

        /// <summary>
        /// Reads Security without a null check; Clear assigns a new Security, so a quote built with
        /// the constructor has one unless it is later set to null. "C" maps to "Call", "P" to
        /// "Put", anything else to empty.
        /// </summary>
        public string CallPutFlag
        {
            get { return this.Security.CallPutIndicator; }
        }

        public string CallPutFlagDescription
        {
            get
            {
                switch (this.CallPutFlag)
                {
                    case "C": return "Call";
                    case "P": return "Put";
                    default: return string.Empty;
                }
            }
        }

        private double _contractHigh;
        public double ContractHigh
        {
            get { return Volatile.Read(ref _contractHigh); }
            set { Volatile.Write(ref _contractHigh, value); RaisePropertyChanged("ContractHigh"); }
        }

        private double _contractLow;
        public double ContractLow
        {
            get { return Volatile.Read(ref _contractLow); }
            set { Volatile.Write(ref _contractLow, value); RaisePropertyChanged("ContractLow"); }
        }

        private string _contractHighDate;
        public string ContractHighDate
        {
            get { return _contractHighDate; }
            set { _contractHighDate = value; RaisePropertyChanged("ContractHighDate"); }
        }

        private string _contractLowDate;
        public string ContractLowDate
        {
            get { return _contractLowDate; }
            set { _contractLowDate = value; RaisePropertyChanged("ContractLowDate"); }
        }

        private double _contractSize;
        public double ContractSize
        {
            get { return Volatile.Read(ref _contractSize); }
            set { Volatile.Write(ref _contractSize, value); RaisePropertyChanged("ContractSize"); }
        }

        /// <summary>
        /// Passes the expiration date through from Security, like CallPutFlag, and queues nothing
        /// of its own; its value changes only when Security's field changes.
        /// </summary>
        public DateTime? ExpirationDate
        {
            get { return this.Security.OptionExpirationDate; }
        }

        private double _strikePrice;
        public double StrikePrice
        {
            get { return Volatile.Read(ref _strikePrice); }
            set { Volatile.Write(ref _strikePrice, value); RaisePropertyChanged("StrikePrice"); }
        }

        private string _underlyingSymbol;
        public string UnderlyingSymbol
        {
            get { return _underlyingSymbol; }
            set { _underlyingSymbol = value; RaisePropertyChanged("UnderlyingSymbol"); }
        }

        private double _dividend;
        public double Dividend
        {
            get
            {
                return (this.Security != null && this.Security.SCCode != null && "X".Equals(this.Security.SCCode) && Volatile.Read(ref _bidPrice) != 0) ? Volatile.Read(ref _dividend) / Volatile.Read(ref _bidPrice) : Volatile.Read(ref _dividend);
            }

            // Queues DividendNative too, because DividendNative falls back to this value while no
            // native dividend has been set.
            set { Volatile.Write(ref _dividend, value); RaisePropertyChanged(_dividendArgs); }
        }

        private string _dividendDate;
        public string DividendDate
        {
            get { return _dividendDate; }
            set { _dividendDate = value; RaisePropertyChanged("DividendDate"); }
        }

        private string _exDividendDate;
        public string ExDividendDate
        {
            get { return _exDividendDate; }
            set { _exDividendDate = value; RaisePropertyChanged("ExDividendDate"); }
        }

        private string _dividendCurrencyNative;
        /// <summary>
        /// Empty for null, empty or "USD"; any other code comes back with one leading space, so
        /// "CAD" gives " CAD" and can be appended straight after an amount.
        /// </summary>
        public string DividendCurrencyNativeDisplay
        {
            get 
            { 
                // We have "not found" and "USD" to eliminate, if we have something else return a string with a prepended space,
                // or we will display a bit lame.
                if (!String.IsNullOrEmpty(this.DividendCurrencyNative) && this.DividendCurrencyNative != "USD")
                    return " " + this.DividendCurrencyNative;
                else
                    return string.Empty;
            }
        }

        public string DividendCurrencyNative
        {
            get { return _dividendCurrencyNative; }
            set { _dividendCurrencyNative = value; RaisePropertyChanged(DividendCurrencyNativeArgs); }
        }

        // Note: When first used, we would only have dividend values, but if nothing sets the native dividend, we expect to show the
        // regular value.
        public double DividendNative
        {
            // _dividendNative starts at -1 and any negative value means not set, so this returns
            // Dividend until a zero or positive native value is written; setting -1 again restores
            // the fallback.
            get { return Volatile.Read(ref _dividendNative) >= 0 ? Volatile.Read(ref _dividendNative) : this.Dividend; }
            set { Volatile.Write(ref _dividendNative, value); RaisePropertyChanged(DividendNativeArgs); }
        }

        private long _blockTrades;
        public long BlockTrades
        {
            get { return Volatile.Read(ref _blockTrades); }
            set { Volatile.Write(ref _blockTrades, value); RaisePropertyChanged("BlockTrades"); }
        }

        private long _blockTradeVolume;
        public long BlockTradeVolume
        {
            get { return Volatile.Read(ref _blockTradeVolume); }
            set { Volatile.Write(ref _blockTradeVolume, value); RaisePropertyChanged("BlockTradeVolume"); }
        }

        private double _yield;
        public double Yield
        {
            get { return Volatile.Read(ref _yield); }
            set { Volatile.Write(ref _yield, value); RaisePropertyChanged("Yield"); }
        }

        private double _splitFactor;
        public double SplitFactor
        {
            get { return Volatile.Read(ref _splitFactor); }
            set { Volatile.Write(ref _splitFactor, value); RaisePropertyChanged("SplitFactor"); }
        }

        private string _condition;
        public string Condition
        {
            get { return _condition; }
            set { _condition = value; RaisePropertyChanged("Condition"); }
        }

        private string _upc;
        public string UPC
        {
            get { return _upc; }
            set { _upc = value; RaisePropertyChanged("UPC"); }
        }

        private string _financialStat;
        public string FinancialStat
        {
            get { return _financialStat; }
            set { _financialStat = value; RaisePropertyChanged("FinancialStat"); }
        }

        private string _currencyCode;
        public string Currency
        {
            get { return _currencyCode; }
            set { _currencyCode = value; RaisePropertyChanged("Currency"); }
        }

        private string _currencySymbol;
        public string CurrencySymbol
        {
            get { return _currencySymbol; }
            // LastPriceWithCurrency starts with the symbol, so it is queued here as well as by
            // LastPrice.
            set { _currencySymbol = value; RaisePropertyChanged("CurrencySymbol"); RaisePropertyChanged("LastPriceWithCurrency"); }
        }

        private string _currencyName;
        public string CurrencyName
        {
            get { return _currencyName; }
            set { _currencyName = value; RaisePropertyChanged("CurrencyName"); }
        }

        private double _currencyDivisor;
        public double CurrencyDivisor
        {
            get { return Volatile.Read(ref _currencyDivisor); }
            // A zero divisor is stored as 1, so Ask, Bid and Last, which multiply by it, never
            // collapse to zero because of a missing divisor. Setting it queues those three and the
            // Display strings together.
            set { Volatile.Write(ref _currencyDivisor, (value != 0) ? value : 1); RaisePropertyChanged(_currencyAdvisorArgs); }
        }

        #region Quote Summary Changes
        private long _advancingIssues;
        /// <summary>
        /// advancing issues
        /// </summary>
        public long AdvancingIssues
        {
            get { return Volatile.Read(ref _advancingIssues); }
            // Each market-breadth setter queues its own name and then the whole group of derived
            // strings and percentages for its indicator, because those getters read several counts
            // at once: AdvancingIssues feeds both the advancing text and the advancing and
            // declining percentages through TotalIssues.
            set { Volatile.Write(ref _advancingIssues, value); RaisePropertyChanged("AdvancingIssues"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Issues); }
        }

        private long _decliningIssues;
        /// <summary>
        /// declining issues
        /// </summary>
        public long DecliningIssues
        {
            get { return Volatile.Read(ref _decliningIssues); }
            set { Volatile.Write(ref _decliningIssues, value); RaisePropertyChanged("DecliningIssues"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Issues); }
        }

        private long _unchangedIssues;
        /// <summary>
        /// unchanged issues
        /// </summary>
        public long UnchangedIssues
        {
            get { return Volatile.Read(ref _unchangedIssues); }
            set { Volatile.Write(ref _unchangedIssues, value); RaisePropertyChanged("UnchangedIssues"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Issues); }
        }

        private long _totalIssues;
        /// <summary>
        /// Total issues
        /// </summary>
        public long TotalIssues
        {
            get { return Volatile.Read(ref _totalIssues); }
            set { Volatile.Write(ref _totalIssues, value); RaisePropertyChanged("TotalIssues"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Issues); }
        }

        private long _newHighs;
        /// <summary>
        /// 52-week highs
        /// </summary>
        public long NewHighs
        {
            get { return Volatile.Read(ref _newHighs); }
            set { Volatile.Write(ref _newHighs, value); RaisePropertyChanged("NewHighs"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.HighsLows); }
        }

        private long _newLows;
        /// <summary>
        /// 52-week lows
        /// </summary>
        public long NewLows
        {
            get { return Volatile.Read(ref _newLows); }
            set { Volatile.Write(ref _newLows, value); RaisePropertyChanged("NewLows"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.HighsLows); }
        }

        private long _volumeAdvancing;
        /// <summary>
        /// volume advancing
        /// </summary>
        public long VolumeAdvancing
        {
            get { return Volatile.Read(ref _volumeAdvancing); }
            set { Volatile.Write(ref _volumeAdvancing, value); RaisePropertyChanged("VolumeAdvancing"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Volume); }
        }

        private long _volumeDeclining;
        /// <summary>
        /// volume declining
        /// </summary>
        public long VolumeDeclining
        {
            get { return Volatile.Read(ref _volumeDeclining); }
            set { Volatile.Write(ref _volumeDeclining, value); RaisePropertyChanged("VolumeDeclining"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Volume); }
        }

        private long _volumeUnchanged;
        /// <summary>
        /// volume unchanged
        /// </summary>
        public long VolumeUnchanged
        {
            get { return Volatile.Read(ref _volumeUnchanged); }
            set { Volatile.Write(ref _volumeUnchanged, value); RaisePropertyChanged("VolumeUnchanged"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Volume); }
        }

        private long _totalVolume;
        /// <summary>
        /// Total volume
        /// </summary>
        public long TotalVolume
        {
            get { return Volatile.Read(ref _totalVolume); }
            set { Volatile.Write(ref _totalVolume, value); RaisePropertyChanged("TotalVolume"); RaiseMarketBarPropertyChanged(MarketBreadthIndicator.Volume); }
        }

        private DateTime? _activityTimeLast;
        /// <summary>
        /// Activity time when the activity last occurred.
        /// </summary>
        public DateTime? ActivityDateTimeLast
        {
            get { return Volatile.Read(ref _activityTimeLast); }
            set { Volatile.Write(ref _activityTimeLast, value); RaisePropertyChanged("ActivityDateTimeLast"); }
        }

        public DateTime? ActivityDateLast
        {
            set
            {
                // A null date clears the whole timestamp. Otherwise the date is merged with the
                // stored time of day, or set to midnight of that date when nothing is stored.
                if (value != null)
                {
                    if (ActivityDateTimeLast == null)
                        ActivityDateTimeLast = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day);
                    else
                        this.ActivityDateTimeLast = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day,
                                                    ActivityDateTimeLast.Value.Hour,ActivityDateTimeLast.Value.Minute,ActivityDateTimeLast.Value.Second,
                                                    ActivityDateTimeLast.Value.Millisecond);
                }
                else
                    ActivityDateTimeLast = null;
            }
        }

        public DateTime? ActivityTimeLast
        {
            set
            {
                // A null time clears the whole timestamp, as the date setter does. Otherwise the
                // time is merged with the stored date, or with today's local date when nothing is
                // stored, so setting date then time builds the full timestamp.
                if (value != null)
                {
                    if (ActivityDateTimeLast == null)
                        ActivityDateTimeLast = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Value.Hour, value.Value.Minute, value.Value.Second, value.Value.Millisecond);
                    else
                        this.ActivityDateTimeLast = new DateTime(ActivityDateTimeLast.Value.Year, ActivityDateTimeLast.Value.Month, ActivityDateTimeLast.Value.Day,
                                                                                value.Value.Hour, value.Value.Minute, value.Value.Second, value.Value.Millisecond ); 
                }
                else
                    ActivityDateTimeLast = null;
            }
        }
        #endregion

        #region After hours properties
        private double _extendedLastPrice;
        /// <summary>
        /// Price of the after hours last trade
        /// </summary>
        public double ExtendedLastPrice
        {
            get { return Volatile.Read(ref _extendedLastPrice); }
            set { Volatile.Write(ref _extendedLastPrice, value); RaisePropertyChanged("ExtendedLastPrice"); }
        }

        public string ExtendedLastDate
        {
            // Computed from ExtendedLastDateTime and empty while it is null; its setter queues
            // these two strings with it.
            get { return this.ExtendedLastDateTime == null ? string.Empty : this.ExtendedLastDateTime.Value.ToString("MM/dd/yyyy"); }
        }

        public string ExtendedLastTime
        {
            // Unlike LastTime there is no space before the designator: 14:05:09 gives
            // "02:05:09PM".
            get { return this.ExtendedLastDateTime == null ? string.Empty : this.ExtendedLastDateTime.Value.ToString("hh:mm:sstt"); }
        }

        private DateTime? _extendedLastDateTime;
        /// <summary>
        /// Date and time of the extended hours last trade
        /// </summary>
        public DateTime? ExtendedLastDateTime
        {
            get { return Volatile.Read(ref _extendedLastDateTime); }
            set { Volatile.Write(ref _extendedLastDateTime, value); RaisePropertyChanged(_extendedDTArgs); }
        }

        private DateTime? _bidTime;
        /// <summary>
        /// Time of day that the Bid price was modified
        /// </summary>
        public DateTime? BidTime
        {
            get { return Volatile.Read(ref _bidTime); }
            set { Volatile.Write(ref _bidTime, value); RaisePropertyChanged("BidTime"); }
        }

        private DateTime? _askTime;
        /// <summary>
        /// Time of day that the Ask price was modified
        /// </summary>
        public DateTime? AskTime
        {
            get { return Volatile.Read(ref _askTime); }
            set { Volatile.Write(ref _askTime, value); RaisePropertyChanged("AskTime"); }
        }

        private DateTime? _quoteDate;
        public DateTime? QuoteDate
        {
            get { return Volatile.Read(ref _quoteDate); }
            set { Volatile.Write(ref _quoteDate, value); RaisePropertyChanged("QuoteDate"); }
        }
        #endregion

        public string LastPriceWithCurrency
        {
            // Joins the currency symbol with the undivided CurrencyLastPrice at two to four
            // decimals: symbol "$" and price 12.3 give "$12.30"; an empty symbol leaves just the
            // number.
            get { return string.Format("{0}{1}", this.CurrencySymbol, this.CurrencyLastPrice.ToString(NUMFORM_CS_2_4DP)); }
        }

        public bool IsValidQuote
        {
            // False only for the two ETF index-fund types; Last, Ask, Bid and
            // DisplayFormattedValue return empty strings for such quotes. Security is read without
            // a null check.
            get { return this.Security.Type != SecurityType.ETF_Index_Fund && this.Security.Type != SecurityType.ETF_Only_Index_Fund; }
        }

        public bool IsFund
        {
            // True for index funds and open-ended mutual funds; it is queued by the Security
            // setter because it depends only on Security.Type.
            get { return (this.Security.Type == SecurityType.Index_Fund || this.Security.Type == SecurityType.Open_ended_Mutual_Fund); }
        }

        public bool IsMinorCurrency { get; set; }
        
        private TimeAndSale _timeAndSaleInfo;
        public TimeAndSale TimeAndSaleInfo
        {
            get { return _timeAndSaleInfo; }
            set 
            { 
                _timeAndSaleInfo = value; 
                // A new args object is built on every set to carry the new value to listeners.
                // These objects compare by reference, so several sets before one flush queue
                // several entries, each delivering its own value.
                RaisePropertyChanged(new TimeAndSalePropertyChangedEventArgs("TimeAndSaleInfo", value)); 
            }
        }

        private string _fpsSymbol;
        public string FpsSymbol
        {
            get { return _fpsSymbol; }
            set { _fpsSymbol = value; RaisePropertyChanged("FpsSymbol"); }
        }

        #region Option quote information.

        public List<OptionTypes> OptionTypeList { get; set; }

        public OptionTypes OptionType { get; set; }

        #endregion
        #region Properties for USD quote adjustments.
        /// <summary>
        /// Backing field for USDQuote, declared above; null until ExchangeRate or the USDQuote
        /// setter assigns it.
        /// </summary>
        private USEquivalentQuoteValues _usdQuote;

        #endregion

        #region Options fields
        private double _delta;
        public double Delta
        {
            get { return Volatile.Read(ref _delta); }
            set { Volatile.Write(ref _delta, value); RaisePropertyChanged("Delta"); }
        }

        private double _gamma;
        public double Gamma
        {
            get { return Volatile.Read(ref _gamma); }
            set { Volatile.Write(ref _gamma, value); RaisePropertyChanged("Gamma"); }
        }

        private double _theta;
        public double Theta
        {
            get { return Volatile.Read(ref _theta); }
            set { Volatile.Write(ref _theta, value); RaisePropertyChanged("Theta"); }
        }

        private double _vega;
        public double Vega
        {
            get { return Volatile.Read(ref _vega); }
            set { Volatile.Write(ref _vega, value); RaisePropertyChanged("Vega"); }
        }

        private double _rho;
        public double Rho
        {
            get { return Volatile.Read(ref _rho); }
            set { Volatile.Write(ref _rho, value); RaisePropertyChanged("Rho"); }
        }

        private double _iVBid;
        public double IVBid
        {
            get { return Volatile.Read(ref _iVBid); }
            set { Volatile.Write(ref _iVBid, value); RaisePropertyChanged("IVBid"); }
        }

        private double _iVAsk;
        public double IVAsk
        {
            get { return Volatile.Read(ref _iVAsk); }
            set { Volatile.Write(ref _iVAsk, value); RaisePropertyChanged("IVAsk"); }
        }

        private double _iVMid;
        public double IVMid
        {
            get { return Volatile.Read(ref _iVMid); }
            set { Volatile.Write(ref _iVMid, value); RaisePropertyChanged("IVMid"); }
        }

        //needed to get formatting correct
        private string _bidPriceStringValue;
        /// <summary>
        /// _bidPriceStringValue above and these fields back the string-valued price properties and
        /// the five-day figures near the end of the class; those setters queue only when the new
        /// value differs.
        /// </summary>
        private string _askPriceStringValue;
        private string _lastPriceStringValue;
        private string _dayHighStringValue;
        private string _dayLowStringValue;
        private string _changeStringValue;
        private string _closePriceStringValue;
        private long _average5DayVolume;
        private double _volatility5Day;
        private string _futuresGroup;

        private double _intrinsicValue;
        public double IntrinsicValue
        {
            get { return Volatile.Read(ref _intrinsicValue); }
            set { Volatile.Write(ref _intrinsicValue, value); RaisePropertyChanged(IntrinsicValueArgs); }
        }

        private double _timeValue;
        public double TimeValue
        {
            get { return Volatile.Read(ref _timeValue); }
            set { Volatile.Write(ref _timeValue, value); RaisePropertyChanged(TimeValueArgs); }
        }

        #endregion

        #region VWAP

        private double _VWAP;
        public double VWAP
        {
            get 
            {
                // A stored zero means no VWAP, so the getter falls back to LastPrice, bid-adjusted
                // in "X" mode. CopyFrom reads the raw field instead, so the fallback value is
                // never copied as if it were a real VWAP.
                if (Volatile.Read(ref _VWAP) != 0)
                    return Volatile.Read(ref _VWAP);
                else
                    return LastPrice;
            }
            set { Volatile.Write(ref _VWAP, value); RaisePropertyChanged(VWAPArgs); }
        }
        #endregion

        #region Sector, InudstryGroup, Industry, SubIndustry Properties
        
        private string _sector;
        public string Sector
        {
            get
            {
                // Once a Security is present, an empty or null sector reads as "--"; only while
                // Security is null does the stored value come back unchanged. Industry,
                // IndustryGroup and SubIndustry follow the same rule.
                if (this.Security != null && String.IsNullOrEmpty(_sector))
                    return InvalidText;
                else
                    return _sector;
            }
            set 
            { 
                _sector = value; 
                RaisePropertyChanged(SectorArgs); 
            }
        }

        private string _industry;
        public string Industry
        {
            get
            {
                if (this.Security != null && String.IsNullOrEmpty(_industry))
                    return InvalidText;
                else
                    return _industry;
            }
            set 
            { 
                _industry = value; 
                RaisePropertyChanged(IndustryArgs); 
            }
        }

        private string _industryGroup;
        public string IndustryGroup
        {
            get
            {
                if (this.Security != null && String.IsNullOrEmpty(_industryGroup))
                    return InvalidText;
                else
                    return _industryGroup;
            }
            set 
            { 
                _industryGroup = value; 
                RaisePropertyChanged(IndustryGroupArgs); 
            }
        }

        private string _subIndustry;
        public string SubIndustry
        {
            get
            {
                if (this.Security != null && String.IsNullOrEmpty(_subIndustry))
                    return InvalidText;
                else
                    return _subIndustry;
            }
            set 
            { 
                _subIndustry = value; 
                RaisePropertyChanged(SubIndustryArgs); 
            }
        }

        // These properties are used by string.format when displaying quote contract data.
        // Note: Option Strike price is in the security object.
        public string ExchangeCode { get; set; }
        public string ExchangeShortName { get; set; }

        #endregion

        #region Live Vol Fields

        private bool _ivValuesUnavailable;

        /// <summary>
        /// The getter is private, so outside code can only set the flag. The setter queues the
        /// three IV display strings only on an actual change, since those strings are all the flag
        /// affects.
        /// </summary>
        public bool IVValuesUnavailable
        {
            private get { return _ivValuesUnavailable; }
            set
            {
                if (_ivValuesUnavailable != value)
                {
                    _ivValuesUnavailable = value;
                    RaisePropertyChanged(DisplayIVArgs);
                }
            }
        }

        private bool _hvValuesUnavailable;

        /// <summary>
        /// Same pattern as IVValuesUnavailable, for the four historical-volatility display strings.
        /// </summary>
        public bool HVValuesUnavailable
        {
            private get { return _hvValuesUnavailable; }
            set
            {
                if (_hvValuesUnavailable != value)
                {
                    _hvValuesUnavailable = value;
                    RaisePropertyChanged(DisplayHVArgs);
                }
            }
        }

        /// <summary>
        /// IV30 refers to upcoming 30-day moving implied volatility.
        /// </summary>
        private double _iv30;
        /// <summary>
        /// Each volatility setter queues both the raw value and its Display string, since the
        /// display string is formatted from the raw value.
        /// </summary>
        public double IV30
        {
            get { return Volatile.Read(ref _iv30); }
            set { Volatile.Write(ref _iv30, value); RaisePropertyChanged(AllIV30Args); }
        }

        /// <summary>
        /// IV60 refers to upcoming 60-day moving implied volatility.
        /// </summary>
        private double _iv60;
        public double IV60
        {
            get { return Volatile.Read(ref _iv60); }
            set { Volatile.Write(ref _iv60, value); RaisePropertyChanged(AllIV60Args); }
        }

        /// <summary>
        /// IV90 refers to upcoming 90-day moving implied volatility.
        /// </summary>
        private double _iv90;
        public double IV90
        {
            get { return Volatile.Read(ref _iv90); }
            set { Volatile.Write(ref _iv90, value); RaisePropertyChanged(AllIV90Args); }
        }

        /// <summary>
        /// HV10 refers to the past 10-day moving historical volatility.
        /// </summary>
        private double _hv10;
        public double HV10
        {
            get { return Volatile.Read(ref _hv10); }
            set { Volatile.Write(ref _hv10, value); RaisePropertyChanged(AllHV10Args); }
        }

        /// <summary>
        /// HV20 refers to the past 20-day moving historical volatility.
        /// </summary>
        private double _hv20;
        public double HV20
        {
            get { return Volatile.Read(ref _hv20); }
            set { Volatile.Write(ref _hv20, value); RaisePropertyChanged(AllHv20Args); }
        }

        /// <summary>
        /// HV30 refers to the past 30-day moving historical volatility.
        /// </summary>
        private double _hv30;
        public double HV30
        {
            get { return Volatile.Read(ref _hv30); }
            set { Volatile.Write(ref _hv30, value); RaisePropertyChanged(AllHv30Args); }
        }

        /// <summary>
        /// HV60 refers to the past 60-day moving historical volatility.
        /// </summary>
        private double _hv60;
        public double HV60
        {
            get { return Volatile.Read(ref _hv60); }
            set { Volatile.Write(ref _hv60, value); RaisePropertyChanged(AllHv60Args); }
        }

        /// <summary>
        /// Checks run in a fixed order: a quote that is not valid gives an empty string;
        /// inapplicable data gives "--"; a positive value gives the formatted number; an
        /// unavailable flag gives "--"; everything else, such as 0 with the flag off, gives empty.
        /// For example 23.456 formats as "23.46", while 0 with the unavailable flag set shows "--".
        /// </summary>
        private String DisplayFormattedValue(double lvValue, string formatString, bool valueUnavailable, bool valueInapplicable)
        {
            if (!IsValidQuote)
            {
                return string.Empty;
            }
            else if (valueInapplicable)
            {
                return InvalidText;
            }
            else if (lvValue > 0)
            {
                return lvValue.ToString(formatString);
            }
            else if (valueUnavailable)
            {
                return InvalidText;
            }
            else
            {
                return string.Empty;
            }
        }

        public string DisplayIV30
        {
            // Every IV and HV display passes the inverse of IsLiveVolDataApplicable as the
            // inapplicable flag, so a non-qualifying security shows "--" whatever its values; IV
            // strings use the IV flag and HV strings the HV flag.
            get { return DisplayFormattedValue(IV30, PriceFormat2DP, IVValuesUnavailable, !IsLiveVolDataApplicable); }
        }

        public string DisplayIV60
        {
            get { return DisplayFormattedValue(IV60, PriceFormat2DP, IVValuesUnavailable, !IsLiveVolDataApplicable); }
        }

        public string DisplayIV90
        {
            get { return DisplayFormattedValue(IV90, PriceFormat2DP, IVValuesUnavailable, !IsLiveVolDataApplicable); }
        }

        public string DisplayHV10
        {
            get { return DisplayFormattedValue(HV10, PriceFormat2DP, HVValuesUnavailable, !IsLiveVolDataApplicable); }
        }

        public string DisplayHV20
        {
            get { return DisplayFormattedValue(HV20, PriceFormat2DP, HVValuesUnavailable, !IsLiveVolDataApplicable); }
        }

        public string DisplayHV30
        {
            get { return DisplayFormattedValue(HV30, PriceFormat2DP, HVValuesUnavailable, !IsLiveVolDataApplicable); }
        }

        public string DisplayHV60
        {
            get { return DisplayFormattedValue(HV60, PriceFormat2DP, HVValuesUnavailable, !IsLiveVolDataApplicable); }
        }

        /// <summary>
        /// Calculated: A quote is LiveVol data applicable if:
        /// <para/>1) it's a common stock with a value in Primary Exchange, and that primary exchange is not Pink Sheets or otc bb; or
        /// <para/>2) it's an ADR
        /// </summary>
        public bool IsLiveVolDataApplicable
        {
            get
            {
                // The exchange names are compared without regard to case, so "OTC BB" is excluded
                // as well; an ADR qualifies whatever its exchange. The PrimaryExchange and
                // Security setters both queue this property because it depends on both.
                return Security != null &&
                    ((Security.Type == SecurityType.Common_Stock &&
                     !String.IsNullOrEmpty(this.PrimaryExchange) &&
                     !String.Equals(this.PrimaryExchange, "Pink Sheets", StringComparison.InvariantCultureIgnoreCase) &&
                     !String.Equals(this.PrimaryExchange, "otc bb", StringComparison.InvariantCultureIgnoreCase))
                     || (Security.Type == SecurityType.ADR));
            }
        }

        #endregion

        #region Market Breadth changes

        /// <summary>
        /// Maps a breadth indicator to the group of derived strings and percentages that need
        /// refreshing; an indicator with no case here queues nothing.
        /// </summary>
        private void RaiseMarketBarPropertyChanged(MarketBreadthIndicator indicator)
        {
            switch (indicator)
            {
                case MarketBreadthIndicator.Issues:
                    RaisePropertyChanged(_issuesArgs);
                    break;
                case MarketBreadthIndicator.HighsLows:
                    RaisePropertyChanged(_highArgs);
                    break;
                case MarketBreadthIndicator.Volume:
                    RaisePropertyChanged(_volumeArgs);
                    break;
            }
        }

        /// <summary>
        /// Formats the count through GetShortNumber, which ends with a space, then adds the label:
        /// 1500 advancing issues give "1500 Adv" and 2,500,000 give "2.5M Adv".
        /// </summary>
        public string IssuesAdvancingQuantity
        {
            get
            {
                double quantity = 0;
                quantity = this.AdvancingIssues;

                StringBuilder formattedQuantity = new StringBuilder();
                formattedQuantity.Append(GetShortNumber(quantity));
                formattedQuantity.Append("Adv");
                return formattedQuantity.ToString();
            }
        }

        public string HighsLowsAdvancingQuantity
        {
            get
            {
                double quantity = 0;
                quantity = this.NewHighs;

                StringBuilder formattedQuantity = new StringBuilder();
                formattedQuantity.Append(GetShortNumber(quantity));
                formattedQuantity.Append("New Highs");
                return formattedQuantity.ToString();
            }
        }

        public string VolumeAdvancingQuantity
        {
            get
            {
                double quantity = 0;
                quantity = this.VolumeAdvancing;

                StringBuilder formattedQuantity = new StringBuilder();
                formattedQuantity.Append(GetShortNumber(quantity));
                formattedQuantity.Append("Vol Adv");
                return formattedQuantity.ToString();
            }
        }

        public string IssuesDecliningQuantity
        {
            get
            {
                double quantity = 0;
                quantity = this.DecliningIssues;

                StringBuilder formattedQuantity = new StringBuilder();
                formattedQuantity.Append(GetShortNumber(quantity));
                formattedQuantity.Append("Dec");
                return formattedQuantity.ToString();
            }
        }

        public string HighsLowsDecliningQuantity
        {
            get
            {
                double quantity = 0;
                quantity = this.NewLows;

                StringBuilder formattedQuantity = new StringBuilder();
                formattedQuantity.Append(GetShortNumber(quantity));
                formattedQuantity.Append("New Lows");
                return formattedQuantity.ToString();
            }
        }

        public string VolumeDecliningQuantity
        {
            get
            {
                double quantity = 0;
                quantity = this.VolumeDeclining;

                StringBuilder formattedQuantity = new StringBuilder();
                formattedQuantity.Append(GetShortNumber(quantity));
                formattedQuantity.Append("Vol Dec");
                return formattedQuantity.ToString();
            }
        }

        /// <summary>
        /// The ratio is rounded to four decimals before scaling, which leaves two decimals in the
        /// percentage: 1234 of 3000 gives 0.411333, rounded to 0.4113, returned as about 41.13. A
        /// total of zero or less returns 0.
        /// </summary>
        public double IssuesAdvancingPercentage
        {
            get
            {
                double avdPer = 0;
                if (this.TotalIssues > 0)
                    avdPer = (double)this.AdvancingIssues / (double)this.TotalIssues;
                avdPer = Math.Round(avdPer, 4);
                return avdPer * 100;
            }
        }

        public double HighsLowsAdvancingPercentage
        {
            get
            {
                double avdPer = 0;
                // The highs/lows percentages use highs plus lows as the base rather than a stored
                // total: 30 highs and 10 lows give 40, so highs come out at 75 and lows at 25.
                // When both are zero each returns 0.
                double denominator = NewHighs + NewLows;
                if (denominator > 0)
                    avdPer = NewHighs / denominator;
                avdPer = Math.Round(avdPer, 4);
                return avdPer * 100;
            }
        }

        public double VolumeAdvancingPercentage
        {
            get
            {
                double avdPer = 0;
                if (this.TotalVolume > 0)
                    avdPer = (double)this.VolumeAdvancing / (double)this.TotalVolume;
                avdPer = Math.Round(avdPer, 4);
                return avdPer * 100;
            }
        }

        public double IssuesDecliningPercentage
        {
            get
            {
                double decPer = 0;
                if (this.TotalIssues > 0)
                    decPer = (double)this.DecliningIssues / (double)this.TotalIssues;
                decPer = Math.Round(decPer, 4);
                return decPer * 100;
            }
        }
        public double HighsLowsDecliningPercentage
        {
            get
            {
                
                double decPer = 0;
                double denominator = NewHighs + NewLows;
                if (denominator > 0)
                    decPer = NewLows / denominator;
                decPer = Math.Round(decPer, 4);
                return decPer * 100;
            }
        }
        public double VolumeDecliningPercentage
        {
            get
            {
                double decPer = 0;
                if (this.TotalVolume > 0)
                    decPer = (double)this.VolumeDeclining / (double)this.TotalVolume;
                decPer = Math.Round(decPer, 4);
                return decPer * 100;
            }
        }

        /// <summary>
        /// Picks a scale by magnitude and always ends with a space: 2,345,678,901 gives "2.35B ";
        /// 250,000,000 gives "250M " with no decimals; 456,789 gives "0.5M " because from 100,000
        /// upward values are shown in millions to one decimal; 950 gives "950 ". The rounding is
        /// Math.Round's default, which rounds midpoints to even.
        /// </summary>
        private string GetShortNumber(double Quantity)
        {
            StringBuilder sb = new StringBuilder();
            if (Quantity >= 1000000000.00)
            {
                Quantity = Quantity / 1000000000.00;
                sb.Append(Math.Round(Quantity, 2));
                sb.Append("B");
            }
            else if (Quantity >= 100000000.00)
            {
                Quantity = Quantity / 1000000.00;
                sb.Append(Math.Round(Quantity, 0));
                sb.Append("M");
            }
            else if (Quantity >= 100000.00)
            {
                Quantity = Quantity / 1000000.00;
                sb.Append(Math.Round(Quantity, 1));
                sb.Append("M");
            }
            else
            {
                sb.Append(Quantity);
            }
            sb.Append(" ");
            return sb.ToString();
        }

        #endregion

        #region Convenience Properties added for permutation controls
        public string Last
        {
            get
            {
                // Multiplies the possibly bid-adjusted price by CurrencyDivisor and uses default
                // double formatting: a last of 12.5 with divisor 100 gives "1250". Invalid quotes
                // give an empty string. Ask and Bid below work the same way.
                return this.IsValidQuote ? (this.LastPrice * this.CurrencyDivisor).ToString() : string.Empty;
            }
        }

        public string Ask
        {
            get
            {

                return this.IsValidQuote ? (this.AskPrice * this.CurrencyDivisor).ToString() : string.Empty;
            }
        }

        public string Bid
        {
            get
            {
                return this.IsValidQuote ? (this.BidPrice * this.CurrencyDivisor).ToString() : string.Empty;
            }
        }

        public string DisplayBid
        {
            get
            {
                // Foreign-exchange quotes show the preformatted BidPriceStringValue with two to
                // four decimals; all other types format BidPrice to exactly two. The
                // BidPriceStringValue setter queues DisplayBid for this reason.
                return (this.Security.Type == SecurityType.FreignExchange) ? BidPriceStringValue : BidPrice.ToString(PriceFormat2DP);
            }
        }

        public string DisplayAsk
        {
            get
            {
                return (this.Security.Type == SecurityType.FreignExchange) ? AskPriceStringValue : AskPrice.ToString(PriceFormat2DP);
            }
        }
        #endregion

        public string FuturesGroup
        {
            get { return _futuresGroup; }
            set
            {
                // Queues only on a real change, unlike most setters here, which queue on every
                // write.
                if (_futuresGroup != value)
                {
                    _futuresGroup = value;
                    RaisePropertyChanged("FuturesGroup");
                }
            }
        }

        #region string properties
        /// <summary>
        /// Text that parses as a double is reformatted with two to four decimals, so "1234.5"
        /// becomes "1,234.50" and "1.234567" becomes "1.2346" under comma grouping; text that does
        /// not parse, including null, is returned unchanged. Parsing uses the current culture.
        /// </summary>
        protected string GetFormattedDoubleToString(string value)
        {
            double valueToFormat;
            if (Double.TryParse(value, out valueToFormat))
            {
                return valueToFormat.ToString(NUMFORM_CS_2_4DP);
            }
            else
            {
                return value;
            }
        }

        public string BidPriceStringValue
        {
            get { return _bidPriceStringValue; }
            set
            {
                string newValue = GetFormattedDoubleToString(value);
                // The comparison uses the formatted text, so "1.5" and "1.50" count as the same
                // value and queue nothing the second time.
                if (_bidPriceStringValue != newValue)
                {
                    _bidPriceStringValue = newValue;
                    RaisePropertyChanged("BidPriceStringValue");
                    // DisplayBid shows this string for foreign-exchange quotes, so it is queued
                    // together with the string property itself.
                    RaisePropertyChanged(DisplayBidArgs);
                }
            }
        }

        public string AskPriceStringValue
        {
            get { return _askPriceStringValue; }
            set
            {
                string newValue = GetFormattedDoubleToString(value);
                if (_askPriceStringValue != newValue)
                {
                    _askPriceStringValue = newValue;
                    RaisePropertyChanged("AskPriceStringValue");
                    RaisePropertyChanged(DisplayAskArgs);
                }
            }
        }

        public string LastPriceStringValue
        {
            get { return _lastPriceStringValue; }
            set
            {
                string newValue = GetFormattedDoubleToString(value);
                if (_lastPriceStringValue != newValue)
                {
                    _lastPriceStringValue = newValue;
                    RaisePropertyChanged("LastPriceStringValue");
                }
            }
        }

        public string DayHighStringValue
        {
            get { return _dayHighStringValue; }
            set
            {
                string newValue = GetFormattedDoubleToString(value);
                if (_dayHighStringValue != newValue)
                {
                    _dayHighStringValue = newValue;
                    RaisePropertyChanged("DayHighStringValue");
                }
            }
        }

        public string DayLowStringValue
        {
            get { return _dayLowStringValue; }
            set
            {
                string newValue = GetFormattedDoubleToString(value);
                if (_dayLowStringValue != newValue)
                {
                    _dayLowStringValue = newValue;
                    RaisePropertyChanged("DayLowStringValue");
                }
            }
        }

        public string ChangeStringValue
        {
            get { return _changeStringValue; }
            set
            {
                string newValue = GetFormattedDoubleToString(value);
                if (_changeStringValue != newValue)
                {
                    _changeStringValue = newValue;
                    RaisePropertyChanged("ChangeStringValue");
                }

            }
        }

        public string ClosePriceStringValue
        {
            get { return _closePriceStringValue; }
            set
            {
                string newValue = GetFormattedDoubleToString(value);
                if (_closePriceStringValue != newValue)
                {
                    _closePriceStringValue = newValue;
                    RaisePropertyChanged("ClosePriceStringValue");
                }
            }
        }

        public long Average5DayVolume
        {
            get { return Volatile.Read(ref _average5DayVolume); }
            set
            {
                // Queues only when the value actually changes; the comparison reads the field
                // directly while the write goes through Volatile.
                if (_average5DayVolume != value)
                {
                    Volatile.Write(ref _average5DayVolume, value);
                    RaisePropertyChanged("Average5DayVolume");
                }
            }
        }

        public double Volatility5Day
        {
            get { return Volatile.Read(ref _volatility5Day); }
            set
            {
                if (_volatility5Day != value)
                {
                    Volatile.Write(ref _volatility5Day, value);
                    RaisePropertyChanged("Volatility5Day");
                }
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Resets every field through its public setter, so each reset also queues its
        /// notifications; they are published only on the next Dispose. Values with derived
        /// behaviour are reset to their neutral states: CurrencyDivisor to 1, VWAP to 0 so it falls
        /// back to LastPrice, and the sector strings to empty so they read as "--".
        /// </summary>
        public void Clear()
        {
            // Security is replaced first so that later setters that read it, such as BidPrice when
            // choosing its notification set, see the new object rather than the previous quote's.
            this.Security = new Security();
            this.IsRealTimeQuote = false;
            UserSymbol = String.Empty;
            Tick = string.Empty;
            LastDateTime = null;
            LastExchange = string.Empty;
            LastSize = 0;
            ExtendedLastSize = 0;
            LastPrice = 0;
            ClosePrice = 0;
            CloseDate = string.Empty;
            Volume = 0;
            VWAP = 0;
            BidSize = 0;
            BidPrice = 0;
            BidExchange = string.Empty;
            BidDayLow = 0;
            BidDayHigh = 0;
            Average10DayVolume = 0;
            Average90DayVolume = 0;
            DayHigh = 0;
            DayLow = 0;
            EPS = 0;
            PERatio = 0;
            PrimaryExchange = string.Empty;
            YearHigh = 0;
            YearLow = 0;
            YearHighDate = string.Empty;
            YearLowDate = string.Empty;
            AskSize = 0;
            AskPrice = 0;
            AskExchange = string.Empty;
            AskDayLow = 0;
            AskDayHigh = 0;
            Change = 0;
            ChangePercent = 0;
            RVSubject = string.Empty;
            OpenPrice = 0;
            OpenInterest = 0;
            OfferPrice = 0;
            LoadPercent = 0;
            ContractHigh = 0;
            ContractLow = 0;
            ContractHighDate = string.Empty;
            ContractLowDate = string.Empty;
            ContractSize = 0;
            StrikePrice = 0;
            UnderlyingSymbol = string.Empty;
            Dividend = 0;
            DividendDate = string.Empty;
            ExDividendDate = string.Empty;
            BlockTrades = 0;
            BlockTradeVolume = 0;
            Yield = 0;
            SplitFactor = 0;
            Condition = string.Empty;
            UPC = string.Empty;
            FinancialStat = string.Empty;
            Currency = string.Empty;
            CurrencySymbol = string.Empty;
            // 1 is the neutral divisor, so Ask, Bid and Last show the plain prices; the setter
            // would turn 0 into 1 anyway.
            CurrencyDivisor = 1;
            AdvancingIssues = 0;
            DecliningIssues = 0;
            UnchangedIssues = 0;
            TotalIssues = 0;
            NewHighs = 0;
            NewLows = 0;
            VolumeAdvancing = 0;
            VolumeDeclining = 0;
            VolumeUnchanged = 0;
            TotalVolume = 0;
            ActivityDateTimeLast = null;
            ExtendedLastPrice = 0;
            ExtendedLastDateTime = null;
            BidTime = null;
            AskTime = null;
            QuoteDate = null;
            // USDQuote is set to null and then ExchangeRate to 0, whose setter creates a new empty
            // USDQuote, so a cleared quote still ends with a non-null USDQuote.
            USDQuote = null;
            ExchangeRate = 0;
            CurrencyAskPrice = 0;
            CurrencyBidPrice = 0;
            CurrencyLastPrice = 0;
            Delta = 0;
            Gamma = 0;
            Theta = 0;
            Vega = 0;
            Rho = 0;
            IVBid = 0;
            IVMid = 0;
            IVAsk = 0;
            IntrinsicValue = 0;
            TimeValue = 0;
            IV30 = 0;
            IV60 = 0;
            IV90 = 0;
            HV10 = 0;
            HV20 = 0;
            HV30 = 0;
            HV60 = 0;
            Sector = string.Empty;
            IndustryGroup = string.Empty;
            Industry = string.Empty;
            SubIndustry = string.Empty;
        }

        /// <summary>
        /// Copies the other quote's values onto this instance through the public setters, so every
        /// copied value queues its notifications, and then calls Dispose to publish the whole
        /// batch. The argument and its Security must not be null.
        /// </summary>
        public void CopyFrom(Quote quote)
        {
            // Fields are copied into the existing Security object instead of replacing it, so any
            // code holding that Security keeps seeing current values; the Security setter and its
            // notifications are not involved.
            this.Security.Symbol = quote.Security.Symbol;
            this.Security.Cusip = quote.Security.Cusip;
            this.Security.Description = quote.Security.Description;
            this.Security.OptionStrikePrice = quote.Security.OptionStrikePrice;
            // SCCode is copied before any price, so BidPrice's setter below sees the new code when
            // it chooses which notifications to queue.
            this.Security.SCCode = quote.Security.SCCode;
            this.Security.Type = quote.Security.Type;
            this.Security.TradingSymbol = quote.Security.TradingSymbol;
            this.Security.ISIN = quote.Security.ISIN;
            this.Security.SEDOL = quote.Security.SEDOL;
            this.Security.CallPutIndicator = quote.Security.CallPutIndicator;
            this.Security.IsQuoteable = quote.Security.IsQuoteable;
            this.Security.IsTradable = quote.Security.IsTradable;
            this.Security.OptionExpirationDate = quote.Security.OptionExpirationDate;
            this.FpsSymbol = quote.FpsSymbol;
            this.AskDayHigh = quote.AskDayHigh;
            this.AskDayLow = quote.AskDayLow;
            this.AskExchange = quote.AskExchange;
            this.AskPrice = quote.AskPrice;
            this.AskSize = quote.AskSize;
            this.Average10DayVolume = quote.Average10DayVolume;
            this.Average90DayVolume =quote.Average90DayVolume;
            this.BidDayHigh = quote.BidDayHigh;
            this.BidDayLow = quote.BidDayLow;
            this.BidExchange = quote.BidExchange;
            this.BidPrice = quote.BidPrice;
            this.BidSize = quote.BidSize;
            this.Change = quote.Change;
            this.ChangePercent = quote.ChangePercent;
            this.CloseDate = quote.CloseDate;
            this.ClosePrice = quote.ClosePrice;
            this.ContractHigh = quote.ContractHigh;
            this.ContractHighDate = quote.ContractHighDate;
            this.ContractLow = quote.ContractLow;
            this.ContractLowDate = quote.ContractLowDate;
            this.ContractSize = quote.ContractSize;
            this.DayHigh = quote.DayHigh;
            this.DayLow = quote.DayLow;
            this.Dividend = quote.Dividend;
            this.DividendDate = quote.DividendDate;
            this.EPS = quote.EPS;
            this.ExDividendDate = quote.ExDividendDate;
            this.LastDateTime = quote.LastDateTime;
            this.LastTickTimeReset = quote.LastTickTimeReset;
            this.LastExchange = quote.LastExchange;
            this.LastPrice = quote.LastPrice;
            this.LastSize = quote.LastSize;
            this.ExtendedLastSize = quote.ExtendedLastSize;
            this.LoadPercent = quote.LoadPercent;
            this.OfferPrice = quote.OfferPrice;
            this.OpenInterest = quote.OpenInterest;
            this.OpenPrice = quote.OpenPrice;
            this.PERatio = quote.PERatio;
            this.PrimaryExchange = quote.PrimaryExchange;
            this.IsRealTimeQuote = quote.IsRealTimeQuote;
            this.RVSubject = quote.RVSubject;
            this.StrikePrice = quote.StrikePrice;
            this.Tick = quote.Tick;
            this.UnderlyingSymbol = quote.UnderlyingSymbol;
            this.UserSymbol = quote.UserSymbol;
            this.Volume = quote.Volume;
            // Reads the raw field instead of the getter: a source with no VWAP copies as zero and
            // keeps falling back to LastPrice here.
            this.VWAP = Volatile.Read(ref quote._VWAP);
            this.YearHigh = quote.YearHigh;
            this.YearHighDate = quote.YearHighDate;
            this.YearLow = quote.YearLow;
            this.YearLowDate = quote.YearLowDate;
            this.BlockTrades = quote.BlockTrades;
            this.BlockTradeVolume = quote.BlockTradeVolume;
            this.Yield = quote.Yield;
            this.SplitFactor = quote.SplitFactor;
            this.Condition = quote.Condition;
            this.UPC = quote.UPC;
            this.FinancialStat = quote.FinancialStat;
            this.Currency = quote.Currency;
            this.CurrencySymbol = quote.CurrencySymbol;
            this.CurrencyDivisor = quote.CurrencyDivisor;
            this.AdvancingIssues = quote.AdvancingIssues;
            this.DecliningIssues = quote.DecliningIssues;
            this.UnchangedIssues = quote.UnchangedIssues;
            this.TotalIssues = quote.TotalIssues;
            this.NewHighs = quote.NewHighs;
            this.NewLows = quote.NewLows;
            this.VolumeAdvancing = quote.VolumeAdvancing;
            this.VolumeDeclining = quote.VolumeDeclining;
            this.VolumeUnchanged = quote.VolumeUnchanged;
            this.TotalVolume = quote.TotalVolume;
            this.ActivityDateTimeLast = quote.ActivityDateTimeLast;
            this.ExtendedLastPrice = quote.ExtendedLastPrice;
            this.ExtendedLastDateTime = quote.ExtendedLastDateTime;
            this.BidTime = quote.BidTime;
            this.AskTime = quote.AskTime;
            this.QuoteDate = quote.QuoteDate;
            CurrencyAskPrice = quote.CurrencyAskPrice;
            CurrencyBidPrice = quote.CurrencyBidPrice;
            CurrencyLastPrice = quote.CurrencyLastPrice;
            // The USD-equivalent values are copied only when both quotes have a USDQuote object;
            // no new object is created here.
            if (this.USDQuote != null && quote.USDQuote != null)
            {
                this.USDQuote.AskPrice = quote.USDQuote.AskPrice;
                this.USDQuote.BidPrice = quote.USDQuote.BidPrice;
                this.USDQuote.Change = quote.USDQuote.Change;
                this.USDQuote.ClosePrice = quote.USDQuote.ClosePrice;
                this.USDQuote.DayHigh = quote.USDQuote.DayHigh;
                this.USDQuote.DayLow = quote.USDQuote.DayLow;
                this.USDQuote.Dividend = quote.USDQuote.Dividend;
                this.USDQuote.EPS = quote.USDQuote.EPS;
                this.USDQuote.ExchangeRate = quote.USDQuote.ExchangeRate;
                this.USDQuote.LastPrice = quote.USDQuote.LastPrice;
                this.USDQuote.OpenPrice = quote.USDQuote.OpenPrice;
                this.USDQuote.YearHigh = quote.USDQuote.YearHigh;
                this.USDQuote.YearLow = quote.USDQuote.YearLow;
            }
            Delta = quote.Delta;
            Gamma = quote.Gamma;
            Theta = quote.Theta;
            Vega = quote.Vega;
            Rho = quote.Rho;
            IVBid = quote.IVBid;
            IVMid = quote.IVMid;
            IVAsk = quote.IVAsk;
            IntrinsicValue = quote.IntrinsicValue;
            TimeValue = quote.TimeValue;
            Sector = quote.Sector;
            IndustryGroup = quote.IndustryGroup;
            Industry = quote.Industry;
            SubIndustry = quote.SubIndustry;

            // Publishes everything queued by the copy, together with anything queued earlier, as
            // one batch on the dispatcher.
            Dispose();
        }
 
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Starting with an empty delegate means the invocation in Dispose always has a target,
        /// even before any handler subscribes or after all subscribers leave.
        /// </summary>
        private PropertyChangedEventHandler _propertyChangedEventHandlerValue = delegate { };
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChangedEventHandlerValue += value; }
            remove { _propertyChangedEventHandlerValue -= value; }
        }

        /// <summary>
        /// Pending notifications waiting for the next Dispose. Being a set, it keeps one entry per
        /// args object, so reused static args collapse to one event per flush, while args built
        /// from a string are new objects each time and may repeat.
        /// </summary>
        private HashSet<PropertyChangedEventArgs> changedProperties = new HashSet<PropertyChangedEventArgs>();

        /// <summary>
        /// Guards only changedProperties; the property values themselves are read and written
        /// without this lock, through Volatile or plain field access.
        /// </summary>
        private object synchronize = new object();

        /// <summary>
        /// None of these overloads raises an event; each only adds args to the pending set under
        /// the lock, and Dispose later delivers them.
        /// </summary>
        private void RaisePropertyChanged(PropertyChangedEventArgs[] propertyArgs)
        {
            lock (synchronize)
            {
                foreach (PropertyChangedEventArgs args in propertyArgs)
                {
                    changedProperties.Add(args);
                }
            }
        }

        /// <summary>
        /// Builds a new args object on every call, so repeated sets of a string-named property
        /// before a flush can leave more than one entry for the same name.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            lock (synchronize)
            {
                changedProperties.Add(new PropertyChangedEventArgs(propertyName));
            }
        }

        private void RaisePropertyChanged(PropertyChangedEventArgs propertyArg)
        {
            lock (synchronize)
            {
                changedProperties.Add(propertyArg);
            }
        }

        // Publishes all collected property changes on the UI thread.
        public void Dispose()
        {
            // The lock covers the snapshot and the clear, so a notification queued by another
            // thread lands either in this batch or in the next one and is never lost between them.
            lock (synchronize)
            {
                if (changedProperties.Count > 0)
                {
                    // Runs later on the UI thread and raises PropertyChanged once per queued args;
                    // the order follows the array's enumeration, which is not guaranteed to match
                    // the order the setters ran in.
                    Action<PropertyChangedEventArgs[]> action = (hash) =>
                        {
                            foreach (PropertyChangedEventArgs arg in hash)
                            {
                                this._propertyChangedEventHandlerValue(this, arg);
                            }
                        };
                    // ToArray takes a copy before the set is cleared, so the posted batch is
                    // unaffected by the clear and by later sets. BeginInvoke returns at once, so
                    // handlers run after Dispose returns, at Background priority. A running WPF
                    // Application is required here, since Application.Current is null without one.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action as Delegate, changedProperties.ToArray());
                    changedProperties.Clear();
                }
            }
        }
        #endregion

        /// <summary>
        /// Carries the new TimeAndSale value along with the property name, so a listener can read
        /// the value delivered with each event rather than the quote's current one, which may
        /// already have moved on by the time the batch runs.
        /// </summary>
        public class TimeAndSalePropertyChangedEventArgs : PropertyChangedEventArgs
        {
            private TimeAndSale _value;

            public TimeAndSalePropertyChangedEventArgs(string propertyName, TimeAndSale ts)
                : base(propertyName)
            {
                _value = ts;
            }

            public virtual TimeAndSale Value
            {
                get { return _value; }
            }
        }
    }
}
