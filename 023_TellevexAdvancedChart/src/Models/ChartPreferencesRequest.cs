/*
 * Bundles a preference request with the chart preference type and chart preferences it concerns,
 * as three settable properties with no behaviour.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.Ralrivik.Commons.Services.Preferences;

namespace Tellevex.AdvancedChart.Models
{
    public class ChartPreferencesRequest
    {
        public PreferenceRequest PreferenceRequest { get; set; }

        public ChartPreferenceType PreferenceType { get; set; }

        public ChartPreferences Preferences { get; set; }
    }
}
