/*
 * Tests how the XML extractor parses history and quote replies. Bars become rounded data points
 * along with the price range and the earliest date, and quotes become a bid and ask per symbol. A
 * non-zero status code turns the whole reply into null. A further test reruns both parsers under a
 * comma-decimal culture to check that numbers are read with a dot.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Threading;
using Tellevex.OptionsCalculator.BusinessLogic.Services;
using Tellevex.OptionsCalculator.Common.Services;
using Xunit;

namespace ActiveTraderPro.Tests.OptionsCalculator
{
    public class XmlDataExtractorTests
    {
        private static XmlDataExtractor Create()
        {
            // One logger is given to both the extractor and its validation service.
            var logger = new IsolatedStorageLogger();
            return new XmlDataExtractor
            {
                IsolatedStorageLogger = logger,
                DataValidationServices = new DataValidationServices { IsolatedStorageLogger = logger }
            };
        }

        [Fact]
        public void HistoryReplyGivesRoundedBarsAndTheirRange()
        {
            var history = Create().ParseAQHistoryDataXml(@"<Chart><Symbol><STATUS><CODE>0</CODE></STATUS><BARS>
  <CB lt='2024-03-04::09:30' op='100.004' hi='102.5' lo='99.25' cl='101.756' />
  <CB lt='2024-03-01' op='98' hi='100.1' lo='97.5' cl='99.9' />
</BARS></Symbol></Chart>");

            // Bars stay in reply order, which is newest first here, so index 0 is the first CB
            // element.
            Assert.Equal(2, history.DataPointSeriesHistory.Count);
            var first = history.DataPointSeriesHistory[0];
            // The time after the double colon is dropped, leaving the date at midnight.
            Assert.Equal(new DateTime(2024, 3, 4), first.Date);
            // Prices are rounded to two decimals: 100.004 becomes 100.0 and 101.756 becomes
            // 101.76.
            Assert.Equal(100.0, first.Open);
            Assert.Equal(101.76, first.Close);
            // MinPrice is the lowest lo across the bars (97.5, from the second), and MaxPrice is
            // the highest hi (102.5, from the first).
            Assert.Equal(97.5, history.MinPrice);
            Assert.Equal(102.5, history.MaxPrice);
            // FromDate is the earlier bar's date, not the first element's.
            Assert.Equal(new DateTime(2024, 3, 1), history.FromDate);

            // A non-zero status CODE makes the parser return null instead of an empty history.
            Assert.Null(Create().ParseAQHistoryDataXml("<Chart><Symbol><STATUS><CODE>3</CODE><TEXT>Unknown symbol</TEXT></STATUS></Symbol></Chart>"));
        }

        [Fact]
        public void QuoteReplyGivesBidAndAskPerSymbolAndNoneForAnIndex()
        {
            var quotes = Create().ParseAQQuoteDataXml(@"<QUOTE>
  <SYMBOL_RESPONSE><STATUS><ERROR_CODE>0</ERROR_CODE></STATUS><QUOTE_DATA><REQUEST_SYMBOL>XYZ</REQUEST_SYMBOL><SECURITY_TYPE>Equity</SECURITY_TYPE><BID_PRICE>99.5</BID_PRICE><ASK_PRICE>99.7</ASK_PRICE></QUOTE_DATA></SYMBOL_RESPONSE>
  <SYMBOL_RESPONSE><STATUS><ERROR_CODE>0</ERROR_CODE></STATUS><QUOTE_DATA><REQUEST_SYMBOL>.SPX</REQUEST_SYMBOL><SECURITY_TYPE>Index</SECURITY_TYPE></QUOTE_DATA></SYMBOL_RESPONSE>
</QUOTE>");

            // Symbols keep reply order, and the index with no price elements is still listed.
            Assert.Equal(new[] { "XYZ", ".SPX" }, quotes.Select(q => q.Symbol));
            Assert.Equal(99.5, quotes[0].Bid);
            Assert.Equal(99.7, quotes[0].Ask);
            // A missing BID_PRICE gives 0.
            Assert.Equal(0, quotes[1].Bid);

            // A single response with a non-zero ERROR_CODE makes the whole result null.
            Assert.Null(Create().ParseAQQuoteDataXml("<QUOTE><SYMBOL_RESPONSE><STATUS><ERROR_CODE>1</ERROR_CODE><ERROR_TEXT>Invalid</ERROR_TEXT></STATUS></SYMBOL_RESPONSE></QUOTE>"));
        }

        [Fact]
        public void RepliesAreReadWithADotInACommaLocale()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the dot is the group separator, so a culture-sensitive parse would read
            // "99.5" as 995; the assertions below would catch that.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var quotes = Create().ParseAQQuoteDataXml(@"<QUOTE>
  <SYMBOL_RESPONSE><STATUS><ERROR_CODE>0</ERROR_CODE></STATUS><QUOTE_DATA><REQUEST_SYMBOL>XYZ</REQUEST_SYMBOL><SECURITY_TYPE>Equity</SECURITY_TYPE><BID_PRICE>99.5</BID_PRICE><ASK_PRICE>99.7</ASK_PRICE></QUOTE_DATA></SYMBOL_RESPONSE>
</QUOTE>");
                Assert.Equal(99.5, quotes[0].Bid);
                Assert.Equal(99.7, quotes[0].Ask);

                var history = Create().ParseAQHistoryDataXml(@"<Chart><Symbol><STATUS><CODE>0</CODE></STATUS><BARS>
  <CB lt='2024-03-04' op='100.004' hi='102.5' lo='99.25' cl='101.756' />
</BARS></Symbol></Chart>");
                Assert.Equal(101.76, history.DataPointSeriesHistory[0].Close);
                Assert.Equal(102.5, history.MaxPrice);
            }
            finally
            {
                // The culture is restored in finally so that later tests on this thread run under
                // the original one.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
