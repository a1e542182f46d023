using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public enum CacheItemState
    {
        /// <summary>
        /// Only Inflight has an explicit value; the rest follow in declared order, so inserting a
        /// member renumbers those after it.
        /// </summary>
        Inflight = 0, StreamingSnapshot, Snapshot, Streaming, Unsubscribed,

        /// <summary>
        /// The name QuoteService reads the pending (Inflight) state under.
        /// </summary>
        NoSpecification = Inflight,

        // The names callers use: a cached quote that is ready (snapshot in, streaming) and one
        // being updated by the stream.
        Ready = StreamingSnapshot,
        Updating = Streaming
    }

    public enum ConflationLevel
    {
        None, Normal, OptionChain, HighFrequency, Batch, Loaded,

        /// <summary>
        /// The name QuoteService reads the unconflated level (None) under.
        /// </summary>
        NoSpecification = None,
        // The names callers use for the members above: real-time is the unconflated level, and
        // Level1 and Quote the normal quote level.
        Realtime = None,
        Unconflated = None,
        Real = None,
        UltraFast = None,
        Level1 = Normal,
        Quote = Normal
    }
    
    /// <summary>
    /// One service streams several request and response pairs; each IStreamingService pairing is
    /// selected by its request and result types.
    /// </summary>
    public interface IQuoteService : IInitializeDataService, IInitialize, IStreamingService<QuoteRequest, QuoteResponse>, IStreamingService<QuoteRequest, List<QuoteItem>>, 
                                        IStreamingService<OptionChainRequest, List<OptionLeg>>, IStreamingService<FilterRequest, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<FilterQuoteItem>>>,
                                        IStreamingService<string, DepthOfBook> 
    {
        bool IsConnected { get; }
        /// <summary>
        /// Upper bound the service reports for option requests; callers are expected to read it
        /// rather than hard-code a number.
        /// </summary>
        int OptionRequestLimit { get; }
        /// <summary>
        /// Marks, per tool and symbol, whether live volatility data must be fetched; passing false
        /// clears that tool's need.
        /// </summary>
        void SetLiveVolDataRequired(string toolName, string symbol, bool required);
    }
}
