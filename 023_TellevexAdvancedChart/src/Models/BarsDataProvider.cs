/*
 * Loads price bars for a symbol at a requested time period and frequency, then either hands them
 * to a completion callback or reports problems through an error callback instead of throwing.
 * LoadBars validates its inputs and then picks a source in order of preference. It uses the
 * PreferredBars set on the object first, then bars held in the optional BarsCache if they are
 * fresh enough, and only otherwise sends a request to the imported historical data service.
 * Weekly, quarterly and yearly requests are fetched at a finer scale, and every delivered result
 * is converted to the requested scale and labelled at its last day. Fetched bars are stored in the
 * cache when a cache is set.
 */
#region

using System;
using System.ComponentModel.Composition;
using Tellevex.AdvancedChart.Common;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Contracts;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Events;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Extensions;
using Tellevex.WealthLab.Models;

#endregion

namespace Tellevex.AdvancedChart.Models
{
    /// <summary>
    /// The non-shared creation policy gives each importer its own instance, so the PreferredBars
    /// and BarsCache set by one caller are not seen by another.
    /// </summary>
    [ExportModel(typeof(IBarsDataProvider), Name = "Default")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BarsDataProvider : IBarsDataProvider
    {
        #region IBarDataProvider Members

        /// <summary>
        /// May be left null, since AllowDefault is true. It is read only on the path that builds a
        /// service request.
        /// </summary>
        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }


        /// <summary>
        /// This import is required, and recomposition lets it be replaced later. LoadBars still
        /// checks it for null and reports a missing provider through onError.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = false)]
        public IHistoricalDataService HistoricalDataProvider { get; set; }

        /// <summary>
        /// Optional. When null, LoadBars neither reads bars from a cache nor writes fetched bars to
        /// one.
        /// </summary>
        public IBarsCache BarsCache { get; set; }

        /// <summary>
        /// When set, LoadBars serves only from these bars and never consults the cache or the
        /// service. It fails if the symbol differs or the bars are empty.
        /// </summary>
        public Bars PreferredBars { get; set; }

        /// <summary>
        /// Results arrive only through the callbacks. Either callback may be null, in which case
        /// that outcome is dropped. On the service path the callbacks run when the service calls
        /// back rather than inside the validation code above.
        /// </summary>
        public void LoadBars(string symbol, TimePeriodType period, FrequencyScaleType frequency, int customFrenquency, bool showExtendedHours, Action<Bars> onComplete, Action<HistoricalDataException> onError) 
        {
            try
            {
                if (string.IsNullOrWhiteSpace(symbol))
                {
                    if (onError != null)
                        onError(new HistoricalDataException(symbol, "Invalid symbol.", new ArgumentException("Invalid symbol.")));

                    return;
                }

                if (HistoricalDataProvider == null)
                {
                    if (onError != null)
                        onError(new HistoricalDataException(symbol,  "No historical data provider available.", new InvalidOperationException("No historical data provider available.")));

                    return;
                }

                // endDate is used only to judge whether cached bars are recent enough. The service
                // request always asks for data up to a day after now.
                DateTime endDate = TimeScale.CalculateEndDate(period);
                BarDataScale scale = TimeScale.GetBarDataScale(frequency, customFrenquency);
                // adjustedScale is what the cache check and the service request use, and the
                // request start date is derived from it. Delivered bars are converted with
                // ConvertTo(scale).
                BarDataScale adjustedScale = AdjustScale(scale);

                // The start date depends on the adjusted scale. For example, a daily request
                // starts ten years before today.
                var requestStartDate = GetRequestDataStartTime(adjustedScale);

                if (PreferredBars != null)
                {
                    // string.Compare here is case-sensitive, so symbols that differ only in letter
                    // case count as different and produce No Data.
                    if (PreferredBars.Count <= 0 || string.Compare(PreferredBars.Symbol, symbol) != 0)
                    {
                        if (onError != null)
                        {
                            // No original exception exists on this path, so the inner exception
                            // just repeats the same symbol and message.
                            HistoricalDataException exception = new HistoricalDataException(symbol, "No Data.", null);
                            onError(new HistoricalDataException(exception.Symbol, exception.Message, exception));
                        }

                        return;
                    }

                    // The preferred bars are converted directly, so they are checked against the
                    // requested scale rather than the adjusted one.
                    if (!PreferredBars.DataScale.CanConvertTo(scale))
                    {
                        if (onError != null)
                        {
                            HistoricalDataException exception = new HistoricalDataException(symbol, "Can't rescale bars to request sacle.", null);
                            onError(new HistoricalDataException(exception.Symbol, exception.Message, exception));
                        }
                    }
                    else
                    {
                        if (onComplete != null)
                            onComplete(PreferredBars.ConvertTo(scale).LabelBarsAtLastDay());
                    }

                    // Returns whatever the outcome of the preferred bars, so a set PreferredBars
                    // always prevents a cache or service load.
                    return;
                }

                // The cache lookup uses the symbol alone. CanReuseCachedBars then decides whether
                // the cached scale and dates fit.
                var bars = TryToLoadFromCache(symbol);
                if (bars != null && CanReuseCachedBars(showExtendedHours, requestStartDate, endDate, adjustedScale, scale, bars))
                {
                    if (onComplete != null)
                        onComplete(bars.ConvertTo(scale).LabelBarsAtLastDay());

                    return;
                }

                // The endpoint, origin and product values are read from the Chart configuration
                // container, with null passed as the default for each. EndDate is one day after
                // now, whatever the period's endDate is.
                var request = new HistoricalDataRequest
                {
                    EndPoint = ConfigurationService.GetContainer("Chart").GetValue<string>("activequoteURL", null),
                    OriginId = ConfigurationService.GetContainer("Chart").GetValue<string>("applicationName", null),
                    ProductId = ConfigurationService.GetContainer("Chart").GetValue<string>("productId", null),
                    Symbol = symbol,
                    Scale = adjustedScale.Scale,
                    BarInterval = adjustedScale.BarInterval,
                    StartDate = requestStartDate,
                    EndDate = DateTime.Now.AddDays(1),
                    Extended = showExtendedHours,
                    MaxBars = 0,
                    Partial = true
                };

                // On success the fetched bars go to OnRequestCompleted to be cached and converted.
                // On failure the service's own exception is forwarded unchanged.
                HistoricalDataProvider.GetHistoricalData(request, e => OnRequestCompleted(scale, e.Bars, onComplete), e =>
                {
                    if (onError != null)
                        onError(e);
                });
            }
            catch (Exception)
            {
                // Any exception thrown within this method's body, including during conversion or
                // configuration lookups, becomes the generic retry message. The original exception
                // is not kept.
                if (onError != null)
                {
                    HistoricalDataException ex = new HistoricalDataException(symbol, "Error while making request, please try later", null);
                    onError(new HistoricalDataException(ex.Symbol, ex.Message, ex));
                }
            }
        }

        /// <summary>
        /// Returns null when there is no cache or the symbol is absent, and LoadBars treats that as
        /// a cache miss.
        /// </summary>
        private Bars TryToLoadFromCache(string symbol)
        {
            if (BarsCache != null && BarsCache.Contains(symbol))
                return BarsCache.Load(symbol);

            return null;
        }

        private bool CanReuseCachedBars(bool showExtendedHours, DateTime startDate, DateTime endDate, BarDataScale requestScale, BarDataScale targetScale, Bars bars)
        {
            // Rejects empty bars, any intraday bars, bars held at a scale other than the one that
            // would be requested, and bars that cannot convert to the target scale.
            if ((bars.CountActual <= 0) ||
                bars.DataScale.IsIntraday ||
                (bars.DataScale.IsIntraday && showExtendedHours != bars.ContainsExtendedHours()) ||
                (bars.DataScale != requestScale) ||
                !bars.DataScale.CanConvertTo(targetScale))
                return false;

            var localTime = DateTime.Now;
            var currentTime = localTime.TimeOfDay;

            // Only the time of day is used. Local times from 9:00 to 17:00, inclusive at both
            // ends, count as open hours.
            TimeSpan marketOpenTime = new DateTime(2000, 1, 1, 9, 0, 0).TimeOfDay;
            TimeSpan marketClosedTime = new DateTime(2000, 1, 1, 17, 0, 0).TimeOfDay;

            // During those hours a daily target is always refetched. At 12:30 cached daily bars
            // are rejected, while at 18:00 they can still be reused if they are current.
            if (targetScale.Scale == BarScaleType.Daily && currentTime >= marketOpenTime && currentTime <= marketClosedTime)
                return false;

            // The newest bar must be dated no earlier than the date LatestWorkDay gives for
            // endDate.
            DateTime lastBarDate = bars.Date[bars.CountActual - 1];
            if (lastBarDate < endDate.LatestWorkDay().Date)
                return false;

            // Reuse happens only when the period ends today or later. An end date in the past
            // always forces a fresh request.
            if (endDate.Date >= DateTime.Today)
                return true;

            return false;
        }

        /// <summary>
        /// Stores the fetched bars in the cache before they are converted and labelled, then
        /// delivers the converted result.
        /// </summary>
        private void OnRequestCompleted(BarDataScale scale, Bars bars, Action<Bars> onComplete)
        {
            if (BarsCache != null)
                BarsCache.Cache(scale, bars);

            if (onComplete != null)
                onComplete(bars.ConvertTo(scale).LabelBarsAtLastDay());
        }

        /// <summary>
        /// Some scales are requested differently from their actual value.
        /// Weekly bars are requested as daily bars, quarterly and yearly bars as monthly bars.
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        private BarDataScale AdjustScale(BarDataScale scale)
        {
            // Daily, Monthly and Intraday pass through unchanged. Only Scale is reassigned, and
            // BarInterval keeps its value.
            switch (scale.Scale)
            {
                case BarScaleType.Weekly:
                    scale.Scale = BarScaleType.Daily;
                    break;
                case BarScaleType.Quarterly:
                case BarScaleType.Yearly:
                    scale.Scale = BarScaleType.Monthly;
                    break;
            }
            return scale;
        }

        /// <summary>
        /// Gets Starting date when you start loading data, It includes different logic for different time scales
        /// 1 min : 4 working days before.
        /// 5 min : 5 working days before.
        /// 10 min : 14 working days before.
        /// 15 min : 1 month before.
        /// 30 min: 2 months before.
        /// 60 min: 4 months before.
        /// Other intraday intervals: 8 working days per minute of interval before.
        /// Or Return 10 years (daily, weekly) or 40 years (monthly, quarterly, yearly) from current day.
        /// </summary>
        /// <returns></returns>
        private static DateTime GetRequestDataStartTime(BarDataScale scale)
        {
            // Starts from today's date at midnight, so the result carries no time of day.
            DateTime currentDate = DateTime.Now.Date;
            switch (scale.Scale)
            {
                case BarScaleType.Intraday:
                    switch (scale.BarInterval)
                    {
                        case 1:
                            currentDate = currentDate.AddWorkDays(-4);
                            break;
                        case 5:
                            currentDate = currentDate.AddWorkDays(-5);
                            break;
                        case 10:
                            currentDate = currentDate.AddWorkDays(-14);
                            break;
                        case 15:
                            currentDate = currentDate.AddMonths(-1);
                            break;
                        case 30:
                            currentDate = currentDate.AddMonths(-2);
                            break;
                        case 60:
                            currentDate = currentDate.AddMonths(-4);
                            break;
                        default:
                            // Other intervals go back 8 work days per minute of interval. A
                            // 2-minute interval goes back 16 work days, and a 20-minute interval
                            // goes back 160.
                            currentDate = currentDate.AddWorkDays(-scale.BarInterval * 8);
                            break;
                    }
                    break;
                // Weekly is listed here although LoadBars passes the adjusted scale, in which
                // Weekly has already become Daily. Both give ten years.
                case BarScaleType.Daily:
                case BarScaleType.Weekly:
                    currentDate = currentDate.AddYears(-10);
                    break;
                case BarScaleType.Monthly:
                case BarScaleType.Quarterly:
                case BarScaleType.Yearly:
                    // Any scale not listed in this switch returns today's date unchanged.
                    currentDate = currentDate.AddYears(-40);
                    break;
            }

            return currentDate;
        }

        #endregion
    }
}
