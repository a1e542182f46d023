/*
 * Builds option-chain HTTP queries and turns their XML replies into business objects. Each public
 * Execute overload puts the configured credentials and the request's fields into a query
 * dictionary. It then passes that dictionary to the base class's Update, along with an endpoint
 * looked up in _endpoints, a processor and an error handler. The processors read
 * asyncContext.Context.XmlData with LINQ to XML, using the tag constants below as element and
 * attribute names. They complete the request with Success, or log and complete with Failure when
 * parsing throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using BusinessObjects = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Exported to MEF under IOptionChainService with a shared creation policy, so importers within
    /// a container receive one instance, and with it the same credential fields.
    /// </summary>
    [Export(typeof(IOptionChainService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionChainService : BaseHttpService, IOptionChainService
    {
        private const string StrategyTag = "strategy";
        private const string SpreadGroupTag = "spreadGroup";
        private const string SpreadTag = "spread";
        private const string LegTag = "leg";
        private const string ContractTag = "contract";
        private const string SubtypeTag = "subtype";
        private const string DayTag = "day";
        private const string MonthTag = "month";
        private const string YearTag = "year";
        private const string StrikeTag = "strike";
        private const string BuyRatioTag = "buyRatio";
        private const string SubTypeTag = "subtype";
        private const string NameTag = "name";
        private const string LegsTag = "legs";
        private const string RangesTag = "ranges";
        private const string SelectedRangeTag = "selected";
        private const string RangeTag = "range";
        private const string SizeTag = "size";
        private const string MonthsTag = "months";
        private const string ExpirationTag = "expiration";
        private const string SelectedDayTag = "selectedDay1";
        private const string SelectedMonthTag = "selectedMonth1";
        private const string SelectedYearTag = "selectedYear1";
        private const string SelectedDay2Tag = "selectedDay2";
        private const string SelectedMonth2Tag = "selectedMonth2";
        private const string SelectedYear2Tag = "selectedYear2";
        private const string CodeTag = "code";
        private const string ValueTag = "value";
        private const string ChartDataTag = "chartData";
        private const string ChartTag = "chart";
        private const string TypeTag = "type";
        private const string SeriesTag = "series";
        private const string SeriesCollectionTag = "seriesCollection";
        private const string PointTag = "point";
        private const string PointsTag = "points";
        private const string XPointTag = "x";
        private const string YPointTag = "y";
        private const string DaysToExpTag = "daysToExp";
        private const string YAxisTag = "yAxis";
        private const string CurrentYValueTag = "currentYValue";
        private const string UnderlyingTag = "underlying";
        private const string SymbolTag = "symbol";
        private const string MoneyFiltersTag = "moneyFilters";
        private const string SelectedTag = "Selected";
        private const string QuantityTag = "quantity";
        private const string TheoplTag = "THEOPL";

        private const string DeltaTag = "DELTA";
        private const string GammaTag = "GAMMA";
        private const string ThetaTag = "THETA";
        private const string VegaTag = "VEGA";
        private const string RhoTag = "RHO";

        /// <summary>
        /// Symbol-type codes sent as SYMTYP: one code per leg, joined by commas, so the number of
        /// codes matches the leg count of the strategies that GetSymbolTypes maps to them.
        /// </summary>
        private const string SingleLeg = "O";
        private const string CombinationLeg = "S,O";
        private const string TwoLegs = "O,O";
        private const string ThreeLegs = "O,O,O";
        private const string FourLegs = "O,O,O,O";

        /// <summary>
        /// Kept separately from the base class so the processors and handlers can log parse
        /// failures.
        /// </summary>
        readonly ILog _logger;
        private string _userName;
        private string _password;

        [ImportingConstructor]
        public OptionChainService([Import] IConfiguration configuration, [Import]ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
            // A key missing from the "Dalbebex" section leaves the field null, and that null is
            // then sent as USRNAME or PWD on every request.
            var dalbebexDict = configuration.GetDictionary("Dalbebex");
            dalbebexDict.TryGetValue("userId", out _userName);
            dalbebexDict.TryGetValue("password", out _password);
        }

        /// <summary>
        /// Requests the spread list for a symbol and strategy; the reply is parsed by
        /// ProcessSpreadDataAsync.
        /// </summary>
        public void Execute(Request<SpreadDataRequest, ResponseWrapper<SpreadData>> request)
        {
            var queryParams = new Dictionary<string, object>();
            queryParams.Add("USRNAME", _userName);
            queryParams.Add("PWD", _password);
            queryParams.Add("SYM", request.RequestParams.Symbol);
            queryParams.Add("STRAT", request.RequestParams.StrategyName);
            queryParams.Add("EXCH", request.RequestParams.Exchange);
            queryParams.Add("XP1", request.RequestParams.StartExpiryDate);
            queryParams.Add("XP2", request.RequestParams.EndExpiryDate);
            // An Offset of zero is sent as an empty RNG value rather than "0"; an Offset of 5 is
            // sent as "5".
            queryParams.Add("RNG", request.RequestParams.Offset != 0 ? request.RequestParams.Offset.ToString() : string.Empty);
            queryParams.Add("MNYFLT", request.RequestParams.StrikeFilter);
            Update(_endpoints["OptionChainSpreadDataEndpoint"], request, queryParams, ProcessSpreadDataAsync, HandleSpreadDataExceptionAsync);
        }

        /// <summary>
        /// Here RequestParams is the symbol itself, so SYM is the only field beyond the
        /// credentials.
        /// </summary>
        public void Execute(Request<string, ResponseWrapper<List<ExpirationData>>> request)
        {
            var queryParams = new Dictionary<string, object>();
            queryParams.Add("USRNAME", _userName);
            queryParams.Add("PWD", _password);
            queryParams.Add("SYM", request.RequestParams);
            Update(_endpoints["OptionChainExpirationDateEndpoint"], request, queryParams, ProcessExpirationDateDataAsync, HandleExpirationDateDataExceptionAsync);
        }

        /// <summary>
        /// Requests profit/loss chart and greek values for a set of contracts; the reply is parsed
        /// by ProcessPLChartDataAsync.
        /// </summary>
        public void Execute(Request<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>> request)
        {
            var queryParams = new Dictionary<string, object>();
            queryParams.Add("USRNAME", _userName);
            queryParams.Add("PWD", _password);
            // Contracts are sent as one comma-separated value, so ["A","B"] becomes "A,B".
            queryParams.Add("SYM", string.Join(",",request.RequestParams.Contracts));
            // SYMTYP must describe the same legs as SYM; GetSymbolTypes derives it from the
            // strategy, and uses the leg count only for Custom.
            queryParams.Add("SYMTYP", GetSymbolTypes(request.RequestParams.Strategy, request.RequestParams.NumberOfLegs));
            queryParams.Add("CHARTTYP", request.RequestParams.ChartType);
            queryParams.Add("QTY", request.RequestParams.BuyRatio);
            queryParams.Add("CHARTBYPOS", request.RequestParams.ChartByPos);
            // PRICES is left out entirely when null or empty rather than sent blank.
            if (!string.IsNullOrEmpty(request.RequestParams.Prices))
            {
                queryParams.Add("PRICES", request.RequestParams.Prices);
            }
            Update(_endpoints["OptionChainPLChartDataEndpoint"], request, queryParams, ProcessPLChartDataAsync, HandlePLChartDataExceptionAsync);
        }

        /// <summary>
        /// With no XML document the request still completes with Success and a null Response, so
        /// callers must check Response as well as Status.
        /// </summary>
        protected void ProcessSpreadDataAsync(HttpServiceContext<SpreadDataRequest, ResponseWrapper<SpreadData>> asyncContext)
        {
            try
            {
                SpreadData spreadData = null;
                var doc = asyncContext.Context.XmlData;
                if (doc != null)
                {
                    spreadData = new SpreadData();

                    var underlying = doc.Descendants(UnderlyingTag).FirstOrDefault();
                    if (underlying != null)
                    {
                        spreadData.Symbol = underlying.GetAttrValue(SymbolTag);
                    }

                    var strategy = doc.Descendants(StrategyTag).FirstOrDefault();
                    if (strategy != null)
                    {
                        spreadData.StrategyName = strategy.GetAttrValue(NameTag);
                        spreadData.LegCount = strategy.GetAttrValue(LegsTag, 0, Convert.ToInt32);
                    }
                    // The query is deferred; the legs are built only when ToList runs below,
                    // inside the try, so conversion errors still reach the catch.
                    var spreadGroups = doc.Descendants(SpreadGroupTag).Select(spreadGroup => new SpreadGroup
                    {
                        SpreadList = spreadGroup.Descendants(SpreadTag).Select(spread => new Spread()
                            {
                                SubType = spread.GetAttrValue("subtype"),
                                Legs = spread.Descendants(LegTag).Select(leg => new OptionLeg()
                                {
                                    Contract = string.Format("-{0}", leg.GetAttrValue(ContractTag)),
                                    SubType = leg.GetAttrValue("subtype"),
                                    ExpirationDate = new DateTime(leg.GetAttrValue(YearTag, 0, Convert.ToInt32), leg.GetAttrValue(MonthTag, 0, Convert.ToInt32), leg.GetAttrValue(DayTag, 0, Convert.ToInt32)),
                                    Strike = leg.GetAttrValue(StrikeTag, 0.0, Convert.ToDouble),
                                    BuyRatio = leg.GetAttrValue(BuyRatioTag, 0.0, Convert.ToDouble)
                                }).ToList()
                            }).ToList()
                    });
                    // Materialised once here so the groups are not rebuilt each time
                    // SpreadGroupList is enumerated.
                    var spreadDataList = spreadGroups.ToList();
                    spreadData.SpreadGroupList = spreadDataList;

                    // The first "months" element carries the selected start date in selectedYear1,
                    // selectedMonth1 and selectedDay1. The fallback of 1 for each part gives 1 Jan
                    // 0001, and with no months element FirstOrDefault also yields
                    // default(DateTime).
                    var endExpiryDate = doc.Descendants(MonthsTag).Select(expirationDate => new DateTime(
                       expirationDate.GetAttrValue(SelectedYearTag, 1, Convert.ToInt32),
                       expirationDate.GetAttrValue(SelectedMonthTag, 1, Convert.ToInt32),
                       expirationDate.GetAttrValue(SelectedDayTag, 1, Convert.ToInt32))).FirstOrDefault();

                    // Same element, second selected date from the "2" attributes, with the same
                    // fallback to 1 Jan 0001.
                    var selectedEndExpiryDate = doc.Descendants(MonthsTag).Select(expirationDate => new DateTime(
                       expirationDate.GetAttrValue(SelectedYear2Tag, 1, Convert.ToInt32),
                       expirationDate.GetAttrValue(SelectedMonth2Tag, 1, Convert.ToInt32),
                       expirationDate.GetAttrValue(SelectedDay2Tag, 1, Convert.ToInt32))).FirstOrDefault();

                    // Every expiration element becomes one available date, in document order.
                    var expDatesList = doc.Descendants(ExpirationTag).Select(expirationDate => new DateTime(
                        expirationDate.GetAttrValue(YearTag, 1, Convert.ToInt32),
                        expirationDate.GetAttrValue(MonthTag, 1, Convert.ToInt32),
                        expirationDate.GetAttrValue(DayTag, 1, Convert.ToInt32))).ToList();

                    // The selected range of the first "ranges" element becomes the default offset;
                    // 0.0 when the element or attribute is absent.
                    var selectedOffset = doc.Descendants(RangesTag).Select(ranges => ranges.GetAttrValue(SelectedRangeTag, 0.0, Convert.ToDouble)).FirstOrDefault();

                    // Each "range" element contributes its size, so three ranges give a three-item
                    // offset list.
                    var offsetFilters = doc.Descendants(RangeTag).Select(offsets => offsets.GetAttrValue(SizeTag, 0.0, Convert.ToDouble)).ToList();

                    // The capitalised "Selected" attribute of the first moneyFilters element; null
                    // when there is no such element.
                    var strikeFilter = doc.Descendants(MoneyFiltersTag).Select(expirationDate => expirationDate.GetAttrValue(SelectedTag)).FirstOrDefault();

                    //Set the default
                    spreadData.SelectedStrikeFilter = strikeFilter;
                    spreadData.SelectedOffsetFilter = selectedOffset;
                    spreadData.OffsetFilters = offsetFilters;

                    spreadData.SelectedExpirationFilter = endExpiryDate;
                    // EndExpirationDate is assigned unless the second parsed date equals exactly 1
                    // Jan 1000; otherwise it keeps whatever SpreadData's constructor left there.
                    if(!selectedEndExpiryDate.Equals(new DateTime(1000, 1, 1)))
                    {
                        spreadData.EndExpirationDate = selectedEndExpiryDate;
                    }
                    spreadData.ExpirationFilters = expDatesList;
                }
                asyncContext.Request.InvokeComplete(new ResponseWrapper<SpreadData>() {Status = ResponseStatusCode.Success, Response = spreadData});
            }
            catch (Exception e)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing SpreadData response", e);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<SpreadData>() { Status = ResponseStatusCode.Failure, Response = null});
            }
        }

        /// <summary>
        /// Each expiration element yields one ExpirationData; any failure while parsing discards
        /// the whole list and completes with Failure.
        /// </summary>
        protected void ProcessExpirationDateDataAsync(HttpServiceContext<string, ResponseWrapper<List<ExpirationData>>> asyncContext)
        {
            try
            {
                var doc = asyncContext.Context.XmlData;

                // The value attribute must be exactly eight digits, year then month then day.
                // ParseExact throws FormatException for any other shape, and that reaches the
                // catch when ToList runs.
                var result = doc.Descendants(ExpirationTag).Select(expirationDate => new BusinessObjects.ExpirationData()
                {
                    Date = DateTime.ParseExact(expirationDate.GetAttrValue(ValueTag), "yyyyMMdd", CultureInfo.InvariantCulture),
                    IsSelected = false,
                    Type = ("W".Equals(expirationDate.GetAttrValue(CodeTag))) ? ExpirationType.Weekly: ExpirationType.Monthly
                });
                // ToList is what actually runs the deferred query, so parse errors happen on this
                // line and are still caught.
                asyncContext.Request.InvokeComplete(new ResponseWrapper<List<ExpirationData>>() { Status = ResponseStatusCode.Success, Response = result.ToList() });
            }
            catch (Exception e)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing ExpirationDate response", e);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<List<ExpirationData>>() { Status = ResponseStatusCode.Failure, Response = null });
            }
        }

        /// <summary>
        /// Reduces the chart response to one PLDiagramAndGreeksData taken from the first chartData
        /// element. Its curve comes from the THEOPL chart's zero-days-to-expiry series, merged with
        /// its points of interest.
        /// </summary>
        protected void ProcessPLChartDataAsync(HttpServiceContext<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>> asyncContext)
        {
            try
            {
                PLDiagramAndGreeksData data = null; 
                var doc = asyncContext.Context.XmlData;
                if (doc != null)
                {
                    // For each chartData element this locates, across the whole document, the
                    // first THEOPL chart that has yAxis children, then its first series whose
                    // daysToExp is "0". If no such chart exists, calling Descendants on the null
                    // result throws when the query runs, and the catch reports Failure.
                    var theoPLChart = doc.Descendants(ChartDataTag).Select(charts => new
                    {
                        charts,
                        series = doc.Descendants(ChartDataTag).Descendants(ChartTag)
                            .Where(x => x.GetAttrValue(TypeTag).Equals(TheoplTag) &&
                            x.Descendants(YAxisTag) != null &&
                            x.Descendants(YAxisTag).ToList().Count > 0)
                            .FirstOrDefault().Descendants(SeriesTag)
                            .Where(x => x.GetAttrValue(DaysToExpTag).Equals("0")).FirstOrDefault()
                    });

                    // Each Select wraps the previous anonymous object, so a.a.a reaches the
                    // chartData element and its series, and a.a.theoplChart is the chart found
                    // again the same way.
                    var chartData = theoPLChart.Select(a => new
                    {
                        a,
                        theoplChart = doc.Descendants(ChartDataTag).Descendants(ChartTag).Where(x => TheoplTag.Equals(x.GetAttrValue(TypeTag)) && x.Descendants(YAxisTag) != null && x.Descendants(YAxisTag).ToList().Count > 0).FirstOrDefault()
                    }).Select(a => new
                    {
                        a,
                        pointsOfInterstSeries = a.theoplChart.Descendants(PointsTag).FirstOrDefault()
                    })
                    .Select(a => new PLDiagramAndGreeksData()
                    {
                        Contracts = a.a.a.charts.Descendants("symbol").Select(symbol => symbol.GetAttrValue(ContractTag)).ToList(),
                        BuyRatio = a.a.a.charts.Descendants("symbol").Select(symbol => symbol.GetAttrValue(QuantityTag)).ToList(),
                        DataPoints = a.a.a.series.Descendants(PointTag).Select(points => new PLDiagramDataPoint(0, 0)
                        {
                            X = points.GetAttrValue(XPointTag, 0.0, Convert.ToDouble),
                            Y = points.GetAttrValue(YPointTag, 0.0, Convert.ToDouble)
                        }).ToList(),
                        PointsOfInterest = a.pointsOfInterstSeries != null ? a.pointsOfInterstSeries.Descendants(PointTag).Select(points => new PLDiagramDataPoint(0, 0)
                        {
                            X = points.GetAttrValue(XPointTag, 0.0, Convert.ToDouble),
                            Y = points.GetAttrValue(YPointTag, 0.0, Convert.ToDouble)
                        }).ToList() : null,
                        Delta = a.a.a.charts.Descendants(YAxisTag).Where(yAxis => yAxis.GetAttrValue(ValueTag).Equals(DeltaTag)).Select(yAxis => yAxis.GetAttrValue(CurrentYValueTag, 0.0, Convert.ToDouble)).FirstOrDefault(),
                        Gamma = a.a.a.charts.Descendants(YAxisTag).Where(yAxis => yAxis.GetAttrValue(ValueTag).Equals(GammaTag)).Select(yAxis => yAxis.GetAttrValue(CurrentYValueTag, 0.0, Convert.ToDouble)).FirstOrDefault(),
                        Theta = a.a.a.charts.Descendants(YAxisTag).Where(yAxis => yAxis.GetAttrValue(ValueTag).Equals(ThetaTag)).Select(yAxis => yAxis.GetAttrValue(CurrentYValueTag, 0.0, Convert.ToDouble)).FirstOrDefault(),
                        Vega = a.a.a.charts.Descendants(YAxisTag).Where(yAxis => yAxis.GetAttrValue(ValueTag).Equals(VegaTag)).Select(yAxis => yAxis.GetAttrValue(CurrentYValueTag, 0.0, Convert.ToDouble)).FirstOrDefault(),
                        Rho = a.a.a.charts.Descendants(YAxisTag).Where(yAxis => yAxis.GetAttrValue(ValueTag).Equals(RhoTag)).Select(yAxis => yAxis.GetAttrValue(CurrentYValueTag, 0.0, Convert.ToDouble)).FirstOrDefault()
                    });
                    // Only the first chartData element is used. When there is none, data is null,
                    // the next line throws, and the catch completes with Failure.
                    data = chartData.FirstOrDefault();
                    var interestPoints = data.PointsOfInterest;
                    if (interestPoints != null && interestPoints.Count>0)
                    {
                        // Union keeps one copy of points that PLDiagramDataPoint's equality treats
                        // as equal, so a point of interest already on the curve is not added
                        // twice.
                        data.DataPoints = data.DataPoints.Union(interestPoints).ToList();
                        //re-order the data
                        data.DataPoints.Sort();
                    }                    
                }
                // As with spread data, a missing XML document yields Success with a null Response.
                asyncContext.Request.InvokeComplete(new ResponseWrapper<PLDiagramAndGreeksData>() { Status = ResponseStatusCode.Success, Response = data });
            }
            catch (Exception e)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing PLChartData response", e);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<PLDiagramAndGreeksData>() { Status = ResponseStatusCode.Failure, Response = null });
            }
        }

        /// <summary>
        /// Passed to Update as the error callback for spread requests; it completes with Failure
        /// and a null response so the caller is still notified.
        /// </summary>
        protected void HandleSpreadDataExceptionAsync(HttpServiceContext<SpreadDataRequest, ResponseWrapper<SpreadData>> asyncContext)
        {
            _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing SpreadData");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<SpreadData>() { Status = ResponseStatusCode.Failure, Response = null});
        }

        /// <summary>
        /// Error callback for expiration-date requests; it completes with Failure and a null list.
        /// </summary>
        protected void HandleExpirationDateDataExceptionAsync(HttpServiceContext<string, ResponseWrapper<List<ExpirationData>>> asyncContext)
        {
            _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing ExpirationData");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<List<ExpirationData>>() { Status = ResponseStatusCode.Failure, Response = null });
        }

        /// <summary>
        /// Error callback for chart requests; it completes with Failure and null data.
        /// </summary>
        protected void HandlePLChartDataExceptionAsync(HttpServiceContext<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>> asyncContext)
        {
            _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing PLChartData");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<PLDiagramAndGreeksData>() { Status = ResponseStatusCode.Failure, Response = null});
        }

        /// <summary>
        /// Maps a strategy to the comma-separated SYMTYP codes, one per leg. Strategies not listed
        /// fall through and return an empty string.
        /// </summary>
        private string GetSymbolTypes(OptionStrategy strategy, int legCount)
        {
            var legType = string.Empty;
            switch (strategy)
            {
                case OptionStrategy.Single:
                case OptionStrategy.CoveredCall:
                case OptionStrategy.SyntheticLongCall:
                    legType = SingleLeg;
                    break;
                case OptionStrategy.Straddle:
                    legType = CombinationLeg;
                    break;
                case OptionStrategy.Strangle:
                case OptionStrategy.ProtectiveStrangle:
                case OptionStrategy.PseudoCall:
                case OptionStrategy.PseudoPut:
                case OptionStrategy.Ratio:
                case OptionStrategy.PseudoStrangle:
                case OptionStrategy.Vertical:
                case OptionStrategy.PseudoVertical:
                case OptionStrategy.Calendar:
                    legType = TwoLegs;
                    break;
                case OptionStrategy.FuturesSpread:
                    legType = ThreeLegs;
                    break;
                case OptionStrategy.Condor:
                case OptionStrategy.Butterfly:
                    legType = FourLegs;
                    break;
                // Custom builds one single-leg code per leg, so legCount 3 gives "O,O,O". A
                // legCount of zero or less gives an empty string, because string.Join over an
                // empty array returns "".
                case OptionStrategy.Custom:
                    var symbolList = new List<string>();
                    for (var i=0; i<legCount ; i++)
                    {
                        symbolList.Add(SingleLeg);
                    }
                    legType = string.Join(",", symbolList.ToArray());
                    break;
            }
            return legType;
        }
    }
}
