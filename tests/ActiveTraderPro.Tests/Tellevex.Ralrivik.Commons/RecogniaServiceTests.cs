/*
 * Tests for the Recognia client against a local HTTP server that answers each request with a
 * canned XML reply and records what it received. The tests cover support and resistance levels,
 * stops, technical events and event types. Each asynchronous call is wrapped in
 * LocalHttpServer.Await, which blocks until the success or error callback completes the shared
 * completion object. Assertions then check both the parsed result and the exact request the
 * service sent. The event types test needs no server, because that list is read from embedded
 * data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Xunit;

namespace ActiveTraderPro.Tests.Ralrivik
{
    public class RecogniaServiceTests
    {
        /// <summary>
        /// Builds a complete, valid request in which only the endpoint varies; callers may change
        /// fields on the returned object, as the symbol test does.
        /// </summary>
        private static RecogniaSupportResistanceRequest SupportResistanceRequest(string endPoint)
        {
            return new RecogniaSupportResistanceRequest
            {
                EndPoint = endPoint,
                ClientId = "group7",
                ClientUserId = "user9",
                Password = "pw",
                Symbol = "AAPL",
                CalculationDate = new DateTime(2024, 3, 15),
                TradingHorizon = RecogniaEventTradingHorizon.ShortTerm,
                PricePeriod = RecogniaSupportResistancePricePeriod.Daily,
                Exchanges = new List<string> { "NASDAQ" }
            };
        }

        [Fact]
        public void SupportAndResistanceLevelsArePostedForAndRead()
        {
            // The reply puts its elements in a default namespace, and the levels are still
            // expected to be parsed from it.
            using (var server = new LocalHttpServer(request =>
                "<response xmlns='urn:x'><header/><support_and_resistance><price>171.5</price><weight>0.8</weight><touches>3</touches><type>S</type></support_and_resistance>" +
                "<support_and_resistance><price>180.25</price><weight>0.4</weight><touches>2</touches><type>R</type></support_and_resistance></response>"))
            {
                // The error callback is turned into an exception, so a failure surfaces with the
                // service's own message instead of a blocked or silent test.
                var levels = LocalHttpServer.Await<List<RecogniaSupportResistance>>(done =>
                    new RecogniaService().GetSurportResistance(SupportResistanceRequest(server.BaseUrl), done.SetResult, error => done.SetException(new Exception(error.Message))));

                Assert.Equal(2, levels.Count);
                Assert.Equal(171.5, levels[0].Price);
                Assert.Equal(RecogniaTrendLineType.Support, levels[0].Type);
                Assert.Equal(RecogniaTrendLineType.Resistance, levels[1].Type);
                // The reply carries no horizon, so every level's horizon is expected to come from
                // the request.
                Assert.All(levels, level => Assert.Equal(RecogniaEventTradingHorizon.ShortTerm, level.TradingHorizon));

                var sent = server.Requests.Single();
                Assert.Equal("POST", sent.Method);
                Assert.Equal("/api/supportandresistance", sent.PathAndQuery);
                // The whole body is compared, so field order matters along with the codes:
                // ShortTerm is sent as trm=100, Daily as per=D, and 15 March 2024 as 2024-03-15.
                Assert.Equal("trm=100&per=D&srd=2024-03-15&sym=AAPL&exc=NASDAQ&uid=user9&cid=group7&pwd=pw", sent.Body);
            }
        }

        [Fact]
        public void ErrorParametersInTheReplyReachOnError()
        {
            using (var server = new LocalHttpServer(request =>
                "<response><header/><errors count='1'><parameter><name>sym</name><message>unknown symbol</message></parameter></errors></response>"))
            {
                // Both callbacks complete with a string, so a wrongly taken success path shows up
                // as "completed" rather than a timeout.
                var message = LocalHttpServer.Await<string>(done =>
                    new RecogniaService().GetSurportResistance(SupportResistanceRequest(server.BaseUrl), levels => done.SetResult("completed"), error => done.SetResult(error.Message)));

                // The name and message of the reply's error parameter are joined with a colon.
                Assert.Equal("sym:unknown symbol", message);
            }
        }

        [Fact]
        public void AFailedPostIsReportedAsAnError()
        {
            // The handler supplies no reply, and the test expects the service's fixed failure text
            // rather than a parse result.
            using (var server = new LocalHttpServer(request => null))
            {
                var message = LocalHttpServer.Await<string>(done =>
                    new RecogniaService().GetSurportResistance(SupportResistanceRequest(server.BaseUrl), levels => done.SetResult("completed"), error => done.SetResult(error.Message)));

                Assert.Equal("Failed to get Recognia Support/Resistance levels.", message);
            }
        }

        [Fact]
        public void ARequestWithoutEndPointOrSymbolThrowsBeforeSending()
        {
            var service = new RecogniaService();
            // No server exists here, because validation must throw before any request is sent. A
            // blank endpoint is rejected just like an empty one.
            Assert.Throws<ArgumentException>(() => service.GetSurportResistance(SupportResistanceRequest(" "), levels => { }, error => { }));

            // This address is never contacted, because the empty symbol makes the call throw
            // first.
            var noSymbol = SupportResistanceRequest("http://127.0.0.1:9");
            noSymbol.Symbol = "";
            Assert.Throws<ArgumentException>(() => service.GetSurportResistance(noSymbol, levels => { }, error => { }));

            // An endpoint that is only a '?' leaves no address to post to.
            Assert.Throws<ArgumentException>(() => service.GetSurportResistance(SupportResistanceRequest("?"), levels => { }, error => { }));
        }

        [Fact]
        public void StopsAreRequestedWithTheRiskFactorAndPeriodCodes()
        {
            using (var server = new LocalHttpServer(request =>
                "<response><header/><stop><date>2024-03-15T00:00:00</date><upper>190</upper><lower>170.5</lower><risk>3</risk></stop><stop><date>2024-03-14T00:00:00</date></stop></response>"))
            {
                var request = new RecogniaStopsRequest
                {
                    EndPoint = server.BaseUrl, ClientId = "g", ClientUserId = "u", Password = "p", Symbol = "IBM",
                    StartDate = new DateTime(2024, 3, 1), EndDate = new DateTime(2024, 3, 15),
                    RiskFactor = RecogniaStopRiskFactor.Loose, PricePeriod = RecogniaStopPricePeriod.Weekly
                };
                // The query is built on the caller's thread, here one whose culture writes 4,5.
                var stops = LocalHttpServer.Await<List<RecogniaStop>>(done =>
                {
                    var culture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    try
                    {
                        // Both callbacks complete `done`, so Await returns whichever way the call
                        // ends.
                        new RecogniaService().GetStops(request, done.SetResult, error => done.SetException(new Exception(error.Message)));
                    }
                    finally
                    {
                        // The restore sits in finally so that an exception from GetStops cannot
                        // leave the test thread in German culture.
                        Thread.CurrentThread.CurrentCulture = culture;
                    }
                });

                // The second stop has neither level and is skipped.
                var stop = Assert.Single(stops);
                Assert.Equal(170.5, stop.Lower);
                Assert.Equal(RecogniaStopRiskFactor.Loose, stop.RiskFactor);
                // Under de-DE culture, rsk=4.5 shows that the number is written with a dot rather
                // than a comma. Loose is sent as 4.5 and Weekly as W. Only the prefix is checked,
                // so nothing after cid=g is compared.
                Assert.StartsWith("sch=charting&rsk=4.5&per=W&str=2024-03-01&end=2024-03-15&sym=IBM&uid=u&cid=g", server.Requests.Single().Body);
            }
        }

        [Fact]
        public void TechnicalEventsAreReadFromTheDataFeed()
        {
            using (var server = new LocalHttpServer(request =>
                "<data><event><instrument><symbol>AAPL</symbol><exchange_symbol>NASDAQ</exchange_symbol></instrument>" +
                "<class>C</class><event_type_id>2</event_type_id><event_type_name>Head and Shoulders Bottom</event_type_name>" +
                "<id>E1</id><trade_type>L</trade_type><trading_horizon>S I</trading_horizon><price_period>D</price_period>" +
                "<start_date>2024-01-02T00:00:00</start_date><end_date>2024-03-01T00:00:00</end_date><is_active>T</is_active>" +
                "<target_price_range><close_position>WITHIN</close_position><lower>180</lower><upper>190</upper></target_price_range>" +
                "<markup><list type='line'><line chart='price' type='pattern' name='neckline'><start><date>2024-01-02T00:00:00</date><price>170</price></start>" +
                "<end><date>2024-03-01T00:00:00</date><price>175</price></end></line></list></markup>" +
                "<threshold_price></threshold_price></event></data>"))
            {
                // The request sets only the endpoint and symbol, and the symbol travels in the
                // query string.
                var events = LocalHttpServer.Await<List<RecogniaEvent>>(done =>
                    new RecogniaService().GetTechnicalEvents(new RecogniaEventRequest { EndPoint = server.BaseUrl, Symbol = "AAPL" },
                        done.SetResult, error => done.SetException(new Exception(error.Message))));

                var evt = Assert.Single(events);
                Assert.Equal("AAPL", evt.Instrument.Symbol);
                // The one-letter codes map as follows: class C becomes Classic and trade type L
                // becomes Bullish.
                Assert.Equal(RecogniaEventClass.Classic, evt.Class);
                Assert.Equal(RecogniaEventTradeType.Bullish, evt.TradeType);
                // The space-separated horizon codes "S I" combine into flags rather than yielding
                // only the first one.
                Assert.Equal(RecogniaEventTradingHorizon.ShortTerm | RecogniaEventTradingHorizon.IntermediateTerm, evt.TradingHorizon);
                Assert.Equal(190.0, evt.TargetPriceRange.Upper);
                // The markup price is nullable. The empty threshold_price element in the reply
                // must not stop the event from being read.
                Assert.Equal(175.0, evt.Markup.Lines.Single().End.Price.Value);
                Assert.Equal("/partner/api/RecogniaTechnicalEvents.asp?symbol=AAPL", server.Requests.Single().PathAndQuery);
            }
        }

        [Fact]
        public void EventTypesComeFromTheEmbeddedList()
        {
            // An empty request and no server show that the types come from data shipped with the
            // service, still delivered through the callback.
            var types = LocalHttpServer.Await<RecogniaEventTypes>(done =>
                new RecogniaService().GetEventTypes(new RecogniaEventTypeRequest(), done.SetResult, error => done.SetException(new Exception(error.Message))));

            Assert.NotEmpty(types);
            var rsi = types.Single(type => type.ID == RecogniaEventType.RSI);
            Assert.Equal(RecogniaEventClass.Oscillator, rsi.Class);
            Assert.Equal(RecogniaEventTrendIndications.Both, rsi.TrendIndication);
            var wave = types.Single(type => type.ID == RecogniaEventType.ElliottWavesTypeID);
            Assert.Equal(RecogniaEventClass.ElliottWaves, wave.Class);
            // FullName is checked as the exact string the list supplies.
            Assert.Equal("Elliott Wave-EW", wave.FullName);
            // At least one short-term pattern type must be present, so a list holding only the
            // classes above would fail.
            Assert.Contains(types, type => type.Class == RecogniaEventClass.ShortTermPattern);
        }
    }
}
