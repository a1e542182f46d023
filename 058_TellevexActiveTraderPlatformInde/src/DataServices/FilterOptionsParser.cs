/*
 * Turns an XML response into a list of FilterQuoteItem objects, one per Fields element, by reading
 * each nested Field's displayName and value attributes. The constructor builds a dictionary once
 * that maps each known displayName to a small delegate. That delegate converts the raw value and
 * assigns one property of the item, so parsing is one lookup and one invoke per Field. The
 * constructor fills the dictionary before ParseResponse can run, and afterwards the dictionary is
 * only read. Unknown display names are skipped, and any exception during parsing is logged and
 * makes the whole result null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// MEF exports the parser under the generic parser interface. NonShared makes the container
    /// create a fresh instance for every import rather than sharing one, so each consumer gets its
    /// own dictionary.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IResponseParser<XDocument, List<FilterQuoteItem>>))]
    public class FilterOptionsParser : IResponseParser<XDocument, List<FilterQuoteItem>>
    {
        #region Member variables

        /// <summary>
        /// The logger is supplied by MEF through the importing constructor and used only in
        /// ParseResponse's catch block, where it records the failure before null is returned.
        /// </summary>
        private ILog _logger;
        /// <summary>
        /// Maps exact displayName text to the setter that writes it. Keys use the default ordinal,
        /// case-sensitive comparer, so 'symbol' would not match 'Symbol'. It is built once in the
        /// constructor and only read afterwards.
        /// </summary>
        private Dictionary<string, updateFilterQuoteItem> _updateFilterQuoteItemDict;
        /// <summary>
        /// Signature of every setter: it receives the item being built and the raw attribute value
        /// as object, converts the value itself and assigns one property. It is declared after the
        /// field that uses it, which C# allows.
        /// </summary>
        private delegate void updateFilterQuoteItem(FilterQuoteItem fq, object value);

        #endregion

        #region Constructor
        /// <summary>
        /// Tells MEF to build the part through this constructor and to resolve the ILog argument
        /// from the container.
        /// </summary>
        [ImportingConstructor]
        public FilterOptionsParser(ILog logger)
        {
            this._logger = logger;
            // The dictionary must exist before ParseResponse runs, otherwise TryGetValue would hit
            // a null field, so filling it here makes every constructed instance ready. A repeated
            // key in the table would make Dictionary.Add throw and the construction fail.
            this.IntializeFilterQuoteItemDictionary();
           
        }
        #endregion

        #region IResponseParser
        /// <summary>
        /// Walks every Fields element at any depth of the document and builds one FilterQuoteItem
        /// from each. Example: take a response whose first Fields holds Field displayName='Symbol'
        /// value='ABC' and whose second holds Field displayName='Open Interest' value='1200'. It
        /// returns two items, the first with QuoteSymbol 'ABC' and the second with OpenInterest
        /// 1200.0, and properties not named stay at their defaults.
        /// </summary>
        public List<FilterQuoteItem> ParseResponse(XDocument xml)
        {
            // The try wraps the whole parse, so one bad value anywhere discards every item built
            // so far, not just the faulty row.
            try
            {              
                // The list is local and nothing is kept between calls, so the same instance can be
                // reused for another document.
                var resultSet = new List<FilterQuoteItem>();
                // Deferred LINQ query: nothing is evaluated until Count and the foreach below run,
                // and each of them runs it again over the document.
                var fields = from field in xml.Descendants("Fields")
                             select field;

                // This guards the loop only. With zero Fields elements the method still falls
                // through and returns the empty list rather than null, so callers can tell 'no
                // rows' from 'failure'.
                if (fields.Count() > 0)
                {
                    // Each Fields element becomes exactly one item, in document order, even if
                    // none of its Field children is recognized.
                    foreach (var Fields in fields)  
                    {
                        #region build resultSet (a list of FilterQuoteItems)

                        // A fresh item per Fields element keeps values from one row out of the
                        // next.
                        var fItem = new FilterQuoteItem();
                        // Descendants matches Field elements at any depth under this Fields, not
                        // just direct children. They are applied in document order, so a later
                        // Field that sets the same property overwrites an earlier one.
                        foreach (var field in Fields.Descendants("Field")) {
                            // GetAttrValue comes from the imported Extensions namespace, and the
                            // name it returns is used as the exact dictionary key. If it were
                            // null, TryGetValue would throw ArgumentNullException and the catch
                            // would make the whole result null.
                            var displayName = field.GetAttrValue("displayName");
                            // Passed on unconverted; each setter decides whether to cast it to
                            // string or run it through Convert.
                            var value = field.GetAttrValue("value");

                            // Out target for TryGetValue. It stays null when the name is unknown,
                            // and the Invoke is then skipped.
                            updateFilterQuoteItem nextFunction = null;

                            // look up the setter for the displayName and apply the value
                            if (this._updateFilterQuoteItemDict.TryGetValue(displayName, out nextFunction))
                                nextFunction.Invoke(fItem, value);
                        } 
                        // Added only after all its Field children are applied, so the list holds
                        // fully populated items.
                        resultSet.Add(fItem);
                        #endregion
                    }
                }
                // An empty list here means the document parsed but held no Fields element.
                return resultSet;
            }
            catch (Exception ex)
            {
                // GetCurrentMethod identifies ParseResponse in the log entry. Typical triggers are
                // Convert calls rejecting text, for example 'abc' for a double or '1.5' for an
                // Int64 field; both raise FormatException.
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing response.", ex);
                // Returns null, not a partial list, so callers must check for null before using
                // the result.
                return null;
            }
        }
        #endregion

        #region Private Methods

        #region IntializeFilterQuoteItemDictionary
        /// <summary>
        /// Fills the table that ParseResponse consults, pairing each displayName with a lambda that
        /// converts the raw value to the property's type. Adding a new column means adding one line
        /// here, with a key that matches the response text exactly, spaces and punctuation
        /// included.
        /// </summary>
        private void IntializeFilterQuoteItemDictionary() {  // map displayNames to updateFilterQuoteItem functions
          
            // Created fresh so the table starts empty before the entries below are added.
            this._updateFilterQuoteItemDict = new Dictionary<string, updateFilterQuoteItem>();

            #region lambda functions

            // Text columns use a direct (string) cast rather than Convert, so the value must
            // already be a string or null. Any other runtime type would throw
            // InvalidCastException.
            this._updateFilterQuoteItemDict.Add("Company Name", (fItem, value) => fItem.CompanyName = (string)value);
            this._updateFilterQuoteItemDict.Add("Symbol", (fItem, value) => fItem.QuoteSymbol = (string)value);
            this._updateFilterQuoteItemDict.Add("Option", (fItem, value) => fItem.OptionSymbol = (string)value);
            this._updateFilterQuoteItemDict.Add("Percent Change in Open Interest", (fItem, value) => fItem.PercentChangeInOpenInterest = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percent Change in Implied Volatility", (fItem, value) => fItem.PercentChangeInImpliedVolatility = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Last $", (fItem, value) => fItem.LastDollar = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Last Change $", (fItem, value) => fItem.LastChangeDollar = Convert.ToDouble(value));
            // Int64 columns use Convert.ToInt64, which rejects decimal text: '1500' gives 1500,
            // but '1500.0' throws FormatException and aborts the whole parse.
            this._updateFilterQuoteItemDict.Add("Option Volume", (fItem, value) => fItem.OptionVolume = Convert.ToInt64(value));
            this._updateFilterQuoteItemDict.Add("Average Option Volume", (fItem, value) => fItem.AverageOptionVolume = Convert.ToDouble(value));
            // This key and the one above both write AverageOptionVolume, so whichever Field comes
            // later in a Fields element sets the stored value.
            this._updateFilterQuoteItemDict.Add("Average Put Volume", (fItem, value) => fItem.AverageOptionVolume = Convert.ToDouble(value));
            // The three percent-average keys here all write PercentAverageVolume, and the last one
            // present in a row wins.
            this._updateFilterQuoteItemDict.Add("Percent Average Volume", (fItem, value) => fItem.PercentAverageVolume = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percent Average Call Volume", (fItem, value) => fItem.PercentAverageVolume = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percent Average Put Volume", (fItem, value) => fItem.PercentAverageVolume = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Call Volume", (fItem, value) => fItem.CallVolume = Convert.ToInt64(value));
            this._updateFilterQuoteItemDict.Add("Put Volume", (fItem, value) => fItem.PutVolume = Convert.ToInt64(value));
            // Keys are matched whole, so 'Open Interest', 'Average Open Interest' and 'Percent
            // Average Open Interest' are independent entries even though one contains the other.
            this._updateFilterQuoteItemDict.Add("Open Interest", (fItem, value) => fItem.OpenInterest = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Average Open Interest", (fItem, value) => fItem.AverageOpenInterest = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percent Average Open Interest", (fItem, value) => fItem.PercentAverageOpenInterest = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30", (fItem, value) => fItem.IV30 = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 Change", (fItem, value) => fItem.IV30Change = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 5-Day Close", (fItem, value) => fItem.IV30FiveDayClose = Convert.ToDouble(value));
            // The three increase keys share IV30Increase and the two decrease keys below share
            // IV30Decrease. A row carrying more than one of them keeps the value of the last.
            this._updateFilterQuoteItemDict.Add("IV30 Increase", (fItem, value) => fItem.IV30Increase = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 5-Day Increase", (fItem, value) => fItem.IV30Increase = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 1-Day Increase", (fItem, value) => fItem.IV30Increase = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 Decrease", (fItem, value) => fItem.IV30Decrease = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 5-Day Decrease", (fItem, value) => fItem.IV30Decrease = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 1-Day Close", (fItem, value) => fItem.IV30OneDayClose = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV30", (fItem, value) => fItem.HV30 = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Spread", (fItem, value) => fItem.Spread = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Calls on the Ask Price", (fItem, value) => fItem.OTMCallsOnTheAskPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Calls Percentage", (fItem, value) => fItem.OTMCallsPercentage = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Puts on the Ask Price", (fItem, value) => fItem.OTMPutsOnTheAskPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Puts Percentage", (fItem, value) => fItem.OTMPutsPercentage = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Net Delta", (fItem, value) => fItem.NetDelta = Convert.ToDouble(value));
            // The three month-volatility keys fill MonthFirst, MonthSecond and MonthThird
            // respectively.
            this._updateFilterQuoteItemDict.Add("First Month Volatility", (fItem, value) => fItem.MonthFirst = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Second Month Volatility", (fItem, value) => fItem.MonthSecond = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Third Month Volatility", (fItem, value) => fItem.MonthThird = Convert.ToDouble(value));
            // The only date column. Convert.ToDateTime parses text with the current culture and
            // returns DateTime.MinValue for null, so a null value cannot be told apart from that
            // minimum date.
            this._updateFilterQuoteItemDict.Add("Earnings", (fItem, value) => fItem.EarningsDate = Convert.ToDateTime(value));
            // The 52-week high, low and percentile are stored as parsed doubles on the Underlying*
            // properties, with no scaling applied.
            this._updateFilterQuoteItemDict.Add("52 Week High", (fItem, value) => fItem.UnderlyingPriceHigh = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("52 Week Low", (fItem, value) => fItem.UnderlyingPriceLow = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("52 Week Percentile", (fItem, value) => fItem.UnderlyingPricePercentile = Convert.ToDouble(value));
            // Unqualified price names such as Close, Last, High, Low and Open fill the Underlying*
            // properties. They are separate from the option-level 'Last $' and 'Last Change $'
            // entries above, because only an exact key matches.
            this._updateFilterQuoteItemDict.Add("Close", (fItem, value) => fItem.UnderlyingClosePrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Last", (fItem, value) => fItem.UnderlyingLastPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Last Change +/-", (fItem, value) => fItem.UndertlyingLastChangePrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("High", (fItem, value) => fItem.UnderlyingHighPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Low", (fItem, value) => fItem.UnderlyingLowPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Open", (fItem, value) => fItem.UnderlyingOpenPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("% Change from Close", (fItem, value) => fItem.UnderlyingChangeFromClosePercentage = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("% Change from Open", (fItem, value) => fItem.UnderlyingChangeFromOpenPercentage = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Price Gain from Open", (fItem, value) => fItem.UnderlyingPriceGainFromOpen = Convert.ToDouble(value));
            // Each HV window has its own entries. For example, 'HV30 1-Day Close' is a separate
            // key from the plain 'HV30' entry, which appears earlier in the table.
            this._updateFilterQuoteItemDict.Add("HV10", (fItem, value) => fItem.HV10Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV180", (fItem, value) => fItem.HV180Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV20", (fItem, value) => fItem.HV20Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV30 1-Day Close", (fItem, value) => fItem.HV30OneDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV30 3-Day Close", (fItem, value) => fItem.HV30ThreeDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV30 5-Day Close", (fItem, value) => fItem.HV30FiveDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV30 Percentile", (fItem, value) => fItem.HV30PercentileVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV360", (fItem, value) => fItem.HV360Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV60", (fItem, value) => fItem.HV60Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV60 1-Day Close", (fItem, value) => fItem.HV60OneDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV60 3-Day Close", (fItem, value) => fItem.HV60ThreeDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV60 5-Day Close", (fItem, value) => fItem.HV60FiveDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV90", (fItem, value) => fItem.HV90Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV90 1-Day Close", (fItem, value) => fItem.HV90OneDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV90 3-Day Close", (fItem, value) => fItem.HV90ThreeDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV90 5-Day Close", (fItem, value) => fItem.HV90FiveDayCloseVolatity = Convert.ToDouble(value));
            // IV30 close and change variants continue here; the earlier 'IV30 5-Day Close' entry
            // and this '3-Day' one target different properties.
            this._updateFilterQuoteItemDict.Add("IV30 3-Day Close", (fItem, value) => fItem.IV30ThreeDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 52-Week High", (fItem, value) => fItem.IV30FiftyTwoWeekHighVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 52-Week Low", (fItem, value) => fItem.IV30FiftyTwoWeekLowVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 5-Day Change", (fItem, value) => fItem.IV30FiveDayChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 Open", (fItem, value) => fItem.IV30OpenVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 Percentile", (fItem, value) => fItem.IV30PercentileVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 Percentage Change", (fItem, value) => fItem.IV30PercentageChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV360", (fItem, value) => fItem.IV360Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60", (fItem, value) => fItem.IV60Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 1-Day Close", (fItem, value) => fItem.IV60OneDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 3-Day Close", (fItem, value) => fItem.IV60ThreeDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 5-Day Change", (fItem, value) => fItem.IV60FiveDayChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 5-Day Close", (fItem, value) => fItem.IV60FiveDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 Change", (fItem, value) => fItem.IV60ChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 Percentile", (fItem, value) => fItem.IV60PercentileVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 Percentage Change", (fItem, value) => fItem.IV60PercentageChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90", (fItem, value) => fItem.IV90Volatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 1-Day Close", (fItem, value) => fItem.IV90OneDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 3-Day Close", (fItem, value) => fItem.IV90ThreeDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 5-Day Change", (fItem, value) => fItem.IV90FiveDayChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 5-Day Close", (fItem, value) => fItem.IV90FiveDayCloseVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 Change", (fItem, value) => fItem.IV90ChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 Percentile", (fItem, value) => fItem.IV90PercentileVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 Percentage Change", (fItem, value) => fItem.IV90PercentageChangeVolatity = Convert.ToDouble(value));
            // Sigma keys list single values first and then, further down, the pairwise 'vs.' and
            // 'Ratio' comparisons, each with its own property.
            this._updateFilterQuoteItemDict.Add("Sigma 1", (fItem, value) => fItem.SigmaOneVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 1 Change", (fItem, value) => fItem.SigmaOneChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 1 Percentage Change", (fItem, value) => fItem.SigmaOnePercentageChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 2", (fItem, value) => fItem.SigmaTwoVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 2 Change", (fItem, value) => fItem.SigmaTwoChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 2 Percentage Change", (fItem, value) => fItem.SigmaTwoPercentageChangeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 3", (fItem, value) => fItem.SigmaThreeVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 5", (fItem, value) => fItem.SigmaFiveVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 6", (fItem, value) => fItem.SigmaSixVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 7", (fItem, value) => fItem.SigmaSevenVolatity = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 8", (fItem, value) => fItem.SigmaEightVolatity = Convert.ToDouble(value));
            // Comparison keys include the literal 'vs.' with a period and spaces. A response that
            // wrote 'vs' or 'VS' would not match, and the field would be skipped silently.
            this._updateFilterQuoteItemDict.Add("HV180 vs. IV30", (fItem, value) => fItem.HV180VsIV30VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("HV180 vs. IV60", (fItem, value) => fItem.HV180VsIV60VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 vs. HV10", (fItem, value) => fItem.IV30VsHV10VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 vs. HV20", (fItem, value) => fItem.IV30VsHV20VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 vs. HV30", (fItem, value) => fItem.IV30VsHV30VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 vs. IV60", (fItem, value) => fItem.IV30VsIV60VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV30 vs. IV90", (fItem, value) => fItem.IV30VsIV90VolumeDifference = Convert.ToDouble(value));       
            this._updateFilterQuoteItemDict.Add("IV360 vs. HV360", (fItem, value) => fItem.IV360VsHV60VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 vs. HV10", (fItem, value) => fItem.IV60VsHV10VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 vs. HV20", (fItem, value) => fItem.IV60VsHV20VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 vs. HV30", (fItem, value) => fItem.IV60VsHV30VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 vs. HV60", (fItem, value) => fItem.IV60VsHV60VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV60 vs. IV90", (fItem, value) => fItem.IV60VsIV90VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 vs. HV10", (fItem, value) => fItem.IV90VsHV10VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 vs. HV20", (fItem, value) => fItem.IV90VsHV20VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 vs. HV30", (fItem, value) => fItem.IV90VsHV30VolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("IV90 vs. HV90", (fItem, value) => fItem.IV90VsHV90VolumeDifference = Convert.ToDouble(value));
            // The 'Ratio' and 'vs.' keys for the same sigma pair are separate entries with
            // separate targets, so both can be set from one row.
            this._updateFilterQuoteItemDict.Add("Sigma 1 Sigma 2 Ratio", (fItem, value) => fItem.SigmaOneSigmaTwoRatioVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 1 Sigma 3 Ratio", (fItem, value) => fItem.SigmaOneSigmaThreeRatioVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 1 vs. Sigma 2", (fItem, value) => fItem.SigmaOneVsSigmaTwoVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 1 vs. Sigma 3", (fItem, value) => fItem.SigmaOneVsSigmaThreeVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 1 vs. Sigma 4", (fItem, value) => fItem.SigmaOneVsSigmaFourVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 2 Sigma 3 Ratio", (fItem, value) => fItem.SigmaTwoSigmaThreeRatioVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 2 vs. Sigma 3", (fItem, value) => fItem.SigmaTwoVsSigmaThreeVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 2 vs. Sigma 4", (fItem, value) => fItem.SigmaTwoVsSigmaFourVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 3 vs. Sigma 4", (fItem, value) => fItem.SigmaThreeVsSigmaFourVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 4 vs. Sigma 5", (fItem, value) => fItem.SigmaFourVsSigmaFiveVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 5 vs. Sigma 6", (fItem, value) => fItem.SigmaFiveVsSigmaSixVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 6 vs. Sigma 7", (fItem, value) => fItem.SigmaSixVsSigmaSevenVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sigma 7 vs. Sigma 8", (fItem, value) => fItem.SigmaSevenVsSigmaEightVolumeDifference = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Calls Between the Bid and Ask Prices", (fItem, value) => fItem.CallsBetweenBidAndAskPrices = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Calls on the Ask Price", (fItem, value) => fItem.CallsOnAskPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percentage of Calls on the Ask Price", (fItem, value) => fItem.PercentageOfCallsOnAskPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Calls on the Bid Price", (fItem, value) => fItem.CallsOnBidPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percentage of Calls on the Bid Price", (fItem, value) => fItem.PercentageOfCallsBidPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Cumulative Call Delta", (fItem, value) => fItem.CumulativeCallDelta = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Cumulative Call Gamma", (fItem, value) => fItem.CumulativeCallGamma = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Call Open Interest", (fItem, value) => fItem.CallOpenInterest = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Call Open Interest 1-Day Ago", (fItem, value) => fItem.CallOpenInterestOneDayAgo = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Call Open Interest 1-Day Change Percent", (fItem, value) => fItem.CallOpenInterestOneDayChangePercent = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Call Premium", (fItem, value) => fItem.CallPremium = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Call Put Ratio", (fItem, value) => fItem.CallPutRatio = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Call Trade Count", (fItem, value) => fItem.CallTradeCount = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Cumulative Call Vega", (fItem, value) => fItem.CumulativeCallVega = Convert.ToDouble(value));
            // These OTM keys with 'Percent' or 'Bid' wording are separate from the 'OTM ... on the
            // Ask Price' and 'Percentage' entries near the top, and each writes its own property.
            this._updateFilterQuoteItemDict.Add("OTM Calls on the Ask Price Percent", (fItem, value) => fItem.OTMCallsTheAskPricePercent = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Calls on the Bid Price", (fItem, value) => fItem.OTMCallsTheBidPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Calls on Bid Price Percent", (fItem, value) => fItem.OTMCallsonBidPricePercent = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Puts on the Ask Price Percent", (fItem, value) => fItem.OTMPutsontheAskPricePercent = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Puts on the Bid Prices", (fItem, value) => fItem.OTMPutsontheBidPrices = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("OTM Puts on Bid Price Percent", (fItem, value) => fItem.OTMPutsonBidPricePercent = Convert.ToDouble(value));
            // Put-side counterparts of the call entries. The key wording differs between sides,
            // for example 'Put Open Interest 1 Day Ago' without a hyphen versus 'Call Open
            // Interest 1-Day Ago', so each key must match the response text exactly.
            this._updateFilterQuoteItemDict.Add("Puts Between the Bid and Ask Prices", (fItem, value) => fItem.PutsBetweentheBidandAskPrices = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Puts at the Ask Price", (fItem, value) => fItem.PutsAtTheAskPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percentage of Puts at the Ask Price", (fItem, value) => fItem.PercentageofPutsAtTheAskPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Puts at the Bid Price", (fItem, value) => fItem.PutsAtTheBidPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Percentage of Puts at the Bid Price", (fItem, value) => fItem.PercentageofPutsAtTheBidPrice = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Cumulative Put Delta", (fItem, value) => fItem.CumulativePutDelta = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Cumulative Put Gamma", (fItem, value) => fItem.CumulativePutGamma = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Put Open Interest", (fItem, value) => fItem.PutOpenInterest = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Put Open Interest 1 Day Ago", (fItem, value) => fItem.PutOpenInterestOneDayAgo = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Put Open Interest 1-Day Change Percent", (fItem, value) => fItem.PutOpenInterestOneDayChangePercent = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Put Premium", (fItem, value) => fItem.PutPremium = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Put Trade Count", (fItem, value) => fItem.PutTradeCount = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Cumulative Put Vega", (fItem, value) => fItem.CumulativePutVega = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Put Volume 1 Day Ago", (fItem, value) => fItem.PutVolumeOneDayAgo = Convert.ToDouble(value));
            // Multi-day volume sums; the '3 Day' and '5-Day' spellings are kept exactly as written
            // because lookup is exact.
            this._updateFilterQuoteItemDict.Add("Sum Call Volume 3 Day", (fItem, value) => fItem.SumCallVolumeThreeDay = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sum Call Volume 5 Day", (fItem, value) => fItem.SumCallVolumeFiveDay = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sum Put Volume 3 Day", (fItem, value) => fItem.SumPutVolumeThreeDay = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Sum Put Volume 5-Day", (fItem, value) => fItem.SumPutVolumeFiveDay = Convert.ToDouble(value));
            // The three total-open-interest entries are parsed as doubles like the other
            // open-interest figures.
            this._updateFilterQuoteItemDict.Add("Total Open Interest", (fItem, value) => fItem.TotalOpenInterest = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Total Open Interest 1 Day Ago", (fItem, value) => fItem.TotalOpenInterestOneDayAgo = Convert.ToDouble(value));
            this._updateFilterQuoteItemDict.Add("Total Open Interest 1-Day Change Percent", (fItem, value) => fItem.TotalOpenInterestOneDayChangePercent = Convert.ToDouble(value));
            // Descriptive text columns use the same direct string cast as the name and symbol
            // entries at the top.
            this._updateFilterQuoteItemDict.Add("Industry", (fItem, value) => fItem.Industry = (string)value);
            // Market capitalization is stored as Int64, so fractional text throws FormatException
            // through Convert.ToInt64.
            this._updateFilterQuoteItemDict.Add("Market Capitalization", (fItem, value) => fItem.MarketCapitalization = Convert.ToInt64(value));
            this._updateFilterQuoteItemDict.Add("Sector", (fItem, value) => fItem.Sector = (string)value);
            this._updateFilterQuoteItemDict.Add("Underlying Symbol", (fItem, value) => fItem.UnderlyingSymbol = (string)value);           
            // These average call and put figures are Int64, unlike 'Average Open Interest' and
            // 'Average Option Volume' above, which are doubles. The same text '2.5' is accepted
            // there but rejected here.
            this._updateFilterQuoteItemDict.Add("Average Call Open Interest", (fItem, value) => fItem.AverageCallOpenInterest = Convert.ToInt64(value));
            this._updateFilterQuoteItemDict.Add("Average Call Volume", (fItem, value) => fItem.AverageCallVolume = Convert.ToInt64(value));
            this._updateFilterQuoteItemDict.Add("Average Put Open Interest", (fItem, value) => fItem.AveragePutOpenInterest = Convert.ToInt64(value));
            this._updateFilterQuoteItemDict.Add("Average Volume", (fItem, value) => fItem.AverageVolume = Convert.ToInt64(value));
            // Plain 'Volume' fills UnderlyingVolume. It is distinct from 'Option Volume', 'Call
            // Volume' and 'Put Volume' because keys match whole strings.
            this._updateFilterQuoteItemDict.Add("Volume", (fItem, value) => fItem.UnderlyingVolume = Convert.ToInt64(value));
            // Last entry of the table. Any displayName not listed in this method is ignored by
            // ParseResponse and leaves its property at the default.
            this._updateFilterQuoteItemDict.Add("VWAP", (fItem, value) => fItem.VWAP = Convert.ToDouble(value));

            #endregion
        }
        #endregion

        #endregion 
    }
}
