/*
 * Runs the balances and history services end to end against a LocalServer that plays the back
 * office's passthrough endpoint. Each test points the service at that server through Setup, sends
 * one or more requests through Call, which blocks until the request's completion callback has
 * fired, and then checks both the parsed result and the request XML the server recorded. History
 * requests hand back cache entries that their replies complete later, so those tests poll the
 * entry's ItemStatus through WaitFor. HistoryPage and TwoPageServer script multi-page history
 * replies by the TO_DATE each call asks for. ImmediateUIThread or HeldUIThread decides when record
 * additions posted through UISync actually run.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Accounts
{
    /// <summary>
    /// The balances (008) and history (044) services of one account against the back office's
    /// passthrough endpoint, answered by a server on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class BalancesAndHistoryTests
    {
        /// <summary>
        /// Sends one request and returns its result synchronously. The completion callback stores
        /// r.Result and sets the event, and the test thread waits on that event, so the value it
        /// returns is the one the service delivered.
        /// </summary>
        private static R Call<P, R>(IService<P, R> service, P parameters)
        {
            // Stays default(R) until the callback runs. The assert below fails the test before
            // this default could be returned for a request that never completed.
            R result = default(R);
            var done = new ManualResetEvent(false);
            // The callback may run on another thread. The event is the only signal the test thread
            // has that result has been written.
            new Request<P, R>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
            // Bounded at 20 seconds, so a service that never completes the request fails the test
            // instead of hanging the run.
            Assert.True(done.WaitOne(20000), "the request never completed");
            return result;
        }

        /// <summary>
        /// Builds a configuration in which the named service has exactly one endpoint, aimed at the
        /// "maui" path of the given server.
        /// </summary>
        private static CoreServiceSetup Setup(string service, LocalServer server)
        {
            // the history service's trace log takes the trace settings from the class factory
            var setup = new CoreServiceSetup(typeof(QuoteTestConfigLog));
            // The endpoint name listed here must match the section name set on the next line, or
            // the service has nothing to call.
            setup.Set(service, "endpoints", "MauiPassthroughEndpoint");
            // The template sends the request XML as a form field, so the recorded body is
            // URL-encoded; this is why every test runs Uri.UnescapeDataString before searching it.
            setup.Set("MauiPassthroughEndpoint", "url", server.BaseUrl + "maui", "method", "POST",
                "template", "REQUEST_XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
            return setup;
        }

        /// <summary>The balances service as the program makes it, on the given server.</summary>
        private static BalancesService Balances(LocalServer server)
        {
            var setup = Setup("BalancesService", server);
            // The session model sits behind a Lazy, so it is built from the same configuration
            // only when the service first needs it.
            return new BalancesService(setup.Configuration, setup.Log, new UserConfigurationModel())
            {
                SessionModelData = new Lazy<SessionModel>(() => new SessionModel(setup.Configuration))
            };
        }

        [Fact]
        public void TheBalancesOfOneAccountComeFromItsBrokerageBalanceReply()
        {
            // A successful reply carrying three brokerage figures. The asserts below map
            // NET_WORTH_SIGNED to TotalAccountValue, CASH_MKT_VALUE to CashMarketValue and
            // EOD_CASH_AVAIL_PURCH_SEC to PriorBalances.ForCashTrades.
            const string reply =
                "<PSL36XR_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE>" +
                "<NIGHTLY_CYCLE_TIMES><FBSI_CYCLE_DATE>20250630</FBSI_CYCLE_DATE><FBSI_CYCLE_TIME>183000</FBSI_CYCLE_TIME></NIGHTLY_CYCLE_TIMES>" +
                "<BROKERAGE_BALANCE><NET_WORTH_SIGNED>12345.67</NET_WORTH_SIGNED><EOD_CASH_AVAIL_PURCH_SEC>500.25</EOD_CASH_AVAIL_PURCH_SEC>" +
                "<CASH_MKT_VALUE>2000</CASH_MKT_VALUE></BROKERAGE_BALANCE></PSL36XR_RESPONSE>";
            // Every call gets the same reply, whatever it asks for.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var service = Balances(server);
                // The indicators are left at their defaults, yet the request below still sets all
                // three indicator flags to Y.
                var account = new Account { Number = "X12345678", Indicators = new AccountIndicators() };

                var result = Call<BalanceRequest, ResponseWrapper<AccountBalances>>(service,
                    new BalanceRequest { Operation = BalanceRequestType.Balances, Account = account });

                Assert.Equal(ResponseStatusCode.Success, result.Status);
                Assert.Equal("X12345678", result.Response.AccountNumber);
                Assert.Equal(12345.67m, result.Response.TotalAccountValue);
                Assert.Equal(2000m, result.Response.CashMarketValue);
                Assert.Equal(500.25m, result.Response.PriorBalances.ForCashTrades);
                // Single() also asserts that the service made exactly one call for this request.
                string request = Uri.UnescapeDataString(server.Calls.Single().Body);
                Assert.Contains("<ACCT_NUM SUBSCR='[0]'>X12345678</ACCT_NUM>", request);
                Assert.Contains("<SHADOW_IND>Y</SHADOW_IND><CLOSE_IND>Y</CLOSE_IND><REALTIME_IND>Y</REALTIME_IND>", request);
            }
        }

        /// <summary>
        /// A multi-margin reply whose status is not Success still completes the request, with
        /// that status, so the balances tool's multi-margin tab does not stay busy.
        /// </summary>
        [Fact]
        public void AFailedMultiMarginReplyStillCompletesTheRequest()
        {
            // Differs from the successful replies in its PSL_STATUS of 2 and in carrying no data.
            // The test expects that to come back as Failure.
            const string reply = "<FBC9997_RESPONSE><PSL_RESPONSE><PSL_STATUS>2</PSL_STATUS></PSL_RESPONSE></FBC9997_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var service = Balances(server);
                var account = new Account { Number = "X12345678", Indicators = new AccountIndicators() };

                var result = Call<BalanceRequest, ResponseWrapper<AccountBalances>>(service,
                    new BalanceRequest { Operation = BalanceRequestType.MultiMarginCall, Account = account });

                // Reaching this line already shows the request completed, since Call fails on a
                // timeout before returning.
                Assert.Equal(ResponseStatusCode.Failure, result.Status);
                // The multi-margin request names the account in an AcctNum element, not the
                // ACCT_NUM SUBSCR form that the balances request uses.
                Assert.Contains("<AcctNum>X12345678</AcctNum>", Uri.UnescapeDataString(server.Calls.Single().Body));
            }
        }

        /// <summary>
        /// The end-of-day margin equity percentage is kept as a fraction, as the intraday one is:
        /// 45 gives 0.45, and the change against an intraday 50 is 0.05.
        /// </summary>
        [Fact]
        public void TheMultiMarginPriorMarginEquityPercentageIsAFractionAsTheCurrentOneIs()
        {
            const string balancesReply =
                "<PSL36XR_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE>" +
                "<NIGHTLY_CYCLE_TIMES><FBSI_CYCLE_DATE>20250630</FBSI_CYCLE_DATE><FBSI_CYCLE_TIME>183000</FBSI_CYCLE_TIME></NIGHTLY_CYCLE_TIMES>" +
                "<BROKERAGE_BALANCE><NET_WORTH_SIGNED>1000</NET_WORTH_SIGNED></BROKERAGE_BALANCE></PSL36XR_RESPONSE>";
            const string multiMarginReply =
                "<FBC9997_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE>" +
                "<Dates><NIGHTLY_CYCLE_TIMES><FBSI_CYCLE_DATE>20250630</FBSI_CYCLE_DATE><FBSI_CYCLE_TIME>183000</FBSI_CYCLE_TIME></NIGHTLY_CYCLE_TIMES></Dates>" +
                "<CustomerData><MultMgnI>Y</MultMgnI></CustomerData>" +
                "<MultipleMargin><MultipleMarginIntraday><MMIDMgnEqPct>50</MMIDMgnEqPct></MultipleMarginIntraday>" +
                "<MultipleMarginEOD><MMEODMgnEqPct>45</MMEODMgnEqPct></MultipleMarginEOD></MultipleMargin></FBC9997_RESPONSE>";
            // One server answers both calls. A request whose unescaped body mentions FBC9997 gets
            // the multi-margin reply, and any other request gets the balances reply.
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                Body = Uri.UnescapeDataString(call.Body).Contains("FBC9997") ? multiMarginReply : balancesReply
            }))
            {
                var service = Balances(server);
                var account = new Account { Number = "X12345678", Indicators = new AccountIndicators() };
                // The balances call runs first because the asserts read the multi-margin figures
                // from this AccountBalances object. The later multi-margin call therefore fills in
                // the object the balances call returned, not only result.Response.
                var balances = Call<BalanceRequest, ResponseWrapper<AccountBalances>>(service,
                    new BalanceRequest { Operation = BalanceRequestType.Balances, Account = account }).Response;

                var result = Call<BalanceRequest, ResponseWrapper<AccountBalances>>(service,
                    new BalanceRequest { Operation = BalanceRequestType.MultiMarginCall, Account = account });

                Assert.Equal(ResponseStatusCode.Success, result.Status);
                Assert.Equal(0.50m, balances.MultiMarginCurrent.MarginEquityPercentage);
                Assert.Equal(0.45m, balances.MultiMarginPrior.MarginEquityPercentage);
                // Worked: intraday 50 becomes 0.50, end of day 45 becomes 0.45, and the change is
                // 0.50 - 0.45 = 0.05.
                Assert.Equal(0.05m, balances.MultiMarginChange.MarginEquityPercentage);
            }
        }

        /// <summary>
        /// The service does not sort: it asks for the account's range and hands the caller the
        /// cache entry at once, which its reply completes. (Records are added to it on the UI
        /// thread (UISync), which Mono cannot provide, so a "no records" reply is used.)
        /// </summary>
        [Fact]
        public void HistoryForAnAccountAsksForItsRangeAndCompletesTheEntryTheCallerHolds()
        {
            const string reply =
                "<PSL04XD_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE>" +
                "<STATUS><ERROR_CODE>009725</ERROR_CODE></STATUS></PSL04XD_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = Setup("HistoryService", server);
                // ConfigTime acts as the service's "today". This range ends before it, so no
                // intraday entry is made and IntradayData is null. The later test, whose range
                // ends on that day, gets one.
                var session = new SessionModel(setup.Configuration) { ConfigTime = new DateTime(2025, 7, 1, 9, 0, 0) };
                var service = new HistoryService(setup.Configuration, setup.Log, new Lazy<SessionModel>(() => session))
                {
                    // Assigned after construction, as the History helper below also does.
                    ConfigLog = new QuoteTestConfigLog()
                };

                var result = Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(service, new HistoryRequest
                {
                    AccountNumber = "X12345678", AccountName = "Brokerage",
                    FromDate = new DateTime(2025, 6, 1), ToDate = new DateTime(2025, 6, 30)
                });

                Assert.Equal(ResponseStatusCode.Ok, result.Status);
                Assert.Null(result.Response.IntradayData);
                var entry = result.Response.HistoricalData;
                // Polls for up to 200 × 50 ms = 10 seconds, because the entry is handed back
                // before the server's reply completes it.
                for (int i = 0; i < 200 && entry.ItemStatus != HistoryCacheItemStatus.Completed; i++)
                    Thread.Sleep(50);
                Assert.Equal(HistoryCacheItemStatus.Completed, entry.ItemStatus);
                // A Completed entry with no items is what this "no records" reply produces.
                Assert.Empty(entry.Items);
                // Single() confirms that an empty reply does not make the service ask for a
                // further page.
                string request = Uri.UnescapeDataString(server.Calls.Single().Body);
                Assert.Contains("<ACCT_NUM SUBSCR='[0]'>X12345678</ACCT_NUM>", request);
                Assert.Contains("<FROM_DATE>20250601</FROM_DATE>", request);
                Assert.Contains("<TO_DATE>20250630</TO_DATE>", request);
            }
        }

        /// <summary>
        /// Same body as the reply in the test above; it completes an entry with no items.
        /// TwoPageServer answers every page it does not script with it, and that ends the paging.
        /// </summary>
        private const string NoHistoryReply =
            "<PSL04XD_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE>" +
            "<STATUS><ERROR_CODE>009725</ERROR_CODE></STATUS></PSL04XD_RESPONSE>";

        /// <summary>The history service as the program makes it, on the given server.</summary>
        private static HistoryService History(LocalServer server)
        {
            // Built like the history test above. The one SessionModel is captured by the Lazy, so
            // each use sees the same ConfigTime.
            var setup = Setup("HistoryService", server);
            var session = new SessionModel(setup.Configuration) { ConfigTime = new DateTime(2025, 7, 1, 9, 0, 0) };
            return new HistoryService(setup.Configuration, setup.Log, new Lazy<SessionModel>(() => session))
            {
                ConfigLog = new QuoteTestConfigLog()
            };
        }

        /// <summary>The TO_DATE a history call asks for.</summary>
        private static string ToDateOf(LocalServer.Call call)
        {
            // Reads the TO_DATE digits out of the unescaped request. The scripted servers pick
            // their answer by this value.
            return Regex.Match(Uri.UnescapeDataString(call.Body), "<TO_DATE>(\\d+)</TO_DATE>").Groups[1].Value;
        }

        /// <summary>A page of records, each given as symbol, trade date and shadow flag.</summary>
        private static string HistoryPage(string fromDate, string toDate, params string[][] records)
        {
            // Builds a successful one-account page. HISTORY_CNT is the number of records, and each
            // record becomes the same bought transaction with its own symbol r[0], trade date r[1]
            // and shadow flag r[2], kept in the order given.
            return "<PSL04XD_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE>" +
                "<STATUS><ERROR_CODE>000000</ERROR_CODE></STATUS><BROKERAGE_HISTORY_RESPONSE><ACCT_CNT>1</ACCT_CNT>" +
                "<FROM_DATE>" + fromDate + "</FROM_DATE><TO_DATE>" + toDate + "</TO_DATE>" +
                "<ACCOUNT_SUMMARY><ACCT_NUM>X12345678</ACCT_NUM><HISTORY_CNT>" + records.Length + "</HISTORY_CNT>" +
                string.Concat(records.Select(r => "<BROKERAGE_HISTORY><SHADOW_IND>" + r[2] + "</SHADOW_IND><ACCT_TYPE>1</ACCT_TYPE>" +
                    "<TRANSACTION_DESCRIPTION><TRANS_DESC>YOU BOUGHT</TRANS_DESC><KEY_CODE>01</KEY_CODE><MNEMONIC_CODE>BOT</MNEMONIC_CODE></TRANSACTION_DESCRIPTION>" +
                    "<HISTORY_DATES><TRADE_DATE>" + r[1] + "</TRADE_DATE></HISTORY_DATES>" +
                    "<SECURITY><SYMBOL>" + r[0] + "</SYMBOL></SECURITY></BROKERAGE_HISTORY>")) +
                "</ACCOUNT_SUMMARY></BROKERAGE_HISTORY_RESPONSE></PSL04XD_RESPONSE>";
        }

        /// <summary>
        /// Answers June's first page (to 30 Jun, reaching back to 20 Jun) and its second page (to
        /// 19 Jun), which fails the given number of times first; earlier pages hold nothing.
        /// </summary>
        private static LocalServer TwoPageServer(int secondPageFailures)
        {
            // Counts second-page calls across the server's whole life, including calls from later
            // requests in the same test. Interlocked is used because calls may arrive on different
            // threads.
            int secondPageCalls = 0;
            return new LocalServer(call =>
            {
                string toDate = ToDateOf(call);
                // First page: two records, the earlier one dated 20 Jun. The next page then asks
                // for TO_DATE 20250619.
                if (toDate == "20250630")
                    return new LocalServer.Answer { Body = HistoryPage("20250601", toDate, new[] { "AAA", "20250625", "N" }, new[] { "BBB", "20250620", "N" }) };
                // The first secondPageFailures calls for this page get a reply with a status but
                // no STATUS or history body, which the service treats as a failed page. Later
                // calls get the page holding CCC.
                if (toDate == "20250619")
                    return new LocalServer.Answer
                    {
                        Body = Interlocked.Increment(ref secondPageCalls) <= secondPageFailures
                            ? "<PSL04XD_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE></PSL04XD_RESPONSE>"
                            : HistoryPage("20250601", toDate, new[] { "CCC", "20250610", "N" })
                    };
                // Everything else, including the page after CCC (TO_DATE 20250609), gets the
                // no-records reply.
                return new LocalServer.Answer { Body = NoHistoryReply };
            });
        }

        /// <summary>
        /// Polls for up to 10 seconds for the entry to reach the given status, then asserts it. A
        /// timeout shows up as a status mismatch, not a hang.
        /// </summary>
        private static void WaitFor(HistoryCacheItem entry, HistoryCacheItemStatus status)
        {
            for (int i = 0; i < 200 && entry.ItemStatus != status; i++)
                Thread.Sleep(50);
            Assert.Equal(status, entry.ItemStatus);
        }

        /// <summary>
        /// The second page (1-19 Jun, after a first page reaching back to 20 Jun) fails once; its
        /// retry asks for that page again, so each record is listed once.
        /// </summary>
        [Fact]
        public void AFollowUpHistoryPageThatFailsOnceIsAskedAgainForItsOwnRange()
        {
            // ImmediateUIThread is the UI thread that record additions through UISync go to.
            // Without it they would not reach the entry.
            using (new ImmediateUIThread())
            using (var server = TwoPageServer(1))
            {
                var result = Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(History(server), new HistoryRequest
                {
                    AccountNumber = "X12345678", AccountName = "Brokerage",
                    FromDate = new DateTime(2025, 6, 1), ToDate = new DateTime(2025, 6, 30)
                });

                var entry = result.Response.HistoricalData;
                WaitFor(entry, HistoryCacheItemStatus.Completed);
                // Records come in page order, not sorted, and the failed try adds none.
                Assert.Equal(new[] { "AAA", "BBB", "CCC" }, entry.Items.Select(h => h.Symbol));
                // Trace: page one ends on day 30; page two ends on day 19 and is asked for twice
                // (one failure, then the retry); page three ends on day 9. Each follow-up ends the
                // day before the previous page's earliest trade date.
                Assert.Equal(new[] { "20250630", "20250619", "20250619", "20250609" }, server.Calls.Select(ToDateOf));
            }
        }

        /// <summary>
        /// A range ending today is loaded, then a history alert marks its intraday entry Dirty; the
        /// same range asked for again refetches both entries, and the historical one is not listed
        /// twice.
        /// </summary>
        [Fact]
        public void ARangeEndingTodayAskedForAgainAfterAHistoryAlertListsEachHistoricalRecordOnce()
        {
            // Only the range ending on the ConfigTime day gets records: AAA, dated earlier with
            // flag N, and TTT, dated that day with flag S. Any other call finds none.
            using (new ImmediateUIThread())
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                Body = ToDateOf(call) == "20250701"
                    ? HistoryPage("20250601", "20250701", new[] { "AAA", "20250620", "N" }, new[] { "TTT", "20250701", "S" })
                    : NoHistoryReply
            }))
            {
                var service = History(server);
                var request = new HistoryRequest
                {
                    AccountNumber = "X12345678", AccountName = "Brokerage",
                    FromDate = new DateTime(2025, 6, 1), ToDate = new DateTime(2025, 7, 1)
                };
                // The first load splits the reply between two entries. The asserts at the end show
                // AAA in the historical entry and TTT in the intraday one.
                var first = Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(service, request).Response;
                WaitFor(first.HistoricalData, HistoryCacheItemStatus.Completed);
                WaitFor(first.IntradayData, HistoryCacheItemStatus.Completed);

                // An alert for this account marks the intraday entry Dirty, so the next request
                // for the range fetches again.
                MessagingService<HistoryAlertSubject>.Instance.NotifyObservers(
                    new HistoryAlertSubject { State = new Alert { AccountNumber = "X12345678" } });
                WaitFor(first.IntradayData, HistoryCacheItemStatus.Dirty);

                var again = Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(service, request).Response;
                WaitFor(again.HistoricalData, HistoryCacheItemStatus.Completed);
                WaitFor(again.IntradayData, HistoryCacheItemStatus.Completed);
                // AAA appears once although the refetch delivered it a second time.
                Assert.Equal(new[] { "AAA" }, again.HistoricalData.Items.Select(h => h.Symbol));
                Assert.Equal(new[] { "TTT" }, again.IntradayData.Items.Select(h => h.Symbol));
            }
        }

        /// <summary>
        /// The second page fails on every try, leaving the first page's records in an entry marked
        /// HasError; the range asked for again starts from an empty list, as the service says.
        /// </summary>
        [Fact]
        public void AHistoryRangeAskedForAgainAfterAFailedPageListsEachRecordOnce()
        {
            using (new ImmediateUIThread())
            using (var server = TwoPageServer(3))
            {
                var service = History(server);
                var request = new HistoryRequest
                {
                    AccountNumber = "X12345678", AccountName = "Brokerage",
                    FromDate = new DateTime(2025, 6, 1), ToDate = new DateTime(2025, 6, 30)
                };
                // The first request's entry ends in HasError, holding AAA and BBB from the first
                // page.
                WaitFor(Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(service, request).Response.HistoricalData,
                        HistoryCacheItemStatus.HasError);

                // The failure counter keeps running into this second request, so once its failures
                // are used up the second page answers with CCC.
                var entry = Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(service, request).Response.HistoricalData;
                WaitFor(entry, HistoryCacheItemStatus.Completed);
                // Each record appears once because the repeated range starts from an empty list,
                // not from the failed entry's items.
                Assert.Equal(new[] { "AAA", "BBB", "CCC" }, entry.Items.Select(h => h.Symbol));
            }
        }

        /// <summary>
        /// Holds the work the code hands to the UI thread through UISync until the test runs it.
        /// </summary>
        private sealed class HeldUIThread : ImmediateUIThread
        {
            /// <summary>
            /// A BlockingCollection, so the test can wait with a timeout for a post made from a
            /// server thread.
            /// </summary>
            public readonly BlockingCollection<Action> Held = new BlockingCollection<Action>();

            /// <summary>
            /// Queues posted work instead of running it, so the test decides when a page reaches
            /// the cache.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { Held.Add(() => d(state)); }
        }

        /// <summary>
        /// A page waits for the UI thread while the settlement setting changes, which empties the
        /// cache; the page is then dropped instead of looking up its gone entry.
        /// </summary>
        [Fact]
        public void AHistoryPageWaitingForTheUIThreadWhenTheSettlementSettingChangesIsDropped()
        {
            using (var ui = new HeldUIThread())
            using (var server = TwoPageServer(0))
            {
                var service = History(server);
                // The first page's reply is posted to the held UI thread and does not run yet.
                var entry = Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(service, new HistoryRequest
                {
                    AccountNumber = "X12345678", AccountName = "Brokerage",
                    FromDate = new DateTime(2025, 6, 1), ToDate = new DateTime(2025, 6, 30)
                }).Response.HistoricalData;
                Action page;
                // Waits up to 10 seconds for that page to be posted before changing the setting.
                Assert.True(ui.Held.TryTake(out page, 10000), "the page never reached the UI thread");

                // A different range with ShowSettlementInCoreAccounts set to true. Per the test's
                // summary, the setting change empties the cache while the page is still held.
                Call<HistoryRequest, ResponseWrapper<HistoryResponse>>(service, new HistoryRequest
                {
                    AccountNumber = "X12345678", AccountName = "Brokerage", ShowSettlementInCoreAccounts = true,
                    FromDate = new DateTime(2025, 5, 1), ToDate = new DateTime(2025, 5, 31)
                });
                // Runs the held page only after the cache was emptied.
                page();
                // The entry the first request returned stays empty, which shows the page was
                // dropped.
                Assert.Empty(entry.Items);
            }
        }
    }
}
