/*
 * Carries the parameters of one headline search or subscription; NewsService keys its headline
 * cache by SearchKey and hands the whole object to the adapter.
 */
using DorraNo.IxlaNex.NewsAPI.Interface;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.PAL;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class NewsRequest
    {
        public NewsBandType SearchType { get; set; }        
        /// <summary>
        /// Must not be null, because it is used as a dictionary key; the same key later fetches
        /// further batches through the string request.
        /// </summary>
        public string SearchKey { get; set; }
        public string Providers { get; set; }
        public string Sectors { get; set; }
        public string NewsTypes { get; set; }
        public bool IsFilterOn { get; set; }
        public List<string> SymbolList { get; set; }
        public List<string> KeywordList { get; set; }
        public bool IsMultiSymbol { get; set; }
        public DateRange DateRange { get; set; }
        public uint MaximumHeadlineCount { get; set; }
        public PriorityType PriorityType { get; set; }
        /// <summary>
        /// When true, the adapter is asked again even if headlines for this SearchKey are already
        /// cached.
        /// </summary>
        public bool IsForceUpdate { get; set; }        
        public SubscribeType SubscribeType { get; set; }
        public HeadLineCountSource NewsHeadLineCountSource { get; set; }
        public string SearchTypeKeyName { get; set; }
        public string[] FilterKeywords { get; set; }
    }
}
