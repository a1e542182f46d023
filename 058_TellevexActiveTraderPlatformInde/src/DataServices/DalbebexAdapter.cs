/*
 * Sends three kinds of option analytics requests over HTTP and turns the XML replies into chart
 * series, per-contract analytics and probability-bar data. Each public Execute overload copies the
 * request's arguments, adds the configured credentials and calls the base Update with an endpoint
 * key, a success callback and an exception callback. The success callback first reads a single
 * errors count; a positive count becomes a Failure carrying the joined error descriptions, and
 * zero leads to the matching parser. Every path ends with exactly one InvokeComplete call on the
 * request, including the catch blocks, so callers always get a response wrapper back.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using DalbeBex.Calculator;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Implements IService once for each request type, so the overload of Execute the caller
    /// reaches is picked by the request's generic arguments; the three pipelines share only the
    /// credentials, the logger and the base class endpoint table.
    /// </summary>
    public class DalbebexAdapter : BaseHttpService, IService<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>,
        IService<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>>,
        IService<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>>
    {
        /// <summary>
        /// XML element and attribute names the parsers look up; renaming one changes which nodes
        /// are matched, and a missed match usually yields defaults or empty collections rather than
        /// an error.
        /// </summary>
        private const string ANALYTIC_DATA_TAG = "analyticData";
        private const string SYMBOL_TAG = "symbol";
        private const string GREEKS_TAG = "greeks";
        private const string ANALYTICS_TAG = "analytics";
        private const string IV_TAG = "iv";
        private const string CONTRACT_ATT = "contract";
        private const string DELTA_ATT = "delta";
        private const string GAMMA_ATT = "gamma";
        private const string THETA_ATT = "theta";
        private const string VEGA_ATT = "vega";
        private const string RHO_ATT = "rho";
        private const string THEO_PRICE_ATT = "theoPrice";
        private const string THEO_PL_ATT = "theoPL";
        private const string PROB_PROFIT_ATT = "probProfit";
        private const string VALUE_ATT = "value";

        /// <summary>
        /// Names used by the chart and probability-bar parsers; despite the suffix, several of
        /// these are element names rather than attribute names.
        /// </summary>
        private const string POINTSOFINTEREST_ATT = "pointsOfInterest";
        private const string POINTS_TAG = "points";
        private const string CHART_DATA_ATT = "chartData";
        private const string UNDERLYING_ATT = "underlying";
        private const string CHARTS_ATT = "charts";
        private const string CHART_ATT = "chart";
        private const string SERIES_COLLECTION_ATT = "seriesCollection";
        private const string SERIES_ATT = "series";
        private const string VOL_SHIFT_ATT = "volShift";
        private const string DATE_ATT = "date";
        private const string RATE_SHIFT_ATT = "rateShift";
        private const string DAYS_TO_EXP_ATT = "daysToExp";
        private const string BY_POSITION_ATT = "byPosition";
        private const string POINT_ATT = "point";
        private const string ERRORS_ATT = "errors";
        private const string COUNT_ATT = "count";
        private const string QTY_ATT = "quantity";
        private const string ID_ATT = "id";
        private const string PARAM_ATT = "parameters";
        private const string VOLATILITY_ATT = "volatility";
        private const string SERIES_VALUE_ATT = "seriesValue";
        private const string VOL_30_DAY_ATT = "volatility30Day";
        private const string VOL_60_DAY_ATT = "volatility60Day";
        private const string VOL_90_DAY_ATT = "volatility90Day";
        private const string VOL_180_DAY_ATT = "volatility180Day";

        /// <summary>
        /// Kept separately from the base class so it can be handed to each ResponseWrapper and used
        /// for error logging in the callbacks.
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// Credentials read once in the constructor and added to the arguments of every outgoing
        /// request.
        /// </summary>
        private string _userName;
        private string _password;

        public DalbebexAdapter(IConfiguration configuration, ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
            var oaSection = configuration.GetDictionary("Dalbebex");

            // If the Dalbebex section lacks userId or password, TryGetValue leaves the field
            // null, and that null is what gets sent.
            oaSection.TryGetValue("userId", out _userName);
            oaSection.TryGetValue("password", out _password);
        }

        /// <summary>
        /// Filled in by MEF composition through the Import attribute, and created lazily on first
        /// access to Value.
        /// </summary>
        [Import]
        public Lazy<UserConfigurationModel> UserConfigModel { get; set; }

        /// <summary>
        /// Builds the chart request: the arguments come from the request parameters, USRNAME and
        /// PWD are appended, and the reply is routed to ProcessOptionAnalyticsChartAsync or, on a
        /// transport failure, to HandleOptionAnalyticsChartExceptionAsync.
        /// </summary>
        public void Execute(Request<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>> request)
        {
            var dict = request.RequestParams.GetArgument();
            dict.Add("USRNAME", _userName);
            dict.Add("PWD", _password);

            Update(_endpoints["OAGetChartEndpoint"], request, dict,
                new AsyncResponseCallback<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>(
                    ProcessOptionAnalyticsChartAsync),
                    new AsyncResponseCallback<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>(
                        HandleOptionAnalyticsChartExceptionAsync), "");
        }

        /// <summary>
        /// Runs when the chart reply arrives and always completes the request once, either from the
        /// normal path or from the catch block.
        /// </summary>
        protected void ProcessOptionAnalyticsChartAsync(HttpServiceContext<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>> asyncContext)
        {
            var response = new ResponseWrapper<OptionAnalyticsChart>(_logger);
            try
            {
                XDocument xmlData = asyncContext.Context.XmlData;
                // When no XML came back, the wrapper is completed without its Status or Response
                // being set here.
                if (xmlData != null)
                {
                    // Single throws unless exactly one errors element sits under chartData, and
                    // int.Parse throws on a missing or non-numeric count; both exceptions fall to
                    // the catch block and produce a Failure.
                    int errorCount = xmlData.Descendants(CHART_DATA_ATT)
                                            .SelectMany(cd => cd.Descendants(ERRORS_ATT),
                                                        (cd, ers) => int.Parse(ers.GetAttrValue(COUNT_ATT))).Single();

                    if (errorCount > 0)
                    {
                        ParseErrorMessages(xmlData, ref response);
                    }
                    else
                    {
                        // Takes the first chart element under any charts child of chartData; if
                        // there is none, chart is null and ParseChartData returns a chart without
                        // series.
                        var chart = xmlData.Descendants(CHART_DATA_ATT)
                                           .SelectMany(cd => cd.Elements(CHARTS_ATT),
                                                       (cd, charts) => new { cd, charts })
                                           .SelectMany(d => d.charts.Descendants(CHART_ATT),
                                                       (d, chart) => chart).FirstOrDefault();
                        var underlying = xmlData.Descendants(CHART_DATA_ATT)
                                                .SelectMany(cd => cd.Elements(UNDERLYING_ATT),
                                                            (cd, under) => under).FirstOrDefault();
                        var data = ParseChartData(chart, underlying, asyncContext.Request.RequestParams);

                        // The first parameters element anywhere in the document seeds a Calculator
                        // on the result; without one, Data is left unset.
                        var pDoc = xmlData.Descendants(PARAM_ATT).FirstOrDefault();
                        if (pDoc != null)
                        {
                            data.Data = new Calculator((XElement)pDoc);
                        }

                        response.Response = data;
						response.Status = ResponseStatusCode.Success;
                    }
                }
                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                // Any parsing exception, including bad dates or numbers inside ParseChartData,
                // ends here as a Failure with a fixed message, so partial results are never sent.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing option analytic chart response", ex);
				response.Status = ResponseStatusCode.Failure;
                response.ErrorMessage = "Error processing option analytic chart response";
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Builds the chart model from one chart element plus the underlying element; either may be
        /// null, and each missing part simply leaves its fields unset.
        /// </summary>
        private OptionAnalyticsChart ParseChartData(XElement chartData, XElement underlying, OptionAnalyticsChartRequest requestParam)
        {
            var result = new OptionAnalyticsChart();
            if (chartData != null)
            {
                // Flattens every series under the seriesCollection elements and sorts them by
                // their date attribute, ascending; DateTime.Parse throws on a missing or bad date,
                // which aborts the whole response.
                var allSeries = chartData.Descendants(SERIES_COLLECTION_ATT)
                                                 .SelectMany(serCol => serCol.Descendants(SERIES_ATT),
                                                            (serCol, ser) => new { serCol, ser })
                                                 .OrderBy(d => DateTime.Parse(d.ser.GetAttrValue(DATE_ATT)))
                                                 .Select(d => d.ser).ToList();

                //If there is series data for the requested date, list it
                //first in the series collection.
                DateTime requestedDate;
                // If EvalDate does not parse, the ascending order is kept unchanged.
                if (DateTime.TryParse(requestParam.EvalDate, out requestedDate))
                {
                    // Example: sorted dates D1, D2, D3 with D3 requested gives D3, D1, D2. Only
                    // the first series with that date is moved, so a later series sharing the date
                    // stays in its sorted place.
                    var requestedSeries = allSeries.FirstOrDefault(ser => DateTime.Parse(ser.GetAttrValue(DATE_ATT)) == requestedDate);
                    if (requestedSeries != null && allSeries.First() != requestedSeries)
                    {
                        allSeries.Remove(requestedSeries);
                        allSeries.Insert(0, requestedSeries);
                    }
                }

                foreach (var ser in allSeries)
                {
                    var series = new OptionAnalyticsChartSeries();
                    // Id is read with no fallback value, while volShift, rateShift and daysToExp
                    // fall back to -1 and byPosition to false when absent.
                    series.Id = ser.GetAttrValue<int>(ID_ATT, Convert.ToInt32);
                    series.VolatilityShift = ser.GetAttrValue<int>(VOL_SHIFT_ATT, -1, Convert.ToInt32);
                    series.SeriesDate = DateTime.Parse(ser.GetAttrValue(DATE_ATT));
                    series.RateShift = ser.GetAttrValue<int>(RATE_SHIFT_ATT, -1, Convert.ToInt32);
                    series.ByPosition = ser.GetAttrValue<bool>(BY_POSITION_ATT, false, Convert.ToBoolean);
                    series.DaysToExpiration = ser.GetAttrValue<int>(DAYS_TO_EXP_ATT, -1, Convert.ToInt32);
                    series.SeriesValue = ser.GetAttrValue(SERIES_VALUE_ATT);
                    // Lazy sequence: the points are parsed only when enumerated further down, and
                    // double.Parse throws on a missing or non-numeric x or y.
                    var pts = ser.Descendants(POINT_ATT).Select(pointElem => new Point(double.Parse(pointElem.GetAttrValue("x")), double.Parse(pointElem.GetAttrValue("y"))));

                    //pull points of interest and add into the existing series
                    var poi = from p in chartData.Descendants(POINTSOFINTEREST_ATT)
                          .SelectMany(serCol => serCol.Descendants(POINTS_TAG),
                                        (serCol, pt) => new { serCol, pt })
                         where p.pt.GetAttrValue(SERIES_VALUE_ATT) == ser.GetAttrValue(SERIES_VALUE_ATT)
                         from pointElem in p.pt.Descendants(POINT_ATT)
                         select new Point(pointElem.GetAttrValue<double>("x", 0d, Convert.ToDouble), pointElem.GetAttrValue<double>("y", 0d, Convert.ToDouble));

                    // Any() runs the query once, and Union runs it again; without points of
                    // interest, the series keeps its points in document order.
                    if(poi.Any())
                    {
                        // Union drops points equal in both X and Y, then the merged set is sorted
                        // by X and then by Y. Example: series (1,2),(3,4) with points of interest
                        // (2,5),(3,4) gives (1,2),(2,5),(3,4).
                        pts = pts.Union(poi).OrderBy(p => p.X).ThenBy(p => p.Y);
                    }

                    // Enumerating here is what actually parses the points, so a bad value throws
                    // at this point.
                    foreach (var pt in pts)
                    {
                        series.Points.Add(pt);
                    }
                    result.ChartSeries.Add(series);
                }
            }

            // The symbol falls back to an empty string and each volatility to -1 when its
            // attribute is absent.
            if (underlying != null)
            {
                result.UnderlyingSymbol = underlying.GetAttrValue<string>(SYMBOL_TAG, string.Empty, Convert.ToString);
                result.Volatility30Day = underlying.GetAttrValue<double>(VOL_30_DAY_ATT, -1, Convert.ToDouble);
                result.Volatility60Day = underlying.GetAttrValue<double>(VOL_60_DAY_ATT, -1, Convert.ToDouble);
                result.Volatility90Day = underlying.GetAttrValue<double>(VOL_90_DAY_ATT, -1, Convert.ToDouble);
                result.Volatility180Day = underlying.GetAttrValue<double>(VOL_180_DAY_ATT, -1, Convert.ToDouble);
            }

            return result;
        }

        /// <summary>
        /// Joins the description of each error element under chartData/errors with commas, logs the
        /// text and marks the chart response as a Failure; Response itself stays unset.
        /// </summary>
        private void ParseErrorMessages(XDocument xmlData, ref ResponseWrapper<OptionAnalyticsChart> response)
        {
            var errorMessages = xmlData.Descendants(CHART_DATA_ATT)
                                   .SelectMany(cd => cd.Descendants(ERRORS_ATT),
                                               (cd, ers) => new { cd, ers })
                                   .SelectMany(d => d.ers.Descendants("error"),
                                               (d, er) => er.GetAttrValue("description")).ToArray();
            var error = string.Format("Option Analytics chart errors: {0}", string.Join(",", errorMessages));
            _logger.Error(MethodBase.GetCurrentMethod(), error);
            response.ErrorMessage = error;
			response.Status = ResponseStatusCode.Failure;
        }

        /// <summary>
        /// Transport-level failure for the chart request: completes with Failure and a null
        /// Response, with no error message, using a wrapper built without a logger.
        /// </summary>
        protected void HandleOptionAnalyticsChartExceptionAsync(HttpServiceContext<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error processing OptionAnalyticsChart request");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<OptionAnalyticsChart>(null) { Status = ResponseStatusCode.Failure, Response = null });
        }

		#region Get Analytics

        /// <summary>
        /// Same request pattern as the chart overload, but the arguments come from GetArgument on
        /// GetAnalyticsRequest and the reply goes to the analytics endpoint and callbacks.
        /// </summary>
        public void Execute(Request<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>> request)
        {
            var dict = request.RequestParams.GetArgument();
            dict.Add("USRNAME", _userName);
            dict.Add("PWD", _password);

            Update(_endpoints["OAGetAnalyticsEndpoint"], request, dict,
                new AsyncResponseCallback<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>>(
                    ProcessOptionAnalyticsAsync),
                    new AsyncResponseCallback<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>>(
                        HandleOptionAnalyticsExceptionAsync), "");
        }

        /// <summary>
        /// Completes the analytics request exactly once; any exception, including a missing or
        /// repeated errors element under analyticData, becomes a Failure with a fixed message.
        /// </summary>
        protected void ProcessOptionAnalyticsAsync(HttpServiceContext<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>> asyncContext)
        {
            var response = new ResponseWrapper<ObservableCollection<OptionAnalytics>>(_logger);
            try
            {
                XDocument xmlData = asyncContext.Context.XmlData;

                // This count is read before any null check, so a reply without XML throws here and
                // is reported through the catch block.
                int errorCount = xmlData.Descendants(ANALYTIC_DATA_TAG)
                                        .SelectMany(ad => ad.Descendants(ERRORS_ATT),
                                                    (ad, ers) => int.Parse(ers.GetAttrValue(COUNT_ATT))).Single();

                // A positive count reports the joined error descriptions, and only zero leads to
                // parsing the analytics.
                if (errorCount > 0)
                {
                    ParseErrorMessages(xmlData, response);
                }
                else
                {
                    PopulateAnalytics(xmlData, response);
                }

                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing option analytic chart response", ex);
				response.Status = ResponseStatusCode.Failure;
                response.ErrorMessage = "Error processing option analytic chart response";
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Creates one OptionAnalytics for each symbol element under analyticData/analytics, in
        /// document order, and then marks the response as a Success.
        /// </summary>
        private void PopulateAnalytics(XDocument xmlData, ResponseWrapper<ObservableCollection<OptionAnalytics>> response)
        {
            if (xmlData == null)
            {
				response.Status = ResponseStatusCode.Failure;
                return;
            }

            var analytics = new ObservableCollection<OptionAnalytics>();
            // Materialized with ToList so that the loop below walks a fixed snapshot of the
            // matched symbol elements.
            var analyticList = xmlData.Descendants(ANALYTIC_DATA_TAG)
                                      .SelectMany(ad => ad.Descendants(ANALYTICS_TAG),
                                                  (ad, anas) => new { ad, anas })
                                      .SelectMany(d => d.anas.Descendants(SYMBOL_TAG),
                                                  (d, sym) => sym).ToList();
            OptionAnalytics analytic;
            XElement greeksElem;
            foreach (var element in analyticList)
            {
                analytic = new OptionAnalytics();
                analytic.Contract = element.GetAttrValue(CONTRACT_ATT);
                // Each value element is optional: an absent child leaves that property at its
                // default instead of failing.
                if (element.Element(THEO_PRICE_ATT) != null)
                {
                    analytic.TheoPrice = element.Element(THEO_PRICE_ATT).GetAttrValue<double>(VALUE_ATT, Convert.ToDouble);
                }
                if (element.Element(THEO_PL_ATT) != null)
                {
                    analytic.TheoPL = element.Element(THEO_PL_ATT).GetAttrValue<double>(VALUE_ATT, Convert.ToDouble);
                }
                if (element.Element(PROB_PROFIT_ATT) != null)
                {
                    analytic.ProbProfit = element.Element(PROB_PROFIT_ATT).GetAttrValue<double>(VALUE_ATT, Convert.ToDouble);
                }
                // Quantity is copied as the raw attribute text, with no conversion.
                analytic.Quantity = element.GetAttrValue(QTY_ATT);
                greeksElem = element.Element(GREEKS_TAG);
                // All five greeks are read together, and only when a greeks child exists.
                if (greeksElem != null)
                {
                    analytic.Delta = greeksElem.GetAttrValue<double>(DELTA_ATT, Convert.ToDouble);
                    analytic.Gamma = greeksElem.GetAttrValue<double>(GAMMA_ATT, Convert.ToDouble);
                    analytic.Theta = greeksElem.GetAttrValue<double>(THETA_ATT, Convert.ToDouble);
                    analytic.Vega = greeksElem.GetAttrValue<double>(VEGA_ATT, Convert.ToDouble);
                    analytic.Rho = greeksElem.GetAttrValue<double>(RHO_ATT, Convert.ToDouble);
                }
                if (element.Element(IV_TAG) != null)
                {
                    // Implied volatility is stored only for contracts whose text has no pipe; for
                    // example, contract A|B keeps its default value even when an iv element is
                    // present.
                    if (!analytic.Contract.Contains('|'))
                    {
                        analytic.ImpliedVolatility = element.Element(IV_TAG).GetAttrValue<double>(VOLATILITY_ATT, Convert.ToDouble);
                    }
                }
                analytics.Add(analytic);
            }

			// Success is set even when no symbol elements matched, in which case the collection is
			// empty.
			response.Status = ResponseStatusCode.Success;
            response.Response = analytics;
        }

        /// <summary>
        /// Same joining as the chart overload, but it reads errors under analyticData and prefixes
        /// the text differently.
        /// </summary>
        private void ParseErrorMessages(XDocument xmlData, ResponseWrapper<ObservableCollection<OptionAnalytics>> response)
        {
            var errorMessages = xmlData.Descendants(ANALYTIC_DATA_TAG)
                                       .SelectMany(cd => cd.Descendants(ERRORS_ATT),
                                                   (cd, ers) => new { cd, ers })
                                       .SelectMany(d => d.ers.Descendants("error"),
                                                   (d, er) => er.GetAttrValue("description")).ToArray();
            var error = string.Format("Option Analytics errors: {0}", string.Join(",", errorMessages));
            _logger.Error(MethodBase.GetCurrentMethod(), error);
            response.ErrorMessage = error;
			response.Status = ResponseStatusCode.Failure;
        }

        /// <summary>
        /// Transport-level failure for analytics: completes with Failure and a fixed message, using
        /// a wrapper built without a logger and with no Response.
        /// </summary>
        protected void HandleOptionAnalyticsExceptionAsync(HttpServiceContext<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>> asyncContext)
        {
			var response = new ResponseWrapper<ObservableCollection<OptionAnalytics>>(null) { Status = ResponseStatusCode.Failure, ErrorMessage = "Error in Filter Options response." };
            _logger.Error(MethodBase.GetCurrentMethod(), "Error processing OptionAnalyticsChart request");
            asyncContext.Request.InvokeComplete(response);
        }

		#endregion

        #region Get Probability Bar Data

        /// <summary>
        /// Uses GetArguments, the plural method, on the probability-bar parameters, then appends
        /// the credentials and calls the chart-data endpoint.
        /// </summary>
        public void Execute(Request<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>> request)
        {
            var dict = request.RequestParams.GetArguments();
            dict.Add("USRNAME", _userName);
            dict.Add("PWD", _password);

            Update(_endpoints["OAGetChartDataEndpoint"], request, dict,
                new AsyncResponseCallback<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>>(
                    ProcessProbabilityBarResponse),
                    new AsyncResponseCallback<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>>(
                        HandleProcessProbabilityBarException), "");
        }

        /// <summary>
        /// XmlData is read before the try block, and the rest follows the chart flow: error count,
        /// then parse, then one InvokeComplete, or a Failure from the catch block.
        /// </summary>
        private void ProcessProbabilityBarResponse(HttpServiceContext<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>> asyncContext)
        {
            var xmlData = asyncContext.Context.XmlData;
            var response = new ResponseWrapper<OptionAnalyticsProbabilityBarData>(_logger);
            try
            {
                // A reply without XML completes the request without its Status or Response being
                // set here.
                if (xmlData != null)
                {
                    int errorCount = xmlData.Descendants(CHART_DATA_ATT)
                                            .SelectMany(cd => cd.Descendants(ERRORS_ATT),
                                                        (cd, ers) => int.Parse(ers.GetAttrValue(COUNT_ATT))).Single();

                    if (errorCount > 0)
                    {
                        ParseErrorMessages(xmlData, ref response);
                    }
                    else
                    {
                        response.Response = ProcessProbBarData(xmlData);
                        response.Status = ResponseStatusCode.Success;
                    }
                }
                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing option probability bar response", ex);
				response.Status = ResponseStatusCode.Failure;
                response.ErrorMessage = "Error processing probability bar response";
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Reads the price stops from the chart with id 1 and the probability percentages from the
        /// chart with id 2, then attaches a Calculator built from the parameters element.
        /// </summary>
        private OptionAnalyticsProbabilityBarData ProcessProbBarData(XDocument xDoc)
        {
            // Lazy query: it is enumerated once for each of the two Where filters below, and ids
            // are compared as exact strings.
            var allCharts = xDoc.Descendants(CHART_DATA_ATT)
                                   .SelectMany(cd => cd.Elements(CHARTS_ATT),
                                               (cd, charts) => new { cd, charts })
                                   .SelectMany(d => d.charts.Descendants(CHART_ATT),
                                               (d, chart) => chart);

            // Flattens every point of every series in chart 1, in document order, into one list
            // whose positions map to the stops.
            var seriesList = allCharts.Where(chart => chart.GetAttrValue(ID_ATT).Equals("1"))
                                   .SelectMany(chart => chart.Descendants(SERIES_COLLECTION_ATT),
                                               (chart, serCol) => new { chart, serCol })
                                   .SelectMany(d => d.serCol.Descendants(SERIES_ATT),
                                               (d, ser) => new { d, ser })
                                   .SelectMany(d => d.ser.Descendants(POINT_ATT),
                                               (d, pt) => pt).ToList();

            var probBarData = new OptionAnalyticsProbabilityBarData();

            // Example: four points fill PriceStopA to PriceStopD and leave E and F unset; points
            // past the sixth are ignored by the default branch.
            for (int i = 0; i < seriesList.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        // GetAttrValue is called without a fallback value here, so a point missing
                        // y behaves as that overload dictates.
                        probBarData.PriceStopA = seriesList[i].GetAttrValue<double>("y", Convert.ToDouble);
                        break;
                    case 1:
                        probBarData.PriceStopB = seriesList[i].GetAttrValue<double>("y", Convert.ToDouble);
                        break;
                    case 2:
                        probBarData.PriceStopC = seriesList[i].GetAttrValue<double>("y", Convert.ToDouble);
                        break;
                    case 3:
                        probBarData.PriceStopD = seriesList[i].GetAttrValue<double>("y", Convert.ToDouble);
                        break;
                    case 4:
                        probBarData.PriceStopE = seriesList[i].GetAttrValue<double>("y", Convert.ToDouble);
                        break;
                    case 5:
                        probBarData.PriceStopF = seriesList[i].GetAttrValue<double>("y", Convert.ToDouble);
                        break;
                    default:
                        break;
                }
            }

            // Every point's y value under chart 2, across all its series and in document order,
            // becomes one entry of the percentage list; no chart 2 gives an empty list.
            probBarData.ProbPercentValues = allCharts.Where(chart => chart.GetAttrValue(ID_ATT).Equals("2"))
                                   .SelectMany(chart => chart.Descendants(SERIES_COLLECTION_ATT),
                                               (chart, serCol) => new { chart, serCol })
                                   .SelectMany(d => d.serCol.Descendants(SERIES_ATT),
                                               (d, ser) => new { d, ser })
                                   .SelectMany(d => d.ser.Descendants(POINT_ATT),
                                               (d, pt) => pt.GetAttrValue<double>("y", Convert.ToDouble)).ToList();

            // As in the chart path, only the first parameters element in the document is used, and
            // its absence leaves Data unset.
            var paramDoc = xDoc.Descendants(PARAM_ATT).FirstOrDefault();
            if (paramDoc != null)
            {
                probBarData.Data = new Calculator((XElement)paramDoc);
            }
            return probBarData;
        }

        /// <summary>
        /// Collects errors from chartData like the chart overload, but with a probability-bar
        /// prefix and a response of the probability-bar type.
        /// </summary>
        private void ParseErrorMessages(XDocument xmlData, ref ResponseWrapper<OptionAnalyticsProbabilityBarData> response)
        {
            var errorMessages = xmlData.Descendants(CHART_DATA_ATT)
                                   .SelectMany(cd => cd.Descendants(ERRORS_ATT),
                                               (cd, ers) => new { cd, ers })
                                   .SelectMany(d => d.ers.Descendants("error"),
                                               (d, er) => er.GetAttrValue("description")).ToArray();
            var error = string.Format("Option Analytics probabilty bar errors: {0}", string.Join(",", errorMessages));
            _logger.Error(MethodBase.GetCurrentMethod(), error);
            response.ErrorMessage = error;
			response.Status = ResponseStatusCode.Failure;
        }

        /// <summary>
        /// Transport-level failure for the probability bar: completes with Failure and a fixed
        /// message, using a wrapper built without a logger.
        /// </summary>
        private void HandleProcessProbabilityBarException(HttpServiceContext<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>> asyncContext)
        {
            var response = new ResponseWrapper<OptionAnalyticsProbabilityBarData>(null) { Status = ResponseStatusCode.Failure, ErrorMessage = "Error querying probability bar data" };
            _logger.Error(MethodBase.GetCurrentMethod(), "Error processing OptionAnalyticsProbabilityBarRequest request");
            asyncContext.Request.InvokeComplete(response);
        }

        #endregion
    }
}
