/*
 * Drives EdbPreferenceService against a LocalHttpServer whose handler is an in-memory
 * PreferenceStore, so a value written through SetPreference can be read back through GetPreference
 * or GetPreferences. Each test builds a fresh store and server and makes its service calls through
 * LocalHttpServer.Await. It then checks the returned values and also the recorded requests, whose
 * method, path, query and cookie show how the service encodes each call. The last two tests cover
 * a reply that can't be parsed and a blank endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Tellevex.Ralrivik.Commons.Services.Preferences;
using Xunit;

namespace ActiveTraderPro.Tests.Ralrivik
{
    public class EdbPreferenceServiceTests
    {
        /// <summary>
        /// Keeps the preferences modified through it and lists them in the SOAP form the
        /// service parses.
        /// </summary>
        private class PreferenceStore
        {
            /// <summary>
            /// Maps each preference name to its raw value. Modify requests write here and the get
            /// reply reads from here, for every request that one server receives.
            /// </summary>
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            public string Answer(LocalHttpServer.Request request)
            {
                // A GET carries its fields in the query and a POSTed request carries them in the
                // body, so both give the same field set. Example:
                // "...?ACTION=MODIFY&t1=CHART_X&d1=1" gives ACTION, t1 and d1.
                string query = request.PathAndQuery.Contains("?") ? request.PathAndQuery.Substring(request.PathAndQuery.IndexOf('?') + 1) : request.Body;
                // Splitting at the first '=' only keeps any '=' inside a value, and UrlDecode
                // restores escaped characters such as the '<' of a layout. A repeated field name
                // makes ToDictionary throw.
                var fields = query.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                    .ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
                // A modify request stores d1 under t1 unless ACTION is DELETE, which removes t1;
                // removing a name that isn't there does nothing. Every other request is treated as
                // a read.
                if (request.PathAndQuery.Contains("EDB-MODIFY_PERSON_PREFERENCES"))
                {
                    if (fields["ACTION"] == "DELETE")
                        Values.Remove(fields["t1"]);
                    else
                        Values[fields["t1"]] = fields["d1"];
                    return "<ok/>";
                }

                var rows = new StringBuilder();
                // A t1 of ALL lists every stored preference, and any other t1 lists at most the
                // one matching row. The version column echoes the request's v1, and the value is
                // HTML-encoded so markup inside it stays text within the XML reply.
                foreach (var pair in Values.Where(pair => fields["t1"] == "ALL" || fields["t1"] == pair.Key))
                    rows.AppendFormat("<ofx:ROW><ofx:PREFERENCE_NM_CD>{0}</ofx:PREFERENCE_NM_CD><ofx:PREFERENCE_VERSION_NO>{1}</ofx:PREFERENCE_VERSION_NO><ofx:PREFERENCE_VAL_TXT>{2}</ofx:PREFERENCE_VAL_TXT></ofx:ROW>",
                        pair.Key, fields["v1"], WebUtility.HtmlEncode(pair.Value));
                return "<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ofx='http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08'>" +
                       "<soapenv:Body><ofx:GET_PERSON_PREFERENCESResponse><ofx:ROWS>" + rows + "</ofx:ROWS></ofx:GET_PERSON_PREFERENCESResponse></soapenv:Body></soapenv:Envelope>";
            }
        }

        /// <summary>
        /// Every call sends version 3, which the first test expects back as the preference version.
        /// </summary>
        private static PreferenceRequest Request(string endPoint)
        {
            return new PreferenceRequest { EndPoint = endPoint, ApplicationName = "ATP", Version = "3" };
        }

        /// <summary>
        /// Turns the service's success and failure callbacks into a completed or faulted task.
        /// Await therefore returns once the store has the value, or throws with the service's error
        /// message.
        /// </summary>
        private static void Set(EdbPreferenceService service, PreferenceRequest request, string name, string value)
        {
            LocalHttpServer.Await<bool>(done => service.SetPreference(request, name, value, () => done.SetResult(true), error => done.SetException(new Exception(error.Message))));
        }

        [Fact]
        public void ASetPreferenceIsReadBack()
        {
            var store = new PreferenceStore();
            using (var server = new LocalHttpServer(store.Answer))
            {
                var service = new EdbPreferenceService { CookieService = new FakeCookieService() };
                Set(service, Request(server.BaseUrl), "CHART_X", "1");

                var value = LocalHttpServer.Await<PreferenceValue>(done =>
                    service.GetPreference(Request(server.BaseUrl), "CHART_X", done.SetResult, error => done.SetException(new Exception(error.Message))));

                Assert.Equal("1", value.Value);
                Assert.Equal("3", value.Version);
                // Requests[0] is the modify call. A short value goes as a GET with every field in
                // the URL, and the cookie header is expected to carry what FakeCookieService
                // supplies.
                Assert.Equal("GET", server.Requests[0].Method);
                Assert.Equal("/ftgw/fbc/ofoltx/pt/tradeEDB/EDB-MODIFY_PERSON_PREFERENCES?ACTION=MODIFY&t1=CHART_X&d1=1&v1=3&PRODUCT=ATP", server.Requests[0].PathAndQuery);
                Assert.Equal("SESSION=abc123", server.Requests[0].Cookie);
            }
        }

        [Fact]
        public void ALongValueIsPostedAndDeletingRemovesIt()
        {
            var store = new PreferenceStore();
            using (var server = new LocalHttpServer(store.Answer))
            {
                var service = new EdbPreferenceService();
                // Over 1200 characters of markup, including an encoded ampersand, so the test can
                // check that a long value is POSTed and arrives in the store unchanged.
                string layout = "<Layout Name='A &amp; B'>" + new string('x', 1200) + "</Layout>";
                Set(service, Request(server.BaseUrl), "LAYOUT", layout);
                Set(service, Request(server.BaseUrl), "THEME", "Dark");

                Assert.Equal("POST", server.Requests[0].Method);
                Assert.Equal(layout, store.Values["LAYOUT"]);

                LocalHttpServer.Await<bool>(done => service.DeletePreference(Request(server.BaseUrl), "LAYOUT", () => done.SetResult(true), error => done.SetException(new Exception(error.Message))));
                var all = LocalHttpServer.Await<PreferencesResponse>(done =>
                    service.GetPreferences(Request(server.BaseUrl), done.SetResult, error => done.SetException(new Exception(error.Message))));

                Assert.Equal("Dark", all.Preferences["THEME"].Value);
                Assert.False(all.Preferences.ContainsKey("LAYOUT"));
                // GET_PREF_HAD_ERROR is an extra entry in the result; it is false here because the
                // reply parsed.
                Assert.Equal("false", all.Preferences["GET_PREF_HAD_ERROR"].Value);
            }
        }

        [Fact]
        public void AnUnreadableReplyIsFlaggedAsHadError()
        {
            // The reply is unclosed HTML, so no preference rows can be read. The call is still
            // expected to complete through the success callback, with GET_PREF_HAD_ERROR set to
            // true.
            using (var server = new LocalHttpServer(request => "<html><body>Service unavailable"))
            {
                var all = LocalHttpServer.Await<PreferencesResponse>(done =>
                    new EdbPreferenceService().GetPreferences(Request(server.BaseUrl), done.SetResult, error => done.SetException(new Exception(error.Message))));

                Assert.Equal("true", all.Preferences["GET_PREF_HAD_ERROR"].Value);
            }
        }

        [Fact]
        public void ABlankEndPointIsRejected()
        {
            // The blank endpoint is expected to throw synchronously from GetPreferences before
            // either callback runs, so no server is needed.
            Assert.Throws<ArgumentException>(() => new EdbPreferenceService().GetPreferences(Request(""), response => { }, error => { }));
        }
    }
}
