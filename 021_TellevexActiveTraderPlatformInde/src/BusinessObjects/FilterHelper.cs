/*
 * Supplies the static menu data for a stock and option screener: three top-level filter lists, a
 * table of second-level choices keyed by a top-level FilterValue, column headers for some
 * technical results, and the default grid columns for each option scan. A caller picks a category
 * with PopulateFilters and passes the chosen item's FilterValue to PopulateSubFilters. For option
 * scans it then passes the chosen sub-item's FilterValue to GetDefaultOptionFilterColumns, while
 * GetSortFieldName takes a top-level market or technical value. All tables are built once by
 * static initializers and only read by the methods shown, which hand back the stored instances
 * rather than copies. Keys are plain strings compared case-sensitively, and the same key text
 * means different things in different tables.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
   /// <summary>
   /// Static holder with no instance state; each method is a lookup into the tables below and
   /// returns null or an empty array for unknown or blank keys rather than throwing.
   /// </summary>
   public static class FilterHelper
   {
      #region Fields
      /// <summary>
      /// Display name of the option entry whose FilterValue is "111"; being a public const, it lets
      /// other code compare a selected FilterName against this exact text without repeating the
      /// literal.
      /// </summary>
      public const string TopOptionsScans = "Top Options Scans";

      /// <summary>
      /// Top-level "Markets" list. Every FilterValue here is also a key in _subFilterValues, so
      /// each market choice has a second-level menu; "34" (Volume Movers) is the only market value
      /// that also has a header in _sortFieldHeaderValues.
      /// </summary>
      private static List<FiltersMenuItem> _marketFiltersList = new List<FiltersMenuItem>
      {
         new FiltersMenuItem { FilterName = "Most Actives", FilterValue = "19" },
         new FiltersMenuItem { FilterName = "52 Week Highs", FilterValue = "2" },
         new FiltersMenuItem { FilterName = "52 Week Lows", FilterValue = "3" },
         new FiltersMenuItem { FilterName = "Top $ Gainers", FilterValue = "23" },
         new FiltersMenuItem { FilterName = "Top $ Losers", FilterValue = "24" },
         new FiltersMenuItem { FilterName = "Top % Gainers", FilterValue = "25" },
         new FiltersMenuItem { FilterName = "Top % Losers", FilterValue = "26" },
         new FiltersMenuItem { FilterName = "Volume Movers", FilterValue = "34" }
      };

      /// <summary>
      /// Top-level "Technicals" list, kept in display order rather than numeric order. Every value
      /// has a sub-filter entry, and all but "43" and "44" (Uptrend and Downtrend Stocks) also have
      /// a sort header.
      /// </summary>
      private static List<FiltersMenuItem> _technicalFiltersList = new List<FiltersMenuItem>
      {
         new FiltersMenuItem { FilterName = "Uptrend Stocks", FilterValue = "43" },
         new FiltersMenuItem { FilterName = "Short Term Uptrend", FilterValue = "37" },
         new FiltersMenuItem { FilterName = "Downtrend Stocks", FilterValue = "44" },
         new FiltersMenuItem { FilterName = "Short Term Downtrend", FilterValue = "36" },
         new FiltersMenuItem { FilterName = "Moving Average Crossover Upside", FilterValue = "39" },
         new FiltersMenuItem { FilterName = "Moving Average Crossover Downside", FilterValue = "38" },
         new FiltersMenuItem { FilterName = "Relative Strength Index Turnover", FilterValue = "42" },
         new FiltersMenuItem { FilterName = "Bollinger Band Upside Breakout", FilterValue = "31" },
         new FiltersMenuItem { FilterName = "Bollinger Band Downside Breakout", FilterValue = "30" },
         new FiltersMenuItem { FilterName = "Bullish Parabolic SAR Crossover", FilterValue = "47" },
         new FiltersMenuItem { FilterName = "Bearish Parabolic SAR Crossover", FilterValue = "48" },
         new FiltersMenuItem { FilterName = "Bullish Morning Momentum", FilterValue = "45" },
         new FiltersMenuItem { FilterName = "Bearish Morning Momentum", FilterValue = "46" },
         new FiltersMenuItem { FilterName = "Stochastic Bearish Turnover", FilterValue = "41" },
         new FiltersMenuItem { FilterName = "Stochastic Bull Run Correction", FilterValue = "40" }
      };

      /// <summary>
      /// Top-level "Options" list. Its values start at "100", so they share the _subFilterValues
      /// key space with market and technical values without clashing. "Custom" ("112") is the only
      /// entry across the three lists with no key in _subFilterValues, so PopulateSubFilters
      /// returns null for it.
      /// </summary>
      private static List<FiltersMenuItem> _optionFiltersList = new List<FiltersMenuItem>
      {
         new FiltersMenuItem { FilterName = "High Option Volume", FilterValue = "100" },
         new FiltersMenuItem { FilterName = "High Call Volume", FilterValue = "101" },
         new FiltersMenuItem { FilterName = "High Put Volume", FilterValue = "102" },
         new FiltersMenuItem { FilterName = "High Open Interest", FilterValue = "103" },
         new FiltersMenuItem { FilterName = "Exploding IV30s", FilterValue = "105" },
         new FiltersMenuItem { FilterName = "Imploding IV30s", FilterValue = "104" },
         new FiltersMenuItem { FilterName = "Earnings", FilterValue = "110" },
         new FiltersMenuItem { FilterName = "Implied Volatility", FilterValue = "106" },
         new FiltersMenuItem { FilterName = "IV vs HV", FilterValue = "107" },
         new FiltersMenuItem { FilterName = "Order Flow", FilterValue = "108" },
         new FiltersMenuItem { FilterName = "Time Spreads", FilterValue = "109" },
         new FiltersMenuItem { FilterName = TopOptionsScans, FilterValue = "111" },
         new FiltersMenuItem { FilterName = "Custom", FilterValue = "112" }
      };

      /// <summary>
      /// Second-level menus keyed by a top-level FilterValue. Disabled items with no FilterValue
      /// sit between groups inside some lists; for example "19" yields 9 items: the all-markets
      /// choice, a disabled item, three exchanges, another disabled item, then three indexes.
      /// Several keys ("40" to "42", "45", "46", "100" to "105") hold a single item with a blank
      /// name, so their menu has exactly one choice. For option keys ("100" and up), each sub-item
      /// FilterValue is in turn a key of _optionFilterColumnsIds.
      /// </summary>
      private static Dictionary<string, List<FiltersMenuItem>> _subFilterValues = new Dictionary<string, List<FiltersMenuItem>>
      {
         {
            "2", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "$5 - $20 Stocks", FilterValue = "52WKHI_LPS" },
               new FiltersMenuItem { FilterName = "$20+ Stocks", FilterValue = "52WKHI_HPS" }
            }
         },
         {
            "3", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "$5 - $20 Stocks", FilterValue = "52WKLO_LPS" },
               new FiltersMenuItem { FilterName = "$20+ Stocks", FilterValue = "52WKLO_HPS" }
            }
         },
         {
            "19", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Across All Markets", FilterValue = "MOSTACTIVE" },
               new FiltersMenuItem { FilterName = "BY EXCHANGE", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "AMEX", FilterValue = "MOSTACTIVE.A" },
               new FiltersMenuItem { FilterName = "NASDAQ", FilterValue = "MOSTACTIVE.Q" },
               new FiltersMenuItem { FilterName = "NYSE", FilterValue = "MOSTACTIVE.N" },
               new FiltersMenuItem { FilterName = "BY INDEX", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "Dow Jones Industrial Avg", FilterValue = "MA-DJI" },
               new FiltersMenuItem { FilterName = "NASDAQ 100", FilterValue = "MA-IXIC" },
               new FiltersMenuItem { FilterName = "S&P 500", FilterValue = "MA-SPX" }
            }
         },
         {
            "23", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Across All Markets", FilterValue = "NETGAIN" },
               new FiltersMenuItem { FilterName = "BY EXCHANGE", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "AMEX", FilterValue = "NETGAIN.A" },
               new FiltersMenuItem { FilterName = "NASDAQ", FilterValue = "NETGAIN.Q" },
               new FiltersMenuItem { FilterName = "NYSE", FilterValue = "NETGAIN.N" },
               new FiltersMenuItem { FilterName = "BY INDEX", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "Dow Jones Industrial Avg", FilterValue = "NG-DJI" },
               new FiltersMenuItem { FilterName = "NASDAQ 100", FilterValue = "NG-IXIC" },
               new FiltersMenuItem { FilterName = "S&P 500", FilterValue = "NG-SPX" }
            }
         },
         {
            "24", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Across All Markets", FilterValue = "NETLOSS" },
               new FiltersMenuItem { FilterName = "BY EXCHANGE", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "AMEX", FilterValue = "NETLOSS.A" },
               new FiltersMenuItem { FilterName = "NASDAQ", FilterValue = "NETLOSS.Q" },
               new FiltersMenuItem { FilterName = "NYSE", FilterValue = "NETLOSS.N" },
               new FiltersMenuItem { FilterName = "BY INDEX", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "Dow Jones Industrial Avg", FilterValue = "NL-DJI" },
               new FiltersMenuItem { FilterName = "NASDAQ 100", FilterValue = "NL-IXIC" },
               new FiltersMenuItem { FilterName = "S&P 500", FilterValue = "NL-SPX" }
            }
         },
         {
            "25", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Across All Markets", FilterValue = "PCTGAIN" },
               new FiltersMenuItem { FilterName = "BY EXCHANGE", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "AMEX", FilterValue = "PCTGAIN.A" },
               new FiltersMenuItem { FilterName = "NASDAQ", FilterValue = "PCTGAIN.Q" },
               new FiltersMenuItem { FilterName = "NYSE", FilterValue = "PCTGAIN.N" },
               new FiltersMenuItem { FilterName = "BY INDEX", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "Dow Jones Industrial Avg", FilterValue = "PG-DJI" },
               new FiltersMenuItem { FilterName = "NASDAQ 100", FilterValue = "PG-IXIC" },
               new FiltersMenuItem { FilterName = "S&P 500", FilterValue = "PG-SPX" }
            }
         },
         {
            "26", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Across All Markets", FilterValue = "PCTLOSS" },
               new FiltersMenuItem { FilterName = "BY EXCHANGES", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "AMEX", FilterValue = "PCTLOSS.A" },
               new FiltersMenuItem { FilterName = "NASDAQ", FilterValue = "PCTLOSS.Q" },
               new FiltersMenuItem { FilterName = "NYSE", FilterValue = "PCTLOSS.N" },
               new FiltersMenuItem { FilterName = "BY INDEX", FilterValue = "", IsEnabled = false },
               new FiltersMenuItem { FilterName = "Dow Jones Industrial Avg", FilterValue = "PL-DJI" },
               new FiltersMenuItem { FilterName = "NASDAQ 100", FilterValue = "PL-IXIC" },
               new FiltersMenuItem { FilterName = "S&P 500", FilterValue = "PL-SPX" }
            }
         },
         {
            "30", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "20% Higher Vol", FilterValue = "R33-6C" },
               new FiltersMenuItem { FilterName = "40% Higher Vol", FilterValue = "R33-6D" }
            }
         },
         {
            "31", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "20% Higher Vol", FilterValue = "R33-6A" },
               new FiltersMenuItem { FilterName = "40% Higher Vol", FilterValue = "R33-6B" }
            }
         },
         {
            "34", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Today", FilterValue = "R33-1A" },
               new FiltersMenuItem { FilterName = "2 Day", FilterValue = "R33-1B" }
            }
         },
         {
            "36", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "20% Higher Vol", FilterValue = "R33-3A" },
               new FiltersMenuItem { FilterName = "40% Higher Vol", FilterValue = "R33-3B" }
            }
         },
         {
            "37", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "20% Higher Vol", FilterValue = "R33-3C" },
               new FiltersMenuItem { FilterName = "40% Higher Vol", FilterValue = "R33-3D" }
            }
         },
         {
            "38", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "20/50 on 15% Higher Vol", FilterValue = "R33-5A" },
               new FiltersMenuItem { FilterName = "20/200 on 15% Higher Vol", FilterValue = "R33-5B" },
               new FiltersMenuItem { FilterName = "50/200 on 15% Higher Vol", FilterValue = "R33-5C" },
               new FiltersMenuItem { FilterName = "20/50 on 30% Higher Vol", FilterValue = "R33-5D" },
               new FiltersMenuItem { FilterName = "20/200 on 30% Higher Vol", FilterValue = "R33-5E" },
               new FiltersMenuItem { FilterName = "50/200 on 30% Higher Vol", FilterValue = "R33-5F" }
            }
         },
         {
            "39", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "20/50 on 15% Higher Vol", FilterValue = "R33-4A" },
               new FiltersMenuItem { FilterName = "20/200 on 15% Higher Vol", FilterValue = "R33-4B" },
               new FiltersMenuItem { FilterName = "50/200 on 15% Higher Vol", FilterValue = "R33-4C" },
               new FiltersMenuItem { FilterName = "20/50 on 30% Higher Vol", FilterValue = "R33-4D" },
               new FiltersMenuItem { FilterName = "20/200 on 30% Higher Vol", FilterValue = "R33-4E" },
               new FiltersMenuItem { FilterName = "50/200 on 30% Higher Vol", FilterValue = "R33-4F" }
            }
         },
         { "40", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "R33-9A" } } },
         { "41", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "R33-10A" } } },
         { "42", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "R33-14A" } } },
         {
            "43", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "3% on 15% Higher Vol", FilterValue = "R33-15A" },
               new FiltersMenuItem { FilterName = "5% on 15% Higher Vol", FilterValue = "R33-15B" },
               new FiltersMenuItem { FilterName = "3% on 30% Higher Vol", FilterValue = "R33-15C" },
               new FiltersMenuItem { FilterName = "5% on 30% Higher Vol", FilterValue = "R33-15D" }
            }
         },
         {
            "44", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "3% on 15% Higher Vol", FilterValue = "R33-16A" },
               new FiltersMenuItem { FilterName = "5% on 15% Higher Vol", FilterValue = "R33-16B" },
               new FiltersMenuItem { FilterName = "3% on 30% Higher Vol", FilterValue = "R33-16C" },
               new FiltersMenuItem { FilterName = "5% on 30% Higher Vol", FilterValue = "R33-16D" }
            }
         },
         { "45", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "R33-19A" } } },
         { "46", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "R33-20A" } } },
         {
            "47", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "40% Higher Vol", FilterValue = "R33-21A" },
               new FiltersMenuItem { FilterName = "80% Higher Vol", FilterValue = "R33-21B" }
            }
         },
         {
            "48", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "40% Higher Vol", FilterValue = "R33-22A" },
               new FiltersMenuItem { FilterName = "80% Higher Vol", FilterValue = "R33-22B" }
            }
         },
         { "100", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "1" } } },
         { "101", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "2" } } },
         { "102", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "3" } } },
         { "103", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "4" } } },
         { "104", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "11" } } },
         { "105", new List<FiltersMenuItem> { new FiltersMenuItem { FilterName = "", FilterValue = "10" } } },
         {
            "106", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Top IV30 1 Day Gains", FilterValue = "22" },
               new FiltersMenuItem { FilterName = "Top IV30 5 Day Gains", FilterValue = "23" }
            }
         },
         {
            "107", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "IV30 > HV30", FilterValue = "24" },
               new FiltersMenuItem { FilterName = "IV30 < HV30", FilterValue = "25" }
            }
         },
         {
            "108", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "OTM Calls on Offer", FilterValue = "5" },
               new FiltersMenuItem { FilterName = "OTM Puts on Offer", FilterValue = "6" },
               new FiltersMenuItem { FilterName = "Positive Net Deltas", FilterValue = "8" },
               new FiltersMenuItem { FilterName = "Negative Net Deltas", FilterValue = "9" }
            }
         },
         {
            "109", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Sigma1 > Sigma2", FilterValue = "26" },
               new FiltersMenuItem { FilterName = "Sigma1 < Sigma2", FilterValue = "27" },
               new FiltersMenuItem { FilterName = "Sigma1 > Sigma2 < Sigma3", FilterValue = "28" },
               new FiltersMenuItem { FilterName = "Sigma1 < Sigma2 > Sigma3", FilterValue = "29" }
            }
         },
         {
            "110", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Post Earnings IV30 Gain", FilterValue = "35" },
               new FiltersMenuItem { FilterName = "Post Earnings IV30 Drop", FilterValue = "36" },
               new FiltersMenuItem { FilterName = "Pre Earnings High Volume", FilterValue = "37" },
               new FiltersMenuItem { FilterName = "Pre Earnings IV30 Day Gain", FilterValue = "38" }
            }
         },
         {
            "111", new List<FiltersMenuItem>
            {
               new FiltersMenuItem { FilterName = "Highest Open Interest", FilterValue = "31" },
               new FiltersMenuItem { FilterName = "Largest Change in Open Interest", FilterValue = "32" },
               new FiltersMenuItem { FilterName = "Highest Option Volume", FilterValue = "33" },
               new FiltersMenuItem { FilterName = "Largest Change in Option Implied Volatility", FilterValue = "34" }
            }
         }
      };

      /// <summary>
      /// Column header text keyed by a top-level market or technical FilterValue, not by a
      /// sub-filter value. "34" here means Volume Movers, whereas "34" in _optionFilterColumnsIds
      /// is an option sub-scan, so the key must come from the right menu level. Keys missing here,
      /// such as "19" or "43", make GetSortFieldName return null.
      /// </summary>
      private static Dictionary<string, string> _sortFieldHeaderValues = new Dictionary<string, string>
      {
         { "34", "Vol Above" },
         { "37", "> Avg Volume" },
         { "36", "> Avg Volume" },
         { "39", "> Avg Volume" },
         { "38", "> Avg Volume" },
         { "42", "RSI < Wk. High" },
         { "31", "> Bollinger Band" },
         { "30", "< Bollinger Band" },
         { "47", "> SAR" },
         { "48", "< SAR" },
         { "45", "> High" },
         { "46", "> Low" },
         { "41", "K" },
         { "40", "K" }
      };

      /// <summary>
      /// Default grid column ids keyed by option sub-filter FilterValue, meaning the values inside
      /// the "100" to "111" lists of _subFilterValues. Every such value has an entry, and there is
      /// no "7" key because no sub-item uses it. Example: choosing "Order Flow" ("108") and then
      /// "Positive Net Deltas" gives "8", whose array has five columns ending in NetDelta. Every
      /// array starts with Symbol.
      /// </summary>
      private static Dictionary<string, string[]> _optionFilterColumnsIds = new Dictionary<string, string[]>
      {
         { "1", new[] { "Symbol", "Last", "Chg", "PercentChg", "OptVolume", "AvgOptVolume", "PerAvgVolume" } },
         { "2", new[] { "Symbol", "Last", "Chg", "PercentChg", "CallVolume", "AvgOptVolume", "PerAvgVolume" } },
         { "3", new[] { "Symbol", "Last", "Chg", "PercentChg", "PutVolume", "AvgOptVolume", "PerAvgVolume" } },
         { "4", new[] { "Symbol", "Last", "Chg", "PercentChg", "OpenInt", "AvgOpenInt", "PerOpenInt" } },
         { "5", new[] { "Symbol", "Last", "Chg", "PercentChg", "CallVolume", "OTMCOnAsk", "OTMCallPer" } },
         { "6", new[] { "Symbol", "Last", "Chg", "PercentChg", "PutVolume", "OTMPOnAsk", "OTMPutPer" } },
         { "8", new[] { "Symbol", "Last", "Chg", "PercentChg", "NetDelta" } },
         { "9", new[] { "Symbol", "Last", "Chg", "PercentChg", "NetDelta" } },
         { "10", new[] { "Symbol", "Last", "Chg", "PercentChg", "IV30", "IV30Chg", "IV305dClose", "IV30Inc" } },
         { "11", new[] { "Symbol", "Last", "Chg", "PercentChg", "IV30", "IV30Chg", "IV305dClose", "IV30Dec" } },
         { "22", new[] { "Symbol", "Last", "Chg", "PercentChg", "IV30", "IV301dClose", "IV30Inc" } },
         { "23", new[] { "Symbol", "Last", "Chg", "PercentChg", "IV30", "IV305dClose", "IV30Inc" } },
         { "24", new[] { "Symbol", "Last", "Chg", "PercentChg", "IV30", "IV30Chg", "HV30", "Spread" } },
         { "25", new[] { "Symbol", "Last", "Chg", "PercentChg", "HV30", "IV30", "Spread" } },
         { "26", new[] { "Symbol", "Last", "Chg", "PercentChg", "Month1", "Month2", "Spread" } },
         { "27", new[] { "Symbol", "Last", "Chg", "PercentChg", "Month1", "Month2", "Spread" } },
         { "28", new[] { "Symbol", "Last", "Chg", "PercentChg", "Month1", "Month2", "Month3", "Spread" } },
         { "29", new[] { "Symbol", "Last", "Chg", "PercentChg", "Month1", "Month2", "Month3", "Spread" } },
         { "35", new[] { "Symbol", "Last", "Chg", "PercentChg", "Earnings", "OptVolume", "IV30", "IV30Chg" } },
         { "36", new[] { "Symbol", "Last", "Chg", "PercentChg", "Earnings", "OptVolume", "IV30", "IV30Chg" } },
         { "37", new[] { "Symbol", "Last", "Chg", "PercentChg", "Earnings", "OptVolume" } },
         { "38", new[] { "Symbol", "Last", "Chg", "PercentChg", "Earnings", "OptVolume", "IV30Chg" } },
         { "31", new[] { "Symbol", "Option", "Last", "Chg", "Bid", "Ask", "OptVolume", "OpenInt" } },
         { "32", new[] { "Symbol", "Option", "Last", "Chg", "Bid", "Ask", "OptVolume", "OpenInt", "OptIntPerChg" } },
         { "33", new[] { "Symbol", "Option", "Last", "Chg", "Bid", "Ask", "OptVolume", "OpenInt" } },
         { "34", new[] { "Symbol", "Option", "Last", "Chg", "Bid", "Ask", "IVPerChg" } }
      };
      #endregion Fields

      #region Public Methods
      /// <summary>
      /// Returns the top-level list for a category name. Any name other than the three cases,
      /// including null, falls through to the null return.
      /// </summary>
      public static List<FiltersMenuItem> PopulateFilters(string filterName)
      {
         // A switch on a string uses ordinal equality, so case and surrounding spaces must match
         // exactly; "markets" returns null.
         switch (filterName)
         {
            case "Markets":
               // Returns the static list itself, so every caller gets the same instance and any
               // Add or Remove by one caller is seen by all later calls.
               return _marketFiltersList;
            case "Technicals":
               return _technicalFiltersList;
            case "Options":
               return _optionFiltersList;
         }
         // Reached for unknown names; callers get null, not an empty list.
         return null;
      }

      /// <summary>
      /// Looks up the second-level choices for a top-level FilterValue such as "19". Returns null
      /// for null, blank or unknown keys, including "112" (Custom), which has no entry.
      /// </summary>
      public static List<FiltersMenuItem> PopulateSubFilters(string filterValue)
      {
         List<FiltersMenuItem> filterItems = null;
         // This guard is needed because Dictionary.TryGetValue throws ArgumentNullException on a
         // null key; whitespace is also screened out even though it would merely miss.
         if (!string.IsNullOrWhiteSpace(filterValue))
         {
            // On a miss TryGetValue sets filterItems back to null, so the skipped lookup and the
            // failed lookup give the same result and the bool return is not needed. On a hit the
            // stored list is returned, shared with all callers.
            _subFilterValues.TryGetValue(filterValue, out filterItems);
         }
         return filterItems;
      }

      /// <summary>
      /// Returns the column header text for a top-level market or technical value. For example,
      /// "38" gives "&gt; Avg Volume" and "41" gives "K", while null, blank or unlisted keys such
      /// as "43" give null.
      /// </summary>
      public static string GetSortFieldName(string filterKey)
      {
         string sortFieldHeaderValue = null;
         // Same null-key guard as in PopulateSubFilters, since TryGetValue rejects a null key.
         if (!string.IsNullOrWhiteSpace(filterKey))
         {
            // A miss leaves sortFieldHeaderValue null, which is the result callers see.
            _sortFieldHeaderValues.TryGetValue(filterKey, out sortFieldHeaderValue);
         }
         return sortFieldHeaderValue;
      }

      /// <summary>
      /// Returns the default column ids for an option sub-scan value; for example "31" gives eight
      /// columns starting Symbol, Option, Last. Unlike the other lookups it never returns null:
      /// blank or unknown input yields a zero-length array.
      /// </summary>
      public static string[] GetDefaultOptionFilterColumns(string filterValue)
      {
         // Result used when the input is null or blank, since the lookup below is then skipped.
         string[] defaultColumns = new string[] { };
         if (!string.IsNullOrWhiteSpace(filterValue))
         {
            // A failed TryGetValue overwrites defaultColumns with null and discards the initial
            // empty array, so it has to be replaced inside this branch.
            if (!_optionFilterColumnsIds.TryGetValue(filterValue, out defaultColumns))
            {
               // Without this reassignment, an unknown key such as "7" would return null instead
               // of an empty array.
               defaultColumns = new string[] { };
            }
         }
         // On a hit this is the stored array itself, so writing into its elements changes the
         // defaults for every later caller.
         return defaultColumns;
      }
      #endregion Public Methods
   }
}
