/*
 * Declares parsers that turn raw XML strings into model objects such as analytic data,
 * probabilities, expiration dates, chart data, scripts, quotes, option chain elements and
 * accounts. Most methods take only the XML string. Some also take target prices, an expiration
 * list with a contract type, or a symbol.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tellevex.OptionsCalculator.Common.Models;

namespace Tellevex.OptionsCalculator.BusinessLogic.Services
{
    public interface IXmlDataExtractor
    {
        List<AnalyticData> ParseLPAnalyticalDataXml(string AnalyticalDataXml, double Target1, double Target2);
        /// <summary>
        /// Takes the same inputs as the list parser above but returns a single AnalyticData.
        /// </summary>
        AnalyticData ParseLPAnalyticalDataXmlForAccount(string AnalyticalDataXml, double Target1, double Target2);
        List<Probability> ParseLPProbabilityDataXml_TwoTargetPrices(string ProbabilityDataXml);
        List<Probability> ParseLPProbabilityDataXml_SingleTargetPrice(string ProbabilityDataXml);
        ObservableCollection<System.DateTime> ParseLPExpirationsByUnderlyings(string ExpirationsByUnderlyingsDataXml);
        ProbabilityChartData ParseLPChartDataXml(string ChartDataXml);
        ProbabilityChartData ParseAQHistoryDataXml(string HistoryDataXml);
        Script ParseAQScriptDataXml(string DataXml);
        List<Quote> ParseAQQuoteDataXml(string DataXml);
        /// <summary>
        /// Besides the XML, this uses the supplied expirations and contract type, and returns
        /// option chain elements in an ObservableCollection.
        /// </summary>
        ObservableCollection<OptionChainElement> ParseAQStrikePricesDataXML(string StrikePricesDataXml, ObservableCollection<System.DateTime> expirations, string contractType);
        ObservableCollection<Models.Account> ParseOltxAccountListDataXML(string OltxAccountListDataXML);
        Models.Account ParseOltxOptionsSummuryDataXml(string OltxOptionsSummuryDataXml, string symbol);
        
    }
}
