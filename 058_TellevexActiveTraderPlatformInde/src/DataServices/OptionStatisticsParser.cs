/*
 * Turns an XML response into an OptionStatistics object for one underlying. The object is filled
 * from the first statistics-result element and then given its list of largest trades and its list
 * of ratios. ParseResponse is the only public entry: it calls ParseStatistics first and runs
 * ParseBiggestTrades and ParseRatios only when that returns an object, so a response without a
 * statistics result yields null. Each helper searches the whole document rather than a fixed path,
 * and element names come from the nested ElementNames table, all qualified with one XML namespace.
 * Any exception raised while parsing is logged and turned into a null result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import. The export is registered under
    /// the generic parser interface, so consumers import it by that contract rather than by this
    /// class.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IResponseParser<XDocument, OptionStatistics>))]
    public class OptionStatisticsParser : IResponseParser<XDocument, OptionStatistics>
    {
        /// <summary>
        /// Receives the errors caught in ParseResponse; it is set once by the constructor and used
        /// nowhere else.
        /// </summary>
        private readonly ILog _logger;

        /// <summary>
        /// MEF calls this constructor and supplies the ILog export as the logger.
        /// </summary>
        [ImportingConstructor]
        public OptionStatisticsParser(ILog logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns null in two cases: the document has no statistics-result element, or any step
        /// throws, for example a ratio element lacking a Denominator child or a value the
        /// converters cannot parse. Callers cannot tell an empty response from a malformed one by
        /// the result alone.
        /// </summary>
        public OptionStatistics ParseResponse(XDocument xml)
        {
            // All three helpers end in FirstOrDefault or ToList, so their lazy LINQ queries run
            // inside this try, and their exceptions are caught here rather than later in the
            // caller.
            try
            {
                OptionStatistics optionStatistics = ParseStatistics(xml);
                // Trades and ratios are attached to the statistics object, so they are parsed only
                // when there is an object to hold them.
                if (optionStatistics != null)
                {
                    optionStatistics.TodaysBiggestTrades = ParseBiggestTrades(xml);
                    optionStatistics.Ratios = ParseRatios(xml);
                }
                return optionStatistics;
            }
            catch (Exception e)
            {
                // The whole result is discarded on any error; statistics already parsed before a
                // failing trade or ratio are not returned.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing response.", e);
                return null;
            }
        }

        /// <summary>
        /// Reads only the first UnderlyingStatisticsResult element anywhere in the document.
        /// FirstOrDefault stops the lazy Select after one projection, so later result elements are
        /// neither converted nor checked, and no match gives null.
        /// </summary>
        private OptionStatistics ParseStatistics(XDocument xml)
        {
            return xml.Descendants(ElementNames.UnderlyingStatisticsResult)
                .Select(r =>
                    new OptionStatistics
                    {
                        UnderlyingSymbol = (string) r.Element(ElementNames.UnderlyingSymbol),
                        IV30 = r.GetElemValue(ElementNames.IV30, Convert.ToDouble),
                        IV60 = r.GetElemValue(ElementNames.IV60, Convert.ToDouble),
                        IV90 = r.GetElemValue(ElementNames.IV90, Convert.ToDouble),
                        YearLowIV30 = r.GetElemValue(ElementNames.YearLowIV30, Convert.ToDouble),
                        YearHighIV30 = r.GetElemValue(ElementNames.YearHighIV30, Convert.ToDouble),
                        IV30Percentile = r.GetElemValue(ElementNames.IV30Percentile, Convert.ToDouble),
                        HV10 = r.GetElemValue(ElementNames.HV10, Convert.ToDouble),
                        HV20 = r.GetElemValue(ElementNames.HV20, Convert.ToDouble),
                        HV30 = r.GetElemValue(ElementNames.HV30, Convert.ToDouble),
                        HV60 = r.GetElemValue(ElementNames.HV60, Convert.ToDouble),
                        YearLowHV30 = r.GetElemValue(ElementNames.YearLowHV30, Convert.ToDouble),
                        YearHighHV30 = r.GetElemValue(ElementNames.YearHighHV30, Convert.ToDouble),
                        HV30Percentile = r.GetElemValue(ElementNames.HV30Percentile, Convert.ToDouble),
                        CallVolume = r.GetElemValue(ElementNames.CallVolume, Convert.ToInt32),
                        PutVolume = r.GetElemValue(ElementNames.PutVolume, Convert.ToInt32),
                        CallsOnBid = r.GetElemValue(ElementNames.CallsOnBid, Convert.ToInt32),
                        CallsOnAsk = r.GetElemValue(ElementNames.CallsOnAsk, Convert.ToInt32),
                        PutsOnBid = r.GetElemValue(ElementNames.PutsOnBid, Convert.ToInt32),
                        PutsOnAsk = r.GetElemValue(ElementNames.PutsOnAsk, Convert.ToInt32),
                        OtmCallsOnBid = r.GetElemValue(ElementNames.OtmCallsOnBid, Convert.ToInt32),
                        OtmCallsOnAsk = r.GetElemValue(ElementNames.OtmCallsOnAsk, Convert.ToInt32),
                        OtmPutsOnBid = r.GetElemValue(ElementNames.OtmPutsOnBid, Convert.ToInt32),
                        OtmPutsOnAsk = r.GetElemValue(ElementNames.OtmPutsOnAsk, Convert.ToInt32),
                        CallDelta = r.GetElemValue(ElementNames.CallDelta, Convert.ToDouble),
                        PutDelta = r.GetElemValue(ElementNames.PutDelta, Convert.ToDouble),
                        CallPremium = r.GetElemValue(ElementNames.CallPremium, Convert.ToDouble),
                        PutPremium = r.GetElemValue(ElementNames.PutPremium, Convert.ToDouble),
                        CallOpenInterest = r.GetElemValue(ElementNames.CallOpenInterest, Convert.ToInt32),
                        PutOpenInterest = r.GetElemValue(ElementNames.PutOpenInterest, Convert.ToInt32),
                        AvgCallVolume = r.GetElemValue(ElementNames.AvgCallVolume, Convert.ToDouble),
                        AvgPutVolume = r.GetElemValue(ElementNames.AvgPutVolume, Convert.ToDouble),
                        AvgCallOpenInterest = r.GetElemValue(ElementNames.AvgCallOpenInterest, Convert.ToDouble),
                        AvgPutOpenInterest = r.GetElemValue(ElementNames.AvgPutOpenInterest, Convert.ToDouble),
                        CallPutVolume = r.GetElemValue(ElementNames.CallPutVolume, Convert.ToInt32),
                        CallsPutsOnBid = r.GetElemValue(ElementNames.CallsPutsOnBid, Convert.ToInt32),
                        CallsPutsOnAsk = r.GetElemValue(ElementNames.CallsPutsOnAsk, Convert.ToInt32),
                        CallsOnBidPercentage = r.GetElemValue(ElementNames.CallsOnBidPercentage, Convert.ToDouble),
                        PutsOnBidPercentage = r.GetElemValue(ElementNames.PutsOnBidPercentage, Convert.ToDouble),
                        CallsPutsOnBidPercentage =
                            r.GetElemValue(ElementNames.CallsPutsOnBidPercentage, Convert.ToDouble),
                        OtmCallsOnBidPercentage =
                            r.GetElemValue(ElementNames.OtmCallsOnBidPercentage, Convert.ToDouble),
                        OtmPutsOnBidPercentage =
                            r.GetElemValue(ElementNames.OtmPutsOnBidPercentage, Convert.ToDouble),
                        OtmCallsPutsOnBidPercentage =
                            r.GetElemValue(ElementNames.OtmCallsPutsOnBidPercentage, Convert.ToDouble),
                        CallsOnAskPercentage = r.GetElemValue(ElementNames.CallsOnAskPercentage, Convert.ToDouble),
                        PutsOnAskPercentage = r.GetElemValue(ElementNames.PutsOnAskPercentage, Convert.ToDouble),
                        CallsPutsOnAskPercentage =
                            r.GetElemValue(ElementNames.CallsPutsOnAskPercentage, Convert.ToDouble),
                        OtmCallsOnAskPercentage =
                            r.GetElemValue(ElementNames.OtmCallsOnAskPercentage, Convert.ToDouble),
                        OtmPutsOnAskPercentage =
                            r.GetElemValue(ElementNames.OtmPutsOnAskPercentage, Convert.ToDouble),
                        OtmCallsPutsOnAskPercentage =
                            r.GetElemValue(ElementNames.OtmCallsPutsOnAskPercentage, Convert.ToDouble),
                        CallPutDelta = r.GetElemValue(ElementNames.CallPutDelta, Convert.ToDouble),
                        CallPutPremium = r.GetElemValue(ElementNames.CallPutPremium, Convert.ToDouble),
                        CallPutOpenInterest = r.GetElemValue(ElementNames.CallPutOpenInterest, Convert.ToDouble),
                        CallPutAvgVolume = r.GetElemValue(ElementNames.CallPutAvgVolume, Convert.ToDouble),
                        CallPutAvgOpenInterest = r.GetElemValue(ElementNames.CallPutAvgOpenInterest, Convert.ToDouble),
                    }).FirstOrDefault();
        }

        /// <summary>
        /// Builds one OptionTrade per OptionTrade element whose direct parent is
        /// TodaysBiggestTrades. An empty or absent container gives an empty list, not null.
        /// </summary>
        private IList<OptionTrade> ParseBiggestTrades(XDocument xml)
        {
            // Descendants searches every level, so the parent test is what excludes OptionTrade
            // elements found elsewhere in the response, including ones nested deeper inside
            // TodaysBiggestTrades.
            return xml.Descendants(ElementNames.OptionTrade)
                .Where(t => t.Parent.Name == ElementNames.TodaysBiggestTrades)
                .Select(t => new OptionTrade
                {
                    UnderlyingSymbol = t.GetElemValue(ElementNames.UnderlyingSymbol),
                    OptionSymbol = t.GetElemValue(ElementNames.OptionSymbol),
                    TradeTime = t.GetElemValue(ElementNames.Time, Convert.ToDateTime),
                    VendorDisplay = t.GetElemValue(ElementNames.OptionDisplayStrike),
                    Quantity = t.GetElemValue(ElementNames.Quantity, Convert.ToInt32),
                    Price = t.GetElemValue(ElementNames.Price, Convert.ToDouble),
                    Exchange = t.GetElemValue(ElementNames.Exchange),
                    TradeCondition = t.GetElemValue(ElementNames.TradeCondition),
                    Bid = t.GetElemValue(ElementNames.Bid, Convert.ToDouble),
                    Ask = t.GetElemValue(ElementNames.Ask, Convert.ToDouble),
                    IV30 = t.GetElemValue(ElementNames.IV30, Convert.ToDouble),
                    UnderlyingPrice = t.GetElemValue(ElementNames.UnderlyingPrice, Convert.ToDouble),
                }).ToList();
        }

        /// <summary>
        /// Collects every element anywhere in the document whose local name ends in "Ratio" and
        /// that has a Numerator child. New ratio kinds are therefore picked up without adding names
        /// to ElementNames.
        /// </summary>
        private IList<VolumeRatio> ParseRatios(XDocument xml)
        {
            // The suffix test uses LocalName, so it is case-sensitive and ignores the namespace,
            // but the Numerator child must be in the table's namespace. Elements ending in Ratio
            // that have no such child are skipped.
            var elements = xml.Descendants()
                .Where(r => r.Name.LocalName.EndsWith("Ratio") && r.Elements().Any(x => x.Name == ElementNames.Numerator));

            // Key keeps the element's local name, so an element named SampleRatio with Numerator 3
            // and Denominator 4 gives Key "SampleRatio", 3f and 4f; the quotient itself is not
            // computed here. The explicit float casts of XElement throw when the child is missing
            // or not numeric, and that fails the whole response in ParseResponse.
            return elements.Select(r => new VolumeRatio
            {
                Key = r.Name.LocalName,
                Numerator = (float)r.Element(ElementNames.Numerator),
                Denominator = (float)r.Element(ElementNames.Denominator)
            }).ToList();
        }

        /// <summary>
        /// Every name in ElementNames is qualified with this namespace, so response elements
        /// without it, or in another namespace, do not match. The ratio suffix test in ParseRatios
        /// is the one check that ignores it.
        /// </summary>
        private static readonly XNamespace _liveVolNamespace = "http://livevol.com";

        /// <summary>
        /// Name table shared by the three helpers. XName comparison is case-sensitive, and the
        /// element spelling is what must match the response; for example, the field IV30 maps to
        /// the element Iv30.
        /// </summary>
        private class ElementNames
        {
            public static readonly XName UnderlyingStatisticsResult = _liveVolNamespace + "UnderlyingStatisticsResult";
            /// <summary>
            /// Read both inside the statistics result and inside each trade.
            /// </summary>
            public static readonly XName UnderlyingSymbol = _liveVolNamespace + "UnderlyingSymbol";
            /// <summary>
            /// The element read for OptionSymbol is named Option, not OptionSymbol.
            /// </summary>
            public static readonly XName OptionSymbol = _liveVolNamespace + "Option";
            /// <summary>
            /// Also read per trade by ParseBiggestTrades, so it names a field in both places.
            /// </summary>
            public static readonly XName IV30 = _liveVolNamespace + "Iv30";
            public static readonly XName IV60 = _liveVolNamespace + "Iv60";
            public static readonly XName IV90 = _liveVolNamespace + "Iv90";
            public static readonly XName HV10 = _liveVolNamespace + "Hv10";
            public static readonly XName HV20 = _liveVolNamespace + "Hv20";
            public static readonly XName HV30 = _liveVolNamespace + "Hv30";
            public static readonly XName HV60 = _liveVolNamespace + "Hv60";
            public static readonly XName YearLowIV30 = _liveVolNamespace + "YearLowIv30";
            public static readonly XName YearHighIV30 = _liveVolNamespace + "YearHighIv30";
            public static readonly XName IV30Percentile = _liveVolNamespace + "Iv30Percentile";
            public static readonly XName YearLowHV30 = _liveVolNamespace + "YearLowHv30";
            public static readonly XName YearHighHV30 = _liveVolNamespace + "YearHighHv30";
            public static readonly XName HV30Percentile = _liveVolNamespace + "Hv30Percentile";
            public static readonly XName CallVolume = _liveVolNamespace + "CallVolume";
            public static readonly XName PutVolume = _liveVolNamespace + "PutVolume";
            public static readonly XName CallsOnBid = _liveVolNamespace + "CallsOnBid";
            public static readonly XName CallsOnAsk = _liveVolNamespace + "CallsOnAsk";
            public static readonly XName PutsOnBid = _liveVolNamespace + "PutsOnBid";
            public static readonly XName PutsOnAsk = _liveVolNamespace + "PutsOnAsk";
            public static readonly XName OtmCallsOnBid = _liveVolNamespace + "OtmCallsOnBid";
            public static readonly XName OtmCallsOnAsk = _liveVolNamespace + "OtmCallsOnAsk";
            public static readonly XName OtmPutsOnBid = _liveVolNamespace + "OtmPutsOnBid";
            public static readonly XName OtmPutsOnAsk = _liveVolNamespace + "OtmPutsOnAsk";
            public static readonly XName CallDelta = _liveVolNamespace + "CallDelta";
            public static readonly XName PutDelta = _liveVolNamespace + "PutDelta";
            public static readonly XName CallPremium = _liveVolNamespace + "CallPremium";
            public static readonly XName PutPremium = _liveVolNamespace + "PutPremium";
            public static readonly XName CallOpenInterest = _liveVolNamespace + "CallOpenInterest";
            public static readonly XName PutOpenInterest = _liveVolNamespace + "PutOpenInterest";
            public static readonly XName AvgCallVolume = _liveVolNamespace + "AvgCallVolume";
            public static readonly XName AvgPutVolume = _liveVolNamespace + "AvgPutVolume";
            public static readonly XName AvgCallOpenInterest = _liveVolNamespace + "AvgCallOpenInterest";
            public static readonly XName AvgPutOpenInterest = _liveVolNamespace + "AvgPutOpenInterest";
            public static readonly XName CallPutVolume = _liveVolNamespace + "CallPutVolume";
            public static readonly XName CallsPutsOnBid = _liveVolNamespace + "CallsPutsOnBid";
            public static readonly XName CallsPutsOnAsk = _liveVolNamespace + "CallsPutsOnAsk";
            public static readonly XName CallsOnBidPercentage = _liveVolNamespace + "CallsOnBidPercentage";
            public static readonly XName PutsOnBidPercentage = _liveVolNamespace + "PutsOnBidPercentage";
            public static readonly XName CallsPutsOnBidPercentage = _liveVolNamespace + "CallsPutsOnBidPercentage";
            public static readonly XName OtmCallsOnBidPercentage = _liveVolNamespace + "OtmCallsOnBidPercentage";
            public static readonly XName OtmPutsOnBidPercentage = _liveVolNamespace + "OtmPutsOnBidPercentage";
            public static readonly XName OtmCallsPutsOnBidPercentage = _liveVolNamespace + "OtmCallsPutsOnBidPercentage";
            public static readonly XName CallsOnAskPercentage = _liveVolNamespace + "CallsOnAskPercentage";
            public static readonly XName PutsOnAskPercentage = _liveVolNamespace + "PutsOnAskPercentage";
            public static readonly XName CallsPutsOnAskPercentage = _liveVolNamespace + "CallsPutsOnAskPercentage";
            public static readonly XName OtmCallsOnAskPercentage = _liveVolNamespace + "OtmCallsOnAskPercentage";
            public static readonly XName OtmPutsOnAskPercentage = _liveVolNamespace + "OtmPutsOnAskPercentage";
            public static readonly XName OtmCallsPutsOnAskPercentage = _liveVolNamespace + "OtmCallsPutsOnAskPercentage";
            public static readonly XName CallPutDelta = _liveVolNamespace + "CallPutDelta";
            public static readonly XName CallPutPremium = _liveVolNamespace + "CallPutPremium";
            public static readonly XName CallPutOpenInterest = _liveVolNamespace + "CallPutOpenInterest";
            public static readonly XName CallPutAvgVolume = _liveVolNamespace + "CallPutAvgVolume";
            public static readonly XName CallPutAvgOpenInterest = _liveVolNamespace + "CallPutAvgOpenInterest";
            /// <summary>
            /// Container whose direct OptionTrade children are the only trades ParseBiggestTrades
            /// keeps.
            /// </summary>
            public static readonly XName TodaysBiggestTrades = _liveVolNamespace + "TodaysBiggestTrades";
            public static readonly XName OptionTrade = _liveVolNamespace + "OptionTrade";
            /// <summary>
            /// Parsed with Convert.ToDateTime into OptionTrade.TradeTime.
            /// </summary>
            public static readonly XName Time = _liveVolNamespace + "Time";
            /// <summary>
            /// Fills OptionTrade.VendorDisplay rather than a strike value.
            /// </summary>
            public static readonly XName OptionDisplayStrike = _liveVolNamespace + "OptionDisplayStrike";
            public static readonly XName Quantity = _liveVolNamespace + "Quantity";
            public static readonly XName Exchange = _liveVolNamespace + "Exchange";
            public static readonly XName Price = _liveVolNamespace + "Price";
            public static readonly XName TradeCondition = _liveVolNamespace + "TradeCondition";
            public static readonly XName Bid = _liveVolNamespace + "Bid";
            public static readonly XName Ask = _liveVolNamespace + "Ask";
            public static readonly XName UnderlyingPrice = _liveVolNamespace + "UnderlyingPrice";
            /// <summary>
            /// ParseRatios needs this child to recognise a ratio element, and both it and
            /// Denominator must hold text the float cast can parse.
            /// </summary>
            public static readonly XName Numerator = _liveVolNamespace + "Numerator";
            public static readonly XName Denominator = _liveVolNamespace + "Denominator";
        }
    }
}
