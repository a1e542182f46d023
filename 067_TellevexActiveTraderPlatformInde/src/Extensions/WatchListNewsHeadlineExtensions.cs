/*
 * Gives each quotable watch-list row the newest headline that names its symbol. Each headline's
 * comma-separated symbol list is split, and every quotable row whose symbol appears in it takes
 * the headline if its StoryDate is later than the row's current one. The outcome does not depend
 * on headline order, except that for equal dates the first headline seen is kept.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class WatchListNewsHeadlineExtensions
    {
        public static void PopulateWatchListItemMostRecentNews(this IList headlines, IEnumerable<BaseWatchListItemData> watchListItems)
        {
            // The typed foreach casts each element, so an element that is not a NewsHeadLine
            // throws InvalidCastException.
            foreach (NewsHeadLine headline in headlines)
            {
                if (headline.SymbolList != null )
                {
                    // Empty entries are dropped but entries are not trimmed. "A,,B" gives
                    // ["A","B"], while "A, B" gives ["A"," B"], and " B" matches no row.
                    var symbols = headline.SymbolList.Split(_separators, StringSplitOptions.RemoveEmptyEntries);
                    var items = watchListItems.Where(item => item.IsQuotable && symbols.Contains(item.Symbol));
                    foreach (var item in items)
                    {
                        // The comparison is strictly greater, so a headline with the same
                        // StoryDate does not replace the current one.
                        if (item.MostRecentNews == null || headline.StoryDate > item.MostRecentNews.StoryDate)
                        {
                            item.MostRecentNews = headline;
                        }
                    }
                }
             
            }
        }
        
        private static readonly string[] _separators = new[] { "," };

    }
}
