/*
 * Composes the trade settings view models in a MEF container through CoreServiceSetup. The tests
 * check what the models read from preferences and the account service and what they send to a
 * local HTTP server. Settings builds the trade-page container with its preference, trade and
 * session parts and gives TradeService no endpoints. The first two tests cover the preset limit
 * items: one saves empty keys back, the other reads presets set before the page is composed. The
 * third loads the account list, composes the directed trade pane and polls the server's calls for
 * its marketplace requests.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// The settings dialog's Trade page beneath its view, composed as the dialog's container
    /// composes it, its save going to a preference server on 127.0.0.1. (The page's stock and
    /// option trades hold WPF collection views, which Mono cannot load.)
    /// </summary>
    [Collection("Kali class factory")]
    public class TradeSettingsTests
    {
        /// <summary>
        /// The types passed are the parts the container composes, and the page's imports are
        /// satisfied from them.
        /// </summary>
        private static CoreServiceSetup Settings(LocalServer server)
        {
            var setup = new CoreServiceSetup(typeof(TradeSettingsViewModel), typeof(TradePreferences), typeof(PreferenceDataStore),
                typeof(PreferenceService), typeof(TradeService), typeof(UserConfigurationModel), typeof(SessionModel));
            // An empty endpoints list gives TradeService nothing to call here, so the server's
            // calls come from preference saves.
            setup.Set("TradeService", "endpoints", "");
            setup.Set("PreferenceService", "endpoints", "EdbPreferencesPassthroEndpoint");
            // The passthrough endpoint posts the request XML as the whole body, as UTF-8 text/xml.
            setup.Set("EdbPreferencesPassthroEndpoint", "url", server.BaseUrl + "atp/edbpassthru", "template", "@REQUEST_XML@", "method", "POST",
                "contentType", "text/xml; charset=utf-8", "responseFilters", "CoreXmlBinding");
            return setup;
        }

        [PresentationCoreFact]
        public void AUserWithoutPresetLimitsSeesNoPresetAndSavesEmptyKeysBack()
        {
            // Every call gets a default Answer; the test never reads a reply.
            using (var server = new LocalServer(call => new LocalServer.Answer()))
            {
                var setup = Settings(server);

                // No presets have been stored, so each of the four items shows "None".
                var page = setup.Container.GetExportedValue<TradeSettingsViewModel>();
                foreach (var preset in new[] { page.DefaultStockPresetBuyLimitItem, page.DefaultStockPresetSellLimitItem,
                                               page.DefaultOptionPresetBuyLimitItem, page.DefaultOptionPresetSellLimitItem })
                    Assert.Equal("None", preset.Description);

                // The store already holds the Trade keys when UpdatePreference returns, while the
                // server call is polled for afterwards.
                Assert.True(page.UpdatePreference());
                var trade = setup.Container.GetExportedValue<IPreferenceDataStore>()[PreferenceType.Trade];
                // An unset preset is written back as an empty string under its key rather than
                // left out.
                foreach (var key in new[] { "PresetStockBuyLimit", "PresetStockSellLimit", "PresetOptionBuyLimit", "PresetOptionSellLimit" })
                    Assert.Equal("", trade[key]);
                // Waits up to 10 seconds (200 × 50 ms) for the save to arrive; Single then
                // requires exactly one call.
                for (int i = 0; i < 200 && server.Calls.Count == 0; i++)
                    Thread.Sleep(50);
                Assert.Contains("PresetStockBuyLimit", Assert.Single(server.Calls).Body);
            }
        }

        /// <summary>
        /// The ticket prices a buy by the "Buy..." presets and a sell by the "Sell..." ones.
        /// </summary>
        [PresentationCoreFact]
        public void TheBuyAndSellPresetsAreOfferedOnTheSidesTheTicketPricesThemBy()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer()))
            {
                var setup = Settings(server);
                // The presets are set on the composed ITradePreferences before the page is taken
                // from the container, so the page sees them when it is built.
                var preferences = setup.Container.GetExportedValue<ITradePreferences>();
                preferences.PresetStockBuyLimit = "BuyATask";
                preferences.PresetStockSellLimit = "SellATbid";

                var page = setup.Container.GetExportedValue<TradeSettingsViewModel>();

                // The stored values BuyATask and SellATbid come back as these descriptions on the
                // buy and sell stock items.
                Assert.Equal("Buy at the ask", page.DefaultStockPresetBuyLimitItem.Description);
                Assert.Equal("Sell at the bid", page.DefaultStockPresetSellLimitItem.Description);
            }
        }

        /// <summary>
        /// After the login's account list, the Directed Trade pane takes its accounts from the
        /// account service's cache as it is composed, and asks the trade service for the first
        /// account's stock and option marketplaces.
        /// </summary>
        [PresentationCoreFact]
        public void TheDirectedTradePaneGetsTheLoginsAccountsAndAsksForTheirMarketplaces()
        {
            const string accounts =
                "<accountList xmlns='http://xmlns.example/ralrivik/at/accountlist/2009/11' xmlns:p='http://xmlns.example/ralrivik/at/cdm/person/2009/11'" +
                " xmlns:a='http://xmlns.example/ralrivik/at/cdm/accounts/2009/11'><timestamp>2025-07-01T09:00:00</timestamp>" +
                "<p:entitlementInfo><p:ATP>true</p:ATP><p:dtEnabled>true</p:dtEnabled></p:entitlementInfo>" +
                "<p:account><a:number>X11111111</a:number><a:OLTXType>0</a:OLTXType><a:tradable>true</a:tradable><a:accountIndicators/></p:account>" +
                "<p:account><a:number>Z22222222</a:number><a:OLTXType>0</a:OLTXType><a:tradable>true</a:tradable><a:accountIndicators/></p:account></accountList>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = call.Path.EndsWith("accounts") ? accounts : "<x/>" }))
            using (new ImmediateUIThread())
            {
                // AccountService joins the composed parts; GlobalPreferences is composed by hand
                // over its own new PreferenceDataStore, apart from the container's store.
                var setup = new CoreServiceSetup(typeof(DirectedTradeSettingsViewModel), typeof(DirectedTradePreferences), typeof(PreferenceDataStore),
                    typeof(PreferenceService), typeof(AccountService), typeof(TradeService), typeof(UserConfigurationModel), typeof(SessionModel));
                setup.Container.ComposeExportedValue<IGlobalPreferences>(new GlobalPreferences(new PreferenceDataStore(setup.Log), setup.Log));
                // Endpoints gives each service one endpoint at the given server path; the handler
                // returns the account list only for paths ending in "accounts".
                setup.Endpoints("PreferenceService", server, "EdbPreferencesPassthroEndpoint", "atp/edbpassthru");
                setup.Endpoints("AccountService", server, "AccountListEndpoint", "atp/accounts");
                setup.Endpoints("TradeService", server, "MarketplaceDataEndpoint", "atp/marketplaces");
                // The login's account list.
                CoreServiceSetup.Complete<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(
                    (IService<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>)setup.Container.GetExportedValue<IAccountService>(), null);

                // The pane is composed only after the account request has completed, so both
                // accounts from the reply are already in place.
                var pane = setup.Container.GetExportedValue<DirectedTradeSettingsViewModel>();

                Assert.Equal(new[] { "X11111111", "Z22222222" }, pane.Accounts.Select(account => account.Number).ToArray());
                // Waits up to 10 seconds for two marketplace calls; the following assert then also
                // rejects a third.
                for (int i = 0; i < 200 && server.Calls.Count(call => call.Path.EndsWith("marketplaces")) < 2; i++)
                    Thread.Sleep(50);
                Assert.Equal(2, server.Calls.Count(call => call.Path.EndsWith("marketplaces")));
            }
        }
    }
}
