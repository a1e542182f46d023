/*
 * Exercises the preference service and layout storage against a local server that always answers
 * with no stored rows, with the parts built through the same class factory the program uses. The
 * constructor installs a composition container that holds the template engine, the XML binding
 * filter and the test's recording log. Service fills in the endpoint configuration section by
 * section through Set, and Call runs a request and blocks until its callback fires. Layout tests
 * make a new storage over a shared PreferenceDataStore to show that what one writes, another reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Preferences
{
    /// <summary>
    /// The preference service against an EDB pass-through server on 127.0.0.1, and the layouts kept
    /// in the preferences, composed as the program composes them. (The store's serializer names
    /// WPF types among its known types, so a value's round trip through the server needs WPF.)
    /// </summary>
    [Collection("Kali class factory")]
    public class PreferenceAndLayoutTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test starts with its own
        /// log, configuration and container.
        /// </summary>
        private readonly RecordingLog _log = new RecordingLog();
        private readonly SimpleConfiguration _configuration = new SimpleConfiguration();

        public PreferenceAndLayoutTests()
        {
            // The container is built thread-safe, and the catalog lists only the template engine
            // and the filter type that the endpoint's filter section names below.
            var container = new CompositionContainer(new TypeCatalog(typeof(SimpleTemplateEngine), typeof(XMLBindingFilter)), true);
            container.ComposeExportedValue<ILog>(_log);
            // ClassFactory.Container is static and shared. The Collection attribute keeps classes
            // that replace it from running at the same time.
            ClassFactory.Container = container;
        }

        /// <summary>An EDB server with no stored preferences: it answers every call with no rows.</summary>
        private static LocalServer EdbServer()
        {
            return new LocalServer(call => new LocalServer.Answer
            {
                Body = "<Envelope><R xmlns=\"http://brokerage.example/ns/edb/service/SOLVENORServices/2003-08\"/></Envelope>"
            });
        }

        /// <summary>
        /// The endpoint's responseFilters names the EdbXml section, and that section's typeName
        /// points at XMLBindingFilter, the type the constructor put into the container. Each
        /// migration is wrapped in a Lazy that returns the instance it was given.
        /// </summary>
        private PreferenceService Service(LocalServer server, PreferenceDataStore store, params IPreferenceMigration[] migrations)
        {
            Set("PreferenceService", "endpoints", "EdbPreferencesPassthroEndpoint");
            Set("EdbPreferencesPassthroEndpoint", "url", server.BaseUrl + "edb", "template", "@REQUEST_XML@", "method", "POST",
                "contentType", "text/xml", "responseFilters", "EdbXml");
            Set("EdbXml", "typeName", "Tellevex.Kali.Filters.XMLBindingFilter");
            return new PreferenceService(_configuration, _log, store)
            {
                SessionModelData = new SessionModel(_configuration),
                PreferencesToMigrate = migrations.Select(m => new Lazy<IPreferenceMigration>(() => m)).ToList()
            };
        }

        /// <summary>
        /// The arguments alternate key and value; for example ("url", u, "method", "POST") gives
        /// url=u and method=POST. With an odd count, keyValues[i + 1] is read past the end and
        /// throws.
        /// </summary>
        private void Set(string section, params string[] keyValues)
        {
            var values = new ConfigurationDictionary();
            for (int i = 0; i < keyValues.Length; i += 2)
                values[keyValues[i]] = keyValues[i + 1];
            _configuration.SetDictionary(section, values);
        }

        /// <summary>
        /// The callback stores the result before it signals, so the value read after WaitOne is the
        /// finished one. If no answer comes within 20 seconds the assertion throws, and default(T)
        /// is never returned.
        /// </summary>
        private static T Call<P, T>(IService<P, T> service, P parameters)
        {
            T result = default(T);
            var done = new ManualResetEvent(false);
            new Request<P, T>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
            Assert.True(done.WaitOne(20000), "no answer");
            return result;
        }

        [Fact]
        public void AnEmptyProfileIsMigratedAndMarkedForSaving()
        {
            using (var server = EdbServer())
            {
                var store = new PreferenceDataStore(_log);
                var globals = new GlobalPreferences(store, _log);

                // The GlobalPreferences object is passed to the service as the only migration. The
                // server sends no rows, so the profile comes back empty.
                var first = Call<PreferenceType[], ResponseWrapper<object>>(Service(server, store, globals), new[] { PreferenceType.ATB });

                Assert.Equal("MigratePreferences", first.Response);
                Assert.True(globals.SortAccountsByName);
                // Both the shared and the product's preferences are marked, so the next save sends them.
                Assert.True(store[PreferenceType.ATB].DirtyFlag);
                Assert.True(store[PreferenceType.ATP].DirtyFlag);
                // The only call is the load for ATB, so marking the preferences dirty has not sent
                // a save yet.
                Assert.Single(server.Calls);
                Assert.Contains("<PREFERENCE_NAME_CD>ATB</PREFERENCE_NAME_CD>", server.Calls[0].Body);
            }
        }

        /// <summary>
        /// Each call makes new LayoutPreferences over the given store, so separate storages share
        /// state only through that store. The service is lazy, so it and its configuration are
        /// built only when the storage first needs them.
        /// </summary>
        private LayoutStorageService Layouts(PreferenceDataStore store, LocalServer server)
        {
            var preferences = new LayoutPreferences(store, _log);
            var storage = new LayoutStorage(new Lazy<IPreferenceService>(() => Service(server, store)), preferences, _log);
            return new LayoutStorageService(storage);
        }

        [Fact]
        public void WithNoSavedLayoutsTheBuiltInOnesAreMadeAndOptionTraderNamesItsTools()
        {
            using (var server = EdbServer())
            {
                var store = new PreferenceDataStore(_log);
                var manager = new LayoutManager(Layouts(store, server), new LayoutPreferences(store, _log));
                manager.LoadLayouts();

                // No layouts are stored, so the manager makes the built-in set: nine layouts, with
                // Market Monitor as the only default.
                Assert.Equal(9, manager.Layouts.Count);
                Assert.Equal("Market Monitor", manager.Layouts.Single(l => l.IsDefault).Name);
                LayoutProperties optionTrader = manager.Layouts.Single(l => l.Name == "Option Trader");
                Assert.Equal(new[] { "AccountBrowserView", "OptionChainView", "OptionAnalyticsView" },
                             optionTrader.Contents.Select(t => t.ContractName).ToArray());
                // Each was saved: a second load reads them back by name.
                var again = new LayoutManager(Layouts(store, server), new LayoutPreferences(store, _log));
                again.LoadLayouts();
                // The names are sorted on both sides because the order of loading is not part of
                // what is checked.
                Assert.Equal(manager.Layouts.Select(l => l.Name).OrderBy(n => n), again.Layouts.Select(l => l.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void ACustomLayoutIsSavedRenamedAndDeletedInTheLayoutPreferences()
        {
            using (var server = EdbServer())
            {
                var store = new PreferenceDataStore(_log);
                var layouts = Layouts(store, server);
                // The layout service offers several request types, and the type arguments of Call
                // choose one: LayoutProperties saves, a string returning LayoutProperties loads, a
                // string returning bool deletes, and an IList<string> is filled with the stored
                // names.
                Assert.True(Call<LayoutProperties, bool>(layouts, new LayoutProperties { Name = "Mine", IsCustom = true }));
                // Rename, as the shell's menu does it: saved under the new name, the old one deleted.
                LayoutProperties mine = Call<string, LayoutProperties>(layouts, "Mine");
                mine.Name = "Renamed";
                Assert.True(Call<LayoutProperties, bool>(layouts, mine));
                // This deletes the old name after the save under the new one, so that only
                // "Renamed" is left.
                Assert.True(Call<string, bool>(layouts, "Mine"));

                // Another storage over the same preferences sees the change.
                var names = new List<string>();
                Assert.True(Call<IList<string>, bool>(Layouts(store, server), names));
                Assert.Equal(new[] { "Renamed" }, names);

                Assert.True(Call<string, bool>(layouts, "Renamed"));
                names.Clear();
                // The result is not checked here; the names list, expected to be empty, is what
                // shows the delete.
                Call<IList<string>, bool>(Layouts(store, server), names);
                Assert.Empty(names);
            }
        }
    }
}
