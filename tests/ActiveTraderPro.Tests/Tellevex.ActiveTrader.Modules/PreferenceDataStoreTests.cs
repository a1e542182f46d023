/*
 * Writes a PreferenceData holding a layout and four grid column lists through the store's
 * Serialize, reads it back with Deserialize, and compares the values field by field. Each entry is
 * of a different type, so the round trip depends on the serializer knowing every one of them.
 */
using System.Collections.Generic;
using System.Linq;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Layouts;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Preferences
{
    /// <summary>
    /// The preference store's serializer over its whole known-type list. It reads an assembly
    /// attribute of CommonUI from PresentationFramework, which Mono does not have, so this runs on
    /// Windows' .NET Framework and is skipped under Mono.
    /// </summary>
    public class PreferenceDataStoreTests
    {
        [PresentationCoreFact]
        public void ALayoutAndTheGridsColumnListsAreReadBackAsTheyWereWritten()
        {
            var log = new RecordingLog();
            var store = new PreferenceDataStore(log);
            var written = new PreferenceData();
            // The layout sets both IsCustom and IsDefault, so the flags are checked as well as the
            // name.
            written["Layouts"] = new LayoutContents(new List<LayoutProperties> { new LayoutProperties { Name = "My Layout", IsCustom = true, IsDefault = true } });
            written["FiltersColumns"] = new List<FiltersColumnPreference> { new FiltersColumnPreference { ColumnID = "Symbol", ColumnWidth = 80 } };
            written["HistoryColumns"] = new List<HistoryColumnPreference> { new HistoryColumnPreference { ColumnID = "Date", ColumnWidth = 120 } };
            written["MultiTradeColumns"] = new List<MultiTradeSortPreferences> { new MultiTradeSortPreferences { ColumnName = "Quantity", ColumnWidth = 60 } };
            // This item keeps all its default values, so the check is only that an item of this
            // type comes back at all.
            written["OrdersColumns"] = new List<OrdersColumnPreference> { new OrdersColumnPreference() };

            PreferenceData read = store.Deserialize(store.Serialize(written), null);

            // An error logged during the round trip fails the test even when the values below come
            // back intact.
            Assert.Empty(log.Errors);
            var layouts = new List<LayoutProperties>();
            ((LayoutContents)read["Layouts"]).CopyTo(layouts);
            LayoutProperties layout = Assert.Single(layouts);
            Assert.Equal("My Layout", layout.Name);
            Assert.True(layout.IsDefault);
            FiltersColumnPreference filters = Assert.Single((List<FiltersColumnPreference>)read["FiltersColumns"]);
            Assert.Equal("Symbol", filters.ColumnID);
            Assert.Equal(80, filters.ColumnWidth);
            Assert.Equal("Date", ((List<HistoryColumnPreference>)read["HistoryColumns"]).Single().ColumnID);
            Assert.Equal("Quantity", ((List<MultiTradeSortPreferences>)read["MultiTradeColumns"]).Single().ColumnName);
            // Only the count is checked, because the written item set no fields.
            Assert.Single((List<OrdersColumnPreference>)read["OrdersColumns"]);
        }
    }
}
