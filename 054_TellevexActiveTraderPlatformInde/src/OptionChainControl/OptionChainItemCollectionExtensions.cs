/*
 * Prepares option chain rows for display. Items are cached per key, filtered by expiration,
 * adjustment and strike, trimmed around the underlying price per expiration, and given histogram
 * maxima, in-the-money state and volume/open-interest filters. Filter hands off to TrimGroupings,
 * whose result depends on the public static flag IsFirstTimeExecutingAfterSymbolChange;
 * TrimGroupings clears that flag when it finds it true, so only one call after it is raised skips
 * the strike-count cut. SetInTheMoney runs inside GroupBy key selectors, so it only happens when
 * the returned sequence is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class OptionChainItemCollectionExtensions
    {
        /// <summary>
        /// Number of strikes kept per expiration for each fixed-count filter; a filter type missing
        /// from this map makes TrimGroupings return every item sorted by strike instead.
        /// </summary>
        public static Dictionary<StrikeFilter, int> _takeMap = new Dictionary<StrikeFilter, int> { { StrikeFilter.Strikes5, 5 }, 
                                                                                                      { StrikeFilter.Strikes10, 10 },
                                                                                                      { StrikeFilter.Strikes20, 20} };
        public static bool IsFirstTimeExecutingAfterSymbolChange = false;
        
        /// <summary>
        /// Returns the cached item for key and calls OptionChainItemDataFactory only on the first
        /// request; when the key already exists, strategy and quote are ignored and the item keeps
        /// its earlier QuoteData.
        /// </summary>
        public static BaseOptionChainItemData GetItem(this Dictionary<string, BaseOptionChainItemData> items, string key, 
                                                      OptionStrategy strategy, Quote quote)
        {
            if (!items.ContainsKey(key))
            {
                var item = OptionChainItemDataFactory.GetItemData(strategy, quote);
                item.QuoteData = quote;
                items.Add(key, item);
            }

            return items[key];
        }

        public static IEnumerable<ExpirationData> GetExpirationDates(this IEnumerable<BaseOptionChainItemData> items)
        {
            // A null source yields an empty list rather than a lazy query.
            if (items == null) 
                return new List<ExpirationData>();

            var dateComparer = new ExpirationDataComparer();
            
            //So we can dump the data quickly after use
            var each = items.Select(item => new {item.ExpirationDate, item.SecurityData.OptionExpirationType});
            
            // Duplicates are removed with ExpirationDataComparer before sorting by Date, so the
            // result is ascending; the query is lazy and rereads items on every enumeration.
            return each.Select(expiration => new ExpirationData(expiration.ExpirationDate, false, 
                                                                expiration.OptionExpirationType))
                .Distinct(dateComparer)
                .OrderBy(expiration => expiration.Date) as IEnumerable<ExpirationData>;
        }

        /// <summary>
        /// Keeps an item only if its expiration is in dateFilter (a null dateFilter keeps all), if
        /// it is not adjusted unless includeAdjusted is true, and, for CustomStrike, if it matches
        /// that filter; when includeAdjusted is false, items with a null FirstLeg are dropped.
        /// </summary>
        public static IEnumerable<BaseOptionChainItemData> Filter(this IEnumerable<BaseOptionChainItemData> items, bool includeAdjusted, 
            StrikeFilterMenuItem strikeFilter, IEnumerable<System.DateTime> dateFilter, double underlyingLastPrice)
        {
            var filteredItems = items.Where
                (x => (dateFilter == null || dateFilter.Contains(x.ExpirationDate)) 
                    && ((includeAdjusted || (x.FirstLeg != null && !x.FirstLeg.IsAdjustedOption)) 
                        && (strikeFilter.FilterType != StrikeFilter.CustomStrike || x.MatchesCustomStrikeFilter(strikeFilter))));
            
            filteredItems = filteredItems.TrimGroupings(strikeFilter, underlyingLastPrice);
            
            // ToList forces the lazy filter and trim, and SetInTheMoney runs on the kept items at
            // this point.
            var final = filteredItems.ToList();

            if (dateFilter != null && items.Any())
            {
                foreach (var date in dateFilter)
                {
                    // One header row per selected date is appended after the data rows;
                    // no header rows are added when the input is empty.
                    var grouping = new GroupingOptionChainItemData(items.First().CurrentStrategy, new Quote(), date);
                    final.Add(grouping);
                }
            }

            return final;
            
        }

        /// <summary>
        /// Chooses one of three results. On the first call after the flag is set, all items are
        /// grouped by expiration and sorted by distance from underlyingLastPrice. For filters
        /// outside _takeMap, all items are sorted by ascending strike, with no grouping and no
        /// in-the-money update. Otherwise the same per-expiration distance sort is cut to the
        /// mapped count.
        /// </summary>
        public static IEnumerable<BaseOptionChainItemData> TrimGroupings(this IEnumerable<BaseOptionChainItemData> items, StrikeFilterMenuItem strikeFilter, double underlyingLastPrice)
        {
            IEnumerable<BaseOptionChainItemData> selectedItems = null;
            
            if (IsFirstTimeExecutingAfterSymbolChange)
            {
                // Cleared before the query is even built, so later calls trim even if this result
                // is never enumerated.
                IsFirstTimeExecutingAfterSymbolChange = false;

                // GroupBy keeps groups in order of each expiration's first appearance; the key
                // selector also sets in-the-money state when the result is enumerated.
                var groupedDictionary = items.GroupBy(x =>
                {
                    x.SetInTheMoney(underlyingLastPrice);
                    return x.ExpirationDate;
                });

                if (groupedDictionary != null)
                {
                    selectedItems = groupedDictionary.SelectMany(x => x.OrderBy(y => System.Math.Abs(y.StrikePriceSortField - underlyingLastPrice)));
                }
            }
            else if (!_takeMap.ContainsKey(strikeFilter.FilterType))
            {
                selectedItems = items.OrderBy(item => item.StrikePriceSortField);
            }
            else
            {
                var groupedDictionary = items.GroupBy(x =>
                {
                    x.SetInTheMoney(underlyingLastPrice);
                    return x.ExpirationDate;
                });
                
                if (groupedDictionary != null)
                {
                    // Example: with the underlying at 100, strikes 90, 95, 100, 105, 110 and 115
                    // under Strikes5 have distances 10, 5, 0, 5, 10 and 15; the stable sort yields
                    // 100, 95, 105, 90, 110 and drops 115, so rows come out ordered by distance,
                    // not by strike.
                    selectedItems = 
                        groupedDictionary.SelectMany(
                            x => x.OrderBy(y => System.Math.Abs(y.StrikePriceSortField - underlyingLastPrice)).Take(_takeMap[strikeFilter.FilterType]));
                }
            }

            return selectedItems;
        }

        /// <summary>
        /// For each expiration, finds the largest first-leg volume and open interest, plus the
        /// largest second-side values unless the strategy is single-spread, then passes these
        /// maxima to each option-chain item of that expiration.
        /// </summary>
        public static void CalculateHistogram(this IEnumerable<BaseOptionChainItemData> items, OptionStrategy currentStrategy)
        {
            var grouped = items.GroupBy(item => item.ExpirationDate);

            // Items whose IsOptionChainData is false neither count toward the maxima nor receive
            // histogram fields.
            var expiredGroups = grouped.ToDictionary(group => group.Key,
                group => group.Where(item => item.IsOptionChainData).ToList());

            //expiredGroups contains date and value is an enumerable of BaseOptionChainItemData. Group that date/time
            //It is possible that given our filters, there are no items for a particular expiration. In that case,
            // don't check for .Max on a collection that is empty and blows up.
          foreach (var dictionary in expiredGroups.Where(dict => dict.Value.Count > 0))
            {
                // Maxima start at zero, so a group with no quotes, or only non-positive values,
                // passes zeros.
                long maxVolumeFirstLeg = 0;
                long maxVolumeFirstLegSecondSide = 0;

                int maxOpenInterestFirstLeg = 0;
                int maxOpenInterestFirstLegSecondSide = 0;

                foreach (var item in dictionary.Value)
                {
                    if ((item.FirstLeg != null) && (item.FirstLeg.OptionQuote != null) && (item.FirstLeg.OptionQuote.Volume > maxVolumeFirstLeg))
                    {
                        maxVolumeFirstLeg = item.FirstLeg.OptionQuote.Volume;
                    }

                    if ((item.FirstLeg != null) && (item.FirstLeg.OptionQuote != null) && (item.FirstLeg.OptionQuote.OpenInterest > maxOpenInterestFirstLeg))
                    {
                        maxOpenInterestFirstLeg = (int)item.FirstLeg.OptionQuote.OpenInterest;
                    }

                    // For single-spread strategies the second-side maxima stay zero but are still
                    // passed to SetSecondaryHistogramFields.
                    if (!currentStrategy.IsSingleSpreadOptionStrategy())
                    {
                        if ((item.FirstLegSecondSide != null) && (item.FirstLegSecondSide.OptionQuote != null) &&  
                            (item.FirstLegSecondSide.OptionQuote.Volume > maxVolumeFirstLegSecondSide))
                        {
                            maxVolumeFirstLegSecondSide = item.FirstLegSecondSide.OptionQuote.Volume;
                        }

                        if ((item.FirstLegSecondSide != null) && (item.FirstLegSecondSide.OptionQuote != null) &&
                            (item.FirstLegSecondSide.OptionQuote.OpenInterest > maxOpenInterestFirstLegSecondSide))
                        {
                            maxOpenInterestFirstLegSecondSide = (int)item.FirstLegSecondSide.OptionQuote.OpenInterest;
                        }
                    }
                }

                foreach (var item in dictionary.Value.Where(item => item.IsOptionChainData))
                {
                    item.SetPrimaryHistogramFields(maxVolumeFirstLeg, maxOpenInterestFirstLeg);
                    item.SetSecondaryHistogramFields(maxVolumeFirstLegSecondSide, maxOpenInterestFirstLegSecondSide);
                }
            }
        }

        /// <summary>
        /// Sets in-the-money state on every item at once, unlike the lazy GroupBy paths in
        /// TrimGroupings.
        /// </summary>
        public static void CalculateInTheMoneyShading(this IEnumerable<BaseOptionChainItemData> items, double underlyingLastPrice)
        {
            foreach (var item in items)
            {
                item.SetInTheMoney(underlyingLastPrice);
            }
        }

        public static void ClearQuoteEventHandlers(this IEnumerable<BaseOptionChainItemData> items, System.ComponentModel.PropertyChangedEventHandler handler)
        {
            foreach (var itemData in items)
            {
                // The same handler is passed to every item.
                itemData.ClearQuoteEventHandlers(handler);
            }
        }

        public static void ClearOptionSideQuoteEventHandlers(this IEnumerable<BaseOptionChainItemData> items)
        {
            // A null sequence is a no-op.
            if (items == null)
            {
                return;
            }

            foreach (var itemData in items)
            {
                itemData.ClearOptionSideQuoteEventHandlers();
            }
        }

        public static void SetVolumeAndOpenIntFilters(this IEnumerable<BaseOptionChainItemData> items, int? volumeFilter, int? openInterestFilter)
        {
            // Every item gets the same pair, with null values stored as given.
            foreach (var item in items)
            {
                item.VolumeFilter = volumeFilter;
                item.OpenInterestFilter = openInterestFilter;
            }
        }
    }
}
