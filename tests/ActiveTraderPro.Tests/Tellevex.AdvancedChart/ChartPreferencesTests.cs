/*
 * Round-trips chart preferences through ChartPreferencesService and EdbPreferenceService against
 * an in-memory PreferenceStore served by a local listener. The store answers a modify call by
 * keeping the value under its name. It answers every other call with a SOAP list of the kept
 * values, so a Save followed by a Load shows what survives serialisation. Compose wires the two
 * services with a cookie service, and Request builds the endpoint and application name each call
 * carries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Net;
using System.Text;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Ralrivik;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Services;
using Tellevex.Ralrivik.Commons.Services.Cookie;
using Tellevex.Ralrivik.Commons.Services.Preferences;
using Xunit;

namespace ActiveTraderPro.Tests.AdvancedChart
{
    /// <summary>
    /// Saving and loading the chart's preferences through the Ralrivik preference service, whose
    /// endpoint is a listener on 127.0.0.1 that keeps what it is sent. ChartPreferencesService
    /// builds its XML serializers over ChartSettings' System.Windows.Media.Color (PresentationCore)
    /// when the type is first used, so these run on Windows' .NET Framework and are skipped under Mono.
    /// </summary>
    public class ChartPreferencesTests
    {
        private class PreferenceStore
        {
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

            public string Answer(LocalHttpServer.Request request)
            {
                // Reads the query string when the path has a '?' and the form-encoded body
                // otherwise, so GET and POST calls parse alike. Each pair splits on its first '='
                // and values are URL-decoded.
                var query = request.PathAndQuery.Contains("?") ? request.PathAndQuery.Substring(request.PathAndQuery.IndexOf('?') + 1) : request.Body;
                var fields = query.Split('&').Select(pair => pair.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
                // The lock serialises every access to _values across concurrent calls to Answer.
                lock (_values)
                {
                    if (request.PathAndQuery.Contains("EDB-MODIFY_PERSON_PREFERENCES"))
                    {
                        // A modify call stores d1 under t1, replacing any earlier value of that
                        // name, and gets a bare element back.
                        _values[fields["t1"]] = fields["d1"];
                        return "<ok/>";
                    }

                    var rows = new StringBuilder();
                    // A read lists stored values only for PRODUCT ATP: all of them when t1 is ALL,
                    // otherwise just the one named by t1. Each row echoes v1 as its version and
                    // HTML-encodes the value, so XML held in it stays text inside the row.
                    foreach (var pair in _values.Where(pair => fields["PRODUCT"] == "ATP" && (fields["t1"] == "ALL" || fields["t1"] == pair.Key)))
                        rows.AppendFormat("<ofx:ROW><ofx:PREFERENCE_NM_CD>{0}</ofx:PREFERENCE_NM_CD><ofx:PREFERENCE_VERSION_NO>{1}</ofx:PREFERENCE_VERSION_NO><ofx:PREFERENCE_VAL_TXT>{2}</ofx:PREFERENCE_VAL_TXT></ofx:ROW>",
                            pair.Key, fields["v1"], WebUtility.HtmlEncode(pair.Value));
                    return "<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ofx='http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08'>" +
                           "<soapenv:Body><ofx:GET_PERSON_PREFERENCESResponse><ofx:ROWS>" + rows + "</ofx:ROWS></ofx:GET_PERSON_PREFERENCESResponse></soapenv:Body></soapenv:Envelope>";
                }
            }
        }

        private static IChartPreferencesService Compose()
        {
            // Besides the two services, the container gets only a cookie service; the endpoint
            // travels on each request instead.
            var container = new CompositionContainer(new TypeCatalog(typeof(ChartPreferencesService), typeof(EdbPreferenceService)), true);
            container.ComposeExportedValue<ICookieService>(new FakeCookieService());
            return container.GetExportedValue<IChartPreferencesService>();
        }

        private static ChartPreferencesRequest Request(string endPoint, ChartPreferenceType type, ChartPreferences preferences)
        {
            return new ChartPreferencesRequest
            {
                PreferenceRequest = new PreferenceRequest { EndPoint = endPoint, ApplicationName = "ATP", Version = "3" },
                PreferenceType = type,
                Preferences = preferences
            };
        }

        [PresentationCoreFact]
        public void ASavedChartViewIsLoadedBackWithTheLastUsedNameAndRecentIndicators()
        {
            var store = new PreferenceStore();
            using (var server = new LocalHttpServer(store.Answer))
            {
                var service = Compose();
                var preferences = new ChartPreferences { LastUsedViewName = "Mine", RecentIndicators = new List<string> { "RSI", "MACD" } };
                var view = new ChartPreference { ViewName = "Mine", Symbol = "MSFT" };
                view.Preferences.Add(new Preference { Name = "1 Year", BarInterval = 5 });
                preferences.ChartViews.Add(view);

                // Save gets only a success callback, so a failure has to show in the response's
                // Error, which is checked right after.
                var saved = LocalHttpServer.Await<ChartPreferencesResponse>(done => service.Save(
                    Request(server.BaseUrl, ChartPreferenceType.ChartViews | ChartPreferenceType.LastUsedViewName | ChartPreferenceType.RecentIndicators, preferences),
                    done.SetResult));
                Assert.Null(saved.Error);

                // Load asks for every type and sends no preferences of its own, so everything it
                // returns comes from the store.
                var loaded = LocalHttpServer.Await<ChartPreferencesResponse>(done => service.Load(
                    Request(server.BaseUrl, ChartPreferenceType.All, null), done.SetResult, error => done.SetException(error)));

                Assert.Equal("Mine", loaded.Preferences.LastUsedViewName);
                Assert.Equal(new[] { "RSI", "MACD" }, loaded.Preferences.RecentIndicators);
                var back = loaded.Preferences.FindView("Mine");
                Assert.Equal("MSFT", back.Symbol);
                // back[0] is the Preference added to the view, so a BarInterval of 5 shows that
                // the nested list survived the round trip.
                Assert.Equal(5, back[0].BarInterval);
                Assert.True(loaded.PreferenceType.HasFlag(ChartPreferenceType.ChartViews));
            }
        }
    }
}
