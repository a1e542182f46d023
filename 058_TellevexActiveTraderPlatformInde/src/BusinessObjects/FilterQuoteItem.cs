/*
 * Models one row of a filter result: the filter's symbol and field id, a sort value, a stock quote
 * and an optional option quote, and many plain numeric fields filled from the result set. Display
 * properties such as LastPrice and Volume read from DisplayQuoteData. DisplayQuoteData is the
 * option quote when OptionSymbol is set and the stock quote otherwise. Once QuoteData or
 * OptionQuoteData is assigned, SubscribeToQuoteChanges attaches to the quote, or waits for it to
 * arrive. It then turns each quote change into a change notification for the matching display
 * property, and UnSubscribeFromQuoteChanges detaches those handlers from both containers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.PAL;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Contains the data returned from the filter result set
    /// </summary>
    public class FilterQuoteItem : ObservableObject
    {

        /// <summary>
        /// The original filter symbol that Activ returns
        /// </summary>
        public string ActivFilterSymbol { get; set; }
        /// <summary>
        /// The field id from the corresponding filter definition
        /// </summary>
        public int FieldId { get; set; }

        /// <summary>
        /// Event args for the display properties that mirror quote fields; the quote handlers raise
        /// them when the matching quote field changes.
        /// </summary>
        private static PropertyChangedEventArgs _lastPriceEventArgs = new PropertyChangedEventArgs("LastPrice");
        private static PropertyChangedEventArgs _changeEventArgs = new PropertyChangedEventArgs("Change");
        private static PropertyChangedEventArgs _displayChangeEventArgs = new PropertyChangedEventArgs("DisplayChange");
        private static PropertyChangedEventArgs _percentChangeEventArgs = new PropertyChangedEventArgs("PercentChange");
        private static PropertyChangedEventArgs _displayPercentChangeEventArgs = new PropertyChangedEventArgs("DisplayPercentChange");
        private static PropertyChangedEventArgs _bidPriceEventArgs = new PropertyChangedEventArgs("BidPrice");
        private static PropertyChangedEventArgs _askPriceEventArgs = new PropertyChangedEventArgs("AskPrice");
        private static PropertyChangedEventArgs _volumeEventArgs = new PropertyChangedEventArgs("Volume");
        private static PropertyChangedEventArgs _lastDateTimeEventArgs = new PropertyChangedEventArgs("LastDateTime");

        /// <summary>
        /// All mirrored properties in one array, raised together when a quote first becomes
        /// available so every quote column refreshes at once.
        /// </summary>
        private static PropertyChangedEventArgs[] _quoteEventArgs = new PropertyChangedEventArgs[] {
                                                                        _lastPriceEventArgs,
                                                                        _changeEventArgs,
                                                                        _displayChangeEventArgs,
                                                                        _percentChangeEventArgs,
                                                                        _displayPercentChangeEventArgs,
                                                                        _bidPriceEventArgs,
                                                                        _askPriceEventArgs,
                                                                        _volumeEventArgs,
                                                                        _lastDateTimeEventArgs
                                                                    };

        /// <summary>
        /// The setter raises both SortFieldValue and SortFieldValueFormatted on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public double SortFieldValue
        {
            get
            {
                return _sortFieldValue;
            }
            set
            {
                _sortFieldValue = value;
                this.RaisePropertyChanged(SortFieldValuePropertyChangedEventArgs);
                this.RaisePropertyChanged(SortFieldValueFormattedPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// With the current culture's separators, "#,0.00##" keeps two to four decimals (1234.5
        /// gives "1,234.50", 0.12345 gives "0.1235"), and "#,0" drops decimals (1234567 gives
        /// "1,234,567").
        /// </summary>
        protected const string NUMFORM_CS_2_4DP = "#,0.00##";
        protected const string NUMFORM_CS_NODP = "#,0";
        /// <summary>
        /// Filter identifiers compared with the result of GetOriginalFilterSymbol to choose the
        /// sort value format.
        /// </summary>
        private const string StochasticBullRunCorrectionSymbol = "R33-9A";
        private const string StochasticBearishTurnoverSymbol = "R33-10A";
        private const string BearishMorningMomentumSymbol = "R33-20A";

        /// <summary>
        /// Computed on each read with no setter of its own; the SortFieldValue setter raises its
        /// notification.
        /// </summary>
        public string SortFieldValueFormatted
        {
            get
            {
                string originalFieldSymbol = GetOriginalFilterSymbol();
                // These three filters always show at least two decimals, so 3.5 shows as "3.50".
                // Any other filter uses "#,0.##", which shows 3.5 as "3.5" and 12 as "12".
                if (originalFieldSymbol == StochasticBullRunCorrectionSymbol || originalFieldSymbol == StochasticBearishTurnoverSymbol || originalFieldSymbol == BearishMorningMomentumSymbol)
                {
                    return _sortFieldValue.ToString(NUMFORM_CS_2_4DP);
                }
                else
                {
                    return _sortFieldValue.ToString("#,0.##");
                }
            }
        }

        /// <summary>
        /// Date, Time, QuoteSymbol and OptionSymbol setters raise a notification on every
        /// assignment without comparing values.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
                this.RaisePropertyChanged(DatePropertyChangedEventArgs);
            }
        }

        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                this.RaisePropertyChanged(DatePropertyChangedEventArgs);
            }
        }

        public string QuoteSymbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                _symbol = value;
                this.RaisePropertyChanged(QuoteSymbolPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// A non-empty OptionSymbol makes DisplayQuoteData return the option container instead of
        /// the stock one.
        /// </summary>
        public string OptionSymbol
        {
            get
            {
                return _optionSymbol;
            }
            set
            {
                _optionSymbol = value;
                this.RaisePropertyChanged(OptionSymbolPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Replacing the stock container raises QuoteData and DisplayQuoteData, since the displayed
        /// quote may be this one. Assigning the same container again raises nothing. The setter
        /// attaches no handler, so SubscribeToQuoteChanges must follow for live updates.
        /// </summary>
        public QuoteItem QuoteData
        {
            get
            {
                return _quoteData;
            }
            set
            {
                if (_quoteData != value)
                {
                    _quoteData = value;
                    RaisePropertyChanged(QuoteDataPropertyChangedEventArgs);
                    RaisePropertyChanged(DisplayQuoteDataPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Works like QuoteData for the option container; DisplayQuoteData uses it only while
        /// OptionSymbol is non-empty.
        /// </summary>
        public QuoteItem OptionQuoteData
        {
            get
            {
                return _optionQuoteData;
            }
            set
            {
                if (_optionQuoteData != value)
                {
                    _optionQuoteData = value;
                    RaisePropertyChanged(OptionQuoteDataPropertyChangedEventArgs);
                    RaisePropertyChanged(DisplayQuoteDataPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Chooses by OptionSymbol alone. With a symbol set but OptionQuoteData still null it
        /// returns null, and the quote-derived properties fall back to blank or zero.
        /// </summary>
        public QuoteItem DisplayQuoteData
        {
            get
            {
                if (!string.IsNullOrEmpty(this.OptionSymbol))
                {
                    return this.OptionQuoteData;
                }

                return this.QuoteData;
            }
        }

        /// <summary>
        /// These auto-properties raise no change notification, so a bound view does not refresh if
        /// they change after binding.
        /// </summary>
        public string CompanyName { get; set; }
        public double LastDollar { get; set; }
        public double LastChangeDollar { get; set; }
        public long OptionVolume { get; set; }
        public double AverageOptionVolume { get; set; }
        public double PercentAverageVolume { get; set; }
        public long CallVolume { get; set; }
        public long PutVolume { get; set; }
        public double OpenInterest { get; set; }
        public double PercentChangeInOpenInterest { get; set; }
        public double PercentChangeInImpliedVolatility { get; set; }
        public double AverageOpenInterest { get; set; }
        public double PercentAverageOpenInterest { get; set; }
        public double IV30 { get; set; }
        public double IV30Change { get; set; }
        public double IV30FiveDayClose { get; set; }
        public double IV30Increase { get; set; }
        public double IV30Decrease { get; set; }
        public double IV30OneDayClose { get; set; }
        public double HV30 { get; set; }
        public double Spread { get; set; }
        public double OTMCallsOnTheAskPrice { get; set; }
        public double OTMCallsPercentage { get; set; }
        public double OTMPutsOnTheAskPrice { get; set; }
        public double OTMPutsPercentage { get; set; }
        public double NetDelta { get; set; }
        public double MonthFirst { get; set; }
        public double MonthSecond { get; set; }
        public double MonthThird { get; set; }
        public DateTime EarningsDate { get; set; }
        public double UnderlyingPriceHigh { get; set; }
        public double UnderlyingPriceLow { get; set; }
        public double UnderlyingPricePercentile { get; set; }

        public double UnderlyingClosePrice { get; set; }
        public double UnderlyingLastPrice { get; set; }
        public double UndertlyingLastChangePrice { get; set; }
        public double UnderlyingHighPrice { get; set; }
        public double UnderlyingLowPrice { get; set; }
        public double UnderlyingOpenPrice { get; set; }
        public double UnderlyingChangeFromClosePercentage { get; set; }
        public double UnderlyingChangeFromOpenPercentage { get; set; }
        public double UnderlyingPriceGainFromOpen { get; set; }
        public double HV10Volatity { get; set; }
        public double HV180Volatity { get; set; }
        public double HV20Volatity { get; set; }
        public double HV30Volatity { get; set; }
        public double HV30OneDayCloseVolatity { get; set; }
        public double HV30ThreeDayCloseVolatity { get; set; }
        public double HV30FiveDayCloseVolatity { get; set; }
        public double HV30PercentileVolatity { get; set; }
        public double HV360Volatity { get; set; }
        public double HV60Volatity { get; set; }
        public double HV60OneDayCloseVolatity { get; set; }
        public double HV60ThreeDayCloseVolatity { get; set; }
        public double HV60FiveDayCloseVolatity { get; set; }
        public double HV90Volatity { get; set; }
        public double HV90OneDayCloseVolatity { get; set; }
        public double HV90ThreeDayCloseVolatity { get; set; }
        public double HV90FiveDayCloseVolatity { get; set; }
        public double IV30Volatity { get; set; }
        public double IV30OneDayCloseVolatity { get; set; }
        public double IV30ThreeDayCloseVolatity { get; set; }
        public double IV30FiftyTwoWeekHighVolatity { get; set; }
        public double IV30FiftyTwoWeekLowVolatity { get; set; }
        public double IV30FiveDayChangeVolatity { get; set; }
        public double IV30FiveDayCloseVolatity { get; set; }
        public double IV30ChangeVolatity { get; set; }
        public double IV30OpenVolatity { get; set; }
        public double IV30PercentileVolatity { get; set; }
        public double IV30PercentageChangeVolatity { get; set; }
        public double IV360Volatity { get; set; }
        public double IV60Volatity { get; set; }
        public double IV60OneDayCloseVolatity { get; set; }
        public double IV60ThreeDayCloseVolatity { get; set; }
        public double IV60FiveDayChangeVolatity { get; set; }
        public double IV60FiveDayCloseVolatity { get; set; }
        public double IV60ChangeVolatity { get; set; }
        public double IV60PercentileVolatity { get; set; }
        public double IV60PercentageChangeVolatity { get; set; }
        public double IV90Volatity { get; set; }
        public double IV90OneDayCloseVolatity { get; set; }
        public double IV90ThreeDayCloseVolatity { get; set; }
        public double IV90FiveDayChangeVolatity { get; set; }
        public double IV90FiveDayCloseVolatity { get; set; }
        public double IV90ChangeVolatity { get; set; }
        public double IV90PercentileVolatity { get; set; }
        public double IV90PercentageChangeVolatity { get; set; }
        public double SigmaOneVolatity { get; set; }
        public double SigmaOneChangeVolatity { get; set; }
        public double SigmaOnePercentageChangeVolatity { get; set; }
        public double SigmaTwoVolatity { get; set; }
        public double SigmaTwoChangeVolatity { get; set; }
        public double SigmaTwoPercentageChangeVolatity { get; set; }
        public double SigmaThreeVolatity { get; set; }
        public double SigmaThreeChangeVolatity { get; set; }
        public double SigmaThreePercentageChangeVolatity { get; set; }
        public double SigmaFourVolatity { get; set; }
        public double SigmaFiveVolatity { get; set; }
        public double SigmaSixVolatity { get; set; }
        public double SigmaSevenVolatity { get; set; }
        public double SigmaEightVolatity { get; set; }
        public double HV180VsIV30VolumeDifference { get; set; }
        public double HV180VsIV60VolumeDifference { get; set; }
        public double IV30VsHV10VolumeDifference { get; set; }
        public double IV30VsHV20VolumeDifference { get; set; }
        public double IV30VsHV30VolumeDifference { get; set; }
        public double IV30VsIV60VolumeDifference { get; set; }
        public double IV30VsIV90VolumeDifference { get; set; }
        public double IV360VsHV60VolumeDifference { get; set; }
        public double IV60VsHV10VolumeDifference { get; set; }
        public double IV60VsHV20VolumeDifference { get; set; }
        public double IV60VsHV30VolumeDifference { get; set; }
        public double IV60VsHV60VolumeDifference { get; set; }
        public double IV60VsIV90VolumeDifference { get; set; }
        public double IV90VsHV10VolumeDifference { get; set; }
        public double IV90VsHV20VolumeDifference { get; set; }
        public double IV90VsHV30VolumeDifference { get; set; }
        public double IV90VsHV90VolumeDifference { get; set; }
        public double SigmaOneSigmaTwoRatioVolumeDifference { get; set; }
        public double SigmaOneSigmaThreeRatioVolumeDifference { get; set; }
        public double SigmaOneVsSigmaTwoVolumeDifference { get; set; }
        public double SigmaOneVsSigmaThreeVolumeDifference { get; set; }
        public double SigmaOneVsSigmaFourVolumeDifference { get; set; }
        public double SigmaTwoSigmaThreeRatioVolumeDifference { get; set; }
        public double SigmaTwoVsSigmaThreeVolumeDifference { get; set; }
        public double SigmaTwoVsSigmaFourVolumeDifference { get; set; }
        public double SigmaThreeVsSigmaFourVolumeDifference { get; set; }
        public double SigmaFourVsSigmaFiveVolumeDifference { get; set; }
        public double SigmaFiveVsSigmaSixVolumeDifference { get; set; }
        public double SigmaSixVsSigmaSevenVolumeDifference { get; set; }
        public double SigmaSevenVsSigmaEightVolumeDifference { get; set; }
        public double CallsBetweenBidAndAskPrices { get; set; }
        public double CallsOnAskPrice { get; set; }
        public double PercentageOfCallsOnAskPrice { get; set; }
        public double CallsOnBidPrice { get; set; }
        public double PercentageOfCallsBidPrice { get; set; }
        public double CumulativeCallDelta { get; set; }
        public double CumulativeCallGamma { get; set; }
        public double CallOpenInterest { get; set; }
        public double CallOpenInterestOneDayAgo { get; set; }
        public double CallOpenInterestOneDayChangePercent { get; set; }
        public double CallPremium { get; set; }
        public double CallPutRatio { get; set; }
        public double CallTradeCount { get; set; }
        public double CumulativeCallVega { get; set; }
        public double CallVolumeOneDayAgo { get; set; }
        public double OTMCallsOnAskPrice { get; set; }
        public double OTMCallsTheAskPricePercent { get; set; }
        public double OTMCallsTheBidPrice { get; set; }
        public double OTMCallsonBidPricePercent { get; set; }
        public double OTMPutsontheAskPricePercent { get; set; }
        public double OTMPutsontheBidPrices { get; set; }
        public double OTMPutsonBidPricePercent { get; set; }
        public double PutsBetweentheBidandAskPrices { get; set; }
        public double PutsAtTheAskPrice { get; set; }
        public double PercentageofPutsAtTheAskPrice { get; set; }
        public double PutsAtTheBidPrice { get; set; }
        public double PercentageofPutsAtTheBidPrice { get; set; }
        public double CumulativePutDelta { get; set; }
        public double CumulativePutGamma { get; set; }
        public double PutOpenInterest { get; set; }
        public double PutOpenInterestOneDayAgo { get; set; }
        public double PutOpenInterestOneDayChangePercent { get; set; }
        public double PutPremium { get; set; }
        public double PutTradeCount { get; set; }
        public double CumulativePutVega { get; set; }
        public double PutVolumeOneDayAgo { get; set; }
        public double SumCallVolumeThreeDay { get; set; }
        public double SumCallVolumeFiveDay { get; set; }
        public double SumPutVolumeThreeDay { get; set; }
        public double SumPutVolumeFiveDay { get; set; }
        public double TotalOpenInterest { get; set; }
        public double TotalOpenInterestOneDayAgo { get; set; }
        public double TotalOpenInterestOneDayChangePercent { get; set; }

        /// <summary>
        /// Text and count fields from the result set; like the numeric fields above, they raise no
        /// notifications.
        /// </summary>
        public string Industry { get; set; }
        public long MarketCapitalization { get; set; }
        public string Sector { get; set; }
        public string UnderlyingSymbol { get; set; }
        public long AverageCallOpenInterest { get; set; }
        public long AverageCallVolume { get; set; }
        public long AveragePutOpenInterest { get; set; }
        public long PercentAverageCallVolume { get; set; }
        public long AverageVolume { get; set; }
        public long UnderlyingVolume { get; set; }
        public double VWAP { get; set; }
        /// <summary>
        /// Shows "--" while EarningsDate is DateTime.MinValue, its default when never set.
        /// Otherwise it shows a two-digit month and day and a four-digit year, with the culture's
        /// date separator in place of "/".
        /// </summary>
        public string DisplayEarningsDate
        {
            get
            {
                if (!EarningsDate.Equals(DateTime.MinValue))
                {
                    return EarningsDate.ToString("MM/dd/yyyy");
                }
                return "--";
            }
        }

        /// <summary>
        /// Blank when there is no display container or its quote has not arrived. Otherwise the
        /// last price has two to four decimals, so 45.1 shows as "45.10".
        /// </summary>
        public string LastPrice
        {
            get
            {
                if (DisplayQuoteData == null || DisplayQuoteData.Quote == null)
                    return string.Empty;
                else
                    return DisplayQuoteData.Quote.LastPrice.ToString(NUMFORM_CS_2_4DP);
            }
        }

        /// <summary>
        /// Returns 0 rather than blank when there is no quote, so DisplayChange shows "0.00" where
        /// LastPrice shows nothing.
        /// </summary>
        public double Change
        {
            get
            {
                if (DisplayQuoteData == null || DisplayQuoteData.Quote == null)
                    return 0;
                else
                    return DisplayQuoteData.Quote.Change;
            }
        }

        /// <summary>
        /// Negative changes keep their minus sign, so -0.5 shows as "-0.50".
        /// </summary>
        public string DisplayChange
        {
            get
            {
                return Change.ToString(NUMFORM_CS_2_4DP);
            }
        }

        /// <summary>
        /// Falls back to 0 like Change. The value is the quote's ChangePercent, which
        /// DisplayPercentChange formats without scaling by 100.
        /// </summary>
        public double PercentChange
        {
            get
            {
                if (DisplayQuoteData == null || DisplayQuoteData.Quote == null)
                    return 0;
                else
                    return DisplayQuoteData.Quote.ChangePercent;
            }
        }

        public string DisplayPercentChange
        {
            get
            {
                return PercentChange.ToString(NUMFORM_CS_2_4DP);
            }
        }

        /// <summary>
        /// Passes through the quote's own DisplayBid text without reformatting; AskPrice does the
        /// same with DisplayAsk.
        /// </summary>
        public string BidPrice
        {
            get
            {
                if (DisplayQuoteData == null || DisplayQuoteData.Quote == null)
                    return string.Empty;
                else
                    return DisplayQuoteData.Quote.DisplayBid;
                }
        }

        public string AskPrice
        {
            get
            {
                if (DisplayQuoteData == null || DisplayQuoteData.Quote == null)
                    return string.Empty;
                else
                    return DisplayQuoteData.Quote.DisplayAsk;
            }
        }

        /// <summary>
        /// Whole number with group separators, so 1500000 shows as "1,500,000".
        /// </summary>
        public string Volume
        {
            get
            {
                if (DisplayQuoteData == null || DisplayQuoteData.Quote == null)
                    return string.Empty;
                else
                    return DisplayQuoteData.Quote.Volume.ToString(NUMFORM_CS_NODP);
            }
        }

        /// <summary>
        /// Uses the default ToString of the quote's LastDateTime value.
        /// </summary>
        public string LastDateTime
        {
            get
            {
                if (DisplayQuoteData == null || DisplayQuoteData.Quote == null)
                    return string.Empty;
                else
                    return DisplayQuoteData.Quote.LastDateTime.ToString();
            }
        }

        /// <summary>
        /// Event args for the stored properties, created once and reused.
        /// </summary>
        private static PropertyChangedEventArgs SortFieldValuePropertyChangedEventArgs = new PropertyChangedEventArgs("SortFieldValue");
        private static PropertyChangedEventArgs SortFieldValueFormattedPropertyChangedEventArgs = new PropertyChangedEventArgs("SortFieldValueFormatted");
        private static PropertyChangedEventArgs DatePropertyChangedEventArgs = new PropertyChangedEventArgs("Date");
        private static PropertyChangedEventArgs QuoteSymbolPropertyChangedEventArgs = new PropertyChangedEventArgs("QuoteSymbol");
        private static PropertyChangedEventArgs OptionSymbolPropertyChangedEventArgs = new PropertyChangedEventArgs("OptionSymbol");
        private static PropertyChangedEventArgs QuoteDataPropertyChangedEventArgs = new PropertyChangedEventArgs("QuoteData");
        private static PropertyChangedEventArgs OptionQuoteDataPropertyChangedEventArgs = new PropertyChangedEventArgs("OptionQuoteData");
        private static PropertyChangedEventArgs DisplayQuoteDataPropertyChangedEventArgs = new PropertyChangedEventArgs("DisplayQuoteData");

        private QuoteItem _quoteData;
        private QuoteItem _optionQuoteData;
        private double _sortFieldValue;
        private DateTime _date;
        private string _time;
        private string _symbol;
        private string _optionSymbol;

        /// <summary>
        /// Drops the first two characters and, when the symbol ends with ".US", that
        /// three-character suffix too: "abR33-9A.US" has length 11, so Substring(2, 6) gives
        /// "R33-9A", and "abR33-9A" (length 8) gives Substring(2, 6) as well. A null, empty or
        /// whitespace symbol gives an empty string.
        /// </summary>
        private string GetOriginalFilterSymbol()
        {
            if (!string.IsNullOrWhiteSpace(ActivFilterSymbol))
            {
                int length = (ActivFilterSymbol.EndsWith(".US")) ? (ActivFilterSymbol.Length - 5) : (ActivFilterSymbol.Length - 2);
                return ActivFilterSymbol.Substring(2, length);
            }

            return string.Empty;
        }

        /// <summary>
        /// Picks the option or stock container by isOption and does nothing if that container is
        /// null. If the quote is already there, it attaches OnQuotePropertyChanged; if not, it
        /// listens on the container so OnQuoteItemPropertyChanged can attach once the quote
        /// arrives. Each call adds another handler, so calling twice for the same container doubles
        /// the notifications.
        /// </summary>
        public void SubscribeToQuoteChanges(bool isOption)
        {
            QuoteItem quoteDataContainer = (isOption) ? _optionQuoteData : _quoteData;

            if (quoteDataContainer != null)
            {
                if (quoteDataContainer.Quote != null)
                {
                    quoteDataContainer.Quote.PropertyChanged += new PropertyChangedEventHandler(OnQuotePropertyChanged);
                    // Raised right after attaching, so the row shows the current quote values
                    // instead of waiting for the next quote change.
                    RaisePropertyChanged(_quoteEventArgs);
                }
                else
                {
                    // The quote is not there yet, so this handler watches the container for its
                    // Quote property.
                    quoteDataContainer.PropertyChanged += new PropertyChangedEventHandler(OnQuoteItemPropertyChanged);
                }
            }
        }

        /// <summary>
        /// Detaches from both containers, whichever one was subscribed; removing a handler that was
        /// never attached has no effect.
        /// </summary>
        public void UnSubscribeFromQuoteChanges()
        {
            this.UnSubscribeFromIndividualQuoteChanges(_optionQuoteData);
            this.UnSubscribeFromIndividualQuoteChanges(_quoteData);
        }

        public void UnSubscribeFromIndividualQuoteChanges(QuoteItem quoteData)
        {
            if (quoteData != null)
            {
                // A new delegate for the same method on this instance compares equal to the
                // attached one, so -= removes it.
                quoteData.PropertyChanged -= new PropertyChangedEventHandler(OnQuoteItemPropertyChanged);

                if (quoteData.Quote != null)
                {
                    quoteData.Quote.PropertyChanged -= new PropertyChangedEventHandler(OnQuotePropertyChanged);
                }
            }
        }

        /// <summary>
        /// Waits for the container's Quote to be set, then attaches the quote handler and refreshes
        /// all mirrored properties; other property names are ignored. The sender must be a
        /// QuoteItem, as it is when SubscribeToQuoteChanges attaches this handler. The container
        /// handler stays attached, so each later Quote assignment attaches to the new quote too.
        /// </summary>
        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            QuoteItem quoteItem = (QuoteItem)sender;

            switch (e.PropertyName)
            {
                case "Quote":
                    // A Quote set to null raises nothing and attaches nothing.
                    if (quoteItem.Quote != null)
                    {
                        quoteItem.Quote.PropertyChanged += new PropertyChangedEventHandler(OnQuotePropertyChanged);
                        RaisePropertyChanged(_quoteEventArgs);
                    }
                    break;
            };
        }

        /// <summary>
        /// Translates quote property names into this row's names. Change and ChangePercent each
        /// raise both the number and its display string, and DisplayBid and DisplayAsk map to
        /// BidPrice and AskPrice. Any other name is ignored.
        /// </summary>
        private void OnQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "LastPrice":
                    RaisePropertyChanged(_lastPriceEventArgs); break;
                case "Change":
                    RaisePropertyChanged(_changeEventArgs);
                    RaisePropertyChanged(_displayChangeEventArgs);
                    break;
                case "ChangePercent":
                    RaisePropertyChanged(_percentChangeEventArgs);
                    RaisePropertyChanged(_displayPercentChangeEventArgs);
                    break;
                case "DisplayBid": RaisePropertyChanged(_bidPriceEventArgs); break;
                case "DisplayAsk": RaisePropertyChanged(_askPriceEventArgs); break;
                case "Volume": RaisePropertyChanged(_volumeEventArgs); break;
                case "LastDateTime": RaisePropertyChanged(_lastDateTimeEventArgs); break;
            };
        }
    }
}
