/*
 * Tests the tax-lot client against LocalHttpServer. A reply with two lots is parsed into TaxLot
 * objects, and the request query is checked piece by piece. A reply without the lot output element
 * is reported as an error, and incomplete requests are rejected before any call is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.Ralrivik.Commons.Services.TLA;
using Xunit;

namespace ActiveTraderPro.Tests.Ralrivik
{
    public class TLAServiceTests
    {
        private static TLARequest Request(string endPoint)
        {
            // Accounts and MaxCount appear at the end of the query. EndDate carries a 16:00 time
            // that the query is expected to drop.
            return new TLARequest
            {
                EndPoint = endPoint,
                ProductId = "ATP",
                SecurityId = "037833100",
                StartDate = new DateTime(2023, 3, 15),
                EndDate = new DateTime(2024, 3, 15, 16, 0, 0),
                Accounts = new List<string> { "X1", "X2" },
                MaxCount = 50
            };
        }

        [Fact]
        public void TaxLotsOfTheAccountsAreReadForTheSecurity()
        {
            // The first lot is open, with a blank realized gain and a cost basis; the second is
            // closed, with a negative realized gain.
            using (var server = new LocalHttpServer(request =>
                "<envelope xmlns='urn:tla'><retrieveTaxLotHistoryOutput>" +
                "<taxLot><accountNumber>X1</accountNumber><acquisitionDate>2023-05-01T00:00:00</acquisitionDate><lotStatus>O</lotStatus>" +
                "<quantity>10</quantity><netUnRealizedGainLoss>50</netUnRealizedGainLoss><netRealizedGainLoss> </netRealizedGainLoss><profitLossAmount>7</profitLossAmount>" +
                "<term>S</term><costBasisData><basisAmount>1000</basisAmount><basisPerShare>100</basisPerShare></costBasisData></taxLot>" +
                "<taxLot><accountNumber>X2</accountNumber><acquisitionDate>2023-04-01T00:00:00</acquisitionDate><lotStatus>C</lotStatus>" +
                "<lotClosedDate>2024-01-10T00:00:00</lotClosedDate><quantity>5</quantity><netRealizedGainLoss>-20.5</netRealizedGainLoss><term>L</term></taxLot>" +
                "</retrieveTaxLotHistoryOutput></envelope>"))
            {
                var service = new TLAService { CookieService = new FakeCookieService() };
                var lots = LocalHttpServer.Await<List<TaxLot>>(done =>
                    service.GetTLAData(Request(server.BaseUrl), done.SetResult, error => done.SetException(new Exception(error.Message))));

                Assert.Equal(2, lots.Count);
                Assert.True(lots[0].IsOpen);
                // A blank realized gain counts as absent, so the profit-and-loss amount is used.
                Assert.Equal(7.0, lots[0].GainLoss);
                // 0.05 is the unrealized gain of 50 over the basis amount of 1000.
                Assert.Equal(0.05, lots[0].NetUnRealizedGainLossPercent);
                Assert.Equal(TaxLotTerm.Short, lots[0].Term);
                // Lot status C is read as closed and O as open.
                Assert.False(lots[1].IsOpen);
                Assert.Equal(-20.5, lots[1].GainLoss);
                Assert.Equal(new DateTime(2024, 1, 10), lots[1].ClosedDate);

                string query = server.Requests.Single().PathAndQuery;
                Assert.StartsWith("/ftgw/fbc/ofaccounts/rest/retrieveTaxLotHistory?", query);
                // Dates are sent as yyyy-MM-dd and the security id is sent as a CUSIP.
                Assert.Contains("&StartDate=2023-03-15&EndDate=2024-03-15&SecurityType=CUSIP&CUSIP=037833100&", query);
                // Accounts are joined with commas as the last field.
                Assert.EndsWith("&MaxRowsReturn=50&AccountNumbers=X1,X2", query);
                Assert.Equal("SESSION=abc123", server.Requests.Single().Cookie);
            }
        }

        [Fact]
        public void AReplyWithoutTaxLotOutputIsAnError()
        {
            // The reply is XML but lacks retrieveTaxLotHistoryOutput, so the call is expected to
            // fail with the fixed format message.
            using (var server = new LocalHttpServer(request => "<envelope><fault>down</fault></envelope>"))
            {
                var message = LocalHttpServer.Await<string>(done =>
                    new TLAService().GetTLAData(Request(server.BaseUrl), lots => done.SetResult("completed"), error => done.SetResult(error.Message)));

                Assert.Equal("Invalid xml format.", message);
            }
        }

        [Fact]
        public void ARequestMissingItsEndPointSecurityOrAccountsIsRejected()
        {
            var service = new TLAService();
            var noEndPoint = Request(" ");
            var noSecurity = Request("http://127.0.0.1:9");
            noSecurity.SecurityId = null;
            var noAccounts = Request("http://127.0.0.1:9");
            noAccounts.Accounts = new List<string>();

            // Each request lacks one required part: a blank endpoint, a null security or an empty
            // account list. Each is expected to throw synchronously.
            foreach (var request in new[] { noEndPoint, noSecurity, noAccounts })
                Assert.Throws<ArgumentException>(() => service.GetTLAData(request, lots => { }, error => { }));
        }
    }
}
