/*
 * Checks that StreamingDataProvider stops the same stream it started. A recording quote service
 * stands in for the source, and disposing the handle returned by StartStreaming is what must stop
 * it.
 */
using System;
using System.Collections.Generic;
using Tellevex.AdvancedChart.Services;
using Tellevex.WealthLab.Contracts;
using Tellevex.WealthLab.Models;
using Xunit;

namespace ActiveTraderPro.Tests.AdvancedChart
{
    /// <summary>
    /// The chart's StreamingDataProvider over a streaming quote service that records what it is
    /// asked to start and stop.
    /// </summary>
    public class StreamingDataProviderTests
    {
        private class RecordingQuoteService : IStreamingQuoteService
        {
            public readonly List<string> Started = new List<string>();
            public readonly List<string> Stopped = new List<string>();

            public void StartStreaming(StreamingRequest streamingRequest, Action<Tick> callback)
            {
                Started.Add(streamingRequest.Symbol);
            }

            public void StopStreaming(StreamingRequest streamingRequest)
            {
                Stopped.Add(streamingRequest.Symbol);
            }
        }

        [Fact]
        public void DisposingTheHandleOfASymbolTypedInLowerCaseStopsItsStream()
        {
            var quotes = new RecordingQuoteService();
            var provider = new StreamingDataProvider { Streaming = quotes };

            var handle = provider.StartStreaming("msft", true, (symbol, bar) => { });
            handle.Dispose();

            Assert.Equal(1, quotes.Stopped.Count);
            // Whatever casing the provider sends for msft, the stop has to name the same symbol as
            // the start, and exactly once.
            Assert.Equal(quotes.Started, quotes.Stopped);
        }
    }
}
