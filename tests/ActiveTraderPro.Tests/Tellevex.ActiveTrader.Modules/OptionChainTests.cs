using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.OptionChain
{
    /// <summary>
    /// The option chain's back end as the chain view model asks it: OptionChainService against
    /// the spread, expiration and P&amp;L chart endpoints, answered by a listener on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class OptionChainTests
    {
        private const string SpreadReply =
            "<optionChain><underlying symbol='SPY'/><strategy name='Vertical' legs='2'/>" +
            "<spreadGroup><spread subtype='Call'>" +
            "<leg contract='SPY 250117C500' subtype='Call' day='17' month='1' year='2025' strike='500' buyRatio='1'/>" +
            "<leg contract='SPY 250117C505' subtype='Call' day='17' month='1' year='2025' strike='505' buyRatio='-1'/>" +
            "</spread></spreadGroup>" +
            "<months selectedDay1='17' selectedMonth1='1' selectedYear1='2025'/>" +
            "<expiration day='17' month='1' year='2025'/><expiration day='21' month='2' year='2025'/>" +
            "<ranges selected='5'><range size='5'/><range size='10'/></ranges><moneyFilters Selected='All'/></optionChain>";

        private const string ChartReply =
            "<chartData><symbol contract='SPY 250117C500' quantity='1'/><symbol contract='SPY 250117C505' quantity='-1'/>" +
            "<chart type='THEOPL'><yAxis value='DELTA' currentYValue='0.21'/><yAxis value='GAMMA' currentYValue='0.02'/>" +
            "<yAxis value='THETA' currentYValue='-0.05'/><yAxis value='VEGA' currentYValue='0.11'/><yAxis value='RHO' currentYValue='0.01'/>" +
            "<series daysToExp='0'><point x='495' y='-200'/><point x='500' y='-200'/><point x='505' y='300'/><point x='510' y='300'/></series>" +
            "<points><point x='502' y='0'/></points></chart></chartData>";

        private static TResult Ask<TParams, TResult>(Func<LocalServer.Call, string> reply, TParams parameters, out List<LocalServer.Call> calls)
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply(call) }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("OptionChainService", server,
                    "OptionChainSpreadDataEndpoint", "spread",
                    "OptionChainExpirationDateEndpoint", "expirations",
                    "OptionChainPLChartDataEndpoint", "plchart");
                setup.Set("Dalbebex", "userId", "trader", "password", "secret");
                // The service's values go into the query, as the program's endpoints name them.
                setup.Set("OptionChainSpreadDataEndpoint", "url", server.BaseUrl + "spread?SYM=@SYM@&STRAT=@STRAT@&XP1=@XP1@&RNG=@RNG@&USRNAME=@USRNAME@",
                    "method", "GET", "responseFilters", "CoreXmlBinding");
                setup.Set("OptionChainPLChartDataEndpoint", "url", server.BaseUrl + "plchart?SYM=@SYM@&SYMTYP=@SYMTYP@&QTY=@QTY@",
                    "method", "GET", "responseFilters", "CoreXmlBinding");
                IService<TParams, TResult> service = (IService<TParams, TResult>)new OptionChainService(setup.Configuration, setup.Log);

                TResult result = default(TResult);
                var done = new ManualResetEvent(false);
                new Request<TParams, TResult>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
                Assert.True(done.WaitOne(20000), "the option chain service never answered");
                calls = server.Calls.ToList();
                return result;
            }
        }

        private static OptionLeg QuotedLeg(string contract, double bid, double ask)
        {
            return new OptionLeg { Contract = contract, OptionQuote = new Quote { Security = new Security { Symbol = contract }, BidPrice = bid, AskPrice = ask } };
        }

        [Fact]
        public void AVerticalSpreadGivesOneRowWithTheNetBidAndAskOfItsLegs()
        {
            List<LocalServer.Call> calls;
            var request = new SpreadDataRequest { Symbol = "SPY", StrategyName = "Vertical", Exchange = "", StartExpiryDate = "20250117", EndExpiryDate = "20250117", Offset = 5, StrikeFilter = "All" };
            var reply = Ask<SpreadDataRequest, ResponseWrapper<SpreadData>>(c => SpreadReply, request, out calls);

            Assert.Equal(ResponseStatusCode.Success, reply.Status);
            var data = reply.Response;
            Assert.Equal("SPY", data.Symbol);
            Assert.Equal(2, data.LegCount);
            Assert.Equal(new DateTime(2025, 1, 17), data.SelectedExpirationFilter);
            Assert.Equal(new[] { 5.0, 10.0 }, data.OffsetFilters);
            Assert.Contains("SYM=SPY&STRAT=Vertical&XP1=20250117&RNG=5&USRNAME=trader", Uri.UnescapeDataString(calls[0].Path));

            // The chain's legs carry the streamed quotes; the rows built from the spread groups
            // take them by contract.
            var legs = new Dictionary<string, OptionLeg>
            {
                { "-SPY 250117C500", QuotedLeg("-SPY 250117C500", 6.10, 6.30) },
                { "-SPY 250117C505", QuotedLeg("-SPY 250117C505", 3.20, 3.40) },
            };
            var rows = data.SpreadGroupList.ToOptionChainItems(OptionStrategy.Vertical, "", legs, new Quote { LastPrice = 502 });

            var side = rows[0].GetCallSide();
            Assert.Equal(2, side.Legs.Count);
            Assert.Equal(6.10 - 3.40, side.NetBidSpread, 6);
            Assert.Equal(6.30 - 3.20, side.NetAskSpread, 6);
        }

        [Fact]
        public void AChosenRowGetsItsProfitAndLossPointsAndGreeksFromTheChartEndpoint()
        {
            List<LocalServer.Call> calls;
            var request = new PLChartDataRequest { Contracts = new List<string> { "SPY 250117C500", "SPY 250117C505" }, Strategy = OptionStrategy.Vertical, NumberOfLegs = 2, BuyRatio = "1,-1" };
            var reply = Ask<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>(c => ChartReply, request, out calls);

            Assert.Equal(ResponseStatusCode.Success, reply.Status);
            var data = reply.Response;
            Assert.Equal(0.21, data.Delta);
            Assert.Equal(-0.05, data.Theta);
            Assert.Equal(0.11, data.Vega);
            // The point of interest (the break-even) is merged into the series in price order.
            Assert.Equal(new[] { 495.0, 500, 502, 505, 510 }, data.DataPoints.Select(p => p.X).ToArray());
            Assert.Contains("SYMTYP=O,O&QTY=1,-1", Uri.UnescapeDataString(calls[0].Path));

            data.InitializePlotPoints();
            Assert.True(data.DataPoints.Single(p => p.X == 502).IsBreakeven);
            Assert.True(data.DataPoints.First(p => p.Y == 300).IsMax);
            Assert.True(data.DataPoints.First(p => p.Y == -200).IsMin);
            Assert.Equal("502.00", data.BreakEvenString);
        }

        [Fact]
        public void AnExpirationDateNotWrittenAsYearMonthDayFailsTheWholeReply()
        {
            List<LocalServer.Call> calls;
            var good = Ask<string, ResponseWrapper<List<ExpirationData>>>(
                c => "<expirations><expiration value='20250117' code='M'/><expiration value='20250124' code='W'/></expirations>", "SPY", out calls);
            Assert.Equal(ResponseStatusCode.Success, good.Status);
            Assert.Equal(ExpirationType.Weekly, good.Response[1].Type);

            var bad = Ask<string, ResponseWrapper<List<ExpirationData>>>(
                c => "<expirations><expiration value='2025-01-17' code='M'/></expirations>", "SPY", out calls);
            Assert.Equal(ResponseStatusCode.Failure, bad.Status);
            Assert.Null(bad.Response);
        }
    }
}
