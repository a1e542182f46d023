/*
 * Checks that SymbolData turns a chart XML response into Bars carrying security details and
 * dividend items, and rejects responses without symbol data or a description. The Response
 * constant holds a date with trailing text, an unparsable date and two corporate actions, so the
 * tests show which inputs survive parsing.
 */
using System;
using System.Linq;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Models;
using Xunit;

namespace ActiveTraderPro.Tests.WealthLab
{
    public class SymbolDataTests
    {
        // 1709510400 is 4 March 2024 00:00 UTC.
        private const string Response =
            "<Chart><Symbol><IDENTIFIER>XYZ</IDENTIFIER><STATUS><CODE>0</CODE><TEXT>OK</TEXT></STATUS>" +
            "<DESCRIPTION>XYZ Corp</DESCRIPTION><CUSIP>123456</CUSIP><SC_CODE>H</SC_CODE><BARS>" +
            "<CB lt=\"2024-03-01 00:00:00::x\" op=\"10\" hi=\"11\" lo=\"9.125\" cl=\"10.5\" vo=\"1000\"/>" +
            "<CB lt=\"2024-03-04 00:00:00\" op=\"10.5\" hi=\"12\" lo=\"10\" cl=\"11.75\" vo=\"1500\"/>" +
            "<CB lt=\"bad\" op=\"1\" hi=\"1\" lo=\"1\" cl=\"1\" vo=\"1\"/></BARS>" +
            "<CORPORATE_ACTIONS symbol=\"XYZ\" count=\"2\"><ACTION_TYPE>CD.X XX</ACTION_TYPE>" +
            "<EX_DATE>1709510400 1709510400</EX_DATE><RATE>0.25 3</RATE></CORPORATE_ACTIONS></Symbol></Chart>";

        [Fact]
        public void ResponseBecomesBarsWithSecurityDetailsAndDividends()
        {
            // The first bar's date parses despite its trailing text, while the bar dated "bad" is
            // dropped, leaving two bars.
            var bars = new SymbolData(Response, BarScaleType.Daily, 0).GetBars(false);

            Assert.Equal("XYZ", bars.Symbol);
            Assert.Equal("XYZ Corp", bars.SecurityName);
            Assert.Equal(SecurityType.Index, bars.SymbolInfo.SecurityType);
            Assert.Equal(3, bars.SymbolInfo.Decimals);
            Assert.Equal(2, bars.Count);
            Assert.Equal(new DateTime(2024, 3, 1), bars.Date[0]);
            Assert.Equal(new[] { 10.5, 11.75 }, new[] { bars.Close[0], bars.Close[1] });
            Assert.Equal(1500, bars.Volume[1]);

            // Of the two listed actions only one becomes a fundamental item, and its rate is the
            // first RATE value, 0.25.
            var dividend = bars.FundamentalItems.Single();
            Assert.Equal(FundamentalItemType.Dividend, dividend.Type);
            Assert.Equal(0.25, dividend.Rate);
            // The ex-date 1709510400 falls on 4 March 2024, the date of the second bar, index 1.
            Assert.Equal(1, bars.ConvertDateToBar(dividend.ExecutedDate));
        }

        [Fact]
        public void ResponsesWithoutSymbolDataAreRejected()
        {
            // An empty Symbol element fails in the constructor, whereas a missing description
            // fails only once GetBars builds the bars.
            Assert.Throws<SymbolDataException>(() => new SymbolData("<Chart><Symbol/></Chart>", BarScaleType.Daily, 0));
            var noDescription = Response.Replace("<DESCRIPTION>XYZ Corp</DESCRIPTION>", string.Empty);
            Assert.Throws<SymbolDataException>(() => new SymbolData(noDescription, BarScaleType.Daily, 0).GetBars(false));
        }
    }
}
