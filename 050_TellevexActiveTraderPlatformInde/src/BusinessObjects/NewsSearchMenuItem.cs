/*
 * Carries one news search menu entry: its text, saved-search key, separator, delete and enabled
 * flags, band type and stored preference data.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class NewsSearchMenuItem
    {
        public string SearchText { get; set; }

        public string SaveSearchKeyName { get; set; }

        public bool IsSeparator { get; set; }

        public bool IsDeleteMenuItem { get; set; }

        public bool IsEnable { get; set; }

        public NewsBandType Type { get; set; }

        public NewsPreferenceData PreferenceData { get; set; }
    }
}
