/*
 * Tests the polling client directly against FakeSlvrdServer: login, topic and wire lists,
 * searching, story reads, streaming profiles, error replies and session expiry. Session builds a
 * client for the fake's port. Two helpers wait on events: NextStatus for connection statuses, and
 * Raise for the completion events of searches, story reads and deletions. Both subscribe before
 * the triggering action runs and keep only the first event. Several tests replace server.Answer
 * with a lambda that overrides selected paths and passes the rest to DefaultAnswer, so the
 * server's script can change while the client runs.
 */
using System;
using System.Linq;
using System.Threading;
using DorraNo.IxlaNex.NewsAPI.Extension;
using DorraNo.News.API.SlvrdInterfaceModule;
using Xunit;
using ConnectionInfo = DorraNo.News.API.SlvrdInterfaceModule.ConnectionInfo;
using ConnectionStatusChangedEventArgs = DorraNo.News.API.SlvrdInterfaceModule.ConnectionStatusChangedEventArgs;
using NewsTrade = DorraNo.News.API.SlvrdInterfaceModule.NewsTrade;

namespace ActiveTraderPro.Tests.News
{
    public class PollingSessionTests
    {
        /// <summary>
        /// Upper bound for every event wait, so a stuck client fails with a message after 15
        /// seconds instead of hanging.
        /// </summary>
        private const int Wait = 15000;

        /// <summary>
        /// Passes the connection cookie "sid=cookie1", which the fake captures from the login's
        /// Cookie header.
        /// </summary>
        private static NewsTrade Session(FakeSlvrdServer server)
        {
            return new NewsTrade(new ConnectionInfo("ATP", "1.0", "127.0.0.1", server.Port.ToString(), "sid=cookie1"),
                TimeSpan.FromMilliseconds(100), TimeSpan.Zero);
        }

        /// <summary>
        /// Unsubscribes after the first status, so each call sees only statuses raised after its
        /// own action. The expiry test relies on this to observe the loss and the reconnection
        /// separately.
        /// </summary>
        private static ConnectionStatusChangedEventArgs NextStatus(NewsTrade session, Action action)
        {
            ConnectionStatusChangedEventArgs status = null;
            var done = new ManualResetEvent(false);
            EventHandler<ConnectionStatusChangedEventArgs> handler = (s, e) => { if (status == null) { status = e; done.Set(); } };
            session.CxnStatusChanged += handler;
            action();
            Assert.True(done.WaitOne(Wait), "no connection status");
            session.CxnStatusChanged -= handler;
            return status;
        }

        /// <summary>
        /// Events cannot be passed as values, so the caller supplies a lambda that adds the
        /// handler. start must return true, meaning the request was accepted.
        /// </summary>
        private static T Raise<T>(Action<EventHandler<T>> subscribe, Func<bool> start) where T : EventArgs
        {
            T result = null;
            var done = new ManualResetEvent(false);
            subscribe((s, e) => { if (result == null) { result = e; done.Set(); } });
            Assert.True(start());
            Assert.True(done.WaitOne(Wait), "no completion");
            return result;
        }

        [Fact]
        public void PollingSessionFetchesHeadlinesAndAStory()
        {
            using (var server = new FakeSlvrdServer())
            {
                NewsTrade session = Session(server);

                Assert.True(NextStatus(session, () => session.Start(null)).Connected);
                Assert.Equal("sid=cookie1", server.LoginCookie);
                // The single FI topic comes from the quip XML the fake serves for every quip
                // request without cmd=V.
                Assert.Equal("FI", session.TopicCodes.Single().Code);
                Assert.Equal("AB", session.WireSources.Single().Code);

                ISearch search = session.CreateSearchObject();
                search.FilterString = "/IBM.NaE";
                SearchCompletedEventArgs found = Raise<SearchCompletedEventArgs>(h => search.SearchCompleted += h, () => search.StartSearchAsync("token"));
                Assert.False(found.Error, found.ErrMessage);
                Assert.Equal("token", found.UserToken);
                Assert.Equal(new[] { "IBM beats estimates", "IBM opens lower" }, found.Headlines.Select(h => h.HeadlineText));
                // The search must carry the session id from the login reply and the URL-encoded
                // filter, with "/" sent as %2F.
                Assert.Contains(server.ReceivedSoFar(), r => r.StartsWith("/slvrd/search?sid=S1&") && r.Contains("&filter=%2FIBM.NaE"));

                IStory story = session.CreateStoryObject();
                // The story is requested by the resource id of the first headline found.
                string id = found.Headlines[0].ResourceID;
                StoryCompletedEventArgs read = Raise<StoryCompletedEventArgs>(h => story.StoryCompleted += h, () => story.ReadStoryAsync(id, null));
                Assert.False(read.Error, read.ErrMessage);
                // The story body comes back verbatim, tags included.
                Assert.Equal("<story>IBM beats estimates.NaE</story>", read.Content);
                Assert.Contains(server.ReceivedSoFar(), r => r.StartsWith("/slvrd/read?") && r.Contains("&rid=" + id));
                session.Stop();
            }
        }

        [Fact]
        public void StreamingProfileReceivesItsHeadlinesUntilDeleted()
        {
            using (var server = new FakeSlvrdServer())
            {
                bool profileLive = false;
                // A stateful script: submitting a profile makes /slvrd/streaming polls return
                // "K1", a tab and the first headline record. Deleting the profile stops them
                // again.
                server.Answer = (path, body) =>
                {
                    if (path == "/slvrd/profilesubmit") profileLive = true;
                    if (path == "/slvrd/profilesdelete") profileLive = false;
                    if (path == "/slvrd/streaming" && profileLive)
                        return "200 K1\t" + FakeQuipServer.Headlines.Split('\n')[0];
                    return server.DefaultAnswer(path, body);
                };
                NewsTrade session = Session(server);
                Assert.True(NextStatus(session, () => session.Start(null)).Connected);
                IStreamingManager manager = session.StreamingMgr;

                IStreaming profile = manager.CreateStreamingObject("K1");
                profile.FilterString = "/IBM.NaE";
                StreamingEventArgs streamed = null;
                var gotHeadline = new ManualResetEvent(false);
                // Polls with no headlines also raise StreamingReady, so only a non-empty one
                // releases the wait.
                profile.StreamingReady += (s, e) => { if (e.Headlines.Count > 0) { streamed = e; gotHeadline.Set(); } };
                Assert.True(profile.SubmitAsync("request"));

                Assert.True(gotHeadline.WaitOne(Wait), "no streamed headline");
                Assert.Equal("K1", streamed.UID);
                Assert.Equal("request", streamed.UserToken);
                Assert.Equal("IBM beats estimates", streamed.Headlines.Single().HeadlineText);
                // The submit request must carry the session id, the profile's uid, and the encoded
                // filter as its last field.
                Assert.Contains(server.ReceivedSoFar(), r => r.StartsWith("/slvrd/profilesubmit?sid=S1&") && r.Contains("&uid=K1&") && r.EndsWith("&filter=%2FIBM.NaE"));
                // One slot is held while the profile is live; the delete releases it.
                Assert.Equal(1u, manager.SlotInUse);

                DeleteCompletedEventArgs deleted = Raise<DeleteCompletedEventArgs>(h => profile.DeleteCompleted += h, () => profile.DeleteAsync(null));
                Assert.False(deleted.Error, deleted.ErrMessage);
                Assert.True(server.WasAsked("/slvrd/profilesdelete"));
                Assert.Equal(0u, manager.SlotInUse);
                Assert.False(manager.IsUIDInUse("K1"));
                session.Stop();
            }
        }

        [Fact]
        public void RejectedLoginIsFinalAndFailedSearchReportsTheServerMessage()
        {
            using (var server = new FakeSlvrdServer())
            {
                // The reported message must drop the "401" status number, and the rejection must
                // be final.
                server.Answer = (path, body) => path == "/slvrd/login" ? "401 Session cookie expired" : server.DefaultAnswer(path, body);
                NewsTrade rejected = Session(server);
                ConnectionStatusChangedEventArgs status = NextStatus(rejected, () => rejected.Start(null));
                Assert.False(status.Connected);
                Assert.True(status.Finalized);
                Assert.Equal("Session cookie expired", status.Message);

                // The same server is reused for a second, successful session that now fails only
                // searches, with status 500.
                server.Answer = (path, body) => path == "/slvrd/search" ? "500 Cannot search on this" : server.DefaultAnswer(path, body);
                NewsTrade session = Session(server);
                Assert.True(NextStatus(session, () => session.Start(null)).Connected);
                ISearch search = session.CreateSearchObject();
                SearchCompletedEventArgs failed = Raise<SearchCompletedEventArgs>(h => search.SearchCompleted += h, () => search.StartSearchAsync(null));
                Assert.True(failed.Error);
                Assert.Equal("Cannot search on this", failed.ErrMessage);
                // A failed search still returns an empty headline list, not null.
                Assert.Empty(failed.Headlines);
                session.Stop();
            }
        }

        [Fact]
        public void ExpiredPollingSessionIsReportedAndLoggedInAgain()
        {
            using (var server = new FakeSlvrdServer())
            {
                bool expired = false;
                // While expired is true, every streaming poll answers 420. Setting the flag is the
                // action that triggers the lost status.
                server.Answer = (path, body) => path == "/slvrd/streaming" && expired ? "420 Session expired" : server.DefaultAnswer(path, body);
                NewsTrade session = Session(server);
                Assert.True(NextStatus(session, () => session.Start(null)).Connected);

                ConnectionStatusChangedEventArgs lost = NextStatus(session, () => expired = true);
                Assert.False(lost.Connected);
                Assert.False(lost.Finalized);
                // The reported text ends in a period that the server's reply does not have.
                Assert.Equal("Session expired.", lost.Message);

                // Clearing the flag lets the client's next login succeed, which raises a connected
                // status.
                ConnectionStatusChangedEventArgs again = NextStatus(session, () => expired = false);
                Assert.True(again.Connected);
                // Exactly two logins are expected: the first session and the one after expiry.
                Assert.Equal(2, server.ReceivedSoFar().Count(r => r.StartsWith("/slvrd/login?")));
                session.Stop();
            }
        }

        [Fact]
        public void CompactTopicListIsReadWhole()
        {
            using (var server = new FakeSlvrdServer())
            {
                // The whole topic list arrives on one line with no whitespace between elements,
                // and all three codes must be read, in order.
                server.Answer = (path, body) => path == "/slvrd/quip" && body.Contains("TopicCodeList")
                    ? "200 <?xml version=\"1.0\"?><TopicCodeList><TopicCode><CodeName>FI</CodeName><Description>Fixed Income</Description></TopicCode>" +
                      "<TopicCode><CodeName>EQ</CodeName><Description>Equities</Description></TopicCode>" +
                      "<TopicCode><CodeName>FX</CodeName><Description>Currencies</Description></TopicCode></TopicCodeList>"
                    : server.DefaultAnswer(path, body);
                NewsTrade session = Session(server);

                Assert.True(NextStatus(session, () => session.Start(null)).Connected);
                Assert.Equal(new[] { "FI", "EQ", "FX" }, session.TopicCodes.Select(t => t.Code));
                session.Stop();
            }
        }

        [Fact]
        public void HeadlineMatchedByProviderIsKeptBesideAWireWithoutProviderService()
        {
            using (var server = new FakeSlvrdServer())
            {
                server.Answer = (path, body) =>
                {
                    // The first wire entry has no provider part after its code. The second is AB,
                    // with a provider service and the description Alpha Wire.
                    if (path == "/slvrd/wires") return "200 h|h|h|h|h|MAXWIRES=5|1,1:CD Beta Wire|1,1:AB:PROVIDERSERVICE1 Alpha Wire";
                    // The single headline's id starts with a provider service name that differs
                    // from the one on the AB entry.
                    if (path == "/slvrd/search") return "200 1202401021030PROVIDERSERVICE2.1||IBM beats estimates|IBM.NaE|FI";
                    return server.DefaultAnswer(path, body);
                };
                NewsTrade session = Session(server);
                Assert.True(NextStatus(session, () => session.Start(null)).Connected);

                ISearch search = session.CreateSearchObject();
                search.FilterString = "/IBM.NaE";
                SearchCompletedEventArgs found = Raise<SearchCompletedEventArgs>(h => search.SearchCompleted += h, () => search.StartSearchAsync(null));
                Assert.False(found.Error, found.ErrMessage);
                // Exactly one headline comes back, and its description is taken from the AB entry,
                // not from the CD wire that has no provider part.
                Assert.Equal("Alpha Wire", found.Headlines.Single().WireDescription);
                session.Stop();
            }
        }
    }
}
