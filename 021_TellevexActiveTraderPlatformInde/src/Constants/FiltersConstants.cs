/*
 * String keys shared by the filters code. The first two are provider context names that the item
 * providers match against. The next three are filter context names. The nested class holds the tab
 * names, which select a builder and the filter set FilterHelper populates for it.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants
{
    public class FiltersConstants
    {
        public const string MarketOrTechnicalFiltersProvider = "Quotes";

        public const string OptionFiltersProvider = "OptionsAnalytics";

        public const string CurrentFilterHeaderContext = "CurrentFilterContext";

        public const string PrimaryFilterContext = "PrimaryFilterContext";

        public const string SecondaryFilterContext = "SecondaryFilterContext";

        public class TabHeaderNames
        {
            public const string Markets = "Markets";
            public const string Technicals = "Technicals";
            public const string Options = "Options";
        }
    }
}
