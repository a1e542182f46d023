/*
 * Fetches historical price bars as the default exported IHistoricalDataService. A request is
 * validated, its scale and bar interval are mapped to a server granularity code, and a query URL
 * is built from dates, configuration values and login state. The data is then downloaded
 * asynchronously with a WebClient that carries cookies. On completion the response is parsed into
 * bars, intraday bars are compressed to the requested interval when the server's interval differs,
 * daily, weekly and monthly volume is multiplied by 100, and the result goes to onCompleted or
 * onError. Validation and granularity errors are thrown synchronously to the caller.
 */
using Tellevex.AdvancedChart.DataProviders.Services;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Cookie;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Contracts;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Tellevex.AdvancedChart.DataProviders.Services
{
    [ExportService(typeof(IHistoricalDataService), Name = "Default")]
    public class RoadRunnerHistoricalData: IHistoricalDataService
    {
        /// <summary>
        /// Placeholders in order: endpoint, symbol, granularity, start date, end date, intraday
        /// flag, product id, origin id, extended-hours flag, dd and uuid.
        /// </summary>
        private const string RequestUrlFormat = "{0}/service/historical/chart/lite?symbols={1}&granularity={2}&ytd=False&dateMin={3}&dateMax={4}&intraday={5}&field=time,open,high,low,%20close,volume,actions&productid={6}&origin={7}&incextendedhours={8}&dd={9}&uuid={10}";
        private const string CustomBarInterval = "customBarInterval";
        /// <summary>
        /// Minute intervals the server supports directly, mapped to their granularity codes.
        /// </summary>
        private static readonly IDictionary<int, string> MinuteIntervalDictionary = new Dictionary<int, string>
        {
            { 1, "1" },
            { 3, "2" },
            { 5, "3" },
            { 10, "4" },
            { 15, "5" },
            { 30, "6" }
        };

        /// <summary>
        /// Non-intraday scales missing here, such as weekly or monthly, get DefaultGanularity.
        /// </summary>
        private static readonly IDictionary<BarScaleType, string> IntervalDictionary = new Dictionary<BarScaleType, string>
        {
            { BarScaleType.Hourly, "2" },
            { BarScaleType.Daily, "3" }
        };

        private static readonly string DefaultGanularity = "1";
        /// <summary>
        /// Used only to decide whether customBarInterval is added to the URL. For 60, which has no
        /// key in MinuteIntervalDictionary, the largest divisor is 30, so code "6" is requested
        /// with no custom parameter and the 30-minute bars are compressed to 60 on receipt.
        /// </summary>
        List<int> _minutesInterval = new List<int> { 1, 3, 5, 10, 15, 30, 60 }; // default values

        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        public void GetHistoricalData(HistoricalDataRequest data, Action<Tellevex.WealthLab.Events.HistoricalDataResponse> onCompleted, Action<HistoricalDataException> onError)
        {
            Validate(data);
            var requestInterval = data.BarInterval;
            string granularity;
            if (data.Scale == BarScaleType.Intraday)
            {
                // For example, 45 is not a key, so ConvertInterval picks 15 (30 does not divide
                // 45), giving code "5". The bars arrive at 15 minutes and are compressed to 45
                // below.
                if (!MinuteIntervalDictionary.ContainsKey(data.BarInterval))
                {
                    requestInterval = ConvertInterval(data.BarInterval);
                }
                granularity = GetGranularity(requestInterval);
            }
            else
            {
                granularity = GetGranularity(data.Scale);
            }

            // The URL is built from the original request, so any customBarInterval carries the
            // interval the caller asked for.
            var url = CreateHistoricalDataUrl(data, granularity);
            var webClient = new WebClient();
            CookieService.SetCookies(webClient, new Uri(url));

            // The handler is declared before it is assigned so the lambda can refer to itself and
            // unsubscribe in the finally block.
            DownloadStringCompletedEventHandler handler = null;
            handler = (sender, downloadEvent) =>
            {
                try
                {
                    // Reading Result after a failed or cancelled download throws, which lands in
                    // the general catch below.
                    var symbolData = new SymbolData(downloadEvent.Result, data.Scale, requestInterval);

                    var bars = symbolData.GetBars(data.Extended);
                    // requestInterval was passed to SymbolData, so a converted interval such as 15
                    // for 45 shows up here as a mismatch.
                    if(bars.Scale == BarScaleType.Intraday && bars.BarInterval != data.BarInterval)
                    {
                        bars = BarScaleConverter.ToIntradayCompressed(bars, BarScaleType.Intraday, data.BarInterval);
                    }

                    //Ensure the volume values are whole numbers - volume values are sent from rookies in 100s
                    if (bars.Scale == WealthLab.Enums.BarScaleType.Daily || bars.Scale == WealthLab.Enums.BarScaleType.Weekly || bars.Scale == WealthLab.Enums.BarScaleType.Monthly)
                    {
                        // Intraday and hourly volumes are passed on as received.
                        for (var i = 0; i < bars.Volume.Count; i++)
                        {
                            bars.Volume[i] = bars.Volume[i]*100;
                        }
                    }

                    if (onCompleted != null)
                    {
                        onCompleted(new Tellevex.WealthLab.Events.HistoricalDataResponse(bars));
                    }
                }
                catch (SymbolDataException ex)
                {
                    if (onError != null)
                    {
                        // The parse error is kept as the inner exception under a fixed message.
                        onError(new HistoricalDataException(data.Symbol, "Symbol data error.", ex));
                    }
                }
                catch (Exception ex)
                {
                    // Unwrapping to the innermost exception gives onError the root cause, such as
                    // a WebException, instead of its wrapper.
                    while (ex.InnerException != null)
                        ex = ex.InnerException;
                    if (onError != null)
                    {
                        onError(new HistoricalDataException(data.Symbol, String.Empty, ex));
                    }
                }

                finally
                {
                    // The handler is removed whether parsing succeeded or failed.
                    webClient.DownloadStringCompleted -= handler;
                }
            };

            webClient.DownloadStringCompleted += handler;
            webClient.DownloadStringAsync(new Uri(url));
        }

        /// <summary>
        /// Tries four cookies in a fixed order and returns the first one that is not blank. Without
        /// a cookie service, the argument is returned unchanged.
        /// </summary>
        private string GetUuid(string uuid)
        {
            if (CookieService != null)
            {
                uuid = CookieService.GetCookie("TPVTicket") ?? string.Empty;
                if (string.IsNullOrWhiteSpace(uuid))
                {
                    uuid = CookieService.GetCookie("FebSec") ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(uuid))
                    {
                        uuid = CookieService.GetCookie("RtEnt") ?? string.Empty;
                        if (string.IsNullOrWhiteSpace(uuid))
                        {
                            uuid = CookieService.GetCookie("RtAZ") ?? string.Empty;
                        }
                    }
                }
            }

            return uuid;
        }

        /// <summary>
        /// Optional import that may be replaced after composition or left null.
        /// </summary>
        [Import(typeof(ICookieService), AllowRecomposition = true, AllowDefault = true)]
        public ICookieService CookieService
        {
            get;
            set;
        }


        private bool IsLoggedIn()
        {
            // In the AC context, we may not have a cookie service
            // Default to "logged-in" behavior in that case.
            return CookieService == null || CookieService.IsLoggedIn();
        }

        /// <summary>
        /// Throws ArgumentException before any request is made; onError is never called for these
        /// checks.
        /// </summary>
        private static void Validate(HistoricalDataRequest param)
        {
            if (String.IsNullOrWhiteSpace(param.EndPoint))
            {
                throw new ArgumentException("Invalid EndPoint. You must pass a value for the endpoint");
            }

            if (String.IsNullOrWhiteSpace(param.ProductId))
            {
                throw new ArgumentException("Invalid ProductId. You must pass a value for the productid");
            }

            if (String.IsNullOrWhiteSpace(param.OriginId))
            {
                throw new ArgumentException("Invalid OriginId. You must pass a value for the originid");
            }

            if (String.IsNullOrWhiteSpace(param.Symbol))
            {
                throw new ArgumentException("Invalid Symbol. You must pass a value for the symbol");
            }

            // BarInterval is checked only for intraday requests; other scales ignore it.
            if (param.Scale == BarScaleType.Intraday && param.BarInterval <= 0)
            {
                throw new ArgumentException(string.Format("Invalid Bar Interval: {0}", param.BarInterval));
            }
        }

        /// <summary>
        /// Start dates earlier than these floors are raised to them when the URL is built.
        /// </summary>
        private static DateTime GetMinimumDate(BarScaleType scale)
        {
            DateTime minimumDate;
            if (scale == BarScaleType.Intraday)
            {
                minimumDate = new DateTime(2004, 01, 01);
            }
            else
            {
                minimumDate = new DateTime(1971, 01, 01);
            }
            return minimumDate;
        }


        /// <summary>
        /// Picks the largest supported interval that divides barInterval evenly: 20 gives 10, and 7
        /// gives 1.
        /// </summary>
        private static int ConvertInterval(int barInterval)
        {
            try
            {
                return MinuteIntervalDictionary.OrderByDescending(dict => dict.Key).Where(dict => barInterval % dict.Key == 0).First().Key;
            }
            catch(InvalidOperationException)
            {
                throw new ArgumentException(string.Format("Unexpected bar interval: {0}", barInterval));
            }
        }

        private static string GetGranularity(BarScaleType scale)
        {
            if (IntervalDictionary.ContainsKey(scale))
            {
                return IntervalDictionary[scale];
            }
            return DefaultGanularity;
        }

        /// <summary>
        /// Intervals outside the table throw; GetHistoricalData converts intervals before calling
        /// this.
        /// </summary>
        private static string GetGranularity(int barInterval)
        {
            if (MinuteIntervalDictionary.ContainsKey(barInterval))
            {
                return MinuteIntervalDictionary[barInterval];
            }
            throw new ArgumentException(string.Format("Unexpected bar interval: {0}", barInterval));
        }

        private static string IsIntraDay(BarScaleType barScaleType)
        {
            return barScaleType == BarScaleType.Intraday ? "y" : "N";
        }

        /// <summary>
        /// For example, "brk b" becomes "BRKB".
        /// </summary>
        private static string AdjustSymbol(string symbol)
        {
            return symbol.ToUpper().Replace(" ", String.Empty);
        }

        /// <summary>
        /// An end date on today's date moves forward one day with the time of day kept, so the
        /// requested range runs past today.
        /// </summary>
        private static DateTime AdjustEndDate(DateTime dt)
        {
            return dt.Date == DateTime.Now.Date ? dt.AddDays(1) : dt;
        }

        private static string FormatDate(DateTime dt)
        {
            // The / and : in a custom format are the culture's date and time separators, so the
            // invariant culture keeps them / and : (and the year Gregorian) under every locale.
            return dt.ToString("yyyy/MM/dd-HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private string CreateHistoricalDataUrl(HistoricalDataRequest data, string granularity)
        {
            var minimumDate = GetMinimumDate(data.Scale);

            var startDate = data.StartDate > minimumDate ? data.StartDate : minimumDate;

            // uuid and dd come from the "Chart" configuration container, with defaults of empty
            // and "y".
            var uuid = ConfigurationService.GetContainer("Chart").GetValue("uuid", "");
            var dd = ConfigurationService.GetContainer("Chart").GetValue("dd", "y");

            if (IsLoggedIn())
            {
                // IsLoggedIn is true when there is no cookie service, so dd is also "n" in that
                // case.
                dd = "n";
            }

            var url = string.Format(RequestUrlFormat,
                                  data.EndPoint,
                                  AdjustSymbol(data.Symbol),
                                  granularity,
                                  FormatDate(startDate),
                                  FormatDate(AdjustEndDate(data.EndDate)),
                                  IsIntraDay(data.Scale),
                                  data.ProductId,
                                  data.OriginId,
                                  data.Extended ? "y" : "n",
                                  dd,
                                  uuid);

            //If the intraday scale type is being used, but the interval doesn't fit in the known 
            //minute granularities, include the *actual* bar interval value in the request.
            if (data.Scale == BarScaleType.Intraday &&
                !_minutesInterval.Contains(data.BarInterval))
            {
                // For example, a 45-minute request gets "&customBarInterval=45" appended.
                url += string.Format("&{0}={1}", CustomBarInterval, data.BarInterval);
            }

            return url;
        }
    }
}
