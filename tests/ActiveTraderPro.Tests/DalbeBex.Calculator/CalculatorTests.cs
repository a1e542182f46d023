using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using OptionChartCalculator = DalbeBex.Calculator.Calculator;

namespace ActiveTraderPro.Tests.DalbeBexCalculator
{
    public class CalculatorTests
    {
        // Serie 1: two long puts 100 (cost 5, the user's price). Serie 2: a covered call, 100
        // shares bought at 95 and one call 100 sold at 10.45. Both options expire on 01/01/2025,
        // 365 days after 01/02/2024; volatility 20%, rate 5%.
        private const string Parameters = @"
<parameters period='1' periodProbability='1'>
  <underlying symbol='XYZ' lastTrade='100' volatility='20' />
  <symbols>
    <symbol pos='1' serie='1' contract='XYZ 250101P100' quantity='2' type='O' contractType='P' strike='100' expiration='01/01/2025' iv='20' price='6' userPrice='5' rate='5' mult='100' />
    <symbol pos='2' serie='2' contract='XYZ' quantity='100' type='S' contractType='' price='95' mult='1' />
    <symbol pos='3' serie='2' contract='XYZ 250101C100' quantity='-1' type='O' contractType='C' strike='100' expiration='01/01/2025' iv='20' price='10.45' rate='5' mult='100' />
  </symbols>
  <charts>
    <chart id='1' type='TheoPL'>
      <xAxis parameter='price' start='80' count='1' currentXValue='100' volatility='20' />
      <yAxis parameter='price' />
      <seriesCollection>
        <series id='1' seriesType='Date' serie='1' date='01/02/2024' />
        <series id='2' seriesType='Date' serie='1' daysToExp='0' />
        <series id='3' seriesType='Date' serie='1' date='01/02/2024' volShift='50' />
        <series id='4' seriesType='Date' serie='2' date='01/02/2024' />
        <series id='5' seriesType='Date' serie='2' daysToExp='0' />
        <series id='6' seriesType='Date' serie='1' date='01/02/2025' excludeExpired='true' />
        <series id='7' seriesType='Probability' serie='1' type='68.27' />
      </seriesCollection>
    </chart>
    <chart id='2' type='PriceProbability'>
      <seriesCollection>
        <series id='1' seriesType='Price' type='110' volatility='20' />
      </seriesCollection>
    </chart>
  </charts>
</parameters>";

        private static OptionChartCalculator Create()
        {
            return new OptionChartCalculator(XElement.Parse(Parameters));
        }

        [Fact]
        public void ReplyParametersReproduceTheReplysProfitLossPoints()
        {
            // A chartData reply as 058's adapter receives it; the adapter wraps the first
            // "parameters" element, and the view model asks by the ids of the reply's series.
            var reply = XDocument.Parse(@"<ft><chartData><errors count='0' /><underlying symbol='XYZ' lastTrade='100' />
<charts><chart id='1' type='TheoPL'><seriesCollection>
  <series id='1' date='01/02/2024' seriesValue='01/02/2024_part'><point x='100' y='114.71' /></series>
  <series id='2' date='01/01/2025' seriesValue='exp'><point x='90' y='1000' /><point x='110' y='-1000' /></series>
</seriesCollection></chart></charts>" + Parameters + "</chartData></ft>");
            var calculator = new OptionChartCalculator(reply.Descendants("parameters").FirstOrDefault());
            int chartId = int.Parse(reply.Element("ft").Element("chartData").Element("charts").Element("chart").Attribute("id").Value);

            foreach (var series in reply.Element("ft").Element("chartData").Element("charts").Descendants("series"))
                foreach (var point in series.Elements("point"))
                    Assert.Equal(double.Parse(point.Attribute("y").Value),
                                 calculator.GetResult(chartId, int.Parse(series.Attribute("id").Value), double.Parse(point.Attribute("x").Value)), 2);
        }

        [Fact]
        public void TwoLegSeriesAddsTheStockAndTheOptionLeg()
        {
            var calculator = Create();

            // Before expiration the short call is worth its Black-Scholes value, 10.4506.
            Assert.Equal(500 - 100 * (10.4506 - 10.45), calculator.GetResult(1, 4, 100), 2);
            // At expiration the call is worth what it is in the money.
            Assert.Equal(1500 + 45, calculator.GetResult(1, 5, 110), 6);
            Assert.Equal(-500 + 1045, calculator.GetResult(1, 5, 90), 6);
        }

        [Fact]
        public void SeriesSettingsAndTheDateGivenChangeTheValuation()
        {
            var calculator = Create();

            // volShift 50 takes the puts' 20% volatility to 30%: a put worth 9.3542.
            Assert.Equal(2 * 100 * (9.3542 - 5), calculator.GetResult(1, 3, 100), 2);
            // A date given replaces the series' own; after expiration the put keeps its value at
            // expiration unless the series excludes expired legs.
            Assert.Equal(1000, calculator.GetResult(1, 1, new DateTime(2025, 1, 2), 90), 6);
            Assert.Equal(0, calculator.GetResult(1, 6, 90), 6);
        }

        [Fact]
        public void ChanceOfEndingAboveTargetsAboveAndBelowThePrice()
        {
            var calculator = Create();
            var inAYear = DateTime.Today.AddDays(365);

            // Lognormal from 100 with 20% volatility and no rate: N(d2) in percent.
            Assert.Equal(28.2121, calculator.GetResult(2, 1, inAYear, 110), 3);
            Assert.Equal(66.5238, calculator.GetResult(2, 1, inAYear, 90), 3);
            // With no time left the price stays where it is.
            Assert.Equal(0, calculator.GetResult(2, 1, DateTime.Today, 110));
            Assert.Equal(100, calculator.GetResult(2, 1, DateTime.Today, 90));
        }

        [Fact]
        public void MissingElementsAndUnknownIdsThrowForTheCallerToCatch()
        {
            // DynamicCalculatorServices passes ft/chartData/parameters on and logs what is thrown.
            Assert.Throws<NullReferenceException>(() => new OptionChartCalculator(XElement.Parse("<parameters><charts /></parameters>")));
            Assert.Throws<ArgumentException>(() => new OptionChartCalculator(null));

            var calculator = Create();
            Assert.Throws<ArgumentException>(() => calculator.GetResult(3, 1, DateTime.Today, 100));
            Assert.Throws<ArgumentException>(() => calculator.GetResult(1, 9, 100));
            Assert.Throws<NotSupportedException>(() => calculator.GetResult(1, 7, DateTime.Today, 100));
        }
    }
}
