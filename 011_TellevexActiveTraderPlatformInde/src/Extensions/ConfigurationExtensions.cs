namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// Reads the predefined watch lists from the configuration section "PredefinedWatchLists":
    /// key "WatchLists" names the lists, and for each list "&lt;name&gt;.Columns",
    /// "&lt;name&gt;.ColumnsWidth" and "&lt;name&gt;.Symbols" hold its columns, column widths and
    /// symbols; every value is a comma-separated list. A missing section or key gives null.
    /// </summary>
    public static class ConfigurationExtensions
    {
        public const string PredefinedWatchListsSection = "PredefinedWatchLists";

        public static List<string> GetPredefinedWatchLists(this IConfiguration configuration)
        {
            return GetList(configuration, "WatchLists");
        }

        public static List<string> GetPredefinedWLColumns(this IConfiguration configuration, string watchListName)
        {
            return GetList(configuration, watchListName + ".Columns");
        }

        public static List<string> GetPredefinedWLColumnsWidth(this IConfiguration configuration, string watchListName)
        {
            return GetList(configuration, watchListName + ".ColumnsWidth");
        }

        public static List<string> GetPredefinedWLSymbols(this IConfiguration configuration, string watchListName)
        {
            return GetList(configuration, watchListName + ".Symbols");
        }

        private static List<string> GetList(IConfiguration configuration, string key)
        {
            if (configuration == null)
            {
                return null;
            }

            ConfigurationDictionary section = configuration.GetDictionary(PredefinedWatchListsSection);
            string value;
            if (section == null || !section.TryGetValue(key, out value) || value == null)
            {
                return null;
            }

            return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(item => item.Trim())
                        .Where(item => item.Length > 0)
                        .ToList();
        }
    }
}
