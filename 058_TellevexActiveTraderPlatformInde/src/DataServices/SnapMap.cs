/*
 * Plain holder for one quote request: the requested symbols, their split into streaming and
 * polling lists, how many of each are still pending, the response and the conflation level.
 */
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class SnapMap
    {
        public List<string> RequestSymbolList { get; set; }
        public List<string> StreamingSymbolList { get; set; }
        public List<string> PollingSymbolList { get; set; }
        public QuoteResponse Response { get; set; }
        public int PollingPendingCount { get; set; }
        public int StreamingPendingCount { get; set; }
        public ConflationLevel Conflation { get; set; }
    }
}
