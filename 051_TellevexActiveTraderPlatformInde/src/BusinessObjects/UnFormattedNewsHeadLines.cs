/*
 * Bundles a list of IHeadline items with the list of requested symbols and an IsStreamingData
 * flag, all stored as given.
 */
using System.Collections.Generic;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class UnFormattedNewsHeadLines
    {
        public List<IHeadline> HeadLines { get; set; }
        public List<string> RequestedSymbols { get; set; }
        public bool IsStreamingData { get; set; }
    }
}
