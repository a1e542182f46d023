using System.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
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
        private static CoreServiceSetup Settings(LocalServer server)
        {
            var setup = new CoreServiceSetup(typeof(TradeSettingsViewModel), typeof(TradePreferences), typeof(PreferenceDataStore),
                typeof(PreferenceService), typeof(TradeService), typeof(UserConfigurationModel), typeof(SessionModel));
            setup.Set("TradeService", "endpoints", "");
            setup.Set("PreferenceService", "endpoints", "EdbPreferencesPassthroEndpoint");
            setup.Set("EdbPreferencesPassthroEndpoint", "url", server.BaseUrl + "atp/edbpassthru", "template", "@REQUEST_XML@", "method", "POST",
                "contentType", "text/xml; charset=utf-8", "responseFilters", "CoreXmlBinding");
            return setup;
        }

        [PresentationCoreFact]
        public void AUserWithoutPresetLimitsSeesNoPresetAndSavesEmptyKeysBack()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer()))
            {
                var setup = Settings(server);

                var page = setup.Container.GetExportedValue<TradeSettingsViewModel>();
                foreach (var preset in new[] { page.DefaultStockPresetBuyLimitItem, page.DefaultStockPresetSellLimitItem,
                                               page.DefaultOptionPresetBuyLimitItem, page.DefaultOptionPresetSellLimitItem })
                    Assert.Equal("None", preset.Description);

                Assert.True(page.UpdatePreference());
                var trade = setup.Container.GetExportedValue<IPreferenceDataStore>()[PreferenceType.Trade];
                foreach (var key in new[] { "PresetStockBuyLimit", "PresetStockSellLimit", "PresetOptionBuyLimit", "PresetOptionSellLimit" })
                    Assert.Equal("", trade[key]);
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
                var preferences = setup.Container.GetExportedValue<ITradePreferences>();
                preferences.PresetStockBuyLimit = "BuyATask";
                preferences.PresetStockSellLimit = "SellATbid";

                var page = setup.Container.GetExportedValue<TradeSettingsViewModel>();

                Assert.Equal("Buy at the ask", page.DefaultStockPresetBuyLimitItem.Description);
                Assert.Equal("Sell at the bid", page.DefaultStockPresetSellLimitItem.Description);
            }
        }
    }
}
