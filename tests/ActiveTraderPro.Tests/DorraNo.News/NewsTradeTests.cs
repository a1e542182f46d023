/*
 * Drives the news client against local servers that speak its streaming protocol and its HTTP
 * polling protocol, and checks both what the client sends and what it reports. Most tests start a
 * server and point a NewsTrade or IxlaNexSession at its loopback port. They attach the handlers
 * they need before starting, then block on a ManualResetEvent until the event fires or the wait
 * runs out. Each server answers requests through a replaceable Answer function, so a test can
 * change one reply and leave the rest at DefaultAnswer. Assertions cover the parsed results and
 * the raw request lines the server recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorraNo.IxlaNex.API.News;
using DorraNo.IxlaNex.NewsAPI.Extension;
using Xunit;
using Api = DorraNo.IxlaNex.API.News;
using CodeListEventArgs = DorraNo.IxlaNex.NewsAPI.Extension.CodeListEventArgs;
using ConnectionInfo = DorraNo.IxlaNex.NewsAPI.Extension.ConnectionInfo;
using ConnectionStatusChangedEventArgs = DorraNo.IxlaNex.NewsAPI.Extension.ConnectionStatusChangedEventArgs;
using ICodeListLookup = DorraNo.IxlaNex.NewsAPI.Extension.ICodeListLookup;
using ISearch = DorraNo.IxlaNex.NewsAPI.Extension.ISearch;
using NewsTrade = DorraNo.IxlaNex.NewsAPI.Extension.NewsTrade;
using StreamingMode = DorraNo.IxlaNex.NewsAPI.Extension.StreamingMode;

namespace ActiveTraderPro.Tests.News
{
    public class NewsTradeTests
    {
        /// <summary>
        /// Upper bound in milliseconds for the status, search and lookup waits; when it runs out,
        /// the test fails with its message instead of hanging.
        /// </summary>
        private const int Wait = 15000;

        [Fact]
        public void QuipHeaderIsEncryptedOnTheWireAndParsesBackOnceDecrypted()
        {
            // Builds a header for channel 7 with a payload length of 42; Plain recovers the
            // decrypted bytes, so Create can read back the values that went in.
            byte[] sent = QuipHeader.CreateQuipHeaderBuffer(7, false, 42, 0, 1234, (QuipHeader.QuipPort)80);
            byte[] plain = FakeQuipServer.Plain(sent);

            QuipHeader header = QuipHeader.Create(plain, QuipHeader.HeaderLength);

            Assert.Equal(7, header.ChannelID);
            Assert.Equal(42u, header.PayloadLength);
            Assert.True(header.IsMessageBegin && header.IsMessageEnd);
            Assert.False(header.IsCommandError);
            // The encrypted bytes do not pass the checksum, nor does a header with one bit changed.
            Assert.Throws<Exception>(() => QuipHeader.Create(sent, QuipHeader.HeaderLength));
            plain[9] ^= 1;
            Assert.Throws<Exception>(() => QuipHeader.Create(plain, QuipHeader.HeaderLength));
        }

        /// <summary>
        /// Builds a client on the loopback host with application ATP, version 1.0 and cookie
        /// sid=cookie1. The tests find the cookie at the end of the streaming login line and the
        /// app and version in the polling login URL. Tests that only stream pass port 1 as the
        /// polling port, where no server is started.
        /// </summary>
        private static NewsTrade Trade(int streamingPort, int pollingPort)
        {
            return new NewsTrade(new ConnectionInfo("ATP", "1.0", "127.0.0.1", streamingPort.ToString(),
                "127.0.0.1", pollingPort.ToString(), false, "sid=cookie1"), TimeSpan.FromMilliseconds(200), 10);
        }

        /// <summary>
        /// Subscribes before calling start, so a status raised during start is not missed; only the
        /// first status is kept, and later events leave both it and the wait handle unchanged.
        /// </summary>
        private static ConnectionStatusChangedEventArgs WaitStatus(NewsTrade trade, Action start)
        {
            ConnectionStatusChangedEventArgs status = null;
            var done = new ManualResetEvent(false);
            trade.CxnStatusChanged += (s, e) => { if (status == null) { status = e; done.Set(); } };
            start();
            Assert.True(done.WaitOne(Wait), "no connection status");
            return status;
        }

        /// <summary>
        /// Attaches the handler before starting, for the same reason as WaitStatus, and passes the
        /// user token "token", which the result must echo back.
        /// </summary>
        private static SearchCompletedEventArgs Search(ISearch search, string filter)
        {
            SearchCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            search.SearchCompleted += (s, e) => { result = e; done.Set(); };
            search.FilterString = filter;
            Assert.True(search.StartSearchAsync("token"));
            Assert.True(done.WaitOne(Wait), "no search result");
            return result;
        }

        [Fact]
        public void StreamingSessionLogsInAndSearchReturnsHeadlines()
        {
            using (var quip = new FakeQuipServer())
            {
                NewsTrade trade = Trade(quip.Port, 1);
                StreamingMode locked = StreamingMode.None;
                trade.StreamingModeLocked += (s, e) => locked = e.Mode;

                // The locked mode, the server's filter length limit and the single wire source all
                // come from the server's default answers during login.
                ConnectionStatusChangedEventArgs status = WaitStatus(trade, () => trade.Start(null));

                Assert.True(status.Connected, status.Message);
                Assert.Equal(StreamingMode.Streaming, locked);
                Assert.Equal(3199u, trade.ServerInfo.FilterStringLengthLimit);
                Assert.Equal("AB", trade.WireSources.Single().Code);
                // The streaming login is a request line starting with "U " that ends with the
                // cookie from ConnectionInfo.
                Assert.Contains(quip.ReceivedSoFar(), r => r.StartsWith("U ") && r.EndsWith(" -C sid=cookie1"));

                // The filter is sent verbatim after "&1 " on the wire, as the last assertion
                // checks.
                SearchCompletedEventArgs result = Search(trade.CreateSearchObject(), "/IBM.NaE");

                Assert.False(result.Error, result.ErrMessage);
                Assert.Equal("token", result.UserToken);
                // Headlines keep the server's order, and each carries the description of the wire
                // it came from.
                Assert.Equal(new[] { "IBM beats estimates", "IBM opens lower" }, result.Headlines.Select(h => h.HeadlineText));
                Assert.Equal("Alpha Wire", result.Headlines[0].WireDescription);
                Assert.Contains(quip.ReceivedSoFar(), r => r.StartsWith("&1 /IBM.NaE "));
                trade.Stop();
            }
        }

        [Fact]
        public void RejectedStreamingLoginIsReportedAsFinal()
        {
            using (var quip = new FakeQuipServer())
            {
                // Only the login line gets the error answer; every other request keeps its default
                // reply.
                quip.Answer = r => r.StartsWith("U ") ? "ERR Invalid password." : FakeQuipServer.DefaultAnswer(r);
                NewsTrade trade = Trade(quip.Port, 1);

                ConnectionStatusChangedEventArgs status = WaitStatus(trade, () => trade.Start(null));

                Assert.False(status.Connected);
                Assert.True(status.Finalized);
                // The client keeps the server's text after ERR, adds its own error number in
                // front, and reports the status as finalized rather than connected.
                Assert.Equal("ERROR 102: Invalid password.", status.Message);
                trade.Stop();
            }
        }

        [Fact]
        public void StreamingFailureSwitchesToPollingAndSearchesOverHttp()
        {
            // CloseAfterLogin makes the streaming server drop the connection once login is done,
            // which the client counts as a streaming failure.
            using (var quip = new FakeQuipServer { CloseAfterLogin = true })
            using (var slvrd = new FakeSlvrdServer())
            {
                NewsTrade trade = Trade(quip.Port, slvrd.Port);
                // The sixth failure switches; letting the first one do so keeps the test short.
                typeof(NewsTrade).GetField("m_PollingModeSwitchThreshold", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(trade, 0);
                StreamingMode locked = StreamingMode.None;
                trade.StreamingModeLocked += (s, e) => locked = e.Mode;
                var connected = new ManualResetEvent(false);
                // Waits for any connected status, because the failed streaming attempt can report
                // disconnected statuses first.
                trade.CxnStatusChanged += (s, e) => { if (e.Connected) connected.Set(); };

                trade.Start(null);

                Assert.True(connected.WaitOne(Wait), "polling session did not connect");
                Assert.Equal(StreamingMode.Polling, locked);
                Assert.Equal(StreamingMode.Polling, trade.Mode);
                // The polling login is an HTTP request under /slvrd/login that carries the app
                // name and version from ConnectionInfo.
                Assert.Contains(slvrd.ReceivedSoFar(), r => r.StartsWith("/slvrd/login?app=ATP&ver=1.0"));
                SearchCompletedEventArgs result = Search(trade.CreateSearchObject(), "IBM");
                Assert.Equal(2, result.Headlines.Count);
                // After the switch, searches go to the polling server's search path, not to the
                // streaming socket.
                Assert.True(slvrd.WasAsked("/slvrd/search"));
                trade.Stop();
            }
        }

        [Fact]
        public void StreamingSearchWithAnEmptyReplyCompletesAndTheSessionStaysUsable()
        {
            using (var quip = new FakeQuipServer())
            {
                // Only the /NONE.NaE search gets an empty reply; the later /IBM.NaE search keeps
                // the default two headlines.
                quip.Answer = r => r.StartsWith("&1 /NONE.NaE") ? "" : FakeQuipServer.DefaultAnswer(r);
                NewsTrade trade = Trade(quip.Port, 1);
                Assert.True(WaitStatus(trade, () => trade.Start(null)).Connected);

                SearchCompletedEventArgs empty = Search(trade.CreateSearchObject(), "/NONE.NaE");

                Assert.False(empty.Error, empty.ErrMessage);
                Assert.Empty(empty.Headlines);
                // The empty reply did not end the connection: the next search still gets its headlines.
                Assert.Equal(2, Search(trade.CreateSearchObject(), "/IBM.NaE").Headlines.Count);
                trade.Stop();
            }
        }

        [Fact]
        public void StreamingCodeListLookupReturnsEveryRowOfAnUnindentedTable()
        {
            using (var quip = new FakeQuipServer())
            {
                // The table has one header row and three data rows, with no whitespace between
                // tags; the expected list holds only the data-row codes, so the header row must be
                // skipped.
                quip.Answer = r => r.StartsWith("R ")
                    ? "<story><table><tr><th>Code</th><th>Name</th></tr><tr><td>ABC</td><td>Alpha</td></tr><tr><td>ABD</td><td>Beta</td></tr><tr><td>ABE</td><td>Gamma</td></tr></table></story>"
                    : FakeQuipServer.DefaultAnswer(r);
                NewsTrade trade = Trade(quip.Port, 1);
                Assert.True(WaitStatus(trade, () => trade.Start(null)).Connected);
                ICodeListLookup lookup = trade.CreateCodeListLookupObject();
                CodeListEventArgs result = null;
                var done = new ManualResetEvent(false);
                lookup.LookupCompleted += (s, e) => { result = e; done.Set(); };

                Assert.True(lookup.LookupAsync("AB", "token"));

                Assert.True(done.WaitOne(Wait), "no lookup result");
                Assert.False(result.Error, result.ErrMessage);
                Assert.Equal(new[] { "ABC", "ABD", "ABE" }, result.CodeList.Select(c => c.Code));
                // A lookup for code AB goes out as a request for PC/CodeList.AB.
                Assert.Contains(quip.ReceivedSoFar(), r => r.StartsWith("&1 PC/CodeList.AB "));
                trade.Stop();
            }
        }

        /// <summary>
        /// Starts the library's own streaming session on the fake server and waits for its first
        /// status; the handler also sees every later one.
        /// </summary>
        private static IxlaNexSession StartSession(FakeQuipServer quip, EventHandler<Api.ConnectionStatusChangedEventArgs> handler)
        {
            // This ConnectionInfo orders its arguments differently from the extension's: host and
            // port come first, and app, version and cookie come last.
            var session = new IxlaNexSession(new Api.ConnectionInfo("127.0.0.1", quip.Port.ToString(), "", "", "", "ATP", "1.0", "sid=cookie1"),
                new StreamingEventListener(new DorraNo.IxlaNex.NewsAPI.Extension.EventLogger()));
            var status = new ManualResetEvent(false);
            // The handler runs before the wait is released, so a value it sets on the event args,
            // such as NextRetry, is in place before StartSession returns.
            session.ConnectionStatusChanged += (s, e) => { handler(s, e); status.Set(); };
            session.Start(null);
            Assert.True(status.WaitOne(Wait), "no connection status");
            return session;
        }

        [Fact]
        public void MultiSymbolSearchStartedWhileTheLoginWaitsForItsRetryStillCompletes()
        {
            using (var quip = new FakeQuipServer())
            {
                // Every login is refused with an error, while other requests keep their default
                // answers.
                quip.Answer = r => r.StartsWith("U ") ? "ERR Server busy." : FakeQuipServer.DefaultAnswer(r);
                // The refused login is retried only in a minute, so the search meets a session that is not logged in.
                IxlaNexSession session = StartSession(quip, (s, e) => e.NextRetry = 60000);
                Api.IMultiSymbolSearch search = session.CreateMultiSymbolSearch();
                search.Symbols = new List<string> { "/IBM" };
                Api.MultiSymbolSearchCompletedEventArgs result = null;
                var done = new ManualResetEvent(false);
                search.Completed += (s, e) => { result = e; done.Set(); };

                search.StartSearchAsync("token");

                // A five-second wait, far shorter than the 60-second retry, shows the search
                // completes even though the login never succeeds.
                Assert.True(done.WaitOne(5000), "no search result");
                Assert.Equal("token", result.UserToken);
                // The result still holds an entry for the symbol that was asked for, with no
                // headlines in it.
                Assert.Empty(result.HeadlinesExt["/IBM"]);
                // The next batch, asked with a callback, ends the same way and reaches its callback.
                var called = new ManualResetEvent(false);
                ((Api.MultiSymbolSearchImp)search).StartSearchAsync("again", (s, e) => called.Set());
                Assert.True(called.WaitOne(5000), "no callback");
                session.Stop();
            }
        }

        [Fact]
        public void ChunkedStoryReadDeliversEveryChunkUpToTheEnd()
        {
            using (var quip = new FakeQuipServer())
            {
                // ChunkBreak splits the story into three pieces; with chunking enabled, each piece
                // should arrive as its own Completed event.
                quip.Answer = r => r.StartsWith("R ")
                    ? "<story>IBM beats" + FakeQuipServer.ChunkBreak + " estimates" + FakeQuipServer.ChunkBreak + ".</story>"
                    : FakeQuipServer.DefaultAnswer(r);
                IxlaNexSession session = StartSession(quip, (s, e) => { });
                Api.IStoryRead read = session.CreateStoryRead();
                read.ChunkingEnabled = true;
                read.ResourceID = "PROVIDERSERVICE1.1";
                var chunks = new List<Api.StoryReadCompletedEventArgs>();
                var end = new ManualResetEvent(false);
                // Completed can be raised off the test thread, so the list is locked both here and
                // when it is read; the wait ends on the last chunk or on the first error.
                read.Completed += (s, e) => { lock (chunks) chunks.Add(e); if (e.End || e.Error != null) end.Set(); };

                read.StartReadAsync("token");

                Assert.True(end.WaitOne(5000), "the last chunk never came");
                lock (chunks)
                {
                    Assert.All(chunks, c => Assert.Null(c.Error));
                    Assert.Equal("<story>IBM beats estimates.</story>", string.Concat(chunks.Select(c => c.Content)));
                    // Only the first chunk has Begin set, and the three contents joined give back
                    // the whole story.
                    Assert.Equal(new[] { true, false, false }, chunks.Select(c => c.Begin));
                }
                // Once the end chunk has been delivered, the read no longer reports itself busy.
                Assert.False(read.Busy);
                Assert.Contains(quip.ReceivedSoFar(), r => r.StartsWith("0C 8 "));
                session.Stop();
            }
        }
    }
}
