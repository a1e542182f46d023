using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Start
{
    /// <summary>
    /// What the start's login leaves behind, through the program's classes composed as its
    /// container composes them, against a brokerage server on 127.0.0.1: the entitlement, the
    /// preferences of a new user and of a returning one, and the session's keep-alive.
    /// </summary>
    [Collection("Kali class factory")]
    public class LoginProfileAndKeepAliveTests
    {
        private const string Edb = "http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08";

        /// <summary>
        /// The preference server: it keeps the rows it is sent and answers every other call with
        /// all the rows it keeps.
        /// </summary>
        private class ProfileServer
        {
            public readonly Dictionary<string, string> Rows = new Dictionary<string, string>();

            public LocalServer.Answer Answer(LocalServer.Call call)
            {
                lock (Rows)
                {
                    foreach (Match item in Regex.Matches(call.Body, @"<PREFERENCE_NM_CD>(.*?)</PREFERENCE_NM_CD>.*?<!\[CDATA\[(.*?)\]\]>", RegexOptions.Singleline))
                        Rows[item.Groups[1].Value] = item.Groups[2].Value;
                    var body = new StringBuilder("<Envelope><GET_PERSON_PREFERENCESResponse xmlns='" + Edb + "'>");
                    foreach (var row in Rows)
                        body.AppendFormat("<ROW><PREFERENCE_NM_CD>{0}</PREFERENCE_NM_CD><PREFERENCE_VERSION_NO>4.0</PREFERENCE_VERSION_NO><PREFERENCE_VAL_TXT>{1}</PREFERENCE_VAL_TXT></ROW>",
                            row.Key, WebUtility.HtmlEncode(row.Value));
                    return new LocalServer.Answer { Body = body + "</GET_PERSON_PREFERENCESResponse></Envelope>" };
                }
            }
        }

        private static R Call<P, R>(IService<P, R> service, P parameters)
        {
            R result = default(R);
            var done = new ManualResetEvent(false);
            new Request<P, R>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
            Assert.True(done.WaitOne(20000), "the request never completed");
            return result;
        }

        /// <summary>
        /// The preference parts of the program over one store, the preference service pointed at
        /// the server as the exe config points it; the session is this program's, as the login
        /// sets it. (GlobalPreferences imports the WPF theme manager, so it is made by hand.)
        /// </summary>
        private static CoreServiceSetup Preferences(LocalServer server)
        {
            var setup = new CoreServiceSetup(typeof(PreferenceService), typeof(PreferenceDataStore), typeof(SessionModel),
                typeof(LayoutPreferences), typeof(LayoutStorage), typeof(LayoutStorageService));
            setup.Set("PreferenceService", "endpoints", "EdbPreferencesPassthroEndpoint");
            setup.Set("EdbPreferencesPassthroEndpoint", "url", server.BaseUrl + "atp/edbpassthru", "template", "@REQUEST_XML@", "method", "POST",
                "contentType", "text/xml; charset=utf-8", "responseFilters", "CoreXmlBinding");
            setup.Container.GetExportedValue<SessionModel>().ProductId = ProductId.OLTX;
            setup.Container.ComposeExportedValue<IGlobalPreferences>(new GlobalPreferences(setup.Container.GetExportedValue<IPreferenceDataStore>(), setup.Log));
            return setup;
        }

        /// <summary>
        /// Saves a layout made the default, as the shell's menu does, and the white theme, as the
        /// settings do, and waits until the server's answer has marked them saved.
        /// </summary>
        private static void SaveLayoutAndTheme(CoreServiceSetup setup)
        {
            var store = setup.Container.GetExportedValue<IPreferenceDataStore>();
            setup.Container.GetExportedValue<IGlobalPreferences>().ThemePreference = "WhiteTheme";
            Assert.True(Call<LayoutProperties, bool>(setup.Container.GetExportedValue<ILayoutStorageService>(),
                new LayoutProperties { Name = "My Layout", IsCustom = true, IsDefault = true }));
            for (int i = 0; i < 200 && (store[PreferenceType.ATB].DirtyFlag || store[PreferenceType.ATP].DirtyFlag); i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// The account service keeps WPF collection views, which Mono cannot load. The reply's
        /// accounts are taken on the UI thread, so the entitlement, read before, is awaited.
        /// </summary>
        [PresentationCoreFact]
        public void AnAtpUserIsEntitledByTheAtpTagOfTheAccountReply()
        {
            const string reply =
                "<accountList xmlns='http://xmlns.example/ralrivik/at/accountlist/2009/11' xmlns:p='http://xmlns.example/ralrivik/at/cdm/person/2009/11'>" +
                "<timestamp>2025-07-01T09:00:00</timestamp><p:entitlementInfo><p:ATP>true</p:ATP></p:entitlementInfo></accountList>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup(typeof(AccountService), typeof(SessionModel), typeof(UserConfigurationModel));
                setup.Container.ComposeExportedValue<IGlobalPreferences>(new GlobalPreferences(new PreferenceDataStore(setup.Log), setup.Log));
                setup.Endpoints("AccountService", server, "AccountListEndpoint", "atp/accounts");
                SessionModel session = setup.Container.GetExportedValue<SessionModel>();
                // As the login does before it asks for the accounts.
                session.ProductId = ProductId.OLTX;

                var user = setup.Container.GetExportedValue<UserConfigurationModel>();
                new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(null, r => { }).Invoke(setup.Container.GetExportedValue<IAccountService>());
                for (int i = 0; i < 200 && !user.IsActiveTrader; i++)
                    Thread.Sleep(50);

                Assert.True(user.IsActiveTrader);
                Assert.Equal(SessionModel.MauiProductCodeATP, session.MauiProductCode);
            }
        }

        [Fact]
        public void ANewUsersEmptyProfileGivesTheLoginTheDocumentItMigratesFrom()
        {
            var profiles = new ProfileServer();
            using (var server = new LocalServer(profiles.Answer))
            {
                IPreferenceService service = Preferences(server).Container.GetExportedValue<IPreferenceService>();

                // The login's two calls: the profile, and on "MigratePreferences" everything.
                var profile = Call<PreferenceType[], ResponseWrapper<object>>(service, new[] { PreferenceType.GetUserProfile, PreferenceType.OltxForexAccountWatch });
                Assert.Equal("MigratePreferences", profile.Response);
                var all = Call<PreferenceType[], ResponseWrapper<object>>(service, new[] { PreferenceType.All });

                Assert.Equal(ResponseStatusCode.Successful, all.Status);
                var document = Assert.IsType<XDocument>(all.Response);
                Assert.Single(document.Descendants((XNamespace)Edb + "GET_PERSON_PREFERENCESResponse"));
            }
        }

        [Fact]
        public void TheLayoutsAndTheThemeAreSavedInTheProfilesOfThisProduct()
        {
            var profiles = new ProfileServer();
            using (var server = new LocalServer(profiles.Answer))
            {
                var setup = Preferences(server);
                var store = setup.Container.GetExportedValue<IPreferenceDataStore>();
                store[PreferenceType.ATPWEB]["Other"] = "the web product's";

                SaveLayoutAndTheme(setup);

                Assert.Equal(new[] { "ATB", "ATP" }, profiles.Rows.Keys.OrderBy(k => k).ToArray());
                // The web product's profile is not sent, but a save clears every dirty flag.
                Assert.False(store[PreferenceType.ATP].DirtyFlag);
                Assert.False(store[PreferenceType.ATB].DirtyFlag);
                Assert.False(store[PreferenceType.ATPWEB].DirtyFlag);
            }
        }

        /// <summary>
        /// The store's serializer reads an assembly attribute of CommonUI from PresentationFramework,
        /// which Mono does not have.
        /// </summary>
        [PresentationCoreFact]
        public void ALayoutMadeDefaultAndTheThemeAreLoadedBackAtTheNextLogin()
        {
            var profiles = new ProfileServer();
            using (var server = new LocalServer(profiles.Answer))
            {
                SaveLayoutAndTheme(Preferences(server));

                var next = Preferences(server);
                Call<PreferenceType[], ResponseWrapper<object>>(next.Container.GetExportedValue<IPreferenceService>(),
                    new[] { PreferenceType.GetUserProfile, PreferenceType.OltxForexAccountWatch });

                Assert.Equal("WhiteTheme", next.Container.GetExportedValue<IGlobalPreferences>().ThemePreference);
                var names = new List<string>();
                Assert.True(Call<IList<string>, bool>(next.Container.GetExportedValue<ILayoutStorageService>(), names));
                Assert.Equal(new[] { "My Layout" }, names);
                Assert.True(Call<string, LayoutProperties>(next.Container.GetExportedValue<ILayoutStorageService>(), "My Layout").IsDefault);
            }
        }

        [Fact]
        public void TheKeepAliveIsScheduledAgainAfterActivityAndAfterItsAnswer()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer()))
            {
                var setup = new CoreServiceSetup(typeof(SessionKeepAliveService), typeof(SessionModel), typeof(UserConfigurationModel));
                setup.Container.ComposeExportedValue<IGlobalPreferences>(new GlobalPreferences(new PreferenceDataStore(setup.Log), setup.Log));
                setup.Set("SessionKeepAliveService", "endpoints", "SessionKeepAliveServiceEndpoint");
                setup.Set("SessionKeepAliveServiceEndpoint", "url", server.BaseUrl + "atp/keepalive", "method", "GET", "ignoreactivityupdate", "True");
                SessionModel session = setup.Container.GetExportedValue<SessionModel>();
                var keepAlive = (SessionKeepAliveService)setup.Container.GetExportedValue<ISessionKeepAliveService>();
                Func<int> schedules = () => { lock (setup.Log.Lines) return setup.Log.Lines.Count(l => l.Contains("Session extended time")); };
                // The login's account reply gives the server's time.
                session.ConfigTime = new DateTime(2025, 7, 1, 9, 0, 0);

                // The runner starts the service after the login; the start then tells it the
                // session is the one in force.
                keepAlive.Initialize(new ConfigurationDictionary());
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.concurrentSessionDetectedMsg);
                Assert.Equal(1, schedules());

                // A request's activity a moment later, as UpdateActivityFilter records it.
                Thread.Sleep(20);
                session.UpdateLastActivityTime();
                Assert.Equal(2, schedules());

                // The keep-alive its timer sends: the answer renews the cookies' time.
                new Request<object, ResponseWrapper<object>>(null, null).Invoke(keepAlive);
                for (int i = 0; i < 200 && schedules() < 3; i++)
                    Thread.Sleep(50);
                keepAlive.FinalizeService();

                Assert.Equal("/atp/keepalive", server.Calls.Single().Path);
                Assert.Equal(3, schedules());
            }
        }
    }
}
