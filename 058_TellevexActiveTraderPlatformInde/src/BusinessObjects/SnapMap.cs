/*
 * Records one quote snapshot request: its symbol list, the split into streaming and polling
 * symbols, how many of each are still outstanding, and the response that all callers with the same
 * list share.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class SnapMap
    {
        public List<string> RequestSymbolList { get; set; }

        public List<string> StreamingSymbolList { get; set; }

        public int StreamingPendingCount { get; set; }

        public List<string> PollingSymbolList { get; set; }

        /// <summary>
        /// Polling replies subtract their chunk size from this count. When it and the streaming
        /// count both reach zero, the response is marked complete.
        /// </summary>
        public int PollingPendingCount { get; set; }

        public ConflationLevel Conflation { get; set; }

        public QuoteResponse Response { get; set; }
    }
} 
