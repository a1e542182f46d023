/*
 * Turns XML replies from several market-data and account services into the options calculator's
 * model objects: per-symbol and total analytics, probability tables, expiration lists, probability
 * chart series, price history bars, quotes, option-chain strikes, account lists and option pairing
 * summaries. Each parser takes the same path: it skips null or empty text, loads the string into
 * an XDocument, asks the imported validation service whether the reply is an error or lacks its
 * main node, and then walks fixed element paths to fill its result. Numbers are read with the
 * invariant culture, and a field that fails to parse keeps its default. Any failure is logged
 * through the imported logger and returned as null, so null means failure. For most methods,
 * missing input gives an empty or default result instead. Both imported services must be set by
 * composition before any parse method is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.OptionsCalculator.BusinessLogic.Models;
using Tellevex.OptionsCalculator.Common.Models;
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.Ralrivik.Commons.Services.Logging;

namespace Tellevex.OptionsCalculator.BusinessLogic.Services
{
    /// <summary>
    /// Exported to the composition container under IXmlDataExtractor. Apart from the two imported
    /// services it keeps no fields, so every method's working state is local to that call.
    /// </summary>
    [Export(typeof(IXmlDataExtractor))]
    public class XmlDataExtractor : IXmlDataExtractor
    {
        /// <summary>
        /// Consulted by every parser before any element is read. IsErrorResponse receives a path
        /// that detects an error, a path for its text, an extra name and, for namespaced replies, a
        /// namespace manager, and hands back the message through an out string. IsDataExist
        /// confirms that a node path is present. A true error or a false presence check ends the
        /// method with null.
        /// </summary>
        [Import(typeof(IDataValidationServices))]
        public IDataValidationServices DataValidationServices { get; set; }

        /// <summary>
        /// The only place failures are reported. Each null return in this class is preceded by an
        /// Error-severity Log call carrying a source label and either a message or the caught
        /// exception.
        /// </summary>
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger IsolatedStorageLogger { get; set; }

        #region LP Service

        /// <summary>
        /// Builds one AnalyticData for each ft/analyticData/analytics/symbol element, in document
        /// order. Target1 and Target2 are underlying prices: the theoPL point whose ulPrice equals
        /// one of them supplies that target's theoretical P&amp;L. Null or empty text returns an
        /// empty list. An error reply, a missing analytics node or any exception returns null, so a
        /// single malformed symbol discards the whole list rather than just itself.
        /// </summary>
        public List<AnalyticData> ParseLPAnalyticalDataXml(string AnalyticalDataXml, double Target1, double Target2)
        {
            List<AnalyticData> resultList = new List<AnalyticData>();

            string dataXml = AnalyticalDataXml;

            // Skipping the parse here is what lets callers tell "nothing to parse" (an empty list)
            // from "parse failed" (null).
            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        // Created with default reader settings, which reject a DOCTYPE. Such a
                        // reply raises an XmlException, and the catch below turns it into null.
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            // The same error path serves both to detect an error and to read its
                            // text, and "description" is passed as the extra name. The message
                            // that comes back in responseJson is logged unchanged.
                            if (this.DataValidationServices.IsErrorResponse(descendants, "ft/analyticData/errors/error", "ft/analyticData/errors/error", "description", out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPChartDataXml", responseJson);
                                return null;
                            }
                            // This check protects the chained Element calls below. Element returns
                            // null for an absent child, and calling .Element on that null would
                            // throw. Once analytics is known to exist, its parents exist too, and
                            // Elements("symbol") may simply yield nothing, giving an empty list.
                            if (this.DataValidationServices.IsDataExist(descendants, "ft/analyticData/analytics") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPChartDataXml", "Data not exist");
                                return null;
                            }
                            // Element takes only the first child with that name at each level, so
                            // a second analyticData or analytics block is never read.
                            IEnumerable<XElement> elements = descendants.Element("ft")
                                                                .Element("analyticData")
                                                                .Element("analytics")
                                                                .Elements("symbol");

                            foreach (XElement element in elements)
                            {
                                if (element != null)
                                {
                                    AnalyticData analyticData = new AnalyticData();

                                    // contract, quantity and invested are mandatory. A missing
                                    // attribute makes Attribute return null, .Value then throws,
                                    // and the outer catch returns null for the whole call. These
                                    // three are stored as trimmed strings and are not converted to
                                    // numbers.
                                    String ticker = element.Attribute("contract").Value.Trim();
                                    String quantity = element.Attribute("quantity").Value.Trim();
                                    String invested = element.Attribute("invested").Value.Trim();
                                    
                                    analyticData.Symbol = ticker;
                                    analyticData.Quantity = quantity;
                                    analyticData.Invested = invested;                                    

                                    // greeks, probProfit and iv are optional single children, and
                                    // theoPL may repeat any number of times. A missing optional
                                    // child leaves the matching AnalyticData properties at their
                                    // defaults.
                                    XElement greeksElement = element.Element("greeks");
                                    XElement probProfitElement = element.Element("probProfit");
                                    IEnumerable<XElement> theoPLElements = element.Elements("theoPL");
                                    XElement ivElement = element.Element("iv");

                                    if (greeksElement != null)
                                    {
                                        // Once greeks is present, all five attributes must exist,
                                        // or the resulting NullReferenceException aborts the whole
                                        // parse.
                                        String delta = greeksElement.Attribute("delta").Value.Trim();
                                        String gamma = greeksElement.Attribute("gamma").Value.Trim();
                                        String theta = greeksElement.Attribute("theta").Value.Trim();
                                        String vega  = greeksElement.Attribute("vega").Value.Trim();
                                        String rho   = greeksElement.Attribute("rho").Value.Trim();

                                        double deltaValue, gammaValue, thetaValue, vegaValue, rhoValue;
                                        // All five Greeks must parse before any of them is stored,
                                        // so a partial set never mixes with defaults.
                                        // Numbers are parsed with the invariant culture, so a
                                        // dot is the decimal separator in every locale.
                                        if (Double.TryParse(delta, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out deltaValue) && 
                                            Double.TryParse(gamma, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gammaValue) && 
                                            Double.TryParse(theta, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out thetaValue) && 
                                            Double.TryParse(vega, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vegaValue) && 
                                            Double.TryParse(rho, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out rhoValue))
                                        {
                                            analyticData.Delta = deltaValue;
                                            analyticData.Gamma = gammaValue;
                                            analyticData.Theta = thetaValue;
                                            analyticData.Vega = vegaValue;
                                            analyticData.Rho = rhoValue;
                                        }
                                    }
                                    if (probProfitElement != null)
                                    {
                                        // The value attribute is required once probProfit is
                                        // present. A value that does not parse leaves
                                        // ProbabilityOfProfit at its default.
                                        String probabilityOfProfit = probProfitElement.Attribute("value").Value.Trim();

                                        double probabilityOfProfitValue;
                                        if (Double.TryParse(probabilityOfProfit, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out probabilityOfProfitValue))
                                        {
                                            // The reply gives a fraction and the model holds a
                                            // percentage. For example, 0.625 becomes 62.5.
                                            analyticData.ProbabilityOfProfit = probabilityOfProfitValue*100;
                                        }
                                    }
                                    // Elements never returns null, so this loop runs over every
                                    // theoPL child. It runs zero times when there are none.
                                    if (theoPLElements != null)
                                    {
                                        int theoPLElementsCount = theoPLElements.Count();
                                        foreach (XElement theoPLElement in theoPLElements)
                                        {
                                            if (theoPLElement != null)
                                            {
                                                // Each theoPL point must carry both value and
                                                // ulPrice. If either is missing the parse aborts. If
                                                // either fails to parse, only that point is ignored.
                                                String theoreticalPnl = theoPLElement.Attribute("value").Value.Trim();
                                                String atPrice = theoPLElement.Attribute("ulPrice").Value.Trim();

                                                double theoreticalPnlValue, atPriceValue;
                                                if (Double.TryParse(theoreticalPnl, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out theoreticalPnlValue) && 
                                                    Double.TryParse(atPrice, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out atPriceValue))
                                                {
                                                    // Matching uses exact double equality. A ulPrice of
                                                    // "105.50" parses to 105.5 and matches a Target1 of
                                                    // 105.5, while "105.499" never does. The two checks
                                                    // are independent: if Target1 equals Target2, one
                                                    // point fills both properties, and if several points
                                                    // share a matching price, the last one in document
                                                    // order wins.
                                                    if (atPriceValue == Target1)
                                                    {
                                                        analyticData.TheoreticalPnlAtVal1 = theoreticalPnlValue;
                                                    }
                                                    if (atPriceValue == Target2)
                                                    {
                                                        analyticData.TheoreticalPnlAtVal2 = theoreticalPnlValue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (ivElement != null)
                                    {
                                        // Implied volatility comes from the avg attribute, which
                                        // is required once iv is present.
                                        String iv = ivElement.Attribute("avg").Value.Trim();

                                        double ivValue;
                                        if (Double.TryParse(iv, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ivValue))
                                        {
                                            analyticData.Iv = ivValue;
                                        }
                                    }

                                    // Every symbol element yields an entry, even when none of its
                                    // optional children exist or parse. The list length therefore
                                    // equals the number of symbol elements.
                                    resultList.Add(analyticData);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Both XML syntax errors and missing mandatory attributes land here. Any
                        // entries already built are dropped, and the caller gets null.
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPAnalyticalDataXml", ex);
                        return null;
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Uses the same error check, existence check and field rules as the per-symbol parser, but
        /// reads the single analytics/totals element into one AnalyticData. Symbol, Quantity and
        /// Invested are never set here. Null or empty text and a reply without totals both return a
        /// default-valued object rather than null. Only an error reply, a missing analytics node or
        /// an exception gives null.
        /// </summary>
        public AnalyticData ParseLPAnalyticalDataXmlForAccount(string AnalyticalDataXml, double Target1, double Target2)
        {
            AnalyticData analyticData = new AnalyticData();

            string dataXml = AnalyticalDataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(descendants, "ft/analyticData/errors/error", "ft/analyticData/errors/error", "description", out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPChartDataXml", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(descendants, "ft/analyticData/analytics") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPChartDataXml", "Data not exist");
                                return null;
                            }

                            // Only the first totals element is read. Unlike the per-symbol loop,
                            // its absence is not an error.
                            XElement element = descendants.Element("ft")
                                                          .Element("analyticData")
                                                          .Element("analytics")
                                                          .Element("totals");
                            // Without totals the object built at the start is returned untouched,
                            // so the caller receives AnalyticData defaults.
                            if (element != null)
                            {
                                XElement greeksElement = element.Element("greeks");
                                XElement probProfitElement = element.Element("probProfit");
                                IEnumerable<XElement> theoPLElements = element.Elements("theoPL");
                                XElement ivElement = element.Element("iv");
                                
                                // All five Greeks must parse before any is stored, as in the
                                // per-symbol parser. A missing attribute throws and the call
                                // returns null.
                                if (greeksElement != null)
                                {
                                    String delta = greeksElement.Attribute("delta").Value.Trim();
                                    String gamma = greeksElement.Attribute("gamma").Value.Trim();
                                    String theta = greeksElement.Attribute("theta").Value.Trim();
                                    String vega = greeksElement.Attribute("vega").Value.Trim();
                                    String rho = greeksElement.Attribute("rho").Value.Trim();

                                    double deltaValue, gammaValue, thetaValue, vegaValue, rhoValue;
                                    if (Double.TryParse(delta, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out deltaValue) &&
                                        Double.TryParse(gamma, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gammaValue) &&
                                        Double.TryParse(theta, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out thetaValue) &&
                                        Double.TryParse(vega, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vegaValue) &&
                                        Double.TryParse(rho, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out rhoValue))
                                    {
                                        analyticData.Delta = deltaValue;
                                        analyticData.Gamma = gammaValue;
                                        analyticData.Theta = thetaValue;
                                        analyticData.Vega = vegaValue;
                                        analyticData.Rho = rhoValue;
                                    }
                                }
                                if (probProfitElement != null)
                                {
                                    String probabilityOfProfit = probProfitElement.Attribute("value").Value.Trim();

                                    double probabilityOfProfitValue;
                                    if (Double.TryParse(probabilityOfProfit, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out probabilityOfProfitValue))
                                    {
                                        // Converted from a fraction to a percentage in the same
                                        // way: 0.4 is stored as 40.
                                        analyticData.ProbabilityOfProfit = probabilityOfProfitValue*100;
                                    }
                                }
                                if (theoPLElements != null)
                                {
                                    int theoPLElementsCount = theoPLElements.Count();
                                    foreach (XElement theoPLElement in theoPLElements)
                                    {
                                        if (theoPLElement != null)
                                        {
                                            String theoreticalPnl = theoPLElement.Attribute("value").Value.Trim();
                                            String atPrice = theoPLElement.Attribute("ulPrice").Value.Trim();

                                            double theoreticalPnlValue, atPriceValue;
                                            if (Double.TryParse(theoreticalPnl, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out theoreticalPnlValue) && Double.TryParse(atPrice, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out atPriceValue))
                                            {
                                                // Exact equality with the caller's targets again.
                                                // When several points match the same target, the
                                                // last one in document order sets the value.
                                                if (atPriceValue == Target1)
                                                {
                                                    analyticData.TheoreticalPnlAtVal1 = theoreticalPnlValue;
                                                }
                                                if (atPriceValue == Target2)
                                                {
                                                    analyticData.TheoreticalPnlAtVal2 = theoreticalPnlValue;
                                                }
                                            }
                                        }
                                    }                                    
                                }
                                if (ivElement != null)
                                {
                                    String iv = ivElement.Attribute("avg").Value.Trim();

                                    double ivValue;
                                    if (Double.TryParse(iv, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ivValue))
                                    {
                                        analyticData.Iv = ivValue;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch replaces the default object with null, so even a partly
                        // filled result is not returned.
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPAnalyticalDataXmlForAccount", ex);
                        return null;
                    }
                }
            }

            return analyticData;
        }

        // Example Of 2 Target Prices
        public List<Probability> ParseLPProbabilityDataXml_TwoTargetPrices(string ProbabilityDataXml)
        {
            // Merges the first two series of every ft/chartData element into one date-ordered list
            // of Probability rows. Each series' numeric type attribute is its target price, and
            // the smaller price is treated as the lower target. The lower series supplies
            // ProbBelowLowerTargetPrice as 100 minus y. The upper series supplies
            // ProbAboveUpperTargetPrice as y, after which ProbBetweenTargetPrices is derived from
            // the two. Null or empty text gives an empty list; an error reply, a missing series
            // collection or any exception gives null.
            List<Probability> resultList = new List<Probability>();

            // Both targets are overwritten by each chartData element whose two type attributes
            // parse, before any point of that element is read. Every row therefore records the
            // targets of the element that created it.
            double targetPrice1 = 0;
            double targetPrice2 = 0;

            string dataXml = ProbabilityDataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(descendants, "ft/chartData/errors/error", "ft/chartData/errors/error", "description", out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPProbabilityDataXml_TwoTargetPrices", responseJson);
                                return null;
                            }
                            // Only the first chartData's path is confirmed here. A later chartData
                            // lacking charts, chart or seriesCollection throws at the chained
                            // Element calls, and the whole call returns null.
                            if (this.DataValidationServices.IsDataExist(descendants, "ft/chartData/charts/chart/seriesCollection") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPProbabilityDataXml_TwoTargetPrices", "Data not exist");
                                return null;
                            }

                            // elementsCounter is the 1-based position of the current chartData,
                            // and elementsSize is the total. Together they decide which rows are
                            // flagged IsExpiration.
                            IEnumerable<XElement> elements = descendants.Element("ft").Elements("chartData");
                            Int32 elementsCounter = 1;
                            Int32 elementsSize = elements.Count();

                            foreach (XElement element in elements)
                            {
                                if (element != null)
                                {
                                    // Only the first charts, chart and seriesCollection under each
                                    // chartData are followed.
                                    IEnumerable<XElement> seriesElements = element.Element("charts")
                                                                         .Element("chart")
                                                                         .Element("seriesCollection")
                                                                         .Elements("series");
                                    XElement firstSeriesElement = null;
                                    XElement secondSeriesElement = null;

                                    int seriesElementsCounter = 0;
                                    // Keeps the first two series in document order and ignores any
                                    // beyond them. With fewer than two series, the chartData adds
                                    // nothing, but the counter still advances at the end of the
                                    // outer loop.
                                    foreach (XElement seriesElement in seriesElements)
                                    {
                                        if (seriesElementsCounter == 0)
                                        {
                                            firstSeriesElement = seriesElement;
                                        }
                                        if (seriesElementsCounter == 1)
                                        {
                                            secondSeriesElement = seriesElement;
                                        }
                                        seriesElementsCounter++;
                                    }

                                    if (firstSeriesElement != null && secondSeriesElement != null) 
                                    {
                                        // The type attribute is required on both series and holds
                                        // a number. If either does not parse, the whole chartData
                                        // is skipped.
                                        String firstSeriesType = firstSeriesElement.Attribute("type").Value;
                                        String secondSeriesType = secondSeriesElement.Attribute("type").Value;

                                        double firstSeriesTypeValue, secondSeriesTypeValue;
                                        if (Double.TryParse(firstSeriesType, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out firstSeriesTypeValue) && 
                                            Double.TryParse(secondSeriesType, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out secondSeriesTypeValue))
                                        {
                                            IEnumerable<XElement> firstSeriesPointsElements;
                                            IEnumerable<XElement> secondSeriesPointsElements;

                                            // Orders the pair so that "first" always means the
                                            // lower price. With types "110" and "95", targetPrice1
                                            // becomes 95 and the 95 series' points feed the
                                            // lower-target pass. With equal types, document order
                                            // is kept.
                                            if (firstSeriesTypeValue > secondSeriesTypeValue)
                                            {
                                                targetPrice1 = secondSeriesTypeValue;
                                                targetPrice2 = firstSeriesTypeValue;
                                                firstSeriesPointsElements = secondSeriesElement.Elements("point");
                                                secondSeriesPointsElements = firstSeriesElement.Elements("point");
                                            }
                                            else
                                            {
                                                targetPrice1 = firstSeriesTypeValue;
                                                targetPrice2 = secondSeriesTypeValue;
                                                firstSeriesPointsElements = firstSeriesElement.Elements("point");
                                                secondSeriesPointsElements = secondSeriesElement.Elements("point");
                                            }

                                            // First pass: one new row per point of the lower
                                            // series. Each point needs both x and y attributes, or
                                            // the call aborts.
                                            foreach (XElement firstSeriesPointElement in firstSeriesPointsElements)
                                            {
                                                XElement pointElement = firstSeriesPointElement;

                                                String date = pointElement.Attribute("x").Value.Trim();
                                                String value = pointElement.Attribute("y").Value.Trim();

                                                Probability probability = new Probability();

                                                double valueNumeric;
                                                DateTime dateValue;
                                                // Numbers use the invariant culture but the date in
                                                // x goes through DateTime.TryParse with the current
                                                // culture, so its accepted format follows the
                                                // machine's locale. When either value fails to
                                                // parse, the row keeps its default fields and still
                                                // goes through the merge below.
                                                if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out valueNumeric) && DateTime.TryParse(date, out dateValue))
                                                {
                                                    probability.ExpirationDate = dateValue;
                                                    // y is taken as the percentage above the lower
                                                    // target, so its complement is stored as the
                                                    // probability below it. For example, y = 70 gives
                                                    // 30.
                                                    probability.ProbBelowLowerTargetPrice = 100 - valueNumeric;
                                                    probability.LowerTargetPrice = targetPrice1;
                                                    probability.UpperTargetPrice = targetPrice2;

                                                    // Only chartData elements strictly between the first
                                                    // and the last flag their rows. With three elements
                                                    // only the middle one does. With one or two
                                                    // elements, no row is ever flagged.
                                                    if ((elementsCounter != 1) && (elementsCounter < elementsSize))
                                                    {
                                                        probability.IsExpiration = true;
                                                    }
                                                }

                                                // An insertion step that keeps resultList sorted by
                                                // ascending ExpirationDate with one row per date.
                                                // The new row goes before the first later date, or
                                                // is dropped if that date already exists, or is
                                                // appended at the end. For example, with [Jan, Mar]
                                                // a Feb row lands at index 1. A second Mar row is
                                                // not added, though the existing Mar row may gain
                                                // the IsExpiration flag.
                                                bool isInserted = false;
                                                var resultListSize = resultList.Count;
                                                // The count is captured once. That is sound because
                                                // the loop breaks immediately after any Insert.
                                                for (int i = 0; i < resultListSize; i++)
                                                {
                                                    if (resultList[i].ExpirationDate.CompareTo(probability.ExpirationDate) > 0)
                                                    {
                                                        resultList.Insert(i, probability);
                                                        isInserted = true;
                                                        break;
                                                    }
                                                    else if (resultList[i].ExpirationDate.CompareTo(probability.ExpirationDate) == 0)
                                                    {
                                                        // For a duplicate date, only the flag can change;
                                                        // the earlier row's probabilities and targets are
                                                        // kept.
                                                        if ((elementsCounter != 1) && (elementsCounter < elementsSize))
                                                        {
                                                            resultList[i].IsExpiration = true;
                                                        }
                                                        isInserted = true;
                                                        break;
                                                    }
                                                }
                                                if (isInserted == false)
                                                {
                                                    resultList.Add(probability);
                                                }
                                            }

                                            // Second pass: the upper series only updates rows
                                            // already created for the same date. Its points never
                                            // add rows, so a date present only in the upper series
                                            // is dropped.
                                            foreach (XElement secondSeriesPointElement in secondSeriesPointsElements)
                                            {
                                                XElement pointElement = secondSeriesPointElement;

                                                String date = pointElement.Attribute("x").Value.Trim();
                                                String value = pointElement.Attribute("y").Value.Trim();

                                                Probability localProbability = new Probability();
                                                double valueNumeric;
                                                DateTime dateValue;
                                                // A point that fails to parse keeps a default date
                                                // and a default probability, and is then matched
                                                // like any other point.
                                                if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out valueNumeric) && DateTime.TryParse(date, out dateValue))
                                                {
                                                    localProbability.ExpirationDate = dateValue;
                                                    localProbability.ProbAboveUpperTargetPrice = valueNumeric;
                                                }

                                                var resultListSize = resultList.Count;
                                                for (int i = 0; i < resultListSize; i++)
                                                {                                                    
                                                    // Only the first row with an equal date is updated;
                                                    // no row is inserted and the order is not changed.
                                                    if (resultList[i].ExpirationDate.CompareTo(localProbability.ExpirationDate) == 0)
                                                    {
                                                        resultList[i].ProbAboveUpperTargetPrice = localProbability.ProbAboveUpperTargetPrice;
                                                        // The middle band is what remains of 100 percent.
                                                        // For example, 30 below and 20 above leave 50
                                                        // between.
                                                        resultList[i].ProbBetweenTargetPrices = 100 - (resultList[i].ProbAboveUpperTargetPrice + resultList[i].ProbBelowLowerTargetPrice);                                                        
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }                                    
                                }
                                // Advanced for every chartData, including skipped ones, so the
                                // IsExpiration rule counts positions in the document rather than
                                // processed elements.
                                elementsCounter++;
                            }                            
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in any chartData discards the rows already merged from earlier
                        // ones.
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPProbabilityDataXml_TwoTargetPrices", ex);
                        return null;
                    }
                }
            }

            return resultList;
        }

        // Example Of Single Target Price
        public List<Probability> ParseLPProbabilityDataXml_SingleTargetPrice(string ProbabilityDataXml)
        {
            // Single-target variant: every chartData contributes rows from its last series only,
            // using that series' type as both lower and upper target. y is stored as the
            // probability above the target and 100 minus y as the probability below. For example,
            // y = 35 gives 35 above and 65 below, and ProbBetweenTargetPrices is never set. Rows
            // merge by date and are flagged with the same insertion and position rules as the
            // two-target version.
            List<Probability> resultList = new List<Probability>();

            // Overwritten by each chartData whose series type parses, before that element's points
            // are read.
            double targetPrice = 0;

            string dataXml = ProbabilityDataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(descendants, "ft/chartData/errors/error", "ft/chartData/errors/error", "description", out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPProbabilityDataXml_SingleTargetPrice", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(descendants, "ft/chartData/charts/chart/seriesCollection") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPProbabilityDataXml_SingleTargetPrice", "Data not exist");
                                return null;
                            }

                            IEnumerable<XElement> elements = descendants.Element("ft").Elements("chartData");
                            Int32 elementsCounter = 1;
                            Int32 elementsSize = elements.Count();

                            foreach (XElement element in elements)
                            {
                                if (element != null)
                                {
                                    IEnumerable<XElement> seriesElements = element.Element("charts")
                                                                             .Element("chart")
                                                                             .Element("seriesCollection")
                                                                             .Elements("series");
                                    // This loop ends holding the last series, so the earlier
                                    // series of a chartData are ignored. An empty collection
                                    // leaves it null and the element adds nothing.
                                    XElement seriesElement = null;
                                    foreach (XElement xSeriesElement in seriesElements)
                                    {
                                        seriesElement = xSeriesElement;
                                    }
                                    if (seriesElement != null) 
                                    {
                                        // type is required on the chosen series, and a non-numeric
                                        // value skips the whole chartData.
                                        String seriesType = seriesElement.Attribute("type").Value;

                                        double seriesTypeValue;
                                        if (Double.TryParse(seriesType, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out seriesTypeValue))
                                        {
                                            IEnumerable<XElement> seriesPointsElements = seriesElement.Elements("point");

                                            targetPrice = seriesTypeValue;

                                            foreach (XElement seriesPointElement in seriesPointsElements)
                                            {
                                                XElement pointElement = seriesPointElement;

                                                String date = pointElement.Attribute("x").Value.Trim();
                                                String value = pointElement.Attribute("y").Value.Trim();

                                                Probability probability = new Probability();
                                                double valueNumeric;
                                                DateTime dateValue;
                                                // The same date-parsing rule applies: the current
                                                // culture for x and the invariant culture for y.
                                                // Points that fail to parse still enter the merge
                                                // with default values.
                                                if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out valueNumeric) && DateTime.TryParse(date, out dateValue))
                                                {                                                    
                                                    probability.ExpirationDate = dateValue;
                                                    probability.ProbAboveUpperTargetPrice = valueNumeric;
                                                    probability.ProbBelowLowerTargetPrice = 100 - valueNumeric;
                                                    probability.LowerTargetPrice = targetPrice;
                                                    probability.UpperTargetPrice = targetPrice;

                                                    // Rows are flagged only for chartData positions
                                                    // strictly between the first and the last.
                                                    if ((elementsCounter != 1) && (elementsCounter < elementsSize))
                                                    {
                                                        probability.IsExpiration = true;
                                                    }
                                                }

                                                // Same sorted insert as the two-target parser. An
                                                // existing row for the date wins over a later one,
                                                // apart from its IsExpiration flag.
                                                bool isInserted = false;
                                                int resultListSize = resultList.Count();
                                                for (int i = 0; i < resultListSize; i++)
                                                {
                                                    if (resultList[i].ExpirationDate.CompareTo(probability.ExpirationDate) > 0)
                                                    {
                                                        resultList.Insert(i, probability);
                                                        isInserted = true;
                                                        break;
                                                    }
                                                    else if (resultList[i].ExpirationDate.CompareTo(probability.ExpirationDate) == 0)
                                                    {
                                                        if ((elementsCounter != 1) && (elementsCounter < elementsSize))
                                                        {
                                                            resultList[i].IsExpiration = true;
                                                        }
                                                        isInserted = true;
                                                        break;
                                                    }
                                                }
                                                if (isInserted == false)
                                                {
                                                    resultList.Add(probability);
                                                }
                                            }
                                        }
                                    }                                    
                                }
                                // Counts every chartData, including skipped ones, so positions
                                // match document order.
                                elementsCounter++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPProbabilityDataXml_SingleTargetPrice", ex);
                        return null;
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Reads every expiration under ft/expirationDataByUnderlying/expirations into a DateTime
        /// built from its day, month and year attributes. Dates are kept in document order, without
        /// sorting or removing duplicates. Null or empty text gives an empty collection; an error
        /// reply, a missing expirations node or any exception gives null.
        /// </summary>
        public ObservableCollection<DateTime> ParseLPExpirationsByUnderlyings(string ExpirationsByUnderlyingsDataXml)
        {            
            ObservableCollection<DateTime> resultList = new ObservableCollection<DateTime>();

            string dataXml = ExpirationsByUnderlyingsDataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(descendants, "ft/expirationDataByUnderlying/errors/error", "ft/expirationDataByUnderlying/errors/error", "description", out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPExpirationsByUnderlyings", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(descendants, "ft/expirationDataByUnderlying/expirations") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPExpirationsByUnderlyings", "Data not exist");
                                return null;
                            }

                            IEnumerable<XElement> elements = descendants.Element("ft")
                                                                .Element("expirationDataByUnderlying")
                                                                .Element("expirations")
                                                                .Elements("expiration");

                            foreach (XElement element in elements)
                            {
                                if (element != null)
                                {
                                    // All three attributes are required. A missing one throws, and
                                    // the whole call returns null.
                                    String dayString = element.Attribute("day").Value;
                                    String monthString = element.Attribute("month").Value;
                                    String yearString = element.Attribute("year").Value;

                                    int dayValue, monthValue, yearValue;

                                    // An element whose parts are not integers is skipped quietly.
                                    if (int.TryParse(dayString, out dayValue) && 
                                        int.TryParse(monthString, out monthValue) && 
                                        int.TryParse(yearString, out yearValue))
                                    {
                                        // Integers that form no real date, such as month 13 or day
                                        // 31 in a 30-day month, make the DateTime constructor
                                        // throw. The whole collection is then replaced by null,
                                        // not just that element.
                                        DateTime expiration = new DateTime(yearValue, monthValue, dayValue);
                                        resultList.Add(expiration);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPExpirationsByUnderlyings", ex);
                        return null;
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Fills a ProbabilityChartData from one chart reply. The underlying's lastTrade becomes
        /// Current, and the xAxis attributes supply the volatility settings. Each series' points
        /// become DataPoint lists routed by the series type string into six properties. At the same
        /// time the method tracks the lowest and highest price and the latest date across every
        /// parsed point. Null or empty text returns an empty object; an error reply, a missing
        /// series collection or any exception returns null.
        /// </summary>
        public ProbabilityChartData ParseLPChartDataXml(string ChartDataXml)
        {
            ProbabilityChartData chartData = new ProbabilityChartData();

            // NaN marks "no point seen yet", so the first parsed price sets both extremes. The
            // date starts at the smallest DateTime. When no point parses, MinPrice and MaxPrice
            // come out as NaN and ToDate as that minimum.
            double chartDataMaxPrice = double.NaN;
            double chartDataMinPrice = double.NaN;
            DateTime chartDataMaxDate = new DateTime(1, 1, 1);

            string dataXml = ChartDataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        //Create an XmlReader
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(descendants, "ft/chartData/errors/error", "ft/chartData/errors/error", "description", out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPChartDataXml", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(descendants, "ft/chartData/charts/chart/seriesCollection") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPChartDataXml", "Data not exist");
                                return null;
                            }

                            XElement underlyingElement;
                            // The underlying element and its lastTrade attribute are not covered
                            // by the existence check. If either is missing the call throws and
                            // returns null. A non-numeric lastTrade just leaves Current at its
                            // default.
                            underlyingElement = descendants.Element("ft")
                                                           .Element("chartData")
                                                           .Element("underlying");
                            String lastTrade = underlyingElement.Attribute("lastTrade").Value;
                            double lastTradeNumeric;
                            if (double.TryParse(lastTrade, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out lastTradeNumeric))
                            {
                                chartData.Current = lastTradeNumeric;
                            }

                            XElement xAxis;
                            xAxis = descendants.Element("ft")
                                               .Element("chartData")
                                               .Element("charts")
                                               .Element("chart")
                                               .Element("xAxis");
                            // All four xAxis attributes must be present, or the call returns null.
                            String xAxisVolatilityChange = xAxis.Attribute("volatilityChange").Value;
                            String xAxisBaseVolatility = xAxis.Attribute("baseVolatility").Value;
                            String xAxisVolatility = xAxis.Attribute("volatility").Value;
                            String xAxisVolatilityPeriod = xAxis.Attribute("volatilityPeriod").Value;
                            double xAxisVolatilityChangeValue;
                            // This variable first receives the base volatility. BaseVolatility is
                            // set from it on its own, whatever happens to the other three values.
                            if (double.TryParse(xAxisBaseVolatility, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out xAxisVolatilityChangeValue))
                            {
                                chartData.BaseVolatility = xAxisVolatilityChangeValue;
                            }
                            double volatilityValue;
                            UInt32 volatilityPeriodValue;
                            // Volatility, period and change are stored together only when all
                            // three parse. The period must be a non-negative integer, so "30.5" or
                            // "-1" skips all three. The change parse runs last in the chain and
                            // overwrites the variable that held the base volatility.
                            if (double.TryParse(xAxisVolatility, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out volatilityValue) && UInt32.TryParse(xAxisVolatilityPeriod, out volatilityPeriodValue) && double.TryParse(xAxisVolatilityChange, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out xAxisVolatilityChangeValue))
                            {
                                chartData.Volatility = volatilityValue;
                                // The change arrives as a fraction and is stored as a percentage.
                                // For example, 0.15 becomes 15.
                                chartData.PercentageChangeInVolatility = xAxisVolatilityChangeValue*100;
                                chartData.VolatilityPeriod = volatilityPeriodValue; 
                            }

                            IEnumerable<XElement> seriesElements;                            
                            seriesElements = descendants.Element("ft")
                                                        .Element("chartData")
                                                        .Element("charts")
                                                        .Element("chart")
                                                        .Element("seriesCollection")
                                                        .Elements("series");

                            // Each series needs a type attribute. Its points are gathered first
                            // and assigned to a property afterwards.
                            foreach (XElement seriesElement in seriesElements) 
                            {
                                if (seriesElement != null)
                                {
                                    String seriesType = seriesElement.Attribute("type").Value;
                                    IEnumerable<XElement> pointElements = seriesElement.Elements("point");

                                    List<DataPoint> dataPoints = new List<DataPoint>();

                                    foreach (XElement pointElement in pointElements)
                                    {
                                        // x and y are both required on every point. A point with
                                        // either value unparsable is dropped from the series, and
                                        // it does not affect the extremes.
                                        String sDateTime = pointElement.Attribute("x").Value.Trim();
                                        String sPrice = pointElement.Attribute("y").Value;

                                        double price;
                                        DateTime dateTime;
                                        // Prices use the invariant culture, while dates use the
                                        // current culture through DateTime.TryParse.
                                        if (Double.TryParse(sPrice, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out price) && DateTime.TryParse(sDateTime, out dateTime))
                                        {
                                            if (price < 0)
                                            {
                                                // We cannot have negative price, when % down is large and prob is small, there are times when it returns a negative price
                                                // That teh case that this check has been added for.
                                                price = 0;
                                            }

                                            DataPoint dataPoint = new DataPoint(dateTime, price);

                                            dataPoints.Add(dataPoint);

                                            // The extremes are taken after negative prices have
                                            // been raised to zero, so MinPrice is never below 0
                                            // once any point parses.
                                            if (chartDataMaxPrice < price || double.IsNaN(chartDataMaxPrice))
                                            {
                                                chartDataMaxPrice = price;
                                            }
                                            if (chartDataMinPrice > price || double.IsNaN(chartDataMinPrice))
                                            {
                                                chartDataMinPrice = price;
                                            }
                                            // ToDate ends up as the latest date across all series,
                                            // including series whose type matches none of the six
                                            // below.
                                            if (chartDataMaxDate.CompareTo(dateTime) < 0)
                                            {
                                                chartDataMaxDate = dateTime;
                                            }
                                        }
                                    }

                                    // Series are routed by exact string comparison, not by number:
                                    // "99.730" or a padded " 99.73" matches nothing, although its
                                    // points still count toward MinPrice, MaxPrice and ToDate. If
                                    // two series share a type, the later list replaces the earlier
                                    // one.
                                    if (seriesType == "-99.73")
                                    {
                                        chartData.DataPointSeriesMaxNegativeProbability = dataPoints;
                                    }

                                    // - Z 95.45 = Mid
                                    if (seriesType == "-95.45")
                                    {
                                        chartData.DataPointSeriesMidNegativeProbability = dataPoints;
                                    }

                                    if (seriesType == "-68.27")
                                    {
                                        chartData.DataPointSeriesMinNegativeProbability = dataPoints;
                                    }

                                    // + Z 68.27 = Min
                                    if (seriesType == "68.27")
                                    {
                                        chartData.DataPointSeriesMinPositiveProbability = dataPoints;
                                    }

                                    // + Z 95.45 = Mid
                                    if (seriesType == "95.45")
                                    {
                                        chartData.DataPointSeriesMidPositiveProbability = dataPoints;
                                    }

                                    // + Z 99.73 = Max
                                    if (seriesType == "99.73")
                                    {
                                        chartData.DataPointSeriesMaxPositiveProbability = dataPoints;
                                    }
                                }
                            }

                            // Written after all series, so the range covers every parsed point in
                            // the chart.
                            chartData.MinPrice = chartDataMinPrice;
                            chartData.MaxPrice = chartDataMaxPrice;
                            chartData.ToDate = chartDataMaxDate;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPChartDataXml", ex);
                        return null;
                    }
                }
            }

            return chartData;
        }

        #endregion

        #region AQ Service

        /// <summary>
        /// Reads Chart/Symbol/BARS/CB bars into the history list of a new ProbabilityChartData.
        /// Prices are rounded to two decimals. While reading, the method tracks the highest high,
        /// the lowest low and the earliest date. Errors are detected through a STATUS element whose
        /// CODE is not 0. Unlike the other parsers, a single bad bar is logged and skipped instead
        /// of failing the whole call.
        /// </summary>
        public ProbabilityChartData ParseAQHistoryDataXml(string HistoryDataXml)
        {
            ProbabilityChartData resultProbabilityChartData = new ProbabilityChartData();
            // The list exists before any parsing, so even empty input returns an object with an
            // empty history rather than a null list.
            resultProbabilityChartData.DataPointSeriesHistory = new List<Ohlc>();

            double dataSeriesMaxPrice = Double.NaN;
            double dataSeriesMinPrice = Double.NaN;
            // Starts later than any expected bar so the first parsed bar replaces it. With no
            // parsable bars, FromDate stays at this starting value.
            DateTime dataSeriesMinDate = new DateTime(2199, 1, 1);

            string dataXml = HistoryDataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        //Create an XmlReader
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            // The XPath predicate selects a STATUS whose CODE child is not 0, and
                            // its TEXT is the message. The extra name is empty for this reply
                            // format.
                            if (this.DataValidationServices.IsErrorResponse(descendants, "Chart/Symbol/STATUS[CODE!=0]", "Chart/Symbol/STATUS/TEXT", string.Empty, out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQHistoryDataXml", responseJson);
                                return null;
                            }
                            // Guards the chained Element calls just below. A BARS node with no CB
                            // children yields an empty history.
                            if (this.DataValidationServices.IsDataExist(descendants, "Chart/Symbol/BARS") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQHistoryDataXml", "Data not exist");
                                return null;
                            }

                            IEnumerable<XElement> dataPointsElements = descendants.Element("Chart")
                                                                                  .Element("Symbol")
                                                                                  .Element("BARS")
                                                                                  .Elements("CB");

                            foreach (XElement dataPointElement in dataPointsElements)
                            {
                                if (dataPointElement != null)
                                {
                                    // The per-bar try means a bar missing one of lt, op, hi, lo or
                                    // cl is logged and skipped while later bars are still read.
                                    try
                                    {
                                        String dateTimeString = dataPointElement.Attribute("lt").Value.Trim();
                                        // Anything from the first "::" on is removed before the
                                        // date is parsed, so "abc::def" becomes "abc". A "::" at
                                        // position 0 gives an index of 0, which fails the check
                                        // and is left in place.
                                        if(dateTimeString.IndexOf("::") > 0)
                                            dateTimeString = dateTimeString.Remove(dateTimeString.IndexOf("::"));

                                        String openValString = dataPointElement.Attribute("op").Value.Trim();
                                        String highValString = dataPointElement.Attribute("hi").Value.Trim();
                                        String lowValString = dataPointElement.Attribute("lo").Value.Trim();
                                        String closeValString = dataPointElement.Attribute("cl").Value.Trim();

                                        double openValNumeric, highValNumeric, lowValNumeric, closeValNumeric;
                                        DateTime dateTimeValue;
                                        if (Double.TryParse(openValString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out openValNumeric) &&
                                            Double.TryParse(highValString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out highValNumeric) &&
                                            Double.TryParse(lowValString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out lowValNumeric) &&
                                            Double.TryParse(closeValString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out closeValNumeric) &&
                                            DateTime.TryParse(dateTimeString, out dateTimeValue))
                                        {
                                            // Rounded before storing and before the range checks.
                                            // For example, 12.3456 becomes 12.35.
                                            openValNumeric = Math.Round(openValNumeric, 2);
                                            highValNumeric = Math.Round(highValNumeric, 2);
                                            lowValNumeric = Math.Round(lowValNumeric, 2);
                                            closeValNumeric = Math.Round(closeValNumeric, 2);

                                            Ohlc dataPoint = new Ohlc(dateTimeValue, openValNumeric, highValNumeric, lowValNumeric, closeValNumeric);
                                            resultProbabilityChartData.DataPointSeriesHistory.Add(dataPoint);

                                            // MaxPrice comes from highs and MinPrice from lows,
                                            // not from opens or closes.
                                            if (dataSeriesMaxPrice < highValNumeric || Double.IsNaN(dataSeriesMaxPrice))
                                            {
                                                dataSeriesMaxPrice = highValNumeric;
                                            }
                                            if (dataSeriesMinPrice > lowValNumeric || Double.IsNaN(dataSeriesMinPrice))
                                            {
                                                dataSeriesMinPrice = lowValNumeric;
                                            }
                                            if (dateTimeValue.CompareTo(dataSeriesMinDate) < 0)
                                            {
                                                dataSeriesMinDate = dateTimeValue;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseLPProbabilityDataXml_TwoTargetPrices", ex);
                                    }
                                }
                            }

                            // The pair is set together. If either is still NaN, both are written
                            // as NaN.
                            if (!double.IsNaN(dataSeriesMaxPrice) && !double.IsNaN(dataSeriesMinPrice)) 
                            {
                                resultProbabilityChartData.MinPrice = dataSeriesMinPrice;
                                resultProbabilityChartData.MaxPrice = dataSeriesMaxPrice;
                            }
                            else
                            {
                                resultProbabilityChartData.MinPrice = double.NaN;
                                resultProbabilityChartData.MaxPrice = double.NaN;
                            }


                            resultProbabilityChartData.FromDate = dataSeriesMinDate;
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQHistoryDataXml", ex);
                        return null;
                    }
                }
            }
            
            return resultProbabilityChartData;
        }

        /// <summary>
        /// Reads one quote from QUOTE/SYMBOL_RESPONSE into a Script: identity fields, the quote
        /// timestamp, day prices, volume and, for securities other than "Index", bid and ask with
        /// their sizes. Each numeric element must exist, but a value that fails to parse only
        /// leaves that property at its default. A missing element throws and the call returns null.
        /// </summary>
        public Script ParseAQScriptDataXml(string DataXml)
        {
            Script resultScript = new Script();

            string dataXml = DataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        //Create an XmlReader
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            // A STATUS whose ERROR_CODE is not 0 counts as an error, so a non-zero
                            // code returns null here before anything else is read.
                            if (this.DataValidationServices.IsErrorResponse(descendants, "QUOTE/SYMBOL_RESPONSE/STATUS[ERROR_CODE!=0]", "QUOTE/SYMBOL_RESPONSE/STATUS/ERROR_TEXT", string.Empty, out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQScriptDataXml", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(descendants, "QUOTE/SYMBOL_RESPONSE/QUOTE_DATA") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQScriptDataXml", "Data not exist");
                                return null;
                            }

                            // ERROR_CODE is read again as text and stored as Status. Only the
                            // exact string "0" enters the branch that reads quote data.
                            String errorCode = descendants.Element("QUOTE").Element("SYMBOL_RESPONSE").Element("STATUS").Element("ERROR_CODE").Value.Trim();
                            resultScript.Status = errorCode;
                            if (errorCode == "0")
                            {
                                XElement quoteData;
                                double parsedNumber;
                                int parsedCount;
                                quoteData = descendants.Element("QUOTE").Element("SYMBOL_RESPONSE").Element("QUOTE_DATA");
                                
                                resultScript.Symbol = quoteData.Element("REQUEST_SYMBOL").Value;
                                resultScript.FullName = quoteData.Element("NAME").Value;
                                resultScript.SecurityType = quoteData.Element("SECURITY_TYPE").Value;

                                String sLastDate = quoteData.Element("LAST_DATE").Value;
                                // The time is uppercased so a lowercase designator such as "pm"
                                // still matches "tt" in the invariant culture.
                                String sLastTime = quoteData.Element("LAST_TIME").Value.ToUpper();
                                try
                                {
                                    // Date and time are joined with one space. The pattern expects
                                    // month/day/four-digit year, then a 12-hour h:m:s time with
                                    // the AM/PM designator directly after the seconds and no space
                                    // between them.
                                    resultScript.QuoteDate = DateTime.ParseExact(sLastDate + " " + sLastTime, "M/d/yyyy h:m:stt", CultureInfo.InvariantCulture);
                                }
                                catch (System.FormatException ex)
                                {
                                    // A timestamp that does not fit the pattern is only logged.
                                    // QuoteDate keeps its default and the rest of the quote is
                                    // still filled.
                                    IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQScriptDataXml", "Unable to Parse Date " + ex.Message);
                                }

                                // Each value is parsed independently, so one bad price affects
                                // only its own property.
                                if (double.TryParse(quoteData.Element("LAST_PRICE").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                {
                                    resultScript.Last = parsedNumber;
                                }

                                if (double.TryParse(quoteData.Element("NETCHG_TODAY").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                {
                                    resultScript.Change = parsedNumber;
                                }

                                if (double.TryParse(quoteData.Element("PCT_CHG_TODAY").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                {
                                    resultScript.PercentageChange = parsedNumber;
                                }

                                if (double.TryParse(quoteData.Element("DAY_HIGH").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                {
                                    resultScript.High = parsedNumber;
                                }

                                if (double.TryParse(quoteData.Element("DAY_LOW").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                {
                                    resultScript.Low = parsedNumber;
                                }

                                if (double.TryParse(quoteData.Element("OPEN_PRICE").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                {
                                    resultScript.Open = parsedNumber;
                                }

                                // int.TryParse uses integer styles, so a volume with thousands
                                // separators or one beyond the int range leaves Volume at its
                                // default.
                                if (int.TryParse(quoteData.Element("VOLUME").Value, out parsedCount))
                                {
                                    resultScript.Volume = parsedCount;
                                }

                                // Exact, case-sensitive comparison. For "Index" the bid and ask
                                // elements are never read and the four fields are set to 0. For
                                // any other type all four elements must be present.
                                if (resultScript.SecurityType != "Index")
                                {
                                    if (double.TryParse(quoteData.Element("BID_PRICE").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                    {
                                        resultScript.Bid = parsedNumber;
                                    }

                                    if (int.TryParse(quoteData.Element("BID_SIZE").Value, out parsedCount))
                                    {
                                        resultScript.BidSize = parsedCount;
                                    }

                                    if (double.TryParse(quoteData.Element("ASK_PRICE").Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedNumber))
                                    {
                                        resultScript.Ask = parsedNumber;
                                    }

                                    if (int.TryParse(quoteData.Element("ASK_SIZE").Value, out parsedCount))
                                    {
                                        resultScript.AskSize = parsedCount;
                                    }
                                }
                                else
                                {
                                    resultScript.Bid = 0;
                                    resultScript.BidSize = 0;
                                    resultScript.Ask = 0;
                                    resultScript.AskSize = 0;
                                }                                
                            }
                            else
                            {
                                String errorText = descendants.Element("QUOTE").Element("SYMBOL_RESPONSE").Element("STATUS").Element("ERROR_TEXT").Value;
                                resultScript.Status = errorCode;
                                resultScript.ErrorText = errorText;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQScriptDataXml", ex);
                        return null;
                    }
                }
            }

            return resultScript;
        }

        /// <summary>
        /// Returns one Quote per QUOTE/SYMBOL_RESPONSE sibling, each holding only symbol, bid and
        /// ask. The error check runs over the whole document before any quote is read.
        /// </summary>
        public List<Quote> ParseAQQuoteDataXml(string DataXml)
        {
            List<Quote> listQuotes = new List<Quote>();

            string dataXml = DataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(descendants, "QUOTE/SYMBOL_RESPONSE/STATUS[ERROR_CODE!=0]", "QUOTE/SYMBOL_RESPONSE/STATUS/ERROR_TEXT", string.Empty, out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQQuoteDataXml", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(descendants, "QUOTE/SYMBOL_RESPONSE/QUOTE_DATA") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQQuoteDataXml", "Data not exist");
                                return null;
                            }

                            
                            // Every SYMBOL_RESPONSE must contain QUOTE_DATA. The existence check
                            // only confirms that one does, and a response without it throws,
                            // turning the whole call into null.
                            var elementsQuotes = descendants.Element("QUOTE").Elements("SYMBOL_RESPONSE");
                            
                            foreach (var elementQuote in elementsQuotes)
                            {
                                var elementQuoteData = elementQuote.Element("QUOTE_DATA");
                                var elementRequestSymbol = elementQuoteData.Element("REQUEST_SYMBOL");
                                var elementSecurityType = elementQuoteData.Element("SECURITY_TYPE");
                                // A response lacking REQUEST_SYMBOL or SECURITY_TYPE is skipped
                                // rather than treated as an error.
                                if (elementRequestSymbol != null && elementSecurityType != null)
                                {
                                    var requestSymbol = elementRequestSymbol.Value;
                                    var securityType = elementSecurityType.Value;
                                    double bid = 0, ask = 0;
                                    
                                    // Index quotes keep bid and ask at 0. Other types must carry
                                    // both BID_PRICE and ASK_PRICE elements.
                                    if (securityType != "Index")
                                    {
                                        var bidPrice = elementQuoteData.Element("BID_PRICE").Value;
                                        var askPrice = elementQuoteData.Element("ASK_PRICE").Value;

                                        // The return value is ignored on purpose. A failed
                                        // TryParse sets its out argument to 0, so an unparsable
                                        // price reads as 0.
                                        double.TryParse(bidPrice, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out bid);
                                        double.TryParse(askPrice, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ask);
                                    }

                                    var quote = new Quote();
                                    quote.Symbol = requestSymbol;
                                    quote.Bid = bid;
                                    quote.Ask = ask;
                                    listQuotes.Add(quote);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQQuoteDataXml", ex);
                        return null;
                    }
                }
            }

            return listQuotes;
        }

        /// <summary>
        /// Extracts Call or Put Strike Prices and corresponding Expirations Dates from NeXML data
        /// </summary>
        /// <param name="StrikePricesDataXml">NeXML data from NeXML Service</param>
        /// <param name="expirations">Expirations Dates</param>
        /// <param name="contractType">CALL or PUT types of Strike Prices</param>
        public ObservableCollection<OptionChainElement>  ParseAQStrikePricesDataXML(string StrikePricesDataXml, ObservableCollection<DateTime> expirations, string contractType)
        {
            // The result is seeded with one element per requested expiration, in the caller's
            // order, each with an empty strike list. This happens before any parsing, so null or
            // empty text returns these empty entries rather than an empty collection. expirations
            // must not be null, because this loop runs outside the try.
            var resultList = new ObservableCollection<OptionChainElement>();
            foreach (var expiration in expirations)
            {
                var chainElement = new OptionChainElement();
                chainElement.Expiration = expiration;
                chainElement.StrikePrices = new ObservableCollection<double>();
                resultList.Add(chainElement);
            }

            string dataXml = StrikePricesDataXml;

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        using (XmlReader xr = XmlReader.Create(sr))
                        {
                            XDocument descendants = XDocument.Load(xr);
                            String responseJson = string.Empty;
                            // The error and existence checks look under CHAIN/QUOTE, the
                            // underlying's own quote, before the option lists are read.
                            if (this.DataValidationServices.IsErrorResponse(descendants, "OPTION_CHAIN_RESP/CHAIN/QUOTE/STATUS[ERROR_CODE!=0]", "OPTION_CHAIN_RESP/CHAIN/QUOTE/STATUS/ERROR_TEXT", string.Empty, out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQStrikePricesDataXML", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(descendants, "OPTION_CHAIN_RESP/CHAIN/QUOTE/QUOTE_DATA") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQStrikePricesDataXML", "Data not exist");
                                return null;
                            }

                            XElement elements = null;
                            // contractType must be exactly "CALL" or "PUT", case-sensitive. Any
                            // other value leaves elements null and returns the seeded list
                            // unchanged.
                            if (contractType == "CALL")
                            {
                                elements = descendants.Element("OPTION_CHAIN_RESP")
                                                      .Element("CHAIN")
                                                      .Element("CALLS");
                            }
                            if (contractType == "PUT")
                            {
                                elements = descendants.Element("OPTION_CHAIN_RESP")
                                                      .Element("CHAIN")
                                                      .Element("PUTS");
                            }

                            if (elements != null)
                            {
                                IEnumerable<XElement> options = elements.Elements("OPTION");

                                foreach (XElement option in options)
                                {
                                    if (option != null)
                                    {
                                        // Every OPTION needs a STATUS child, and only those whose
                                        // status text is "0" contribute a strike.
                                        var status = option.Element("STATUS").Value;
                                        if (status == "0")
                                        {
                                            CultureInfo provider = CultureInfo.InvariantCulture;                                            
                                            String strikePrice = option.Element("QUOTE_DATA").Element("STRIKE_PRICE").Value;
                                            String expirationDate = option.Element("QUOTE_DATA").Element("EXPIRATION_DATE").Value;
                                            // Expects a three-letter English month, a two-digit
                                            // day and a four-digit year separated by spaces. A
                                            // date in any other form makes ParseExact throw, so
                                            // the whole result becomes null.
                                            DateTime dateValue = DateTime.ParseExact(expirationDate, "MMM dd yyyy", provider);

                                            double strikePriceNumeric;
                                            if (double.TryParse(strikePrice, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out strikePriceNumeric))
                                            {
                                                // Compares full DateTime values, so a requested
                                                // expiration carrying a time of day never matches
                                                // the midnight dates parsed here. A strike whose
                                                // date is not requested is dropped. Duplicate
                                                // requested dates each receive the strike, and
                                                // strikes are appended in document order without
                                                // removing duplicates.
                                                foreach (var element in resultList)
                                                {
                                                    if (element.Expiration == dateValue)
                                                    {
                                                        element.StrikePrices.Add(strikePriceNumeric);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseAQStrikePricesDataXML", ex);
                        return null;
                    }
                }
            }

            return resultList;
        }

        #endregion

        #region OLTX Service

        /// <summary>
        /// Flattens a namespaced account list into one collection of Account objects. Each Account
        /// carries its group's id and display name, plus an OrderNumber that counts from 0 within
        /// its group. Groups and accounts keep their document order. An error reply, a missing
        /// group node or a failure outside the per-account try returns null.
        /// </summary>
        public ObservableCollection<Account> ParseOltxAccountListDataXML(string OltxAccountListDataXML)
        {
            ObservableCollection<Account> resultList = new ObservableCollection<Account>();

            // Trimmed before parsing because an XML declaration must be the very first characters
            // of the text.
            string dataXml = OltxAccountListDataXML.Trim();

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        // Parse lets the reply contain a DOCTYPE, which the default reader
                        // settings would reject. With no resolver, no external DTD or entity is
                        // fetched.
                        XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                        using (XmlReader xr = XmlReader.Create(sr, settings))
                        {                            
                            XDocument descendants = XDocument.Load(xr);
                            
                            // The list, the account details and the status block each live in
                            // their own namespace. Elements are addressed by combining a namespace
                            // with a local name, so unqualified names would not match.
                            System.Xml.Linq.XNamespace ns = "http://xmlns.tellevex.com/ralrivik/at/accountlist/2009/11";
                            System.Xml.Linq.XNamespace cdmAccounts = "http://xmlns.tellevex.com/ralrivik/at/cdm/accounts/2009/11";
                            System.Xml.Linq.XNamespace status = "http://xmlns.tellevex.com/ralrivik/at/status/2009/12";

                            // Maps the prefixes used in the XPath strings given to the validation
                            // service: q0 for the list namespace and q2 for the status namespace.
                            // The account namespace needs no prefix because those paths never
                            // reach it.
                            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(descendants.CreateReader().NameTable);
                            xmlNamespaceManager.AddNamespace("q0", ns.NamespaceName);                            
                            xmlNamespaceManager.AddNamespace("q2", status.NamespaceName);
                                                        
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(descendants, "q0:accountlist/q0:txnStatus/q2:errorMsgs", "/q0:accountlist/q0:txnStatus/q2:errorMsgs", string.Empty, xmlNamespaceManager, out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseOltxAccountListDataXML", responseJson);
                                return null;
                            }
                            // This overload takes the namespace manager before the path, the
                            // reverse of the order used by IsErrorResponse.
                            if (this.DataValidationServices.IsDataExist(descendants, xmlNamespaceManager, "//q0:accountlist/q0:accountGroups/q0:group") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseOltxAccountListDataXML", "Data not exist");
                                return null;
                            }
                                
                            IEnumerable<XElement> groups = descendants.Element(ns + "accountlist")
                                                                      .Element(ns + "accountGroups")
                                                                      .Elements(ns + "group");

                            if (groups != null)
                            {
                                foreach (XElement group in groups)
                                {
                                    if (group != null)
                                    {
                                        // groupId, displayName and the accounts container are
                                        // required and sit outside the per-account try. A group
                                        // missing any of them fails the whole call.
                                        var groupId = group.Element(cdmAccounts + "groupId").Value;
                                        var displayName = group.Element(cdmAccounts + "displayName").Value;
                                        
                                        IEnumerable<XElement> accounts = group.Element(cdmAccounts + "accounts")
                                                                              .Elements(cdmAccounts + "account");
                                        var orderNumber = 0;
                                        // The per-account try logs and skips a bad account without
                                        // advancing orderNumber, so the numbers stay consecutive
                                        // among the accounts kept. For example, with A, a
                                        // malformed B and C, A gets 0 and C gets 1.
                                        foreach (XElement account in accounts.Where(account => account != null))
                                        {
                                            try
                                            {
                                                var number = account.Element(cdmAccounts + "number").Value;
                                                var accountName = account.Element(cdmAccounts + "accountName").Value;
                                                // accountTypeName and netWorth are looked up with no
                                                // namespace. They are found only when they appear
                                                // unqualified in the reply; otherwise the account is
                                                // skipped.
                                                var typeName = account.Element("accountTypeName").Value;
                                                var netWorth = account.Element("netWorth").Value;
                                                double netWorthValue = 0.0;
                                                // A failed parse leaves 0, so an unreadable net
                                                // worth shows as 0 rather than skipping the account.
                                                Double.TryParse(netWorth, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out netWorthValue);

                                                // Each Account is taken from the composition
                                                // container's export rather than constructed here.
                                                Account accountForList = ServiceManager.GetExport<Account>().Value;
                                                accountForList.AccountNumber = number;                                                
                                                accountForList.AccountName = accountName;
                                                accountForList.Type = typeName;
                                                accountForList.GroupID = groupId;
                                                accountForList.GroupName = displayName;
                                                accountForList.NetWorth = netWorthValue;
                                                accountForList.OrderNumber = orderNumber;
                                                resultList.Add(accountForList);
                                                orderNumber++;
                                            }
                                            catch (Exception ex)
                                            {
                                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseOltxAccountListDataXML", ex);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseOltxAccountListDataXML", ex);
                        return null;
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Builds an Account whose Pairings hold one strategy Order for each optionSummary pairing
        /// whose underlying matches symbol. Each strategy carries its legs as child Orders,
        /// classified as option or stock legs and marked unpaired when the strategy name says so.
        /// Leg costs are summed per strategy and across all matching strategies into Account.Cost.
        /// An error reply, a missing options node or a failure anywhere returns null.
        /// </summary>
        public Account ParseOltxOptionsSummuryDataXml(string OltxOptionsSummuryDataXml, string symbol)
        {
            var resultAccount = new Account();

            // A failed summary request calls back with null, which reads as an empty reply.
            string dataXml = (OltxOptionsSummuryDataXml ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(dataXml) == false)
            {
                using (StringReader sr = new StringReader(dataXml))
                {
                    try
                    {
                        // Same reader settings as the account list: an inline DOCTYPE is allowed
                        // and nothing external is resolved.
                        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                        using (XmlReader xr = XmlReader.Create(sr, settings))
                        {
                            XDocument documentDescendants = XDocument.Load(xr);

                            System.Xml.Linq.XNamespace status = "http://xmlns.tellevex.com/ralrivik/at/status/2009/12";
                            System.Xml.Linq.XNamespace ns = "http://xmlns.tellevex.com/ralrivik/at/optionsummary/2012/03";
                            
                            // Here q0 maps to the status namespace and q1 to the option summary
                            // namespace. The prefixes belong to this manager only and differ from
                            // those in the account list parser.
                            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(documentDescendants.CreateReader().NameTable);
                            xmlNamespaceManager.AddNamespace("q0", status.NamespaceName);
                            xmlNamespaceManager.AddNamespace("q1", ns.NamespaceName);                            
                                                        
                            String responseJson = string.Empty;
                            if (this.DataValidationServices.IsErrorResponse(documentDescendants, "q1:optionSummary/q1:txnStatus/q0:errorMsgs", "q1:optionSummary/q1:txnStatus/q0:errorMsgs", string.Empty, xmlNamespaceManager, out responseJson))
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseOltxOptionsSummuryDataXml", responseJson);
                                return null;
                            }
                            if (this.DataValidationServices.IsDataExist(documentDescendants, xmlNamespaceManager, "//q1:optionSummary/q1:optionsPairingInfo/q1:allOptions/q1:options") == false)
                            {
                                this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseOltxOptionsSummuryDataXml", "Data not exist");
                                return null;
                            }
                                
                            IEnumerable<XElement> pairingElements = documentDescendants.Element(ns + "optionSummary")
                                                                                       .Element(ns + "optionsPairingInfo")
                                                                                       .Element(ns + "allOptions")
                                                                                       .Elements(ns + "options");

                            // accountNumber and costBasisData are required. Every strategy and leg
                            // receives this account number and every leg this cost-basis value,
                            // regardless of the account held by the caller.
                            var accountNumber = documentDescendants.Element(ns + "optionSummary")
                                                          .Element(ns + "accountNumber").Value;
                            
                            var baseUlCostParentValue = documentDescendants.Element(ns + "optionSummary")
                                                                                        .Element(ns + "optionsPairingInfo")
                                                                                        .Element(ns + "costBasisData").Value.Trim();

                            // Stays NaN until a leg's basis and shares both parse. If none do,
                            // Account.Cost is never assigned.
                            double totalCost = double.NaN;

                            if (pairingElements != null)
                            {
                                resultAccount.Pairings = new ObservableCollection<Order>();

                                foreach (XElement pairingElement in pairingElements)
                                {
                                    if (pairingElement != null)
                                    {                                        
                                        // The strategy row is filled before the symbol check, and
                                        // opMatchCode, pairStartegyDesc, ulSecType and
                                        // security/symbol must all exist or the call fails.
                                        // Non-matching strategies are discarded afterwards.
                                        var pairing = new Order();
                                        var opMatchCode = pairingElement.Element(ns + "opMatchCode").Value.Trim();

                                        var pairStartegyDesc = pairingElement.Element(ns + "pairStartegyDesc").Value.Trim();                                        
                                        
                                        var ulSecType = pairingElement.Element(ns + "ulSecType").Value.Trim();
                                        var ulSymbol = pairingElement.Element(ns + "security").Element(ns + "symbol").Value.Trim();

                                        pairing.RowType = StrategyRowType.Strategy;
                                        pairing.IsSimulated = false;
                                        pairing.IsPaired = true;
                                        pairing.AccountNumber = accountNumber;
                                        pairing.StrategyName = pairStartegyDesc;
                                        pairing.StrategyFullName = pairStartegyDesc;
                                        pairing.UnerlyingSecurityType = ulSecType;                                        
                                        // The strategy's UlSymbol is the caller's symbol, while
                                        // each leg later gets the symbol read from the reply.
                                        pairing.UlSymbol = symbol;
                                        
                                        // Only the reply's value is uppercased. A match therefore
                                        // requires symbol to be passed in upper case: "xyz" never
                                        // matches, while "XYZ" matches "xyz" or "XYZ" in the
                                        // reply.
                                        if (ulSymbol.ToUpper() == symbol)
                                        {
                                            // The strategy is added before its legs exist. The
                                            // legs collection assigned next is the one the result
                                            // exposes, since the strategy is the same object.
                                            resultAccount.Pairings.Add(pairing);

                                            pairing.StrategyLegs = new ObservableCollection<Order>();
                                            // The per-strategy sum starts as NaN. If no leg
                                            // parses, the strategy's CostNumeric stays NaN after
                                            // rounding.
                                            var cost = double.NaN;

                                            IEnumerable<XElement> optionLegList = pairingElement.Element(ns + "optionLegList")
                                                                                                .Elements(ns + "optionLeg");
                                            foreach (var optionLeg in optionLegList)
                                            {
                                                var pairingLeg = new Order();
                                                pairingLeg.RowType = StrategyRowType.OptionLegStrategy;
                                                pairingLeg.IsSimulated = false;
                                                pairingLeg.IsPaired = false;
                                                pairingLeg.AccountNumber = accountNumber;
                                                pairingLeg.UnerlyingSecurityType = ulSecType;
                                                
                                                if (optionLeg != null)
                                                {
                                                    var cultureInfo = CultureInfo.InvariantCulture;

                                                    var strikePriceElement = optionLeg.Element(ns + "legOpStrikePrice");
                                                    var expirationDateElement = optionLeg.Element(ns + "legSymExpDt");
                                                    var pcIndicatorElement = optionLeg.Element(ns + "legSymPCInd");

                                                    // Classifies the leg. With strike, expiration and
                                                    // put/call indicator all present and a numeric
                                                    // strike, it is an option leg. With all three
                                                    // present but a non-numeric strike, it is a stock
                                                    // leg. With any of the three missing, it is a stock
                                                    // leg named "Stock".
                                                    if (strikePriceElement != null && 
                                                        expirationDateElement != null && 
                                                        pcIndicatorElement != null)
                                                    {
                                                        var strikePrice = strikePriceElement.Value;
                                                        var expirationDate = expirationDateElement.Value;
                                                        var pcIndicator = pcIndicatorElement.Value.ToUpper();
                                                        
                                                        // The expiration is parsed as "yyyy-MM-dd" before
                                                        // the strike is checked. A date in another form
                                                        // throws and fails the whole call, even for a leg
                                                        // that would become a stock leg.
                                                        DateTime dateValue = DateTime.ParseExact(expirationDate, "yyyy-MM-dd", cultureInfo); 
                                                        double strikePriceDouble;
                                                        // When the strike does not parse, the leg becomes a
                                                        // stock leg named after the reply's underlying
                                                        // symbol, with the unpaired variant if the strategy
                                                        // is named "unpaired" in any case.
                                                        if (Double.TryParse(strikePrice, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out strikePriceDouble))
                                                        {
                                                            // Strike is rounded to two decimals before it goes
                                                            // into the label.
                                                            pairingLeg.Strike = Math.Round(strikePriceDouble, 2);
                                                            pairingLeg.Expiration = dateValue;
                                                            pairingLeg.OptionType = pcIndicator;
                                                            // Builds a label of the form "-MM/dd/yyyy strike
                                                            // indicator", for example "-<date> 50.5 C". The '/'
                                                            // in the format and the strike's text both follow
                                                            // the current culture. The label is replaced further
                                                            // down whenever the leg's security/symbol element
                                                            // exists.
                                                            pairingLeg.Symbol = "-" + pairingLeg.Expiration.ToString("MM/dd/yyyy") + " " + pairingLeg.Strike + " " + pairingLeg.OptionType;

                                                            // Pairing shows in NEX and OLTX with only 2 leg options, if user selects a 3 leg option, it will show a segement in the OLTX and not the NEX, therefore the type has been to unparied in the OLTX
                                                            if (pairing.StrategyFullName.ToLower() == "unpaired")
                                                            {
                                                                pairingLeg.RowType = StrategyRowType.OptionLegAsUnpairedStrategy;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // DE84849 update with possible conditions
                                                            pairingLeg.Symbol = ulSymbol;
                                                            pairingLeg.RowType = StrategyRowType.StockLegStrategy;
                                                            // Pairing shows in NEX and OLTX with only 2 leg options, if user selects a 3 leg option, it will show a segement in the OLTX and not the NEX, therefore the type has been to unparied in the OLTX
                                                            if (pairing.StrategyFullName.ToLower() == "unpaired")
                                                            {
                                                                pairingLeg.RowType = StrategyRowType.StockLegAsUnpairedStrategy;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // DE84849
                                                        pairingLeg.Symbol = ulSymbol;
                                                        pairingLeg.RowType = StrategyRowType.StockLegStrategy;
                                                        pairingLeg.StrategyName = "Stock";
                                                        pairingLeg.StrategyFullName = "Stock";
                                                        // Pairing shows in NEX and OLTX with only 2 leg options, if user selects a 3 leg option, it will show a segement in the OLTX and not the NEX, therefore the type has been to unparied in the OLTX
                                                        if (pairing.StrategyFullName.ToLower() == "unpaired")
                                                        {
                                                            pairingLeg.RowType = StrategyRowType.StockLegAsUnpairedStrategy;
                                                        }
                                                    }
                                                    

                                                    // positionBasis and legShares must both be present.
                                                    // The raw basis text is kept on the leg even when it
                                                    // does not parse.
                                                    var legPositionBasis = optionLeg.Element(ns + "positionBasis").Value.Trim();
                                                    var legShares = optionLeg.Element(ns + "legShares").Value.Trim();

                                                    pairingLeg.PositionBasis = legPositionBasis;

                                                    double positionBasisDouble = 0, sharesNumberDouble = 0;
                                                    if (Double.TryParse(legPositionBasis, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out positionBasisDouble) &&
                                                        Double.TryParse(legShares, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sharesNumberDouble))
                                                    {
                                                        // Shares are stored back as invariant text and the
                                                        // basis is rounded to four decimals.
                                                        pairingLeg.Quantity = sharesNumberDouble.ToString(CultureInfo.InvariantCulture);
                                                        pairingLeg.CostNumeric = Math.Round(positionBasisDouble, 4);
                                                        // Zero or positive shares flip the sign of the cost,
                                                        // and negative shares keep it. For example, a basis
                                                        // of 1234.56789 with 10 shares gives -1234.5679,
                                                        // while a basis of 300 with -5 shares gives +300.
                                                        if (sharesNumberDouble >= 0)
                                                        {
                                                            pairingLeg.CostNumeric = -1 * pairingLeg.CostNumeric;
                                                        }
                                                        // NaN marks the first counted leg, which seeds the
                                                        // sum instead of being added to NaN. Later legs
                                                        // accumulate: -1234.5679 plus 300 gives -934.5679.
                                                        if (double.IsNaN(cost) == false)
                                                        {
                                                            cost = cost + pairingLeg.CostNumeric;
                                                        }
                                                        else
                                                        {
                                                            cost = pairingLeg.CostNumeric;
                                                        }
                                                        // The account total uses the same NaN seeding and
                                                        // spans every leg of every matching strategy.
                                                        if (double.IsNaN(totalCost) == false)
                                                        {
                                                            totalCost = totalCost + pairingLeg.CostNumeric;
                                                        }
                                                        else
                                                        {
                                                            totalCost = pairingLeg.CostNumeric;
                                                        }
                                                    }

                                                    // These six elements, and the leg's security
                                                    // element, are required on every leg, including
                                                    // stock legs. Only the symbol inside security may be
                                                    // absent.
                                                    var accountTypeCode = optionLeg.Element(ns + "legAccountTypeCode").Value.Trim();
                                                    var tasConversionStatusString = optionLeg.Element(ns + "acctTasConversionStatus").Value.Trim();
                                                    var intradayIndicatorCode = optionLeg.Element(ns + "intradayIndicator").Value.Trim();
                                                    var positionNigo = optionLeg.Element(ns + "positionNIGO").Value.Trim();
                                                    var cbaMatchCode = optionLeg.Element(ns + "cbaMatchCode").Value.Trim();
                                                    var basisType = optionLeg.Element(ns + "basisType").Value.Trim();
                                                    var securityElement = optionLeg.Element(ns + "security").Element(ns + "symbol");

                                                    pairingLeg.TasConversionStatus = tasConversionStatusString;
                                                    pairingLeg.LegIntradayIndicator = intradayIndicatorCode;
                                                    pairingLeg.PositionNigo = positionNigo;
                                                    pairingLeg.CbaMatchCode = cbaMatchCode;
                                                    pairingLeg.BasisType = basisType;
                                                    
                                                    // Every leg receives the parent's costBasisData
                                                    // text, and CbaIdStatusCode is always reset to
                                                    // empty.
                                                    pairingLeg.CostBasisDataAvaliable = baseUlCostParentValue;
                                                    pairingLeg.CbaIdStatusCode = string.Empty;

                                                    // When present, the leg's own security symbol
                                                    // replaces the generated option label or the
                                                    // underlying symbol set above.
                                                    if (securityElement != null)
                                                    {
                                                        pairingLeg.Symbol = securityElement.Value.Trim();
                                                    }
                                                    pairingLeg.UlSymbol = ulSymbol;

                                                    pairing.StrategyLegs.Add(pairingLeg);
                                                }
                                            }
                                            // Rounded to four decimals once all legs have been
                                            // added.
                                            pairing.CostNumeric = Math.Round(cost, 4);
                                        }
                                    }
                                }
                            }
                            // Account.Cost is left unset when no leg anywhere produced a cost.
                            if (double.IsNaN(totalCost) == false)
                            {
                                resultAccount.Cost = Math.Round(totalCost, 4);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.IsolatedStorageLogger.Log(LogSeverity.Error, "XmlDataExtractor.ParseOltxOptionsSummuryDataXml", ex);
                        return null;
                    }
                }
            }

            return resultAccount;
        }

        #endregion
    }
}
