using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.OptionAnalytics
{
    /// <summary>
    /// Option Analytics' P&amp;L calculator as the view model runs it: the chart of a position from
    /// the Dalbebex chart endpoint (a listener on 127.0.0.1), then the maximum gain and loss the
    /// positions helper reads off the expiration series.
    /// </summary>
    [Collection("Kali class factory")]
    public class OptionAnalyticsTests
    {
        // A long IBM 150/155 call spread bought for a 2.00 debit: at expiration it loses 200 at
        // or below 150, breaks even at 152 and gains 300 at or above 155.
        private const string ChartReply =
            "<chartData><errors count='0'/><underlying symbol='IBM' vol30Day='0.25'/>" +
            "<charts><chart><seriesCollection>" +
            "<series id='3' date='2025-01-17' seriesValue='exp' daysToExp='0'>" +
            "<point x='140' y='-200'/><point x='150' y='-200'/><point x='155' y='300'/><point x='165' y='300'/></series>" +
            "</seriesCollection>" +
            "<pointsOfInterest><points seriesValue='exp'><point x='152' y='0'/></points></pointsOfInterest></chart></charts></chartData>";

        private static OptionAnalyticsChart RequestChart()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = ChartReply }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("DalbebexAdapter", server, "OAGetChartEndpoint", "chart");
                setup.Set("Dalbebex", "userId", "trader", "password", "secret");
                var adapter = new DalbebexAdapter(setup.Configuration, setup.Log);

                ResponseWrapper<OptionAnalyticsChart> result = null;
                var done = new ManualResetEvent(false);
                new Request<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>(
                    new OptionAnalyticsChartRequest { Quantity = "1,-1" }, r => { result = r.Result; done.Set(); })
                    .Invoke((IService<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>)adapter);
                Assert.True(done.WaitOne(20000), "the chart never came back");
                Assert.Equal(ResponseStatusCode.Success, result.Status);
                return result.Response;
            }
        }

        private static StrategyLegPositionItemData Leg(string strike, long quantity)
        {
            return new StrategyLegPositionItemData(new StrategyLeg
            {
                Symbol = "IBM 250117C" + strike, Strike = strike, CallPutIndicator = "C",
                ExpirationDate = new DateTime(2025, 1, 17), Quantity = quantity
            });
        }

        [Fact]
        public void ALongCallSpreadLosesItsDebitAndGainsTheStrikeWidthLessTheDebit()
        {
            var chart = RequestChart();
            var spread = new StrategyPositionItemData(new Strategy { Name = "Spread", Symbol = "IBM" });
            spread.StrategyLegs.Add(Leg("150", 1));
            spread.StrategyLegs.Add(Leg("155", -1));
            OAPositionsHelper.CalculateBuyRatio(spread);

            OAPositionsHelper.CalculateMaxGainAndMaxLoss(spread, chart);

            Assert.Equal(new[] { 140.0, 150, 152, 155, 165 }, chart.ExpirationSeries.Points.Select(p => p.X).ToArray());
            Assert.Equal(GainLossType.Fixed, chart.MaxGain.Type);
            Assert.Equal(300, chart.MaxGain.Value);
            Assert.Equal(-200, chart.MaxLoss.Value);
        }

        [Fact]
        public void ANakedCallHasAFixedGainAndAnUnlimitedLoss()
        {
            var chart = RequestChart();
            var naked = new StrategyPositionItemData(new Strategy { Name = "Naked Call", Symbol = "IBM" });
            naked.StrategyLegs.Add(Leg("150", -1));
            OAPositionsHelper.CalculateBuyRatio(naked);

            OAPositionsHelper.CalculateMaxGainAndMaxLoss(naked, chart);

            Assert.Equal(300, chart.MaxGain.Value);
            Assert.Equal(GainLossType.UnlimitedLoss, chart.MaxLoss.Type);
        }

        // A covered put: 100 IBM shares sold short at 150.00 and one 145 put sold at 2.50, so the
        // ratios are 100:1 and the net is a 152.50 credit.
        private static StrategyPositionItemData CoveredPut(string stockAction, string putAction)
        {
            var coveredPut = new StrategyPositionItemData(new Strategy { Name = "Covered Put", Symbol = "IBM" });
            coveredPut.StrategyLegs.Add(new StrategyLegPositionItemData(new StrategyLeg { Symbol = "IBM", Quantity = -100, EvalPrice = 150, SelectedAction = stockAction }));
            coveredPut.StrategyLegs.Add(new StrategyLegPositionItemData(new StrategyLeg
            {
                Symbol = "-IBM250117P145", Strike = "145", CallPutIndicator = "P",
                ExpirationDate = new DateTime(2025, 1, 17), Quantity = -1, EvalPrice = 2.5, SelectedAction = putAction
            }));
            OAPositionsHelper.CalculateBuyRatio(coveredPut);
            return coveredPut;
        }

        [Fact]
        public void ACoveredPutsNetEvalPriceCountsItsSoldSharesOnceWithOrWithoutActions()
        {
            Assert.Equal(-152.5, OAPositionsHelper.CalculateNetEvalPrice(CoveredPut("Sell Short", "Sell to Open")));
            // Held positions carry no action; the sign of the quantity tells sold from bought.
            Assert.Equal(-152.5, OAPositionsHelper.CalculateNetEvalPrice(CoveredPut(null, null)));
        }

        [Fact]
        public void ABuyWritesNetBidAndAskComeFromItsCallWhileTheUnderlyingQuoteIsMissing()
        {
            var buyWrite = new StrategyPositionItemData(new Strategy { Name = "Buy Write", Symbol = "IBM" });
            buyWrite.StrategyLegs.Add(new StrategyLegPositionItemData(new StrategyLeg { Symbol = "IBM", Quantity = 100 })
                { QuoteData = new QuoteItem("IBM") { Quote = new Quote { BidPrice = 149.9, AskPrice = 150.1 } } });
            buyWrite.StrategyLegs.Add(new StrategyLegPositionItemData(new StrategyLeg
            {
                Symbol = "-IBM250117C155", Strike = "155", CallPutIndicator = "C",
                ExpirationDate = new DateTime(2025, 1, 17), Quantity = -1
            }) { QuoteData = new QuoteItem("-IBM250117C155") { Quote = new Quote { BidPrice = 2.0, AskPrice = 2.2 } } });

            using (new ImmediateUIThread())
            {
                OAPositionsHelper.CalculateNetBidAsk(buyWrite, null);
            }

            Assert.Equal(2.0, buyWrite.NetBid);
            Assert.Equal(2.2, buyWrite.NetAsk);
        }
    }
}
