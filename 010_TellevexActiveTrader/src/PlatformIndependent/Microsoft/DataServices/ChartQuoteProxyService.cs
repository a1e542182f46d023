using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.WealthLab.Contracts;
using Tellevex.WealthLab.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Proxy for InstantQuote streaming service.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IStreamingQuoteService))]
    public class ChartQuoteProxyService : IStreamingQuoteService
    {
        #region Protected Fields

        private ILog _logger;

        /// <summary>
        /// Collection of streaming binding
        /// Key is a symbol
        /// Value is a streaming data information
        /// </summary>
        private Dictionary<string, StreamingData> _streamingDataCollection;

        /// <summary>
        /// Latest start per symbol that has not been stopped
        /// </summary>
        private Dictionary<string, object> _activeStarts = new Dictionary<string, object>();

        #endregion

        #region Constructor

        /// <summary>
        /// Construct the service and import the logger.
        /// </summary>
        /// <param name="logger">The logger to log information through.</param>
        [ImportingConstructor]
        public ChartQuoteProxyService(ILog logger)
        {
            // The logger is stored but nothing in this class writes to it.
            _logger = logger;

            _streamingDataCollection = new Dictionary<string, StreamingData>();

            // Initialize Service
            QuoteService = ClassFactory.CreateInstance<IQuoteService>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets service
        /// </summary>
        public IQuoteService QuoteService { get; set; }

        #endregion

        #region IStreamingQuoteService Implementation

        #region Subscription

        /// <summary>
        /// Start streaming
        /// </summary>
        /// <param name="streamingRequest">Streaming Request</param>
        /// <param name="callback">Callback when receiving updated information</param>
        public void StartStreaming(StreamingRequest streamingRequest, Action<Tick> callback)
        {
            // The callback is not invoked from here; it is stored with the first quote item and
            // StreamingData raises ticks from that item's property changes.
            var symbols = new List<string> { streamingRequest.Symbol };
            var startToken = new object();
            _activeStarts[streamingRequest.Symbol] = startToken;
            var request = new Request<QuoteRequest, List<QuoteItem>>(
                new QuoteRequest() { SymbolList = symbols, Conflation = ConflationLevel.HighFrequency, IsStreaming = true },
                (result) =>
                {
                    // Make sure streaming quote service return information
                    if (result.Result.Count > 0)
                    {
                        // The dictionary is only touched on the UI thread, so the add is posted
                        // there rather than made on the thread that delivers the result.
                        UISync.Post(() =>
                        {
                            // Skip results of a start that was stopped or superseded
                            object activeToken;
                            if (!_activeStarts.TryGetValue(streamingRequest.Symbol, out activeToken) || activeToken != startToken)
                            {
                                return;
                            }

                            // Make sure it is not contained
                            if (!_streamingDataCollection.ContainsKey(streamingRequest.Symbol))
                            {
                                // Cache the the response so that we can use it in a near future
                                var streamingData = new StreamingData() { Callback = callback, QuoteItemData = result.Result[0] };
                                // Only the first response per symbol is kept; a second
                                // StartStreaming for the same symbol keeps the earlier callback
                                // and the new one never receives ticks.
                                _streamingDataCollection.Add(streamingRequest.Symbol, streamingData);
                            }
                        });
                    }
                });

            // Subscribe
            QuoteService.Subscribe(request);
        }

        /// <summary>
        /// Stop streaming
        /// </summary>
        /// <param name="streamingRequest">Streaming Request</param>
        public void StopStreaming(StreamingRequest streamingRequest)
        {
            // The unsubscribe request carries an empty result handler and no IsStreaming flag; it
            // identifies the symbol and conflation level to drop.
            var symbols = new List<string> { streamingRequest.Symbol };
            var request = new Request<QuoteRequest, List<QuoteItem>>(
                new QuoteRequest() { SymbolList = symbols, Conflation = ConflationLevel.HighFrequency },
                (result) =>
                {

                });

            // Stopping a symbol that was never cached, or whose first result has not yet been
            // posted, skips cleanup but still unsubscribes.
            _activeStarts.Remove(streamingRequest.Symbol);
            StreamingData streamingData = null;
            if (_streamingDataCollection.TryGetValue(streamingRequest.Symbol, out streamingData))
            {
                // Clean up streaming data
                streamingData.Clean();
                streamingData = null;

                // Remove caching
                _streamingDataCollection.Remove(streamingRequest.Symbol);
            }

            // Unsubscribe
            QuoteService.Unsubscribe(request);
        }
        #endregion

        #endregion
    }
}
